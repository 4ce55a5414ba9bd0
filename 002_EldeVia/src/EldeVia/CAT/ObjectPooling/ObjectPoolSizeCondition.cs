/*
 * Compares the number of entries in a named pool's internal pool collection against a value
 * resolved from the context, using the selected comparison type. The range value is passed as the
 * comparison's fourth argument.
 */
using System.Collections.Generic;
using EldeVia.CAT.Values;
using UnityEngine;

namespace EldeVia.CAT.ObjectPooling
{
	public class ObjectPoolSizeCondition : CATCondition
    {        
		public StringValue poolName;
        public IntegerValue compareTo;
        public ComparisonType comparisonType;
        public IntegerValue range;

        protected override Deferred DoCheck(CATContext context, List<GameObject> newTargets)
        {
            Conductor conductor = Conductor.GetConductor();
            if(conductor == null) {
                Debug.LogWarning("Conductor was not found while trying to Acquire Object From Pool.", gameObject);
                return Deferred.Fail(new System.Exception("Conductor not found"));
            }

            IObjectPoolService objectPoolService = conductor.GetLocalServiceByInterface<IObjectPoolService>();

            ObjectPool pool = objectPoolService.GetPool(poolName.GetValue(context));

            // The count is read at the moment of the check. As in HasObjectPoolCondition, a
            // missing Conductor fails the Deferred instead of yielding false.
            return Deferred.Succeed(ComparisonUtilities.Compare(comparisonType, pool.pool.Count, compareTo.GetValue(context), range.GetValue(context)));
        }
	}
}
