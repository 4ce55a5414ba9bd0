/*
 * Answers the first-launch prompt by firing a global event whose data is a
 * FirstLaunchConfiguration holding the selected name as playerName.
 */
using ChimaeraPlatform.Interfaces;
using UnityEngine;
using EldeVia.CAT;
using EldeVia.CAT.Values;

public class FirstLaunchResolvedAction : CATInstantAction
{
    public StringValue selectedName;

    protected override void DoAction(CATContext context)
    {
        var configuration = new FirstLaunchConfiguration
        {
            playerName = selectedName.GetValue(context)
        };
        
        // This name must match the one ChimaeraGameService subscribes to, which casts the data
        // back to FirstLaunchConfiguration.
        CATEventManager.FireGlobalEvent(gameObject, "FirstLaunchResolved", configuration);
    }

    public override System.Collections.Generic.List<ValidationResult> Validate()
    {
        var results = base.Validate();

        results.AddRange(ValidateField("selectedName"));

        return results;
    }
}
