/*
 * Shared base for the analytics actions that send events. It builds the extra parameter dictionary
 * that they pass to AnalyticsEvent.
 */
using System;
using UnityEngine;
using UnityEngine.Analytics;
using EldeVia.CAT.Extensions;
using System.Collections.Generic;
using EldeVia.CAT.Values;

namespace EldeVia.CAT
{
    [CATegory("Action/Analytics")]
    public abstract class BaseAnalyticsAction : CATInstantAction
    {
        protected Dictionary<string, object> GetEventData(CATContext context)
        {
            var res = new Dictionary<string, object>();
            // Walks the children through FilterChildren. A component that is not an ICATValue is
            // skipped, and each value component adds its GameObject name as the key and its value
            // resolved from the context.
            this.FilterChildren<CATCustomMonoBehaviour>((CATCustomMonoBehaviour arg) => {
                var catValue = arg as ICATValue;
                if (catValue == null) { return false; }
                // The indexer overwrites existing keys, so when two value components share a name
                // only the last value written is kept.
                res[arg.name] = catValue.GetGenericValue(context);
                return false;
            }, false);
            return res;
        }
    }
}
