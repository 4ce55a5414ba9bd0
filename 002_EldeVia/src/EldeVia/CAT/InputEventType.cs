/*
 * Camera and character movement input events; OnCameraPan, listed first, is the default.
 */
namespace EldeVia.CAT {
	public enum InputEventType
	{
		OnCameraPan,
		OnCameraTilt,
		OnCameraZoom,
		OnJump,
		OnRun,
		OnStrafe,
		OnTurn,
		OnWalk
	}

}
