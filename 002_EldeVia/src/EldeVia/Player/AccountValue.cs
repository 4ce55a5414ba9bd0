/*
 * Serializable CAT value holding an Account, adding only the empty and initial-value constructors
 * over the generic base.
 */
using EldeVia.CAT;
using EldeVia.CAT.Values;
using UnityEngine;
using UnityEngine.UI;
namespace EldeVia.Player
{
    [System.Serializable]
    public class AccountValue : CATValue<Account>
    {
        public AccountValue()
            : base()
        {

        }

        public AccountValue(Account val)
            : base(val)
        {

        }
    }
}
