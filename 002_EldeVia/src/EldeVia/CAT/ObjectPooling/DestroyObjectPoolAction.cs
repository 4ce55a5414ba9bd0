/*
 * Removes the pool whose name is read from the context, through the Conductor's object pool
 * service. If no Conductor exists it only logs a warning, which reuses the acquire message.
 */
using EldeVia.CAT.Values;
using UnityEngine;

namespace EldeVia.CAT.ObjectPooling
{
	public class DestroyObjectPoolAction : CATInstantAction
	{
		public StringValue poolName;


		protected override void DoAction(CATContext context)
		{    

            Conductor conductor = Conductor.GetConductor();
            if(conductor == null) {
                Debug.LogWarning("Conductor was not found while trying to Acquire Object From Pool.", gameObject);
                return;
            }

            IObjectPoolService objectPoolService = conductor.GetLocalServiceByInterface<IObjectPoolService>();

            objectPoolService.DestroyPool(poolName.GetValue(context));
		}
	}
}
