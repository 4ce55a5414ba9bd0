using System;
using System.Collections.Generic;
using UnityEngine;
using EldeVia.CAT;
using EldeVia;
using EldeVia.Storage;
using EldeVia.Localization;

namespace EldeVia.Quests
{
    /// <summary>
    /// Keeps the character's quests as child objects of this service's transform, plus a separate
    /// list of names of completed quests. A quest counts as loaded only while its object is an
    /// active child, and its order among the children decides TopQuest.
    /// </summary>
    public class QuestService : ServiceBehaviour, IQuestService
    {
        /// <summary>
        /// Null until the storage callback in Initialize runs, so GrantQuest and ResetQuest throw
        /// if called before HasLoaded is true.
        /// </summary>
        List<CompletedQuest> completedQuests;
        bool hasLoaded;

        public bool HasLoaded { get { return hasLoaded; } }
        public List<CompletedQuest> CompletedQuests { get { return completedQuests; } }

		/// <summary>
		/// Gets the loaded quests.
		/// </summary>
		/// <value>The quests.</value>
		public List<Quest> LoadedQuests {
			// Builds a fresh list on every read, so callers may modify it, but repeated reads walk
			// the child list each time.
			get {
				List<Quest> quests = new List<Quest>();
				for (int i = 0; i < transform.childCount; i++) {
					Quest quest = transform.GetChild (i).GetComponent<Quest> ();
					if (quest == null) {
						continue;
					}
					// Uses activeSelf, not activeInHierarchy, so a quest whose own object is
					// switched off is skipped even though its parent stays active.
					if (!quest.gameObject.activeSelf) {
						continue;
					}
					quests.Add (quest);
				}
				return quests;
			}
		}

        /// <summary>
        /// Gets the active quests.
        /// </summary>
        /// <value>The quests.</value>
        public List<Quest> ActiveQuests
        {
            get
            {
                List<Quest> quests = new List<Quest>();
                for (int i = 0; i < transform.childCount; i++)
                {
                    Quest quest = transform.GetChild(i).GetComponent<Quest>();
                    if (quest == null)
                    {
                        continue;
                    }
                    if (!quest.gameObject.activeSelf)
                    {
                        continue;
                    }
                    if (quest.Status != QuestStatus.Active)
                    {
                        continue;
                    }
                    quests.Add(quest);
                }
                return quests;
            }
        }

        public Quest TopQuest
        {
            get
            {
                // Child order decides which quest is on top. With active quests at child indices 2
                // and 5, the one at index 2 is returned.
                List<Quest> quests = ActiveQuests;
                if (quests.Count == 0)
                {
                    return null;
                }
                return quests[0];
            }
		}

		/// <summary>
		/// Same filter as LoadedQuests but returns the GameObjects, for callers that bind to
		/// objects rather than Quest components.
		/// </summary>
		public List<GameObject> BindableQuests {
			get {
				List<GameObject> quests = new List<GameObject>();
				for (int i = 0; i < transform.childCount; i++) {
					Quest quest = transform.GetChild (i).GetComponent<Quest> ();
					if (quest == null) {
						continue;
					}
					if (!quest.gameObject.activeSelf) {
						continue;
					}
					quests.Add (quest.gameObject);
				}
				return quests;
			}
		}

		public LocalizationService LocService {
			get {
				return Conductor.instance.GetLocalServiceByInterface<ILocalizationService> () as LocalizationService;
			}
		}

		/// <summary>
		/// Initialize the specified conductor for quests.
		/// </summary>
		/// <param name="conductor">Conductor.</param>
		public void Initialize(Conductor conductor) {

            // Everything runs inside the conductor's initialized callback, so HasLoaded stays
            // false and completedQuests stays null until that callback fires.
            conductor.CallOnInitialized((Conductor obj) => {
                //  NOTE: There is a potential race condition between a service
                //          having been initialized and the persistence code configuring
                //          itself.  Therefore, we're using a laborious callback mechanism
                //          in this one special case.
                IStorageService ssvc = conductor.GetLocalServiceByInterface<IStorageService>();
                if (ssvc != null) {
                    // Stored quests are instantiated under this transform. Only after that can
                    // ActiveQuests see them, which is why the lookup happens inside the callback.
                    ssvc.LoadList<Quest>(
                        StorageUtilities.GenerateGenericStorageKeys(
                            StorageLevel.Character
                        ),
                        null,
                        transform
                    ).AddCallback(delegate (object ignored, object[] ignoredArgs) {
                        List<Quest> quests = ActiveQuests; // all active quests are populated from storage
                        for (int i = 0; i < quests.Count; i++) {
                            Quest quest = quests[i];
                            // Restored quests need the same completion hook GrantQuest adds.
                            // Without it a quest loaded as Active would never move to the
                            // completed list or leave the active store.
                            quest.Subscribe("Status", delegate (CATEvent evt) {
                                QuestStatus status = (QuestStatus)evt.data;
                                if (status == QuestStatus.Complete) {
                                    CompletedQuest completedQuest = new CompletedQuest(
                                        evt.source.name
                                    );
                                    // Guarded because this handler can fire before the
                                    // completed-quest list below has finished loading.
                                    if (completedQuests != null) {
                                        completedQuests.Add(completedQuest);
                                    }
                                    // Saves the completion record first and then removes the quest
                                    // entry, so the quest is never missing from both stores.
                                    ssvc.UpdateListItem(completedQuest);

                                    ssvc.DeleteListItem(evt.source.GetComponent<Quest>());
                                }
                            }, false);
                        }
                        // Completed quests load second and are not attached to any transform. They
                        // are plain records rather than scene objects.
                        ssvc.LoadList<CompletedQuest>(
                            StorageUtilities.GenerateGenericStorageKeys(
                                StorageLevel.Character
                            ),
                            null,
                            null
                        ).AddCallback(delegate (object result, object[] args) {
                            // If storage gives back something that is not a List<CompletedQuest>,
                            // the as cast leaves completedQuests null.
                            completedQuests = result as List<CompletedQuest>;
                            hasLoaded = true;
                            // OnQuestsLoaded fires only on this storage path. The path with no
                            // storage service sets hasLoaded but fires no event.
                            CATEventManager.FireGlobalEvent(gameObject, "OnQuestsLoaded", gameObject);
                            return result;
                        });
                        return ignored;
                    });
                }
                else {
                    // With no storage service, progress lives only in memory for this session.
                    completedQuests = new List<CompletedQuest>();
                    hasLoaded = true;
                }
            });
        }

        /// <summary>
        /// Do anything this service must do for shutdown.
        /// </summary>
        public Deferred Stop() {
            return Deferred.Succeed(true);
        }

        /// <summary>
        /// Grants the quest to the character.
        /// </summary>
        /// <param name="context">Context.</param>
        /// <param name="quest">Quest.</param>
        public Deferred GrantQuest(CATContext context, Quest quest)
        {
            // NOTE: Currently we only allow a quest to be active once at a time.
            List<Quest> quests = ActiveQuests;
            // Names are compared by GameObject name. An instantiated clone has to keep the
            // template's name for these checks to match.
            for (int i = 0; i < quests.Count; i++) {
                if (quests[i].name == quest.name) {
                    return Deferred.Succeed(false);
                }
            }
            // A completed quest cannot be granted again until ResetQuest removes its record.
            for (int i = 0; i < completedQuests.Count; i++) {
                if (completedQuests[i].name == quest.name) {
                    return Deferred.Succeed(false);
                }
            }
            // Grants only after the quest's own CanGrant resolves true. A false result is passed
            // straight through.
            return quest.CanGrant(context).AddCallback(
                delegate(object result, object[] args) {
                    if(!(bool)result) {
                        return result;
                    }
                    // Reuses an already loaded but inactive copy, such as one set aside by
                    // RemoveQuest, so its saved progress is kept.
                    quests = LoadedQuests;
                    Quest localQuest = null;
                    for(int i = 0; i < quests.Count; i++) {
                        if(quests[i].name == quest.name) {
                            localQuest = quests[i];
                            break;
                        }
                    }
                    if(localQuest == null) {
                        // Clones the template under this transform so the prefab itself is never
                        // changed.
                        GameObject clone = GameObject.Instantiate(quest.gameObject, transform);
                        clone.name = quest.name;
                        localQuest = clone.GetComponent<Quest>();
                    }
                    if(localQuest == null) {
                        return false;
                    }
                    // Status is set before subscribing, so the Active change fired here is not
                    // seen by the handler below.
                    localQuest.Status = QuestStatus.Active;
                    // Completion hook for newly granted quests. It matches the one attached in
                    // Initialize for quests restored from storage.
                    localQuest.Subscribe("Status", delegate (CATEvent evt) {
                        QuestStatus status = (QuestStatus)evt.data;
                        if (status == QuestStatus.Complete) {
                            CompletedQuest cq = new CompletedQuest(
                                evt.source.name
                            );
                            if (completedQuests != null) {
                                completedQuests.Add(cq);
                            }
                            IStorageService ssvc = Conductor.GetConductor().GetLocalServiceByInterface<IStorageService>();
                            if(ssvc != null) {
                                ssvc.UpdateListItem(cq);
                                ssvc.DeleteListItem(evt.source.GetComponent<Quest>());
                            }
                        }
                    }, false);
                    return true;
                }
            );
        }

        /// <summary>
        /// Grants the quest to the character.
        /// </summary>
        /// <param name="context">Context.</param>
        /// <param name="questName">Quest Name.</param>
        public Deferred GrantQuest(CATContext context, string questName)
        {
            // Looks only among loaded quests. A name that is not loaded returns false, even though
            // a template exists elsewhere.
            List<Quest> quests = LoadedQuests;
            for(int i = 0; i < quests.Count; i++) {
                if(quests[i].name == questName) {
                    return GrantQuest(context, quests[i]);
                }
            }
            return Deferred.Succeed(false);
        }

        /// <summary>
        /// Remove a quest from the character, but preserves its state, so they can later re-grant it.
        /// </summary>
        /// <returns>The quest.</returns>
        /// <param name="context">The context.</param>
        /// <param name="questName">The name of the quest to remove.</param>
        public Deferred RemoveQuest(CATContext context, string questName) {
            List<Quest> quests = LoadedQuests;
            for (int i = 0; i < quests.Count; i++) {
                if (quests[i].name == questName) {
                    // Only Active quests are switched to Inactive. Found but not active still
                    // returns true.
                    if (quests[i].Status == QuestStatus.Active) {
                        quests[i].Status = QuestStatus.Inactive;
                    }
                    return Deferred.Succeed(true);
                }
            }
            return Deferred.Succeed(false);
        }

        /// <summary>
        /// Completes the quest the character has.
        /// </summary>
        /// <param name="context">Context.</param>
        /// <param name="questName">Quest name.</param>
        public Deferred CompleteQuest(CATContext context, string questName)
        {
            // Searches active quests only, so completing a loaded but inactive quest returns
            // false.
            List<Quest> quests = ActiveQuests;
            for (int i = 0; i < quests.Count; i++) {
                if (quests[i].name == questName) {
                    // Setting Complete fires the Status event. The subscriptions in Initialize or
                    // GrantQuest then record the completion and update storage.
                    quests[i].Status = QuestStatus.Complete;
                    return Deferred.Succeed(true);
                }
            }
            return Deferred.Succeed(false);
        }

        /// <summary>
        /// Gets a loaded quest.
        /// </summary>
        /// <returns>The quest.</returns>
        /// <param name="questName">Quest name.</param>
        public Quest GetQuest(string questName)
        {
            List<Quest> quests = LoadedQuests;
            for(int i = 0; i < quests.Count; i++) {
                if(quests[i].name == questName) {
                    return quests[i];
                }
            }
            return null;
        }

        /// <summary>
        /// Resets the quest.  If it is currently active, it becomes inactive again.
        /// Resets the structure loaded in case it becomes active again.  Allows a
        /// quest to become active again, even if it has been completed.
        /// </summary>
        /// <returns>The quest.</returns>
        /// <param name="questName">Quest name.</param>
        public Deferred ResetQuest(string questName)
        {
            // Once an active quest is found and a storage service exists, this returns straight
            // after the delete. The completed-quest list is then not checked for that name.
            List<Quest> quests = ActiveQuests;
            for (int i = 0; i < quests.Count; i++) {
                if (quests[i].name == questName) {
                    quests[i].Status = QuestStatus.Inactive;
                    IStorageService ssvc = Conductor.GetConductor().GetLocalServiceByInterface<IStorageService>();
                    if (ssvc != null) {
                        return ssvc.DeleteListItem(
                            quests[i]
                        );
                    }
                }
            }
            // Removing the completion record lets GrantQuest accept this quest name again.
            for (int i = 0; i < completedQuests.Count; i++) {
                if (completedQuests[i].name == questName) {
                    IStorageService ssvc = Conductor.GetConductor().GetLocalServiceByInterface<IStorageService>();
                    if (ssvc != null) {
                        ssvc.DeleteListItem(
                            completedQuests[i]
                        );
                    }
                    // Removing at index i is safe only because the loop breaks right after.
                    completedQuests.RemoveAt(i);
                    break;
                }
            }
            return Deferred.Succeed(true);
        }

		/// <summary>
		/// Loads the quests into the service.
		/// </summary>
		/// <param name="quests">Object holding the quests to instantiate.</param>
		public void LoadQuests(GameObject quests) {
			// Takes every Quest component under the given object, including nested ones.
			Quest[] questsToLoad = quests.GetComponentsInChildren<Quest>();
			foreach(Quest quest in questsToLoad) {
				// Clones keep template names under this transform. Calling this twice loads
				// duplicates, and name lookups return the first one.
				GameObject q = GameObject.Instantiate(
					quest.gameObject,
					transform
				); // clone it so as not to disrupt the prefab.
				q.name = quest.name;
			}
		}

        /// <summary>
        /// Unloads the quest.  They'll be able to reload if granted again - their state is not reset.
        /// </summary>
        /// <param name="questName">Quest name.</param>
        public void UnloadQuest(string questName) {
            List<Quest> quests = LoadedQuests;
            for (int i = 0; i < quests.Count; i++) {
                if (quests[i].name == questName) {
                    // Setting Inactive first runs the quest's stop handling before its object is
                    // destroyed. Destroy itself is deferred to the end of the frame.
                    quests[i].Status = QuestStatus.Inactive;
                    GameObject.Destroy(quests[i].gameObject);
                    break;
                }
            }
        }
    }
}
