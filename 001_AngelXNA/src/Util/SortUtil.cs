using System;
using System.Collections.Generic;

namespace AngelXNA.Util
{
    /// <summary>
    /// In-place insertion sort for lists and arrays. It is stable: items that compare equal keep
    /// their order, and it is quick on lists that are already nearly sorted.
    /// </summary>
    public static class SortUtil
    {
        public static void InsertionSort<T>(this IList<T> list, IComparer<T> comparer)
        {
            InsertionSort(list, new Comparison<T>(comparer.Compare));
        }

        public static void InsertionSort<T>(this IList<T> list, Comparison<T> comparison)
        {
            for (int i = 1; i < list.Count; ++i)
            {
                T item = list[i];
                int j = i - 1;
                while (j >= 0 && comparison(list[j], item) > 0)
                {
                    list[j + 1] = list[j];
                    --j;
                }
                list[j + 1] = item;
            }
        }
    }
}
