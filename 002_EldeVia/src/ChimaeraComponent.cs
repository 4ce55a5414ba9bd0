/*
 * Exposes the platform's current block height, read from Chimaera on each access.
 */
using ChimaeraPlatform;
using ChimaeraPlatform.Models;
using UniRx;
using UnityEngine;

public class ChimaeraComponent : MonoBehaviour
{
    public int CurrentBlockHeight
    {
        get { return Chimaera.CurrentBlockHeight; }
    }
}
