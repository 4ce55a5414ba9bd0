/*
 * Holds a ChimaeraPlayer reference that other code sets and reads.
 */
using ChimaeraPlatform.Models;
using UnityEngine;

public class NameComponent : MonoBehaviour
{
    public ChimaeraPlayer ChiPlayer { get; set; }
}
