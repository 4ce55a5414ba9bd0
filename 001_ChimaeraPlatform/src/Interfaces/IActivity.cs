using ChimaeraPlatform.Models;

namespace ChimaeraPlatform.Interfaces
{
    /// <summary>
    /// A time limited activity.
    /// </summary>
    public interface IActivity : INamed
    {
        /// <summary>
        /// An identifier that is parsable for the game.
        /// </summary>
        int Id { get; }

        /// <summary>
        /// The current state of the activity.
        /// </summary>
        ActivityState State { get; }

        /// <summary>
        /// The height the activity will start.
        /// </summary>
        int StartBlock { get; }

        /// <summary>
        /// The amount of time in blocks.
        /// </summary>
        int Duration { get; }

        /// <summary>
        /// The amount of time left in blocks.
        /// </summary>
        int RemainingBlocks { get; }

        /// <summary>
        /// Unlike the RemainingBlocks property, this computes the value on demand.
        /// </summary>
        int GetRemainingBlocks();
    }
}
