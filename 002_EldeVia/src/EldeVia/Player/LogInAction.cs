/*
 * Resolves the username and password values in the current context and passes them to the local
 * player service's LogIn. The action stays open until that deferred completes. Validation rejects
 * an empty literal username, while a referenced username is only resolved at run time.
 */
namespace EldeVia.Player
{
    using CAT;
    using CAT.Values;
    using System.Collections;
    using System.Collections.Generic;
    using UnityEngine;

    /// <summary>
    /// Action for logging in to an account.
    /// </summary>
    [CATegory("Action/Player")]
	[CATDescription("Logs in to an account with the supplied credentials.",
                    new string[] {"username: The user name to use.",
                                  "password: The password to use."})]
    public class LogInAction : CATYieldAction
    {
        /// <summary>
        /// The user name to use.
        /// </summary>
        public StringValue username;

        /// <summary>
        /// The password to use.
        /// </summary>
        public StringValue password;

        /// <inheritdoc/>
        protected override IEnumerator DoAction(CATContext context)
        {
            Conductor conductor = Conductor.GetConductor();
            // With no conductor or player service the action ends at once and no log in is
            // attempted.
            if (conductor == null) { yield break; }

            IPlayerService psvc = conductor.GetLocalServiceByInterface<IPlayerService>();
            if (psvc == null) { yield break; }

            // Yielding the deferred makes the action finish only when the log in does; the
            // deferred's result is not inspected here.
            yield return psvc.LogIn(username.GetValue(context), password.GetValue(context));
        }

        /// <inheritdoc/>
        public override List<ValidationResult> Validate()
        {
            List<ValidationResult> results = base.Validate();

            results.AddRange(ValidateField("username"));
            results.AddRange(ValidateField("password"));

            // Only a literal username is checked for emptiness; the password may be empty, and a
            // referenced username passes.
            if (!username.IsReference && string.IsNullOrEmpty(username.value))
            {
                results.Add(ValidationResult.Error(this, "username", "username must not be empty."));
            }

            return results;
        }
    }
}
