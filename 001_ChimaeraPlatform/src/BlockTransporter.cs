/*
 * Tracks the block the game currently sits on and moves it along the chain through one
 * TransportOperation at a time. TransportTo builds an operation from the current block's hash and
 * wires the operation's progress into the CurrentBlock setter. That setter refuses jumps of more
 * than one height and raises OnBlockChanged at each step. Assigning through the TransportOperation
 * setter stops the old operation, and raises the will-begin or did-complete event only when the
 * transporting state actually flips. Initialize must run before TransportTo, because TransportTo
 * reads the current block's hash.
 */
using System;
using BitcoinWrapper.Data;
using ChimaeraPlatform.Models;
using ChimaeraPlatform.Interfaces;

namespace ChimaeraPlatform
{
    public class BlockTransporter
    {
        internal static event BlockDelegate OnBlockChanged;
        public static event Action OnBlockchainTransportWillBegin;
        public static event Action OnBlockchainTransportDidComplete;

        BitcoinWrapper.Data.Block currentBlock;
        TransportOperation currentOperation;

        internal void Initialize(string startingHash)
        {
            var operation = currentOperation;
            // Through the setter, so a running transport halts and its end is announced.
            TransportOperation = null;
            operation?.Cleanup();
            // A new starting point is not a step, so the one-block rule does not apply.
            currentBlock = null;
            CurrentBlock = Chimaera.GetBlock(startingHash);
        }

        internal BitcoinWrapper.Data.Block CurrentBlock
        {
            get => currentBlock;
            private set
            {
                if (currentBlock != null)
                {
                    // Example: moving from height 100 to 102 in one assignment throws, while 100
                    // to 101 or 100 to 99 passes.
                    if (Math.Abs(currentBlock.Height - value.Height) > 1)
                    {
                        throw new Exception(
                            $"Block transport attempted to skip a block! {currentBlock.Height} {value.Height}");
                    }
                }
                currentBlock = value;
                OnBlockChanged?.Invoke(currentBlock);
            }
        }

        internal int CurrentBlockHeight => CurrentBlock.Height;
        /// <summary>
        /// True only while an operation exists whose state has not passed Started.
        /// </summary>
        internal bool IsTransporting => !(TransportOperation?.IsFinished ?? true);
        TransportOperation TransportOperation
        {
            get => currentOperation;
            set
            {
                // This is read before Stop, because stopping moves the old operation past Started
                // and would make it look idle.
                bool wasTransporting = IsTransporting;
                currentOperation?.Stop();
                if ((currentOperation = value) != null)
                {
                    if (!wasTransporting) OnBlockchainTransportWillBegin?.Invoke();
                }
                else if (wasTransporting)
                {
                    OnBlockchainTransportDidComplete?.Invoke();
                }
            }
        }

        internal TransportOperation TransportTo(string hash, bool processFirstBlock = false)
        {
            return this.TransportOperation = new TransportOperation(currentBlock.Hash, hash, processFirstBlock)
                .OnProgress((TransportOperation o) => CurrentBlock = o.CurrentBlock);
        }

        internal BlockTransporter StopTransporting()
        {
            currentOperation?.Stop();
            return this;
        }
    }
}
