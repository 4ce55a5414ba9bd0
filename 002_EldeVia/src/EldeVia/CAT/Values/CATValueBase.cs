/*
 * An empty serializable base class with no members or behavior.
 */
using System;
using UnityEngine;

namespace EldeVia.CAT.Values {
	[Serializable]
    public class CATValueBase {

    }
}
