// Stand-in for the game's wallet node (a Namecoin-like chain with names): an in-memory chain whose blocks
// carry the coin outputs and name operations that its wallets create, JSON-RPC 1.0 over HTTP on 127.0.0.1,
// and ZMQ notifications ("hashblock", "rawtx") from a NetMQ publisher.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using BitcoinWrapper.Data;
using ChimaeraWrapper.Data;
using NetMQ;
using NetMQ.Sockets;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ChimaeraNode
{
    /// <summary>A refused call: the code and message are the JSON-RPC error the client gets.</summary>
    public class NodeException : Exception
    {
        public NodeException(int code, string message) : base(message) { Code = code; }
        public int Code { get; }
    }

    /// <summary>A transaction with its inputs; its raw form is the UTF-8 JSON of vin and vout, its txid the SHA-256 of that.</summary>
    class Tx : Transaction
    {
        [JsonProperty("vin")] public List<Input> Vin { get; set; } = new List<Input>();
    }

    class Input
    {
        [JsonProperty("coinbase")] public string Coinbase { get; set; }
        [JsonProperty("txid")] public string TxId { get; set; }
        [JsonProperty("vout")] public int? Vout { get; set; }
    }

    /// <summary>The coins and names that the active chain (and the mempool, for coins) leaves.</summary>
    class View
    {
        public readonly Dictionary<string, Vout> Coins = new Dictionary<string, Vout>(); // "txid:n" -> unspent output
        public readonly Dictionary<string, (string outpoint, string txid, int height, Vout output)> Names =
            new Dictionary<string, (string, string, int, Vout)>(); // confirmed names
        public readonly HashSet<string> Pending = new HashSet<string>(); // names with a mempool operation
    }

    /// <summary>
    /// The node: one in-memory chain starting at a genesis block (height 0), several wallets (one address each),
    /// a mempool, an RPC server and a ZMQ publisher. Start opens the sockets, Stop closes them; the chain stays.
    /// </summary>
    public class Node
    {
        const decimal Reward = 50m, NameAmount = 0.01m, Fee = 0.001m;
        static readonly JsonSerializer Json = JsonSerializer.Create(new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });
        static readonly RandomNumberGenerator Rng = RandomNumberGenerator.Create();

        readonly int port;
        readonly string zmqAddress, dataDir, user, password;
        readonly double mineInterval;
        readonly object gate = new object();
        readonly Dictionary<string, Block> blocks = new Dictionary<string, Block>(); // every block mined, by hash
        readonly List<Block> chain = new List<Block>(); // the active chain, by height
        readonly Dictionary<string, string> wallets = new Dictionary<string, string>(); // wallet name -> address
        readonly Dictionary<string, uint> sequence = new Dictionary<string, uint>();
        List<Tx> mempool = new List<Tx>();
        string cookie;
        HttpListener listener;
        BlockingCollection<byte[][]> outbox;
        Thread publisherThread;
        Timer timer;

        public Node(int port, string zmqAddress, string dataDir, string user, string password, double mineIntervalSeconds = 0)
        {
            this.port = port;
            this.zmqAddress = zmqAddress;
            this.dataDir = dataDir;
            this.user = user;
            this.password = password;
            mineInterval = mineIntervalSeconds;
            AddBlock(new List<Tx>(), NewAddress(), null); // genesis, paying an address no wallet holds
        }

        string CookiePath => Path.Combine(dataDir, ".cookie");

        /// <summary>Writes the cookie, binds the ZMQ publisher, listens for RPC and starts the mining timer if asked.</summary>
        public void Start()
        {
            try
            {
                Directory.CreateDirectory(dataDir);
                cookie = "__cookie__:" + RandomHex(32);
                File.WriteAllText(CookiePath, cookie);

                listener = new HttpListener();
                listener.Prefixes.Add($"http://127.0.0.1:{port}/");
                listener.Start();
                var serving = listener;
                new Thread(() => Serve(serving)) { IsBackground = true, Name = "ChimaeraNode RPC" }.Start();

                var socket = new PublisherSocket();
                try { socket.Bind(zmqAddress); }
                catch { socket.Dispose(); throw; }
                outbox = new BlockingCollection<byte[][]>();
                publisherThread = new Thread(() => RunPublisher(socket, outbox)) { IsBackground = true, Name = "ChimaeraNode ZMQ" };
                publisherThread.Start();
            }
            catch
            {
                Stop();
                throw;
            }

            if (mineInterval > 0)
                timer = new Timer(_ => Mine(1), null, TimeSpan.FromSeconds(mineInterval), TimeSpan.FromSeconds(mineInterval));
        }

        /// <summary>Stops mining, frees the RPC port, closes the ZMQ socket and removes the cookie.</summary>
        public void Stop()
        {
            timer?.Dispose();
            timer = null;
            listener?.Close();
            listener = null;
            lock (gate) outbox?.CompleteAdding();
            publisherThread?.Join();
            publisherThread = null;
            if (cookie != null && File.Exists(CookiePath)) File.Delete(CookiePath);
            cookie = null;
        }

        #region What the RPCs do

        public int GetBlockCount()
        {
            lock (gate) return chain.Count - 1;
        }

        public string GetBlockHash(int height)
        {
            lock (gate)
            {
                if (height < 0 || height >= chain.Count) throw new NodeException(-8, "Block height out of range");
                return chain[height].Hash;
            }
        }

        /// <summary>A block as getblock with verbosity 2 shows it, whether or not it is on the active chain.</summary>
        public JObject GetBlock(string hash)
        {
            lock (gate)
            {
                if (hash == null || !blocks.TryGetValue(hash, out var block)) throw new NodeException(-5, "Block not found");
                var active = block.Height < chain.Count && chain[block.Height] == block;
                var json = JObject.FromObject(block, Json);
                json["confirmations"] = active ? chain.Count - block.Height : -1;
                if (active && block.Height + 1 < chain.Count) json["nextblockhash"] = chain[block.Height + 1].Hash;
                return json;
            }
        }

        public JObject GetBlockchainInfo()
        {
            lock (gate)
                return new JObject { ["chain"] = "regtest", ["blocks"] = chain.Count - 1, ["headers"] = chain.Count - 1, ["bestblockhash"] = chain.Last().Hash };
        }

        /// <summary>The wallet's spendable coins: its unspent outputs that carry no name, mempool included.</summary>
        public decimal GetBalance(string wallet = "")
        {
            lock (gate) return Spendable(CurrentView(), GetAddress(wallet)).Sum(c => c.Value.Value);
        }

        public string NameRegister(string name, string value, string wallet = "")
        {
            lock (gate)
            {
                var view = CurrentView();
                if (view.Names.ContainsKey(name)) throw new NodeException(-25, "this name exists already");
                if (view.Pending.Contains(name)) throw new NodeException(-25, "this name is being registered already");
                return Send(view, wallet, "name_register", name, value, null, new Dictionary<string, decimal>());
            }
        }

        public string NameUpdate(string name, string value, Dictionary<string, decimal> sendCoins = null, string wallet = "")
        {
            lock (gate)
            {
                var view = CurrentView();
                if (!view.Names.TryGetValue(name, out var entry)) throw new NodeException(-4, "this name can not be updated: it is not registered or not yet confirmed");
                if (!entry.output.ScriptPubKey.Addresses.Contains(GetAddress(wallet))) throw new NodeException(-4, "the name is not owned by this wallet");
                if (view.Pending.Contains(name)) throw new NodeException(-25, "there is already a pending update for this name");
                if (sendCoins != null && sendCoins.Values.Any(amount => amount <= 0)) throw new NodeException(-3, "Amount must be positive");
                return Send(view, wallet, "name_update", name, value, entry.outpoint, sendCoins ?? new Dictionary<string, decimal>());
            }
        }

        public JObject NameShow(string name, string wallet = "")
        {
            lock (gate)
            {
                if (!CurrentView().Names.TryGetValue(name, out var entry)) throw new NodeException(-4, "name not found: " + name);
                return NameJson(entry.output, entry.txid, wallet, entry.height);
            }
        }

        /// <summary>The wallet's confirmed names.</summary>
        public JArray NameList(string wallet = "")
        {
            lock (gate)
            {
                var address = GetAddress(wallet);
                return new JArray(CurrentView().Names.Values.Where(e => e.output.ScriptPubKey.Addresses.Contains(address))
                    .Select(e => NameJson(e.output, e.txid, wallet, e.height)));
            }
        }

        /// <summary>The name operations in the mempool.</summary>
        public JArray NamePending(string wallet = "")
        {
            lock (gate)
                return new JArray(mempool.SelectMany(tx => tx.Vout.Where(o => o.ScriptPubKey.NameOp != null).Select(o => NameJson(o, tx.TxId, wallet, null))));
        }

        /// <summary>Decodes the hex of a raw transaction as the "rawtx" notifications carry it.</summary>
        public JObject DecodeRawTransaction(string hex)
        {
            try
            {
                var raw = Enumerable.Range(0, hex.Length / 2).Select(i => Convert.ToByte(hex.Substring(2 * i, 2), 16)).ToArray();
                var tx = JsonConvert.DeserializeObject<Tx>(Encoding.UTF8.GetString(raw));
                tx.TxId = Sha256Hex(raw);
                return JObject.FromObject(tx, Json);
            }
            catch (Exception e) when (e is FormatException || e is JsonException || e is ArgumentException || e is NullReferenceException)
            {
                throw new NodeException(-22, "TX decode failed");
            }
        }

        /// <summary>Mines blocks on the active tip with the whole mempool; the rewards go to the wallet. Returns their hashes.</summary>
        public List<string> Mine(int count, string wallet = "")
        {
            lock (gate)
            {
                var hashes = new List<string>();
                for (var i = 0; i < count; i++)
                {
                    var txs = mempool;
                    mempool = new List<Tx>();
                    hashes.Add(AddBlock(txs, GetAddress(wallet), chain.Last()).Hash);
                }
                return hashes;
            }
        }

        /// <summary>
        /// Takes the block and every later one off the active chain (they stay readable) and returns their
        /// transactions to the mempool, so that mining again makes a new branch.
        /// </summary>
        public void InvalidateBlock(string hash)
        {
            lock (gate)
            {
                if (hash == null || !blocks.TryGetValue(hash, out var block)) throw new NodeException(-5, "Block not found");
                if (block.Height == 0) throw new NodeException(-8, "The genesis block cannot be invalidated");
                if (block.Height >= chain.Count || chain[block.Height] != block) return;

                var returned = chain.Skip(block.Height).SelectMany(b => b.Tx.Skip(1)).Cast<Tx>().ToList();
                chain.RemoveRange(block.Height, chain.Count - block.Height);
                var waiting = mempool;
                mempool = new List<Tx>();
                var view = CurrentView();
                foreach (var tx in returned.Concat(waiting))
                {
                    // A transaction that spends a coin the dropped blocks created (a reward) is lost, as on a real node.
                    try { Apply(view, tx, -1); }
                    catch (NodeException) { continue; }
                    mempool.Add(tx);
                    if (returned.Contains(tx)) Publish("rawtx", Raw(tx));
                }
                Publish("hashblock", HexBytes(chain.Last().Hash));
            }
        }

        /// <summary>The wallet's address (a wallet is made on first use; "" is the default wallet).</summary>
        public string GetAddress(string wallet = "")
        {
            lock (gate)
            {
                if (!wallets.TryGetValue(wallet, out var address)) wallets[wallet] = address = NewAddress();
                return address;
            }
        }

        #endregion

        #region Chain

        Block AddBlock(List<Tx> txs, string minerAddress, Block parent)
        {
            var coinbase = new Tx { Vin = { new Input { Coinbase = RandomHex(8) } } };
            coinbase.Vout.Add(new Vout { Value = Reward + Fee * txs.Count, N = 0, ScriptPubKey = { Addresses = { minerAddress } } });
            coinbase.TxId = Sha256Hex(Raw(coinbase));

            var height = parent == null ? 0 : parent.Height + 1;
            var now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            var block = new Block
            {
                Height = height,
                PreviousBlockHash = parent?.Hash,
                Time = parent == null ? now : Math.Max(now, parent.Time + 1),
                Rngseed = RandomHex(32),
            };
            block.Tx.Add(coinbase);
            block.Tx.AddRange(txs);
            var header = new JObject { ["previousblockhash"] = block.PreviousBlockHash, ["height"] = height, ["time"] = block.Time,
                ["rngseed"] = block.Rngseed, ["tx"] = new JArray(block.Tx.Select(t => t.TxId)) };
            block.Hash = Sha256Hex(Encoding.UTF8.GetBytes(header.ToString(Formatting.None)));

            blocks[block.Hash] = block;
            chain.Add(block);
            Publish("hashblock", HexBytes(block.Hash));
            return block;
        }

        /// <summary>Replays the active chain, then the mempool.</summary>
        View CurrentView()
        {
            var view = new View();
            foreach (var block in chain)
                foreach (Tx tx in block.Tx) Apply(view, tx, block.Height);
            foreach (var tx in mempool) Apply(view, tx, -1);
            return view;
        }

        /// <summary>Checks a transaction against the view and applies it; height -1 stands for the mempool.</summary>
        static void Apply(View view, Tx tx, int height)
        {
            var spent = tx.Vin.Where(i => i.Coinbase == null).Select(i => i.TxId + ":" + i.Vout).ToList();
            foreach (var outpoint in spent)
                if (!view.Coins.ContainsKey(outpoint)) throw new NodeException(-25, "Missing or spent input " + outpoint);
            if (spent.Count > 0 && spent.Sum(o => view.Coins[o].Value) < tx.Vout.Sum(o => o.Value))
                throw new NodeException(-25, "The outputs exceed the inputs");

            var op = tx.Vout.Select(o => o.ScriptPubKey.NameOp).FirstOrDefault(o => o != null);
            if (op != null)
            {
                var exists = view.Names.TryGetValue(op.Name, out var entry);
                if (view.Pending.Contains(op.Name)) throw new NodeException(-25, "The name has a pending operation");
                if (op.Op == "name_register" && exists) throw new NodeException(-25, "The name exists already");
                if (op.Op == "name_update" && !(exists && spent.Contains(entry.outpoint))) throw new NodeException(-25, "The update does not spend the name");
            }

            spent.ForEach(o => view.Coins.Remove(o));
            foreach (var output in tx.Vout)
            {
                view.Coins[tx.TxId + ":" + output.N] = output;
                if (output.ScriptPubKey.NameOp == null) continue;
                if (height < 0) view.Pending.Add(output.ScriptPubKey.NameOp.Name);
                else view.Names[output.ScriptPubKey.NameOp.Name] = (tx.TxId + ":" + output.N, tx.TxId, height, output);
            }
        }

        static IEnumerable<KeyValuePair<string, Vout>> Spendable(View view, string address) =>
            view.Coins.Where(c => c.Value.ScriptPubKey.NameOp == null && c.Value.ScriptPubKey.Addresses.Contains(address));

        /// <summary>
        /// Builds, checks and enters into the mempool a name transaction from the wallet: outputs are the name,
        /// the payments, then the change; inputs are the name's coin (for an update) and enough of the wallet's coins.
        /// </summary>
        string Send(View view, string wallet, string op, string name, string value, string nameOutpoint, Dictionary<string, decimal> payments)
        {
            var address = GetAddress(wallet);
            var tx = new Tx();
            tx.Vout.Add(new Vout { Value = NameAmount, ScriptPubKey = { NameOp = new NameOperation { Op = op, Name = name, Value = value }, Addresses = { address } } });
            foreach (var payment in payments) tx.Vout.Add(new Vout { Value = payment.Value, ScriptPubKey = { Addresses = { payment.Key } } });

            var inputs = new List<string>();
            if (nameOutpoint != null) inputs.Add(nameOutpoint);
            var needed = tx.Vout.Sum(o => o.Value) + Fee;
            foreach (var coin in Spendable(view, address))
            {
                if (inputs.Sum(o => view.Coins[o].Value) >= needed) break;
                inputs.Add(coin.Key);
            }
            var funds = inputs.Sum(o => view.Coins[o].Value);
            if (funds < needed) throw new NodeException(-6, "Insufficient funds");

            tx.Vout.Add(new Vout { Value = funds - needed, ScriptPubKey = { Addresses = { address } } });
            for (var n = 0; n < tx.Vout.Count; n++) tx.Vout[n].N = n;
            tx.Vin = inputs.Select(o => new Input { TxId = o.Split(':')[0], Vout = int.Parse(o.Split(':')[1]) }).ToList();
            tx.TxId = Sha256Hex(Raw(tx));

            Apply(view, tx, -1);
            mempool.Add(tx);
            Publish("rawtx", Raw(tx));
            return tx.TxId;
        }

        JObject NameJson(Vout output, string txid, string wallet, int? height)
        {
            var json = new JObject { ["name"] = output.ScriptPubKey.NameOp.Name, ["value"] = output.ScriptPubKey.NameOp.Value, ["txid"] = txid };
            if (height.HasValue) json["height"] = height.Value;
            else json["op"] = output.ScriptPubKey.NameOp.Op;
            json["ismine"] = output.ScriptPubKey.Addresses.Contains(GetAddress(wallet));
            return json;
        }

        static byte[] Raw(Tx tx)
        {
            var json = JObject.FromObject(tx, Json);
            json.Remove("txid");
            return Encoding.UTF8.GetBytes(json.ToString(Formatting.None));
        }

        static string NewAddress()
        {
            const string base58 = "123456789ABCDEFGHJKLMNPQRSTUVWXYZabcdefghijkmnopqrstuvwxyz";
            var bytes = new byte[33];
            Rng.GetBytes(bytes);
            return "C" + new string(bytes.Select(b => base58[b % 58]).ToArray());
        }

        static string RandomHex(int bytes)
        {
            var data = new byte[bytes];
            Rng.GetBytes(data);
            return Hex(data);
        }

        static string Sha256Hex(byte[] data)
        {
            using (var sha = SHA256.Create()) return Hex(sha.ComputeHash(data));
        }

        static string Hex(byte[] data) => BitConverter.ToString(data).Replace("-", "").ToLowerInvariant();

        static byte[] HexBytes(string hex) => Enumerable.Range(0, hex.Length / 2).Select(i => Convert.ToByte(hex.Substring(2 * i, 2), 16)).ToArray();

        #endregion

        #region ZMQ

        /// <summary>Queues the frames [topic][body][4-byte little-endian sequence number of the topic]; called under the lock.</summary>
        void Publish(string topic, byte[] body)
        {
            if (outbox == null || outbox.IsAddingCompleted) return;
            sequence.TryGetValue(topic, out var number);
            sequence[topic] = number + 1;
            outbox.Add(new[] { Encoding.ASCII.GetBytes(topic), body, BitConverter.GetBytes(number) });
        }

        /// <summary>
        /// Sends the queued messages. NetMQConfig.Cleanup (which the platform calls when a game stops) terminates the
        /// process-wide context and waits until every socket is closed; the socket then throws on its next use, so
        /// this loop looks at it every 100 ms, closes it and binds a new one.
        /// </summary>
        void RunPublisher(PublisherSocket socket, BlockingCollection<byte[][]> queue)
        {
            while (!queue.IsCompleted)
            {
                try
                {
                    if (socket == null)
                    {
                        socket = new PublisherSocket();
                        socket.Bind(zmqAddress);
                    }
                    if (queue.TryTake(out var frames, 100)) socket.SendMoreFrame(frames[0]).SendMoreFrame(frames[1]).SendFrame(frames[2]);
                    else socket.Poll(PollEvents.PollOut, TimeSpan.Zero);
                }
                catch (Exception e) when (e is NetMQException || e is ObjectDisposedException)
                {
                    socket?.Dispose();
                    socket = null;
                    Thread.Sleep(100);
                }
            }
            socket?.Dispose();
        }

        #endregion

        #region RPC

        void Serve(HttpListener serving)
        {
            while (true)
            {
                HttpListenerContext context;
                try { context = serving.GetContext(); }
                catch (Exception) { return; } // closed by Stop
                ThreadPool.QueueUserWorkItem(_ => Handle(context));
            }
        }

        void Handle(HttpListenerContext context)
        {
            try
            {
                if (!Authorized(context.Request.Headers["Authorization"]))
                {
                    context.Response.StatusCode = 401;
                    context.Response.AddHeader("WWW-Authenticate", "Basic realm=\"jsonrpc\"");
                    context.Response.Close();
                    return;
                }

                JToken id = null;
                JObject reply;
                try
                {
                    string body;
                    using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8)) body = reader.ReadToEnd();
                    var request = JObject.Parse(body);
                    id = request["id"];
                    var result = Call(WalletName(context.Request.Url.AbsolutePath), (string)request["method"], request["params"] as JArray ?? new JArray());
                    reply = new JObject { ["result"] = result ?? JValue.CreateNull(), ["error"] = null, ["id"] = id };
                }
                catch (Exception e)
                {
                    var code = e is NodeException n ? n.Code : e is JsonReaderException ? -32700 : -1;
                    reply = new JObject { ["result"] = null, ["error"] = new JObject { ["code"] = code, ["message"] = e.Message }, ["id"] = id };
                    context.Response.StatusCode = 500;
                }

                var bytes = Encoding.UTF8.GetBytes(reply.ToString(Formatting.None));
                // A fresh connection per call: on a reused one, Mono's client (Expect: 100-continue) and the
                // listener wait ~40 ms on each other (Nagle and delayed ACK).
                context.Response.KeepAlive = false;
                context.Response.ContentType = "application/json";
                context.Response.ContentLength64 = bytes.Length;
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
            catch (Exception) { } // the client went away or the node stopped
        }

        bool Authorized(string header)
        {
            if (header == null || !header.StartsWith("Basic ", StringComparison.Ordinal)) return false;
            string pair;
            try { pair = Encoding.UTF8.GetString(Convert.FromBase64String(header.Substring(6).Trim())); }
            catch (FormatException) { return false; }
            return (user != null && pair == user + ":" + password) || pair == cookie;
        }

        /// <summary>"/" is the default wallet (""), "/wallet/NAME" the wallet NAME.</summary>
        static string WalletName(string path)
        {
            if (path == "/" || path == "") return "";
            if (path.StartsWith("/wallet/", StringComparison.Ordinal)) return Uri.UnescapeDataString(path.Substring("/wallet/".Length));
            throw new NodeException(-32601, "No RPC at " + path);
        }

        JToken Call(string wallet, string method, JArray p)
        {
            switch (method)
            {
                case "getblockcount": return GetBlockCount();
                case "getblockhash": return GetBlockHash((int)p[0]);
                case "getblock":
                    if (p.Count > 1 && (int)p[1] != 2) throw new NodeException(-8, "Only verbosity 2 is served");
                    return GetBlock((string)p[0]);
                case "getblockchaininfo": return GetBlockchainInfo();
                case "getbalance": return GetBalance(wallet);
                case "name_register": return NameRegister((string)p[0], (string)p[1], wallet);
                case "name_update":
                    var sendCoins = p.Count > 2 ? (p[2] as JObject)?["sendCoins"]?.ToObject<Dictionary<string, decimal>>() : null;
                    return NameUpdate((string)p[0], (string)p[1], sendCoins, wallet);
                case "name_show": return NameShow((string)p[0], wallet);
                case "name_list": return NameList(wallet);
                case "name_pending": return NamePending(wallet);
                case "decoderawtransaction": return DecodeRawTransaction((string)p[0]);
                case "generate": return new JArray(Mine((int)p[0], wallet));
                case "invalidateblock": InvalidateBlock((string)p[0]); return null;
                default: throw new NodeException(-32601, "Method not found: " + method);
            }
        }

        #endregion
    }
}
