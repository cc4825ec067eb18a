/*
 * Names the two outcomes of an update check: a newer version exists, or it does not.
 */
namespace Alnotor.Infrastructure
{
    public enum CheckUpdateState
    {
        UpdateAvailable,
        UpdateUnavailable
    }
}
