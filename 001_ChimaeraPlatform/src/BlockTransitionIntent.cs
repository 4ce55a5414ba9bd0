/*
 * Small value that describes moving the chain tip to a hash, optionally marked as forked at a
 * common hash or as unrecoverable. Execute hands the whole value to
 * Chimaera.ExecuteBlockTransitionIntent.
 */
using System;
using ChimaeraPlatform.Models;
using BitcoinWrapper.Data;

namespace ChimaeraPlatform
{
    internal struct BlockTransitionIntent
    {
        internal string commonHash;
        internal bool isUnrecoverable;
        internal bool isForkDetected;
        internal string tipHash;

        internal static BlockTransitionIntent To(string hash)
        {
            return new BlockTransitionIntent { tipHash = hash };
        }

        /// <summary>
        /// An unrecoverable transition also counts as a fork. Returning this gives back the
        /// modified struct copy, so chain the calls and keep the result.
        /// </summary>
        internal BlockTransitionIntent Unrecoverable()
        {
            isUnrecoverable = true;
            isForkDetected = true;
            return this;
        }

        internal BlockTransitionIntent ForkedAt(string hash)
        {
            isForkDetected = true;
            commonHash = hash;
            return this;
        }

        internal void Execute(Action onComplete = null)
        {
            Chimaera.ExecuteBlockTransitionIntent(this, onComplete);
        }
    }
}
