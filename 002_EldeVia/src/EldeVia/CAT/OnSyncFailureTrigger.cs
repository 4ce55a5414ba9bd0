/*
 * Holds two platform-event triggers that both fire with the context's targets and both force
 * fireOnce off. OnSyncFailureTrigger fires true through the conductor's queue each time Chimaera
 * reports a syncing failure. It can also reset to false on start. WalletRunningTrigger follows
 * wallet availability. It can fire the current Chimaera.IsWalletRunning on start, and then fires
 * only on transitions when the wallet becomes available or unavailable.
 */
using System.Collections.Generic;
using UnityEngine;
using EldeVia.CAT;
using EldeVia.CAT.Values;
using ChimaeraPlatform;
using ChimaeraPlatform.Activities;

namespace EldeVia.CAT
{
    public class OnSyncFailureTrigger : CATrigger
    {
        /// <summary>
        /// These are the targets captured from the context at start and passed to every Fire call.
        /// </summary>
        List<GameObject> targets;

        public override Deferred StartListening(CATContext context, TriggerCallback callback)
        {
            if (IsListening == true)
            {
                return base.StartListening(context, callback);
            }

            // The failure handler is attached before base.StartListening runs.
            Chimaera.OnSyncingFailure += OnSyncingFailure;

            // fireOnce is forced to false regardless of its configured value.
            this.fireOnce = false;

            Deferred result = base.StartListening(context, callback);

            this.targets = context.targets;

            if (this.checkOnStart == true)
            {
                // The start check fires false, so the trigger begins in its off state until the
                // first failure.
                this.Fire(false, this.targets);
            }


            return result;
        }

        void OnSyncingFailure()
        {
            // The fire is queued through the conductor rather than called in the event handler.
            // Each failure queues its own Fire(true), with no triggered check.
            Conductor.GetConductor().QueueCallFromThread((x) => {

                Fire(true, targets);
            });
        }

        public override void StopListening()
        {
            if (IsListening == false)
            {
                return;
            }

            Chimaera.OnSyncingFailure -= OnSyncingFailure;

            base.StopListening();
        }
    }

    public class WalletRunningTrigger : CATrigger
    {
        List<GameObject> targets;

        public override Deferred StartListening(CATContext context, TriggerCallback callback)
        {
            if (IsListening == true)
            {
                return base.StartListening(context, callback);
            }

            // fireOnce is forced to false before the base class starts listening.
            this.fireOnce = false;

            Deferred result = base.StartListening(context, callback);

            this.targets = context.targets;

            if (this.checkOnStart == true)
            {
                // The start check reports the wallet's current running state, true or false.
                this.Fire(Chimaera.IsWalletRunning, this.targets);
            }

            // The availability handlers are attached after the optional start check.
            ChimaeraPlatform.Utilities.Wallet.OnWalletBecameUnavailable += WalletNotOpen;

            ChimaeraPlatform.Utilities.Wallet.OnWalletBecameAvailable += WalletOpen;

            return result;
        }

        void WalletNotOpen()
        {
            // This fires false only if the trigger is currently triggered, so repeated unavailable
            // events do nothing.
            if (this.triggered == true)
            {
                Fire(false, this.targets);
            }
        }

        void WalletOpen()
        {
            // This fires true only on a transition from untriggered.
            if (this.triggered == false)
            {
                Fire(true, this.targets);
            }
        }

        public override void StopListening()
        {
            if (IsListening == false)
            {
                return;
            }

            ChimaeraPlatform.Utilities.Wallet.OnWalletBecameUnavailable -= WalletNotOpen;

            ChimaeraPlatform.Utilities.Wallet.OnWalletBecameAvailable -= WalletOpen;

            base.StopListening();
        }
    }
}
