using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using EldeVia.CAT.Values;

namespace EldeVia.CAT
{
	// Class used for linking DropdownValues to Dropdowns
	[RequireComponent(typeof(Dropdown))]
	public class UIDropdownDataBind : DataBindBase
	{
		// Value of the selected index
		public IntegerValue dropdownValue;
		// GameObject option
		public GameObjectValue selectedOption;
		// List of GameObject values used as an option source
		public GameObjectListValue optionList = new GameObjectListValue(CATargetType.None);

		// Private reference to the dropdown on the same object
		private Dropdown dropdown;
		// Private reference to the UIDropdownEvents class on the same object
		private UIDropdownEvents dropdownEvents;
		// Private list of GameObject
		private List<GameObject> options;
		// Private list of ModifyDataBindText for modify actions
		private List<ModifyDataBindText> modifyActions;
		// Private bool used to ignore dropdown events while we are setting the dropdown ourselves
		private bool updating;

		// Used to get our needed references to the dropdown component on the same object
		protected void Awake()
		{
			dropdown = GetComponent<Dropdown>();
			dropdownEvents = gameObject.GetOrAddComponent<UIDropdownEvents>();
			modifyActions = new List<ModifyDataBindText>(GetComponents<ModifyDataBindText>());
			dropdownEvents.Subscribe(dropdownEvents.EventName, UpdateValues);
		}
		// Function used for binding all of the values to the data we need
		protected override void BindData()
		{
			base.BindData();

			// The flag stays set while the dropdown is filled, so the change events this raises
			// are ignored by UpdateValues and do not write back into the data.
			updating = true;
			try
			{
				if (dropdownValue.IsReference)
				{
					valueSubs.Add(dropdownValue.Subscribe(context, UpdateDropdown));
					dropdown.value = dropdownValue.GetValue(context);
				}
				if (optionList.IsReference)
				{
					// The list is built before selectedOption is resolved because IndexOf below
					// needs options to be filled.
					UpdateList(null);
					valueSubs.Add(optionList.Subscribe(context, UpdateList));
				}
				if (selectedOption.IsReference)
				{
					// Here options is only filled if optionList is a reference; an option missing
					// from the list gives an index of -1.
					if (options != null)
					{
						dropdown.value = options.IndexOf(selectedOption.GetValue(context));
					}
					valueSubs.Add(selectedOption.Subscribe(context, UpdateDropdownFromOption));
				}
			}
			finally
			{
				updating = false;
			}
		}

		// Function used for rebuilding the dropdown's options from the option list value
		private void UpdateList(CATEvent evt)
		{
			options = optionList.GetValue(context);

			if (options != null)
			{
				// A null list leaves the old entries shown, while options itself becomes null.
				dropdown.options.Clear();
				for (int i = 0; i < options.Count; i++)
				{
					string body = options[i].name;

					foreach (ModifyDataBindText mod in modifyActions)
					{
						body = mod.ModifyBody(context, body);
					}
					dropdown.options.Add(new Dropdown.OptionData(body));
				}
			}
		}
		// Function used for updating our values if the dropdown has been modified by hand
		private void UpdateValues(CATEvent evt)
		{
			// This skips the change events raised by our own writes to dropdown.value, so they do
			// not loop back into the data.
			if(updating)
			{
				return;
			}

			Dropdown dropdownEvt = (evt.data as Dropdown);

			if (dropdownValue.IsReference)
			{
				dropdownValue.SetValue(context, dropdownEvt.value);
			}
			if (selectedOption.IsReference && options != null)
			{
				// The index from the dropdown reads straight from options, so the two lists must
				// stay the same length and order.
				selectedOption.SetValue(context, options[dropdownEvt.value]);
			}
		}
		// Function used for updating our dropdown if the value has been changed
		private void UpdateDropdown(CATEvent evt)
		{
			updating = true;
			try
			{
				dropdown.value = CoerceData<int>(evt.data);
			}
			finally
			{
				updating = false;
			}
		}
		// Function used for updating our values after the selected option value changes
		private void UpdateDropdownFromOption(CATEvent evt)
		{
			updating = true;
			try
			{
				if (options != null)
				{
					dropdown.value = options.IndexOf(selectedOption.GetValue(context));
				}
			}
			finally
			{
				updating = false;
			}
		}
		// Override of the ValidateData function in order for proper Inspector validation
		public override List<ValidationResult> Validate()
		{
			List<ValidationResult> results = base.Validate();
			results.AddRange(ValidateField("dropdownValue"));
			results.AddRange(ValidateField("selectedOption"));
			results.AddRange(ValidateField("optionList"));
			return results;
		}
	}
}
