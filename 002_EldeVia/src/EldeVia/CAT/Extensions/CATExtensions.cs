using UnityEngine;
using EldeVia.CAT.Values;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace EldeVia.CAT.Extensions
{
	public static class CATExtensions
	{
		// I really want to add a 'HasParameter' to the animator component. The default one uses strings btw.
		public static bool HasParameter(this Animator animator, string parameterName)
		{
			// null or empty string normally counts as 'true' in our implementations, but has no use on an animator
			if (string.IsNullOrEmpty(parameterName)) return false;

			// get around Animator bug where it throws errors if it's not active
			if (!animator.gameObject.activeInHierarchy) return false;

			foreach (AnimatorControllerParameter param in animator.parameters)
			{
				if (param.name == parameterName)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Throws a NullReferenceException if thingA is null, because Equals is called on it.
		/// </summary>
		public static bool CheckEquals(this object thingA, object thingB)
		{
			// Added to support arrays, lists as inputs for GenerateConditions.cs - which AND's multiple conditions together
			// It's easier to add this directly here then having the user add a new CATCondition type
			if (thingA.Equals(thingB)) return true;

			// Two lists with the same items in the same order count as equal. For example, [1,2]
			// equals [1,2] but not [2,1]. Items are compared with object.Equals, so nested lists
			// compare by reference.
			if (thingA is IList && thingB is IList)
			{
				IList listA = thingA as IList;
				IList listB = thingB as IList;
				if (listA.Count != listB.Count) return false;

				for (int i = 0; i < listA.Count; i++)
				{
					if (!object.Equals(listA[i], listB[i]))
					{
						return false;
					}
				}
				return true;
			}

			return false;
		}

		/// <summary>
		/// Mark that the specified property has changed on a game object's Data Binding component.
		/// </summary>
		public static void MarkPropertyChanged(this GameObject component, string propertyName)
		{
			// Only the first DataBindingEvents on the object is marked, and a missing binding is
			// silently ignored.
			DataBindingEvents binding = component.GetComponent<DataBindingEvents>();
			if (binding == null) return;

			binding.MarkChanged(propertyName);
		}
	}
}
