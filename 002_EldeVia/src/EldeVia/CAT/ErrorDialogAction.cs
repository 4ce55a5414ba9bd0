/*
 * Shows an error dialog by instantiating a prefab under the first parent target. The title and
 * message Text elements are found by hierarchy path and filled in. A button prefab can be added,
 * and an icon and background image can be shown or hidden. The dialog stays up while the action
 * runs, and Stop unsubscribes the stored subscriptions and destroys the instance. Run and Stop
 * share the dialog and subscriptions fields, so Stop's cleanup depends on Run having filled them.
 */
using System.Collections.Generic;
using EldeVia.CAT.Values;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace EldeVia.CAT
{
	[CATegory("Action/UI")]
	[CATDescription("Opens an error dialog.", "prefab: The prefab for the dialog to open",
		"parent: The parent game object to open the dialog under", "pathToTitleText: Hierarchy path from the prefab to its title text element", "title: Title text for the dialog.",
		"pathToMessageText: Hierarchy path from the prefab to its message text element", "messagePrefix: Message prefix for the dialog", "messageBody: Message body for the dialog",
		"messageSuffix: Message suffix for the dialog", "messageColor: Message color for the dialog", "pathToButton: Hierarchy path from the prefab to its yes / confirmation button element",
		"pathToButtonText: Hierarchy path from the prefab to its yes button text element",
		"buttonText: Text for the yes button", "showButton: Show the yes button or not.",
		"pathToIcon: Hierarchy path from the prefab to its icon element", "icon: Icon to show", "showIcon: Whether to show the icon")]
	public class ErrorDialogAction : CATAction
	{
		[Tooltip("The prefab for the dialog to open")]
		public GameObject prefab;

		[Tooltip("The parent game object to open the dialog under")]
		public CATarget parent;

		[Tooltip("Hierarchy path from the prefab to its title text element")]
		public StringValue pathToTitleText = new StringValue("TextHolder/TitleText");

		[Tooltip("Title text for the dialog.")]
		public LocalizedValue title;

		[Tooltip("Hierarchy path from the prefab to its message text element")]
		public StringValue pathToMessageText = new StringValue("TextHolder/MessageText");

		[Tooltip("Message prefix for the dialog")]
		public LocalizedValue messagePrefix;

		[Tooltip("Message body for the dialog")]
		public LocalizedValue messageBody;

		[Tooltip("Message suffix for the dialog")]
		public LocalizedValue messageSuffix;

		[Tooltip("Message color for the dialog")]
		public ColorValue messageColor = new ColorValue(Color.red);
		
		[Tooltip("Prefab for a button at the bottom of the error dialog.")]
		public GameObject buttonPrefab;

		[Tooltip("Hierarchy path from the prefab to its icon element")]
		public StringValue pathToIcon = new StringValue("Icon");

		[Tooltip("Icon to show")] public
			SpriteValue icon;

		[Tooltip("Whether to show the icon")]
		public BoolValue showIcon = new BoolValue(false);

		/// <summary>
		/// Drives the enabled state of the Image on the dialog root; the false default hides the
		/// background.
		/// </summary>
		public BoolValue showBackground = new BoolValue(false);

		/// <summary>
		/// Instance created by the latest fresh Run; Stop destroys it.
		/// </summary>
		private GameObject dialog = null;
		/// <summary>
		/// Recreated as an empty list on each fresh Run and unsubscribed entry by entry in Stop.
		/// </summary>
		private List<EventSubscription> subscriptions;

		public override Deferred Run(CATContext context)
		{
			// A repeat call while running goes straight to the base, so no second dialog is
			// created.
			if (IsRunning)
				return base.Run(context);

			Deferred deferred = base.Run(context);

			subscriptions = new List<EventSubscription>();

			// Only the first parent target is used; with none, the parent transform stays null and
			// Instantiate places the dialog at the scene root.
			var p = parent.First(context);
			Transform parentTransform = null;
			if (p != null)
			{
				parentTransform = p.transform;
			}
			dialog = Object.Instantiate(prefab, parentTransform);

			// Transform.Find takes a slash-separated path relative to the dialog root; a missing
			// element or missing Text component skips the title without error.
			Transform titleTextDisplay = dialog.transform.Find(pathToTitleText.GetValue(context));
			if (titleTextDisplay != null)
			{
				var textComponent = titleTextDisplay.GetComponent<Text>();
				if (textComponent != null)
				{
					textComponent.text = title.GetValue(context);
				}
			}

			Transform messageDisplay = dialog.transform.Find(pathToMessageText.GetValue(context));
			if (messageDisplay != null)
			{
				var textComponent = messageDisplay.GetComponent<Text>();
				if (textComponent != null)
				{
					// The three localized parts are joined in order, e.g. prefix "Error: " and
					// body "Not found" with an empty suffix give "Error: Not found".
					textComponent.text = messagePrefix.GetValue(context) + messageBody.GetValue(context) +
					                     messageSuffix.GetValue(context);
					// When all three parts come out empty, the message object is deactivated so no
					// empty text element shows.
					if (textComponent.text == string.Empty)
					{
						textComponent.gameObject.SetActive(false);
					}
				}
			}

			if (buttonPrefab != null)
			{
				// The button is parented to the dialog's first child, so the prefab needs at least
				// one child for GetChild(0).
				Object.Instantiate(buttonPrefab, dialog.transform.GetChild(0));
			}

			Transform iconDisplay = dialog.transform.Find(pathToIcon.GetValue(context));
			if (iconDisplay != null)
			{
				// The icon element is expected to carry an Image when showIcon is true; otherwise
				// the element is deactivated instead.
				if (showIcon.GetValue(context))
				{
					Image imageComponent = iconDisplay.GetComponent<Image>();
					imageComponent.sprite = icon.GetValue(context);
				}
				else
				{
					iconDisplay.gameObject.SetActive(false);
				}
			}

			var image = dialog.GetComponent<Image>();
			// The dialog root is expected to carry an Image, and its enabled flag follows
			// showBackground.
			image.enabled = showBackground.GetValue(context);

			return deferred;
		}

		public override bool Stop()
		{
			// When the action is idle, the call only passes to the base and the dialog field is
			// left untouched.
			if (!IsRunning)
				return base.Stop();

			for (int i = 0; i < subscriptions.Count; i++)
			{
				subscriptions[i].Unsubscribe();
			}

			// Removes the instance made by Run before the base marks the action stopped.
			Object.Destroy(dialog);
			return base.Stop();
		}

		public override List<ValidationResult> Validate()
		{
			List<ValidationResult> results = base.Validate();

			// A missing prefab is an error rather than a warning because Run instantiates it
			// directly.
			if (prefab == null)
			{
				results.Add(ValidationResult.Error(this, "prefab", "No prefab is set!"));
			}
			
			results.AddRange(ValidateField("pathToTitleText"));
			results.AddRange(ValidateField("title"));

			results.AddRange(ValidateField("parent"));

			results.AddRange(ValidateField("pathToMessageText"));
			results.AddRange(ValidateField("messagePrefix"));
			results.AddRange(ValidateField("messageBody"));
			results.AddRange(ValidateField("messageSuffix"));

			results.AddRange(ValidateField("pathToButton"));
			results.AddRange(ValidateField("pathToButtonText"));
			results.AddRange(ValidateField("buttonText"));

			results.AddRange(ValidateField("pathToIcon"));
			results.AddRange(ValidateField("icon"));
			results.AddRange(ValidateField("showIcon"));

			return results;
		}
	}
}
