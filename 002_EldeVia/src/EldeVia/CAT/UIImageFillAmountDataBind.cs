using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using EldeVia.CAT.Values;

namespace EldeVia.CAT
{
	// Class used for linking float data to the Image component's fill amount

	[RequireComponent(typeof(Image))]
	public class UIImageFillAmountDataBind : DataBindBase
	{
		// FloatValue for the image fill amount
		public FloatValue imageFillAmount = new FloatValue(1.0f);

		// Private reference to the image on the same object
		private Image image;
		private UIImageEvents imageEvents;

		// Used to get our needed references to the image component on the same object, as well as intial setup for some of the values
		protected void Awake()
		{
			image = GetComponent<Image>();
			imageEvents = gameObject.GetOrAddComponent<UIImageEvents>();
			imageEvents.Subscribe(imageEvents.EventName, UpdateValues);
		}

		// Function used for binding all of the values to the data we need
		protected override void BindData()
		{
			base.BindData();
			if (imageFillAmount.IsReference)
			{
				valueSubs.Add(imageFillAmount.Subscribe(context, UpdateImageFillAmount));
				// The default of 1 is a full fill; on the Image component, fill amounts run from 0
				// to 1.
				image.fillAmount = imageFillAmount.GetValue(context);
			}
		}

		// Function used for updating our values when the Image component fires its event
		private void UpdateValues(CATEvent evt)
		{
			Image evtImage = (evt.data as Image);

			if (imageFillAmount.IsReference)
			{
				imageFillAmount.SetValue(context, evtImage.fillAmount);
			}
		}

		// Function used for updating image's sprite
		private void UpdateSprite(CATEvent evt)
		{
			image.sprite = (Sprite)evt.data;
		}

		// Function used for updating image's fill amount
		private void UpdateImageFillAmount(CATEvent evt)
		{
			// A direct cast, so the event data must be a boxed float; an int or double payload
			// throws.
			image.fillAmount = (float)evt.data;
		}

		// Override of the ValidateData function in order for proper Inspector validation
		public override List<ValidationResult> Validate()
		{
			List<ValidationResult> results = base.Validate();

			results.AddRange(ValidateField("imageFillAmount"));

			return results;
		}
	}
}
