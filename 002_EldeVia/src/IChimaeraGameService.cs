using UniRx;

using ChimaeraPlatform;
using ChimaeraPlatform.Models;

/// <summary>
/// Common contract of a service that holds a specific game and exposes its state.
/// </summary>
public interface IChimaeraGameService<G, S> : EldeVia.IService where G : ChimaeraGame<S> where S : ChimaeraGameState
{
	/// <summary>
	/// Gets the state of the game as an observable, you can subscribe to make update/change
	/// calls when the state changes.
	/// </summary>
	System.IObservable<S> StateAsObservable();

	/// <summary>
	/// Returns the current state of the game, this is NOT an observable and thus
	/// will only return the state as of now.
	/// </summary>
	S State { get; }
}
