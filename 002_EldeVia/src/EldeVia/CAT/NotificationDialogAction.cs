/*
 * Opens a dialog by instantiating a prefab and filling in its parts, then keeps it open until the
 * action is stopped. Run creates the prefab under the first object of parent. It then finds the
 * title, message, button, button text and icon children by paths relative to the new root, and
 * writes localized strings or a sprite into those that exist and carry the expected component.
 * When the button is enabled, Run subscribes to its click event, and a click calls Stop, which
 * releases the subscriptions and destroys the dialog. Missing children or components are skipped
 * silently, so a prefab needs only the parts it uses.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using EldeVia.CAT.Values;

namespace EldeVia.CAT {
    /// <summary>
    /// Notification dialog action.
    /// </summary>
    [CATegory("Action/UI")]
    [CATDescription(
        "Opens a notification dialog.",
        "prefab: The prefab for the dialog to open",
        "parent: The parent game object to open the dialog under",
        "pathToTitleText: Hierarchy path from the prefab to its title text element",
        "title: Title text for the dialog.",
        "pathToMessageText: Hierarchy path from the prefab to its message text element",
        "messagePrefix: Message prefix for the dialog",
        "messageBody: Message body for the dialog",
        "messageSuffix: Message suffix for the dialog",
        "messageColor: Message color for the dialog",
        "pathToButton: Hierarchy path from the prefab to its yes / confirmation button element",
        "pathToButtonText: Hierarchy path from the prefab to its yes button text element",
        "buttonText: Text for the yes button",
        "showButton: Show the yes button or not.",
        "pathToIcon: Hierarchy path from the prefab to its icon element",
        "icon: Icon to show",
        "showIcon: Whether to show the icon"
    )]
    public class NotificationDialogAction : CATAction {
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
        /// Hierarchy path from the prefab to its title text element
        /// </summary>
        [Tooltip("Hierarchy path from the prefab to its title text element")]
        public StringValue pathToTitleText = new StringValue("TitleText");

        /// <summary>
        /// Title text for the dialog.
        /// </summary>
        [Tooltip("Title text for the dialog.")]
        public LocalizedValue title;

        /// <summary>
        /// Hierarchy path from the prefab to its message text element
        /// </summary>
        [Tooltip("Hierarchy path from the prefab to its message text element")]
        public StringValue pathToMessageText = new StringValue("MessageText");

        /// <summary>
        /// Message prefix for the dialog
        /// </summary>
        [Tooltip("Message prefix for the dialog")]
        public LocalizedValue messagePrefix;

        /// <summary>
        /// Message body for the dialog
        /// </summary>
        [Tooltip("Message body for the dialog")]
        public LocalizedValue messageBody;

        /// <summary>
        /// Message suffix for the dialog
        /// </summary>
        [Tooltip("Message suffix for the dialog")]
        public LocalizedValue messageSuffix;

        /// <summary>
        /// Message color for the dialog
        /// </summary>
        [Tooltip("Message color for the dialog")]
        public ColorValue messageColor = new ColorValue(Color.red);

        /// <summary>
        /// Hierarchy path from the prefab to its yes / confirmation button element
        /// </summary>
        [Tooltip("Hierarchy path from the prefab to its yes / confirmation button element")]
        public StringValue pathToButton = new StringValue("ConfirmationButton");

        /// <summary>
        /// Hierarchy path from the prefab to its yes button text element
        /// </summary>
        [Tooltip("Hierarchy path from the prefab to its yes button text element")]
        public StringValue pathToButtonText = new StringValue("ConfirmationButton/Text");

        /// <summary>
        /// Text for the yes button
        /// </summary>
        [Tooltip("Text for the yes button")]
        public LocalizedValue buttonText = new LocalizedValue("Ok");
        /// <summary>
        /// Show the yes button or not.
        /// </summary>
        [Tooltip("Show the yes button or not.")]
        public BoolValue showButton = new BoolValue(true);

        /// <summary>
        /// Hierarchy path from the prefab to its icon element
        /// </summary>
        [Tooltip("Hierarchy path from the prefab to its icon element")]
        public StringValue pathToIcon = new StringValue("Icon");

        /// <summary>
        /// Icon to show
        /// </summary>
        [Tooltip("Icon to show")]
        public SpriteValue icon;

        /// <summary>
        /// Show the icon?
        /// </summary>
        [Tooltip("Whether to show the icon")]
        public BoolValue showIcon = new BoolValue(false);

        /// <summary>
        /// The instance of prefab created by the latest run; Stop destroys it, and a new run
        /// replaces the reference.
        /// </summary>
        private GameObject dialog;
        /// <summary>
        /// Event subscriptions made during Run, kept so Stop can release them before the dialog is
        /// destroyed.
        /// </summary>
        private List<EventSubscription> subscriptions;

        /// <summary>
        /// A call while already running goes straight to base.Run and creates no second dialog, so
        /// the dialog field is not overwritten while one is open.
        /// </summary>
        public override Deferred Run(CATContext context) {
            if (IsRunning) {
                return base.Run(context);
            }

            var a = base.Run(context);

            subscriptions = new List<EventSubscription>();
            // Only the first object the parent target resolves to is used; when it resolves to
            // nothing, parent_transform stays null and Instantiate places the dialog at the scene
            // root.
            var parent_obj = parent.First(context);
            Transform parent_transform = null;
            if (parent_obj != null) {
                parent_transform = parent_obj.transform;
            }
            dialog = GameObject.Instantiate(prefab, parent_transform);
            // Transform.Find takes a slash-separated path relative to the dialog root, so
            // "ConfirmationButton/Text" reaches a grandchild; a path that matches nothing returns
            // null and that part is skipped.
            var titleT = dialog.transform.Find(pathToTitleText.GetValue(context));
            if (titleT != null) {
                var title_text = titleT.GetComponent<Text>();
                if (title_text != null) {
                    title_text.text = title.GetValue(context);
                }
            }
            var messageT = dialog.transform.Find(pathToMessageText.GetValue(context));
            if (messageT != null) {
                var msgText = messageT.GetComponent<Text>();
                if (msgText != null) {
                    // The three localized parts are joined with no separator, so a prefix "Score:
                    // ", body "12" and suffix " pts" give "Score: 12 pts".
                    msgText.text = messagePrefix.GetValue(context) + messageBody.GetValue(context) + messageSuffix.GetValue(context);
                }
            }
            // With showButton false, the button child is neither wired nor relabeled, so clicking
            // it does not stop the action and the dialog stays until Stop is called some other
            // way.
            if(showButton.GetValue(context)) {
                var buttonT = dialog.transform.Find(pathToButton.GetValue(context));
                if (buttonT != null) {
                    var button = buttonT.GetComponent<Button>();
                    if (button != null) {
                        // The event relay component is added only if the button lacks one, and the
                        // subscription listens on that component's own event name.
                        var ube = button.gameObject.GetOrAddComponent<UIButtonEvents>();
                        subscriptions.Add(ube.Subscribe(ube.EventName, OnButtonClicked));
                    }
                }
                var btnTextT = dialog.transform.Find(pathToButtonText.GetValue(context));
                if (btnTextT != null) {
                    var btnText = btnTextT.GetComponent<Text>();
                    if (btnText != null) {
                        btnText.text = buttonText.GetValue(context);
                    }
                }
            }
            var iconT = dialog.transform.Find(pathToIcon.GetValue(context));
            if (iconT != null) {
                // With showIcon true, the sprite from icon is assigned to the Image on that child;
                // with it false, the child is deactivated, so a found icon element ends up either
                // filled or hidden.
                if (showIcon.GetValue(context)) {
                    var img = iconT.GetComponent<Image>();
                    img.sprite = icon.GetValue(context);
                }
                else {
                    iconT.gameObject.SetActive(false);
                }
            }

            return a;
        }

        /// <summary>
        /// Stopping a running action first detaches every button subscription and then destroys the
        /// dialog, so no click handler remains attached to the object being torn down. Stopping an
        /// idle action only defers to the base.
        /// </summary>
        public override bool Stop() {
            if (!IsRunning) {
                return base.Stop();
            }

            for (var i = 0; i < subscriptions.Count; i++) {
                subscriptions[i].Unsubscribe();
            }

            // This is UnityEngine.Object.Destroy, which removes the dialog and its children after
            // the current frame's update rather than at once.
            Object.Destroy(dialog);

            return base.Stop();
        }

        /// <summary>
        /// The click event's data is ignored; any click on the wired button closes the dialog
        /// through Stop.
        /// </summary>
        private void OnButtonClicked(CATEvent evt) {
            Stop();
        }

        /// <summary>
        /// Collects the base results, reports a missing prefab as an error, and adds the
        /// field-level checks that ValidateField returns for each named field.
        /// </summary>
        public override List<ValidationResult> Validate() {
            var validation = base.Validate();

            if (prefab == null) {
                validation.Add(ValidationResult.Error(this, "prefab", "No prefab is set!"));
            }

            validation.AddRange(ValidateField("pathToTitleText"));
            validation.AddRange(ValidateField("title"));

            validation.AddRange(ValidateField("parent"));

            validation.AddRange(ValidateField("pathToMessageText"));
            validation.AddRange(ValidateField("messagePrefix"));
            validation.AddRange(ValidateField("messageBody"));
            validation.AddRange(ValidateField("messageSuffix"));

            validation.AddRange(ValidateField("pathToButton"));
            validation.AddRange(ValidateField("pathToButtonText"));
            validation.AddRange(ValidateField("buttonText"));

            validation.AddRange(ValidateField("pathToIcon"));
            validation.AddRange(ValidateField("icon"));
            validation.AddRange(ValidateField("showIcon"));

            return validation;
        }
    }
}
