/*
 * Reports the seconds since StartTiming, passed through the operation list in order and then added
 * to startValue. StopTiming freezes that reading and fires it on the holder. While the timer runs,
 * one coroutine fires the raw elapsed time every updateFrequency seconds, and another stops the
 * timer once endValue is reached.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace EldeVia.CAT.Values {
    public class TimerValue : CATCustomValueComponent<float> {
		
		public FloatValue startValue;
		public FloatValue endValue;
		public bool startImmediately = false;
		public FloatValue updateFrequency;
        public List<FloatOperation> operations;

        private float startTime;
        private float lastValue;
        private bool timing = false;
        private Coroutine updateRoutine;
		
		/// <summary>
		/// Before the first start and after a stop, this returns the frozen lastValue, which stays
		/// 0 until StopTiming runs.
		/// </summary>
		public override float GetValue(CATContext context) {
			if (!timing) {
				return lastValue;
			}
			float ret = Time.time - startTime;
            ret = applyOperators(context, ret);
            ret += startValue.GetValue(context);
			return ret;
		}

        private float applyOperators(CATContext context, float val) {
            for (int i = 0; i < operations.Count; i++) {
                val = operations[i].Apply(context, val);
            }
            return val;
        }

        private float removeOperators(CATContext context, float val) {
            for (int i = operations.Count - 1; i >= 0; i--) {
                val = operations[i].Remove(context, val);
            }
            return val;
        }

		/// <summary>
		/// Undoes GetValue: it subtracts startValue, removes the operations last to first, and
		/// treats the result as elapsed seconds. With startValue 5 and no operations, setting 8
		/// puts startTime 3 seconds in the past.
		/// </summary>
		public override void SetValue(CATContext context, float val) {
            val -= startValue.GetValue(context);
            for (int i = operations.Count - 1; i >= 0; i--) {
                val = operations[i].Remove(context, val);
            }
			startTime = Time.time - val;
		}
		
		public void StartTiming(CATContext context) {
			startTime = Time.time;
			timing = true;
			if (updateRoutine != null) {
				StopCoroutine(updateRoutine);
				updateRoutine = null;
			}
			if (updateFrequency.GetValue(context) > 0) {
				updateRoutine = StartCoroutine(updateLoop(context));
			}
			// endValue is converted back into elapsed seconds, so with startValue 2, endValue 10
			// and no operations, the stop comes after 8 seconds.
			if (endValue.GetValue(context) > 0) {
				StartCoroutine(stopAfter(context, removeOperators(context, endValue.GetValue(context) - startValue.GetValue(context))));
			}
		}
		
		public void StopTiming(CATContext context) {
			timing = false;
			lastValue = applyOperators(context, (Time.time - startTime)) + startValue.GetValue(context);
			if (valueHolder != null) {
				valueHolder.FireEvent(nameSpaceName, lastValue);
			}
		}

        private IEnumerator updateLoop(CATContext context) {
            while (timing) {
                yield return new WaitForSeconds(updateFrequency.GetValue(context));
                if (!timing) {
                    break;
                }
                if (valueHolder != null) {
                    valueHolder.FireEvent(nameSpaceName, Time.time - startTime);
                } else if(!string.IsNullOrEmpty(nameSpaceName)) {
                    CATEventManager.FireGlobalEvent(context.owner, nameSpaceName, Time.time - startTime);
                }
            }
        }
		private IEnumerator stopAfter(CATContext context, float seconds) {
			float originalStart = startTime;
			yield return new WaitForSeconds(seconds);
			// A restart changes startTime, so an older pending stop does nothing.
			if (timing && originalStart == startTime) {
				StopTiming(context);
			}
		}
		private void Start() {
			if (startImmediately) {
				StartTiming(new CATContext(gameObject));
			}
		}
		
	}
}
