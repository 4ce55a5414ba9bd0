/*
 * Serializable pairing of a socket name with the Mesh attached there.
 */
using UnityEngine;

namespace TreatFighterUnity.Customization {
	[System.Serializable]
	public struct SocketPart {
		public SocketNames socketName;
		public Mesh part;
	}
}
