/*
 * Compares two values with an operator given as text, as requirement and skill data write it:
 * "==" (or "=", "EQ"), "!=" ("NE"), "<" ("LT"), "<=" ("LTE"), ">" ("GT") and ">=" ("GTE"), the
 * words in any letter case. Two numbers of different types are compared as numbers. An unknown
 * operator, or values that cannot be compared, give false.
 */
using System;

namespace Core
{
	public static class ComparisonUtils
	{
		public static bool CompareValues(IComparable value1, string operatorType, IComparable value2)
		{
			if (value1 == null || value2 == null)
			{
				return false;
			}

			int comparison;

			if (IsNumber(value1) && IsNumber(value2))
			{
				value1 = Convert.ToDouble(value1);
				value2 = Convert.ToDouble(value2);
			}

			try
			{
				comparison = value1.CompareTo(value2);
			}
			catch (ArgumentException)
			{
				return false;
			}

			switch ((operatorType ?? string.Empty).Trim().ToUpper())
			{
				case "==":
				case "=":
				case "EQ":
					return comparison == 0;
				case "!=":
				case "NE":
					return comparison != 0;
				case "<":
				case "LT":
					return comparison < 0;
				case "<=":
				case "LTE":
					return comparison <= 0;
				case ">":
				case "GT":
					return comparison > 0;
				case ">=":
				case "GTE":
					return comparison >= 0;
				default:
					return false;
			}
		}

		private static bool IsNumber(object value)
		{
			return value is int || value is long || value is float || value is double || value is short || value is byte || value is uint || value is decimal;
		}
	}
}
