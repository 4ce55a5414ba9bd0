using ChimaeraPlatform.Internal;
using ChimaeraPlatform.Models;
using ChimaeraPlatform.Storage;
using BitcoinWrapper.Data;

namespace ChimaeraPlatform
{
	/// <summary>
	/// A game run by the platform, which applies and reverses the activities of each block.
	/// </summary>
	public interface IChimaeraGame : IStorageServiceInitializer
	{
        IChimaeraGameState State { get; }

        /// <summary>
        /// Starts the ChimaeraPlatform.Game.
        /// </summary>
		void Start(bool willTransport);

        /// <summary>
        /// Stops the ChimaeraPlatform.Game.
        /// </summary>
        void Stop();

        void ProcessActivities(Block block);

        /// <summary>
        /// Undoes what ProcessActivities did for the same block.
        /// </summary>
        void ReverseActivities(Block block);
	}

	/// <summary>
	/// Typed form that exposes the concrete state type.
	/// </summary>
	public interface IChimaeraGame<S> : IChimaeraGame where S : IChimaeraGameState
	{
        /// <summary>
        /// The instance of the current state.
        /// </summary>
        new S State { get; }
	}
}
