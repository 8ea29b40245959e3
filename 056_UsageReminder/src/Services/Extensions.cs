/*
 * Adds a list helper that returns the element following a given item, or the type's default when
 * the item is the last one.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace UsageReminder.Services
{
    public static class Extensions
    {
        /// <summary>
        /// Example on [90,60,30]: 60 gives 30, and 30 gives 0. An absent item has index -1, so a
        /// non-empty list returns its first element.
        /// </summary>
        public static T NextOf<T>(this List<T> list, T item)
        {
            if (list.IndexOf(item) + 1 == list.Count)
            {
                return default(T);
            }
            else
            {
                return list[list.IndexOf(item) + 1 == list.Count ? -1 : list.IndexOf(item) + 1];
            }            
        }
    }
}
