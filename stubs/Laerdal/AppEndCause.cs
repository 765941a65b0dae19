// Stand-in for the host suite's event model library: a plain stand-in that lets SimStore run.
namespace Laerdal.Events.Models.Enums
{
    /// <summary>Why an application session ended.</summary>
    public enum AppEndCause
    {
        Unknown = 0,
        UserClosed = 1,
    }
}
