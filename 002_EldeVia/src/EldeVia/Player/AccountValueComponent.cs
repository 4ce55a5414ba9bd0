/*
 * Exposes an Account through the generic CAT value component, with no behavior of its own.
 */
using EldeVia.CAT;
using EldeVia.CAT.Values;
using UnityEngine;
using UnityEngine.UI;
namespace EldeVia.Player
{
    public class AccountValueComponent : CATGenericValueComponent<Account>
    {
    }
}
