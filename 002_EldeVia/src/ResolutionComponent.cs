/*
 * Holds one display resolution and exposes its ToString text as ResolutionString.
 */
using UnityEngine;


public class ResolutionComponent : MonoBehaviour {
    public string ResolutionString
    {
        get { return Resolution.ToString(); }
    }
    public Resolution Resolution { get; set; }
}
