/*
 * Declares wallet settings: credentials, host, testnet use and retry interval, plus a fork
 * simulation flag that alone is settable.
 */
namespace ChimaeraPlatform.Models
{
    public interface IWalletSettings
    {
        string Username { get; }
        string Password { get; }
        string Host { get; }
        bool SimulateFork {get;set;}
        string SimulatedForkBlockHash { get; }
        string WalletNotifierAddress { get; }
        bool UseTestnet { get; }
        bool ForceUserCredentials { get; }
        float RetryInterval { get; }
    }
}
