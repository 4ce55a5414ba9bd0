/*
 * Instant action that settles on the player's selected name and passes it to the platform. After
 * half a second it rebuilds the game service's lists and fires a global OnBlock event carrying the
 * current block.
 */
using EldeVia;
using EldeVia.CAT;
using EldeVia.CAT.Values;
using ChimaeraWrapper.Data;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


[CATegory("Action/TreatFighter")]
public class SetSelectedNameAction : CATInstantAction 
{
	public GameObjectValue Name;
    public StringValue NameAsText;

    protected override void DoAction(CATContext context)
    {
        string resultName = string.Empty;

        // The name comes first from a ChimaeraName held by the chosen object's
        // ObjectHolderComponent.
        GameObject nameObject = Name.GetValue(context);

        if (nameObject != null)
        {
            ObjectHolderComponent objectHolder = nameObject.GetComponent<ObjectHolderComponent>();
            if (objectHolder != null)
            {
                ChimaeraName name = objectHolder.Object as ChimaeraName;
                if (name != null)
                {
                    resultName = name.Name;
                }
            }
        }

        // Falls back to the typed text when the chosen object is missing, has no holder, holds
        // something other than a name, or holds an empty name.
        if (string.IsNullOrEmpty(resultName))
            resultName = NameAsText.GetValue(context);

        Debug.Log("Setting name to " + resultName);
        
        ChimaeraPlatform.Chimaera.SetSelectedName(resultName);

        StartCoroutine(DelayUpdate());
    }

    private IEnumerator DelayUpdate()
    {
        yield return new WaitForSeconds(0.5f);
        TreatfighterGameService.Instance.InitLists(); // delayed to allow chimaera time to create the new player inventory
        
        // Fired after InitLists so that listeners see the rebuilt lists.
        CATEventManager.FireGlobalEvent(null, "OnBlock", TreatfighterGameService.Instance.State.CurrentBlock);
    }
}
