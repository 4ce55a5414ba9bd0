/*
 * Two serializable settings holders. Their public lower-case fields are filled in by the client,
 * and each field is exposed through a read-only property of the interface.
 * ChimaeraClientConfiguration also carries delegates and a main context that are set in code, and
 * SimulateFork is the one value that can be written through its property.
 */
using System;
using System.Threading;
using ChimaeraPlatform.Interfaces;
using ChimaeraPlatform.Models;

namespace ChimaeraPlatform
{
    /// <summary>
    /// Client configuration as the client fills it in; the delegates are set in code.
    /// </summary>
    [Serializable]
    public class ChimaeraClientConfiguration : IChimaeraClientConfig
    {
        public int startingHeight;
        public int testNetStartingHeight;
        public string version;
        public int nameUpdateInterval;
        public int retainedHistoryLength;
        public ApplicationPlatform applicationPlatform;

        /// <summary>
        /// Each property returns its field as it is, so zero or null passes through unchanged.
        /// </summary>
        public int StartingHeight => startingHeight;
        public int TestNetStartingHeight => testNetStartingHeight;
        public string Version => version;
        public int NameUpdateInterval => nameUpdateInterval;
        public int RetainedHistoryLength => retainedHistoryLength;
        public ApplicationPlatform ApplicationPlatform => applicationPlatform;

        public FirstLaunchDelegate FirstLaunchDelegate { get; set; }

        [Obsolete("WalletNotRunningDelegate will be removed soon. Subscribe to Chimaera.Wallet events instead.")]
        public WalletNotRunningDelegate WalletNotRunningDelegate { get; set; }

        public ChimaeraPlatformInitialized ChimaeraPlatformInitialized { get; set; }

        public SynchronizationContext MainContext { get; set; }
    }

    /// <summary>
    /// Wallet node settings as the client fills them in.
    /// </summary>
    [Serializable]
    public class WalletSettings : IWalletSettings
    {
        /// <summary>
        /// Wallet.WithConnector uses these credentials only when forceUserCredentials is set or no
        /// cookie file can be read; otherwise the cookie's user and password take their place.
        /// </summary>
        public string username;
        public string password;
        public string host;
        public bool simulateFork;
        public string simulatedForkBlockHash;
        public string walletNotifierAddress;
        public bool useTestnet;
        public bool forceUserCredentials;
        /// <summary>
        /// Seconds between connection attempts in Wallet.Connect. Anything below 0.1, including 0
        /// or a negative value, is raised to 0.1.
        /// </summary>
        public float retryInterval;

        public string Username => username;
        public string Password => password;
        public string Host => host;
        /// <summary>
        /// The one writable property here, so code can switch fork simulation on or off after the
        /// settings are loaded.
        /// </summary>
        public bool SimulateFork { get => simulateFork; set => simulateFork = value; }
        public string SimulatedForkBlockHash => simulatedForkBlockHash;
        public string WalletNotifierAddress => walletNotifierAddress;
        public bool UseTestnet => useTestnet;
        public bool ForceUserCredentials => forceUserCredentials;
        public float RetryInterval => retryInterval;
    }
}
