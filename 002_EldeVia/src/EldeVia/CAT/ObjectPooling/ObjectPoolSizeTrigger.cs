using EldeVia.CAT;
using EldeVia.CAT.Values;
using UnityEngine;

namespace EldeVia.CAT.ObjectPooling
{
    /// <summary>
    /// Fires true when the idle count of a pool starts meeting the comparison and false when it
    /// stops, once per change.
    /// </summary>
    public class ObjectPoolSizeTrigger : CATrigger
    {
        /// <summary>
        /// The name of the pool to watch.
        /// </summary>
        public StringValue poolName;
        /// <summary>
        /// A value to compare the pool size to.
        /// </summary>
        public IntegerValue compareTo;
        /// <summary>
        /// The type of comparison to perform.
        /// </summary>
        public ComparisonType comparisonType;
        /// <summary>
        /// An optional range for between/not between comparisons.
        /// </summary>
        public IntegerValue range;

        private ObjectPool pool;
        private CATContext cachedContext;

        /// <summary>
        /// Registers to start listening to a context.
        /// </summary>
        /// <param name="context">A context with which to filter on.</param>
        /// <param name="callback">A callback to call when the trigger fires.</param>
        public override Deferred StartListening(CATContext context, TriggerCallback callback)
        {
            // A second start only adds the callback; the pool is resolved once.
            if (IsListening)
            {
                return base.StartListening(context, callback);
            }
            Deferred returnMe = base.StartListening(context, callback);
            Conductor conductor = Conductor.GetConductor();
            if (conductor == null)
            {
                Debug.LogWarning("Conductor was not found while trying to Acquire Object From Pool.", gameObject);
                StopListening();
                return returnMe;
            }
            cachedContext = context;
            IObjectPoolService poolService = conductor.GetLocalServiceByInterface<IObjectPoolService>();
            // The pool name is read once with the first context; later name changes are ignored
            // until listening restarts.
            pool = poolService.GetPool(poolName.GetValue(context));
            return returnMe;
        }
        void Update()
        {
            if(IsListening)
            {
                // Compares idle items only, since acquired items leave pool.pool. The range is
                // always read, even for comparisons that may ignore it.
                bool shouldHaveFired = ComparisonUtilities.Compare(comparisonType, pool.pool.Count, compareTo.GetValue(cachedContext), range.GetValue(cachedContext));
                    if (!triggered && shouldHaveFired)
                    {
                        Fire(true, pool.pool);
                    }
                    else if (triggered && !shouldHaveFired)
                    {
                        Fire(false, pool.pool);
                    }
            }
        }
    }
}
