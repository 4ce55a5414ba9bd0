/*
 * Runs its child actions whenever its child trigger reports a true state and, when the trigger
 * reports false, stops them and runs the Else child actions instead. Run picks the first active
 * child trigger and subscribes a callback that receives a state flag and the targets involved. For
 * a TargetedTrigger with any non-instant action, each newly reported target gets its own
 * instantiated copies of the actions, tracked in _active and destroyed when they finish or when
 * that target drops out; otherwise the original child actions run on all reported targets
 * together. Stop unsubscribes, stops every child and destroys any remaining copies.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace EldeVia.CAT
{
    [CATegory("Action/Utility")]
    [CATAllowSubObjects(typeof(CATAction), typeof(CATrigger))]
    [CATDescription("Requires at least one childed Action and exactly one Trigger. When the Trigger Fires, all childed Actions will run.",
        "triggerForNewTargets: If any targets are added, should this run?")]
    [CATAllowChildActionTypes(CATActionType.Else)]
    public class TriggeredAction : CATAction
    {
        /// <summary>
        /// Maps each target to the per-target copies currently running for it; an entry is removed
        /// once its list empties. It is null outside a run, which the completion callbacks check.
        /// </summary>
        Dictionary<GameObject, List<CATAction>> _active;

        public TriggeredAction()
        { }

        /// <summary>
        /// Are any of the child Actions continuous?
        /// </summary>
        public override bool IsContinuous
        {
            get
            {
                // Only ordinary actions are checked; Else actions do not make this continuous.
                var actions = Actions;
                for (int i = 0; i < actions.Count; i++)
                    if (actions[i].IsContinuous)
                        return true;
                return false;
            }
        }

        /// <summary>
        /// Ordinary actions are children whose name does not contain "else" in any letter case and
        /// whose actionTypes is the default.
        /// </summary>
        public List<CATAction> Actions => FilterChildren<CATAction>(action => { if (action.name.ToLower().Contains("else")) return false; if (action.actionTypes != default(CATActionType)) return false; return true; }, false);

        /// <summary>
        /// Children count as Else actions when actionTypes is Else or their name contains "else",
        /// so naming alone can move an action into this group.
        /// </summary>
        public List<CATAction> ElseActions => FilterChildren<CATAction>(action =>
        {
            if (action.actionTypes == CATActionType.Else) return true;
            if (action.name.ToLower().Contains("else")) return true;
            return false;
        }, false);

        /// <summary>
        ///  Finds the top most Trigger that is a direct child of this object. 
        /// </summary>
        public CATrigger Trigger
        {
            get
            {
                // Scans direct children in hierarchy order and returns the first CATrigger whose
                // own GameObject has activeSelf set, which is why only the top-most trigger is
                // used when several exist.
                for (int i = 0; i < transform.childCount; i++)
                {
                    var comp = transform.GetChild(i).GetComponent<CATrigger>();
                    if (comp == null)
                        continue;
                    if (!comp.gameObject.activeSelf)
                        continue;
                    return comp;
                }
                return null;
            }
        }

        public override Deferred Run(CATContext context)
        {
            // A repeated Run while running only returns the base result; it does not subscribe to
            // the trigger a second time.
            if(IsRunning)
                return base.Run(context);

            var baseDef = base.Run(context);

            var trigger = Trigger;
            var actions = Actions;
            var elseActions = ElseActions;
            bool allInstant = true;
            // A single non-instant action switches a targeted trigger to the per-target copy path
            // below.
            for (int i = 0; i < actions.Count; i++)
            {
                if(!actions[i].IsInstant)
                {
                    allInstant = false;
                    break;
                }
            }

            bool tnt = trigger != null && trigger.TriggerType == CATriggerType.TargetedTrigger;

            // Without an active child trigger the action returns without listening, so no child
            // action runs from it.
            if (trigger == null)
                return baseDef;

            // Each run starts with an empty tracking map.
            _active = new Dictionary<GameObject, List<CATAction>>();

            trigger.StartListening(new CATContext(context), (t, state, newTargets) =>
            {
                if (state)
                {
                    //Stop else actions cause we are back in a win state
                    for (int i = 0; i < elseActions.Count; i++)
                        elseActions[i].Stop();

                    if (tnt && !allInstant)
                    {
                        for (int n = 0; n < newTargets.Count; n++)
                        {
                            // A target that already has copies running is not given a second set.
                            if (!_active.ContainsKey(newTargets[n]))
                            {
                                _active[newTargets[n]] = new List<CATAction>();
                                for (int a = 0; a < actions.Count; a++)
                                {
                                    // Instantiate clones the action's object, so each target runs
                                    // with independent state; the clone runs in a context whose
                                    // target list holds only this target.
                                    var iact = Instantiate(actions[a]);
                                    List<GameObject> nList = new List<GameObject>();
                                    nList.Add(newTargets[n]);
                                    // A copy that finished at once may have removed the entry.
                                    List<CATAction> targetEntry;
                                    if (!_active.TryGetValue(newTargets[n], out targetEntry))
                                    {
                                        targetEntry = new List<CATAction>();
                                        _active[newTargets[n]] = targetEntry;
                                    }
                                    targetEntry.Add(iact);
                                    // AddBoth makes the cleanup run on completion whether it
                                    // succeeds or fails; newTargets[n] is passed through as
                                    // args[0] to find the right entry.
                                    iact.Run(new CATContext(context.owner, nList)).AddBoth((result, args) =>
                                    {
                                        // _active is null after Stop, which has already destroyed
                                        // the copies, so late completions do nothing.
                                        if(_active == null)
                                            return null;

                                        var obj = args[0] as GameObject;
                                        List<CATAction> entry;
                                        if (_active.TryGetValue(obj, out entry))
                                        {
                                            entry.Remove(iact);
                                            // The last finished copy for a target removes that
                                            // target's entry, so the target can get fresh copies
                                            // the next time it is reported.
                                            if (entry.Count == 0)
                                                _active.Remove(obj);
                                        }

                                        //Destroy the duplicated action
                                        Destroy(iact.gameObject);
                                        return null;
                                    }, newTargets[n]);
                                }
                            }
                        }
                    }

                    // The originals run together when the trigger reports no targets, is not
                    // targeted, or every action is instant; a targeted trigger with non-instant
                    // actions and an empty target list therefore still runs the originals.
                    if (newTargets.Count == 0 || !tnt || allInstant)
                    {
                        RunActions(actions, new CATContext(context.owner, newTargets));
                    }
                }
                else
                {
                    if (tnt && !allInstant)
                    {
                        for (int n = 0; n < newTargets.Count; n++)
                        {
                            if (_active.ContainsKey(newTargets[n]))
                            {
                                // The entry is copied because stopping a copy can fire its
                                // completion callback, which removes items from the live list.
                                var targetActions = new List<CATAction>(_active[newTargets[n]]);
                                for (int s = 0; s < targetActions.Count; s++)
                                {
                                    var action = targetActions[s];
                                    Debug.Log("Stopping " + action.name + " for " + newTargets[n].name);
                                    action.Stop();
                                    //Destroy the duplicated action
                                    Destroy(action.gameObject);
                                }
                                // Removing the key here also covers copies whose callbacks did not
                                // remove it.
                                _active.Remove(newTargets[n]);
                            }
                        }
                    }
                    if (newTargets.Count == 0 || !tnt || allInstant)
                    {
                        // Keys and each list are copied before iterating, since stopping copies
                        // can change _active through their callbacks.
                        List<GameObject> keys = new List<GameObject>(_active.Keys);
                        for (int i = 0; i < keys.Count; i++)
                        {
                            List<CATAction> activeActions = new List<CATAction>(_active[keys[i]]);
                            for (int a = 0; a < activeActions.Count; a++)
                            {
                                var action = activeActions[a];
                                action.Stop();
                                    //Destroy the duplicated action
                                    Destroy(action.gameObject);
                            }
                        }
                        _active.Clear();

                        // The original child actions are stopped after all copies are gone.
                        for (int i = 0; i < actions.Count; i++)
                            actions[i].Stop();
                    }

                    // Else actions start only once no target still has running copies; with two
                    // targets active, the first dropping out leaves one entry and the Else actions
                    // wait for the second.
                    if (_active.Count == 0)
                    {
                        //Start the else actions because we are back in a failed state
                        for (int i = 0; i < elseActions.Count; i++)
                        {
                            var action = elseActions[i];
                            // A running Else action is stopped first, so each false report
                            // restarts it with the current targets.
                            if (action.IsRunning)
                                action.Stop();
                            action.Run(new CATContext(context.owner, newTargets));
                        }
                    }
                }
            });

            return baseDef;
        }

        public override bool Stop()
        {
            if (!IsRunning)
                return base.Stop();

            // Unsubscribing first keeps new trigger reports from starting work while the children
            // are being stopped.
            if (Trigger != null)
                Trigger.StopListening();

            var actions = Actions;
            for (int i = 0; i < actions.Count; i++)
                actions[i].Stop();

            actions = ElseActions;
            for (int i = 0; i < actions.Count; i++)
                actions[i].Stop();

            // _active is null when Run found no trigger or Stop already ran.
            if (_active != null)
            {
                var keys = new List<GameObject>(_active.Keys);
                for (int i = 0; i < keys.Count; i++)
                {
                    List<CATAction> curr;
                    if (!_active.TryGetValue(keys[i], out curr) || curr == null)
                        continue;
                    // Copied before stopping for the same reason as in the callback: completions
                    // may edit the entry.
                    curr = new List<CATAction>(curr);
                    for (int a = 0; a < curr.Count; a++)
                    {
                        var action = curr[a];
                        action.Stop();
                        //Destroy the duplicated action
                        Destroy(action.gameObject);
                    }
                }
            }
            // Setting _active to null makes any completion callback that fires later return early.
            _active = null;

            return base.Stop();
        }

        public override List<ValidationResult> Validate()
        {
            var ret = base.Validate();
            // Trigger children are counted for the checks below: more than one gives a warning,
            // none gives an error.
            int count = FilterChildren<CATrigger>(null, false).Count;

            bool hasChild = false;
            // hasChild is set by any direct child carrying a CATAction, Else actions included.
            foreach (var item in transform)
                if (((Transform)item).GetComponent<CATAction>() != null)
                    hasChild = true;

            if (count > 1)
                ret.Add(ValidationResult.Warning(this, nameof(TriggeredAction), "You have multiple Triggers childed to this Triggered Action. Triggered Action will only listen to the top most Trigger."));
            else if (count == 0)
                ret.Add(ValidationResult.Error(this, nameof(TriggeredAction), "You need at least one Trigger childed to Triggered Action."));

            if (!hasChild)
                ret.Add(ValidationResult.Warning(this, nameof(TriggeredAction), "You have no Actions childed to this Triggered Action. Nothing will happen."));

            return ret;
        }
    }
}
