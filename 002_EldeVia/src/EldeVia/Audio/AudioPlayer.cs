using UnityEngine;

namespace EldeVia.Audio {
	/// <summary>
	/// A scene object whose sound the audio service plays and stops.
	/// </summary>
	public class AudioPlayer : MonoBehaviour {
	}
}
