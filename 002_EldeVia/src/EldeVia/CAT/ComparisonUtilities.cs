/*
 * Compares two numbers according to a ComparisonType, with int, float and decimal overloads that
 * share the same switch. Only InRange uses the range argument; every other case ignores it. An
 * enum value without a case falls through to false.
 */
using UnityEngine;
using System;

namespace EldeVia.CAT
{	
	public class ComparisonUtilities
	{
		public ComparisonUtilities ()
		{
		}

		public static bool Compare (ComparisonType type, int valueA, int valueB, int range)
		{
			switch(type)
			{
			case ComparisonType.Equal:
				if(valueA == valueB)
				{
					return true;
				}
				break;
			case ComparisonType.GreaterThan:
				if(valueA > valueB)
				{
					return true;
				}
				break;
			case ComparisonType.LessThan:
				if(valueA < valueB)
				{
					return true;
				}
				break;
			case ComparisonType.NotEqual:
				if(valueA != valueB)
				{
					return true;
				}
				break;
			case ComparisonType.InRange:
				// InRange is inclusive on the absolute difference: with A=7, B=10 and range=3,
				// |7-10| = 3 <= 3, so the result is true, and it is also true with A=13.
				if(Math.Abs(valueA - valueB) <= range)
				{
					return true;
				}
				break;
			case ComparisonType.LessThanOrEqualTo:
				if(valueA <= valueB)
				{
					return true;
				}
				break;
			case ComparisonType.GreaterThanOrEqualTo:
				if(valueA >= valueB)
				{
					return true;
				}
				break;
			}
			
			return false;
		}

		public static bool Compare (ComparisonType type, float valueA, float valueB, float range)
		{
			switch(type)
			{
			// Float equality is exact, so values that differ only by rounding compare unequal;
			// InRange with a small range tolerates such differences. With NaN, every case except
			// NotEqual returns false.
			case ComparisonType.Equal:
				if(valueA == valueB)
				{
					return true;
				}
				break;
			case ComparisonType.GreaterThan:
				if(valueA > valueB)
				{
					return true;
				}
				break;
			case ComparisonType.LessThan:
				if(valueA < valueB)
				{
					return true;
				}
				break;
			case ComparisonType.NotEqual:
				if(valueA != valueB)
				{
					return true;
				}
				break;
			case ComparisonType.InRange:
				if(Math.Abs(valueA - valueB) <= range)
				{
					return true;
				}
				break;
			case ComparisonType.LessThanOrEqualTo:
				if(valueA <= valueB)
				{
					return true;
				}
				break;
			case ComparisonType.GreaterThanOrEqualTo:
				if(valueA >= valueB)
				{
					return true;
				}
				break;
			}
			
			return false;
		}

		/// <summary>
		/// Same cases as the int overload, with exact decimal arithmetic, so Equal has no float
		/// rounding to tolerate.
		/// </summary>
		public static bool Compare (ComparisonType type, decimal valueA, decimal valueB, decimal range)
		{
			switch(type)
			{
			case ComparisonType.Equal:
				if(valueA == valueB)
				{
					return true;
				}
				break;
			case ComparisonType.GreaterThan:
				if(valueA > valueB)
				{
					return true;
				}
				break;
			case ComparisonType.LessThan:
				if(valueA < valueB)
				{
					return true;
				}
				break;
			case ComparisonType.NotEqual:
				if(valueA != valueB)
				{
					return true;
				}
				break;
			case ComparisonType.InRange:
				if(Math.Abs(valueA - valueB) <= range)
				{
					return true;
				}
				break;
			case ComparisonType.LessThanOrEqualTo:
				if(valueA <= valueB)
				{
					return true;
				}
				break;
			case ComparisonType.GreaterThanOrEqualTo:
				if(valueA >= valueB)
				{
					return true;
				}
				break;
			}
			
			return false;
		}

	}
}
