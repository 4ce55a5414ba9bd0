/*
 * Resolves the target objects from the context. On each one that has a CATEventManager, it fires
 * an event named after the chosen input type, carrying the evaluated float value. Objects without
 * a manager are skipped silently.
 */
namespace EldeVia.CAT
{
    [CATegory("Action/Utility")]
    [CATDescription("Sends an event to a camera or player controller.","target: The object where the CATEventManager to be used for events can be found.",
    "inputValue: The input value to send.","inputType: The type of Event to fire.")]
    public class ControllerEventAction : CATInstantAction
    {
        [UnityEngine.Tooltip("The controller to use.")]
        public CATarget target;

        [UnityEngine.Tooltip("The input value to send.")]
        public EldeVia.CAT.Values.FloatValue inputValue;
        
        [UnityEngine.Tooltip("The type of Event to fire.")]
        public InputEventType inputType;

        protected override void DoAction(CATContext context)
        {
            // The input value is evaluated inside the callback, so GetValue runs once per target
            // object rather than once per action.
            target.WithTargets(context, (obj)=>{
                var manager = obj.GetComponent<CATEventManager>();
                if(manager == null)
                {
                    return;
                }

                manager.FireEvent(inputType.ToString(), inputValue.GetValue(context));
            });
        }
        
        public override System.Collections.Generic.List<ValidationResult> Validate()
        {
            var results = base.Validate();
            results.AddRange(ValidateField("target"));
            results.AddRange(ValidateField("inputValue"));
            return results;
        }
    }
}
