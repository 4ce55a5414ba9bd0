/*
 * Groups the GameObjects that stand for one list entry, so that several identical entries can be
 * shown as a single row. Quantity adds up what each item carries and Name comes from the first
 * item.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using TreatFighterCalculator;
using TreatFighterCalculator.Models;

namespace EldeVia.CAT{
	public class CollapsedListItem{
		private List<GameObject> itemList;

		public CollapsedListItem(GameObject listItem){
			itemList = new List<GameObject>{ listItem };
		}

		/// <summary>
		/// The list is copied, so later changes to the caller's list do not reach this group.
		/// </summary>
		public CollapsedListItem(List<GameObject> items){
			itemList = new List<GameObject>(items);
		}
		
		/// <summary>
		/// Sums each item's quantity: an ActivityRewardInstance or BundledGoody adds its own
		/// Quantity, and any other object counts as one. For example, a BundledGoody of 3 plus one
		/// plain item gives 4.
		/// </summary>
		public int Quantity{
			get{
				int quan = 0;
				foreach(var item in itemList){
					// Every item must carry an ObjectHolderComponent, because its Object is read
					// without a null check.
					var holder = item.GetComponent<ObjectHolderComponent>().Object;
					if(holder is Treatfighter.Models.ActivityRewardInstance){
						quan += (holder as Treatfighter.Models.ActivityRewardInstance).Quantity;
					}
					else if(holder is BundledGoody){
						quan += (holder as BundledGoody).Quantity;
					}
					else{
						quan++;
					}
				}
				return quan;
			}
		}
		
		/// <summary>
		/// Uses the goody name when the first item holds a BundledGoody, and otherwise the
		/// GameObject name. It returns an empty string when the group is empty.
		/// </summary>
		public string Name{
			get{
				if(itemList.Count == 0){
					return string.Empty;
				}
				var holder = itemList[0].GetComponent<ObjectHolderComponent>().Object;
				if(holder is BundledGoody){
					return (holder as BundledGoody).Goody.Name;
				}
				return itemList[0].name;
			}
		}

		/// <summary>
		/// Contains checks for this exact instance, so adding an item twice does not count its
		/// quantity twice.
		/// </summary>
		public void AddItem(GameObject item){
			if(itemList.Contains(item)){
				return;
			}
			itemList.Add(item);
		}

        public void AddRange(List<GameObject> items)
        {
            foreach (var item in items)
            {
                AddItem(item);
            }
        }
	}
}
