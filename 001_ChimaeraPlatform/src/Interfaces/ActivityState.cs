using BitcoinWrapper.Data;

namespace ChimaeraPlatform.Interfaces
{
    /// <summary>
    /// Lifecycle of an activity. The games name the four stages after their activities, so each
    /// stage has several names: a blueprint or unstarted instance is Listed, an open tournament is
    /// Pending, a cooking recipe, sweetener, deconstruction, expedition or full tournament is
    /// Running, and a resolved one waiting to be claimed is Complete.
    /// </summary>
    public enum ActivityState
    {
        Listed,
        Pending,
        Running,
        Complete,

        None = Listed, Unstarted = Listed, NeverStarted = Listed, Offered = Listed, Created = Listed,
        Started = Pending, Accepted = Pending, OpenForJoining = Pending, OpenForRegistration = Pending,
        Active = Running, InProgress = Running, Resolving = Running, Full = Running,
        Resolved = Complete, Completed = Complete, Done = Complete, Finished = Complete, Cooked = Complete, Inactive = Complete,
    }
}
