/*
 * Two UI actions drive a paged first-time-user dialog. OpenFTUEWindowAction instantiates the
 * dialog prefab under a parent and hands the page list to a StringListValueComponent inside it. It
 * fills in the title, the first page, the button label, the icon and the background, then polls
 * about twice a second and stops itself once the dialog object is gone. NextFTUEPage runs against
 * an open dialog with the page list and a page index: it shows the page at that index, relabels
 * the button and then advances the index by one. Both actions label the button by the same rule:
 * the final page gets a start label and earlier pages a continue label.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using EldeVia.CAT;
using EldeVia.CAT.Values;
using UnityEngine;
using UnityEngine.UI;

namespace EldeVia.CAT
{
    /// <summary>
    /// Shows the page at currentPage in each dialog that ftuePopup resolves to, then stores
    /// currentPage + 1, so each run moves one page forward; the index is not clamped and must be
    /// below the page count when the action runs.
    /// </summary>
    [CATegory("Action/UI")]
    public class NextFTUEPage : CATInstantAction
    {
        public CATarget ftuePopup;
        public StringListValue pages;
        /// <summary>
        /// Zero-based page index: it is read once before the dialogs are updated and written back
        /// incremented afterwards.
        /// </summary>
        public IntegerValue currentPage;
        
        /// <summary>
        /// Paths are resolved relative to each dialog's transform with Transform.Find, so they must
        /// match the prefab hierarchy or the matching step is skipped.
        /// </summary>
        public StringValue pathToMessageText = new StringValue("ContentPanel/Top/FTUEText");
        public StringValue pathToButtonText = new StringValue("ContentPanel/Bottom/Button/Text");

        protected override void DoAction(CATContext context)
        {
            var messagesList = pages.GetValue(context);
            var currentPageIndex = currentPage.GetValue(context);
            
            ftuePopup.WithTargets(context, (dialog) =>
            {
                var messageTransform = dialog.transform.Find(pathToMessageText.GetValue(context));

                if (messageTransform != null)
                {
                    var messageText = messageTransform.GetComponent<Text>();

                    // An empty page list shows nothing and also avoids indexing into it; the
                    // button and layout updates are nested here, so they are skipped too.
                    if (messageText != null && messagesList.Count > 0)
                    {
                        messageText.text = messagesList[currentPageIndex];

                        // An empty page hides the message text object, and this action does not
                        // reactivate it for later pages.
                        if(messageText.text == string.Empty)
                        {
                            messageText.gameObject.SetActive(false);
                        }

                        var buttonTextTransform = dialog.transform.Find(pathToButtonText.GetValue(context));

                        if(buttonTextTransform != null)
                        {
                            var buttonText = buttonTextTransform.GetComponent<Text>();

                            // With 3 pages, index 0 and index 1 give the continue label, and index
                            // 2 gives the start label because 2 + 1 >= 3.
                            if (currentPageIndex+1 >= messagesList.Count)
                            {
                                buttonText.text = "LETS GO!";
                            }
                            else
                            {
                                buttonText.text = "CONTINUE >";
                            }
                        }

                        // Makes every LayoutGroup in the dialog apply its vertical layout right
                        // away, so the layout fits the new text lengths.
                        dialog.GetComponentsInChildren<LayoutGroup>().ToList().ForEach(layoutGroup =>
                            layoutGroup.SetLayoutVertical());
                    }
                }
            });

            // The increment happens even when no dialog was found or the list was empty.
            currentPage.SetValue(context, currentPageIndex + 1);
        }
    }



    /// <summary>
    /// Long-running action whose run lasts as long as the dialog it spawns: Run builds the dialog,
    /// Stop destroys it, and DialogCheck calls Stop once the dialog has been destroyed some other
    /// way.
    /// </summary>
    [CATegory("Action/UI")]
    [CATDescription("Opens a FTUE window.",
        "prefab: The prefab for the dialog to open",
        "parent: The parent game object to open the dialog under",
        "pathToTitleText: Hierarchy path from the prefab to its title text element",
        "title: Title text for the dialog.",
        "pathToMessageText: Hierarchy path from the prefab to its message text element",
        "messagePrefix: Message prefix for the dialog",
        "messageBody: Message body for the dialog",
        "messageSuffix: Message suffix for the dialog",
        "messageColor: Message color for the dialog",
        "pathToIcon: Hierarchy path from the prefab to its icon element",
        "icon: Icon to show",
        "showIcon: Whether to show the icon")]
    public class OpenFTUEWindowAction : CATAction
    {
        #region Inputs
        [TooltipAttribute("The prefab for the dialog to open")]
        public GameObject prefab;

        [TooltipAttribute("The parent game object to open the dialog under")]
        public CATarget parent;

        [SpaceAttribute]
        [TooltipAttribute("Hierarchy path from the prefab to its title text element")]
        public StringValue pathToTitleText = new StringValue("ContentPanel/Top/Header/Title");

        [TooltipAttribute("Title text for the dialog.")]
        public LocalizedValue title;
        /// <summary>
        /// Page texts: the first is shown at once, and the full list goes to the dialog's
        /// StringListValueComponent.
        /// </summary>
        public StringListValue messages;

        [SpaceAttribute]
        [TooltipAttribute("Hierarchy path from the prefab to its message text element")]
        public StringValue pathToMessageText = new StringValue("ContentPanel/Top/FTUEText");

        [TooltipAttribute("Message color for the dialog")]
        public ColorValue messageColor = new ColorValue(new Color(1, 0, 0));


        [SpaceAttribute]
        [TooltipAttribute("Hierarchy path from the prefab to its icon element")]
        public StringValue pathToIcon = new StringValue("ContentPanel/Top/Header/Icon");

        /// <summary>
        /// Path to the button's Text, which gets the start label when there is one page or fewer
        /// and the continue label otherwise.
        /// </summary>
        [TooltipAttribute("Whether to show the icon")]
        public StringValue pathToButtonText = new StringValue("ContentPanel/Bottom/Button/Text");

        [TooltipAttribute("Icon to show")]
        public SpriteValue icon;

        /// <summary>
        /// When false, the icon object is deactivated instead of being given a sprite.
        /// </summary>
        public BoolValue showIcon = new BoolValue(false);

        /// <summary>
        /// Sets the enabled flag of the Image on the dialog root, so the prefab root must carry an
        /// Image.
        /// </summary>
        public BoolValue showBackground = new BoolValue(false);

        [SpaceAttribute]
        public BoolValue advanceFTUEState = new BoolValue(true);
        #endregion

        #region Outputs
        #endregion

        /// <summary>
        /// Dialog instance for the current run; once Unity destroys it, it compares equal to null,
        /// and DialogCheck relies on that.
        /// </summary>
        GameObject dialog;
        List<EventSubscription> subscriptions;

        public override Deferred Run(CATContext context)
        {
            // A second Run while the action is running defers to the base class and builds no
            // second dialog.
            if (IsRunning)
                return base.Run(context);

            Deferred deferred = base.Run(context);

            subscriptions = new List<EventSubscription>();

            // With no parent target the transform stays null, and Instantiate then places the
            // dialog at the scene root.
            var parentGO = parent.First(context);
            Transform parentTransform = null;
            if (parentGO != null)
                parentTransform = parentGO.transform;
            dialog = Instantiate(prefab, parentTransform);

            // The prefab must contain a StringListValueComponent; it receives the whole page list.
            var messagesText = dialog.GetComponentInChildren<StringListValueComponent>();
            var messagesList = messages.GetValue(context);
            messagesText.SetValue(context, messagesList);

            var titleTransform = dialog.transform.Find(pathToTitleText.GetValue(context));
            if (titleTransform != null)
            {
                var titleText = titleTransform.GetComponent<Text>();
                if (titleText != null)
                {
                    titleText.text = title.GetValue(context);
                }
            }

            var messageTransform = dialog.transform.Find(pathToMessageText.GetValue(context));
            if (messageTransform != null)
            {
                var messageText = messageTransform.GetComponent<Text>();
                if (messageText != null && messagesList.Count > 0)
                {
                    messageText.text = messagesList[0];

                    if(messageText.text == string.Empty)
                    {
                        messageText.gameObject.SetActive(false);
                    }

                    var buttonTextTransform = dialog.transform.Find(pathToButtonText.GetValue(context));

                    if(buttonTextTransform != null)
                    {
                        var buttonText = buttonTextTransform.GetComponent<Text>();
                        // This is the NextFTUEPage rule at index 0: a one-page list gets the start
                        // label and longer lists get the continue label.
                        if (1 >= messagesList.Count)
                        {
                            buttonText.text = "LETS GO!";
                        }
                        else
                        {
                            buttonText.text = "CONTINUE >";
                        }
                    }

                    dialog.GetComponentsInChildren<LayoutGroup>().ToList().ForEach(layoutGroup => 
                        layoutGroup.SetLayoutVertical());
                }
            }

            var iconTransfers = dialog.transform.Find(pathToIcon.GetValue(context));
            if (iconTransfers != null)
            {
                if (showIcon.GetValue(context))
                {
                    var iconImg = iconTransfers.GetComponent<Image>();
                    iconImg.sprite = icon.GetValue(context);
                }
                else
                {
                    iconTransfers.gameObject.SetActive(false);
                }
            }
            dialog.GetComponent<Image>().enabled = showBackground.GetValue(context);

            var advanceStateTransform = dialog.transform.Find("AdvanceFTUEState");
            advanceStateTransform.GetComponent<BoolValueComponent>().SetValue(context, advanceFTUEState.GetValue(context));

            // Started last, so polling begins only after the dialog is fully built; the loop runs
            // while IsRunning holds.
            StartCoroutine(DialogCheck());

            return deferred;
        }

        public override bool Stop()
        {
            if (!IsRunning)
                return base.Stop();

            // Only a running action tears down: it unsubscribes every subscription and destroys
            // the dialog before the base Stop runs.
            for (int i = 0; i < subscriptions.Count; ++i)
            {
                subscriptions[i].Unsubscribe();
            }

            Destroy(dialog);

            return base.Stop();
        }

        private IEnumerator DialogCheck()
        {
            // One WaitForSeconds is reused for every iteration, so the dialog is checked about
            // every half second without a new allocation each time.
            WaitForSeconds wait = new WaitForSeconds(0.5f);

            while (IsRunning)
            {
                // Once the dialog is destroyed from elsewhere, the action stops itself instead of
                // staying in the running state.
                if (dialog == null)
                {
                    Stop();
                    break;
                }
                yield return wait;
            }
        }

        public override List<ValidationResult> Validate()
        {
            List<ValidationResult> results = base.Validate();

            // A missing prefab is an error, because Run instantiates it with no null check of its
            // own.
            if (prefab == null)
                results.Add(ValidationResult.Error(this, "prefab", "No prefab is set!"));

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
