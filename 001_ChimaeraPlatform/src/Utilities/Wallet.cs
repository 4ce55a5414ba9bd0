using System;
using System.IO;
using System.Net;
using System.Threading;
using ChimaeraPlatform.Models;
using ChimaeraWrapper.Wrapper;

namespace ChimaeraPlatform.Utilities
{
    /// <summary>
    /// The connection to the wallet node. Each call builds a connector with the configured
    /// credentials, or with the node's cookie file unless user credentials are forced.
    /// </summary>
    public class Wallet
    {
        public static event Action OnWalletBecameAvailable;
        public static event Action OnWalletBecameUnavailable;

        private bool? available;
        private volatile bool closed;

        public Wallet(IWalletSettings settings)
        {
            Settings = settings;
        }

        public IWalletSettings Settings { get; }

        /// <summary>
        /// Tries the node every RetryInterval seconds until it answers, then runs the callback on
        /// the main context.
        /// </summary>
        public void Connect(Action onConnected)
        {
            closed = false;
            ThreadPool.QueueUserWorkItem(_ =>
            {
                while (!closed)
                {
                    try
                    {
                        WithConnector(c => c.GetBlockCount());
                        Post(onConnected);
                        return;
                    }
                    catch (Exception e)
                    {
                        Logger.LogWarning($"[Wallet] Waiting for the wallet at {Settings.Host}: {e.Message}");
                        Thread.Sleep(TimeSpan.FromSeconds(Math.Max(0.1f, Settings.RetryInterval)));
                    }
                }
            });
        }

        public void Close()
        {
            closed = true;
        }

        public T WithConnector<T>(Func<ChimaeraConnector, T> call)
        {
            var host = Settings.Host.Contains("://") ? Settings.Host : $"http://{Settings.Host}";
            var cookie = WalletCookie.Read();
            var connector = Settings.ForceUserCredentials || cookie == null
                ? new ChimaeraConnector(host, Settings.Username, Settings.Password)
                : new ChimaeraConnector(host, cookie[0], cookie[1]);
            try
            {
                var result = call(connector);
                SetAvailable(true);
                return result;
            }
            catch (Exception e) when (e is WebException || e.InnerException is WebException)
            {
                SetAvailable(false);
                throw;
            }
        }

        private void SetAvailable(bool value)
        {
            if (available == value) return;
            available = value;
            Post(value ? OnWalletBecameAvailable : OnWalletBecameUnavailable);
        }

        private static void Post(Action action)
        {
            if (action == null) return;
            if (Chimaera.MainContext != null) Chimaera.MainContext.Post(_ => action(), null);
            else action();
        }
    }

    /// <summary>
    /// Where the node writes its RPC cookie file.
    /// </summary>
    public static class WalletCookie
    {
        public static string FolderPath { get; set; }

        /// <summary>
        /// The user and password from the ".cookie" file in FolderPath, or null when there is none.
        /// </summary>
        internal static string[] Read()
        {
            if (string.IsNullOrEmpty(FolderPath)) return null;
            var path = Path.Combine(FolderPath, ".cookie");
            if (!File.Exists(path)) return null;
            var parts = File.ReadAllText(path).Trim().Split(new[] { ':' }, 2);
            return parts.Length == 2 ? parts : null;
        }
    }

    /// <summary>
    /// A periodic callback on the thread pool.
    /// </summary>
    public class ThreadedTimer : IDisposable
    {
        private Timer timer;

        public bool IsRunning => timer != null;

        public static ThreadedTimer Create(TimeSpan dueTime, TimeSpan period, Action<object> callback)
        {
            return new ThreadedTimer { timer = new Timer(state => callback(state), null, dueTime, period) };
        }

        public void Dispose()
        {
            timer?.Dispose();
            timer = null;
        }
    }
}
