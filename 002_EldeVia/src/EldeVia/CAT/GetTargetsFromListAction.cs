/*
 * Runs its child actions with targets drawn from a GameObject list. The targets can be the whole
 * list, a start/end or start/count index range, or a random pick of count items from either,
 * optionally removing the pulled items from the source. Run builds a child context whose targets
 * start as the list value, narrows them, and hands the result to the base ActionList. Out-of-range
 * indices are clamped to the list size, and negative ones wrap from the end. Validate flags
 * literal values that fall outside the list or reverse the range.
 */
using System.Collections.Generic;
using EldeVia.CAT.Values;
using UnityEngine;
using UnityEngine.Serialization;

namespace EldeVia.CAT
{
    [CATegory("Action/Target Management")]
    [CATDescription("Returns a List of Targets from a GameObject List.",
        "list: The List of GameObjects to pull from.",
        "all: Should all GameObjects in the list be pulled?",
        "start: The first index to pull a GameObject from.",
        "end: The last index to pull a GameObject from.",
        "remove: Should the pulled GameObjects be removed from the original list?",
        "random: Select targets at random from the range.",
		"count: Number of targets to select if random or useCount is set.",
		"useCount: Whether to use the count instead of end.")]
    
    public class GetTargetsFromListAction : ActionList
    {
        [Tooltip("The List of GameObjects to pull from.")]
        public GameObjectListValue list;

        [Tooltip("Should all GameObjects in the list be pulled?")]
        public BoolValue all;

        [Tooltip("The first index to pull a GameObject from.")] 
        public IntegerValue start = new IntegerValue(0);

        [Tooltip("The last index to pull a GameObject from.")] 
        public IntegerValue end = new IntegerValue(1);

        [Tooltip("Should the pulled GameObjects be removed from the original list?")]
        public BoolValue remove;
        
        [Tooltip("Select targets at random from the range.")]
        public BoolValue random;

        [Tooltip("Whether to use the count instead of end.")]
        public BoolValue useCount;
        
        [Tooltip("Number of random targets to select if random is set.")]
        public IntegerValue count;
        
        public override Deferred Run(CATContext context)
        {
            CATContext newContext = new CATContext(context);
            
            newContext.targets = list.GetValue(context);
            // With all set, start, end and useCount are ignored.
            if (all.GetValue(context))
            {
				if (random.GetValue(context))
				{
					List<GameObject> selection = new List<GameObject>();
					int numSelected = count.GetValue(context);
					// The loop stops early when the pool empties; without remove the same object
					// can be picked again, e.g. count 3 from [A, B] may give [A, A, B].
					for(int i = 0; i < numSelected && newContext.targets.Count > 0; i ++)
					{
						int whichOne = Random.Range(0, newContext.targets.Count);
						selection.Add(newContext.targets[whichOne]);
						if(remove.GetValue(context))
						{
							// The pick is removed from the list being drawn from, so later picks
							// cannot repeat it.
							newContext.targets.RemoveAt(whichOne);
						}
					}
					// Only the selection reaches the children.
					newContext.targets = selection;
					return base.Run(newContext);
				}
				// Without random, remove stores a new empty list while the children still get the
				// targets read earlier.
				if (remove.GetValue(context))
				{
					list.SetValue(context, new List<GameObject>());
				}
				return base.Run(newContext);
            }

            List<GameObject> subList = new List<GameObject>();
            
            int startIndex = start.GetValue(context);
            int endingIndex = end.GetValue(context);

            if (useCount.GetValue(context))
            {
				// useCount sets an exclusive end at start + count, e.g. start 2 with count 3 pulls
				// indices 2, 3 and 4.
				endingIndex = startIndex + count.GetValue(context);
            }
            
            // A start past the end drops to the last index, e.g. start 7 on 5 items becomes 4; an
            // empty list gives -1, and the early return below handles it.
            if (startIndex >= newContext.targets.Count)
            {
                startIndex = newContext.targets.Count - 1;
            }

            // The end is exclusive and capped at Count.
            if (endingIndex > newContext.targets.Count)
            {
                endingIndex = newContext.targets.Count;
            }

            // An empty list is passed straight to the children with no selection made.
            if (newContext.targets.Count == 0)
            {
                return base.Run(newContext);
            }

            // Negative indices count from the end, e.g. start -2 on 5 items becomes 3, and end -1
            // becomes 4, which leaves the last item out.
            while (startIndex < 0)
            {
                startIndex = newContext.targets.Count + startIndex;
            }
            while (endingIndex < 0)
            {
                endingIndex = newContext.targets.Count + endingIndex;
            }

            // The bounds check skips indices outside the list; a range with end at or below start
            // gathers nothing.
            for (int i = startIndex; i < endingIndex; i++)
            {
                if (i < newContext.targets.Count && i >= 0)
                {
                    subList.Add(newContext.targets[i]);
                } 
            }
            if (random.GetValue(context))
            {
                List<GameObject> selection = new List<GameObject>();
                int numSelected = count.GetValue(context);
                for(int i = 0; i < numSelected && subList.Count > 0; i ++)
                {
                    // Picks from subList, which holds the clamped and wrapped range.
                    int whichOne = Random.Range(0, subList.Count);
                    selection.Add(subList[whichOne]);
                    if(remove.GetValue(context))
                    {
                        // List.Remove takes the first matching object out of targets, and RemoveAt
                        // drops the pick from subList so it cannot be drawn again.
                        newContext.targets.Remove(subList[whichOne]);
                        subList.RemoveAt(whichOne);
                    }
                }
                newContext.targets = selection;
            }
            else
            {
                // e.g. start 1 and end 3 on [A, B, C, D] gather [B, C], and removing them leaves
                // [A, D].
                if (remove.GetValue(context))
                {
                    // Removal uses the adjusted start and the items gathered into subList.
                    newContext.targets.RemoveRange(startIndex, subList.Count);

                }
                // The children receive the gathered range.
                newContext.targets = subList;
            }

            return base.Run(newContext);
        }

        public override List<ValidationResult> Validate()
        {
            List<ValidationResult> results = base.Validate();

            results.AddRange(ValidateField("list"));
            results.AddRange(ValidateField("all"));
            results.AddRange(ValidateField("start"));
            results.AddRange(ValidateField("end"));
            results.AddRange(ValidateField("remove"));
            
            // Only literal values are checked, since referenced values are known only at run time.
            if (!start.IsReference && start.value < 0)
            {
                results.Add(ValidationResult.Error(this, "start", "Start Value cannot be less than the List's starting index."));
            }

            // An end equal to Count passes, because the end is exclusive.
            if (!end.IsReference && !list.IsReference && end.value > list.value.Count)
            {
                results.Add(ValidationResult.Error(this, "end", "End Value cannot be greater than the List's size."));
            }

            if (!start.IsReference && !end.IsReference && end.value < start.value)
            {
                results.Add(ValidationResult.Error(this, "start", "Start cannot be less than End."));
                results.Add(ValidationResult.Error(this, "end", "Start cannot be less than End."));
            }

            // An empty literal list is an error, while a referenced list is not checked here.
            if (!list.IsReference && list.value.Count == 0)
            {
                results.Add(ValidationResult.Error(this, "list", "The List is empty, nothing will happen."));
            }
            
            return results;
        }
    }
}
