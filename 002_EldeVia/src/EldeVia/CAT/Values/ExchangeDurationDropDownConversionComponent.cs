/*
 * Converts between a dropdown index and an exchange duration. GetValue maps indices 0 to 4 onto 1,
 * 3, 5, 7 and 14, and SetValue maps those durations back to their indices.
 */
using UnityEngine;
using EldeVia.CAT.Values;
using TreatFighterCalculator.Models;
using ChimaeraWrapper;
using Treatfighter.Models;
using ChimaeraPlatform;

namespace EldeVia.CAT.Values
{
    public class ExchangeDurationDropDownConversionComponent : CATCustomValueComponent<int>
    {
        public IntegerValue dropdownValue;

        public override int GetValue(CATContext context)
        {
            int dropdown = dropdownValue.GetValue(context);

            // Indices map 0→1, 1→3, 2→5, 3→7 and 4→14.
            if(dropdown == 0)
            {
                return 1;
            }
            else if (dropdown == 1)
            {
                return 3;
            }
            else if (dropdown == 2)
            {
                return 5;
            }
            else if (dropdown == 3)
            {
                return 7;
            }
            else if (dropdown == 4)
            {
                return 14;
            }

            // Any index outside 0 to 4, including negative ones, also yields 1.
            return 1;
        }

        public override void SetValue(CATContext context, int val)
        {
            // A duration that is not 3, 5, 7 or 14 stores index 0. For example, SetValue(10)
            // stores 0, and GetValue then returns 1.
            int ddValue = 0;
            if(val == 3)
            {
                ddValue = 1;
            }
            if (val == 5)
            {
                ddValue = 2;
            }
            if (val == 7)
            {
                ddValue = 3;
            }
            if (val == 14)
            {
                ddValue = 4;
            }

            dropdownValue.SetValue(context, ddValue);
        }
    }
}
