/*
 * Creates a named pool in the Conductor's object pool service, reading the name, prefab, minimum
 * size and maximum size from the context each time the action runs. Without a Conductor it logs a
 * warning and does nothing.
 */
using EldeVia.CAT.Values;
using UnityEngine;

namespace EldeVia.CAT.ObjectPooling
{
	public class CreateObjectPoolAction : CATInstantAction
	{
		public StringValue poolName;
		public GameObjectValue prefab;
		public IntegerValue minimumPoolSize;
		public IntegerValue maximumPoolSize;

		protected override void DoAction(CATContext context)
		{    

            Conductor conductor = Conductor.GetConductor();
            if(conductor == null) {
                Debug.LogWarning("Conductor was not found while trying to Acquire Object From Pool.", gameObject);
                return;
            }

            IObjectPoolService objectPoolService = conductor.GetLocalServiceByInterface<IObjectPoolService>();

            objectPoolService.CreatePool(poolName.GetValue(context), prefab.GetValue(context), minimumPoolSize.GetValue(context), maximumPoolSize.GetValue(context));
		}
	}
}
