/*
 * A MonoBehaviour whose Start and Update methods have empty bodies.
 */
using UnityEngine;

public class ScriptableObjectValueTrigger : MonoBehaviour
{
    void Start ()
    {
	}

	void Update () {
	}
}
