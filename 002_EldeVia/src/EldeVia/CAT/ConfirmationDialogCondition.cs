/*
 * Shows a dialog built from a prefab and resolves the check to true or false when the user presses
 * its yes or no button. DoCheck instantiates the prefab and fills in the title, message, button
 * labels and icon by finding child transforms at configurable hierarchy paths. It also subscribes
 * click handlers on the buttons and returns a deferred that is still pending. Either click handler
 * calls Cleanup, which removes every stored subscription and destroys the dialog, and then
 * completes that deferred. The dialog, the subscriptions and the deferred live in fields, so a
 * second check on this instance replaces the ones held for the first.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using CAT = EldeVia.CAT;
using CATValues = EldeVia.CAT.Values;

namespace EldeVia.CAT
{
    /// <summary>
    /// Opens a confirmation dialog and returns either true or false depending on the user's actions.
    /// </summary>
    [CATegory("Condition/UI")]
    [CATDescription("Opens a confirmation dialog and returns either true or false depending on the user's actions.",
        "prefab: The prefab for the dialog to open",
        "parent: The parent game object to open the dialog under",
        "pathToTitleText: Hierarchy path from the prefab to its title text element",
        "title: Title text for the dialog.",
        "pathToMessageText: Hierarchy path from the prefab to its message text element",
        "messagePrefix: Message prefix for the dialog",
        "messageBody: Message body for the dialog",
        "messageSuffix: Message suffix for the dialog",
        "messageColor: Message color for the dialog",
        "pathToYesButton: Hierarchy path from the prefab to its yes / confirmation button element",
        "pathToYesButtonText: Hierarchy path from the prefab to its yes button text element",
        "yesButtonText: Text for the yes button",
        "pathToNoButton: Hierarchy path from the prefab to its no / cancel button element",
        "pathToNoButtonText: Hierarchy path from the prefab to its no button text element",
        "noButtonText: Text for the no button",
        "showNoButton: Whether to show the no button",
        "pathToIcon: Hierarchy path from the prefab to its icon element",
        "icon: Icon to show",
        "showIcon: Whether to show the icon"
    )]
    public class ConfirmationDialogCondition : CATCondition
    {
        public ConfirmationDialogCondition()
        {
        }

        /// <summary>
        /// The prefab for the dialog to open
        /// </summary>
        [Tooltip("The prefab for the dialog to open")]
        public GameObject prefab;

        /// <summary>
        /// The parent game object to open the dialog under
        /// </summary>
        [Tooltip("The parent game object to open the dialog under")]
        public CATarget parent;

        /// <summary>
        /// Hierarchy path from the prefab to its title text element.
        /// </summary>
        [Tooltip("Hierarchy path from the prefab to its title text element")]
        public CATValues.StringValue pathToTitleText = new CATValues.StringValue("Content/TitleText");

        /// <summary>
        /// Title text for the dialog.
        /// </summary>
        [Tooltip("Title text for the dialog.")]
        public CATValues.LocalizedValue title;

        /// <summary>
        /// Hierarchy path from the prefab to its message text element.
        /// </summary>
        [Tooltip("Hierarchy path from the prefab to its message text element")]
        public CATValues.StringValue pathToMessageText = new CATValues.StringValue("Content/MessageText");

        /// <summary>
        /// Message prefix for the dialog
        /// </summary>
        [Tooltip("Message prefix for the dialog")]
        public CATValues.LocalizedValue messagePrefix;

        /// <summary>
        /// Message body for the dialog
        /// </summary>
        [Tooltip("Message body for the dialog")]
        public CATValues.LocalizedValue messageBody;

        /// <summary>
        /// Message suffix for the dialog
        /// </summary>
        [Tooltip("Message suffix for the dialog")]
        public CATValues.LocalizedValue messageSuffix;

        /// <summary>
        /// Message color for the dialog
        /// </summary>
        [Tooltip("Message color for the dialog")]
        public CATValues.ColorValue messageColor = new CATValues.ColorValue(new Color(1.0f, 0.8f, 0.0f));

        /// <summary>
        /// Hierarchy path from the prefab to its yes / confirmation button element.
        /// </summary>
        [Tooltip("Hierarchy path from the prefab to its yes / confirmation button element")]
        public CATValues.StringValue pathToYesButton = new CATValues.StringValue("Content/Buttons/ConfirmationButton");

        /// <summary>
        /// Hierarchy path from the prefab to its yes button text element.
        /// </summary>
        [Tooltip("Hierarchy path from the prefab to its yes button text element")]
        public CATValues.StringValue pathToYesButtonText = new CATValues.StringValue("Content/Buttons/ConfirmationButton/Text");

        /// <summary>
        /// Text for the yes button
        /// </summary>
        [Tooltip("Text for the yes button")]
        public CATValues.LocalizedValue yesButtonText = new CATValues.LocalizedValue("Ok");

        /// <summary>
        /// Hierarchy path from the prefab to its no / cancel button element.
        /// </summary>
        [Tooltip("Hierarchy path from the prefab to its no / cancel button element")]
        public CATValues.StringValue pathToNoButton = new CATValues.StringValue("Content/Buttons/CancelButton");

        /// <summary>
        /// Hierarchy path from the prefab to its no button text element.
        /// </summary>
        [Tooltip("Hierarchy path from the prefab to its no button text element")]
        public CATValues.StringValue pathToNoButtonText = new CATValues.StringValue("Content/Buttons/CancelButton/Text");

        /// <summary>
        /// Text for the no button
        /// </summary>
        [Tooltip("Text for the no button")]
        public CATValues.LocalizedValue noButtonText = new CATValues.LocalizedValue("Cancel");

        /// <summary>
        /// Whether to show the no button
        /// </summary>
        [Tooltip("Whether to show the no button")]
        public CATValues.BoolValue showNoButton = new CATValues.BoolValue(true);

        /// <summary>
        /// Hierarchy path from the prefab to its icon element.
        /// </summary>
        [Tooltip("Hierarchy path from the prefab to its icon element")]
        public CATValues.StringValue pathToIcon = new CATValues.StringValue("Content/Icon");

        /// <summary>
        /// Icon to show
        /// </summary>
        [Tooltip("Icon to show")]
        public CATValues.SpriteValue icon;

        /// <summary>
        /// Whether to show the icon
        /// </summary>
        [Tooltip("Whether to show the icon")]
        public CATValues.BoolValue showIcon = new CATValues.BoolValue(false);

        /// <summary>
        /// Dialog instance created by the latest DoCheck. Cleanup destroys it.
        /// </summary>
        private GameObject dialog;
        /// <summary>
        /// Button subscriptions made by the latest DoCheck, kept so Cleanup can unsubscribe each
        /// one before the dialog is destroyed.
        /// </summary>
        private List<EventSubscription> subscriptions;
        /// <summary>
        /// Pending result returned by DoCheck. The yes handler completes it with true and the no
        /// handler with false.
        /// </summary>
        private Deferred deferred;

        /// <summary>
        /// Each missing piece is skipped silently. If a path finds no transform, or the transform
        /// lacks the expected Text, Button or Image component, that part of the prefab is left as
        /// it is.
        /// </summary>
        protected override Deferred DoCheck(CATContext context, List<GameObject> newTargets)
        {
            // A new list and deferred are made for each check, because the handlers complete
            // whatever these fields hold when the click arrives.
            subscriptions = new List<EventSubscription>();
            deferred = new Deferred();

            // open the dialog
            GameObject parentObject = parent.First(context);

            // If the parent target resolves to no object, parentTransform stays null and
            // Instantiate places the dialog at the scene root.
            Transform parentTransform = null;
            if (parentObject != null)
            {
                parentTransform = parentObject.transform;
            }

            // Validate reports an unset prefab as an error.
            dialog = GameObject.Instantiate(prefab, parentTransform);

            // set title
            Transform titleTextTransform = dialog.transform.Find(pathToTitleText.GetValue(context));
            if (titleTextTransform != null)
            {
                Text titleText = titleTextTransform.GetComponent<Text>();
                if (titleText != null)
                {
                    // The title is upper-cased, so a title of "Quit game" shows as "QUIT GAME".
                    titleText.text = title.GetValue(context).ToUpper();
                }
            }

            // set message
            Transform messageTextTransform = dialog.transform.Find(pathToMessageText.GetValue(context));
            if (messageTextTransform != null)
            {
                Text messageText = messageTextTransform.GetComponent<Text>();
                if (messageText != null)
                {
                    // Prefix, body and suffix are each upper-cased and joined with no separator,
                    // so any spacing must be inside the values. For example, "Delete ", "save 3"
                    // and "?" give "DELETE SAVE 3?".
                    messageText.text = messagePrefix.GetValue(context).ToUpper() + messageBody.GetValue(context).ToUpper() + messageSuffix.GetValue(context).ToUpper();
                    messageText.color = messageColor.GetValue(context);
                }
            }

            // set up OK button
            Transform yesButtonTransform = dialog.transform.Find(pathToYesButton.GetValue(context));
            if (yesButtonTransform != null)
            {
                Button yesButton = yesButtonTransform.GetComponent<Button>();
                if (yesButton != null)
                {
                    UIButtonEvents uiButtonEvents = yesButton.gameObject.GetOrAddComponent<UIButtonEvents>();
                    // The click arrives through a UIButtonEvents component on the button's object.
                    // The subscription is stored so Cleanup can remove it.
                    subscriptions.Add(uiButtonEvents.Subscribe(uiButtonEvents.EventName, OnYesButtonClicked, false));
                }
            }

            // The yes label is looked up whether or not a yes Button was found, and it is set as
            // given, without upper-casing.
            Transform yesButtonTextTransform = dialog.transform.Find(pathToYesButtonText.GetValue(context));
            if (yesButtonTextTransform != null)
            {
                Text yesButtonText = yesButtonTextTransform.GetComponent<Text>();
                if (yesButtonText != null)
                {
                    yesButtonText.text = this.yesButtonText.GetValue(context);
                }
            }

            // set up cancel button
            Transform noButtonTransform = dialog.transform.Find(pathToNoButton.GetValue(context));
            if (noButtonTransform != null)
            {
                // When showNoButton is false, the no button is hidden instead of wired up. Only
                // the yes handler can then complete the deferred, and it can complete only with
                // true.
                if (showNoButton.GetValue(context))
                {
                    Button noButton = noButtonTransform.GetComponent<Button>();
                    if (noButton != null)
                    {
                        UIButtonEvents uiButtonEvents = noButton.gameObject.GetOrAddComponent<UIButtonEvents>();
                        subscriptions.Add(uiButtonEvents.Subscribe(uiButtonEvents.EventName, OnNoButtonClicked, false));
                    }

                    // The no-button label is looked up and set only when that button is shown.
                    Transform noButtonTextTransform = dialog.transform.Find(pathToNoButtonText.GetValue(context));
                    if (noButtonTextTransform != null)
                    {
                        Text noButtonTextText = noButtonTextTransform.GetComponent<Text>();
                        if (noButtonTextText != null)
                        {
                            noButtonTextText.text = this.noButtonText.GetValue(context);
                        }
                    }
                }
                else
                {
                    noButtonTransform.gameObject.SetActive(false);
                }
            }

            // set icon
            Transform iconTransform = dialog.transform.Find(pathToIcon.GetValue(context));
            if (iconTransform != null)
            {
                // With the default showIcon of false, the icon object is deactivated. The sprite
                // is assigned only when showIcon is true.
                if (this.showIcon.GetValue(context))
                {
                    Image iconImage = iconTransform.GetComponent<Image>();
                    if (iconImage != null)
                    {
                        iconImage.sprite = this.icon.GetValue(context);
                    }
                }
                else
                {
                    iconTransform.gameObject.SetActive(false);
                }
            }

            // Returned still pending. Continuations on the check result run only after a button
            // click completes it.
            return deferred;
        }

        /// <summary>
        /// Unsubscribes every stored button subscription, then destroys the dialog instance. Both
        /// click handlers call this before completing the deferred, so teardown is requested before
        /// any continuation on the check result runs.
        /// </summary>
        private void Cleanup()
        {
            // clean up
            for (int i = 0; i < subscriptions.Count; i++)
            {
                subscriptions[i].Unsubscribe();
            }

            GameObject.Destroy(dialog);
        }

        /// <summary>
        /// Yes resolves the check to true. The no handler below resolves it to false.
        /// </summary>
        private void OnYesButtonClicked(CATEvent evt)
        {
            Cleanup();
            deferred.Callback(true);
        }

        private void OnNoButtonClicked(CATEvent evt)
        {
            Cleanup();
            deferred.Callback(false);
        }

        /// <summary>
        /// Only the prefab gets an explicit error here. The other fields are passed by name to the
        /// shared ValidateField check, in the order listed.
        /// </summary>
        public override List<ValidationResult> Validate()
        {
            List<ValidationResult> results = base.Validate();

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
            results.AddRange(ValidateField("pathToYesButton"));
            results.AddRange(ValidateField("pathToYesButtonText"));
            results.AddRange(ValidateField("yesButtonText"));
            results.AddRange(ValidateField("pathToNoButton"));
            results.AddRange(ValidateField("pathToNoButtonText"));
            results.AddRange(ValidateField("noButtonText"));
            results.AddRange(ValidateField("showNoButton"));
            results.AddRange(ValidateField("pathToIcon"));
            results.AddRange(ValidateField("icon"));
            results.AddRange(ValidateField("showIcon"));

            return results;
        }
    }
}
