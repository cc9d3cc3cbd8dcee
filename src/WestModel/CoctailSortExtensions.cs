/*
 * Sorts a list in place with alternating forward and backward passes that swap only neighbours
 * that are strictly out of order.
 */
using System;
using System.Collections.Generic;

namespace WestModel
{
	/// <summary>
	/// Stable cocktail-shaker sort: equal items keep their order, so every client gets the same list.
	/// </summary>
	public static class CoctailSortExtensions
	{
		public static void CoctailSort<T>(this List<T> list) where T : IComparable<T>
		{
			list.CoctailSort((a, b) => a.CompareTo(b));
		}

		public static void CoctailSort<T>(this List<T> list, Comparison<T> comparison)
		{
			int start = 0;
			int end = list.Count - 1;
			bool swapped = true;
			// Each round settles the largest remaining item at end and the smallest at start; a
			// round without swaps stops early, and lists under two items skip the loop.
			while (swapped && start < end)
			{
				swapped = false;
				for (int i = start; i < end; i++)
				{
					if (comparison(list[i], list[i + 1]) > 0)
					{
						T t = list[i];
						list[i] = list[i + 1];
						list[i + 1] = t;
						swapped = true;
					}
				}
				end--;
				for (int i = end; i > start; i--)
				{
					if (comparison(list[i - 1], list[i]) > 0)
					{
						T t = list[i];
						list[i] = list[i - 1];
						list[i - 1] = t;
						swapped = true;
					}
				}
				start++;
			}
		}
	}
}
