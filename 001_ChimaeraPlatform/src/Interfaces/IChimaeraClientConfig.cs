using System.Threading;
using ChimaeraPlatform.Internal;
using ChimaeraPlatform.Models;

namespace ChimaeraPlatform.Interfaces
{
    /// <summary>
    /// Baseline client configuration.
    /// </summary>
    public interface IChimaeraClientConfig
    {
        /// <summary>
        /// The block that a look back should start at.
        /// </summary>
        int StartingHeight { get; }

        /// <summary>
        /// The block that a look back should start at for Testnet
        /// </summary>
        int TestNetStartingHeight { get; }

        /// <summary>
        /// The version number to display.
        /// </summary>
        string Version { get; }

        /// <summary>
        /// How often name updates should be broadcast in blocks.
        /// </summary>
        int NameUpdateInterval { get; }

        /// <summary>
        /// The amount of history to preserve in blocks.
        /// </summary>
        int RetainedHistoryLength { get; }

        /// <summary>
        /// The method that should be called when only welcome commands can be broadcast or Bitcoin is good to go.
        /// </summary>
        FirstLaunchDelegate FirstLaunchDelegate { get; }

        /// <summary>
        /// The method that should be called when Bitcoin is not connected.
        /// </summary>
        [System.Obsolete("WalletNotRunningDelegate will be removed soon. Subscribe to Chimaera.Wallet events instead.")]
        WalletNotRunningDelegate WalletNotRunningDelegate { get; }
        
        /// <summary>
        /// The method that should be called when the platform initializes.
        /// </summary>
        ChimaeraPlatformInitialized ChimaeraPlatformInitialized { get; }

        /// <summary>
        /// The platform to run on.
        /// </summary>
        ApplicationPlatform ApplicationPlatform { get; }

        /// <summary>
        /// Context callbacks and events are marshalled onto; normally the UI or main thread's
        /// SynchronizationContext.
        /// </summary>
        SynchronizationContext MainContext { get; }
    }
}
