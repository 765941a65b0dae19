/*
 * Collects the outcome of a sync run: whether updates were found and a list of errors, where
 * success means the error list is empty.
 */
using System.Collections.Generic;

namespace SimStore.SimStore2020
{
  public class SyncResult
  {
    public bool UpdatesFound { get; set; }
    public List<SyncError> Errors { get; set; }

    public bool Success
    {
      get { return Errors.Count == 0; }
    }

    public SyncResult()
    {
      UpdatesFound = false;
      Errors = new List<SyncError>();
    }
  }

  public class SyncError
  {
    public SyncErrorID ID { get; set; }
    public SyncError(SyncErrorID id)
    {
      ID = id;
    }
  }
}
