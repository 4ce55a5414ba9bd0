/*
 * A callback taking an action kind, Block or Wallet, and a message string.
 */
namespace ChimaeraPlatform
{
    delegate void WalletNotification(WalletNotificationAction action, string message);
    enum WalletNotificationAction { Block, Wallet }
}
