/*
 * Tracks download byte counts for a set of keyed items and folds them into one overall percentage
 * that fills a given slice of a wider progress range.
 */
using System.Collections.Generic;

namespace SimStore.SimStore2020
{
  public class SyncProgress
  {
    public int TotalProgressPercent { get; set; }
    public Dictionary<string, SyncItem> Items { get; set; }

    public SyncProgress()
    {
      Items = new Dictionary<string, SyncItem>();
    }
    public void UpdateTotal(int basePercent, int sectionPercent)
    {
      long total = 0;
      long done = 0;

      foreach( var kvp in Items )
      {
        total += kvp.Value.BytesTotal;
        done += kvp.Value.BytesRead;
      }

      // Zero total leaves the percentage unchanged; otherwise integer math applies, e.g. base 20,
      // section 50, 300 of 1200 bytes: 20 + 15000/1200 = 32.
      if ( total != 0 )
        TotalProgressPercent = basePercent + (int) (sectionPercent * done / total);
    }
  }

  public class SyncItem
  {
    public int ProgressPercent { get; set; }
    public long BytesRead { get; set; }
    public long BytesTotal { get; set; }
    public string DisplayName { get; set; }
    public string URL { get; set; }
    public string LocalPath { get; set; }
    public string MD5 { get; set; }

    public SyncItem(string url, string local, long size, string md5)
    {
      URL = url;
      LocalPath = local;
      MD5 = md5;
      BytesTotal = size;
    }
  }
}
