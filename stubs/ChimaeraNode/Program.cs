// Stand-in for the game's wallet node: the console program that starts a ChimaeraNode.Node (see Node.cs).
using System;
using System.Globalization;
using System.Threading;
using NetMQ;

namespace ChimaeraNode
{
    public static class Program
    {
        const string Usage =
@"ChimaeraNode: a stand-in for the game's wallet node (in-memory chain, lost when it stops).
usage: mono ChimaeraNode.exe --datadir DIR [--port 18443] [--zmq tcp://127.0.0.1:28332]
                             [--user USER --password PASSWORD] [--mine-interval SECONDS] [--initial-blocks 0]
  --datadir         folder of the RPC cookie file (.cookie, ""__cookie__:<hex>"", written at start, removed at stop)
  --port            JSON-RPC port on 127.0.0.1; http://127.0.0.1:PORT/ is the default wallet,
                    http://127.0.0.1:PORT/wallet/NAME the wallet NAME (made on first use)
  --zmq             address the ZMQ publisher binds (topics hashblock and rawtx)
  --user/--password RPC credentials accepted beside the cookie
  --mine-interval   mine one block every SECONDS (reward to the default wallet); 0 = only on 'generate'
  --initial-blocks  blocks mined at start (reward to the default wallet) on top of the genesis block (height 0)
Stops on Ctrl-C (SIGINT from a terminal); 'kill' ends it at once, leaving a .cookie that the next start replaces.";

        public static int Main(string[] args)
        {
            int port = 18443, initialBlocks = 0;
            string zmq = "tcp://127.0.0.1:28332", dataDir = null, user = null, password = null;
            double mineInterval = 0;
            try
            {
                for (var i = 0; i < args.Length; i += 2)
                {
                    if (!args[i].StartsWith("--", StringComparison.Ordinal) || args[i] == "--help") throw new ArgumentException("");
                    if (i + 1 == args.Length) throw new ArgumentException(args[i] + " needs a value");
                    var value = args[i + 1];
                    switch (args[i])
                    {
                        case "--port": port = int.Parse(value, CultureInfo.InvariantCulture); break;
                        case "--zmq": zmq = value; break;
                        case "--datadir": dataDir = value; break;
                        case "--user": user = value; break;
                        case "--password": password = value; break;
                        case "--mine-interval": mineInterval = double.Parse(value, CultureInfo.InvariantCulture); break;
                        case "--initial-blocks": initialBlocks = int.Parse(value, CultureInfo.InvariantCulture); break;
                        default: throw new ArgumentException("unknown option " + args[i]);
                    }
                }
                if (dataDir == null) throw new ArgumentException("--datadir is required");
                if ((user == null) != (password == null)) throw new ArgumentException("--user and --password go together");
            }
            catch (Exception e) when (e is ArgumentException || e is FormatException || e is OverflowException)
            {
                if (e.Message != "") Console.Error.WriteLine(e.Message);
                Console.Error.WriteLine(Usage);
                return 2;
            }

            var node = new Node(port, zmq, dataDir, user, password, mineInterval);
            node.Start();
            node.Mine(initialBlocks);
            Console.WriteLine($"ChimaeraNode: RPC on http://127.0.0.1:{port}/, ZMQ on {zmq}, cookie in {dataDir}, height {node.GetBlockCount()}.");

            var stop = new ManualResetEvent(false);
            Console.CancelKeyPress += (_, e) => { e.Cancel = true; stop.Set(); };
            stop.WaitOne();
            node.Stop();
            NetMQConfig.Cleanup(false);
            Console.WriteLine("ChimaeraNode: stopped.");
            return 0;
        }
    }
}
