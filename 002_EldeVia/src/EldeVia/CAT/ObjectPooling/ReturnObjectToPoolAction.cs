/*
 * Hands every object resolved from the target back to the named pool in one call, while the
 * acquire action's revert returns a single cached object. Without a Conductor it logs a warning
 * and stops.
 */
using EldeVia.CAT.Values;
using UnityEngine;

namespace EldeVia.CAT.ObjectPooling
{
	public class ReturnObjectToPoolAction : CATInstantAction
	{
		public StringValue poolName;
        public CATarget target;

		protected override void DoAction(CATContext context)
		{
            Conductor conductor = Conductor.GetConductor();
            if(conductor == null) {
                Debug.LogWarning("Conductor was not found while trying to Acquire Object From Pool.", gameObject);
                return;
            }

            IObjectPoolService objectPoolService = conductor.GetLocalServiceByInterface<IObjectPoolService>();

            objectPoolService.Return(poolName.GetValue(context), target.GetTargets(context));
		}

		
	}
}
