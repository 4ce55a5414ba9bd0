/*
 * Abstract MonoBehaviour base that the actions, conditions and event managers here derive from,
 * giving them validation, child lookup and fan-out helpers. Validate warns about immediate child
 * components whose types are not listed on the runtime type's CATAllowSubObjects attribute.
 * Subclasses call base.Validate and append their own findings, often through ValidateField, which
 * relabels a nested value's results with this component and the field name. RunActions and
 * CheckConditions start every item before gathering their Deferreds into one.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Reflection;

namespace EldeVia.CAT
{
	[HelpURL("http://manual.example/catmanual/glossary.html")]
	[CATHelp("http://manual.example/catmanual/glossary.html")]
	[CATegory("Uncategorized")]
	[CATDescription("A CATComponent is the base class for all Conditions, Actions, Triggers, States and State Machines.")]
	public abstract class CATComponent : MonoBehaviour, IValidatable
	{
		protected CATComponent()
		{
			
		}

		#region Validation
		public virtual List<ValidationResult> Validate()
		{
			var results = new List<ValidationResult>();
			
			// Unity's overloaded equality makes a destroyed component compare equal to null, so
			// validating a destroyed object returns an empty list instead of reaching its
			// transform.
			if(this == null)
			{
				return results;
			}
			
			// Child checks happen only when the type carries the attribute. An attribute written
			// with no arguments has an empty type list, so every direct child component is warned
			// about.
			CATAllowSubObjects subObjects = (CATAllowSubObjects) Attribute.GetCustomAttribute(GetType(), typeof(CATAllowSubObjects));
			if(subObjects != null)
			{
				// GetComponentsInChildren also returns components on this object and on deeper
				// descendants, which is why the two filters below exist.
				CATComponent[] components = GetComponentsInChildren<CATComponent>();
				foreach (var child in components)
				{					
					// Ignore the component we're currently in.
					if(child.gameObject == gameObject)
					{
						continue;
					}
					
					// We don't care about grandchildren or any others, just immediate children.
					if(child.transform.parent != transform)
					{
						continue;
					}
					
					
					// Ignore components we're allowed to have.
					bool allowedComponent = false;
					// A child passes if its type equals or derives from any listed type; the loop
					// never breaks early, but the outcome is the same.
					foreach (var type in subObjects.types)
					{
						if(child.GetType().IsSubclassOf(type) || child.GetType() == type)
						{
							allowedComponent = true;
						}
					}

					if(!allowedComponent)
					{
						results.Add(ValidationResult.Warning(this, child.name, "Child " + child.name + " is not allowed and will be ignored."));
					}
				}
			}
			
			return results;
		}
		
		/// <summary>
		/// The nested results are changed in place, so they name this component and field instead
		/// of the nested value.
		/// </summary>
		protected List<ValidationResult> ValidateField(string fieldName, IValidatable value)
		{
			List<ValidationResult> results = value.Validate();
			
			for (int i = 0; i < results.Count; i++) {
				results[i].component = this;
				results[i].name = fieldName;
			}
			
			return results;
		}
		
		protected List<ValidationResult> ValidateField(string fieldName)
		{
			// GetField finds only public fields. A missing name or a null value yields an empty
			// list, while a value that is not IValidatable throws.
			var field = this.GetType().GetField(fieldName);
			if(field == null)
			{
                return new List<ValidationResult>();
			}
			
			object obj = field.GetValue(this);
			if(obj == null)
			{
                return new List<ValidationResult>();
			}
			
			var validatable = (obj as IValidatable);
			if(validatable != null)
			{
				return ValidateField(fieldName, validatable);
			}
			else
			{
				throw new System.ArgumentException("Field '" + fieldName + "' is not IValidatable for '" + this.name + "'");
			}
		}
		#endregion
		
		#region Children
		/// <summary>
		/// Only direct children are inspected, and only the first T on each. Inactive children,
		/// judged by activeSelf alone, are skipped unless includeDisabled is set.
		/// </summary>
		public List<T> FilterChildren<T>(Func<T, bool> filter = null, bool includeDisabled = false) {
			List<T> results = new List<T> ();
			
			for (int i = 0; i < transform.childCount; i++) {
				Transform child = transform.GetChild (i);
				if(!child.gameObject.activeSelf && !includeDisabled) {
					continue;
				}
				
				T component = child.GetComponent<T>();
				if(component == null) {
					continue;
				}
				
				if(filter != null && !filter(component)) {
					continue;
				}
				
				results.Add(component);
			}
			
			return results;
		}
		#endregion
		
		#region Conditions and Actions
		
		/// <summary>
		/// Every action is started, in list order, before any result is awaited. The returned
		/// Deferred comes from GatherResults.
		/// </summary>
		protected Deferred RunActions(List<CATAction> actions, CATContext context)
		{
			var actionStatus = new List<Deferred>();
			
			for (int i = 0; i < actions.Count; i++)
			{
				actionStatus.Add(actions[i].Run(context));
			}
			
			return Deferred.GatherResults(actionStatus);
		}
		
		/// <summary>
		/// Each condition receives the same newTargets list instance.
		/// </summary>
		protected Deferred CheckConditions(List<CATCondition> conditions, CATContext context, List<GameObject> newTargets)
		{
			var conditionCheckStatus = new List<Deferred>();
			
			for (int i = 0; i < conditions.Count; i++)
			{
				conditionCheckStatus.Add(conditions[i].Check(context, newTargets));
			}

			return Deferred.GatherResults(conditionCheckStatus);
		}
		#endregion
	}
}
