/*
 * Runs one walk along the chain from a starting block to a target block on a thread-pool worker,
 * using a BlockchainEnumerator. Results are reported through callbacks posted to
 * Chimaera.MainContext. Callers chain the fluent On..., While and Until registrations; a late
 * registration for a state already reached fires at once. SetState only moves forward, and after
 * Halted, Completed or Failed, Cleanup drops the enumerator and every callback. The worker first
 * waits until the node reaches the client's starting height, then on each pass waits for the next
 * block, steps, reports progress and checks for the target.
 */
using System;
using System.Linq;
using System.Threading;
using BitcoinWrapper.Data;
using ChimaeraPlatform.Models;
using static ChimaeraPlatform.TransportState;

namespace ChimaeraPlatform
{
    internal class TransportOperation
    {
        internal readonly Block startingBlock, targetBlock;

        TransportOperationDelegate onStarted, onProgress, onHalted, onCompleted, onFailed;
        Func<TransportOperation, bool> whilePredicate, untilPredicate;
        BlockchainEnumerator blockchainEnumerator;
        TransportState state;
        bool processFirstBlock;

        internal TransportOperation(string startingBlockHash, string targetBlockHash, bool procFirstBlock = false)
        {
            startingBlock = Chimaera.GetBlock(startingBlockHash);
            targetBlock = Chimaera.GetBlock(targetBlockHash);
            blockchainEnumerator = new BlockchainEnumerator(startingBlockHash);
            // Direction is fixed at construction from the heights: a higher target walks forward,
            // and an equal or lower one walks rearward.
            blockchainEnumerator.direction = TargetHeight > CurrentHeight ?
                BlockchainTransportDirection.Forward : BlockchainTransportDirection.Rearward;
            processFirstBlock = procFirstBlock;
        }


        internal Block LastBlock => Chimaera.GetBlock(blockchainEnumerator.LastHash);
        internal Block CurrentBlock => blockchainEnumerator.Current;
        internal int CurrentHeight => CurrentBlock.Height;
        internal bool IsFinished => state > Started;
        internal int Remaining => Math.Abs(TargetHeight - CurrentHeight);
        /// <summary>
        /// Span is the full distance. Example: from 100 to 112 it is 12, which is above the
        /// threshold of 10 that Start and Cleanup use for large syncs.
        /// </summary>
        internal int Span => Math.Abs(TargetHeight - StartingHeight);
        internal int StartingHeight => startingBlock.Height;
        internal int TargetHeight => targetBlock.Height;

        internal TransportOperation OnStarted(TransportOperationDelegate action)
        {
            // A start callback registered after Started runs immediately, on the caller's thread.
            if (state >= Started) { action?.Invoke(this); }
            else { onStarted += action; }
            return this;
        }

        internal TransportOperation OnProgress(TransportOperationDelegate action)
        {
            // Progress callbacks added after the walk has finished are dropped rather than stored.
            if (!IsFinished) { onProgress += action; };
            return this;
        }

        internal TransportOperation OnHalted(TransportOperationDelegate action)
        {
            // A halt callback is kept only while the operation has not finished; after completion
            // or failure it never runs.
            if (state == Halted) { action?.Invoke(this); }
            else if (state <= Started) { onHalted += action; }
            return this;
        }

        internal TransportOperation OnCompleted(TransportOperationDelegate action)
        {
            if (state == Completed) { action?.Invoke(this); }
            else { onCompleted += action; }
            return this;
        }

        internal TransportOperation OnFailed(TransportOperationDelegate action)
        {
            if (state == Failed) { action?.Invoke(this); }
            else { onFailed += action; }
            return this;
        }

        internal TransportOperation While(Func<TransportOperation, bool> predicate)
        {
            // Predicates combine into a multicast delegate, and invoking it returns only the last
            // predicate's result.
            whilePredicate += predicate;
            return this;
        }

        internal TransportOperation Until(Func<TransportOperation, bool> predicate)
        {
            untilPredicate += predicate;
            return this;
        }

        internal void Cleanup()
        {
			if (Span > 10) Chimaera.StopLargeSync();
			blockchainEnumerator?.Dispose();
            blockchainEnumerator = null;
            whilePredicate = null;
            untilPredicate = null;
            onStarted = null;
            onProgress = null;
            onCompleted = null;
            onHalted = null;
            onFailed = null;
        }

        internal void Start()
        {
            // A zero span completes at once unless the first block is to be processed. The Started
            // transition after it is then ignored, and the worker sees IsFinished and does nothing.
            if (Span == 0 && !processFirstBlock)
            {
                // We're already where we need to be
                SetState(Completed);
            }
			if (Span > 10) Chimaera.StartLargeSync();

			// Started posts the start callbacks to the main context, so they run later rather than
			// during this call.
			SetState(Started);
            ThreadPool.QueueUserWorkItem(new WaitCallback((object i) =>
            {
                try
                {
                    // BlockchainInfo is read once here and refreshed only inside the waiting loop.
                    BlockchainInfo blockchainInfo = Chimaera.BlockchainInfo;
                    Logger.Log($"[BlockTransporter] Blockchain Info; Headers: {blockchainInfo.headers}, Blocks: {blockchainInfo.blocks}, All blocks verified: {blockchainInfo.IsAllBlocksValidated}");
                    // Blocks the worker until the node has the given height. Example: 50 blocks
                    // behind gives min(100, 20*50/2 = 500) = 100 ms per pass. One block behind
                    // gives 10 ms, but the inner loop still sleeps a full 100 ms once.
                    Action<int> dotSynchronousness = (int height) =>
                    {
                        int deltaBlocks = 0;
                        while (CheckWhilePredicate(false,
                            () => (deltaBlocks = height - blockchainInfo.blocks) > 0))
                        {
                            int elapsed = 0;
                            int duration = Math.Min(100, 20 * deltaBlocks / 2);
                            Logger.Log($"[BlockTransporter] Waiting for blocks to sync: {TimeSpan.FromMilliseconds(duration):g}.");
                            while (CheckWhilePredicate(false, () => elapsed < duration)) { elapsed += 100; Thread.Sleep(100); }
                            blockchainInfo = Chimaera.BlockchainInfo;
                        }
                    };
                    dotSynchronousness(Chimaera.ClientConfiguration.StartingHeight);

                    // Passing true means a while predicate that turns false halts the operation,
                    // which ends this loop because Halted counts as finished.
                    while (CheckWhilePredicate(true))
                    {
                        // A forward walk waits for the block it processes next: the current one
                        // when the first block is processed, else the one after it. A rearward
                        // walk processes blocks the node already had.
                        if (blockchainEnumerator.direction == BlockchainTransportDirection.Forward)
                            dotSynchronousness(blockchainEnumerator.Current.Height + (processFirstBlock ? 0 : 1));
                        // Without processFirstBlock, a forward walk steps before reporting, so the
                        // starting block itself is never reported.
                        if (!processFirstBlock && blockchainEnumerator.direction == BlockchainTransportDirection.Forward && !blockchainEnumerator.MoveNext())
                        {
                            SetState(Completed);
                            break;
                        }

                        // Progress runs on this worker thread, not on the main context;
                        // BlockTransporter's handler sets its CurrentBlock from here.
                        onProgress?.Invoke(this);

                        // check for these prior to enumerating because the enumerator can't go past a block that doesn't exist
                        // (we also don't want to re-process a block)
                        if ((untilPredicate?.Invoke(this) ?? false) ||
                            blockchainEnumerator.CurrentHash == targetBlock.Hash)
                        {
                            // Completed makes IsFinished true, so the next loop check exits even
                            // without a break; the steps below still run once in this pass.
                            SetState(Completed);
                        }

                        // A rearward walk reports its current block and only then steps back, so
                        // unlike a forward walk it includes the starting block.
                        if (blockchainEnumerator.direction == BlockchainTransportDirection.Rearward && !blockchainEnumerator.MoveNext())
                        {
                            SetState(Completed);
                            break;
                        }

                        // do this last for the first block since we always want to process the first block;
                        // a rearward walk has stepped already
                        if (processFirstBlock && blockchainEnumerator.direction == BlockchainTransportDirection.Forward && !blockchainEnumerator.MoveNext())
                        {
                            SetState(Completed);
                            break;
                        }
                    }
                }
                catch (Exception exc)
                {
                    // Any exception in the worker marks the operation Failed, which posts the fail
                    // callbacks and Cleanup; Chimaera is then notified.
                    SetState(Failed);
                    Logger.LogError("[BlockTransport] Exception while performing block transport. Reason: " + exc.Message + "\nStacktrace: " + exc.StackTrace);
                    Chimaera.OnTransportSyncingFailure();
                }
            }));
        }

        internal void Stop()
        {
            SetState(Halted);
        }

        private void SetState(TransportState newState)
        {
            // Rejects backward or repeated transitions and any change after an end state. For
            // example, Halted after Completed is ignored, so only one set of end callbacks ever
            // runs.
            if (newState <= state || IsFinished) return;
            switch (newState)
            {
                case Started:
                    if (Span > 0) Logger.Log($"[BlockTransporter] Transport from {StartingHeight} -> {TargetHeight} started.");
                    // Callbacks are posted to the main context, so they run after this method
                    // returns, by which time the state below is already updated.
                    Chimaera.MainContext.Post(_ => { onStarted?.Invoke(this); onStarted = null; }, null);
                    break;
                case Halted:
                    if (Span > 0) Logger.Log($"[BlockTransporter] Transport from {StartingHeight} -> {TargetHeight} stopped at {CurrentHeight}.");
                    // Cleanup runs inside the posted action after the callbacks, so those
                    // callbacks can still read blocks through the enumerator.
                    Chimaera.MainContext.Post(_ => { onHalted?.Invoke(this); Cleanup(); }, null);
                    break;
                case Completed:
                    if (Span > 0) Logger.Log($"[BlockTransporter] Transport from {StartingHeight} -> {TargetHeight} completed.");
                    Chimaera.MainContext.Post(_ => { onCompleted?.Invoke(this); Cleanup(); }, null);
                    break;
                case Failed:
                    Logger.LogError($"[BlockTransporter] Transport from {StartingHeight} -> {TargetHeight} failed at {CurrentHeight}.");
                    Chimaera.MainContext.Post(_ => { onFailed?.Invoke(this); Cleanup(); }, null);
                    break;
            }
            state = newState;
        }

        bool CheckWhilePredicate(bool okToStop, Func<bool> complement = null)
        {
            if (IsFinished) return false;
            // With okToStop false, a false predicate just returns false. With true, it calls Stop,
            // which makes IsFinished true so the check below returns false.
            if (!(whilePredicate?.Invoke(this) ?? true)) { if (okToStop) Stop(); else return false; }
            return complement != null ? !IsFinished && complement() : !IsFinished;
        }
    }
}
