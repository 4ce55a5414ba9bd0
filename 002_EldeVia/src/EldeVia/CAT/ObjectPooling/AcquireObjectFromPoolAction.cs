/*
 * Asks the object pool service on the global Conductor for an object from a named pool, parents it
 * under the first parent target, and writes it into a value reference. The context used in
 * DoAction and the acquired object are kept in fields, so Revert can hand that same object back to
 * the pool named in that context. Cleanup then clears both fields.
 */
using EldeVia.CAT.Values;
using UnityEngine;

namespace EldeVia.CAT.ObjectPooling
{
	public class AcquireObjectFromPoolAction : CATRevertOnStopAction
	{
		public StringValue poolName;
		public CATarget parent;
        public CATarget bindingTarget;
        public ValueReference storeIn;

        private GameObject item;
        private CATContext cachedContext;

        public IntegerValue count = new IntegerValue(1);


        protected override void DoAction(CATContext context)
		{    

            Conductor conductor = Conductor.GetConductor();
            if(conductor == null) {
                Debug.LogWarning("Conductor was not found while trying to Acquire Object From Pool.", gameObject);
                return;
            }

            IObjectPoolService objectPoolService = conductor.GetLocalServiceByInterface<IObjectPoolService>();

            // If parent resolves to no object, parentTransform stays null and that null is passed
            // on to Acquire.
            GameObject parentGO = parent.First(context);
            Transform parentTransform = null;
            if(parentGO != null) parentTransform = parentGO.transform;

            cachedContext = context;
            // The pool receives a new context built from this one and the first binding target,
            // while the pool name is read from the original context.
            item = objectPoolService.Acquire(poolName.GetValue(context), parentTransform, new CATContext(context,bindingTarget.First(context)));
            storeIn.SetValue<GameObject>(context,item);
		}

        protected override void Cleanup()
        {
            base.Cleanup ();
            item = null;
            cachedContext = null;
        }

        protected override void Revert()
        {
            Conductor conductor = Conductor.GetConductor();
            if(conductor == null) {
                Debug.LogWarning("Conductor was not found while trying to Acquire Object From Pool.", gameObject);
                return;
            }

            IObjectPoolService objectPoolService = conductor.GetLocalServiceByInterface<IObjectPoolService>();

            // The pool name is evaluated again against the context cached in DoAction, so Revert
            // must run before Cleanup nulls that field.
            objectPoolService.Return(poolName.GetValue(cachedContext), item);
        }

		
	}
}
