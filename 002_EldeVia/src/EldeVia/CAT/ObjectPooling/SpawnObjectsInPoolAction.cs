/*
 * Fetches a named pool from the Conductor's pool service and tells it to spawn a number of objects
 * resolved from the context. How spawned objects relate to the pool's size limits is left to
 * ObjectPool.Spawn.
 */
using EldeVia.CAT.Values;
using UnityEngine;

namespace EldeVia.CAT.ObjectPooling
{
	public class SpawnObjectsInPoolAction : CATInstantAction
	{
		public StringValue poolName;
        public IntegerValue count;

		protected override void DoAction(CATContext context)
		{    

            Conductor conductor = Conductor.GetConductor();
            if(conductor == null) {
                Debug.LogWarning("Conductor was not found while trying to Acquire Object From Pool.", gameObject);
                return;
            }

            IObjectPoolService objectPoolService = conductor.GetLocalServiceByInterface<IObjectPoolService>();

            ObjectPool pool = objectPoolService.GetPool(poolName.GetValue(context));
            pool.Spawn(count.GetValue(context));
		}

		
	}
}
