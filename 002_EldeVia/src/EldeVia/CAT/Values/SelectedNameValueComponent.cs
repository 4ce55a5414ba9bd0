/*
 * Binds the selected name to a GameObject. Reading it finds the entry in the game service's
 * LocalNames whose holder name equals the name Chimaera reports as selected, or null if none
 * match. Writing it stores the holder's name as the new selection, fires an event named after this
 * GameObject, and reloads the service's lists half a second later.
 */
using ChimaeraPlatform;
using System.Collections;
using EldeVia.CAT;
using EldeVia.CAT.Values;
using UnityEngine;

namespace EldeVia.CAT.Values {
    public class SelectedNameValueComponent : CATCustomValueComponent<GameObject> {


        public override GameObject GetValue (CATContext context)
        {
            var name = Chimaera.GetSelectedName ();
            foreach (var localName in TreatfighterGameService.Instance.LocalNames) {
                if ( localName.GetComponent<ObjectHolderComponent> ().name == name) {
                    return localName;
                }
            }
            return null;

        }


		public override void SetValue (CATContext context, GameObject val)
		{
			var holder = val.GetComponent<ObjectHolderComponent> ();
			// Values without an ObjectHolderComponent are ignored and leave the selection
			// unchanged.
			if ( holder == null )
				return;

			Chimaera.SetSelectedName (holder.name);
			StartCoroutine (DelayUpdate ());
			// This event fires at once, before the delayed InitLists call has run.
			valueHolder.FireEvent (gameObject.name, holder);
		}

		IEnumerator DelayUpdate()
		{
			yield return new WaitForSeconds (0.5f);
			TreatfighterGameService.Instance.InitLists ();
		}
    }
}
