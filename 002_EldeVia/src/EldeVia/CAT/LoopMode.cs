/*
 * Serializable loop modes; None, listed first, is the default value.
 */
namespace EldeVia.CAT {
	[System.Serializable]
	public enum LoopMode {
		None,
		Loop,
		PingPong
	}
}
