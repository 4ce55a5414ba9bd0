/*
 * Looks up a named pool through the Conductor's pool service and overwrites its maximum size with
 * an integer resolved from the context. The field is assigned directly, so nothing here checks it
 * against the pool's contents or its minimum.
 */
using EldeVia.CAT.Values;
using UnityEngine;

namespace EldeVia.CAT.ObjectPooling
{
	public class SetMaximumObjectPoolSizeAction : CATInstantAction
	{
		public StringValue poolName;
		public IntegerValue maximumSize;

		protected override void DoAction(CATContext context)
		{    

            Conductor conductor = Conductor.GetConductor();
            if(conductor == null) {
                Debug.LogWarning("Conductor was not found while trying to Acquire Object From Pool.", gameObject);
                return;
            }

            IObjectPoolService objectPoolService = conductor.GetLocalServiceByInterface<IObjectPoolService>();

            ObjectPool pool = objectPoolService.GetPool(poolName.GetValue(context));
            pool.maximumPoolSize = maximumSize.GetValue(context);
		}

		
	}
}
