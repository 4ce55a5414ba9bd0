// Stand-in for the wallet RPC wrapper's data types: the shapes the node's JSON-RPC replies carry.
using System.Collections.Generic;
using ChimaeraWrapper.Data;
using Newtonsoft.Json;

namespace BitcoinWrapper.Data
{
    public class Block
    {
        [JsonProperty("hash")] public string Hash { get; set; }
        [JsonProperty("height")] public int Height { get; set; }
        [JsonProperty("previousblockhash")] public string PreviousBlockHash { get; set; }
        [JsonProperty("nextblockhash")] public string NextBlockHash { get; set; }
        [JsonProperty("time")] public long Time { get; set; }
        [JsonProperty("rngseed")] public string Rngseed { get; set; }
        [JsonProperty("tx")] public List<Transaction> Tx { get; set; } = new List<Transaction>();
    }

    public class Transaction
    {
        [JsonProperty("txid")] public string TxId { get; set; }
        [JsonProperty("vout")] public List<Vout> Vout { get; set; } = new List<Vout>();
    }

    public class Vout
    {
        [JsonProperty("value")] public decimal Value { get; set; }
        [JsonProperty("n")] public int N { get; set; }
        [JsonProperty("scriptPubKey")] public ScriptPubKey ScriptPubKey { get; set; } = new ScriptPubKey();
    }

    public class ScriptPubKey
    {
        [JsonProperty("nameOp")] public NameOperation NameOp { get; set; }
        [JsonProperty("addresses")] public List<string> Addresses { get; set; } = new List<string>();
    }

    public struct BlockchainInfo
    {
        public int headers;
        public int blocks;
        public bool IsAllBlocksValidated => blocks >= headers;
    }
}

namespace ChimaeraWrapper.Data
{
    namespace Interfaces
    {
        public interface IChimaeraName
        {
            string Name { get; }
            string Value { get; }
            string Op { get; }
            string Txid { get; set; }
        }
    }

    /// <summary>A name operation carried by a transaction output.</summary>
    public class NameOperation : Interfaces.IChimaeraName
    {
        [JsonProperty("op")] public string Op { get; set; }
        [JsonProperty("name")] public string Name { get; set; }
        [JsonProperty("value")] public string Value { get; set; }
        [JsonProperty("txid")] public string Txid { get; set; }
    }

    /// <summary>A name as name_list, name_show and name_pending report it.</summary>
    public class ChimaeraName : NameOperation
    {
        [JsonProperty("ismine")] public bool IsMine { get; set; }
        public override string ToString() => Name;
    }
}
