/*
 * Shows the icon of a candy type, chosen by an integer value, on the required Image component.
 * BindData subscribes to changes of that value and sets the sprite straight away. Each update sets
 * the icon only when the game service knows the type, so an unknown type leaves the current sprite
 * in place.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Treatfighter.Activities;
using Treatfighter.Models;
using System.Collections.Generic;

namespace EldeVia.CAT {

	[RequireComponent(typeof(Image))]
	public class UIImageCandyIconDataBind : DataBindBase {
		public CAT.Values.IntegerValue candyType;

	    private Image image;
	    private UIImageEvents imageEvents;

	    protected void Awake() {
	        this.image = GetComponent<Image>();
	        this.imageEvents = gameObject.GetOrAddComponent<UIImageEvents>();
	    }

	    protected override void BindData()
	    {
	    	base.BindData();

			valueSubs.Add(candyType.Subscribe(context, UpdateSprite));

			if(TreatfighterGameService.Instance.HasCandyType(candyType.GetValue(context)))
			{
				image.sprite = TreatfighterGameService.Instance.GetCandyIcon(candyType.GetValue(context));
			}
	    }

		private void UpdateSprite(CATEvent evt)
		{
			if(TreatfighterGameService.Instance.HasCandyType(candyType.GetValue(context)))
			{
				image.sprite = TreatfighterGameService.Instance.GetCandyIcon(candyType.GetValue(context));
			}
		}
		
		public override List<ValidationResult> Validate()
		{
			var results = base.Validate();
			results.AddRange(ValidateField("candyType"));
			return results;
		}
	}
}
