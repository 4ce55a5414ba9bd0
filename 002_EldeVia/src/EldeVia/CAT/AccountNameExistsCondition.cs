/*
 * Condition that reports whether the account name read from the accountName input already exists
 * on the platform, passing the lookup's boolean straight to Deferred.Succeed.
 */
using EldeVia;
using EldeVia.CAT;
using Treatfighter.Models;
using ChimaeraPlatform.Models;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Runtime.Serialization.Formatters.Binary;
using System.Xml.Serialization;
using EldeVia.CAT.Values;
using UnityEngine;
using UnityEngine.UI;

namespace EldeVia.CAT
{
    [CATegory("Condition/TreatFighter")]
    public class AccountNameExistsCondition : CATCondition 
    {
        public StringValue accountName;

        #region Inputs
        #endregion

        #region Outputs
        #endregion

        protected override Deferred DoCheck(CATContext context, List<GameObject> newTargets)
        {
            // The lookup is a plain call that returns a bool, so the check waits for it before it
            // returns.
            bool nameExists = ChimaeraPlatform.Chimaera.GetNameExists(accountName.GetValue(context));

            return Deferred.Succeed(nameExists);
        }

        /// <summary>
        /// Adds the accountName field's validation results to those of the base class.
        /// </summary>
        public override List<ValidationResult> Validate()
        {
            List<ValidationResult> results = base.Validate();
            results.AddRange(ValidateField("accountName"));

            return results;
        }
    }
}
