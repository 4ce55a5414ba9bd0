/*
 * Shows an activity's status on the required Text component. A pending activity gets a preparing
 * message, a tournament with open slots gets a waiting message, and any other activity shows its
 * remaining blocks. BindData subscribes to changes of the activity reference and to the global
 * OnBlock event, so either one redraws the text, and then draws it once straight away.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Treatfighter.Activities;
using Treatfighter.Models;
namespace EldeVia.CAT {

	[RequireComponent(typeof(Text))]
	public class UIActivityTimeRemainingDataBind : DataBindBase {
		public ActivityValue activity;

	    private Text text;
	    private UITextEvents textEvents;
		
	    protected void Awake() {
	        this.text = GetComponent<Text>();
	        this.textEvents = gameObject.GetOrAddComponent<UITextEvents>();
	    }

	    protected override void BindData()
	    {
	    	base.BindData();
	    	bool setNow = false;
			// Subscriptions and the first draw happen only when the activity is a reference; a
			// literal value leaves the text as it is.
			if (activity.IsReference) {
				valueSubs.Add(activity.Subscribe(context, UpdateText));
				valueSubs.Add(CATEventManager.SubscribeGlobal("OnBlock", UpdateText));
				setNow = true;
			}

	        if (setNow) { UpdateText(null); }
	    }

		private void UpdateText(CATEvent evt)
		{
			string timeRemaining = string.Empty;

			activity.RemoveBinding();
			var targetActivity = activity.GetValue(context);

			if(targetActivity == null)
			{
				// Returning here leaves the text that was shown before on screen.
				return;
			}

			// Determine text based on state of activity.
			if (targetActivity.IsPending)
			{
				timeRemaining = "PENDING";
				// The generic PENDING label stays for a pending activity that matches none of the
				// type checks below.
				if (targetActivity is RecipeInstance)
				{
					timeRemaining = "PREPARING TO COOK";
				}
				else if (targetActivity is BaseTournament)
				{
					timeRemaining = "PREPARING ARENA";
				}
				else if (targetActivity is BaseExpedition)
				{
					timeRemaining = "PREPARING FOR TRAVEL";
				}
				else if (targetActivity is Deconstruction)
				{
					timeRemaining = "PREPARING TO DIE";
				}
				else if (targetActivity is TreatFighterCalculator.Models.SweetenerInstance)
				{
					timeRemaining = "PREPARING TO SWEETEN";
				}
			}
			else if(targetActivity is BaseTournament && ((targetActivity as BaseTournament).OpenSlots > 0))
			{
				timeRemaining = "WAITING FOR PLAYERS";
			}
			else
			{
				timeRemaining = targetActivity.RemainingBlocks.ToString();
				// Example: 1 gives "1 BLOCK REMAINING", and 3 gives "3 BLOCKS REMAINING".
				timeRemaining += targetActivity.RemainingBlocks == 1 ? " BLOCK REMAINING" : " BLOCKS REMAINING";
			}

			this.text.text = timeRemaining;
		}

		public override List<ValidationResult> Validate()
		{
			var results = base.Validate();
			results.AddRange(ValidateField("activity"));
			return results;
		}
	}
}
