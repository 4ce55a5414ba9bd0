/*
 * Walks the chain one hash at a time, following each block's next or previous hash as chosen by
 * the direction field. Current fetches the block again from Chimaera.GetBlock on every read.
 * LastHash holds the hash left behind by the last successful MoveNext. An empty or null neighbour
 * hash ends the walk without moving.
 */
using BitcoinWrapper.Data;
using System.Collections.Generic;

namespace ChimaeraPlatform
{
    /// <summary>
    /// Wraps the block enumeration with a predictable interface
    /// </summary>
    internal class BlockchainEnumerator : IEnumerator<Block>
    {
        internal BlockchainTransportDirection direction;
        private string startingBlockHash;
        private string currentHash;
        public string LastHash { get; private set; }

        internal BlockchainEnumerator(string startingBlockHash)
        {
            this.startingBlockHash = currentHash = startingBlockHash;
        }

        public Block Current => Chimaera.GetBlock(currentHash);
        public string CurrentHash => currentHash;

        public void Dispose()
        {
            startingBlockHash = currentHash = null;
        }

        public bool MoveNext()
        {
            // At the end of the chain the position stays put, and LastHash keeps its older value.
            string next = NextHash;
            if (string.IsNullOrEmpty(next)) return false;
            LastHash = currentHash;
            currentHash = next;
            return true;
        }

        public bool HasNext()
        {
            string next = NextHash;
            if (string.IsNullOrEmpty(next)) return false;
            return true;
        }

        public void Reset()
        {
            currentHash = startingBlockHash;
        }

        string NextHash => direction == BlockchainTransportDirection.Forward ?
            Current.NextBlockHash :
            Current.PreviousBlockHash;

        object System.Collections.IEnumerator.Current => Current;
    }
}
