// Stand-in for the wallet RPC wrapper's connector: each call is a JSON-RPC request over HTTP to the node.
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Net;
using System.Text;
using BitcoinWrapper.Data;
using ChimaeraWrapper.Data;
using ChimaeraWrapper.Data.Interfaces;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ChimaeraWrapper.Wrapper
{
    public class RpcException : Exception
    {
        public RpcException(string message) : base(message) { }
    }

    public class ChimaeraConnector
    {
        readonly Uri uri;
        readonly string authorization;
        int id;

        public ChimaeraConnector(string host, string username, string password)
        {
            uri = new Uri(host);
            authorization = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes($"{username}:{password}"));
        }

        public JToken Call(string method, params object[] parameters)
        {
            var request = new JObject { ["jsonrpc"] = "1.0", ["id"] = ++id, ["method"] = method, ["params"] = JArray.FromObject(parameters) };
            var http = (HttpWebRequest)WebRequest.Create(uri);
            http.Method = "POST";
            http.ContentType = "application/json";
            http.Headers[HttpRequestHeader.Authorization] = authorization;
            http.Timeout = 30000;
            http.ServicePoint.Expect100Continue = false;
            var bytes = Encoding.UTF8.GetBytes(request.ToString(Formatting.None));
            using (var stream = http.GetRequestStream()) stream.Write(bytes, 0, bytes.Length);

            HttpWebResponse response;
            try { response = (HttpWebResponse)http.GetResponse(); }
            catch (WebException e) when (e.Response is HttpWebResponse r) { response = r; }
            string body;
            using (response)
            using (var reader = new StreamReader(response.GetResponseStream())) body = reader.ReadToEnd();

            JObject reply;
            try { reply = JObject.Parse(body); }
            catch (JsonException) { throw new RpcException($"{method}: HTTP {(int)response.StatusCode} {body}"); }
            if (reply["error"] != null && reply["error"].Type != JTokenType.Null)
                throw new RpcException($"{method}: {reply["error"]["message"]}");
            return reply["result"];
        }

        T Call<T>(string method, params object[] parameters) => Call(method, parameters).ToObject<T>();

        public int GetBlockCount() => Call<int>("getblockcount");
        public string GetBlockhash(int height) => Call<string>("getblockhash", height);
        public Block GetBlockVerbose(string hash) => Call<Block>("getblock", hash, 2);
        public BlockchainInfo GetBlockchainInfo() => Call<BlockchainInfo>("getblockchaininfo");
        public decimal GetBalance() => Call<decimal>("getbalance");
        public Transaction DecodeRawTransaction(string hex) => Call<Transaction>("decoderawtransaction", hex);

        public string NameRegister(string name, string value) => Call<string>("name_register", name, value);

        public string NameUpdate(string name, string value, JObject options) =>
            options == null ? Call<string>("name_update", name, value) : Call<string>("name_update", name, value, options);

        public ChimaeraName NameShow(string name) => Call<ChimaeraName>("name_show", name);
        public IEnumerable<ChimaeraName> GetNameList() => Call<List<ChimaeraName>>("name_list");
        public IEnumerable<IChimaeraName> GetNamePending() => Call<List<ChimaeraName>>("name_pending");
        public bool GetIsUpdatePendingForName(string name) => GetNamePending().Any(n => n.Name == name);
    }
}
