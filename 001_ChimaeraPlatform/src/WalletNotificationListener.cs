using System;
using System.Threading;
using NetMQ;
using NetMQ.Sockets;

namespace ChimaeraPlatform
{
    /// <summary>
    /// Subscribes over ZeroMQ to wallet block and transaction topics. Events are raised on the main
    /// context.
    /// </summary>
    internal class WalletNotificationListener
    {
        internal event WalletNotification OnWalletNotification;
        private SubscriberSocket subscriber;

        ~WalletNotificationListener()
        {
            Stop();
        }

        internal void Stop()
        {
            // Once stopped, the finalizer must not terminate the context that later sockets use.
            GC.SuppressFinalize(this);
            if (subscriber != null)
            {
                // The listening thread closes its own socket once the context below is terminated;
                // a NetMQ socket closed from another thread can leave the termination waiting.
                subscriber = null;
                Logger.Log("[WalletNotificationListener] No longer listening to wallet notifications.");
            }
            // Cleanup and ContextTerminate are global, so they also affect any other NetMQ sockets
            // in the process.
            NetMQConfig.Cleanup(true);
            NetMQConfig.ContextTerminate(true);
        }

        internal void Start(string address)
        {
            subscriber = new SubscriberSocket();
            subscriber.Connect(address);
            UpdateSubscriptions(subscriber.Subscribe);
            ThreadPool.QueueUserWorkItem(Listen, subscriber);
        }

        void UpdateSubscriptions(Action<string> action)
        {
            string[] topics = { "hashblock", "rawtx" };
            topics.ForEach(action);
        }

        void Listen(object x)
        {
            var socket = (SubscriberSocket)x;
            Logger.Log("[WalletNotificationListener] Listening to wallet notifications via ØMQ.");
            try
            {
                while (subscriber != null)
                {
                    // Frames are topic, body and sequence. The body bytes become lowercase hex, a
                    // block hash or a raw transaction.
                    var message = socket.ReceiveMultipartMessage(3);
                    string topic = message[0].ConvertToString();
                    var bytes = message[1].ToByteArray(false);
                    string txid = BitConverter.ToString(bytes).Replace("-", "").Trim().ToLower();

                    // Values are captured per message before posting, so the handlers run on the main
                    // thread.
                    Chimaera.MainContext.Post((object _) =>
                    {
                        switch (topic)
                        {
                            case "hashblock": OnWalletNotification?.Invoke(WalletNotificationAction.Block, txid); break;
                            case "rawtx": OnWalletNotification?.Invoke(WalletNotificationAction.Wallet, txid); break;
                            default: return;
                        }
                    }, null);
                }
            }
            catch (Exception e) when (e is TerminatingException || e is ObjectDisposedException || subscriber == null)
            {
                // Stop terminated the context while this thread waited for a message.
            }
            socket.Dispose();
        }
    }
}
