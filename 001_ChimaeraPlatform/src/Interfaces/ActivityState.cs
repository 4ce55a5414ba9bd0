using BitcoinWrapper.Data;

namespace ChimaeraPlatform.Interfaces
{
    /// <summary>
    /// Lifecycle of an activity.
    /// </summary>
    public enum ActivityState
    {
        Listed,
        Pending,
        Running,
        Complete
    }
}
