/*
 * An object list component whose Start supplies an empty list when none is assigned.
 */
using System.Collections.Generic;
using UnityEngine;


namespace EldeVia.CAT.Values {
    public class UntypedListValueComponent : CATGenericListValueComponent<object> {

		private void Start() {
			if (value == null) {
				value = new List<object>();
			}
		}
    }
}
