using UnityEngine;

public class InGameUIBillboard : MonoBehaviour
{
    private Transform camTrans;

	// Use this for initialization
	void Awake ()
    {
        // The camera is cached once here, so a later change of main camera is not followed.
        camTrans = Camera.main.transform;
	}
	
	// Update is called once per frame
	void LateUpdate ()
    {
        // Copies the camera's facing instead of looking at its position, so every billboard stays
        // parallel to the view plane. LateUpdate runs after the camera has moved this frame.
        this.transform.forward = camTrans.forward;
	}
}
