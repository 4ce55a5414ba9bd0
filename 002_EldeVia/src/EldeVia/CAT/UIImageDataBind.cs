using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using EldeVia.CAT.Values;

namespace EldeVia.CAT
{
	// Class used for linking Sprite data to Image component
	[RequireComponent(typeof(Image))]
	public class UIImageDataBind : DataBindBase
	{
		// SpriteValue for the image sprite
		public SpriteValue spriteValue;
		// ColorValue of the image color
		public ColorValue imageColorValue;

		// Private reference to the image on the same object
		private Image image;
		private UIImageEvents imageEvents;
		// Private list of potential color modify actions from other binds
		private List<ModifyDataBindColor> modifyColorActions;

		// Used to get our needed references to the image component on the same object, as well as intial setup for some of the values
		protected void Awake()
		{
			image = GetComponent<Image>();
			imageEvents = gameObject.GetOrAddComponent<UIImageEvents>();
			imageEvents.Subscribe(imageEvents.EventName, UpdateValues);
			modifyColorActions = new List<ModifyDataBindColor>(GetComponents<ModifyDataBindColor>());
		}
		// Function used for binding all of the values to the data we need
		protected override void BindData()
		{
			base.BindData();
			if (spriteValue.IsReference)
			{
				valueSubs.Add(spriteValue.Subscribe(context, UpdateSprite));
				// The sprite is set once at bind time; after that, only change events update it.
				image.sprite = spriteValue.GetValue(context);
			}
			if (imageColorValue.IsReference)
			{
				valueSubs.Add(imageColorValue.Subscribe(context, UpdateImageColor));

				Color col = imageColorValue.GetValue(context);
				foreach (ModifyDataBindColor mod in modifyColorActions)
				{
					col = mod.ModifyColor(context, col);
				}

				image.color = col;
			}
			else if (modifyColorActions.Count > 0)
			{
				Color col = image.color;
				foreach (ModifyDataBindColor mod in modifyColorActions)
				{
					col = mod.ModifyColor(context, col);
				}

				image.color = col;
			}
		}
		// Function used for updating our values when the Image component fires its event
		private void UpdateValues(CATEvent evt)
		{
			Image evtImage = (evt.data as Image);

			if (spriteValue.IsReference)
			{
				spriteValue.SetValue(context, evtImage.sprite);
			}
			if (imageColorValue.IsReference && modifyColorActions.Count == 0)
			{
				imageColorValue.SetValue(context, evtImage.color);
			}
		}
		// Function used for updating image's sprite
		private void UpdateSprite(CATEvent evt)
		{
			// A direct cast, so the event data must be a Sprite or null.
			image.sprite = (Sprite)evt.data;
		}
		// Function used for updating image's Color
		private void UpdateImageColor(CATEvent evt)
		{
			// If the event data is null or not a Color, this cast throws.
			Color col = (Color)evt.data;
			foreach (ModifyDataBindColor mod in modifyColorActions)
			{
				col = mod.ModifyColor(context, col);
			}

			image.color = col;
		}
		// Override of the ValidateData function in order for proper Inspector validation
		public override List<ValidationResult> Validate()
		{
			List<ValidationResult> results = base.Validate();

			results.AddRange(ValidateField("spriteValue"));
			results.AddRange(ValidateField("imageColorValue"));

			return results;
		}
	}
}
