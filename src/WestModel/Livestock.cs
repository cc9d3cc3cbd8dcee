/*
 * Counts livestock per type in a dictionary and treats absent types as zero. Add and Subtract read
 * the current count, adjust it and write it back, and Subtract stops at zero. Get, GetUnitsTotal
 * and GetTypes read the same dictionary, and Clear empties it.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

namespace WestModel
{
    public class Livestock
    {
        public Livestock()
        {
            // Creates the dictionary that every other method uses without a null check.
            if (store == null)
            {
                store = new Dictionary<LivestockType, int>();
            }
        }

        public Dictionary<LivestockType, int> store { get; protected set; }

        public void Add(LivestockType type, int amount)
        {
            int currentAmount = 0;
            // TryGetValue leaves currentAmount at 0 for a missing type, so Add inserts it with the
            // given amount. A negative amount is not floored here.
            store.TryGetValue(type, out currentAmount);
            currentAmount += amount;
            store[type] = currentAmount;
        }

        public void Subtract(LivestockType type, int amount)
        {
            int currentAmount = 0;
            store.TryGetValue(type, out currentAmount);
            currentAmount -= amount;
            // Example: 3 stored minus 5 gives -2, stored as 0. Subtracting a missing type still
            // adds an entry of 0.
            store[type] = Math.Max(currentAmount, 0);
        }

        public int Get(LivestockType type)
        {
            int currentAmount = 0;
            store.TryGetValue(type, out currentAmount);
            return currentAmount;
        }

        public int GetUnitsTotal()
        {
            var it = store.GetEnumerator();
            int total = 0;
            while (it.MoveNext())
            {
                total += it.Current.Value;
            }

            return total;
        }

        public void Clear()
        {
            store.Clear();
        }

        public List<LivestockType> GetTypes()
        {
            List<LivestockType> types = new List<LivestockType>();
            // Returns a new list of keys, including types whose count has fallen to 0.
            types.AddRange(store.Keys);
            return types;
        }
    }
}
