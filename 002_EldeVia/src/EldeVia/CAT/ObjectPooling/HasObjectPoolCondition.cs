/*
 * Checks whether the Conductor's pool service has a pool under the name resolved from the context,
 * and resolves the returned Deferred with that bool. A missing Conductor does not give false: the
 * Deferred fails with an exception instead.
 */
using System.Collections.Generic;
using EldeVia.CAT.Values;
using UnityEngine;

namespace EldeVia.CAT.ObjectPooling
{
	public class HasObjectPoolCondition : CATCondition
    {
        public StringValue poolName;

		protected override Deferred DoCheck(CATContext context, List<GameObject> newTargets)
		{
            Conductor conductor = Conductor.GetConductor();
            if(conductor == null) {
                Debug.LogWarning("Conductor was not found while trying to Acquire Object From Pool.", gameObject);
                return Deferred.Fail(new System.Exception("Conductor not found"));
            }

            IObjectPoolService objectPoolService = conductor.GetLocalServiceByInterface<IObjectPoolService>();

            return Deferred.Succeed(objectPoolService.HasPool(poolName.GetValue(context)));
		}
	}
}
