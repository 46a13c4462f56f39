/*
 * Orders GameObjects by the integer that follows the first three characters of each name, giving
 * numeric rather than string order.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Mibelia
{
    public class LodComparer : IComparer<GameObject>
    {
        public int Compare(GameObject x, GameObject y)
        {
            try
            {
                int first = int.Parse(x.name.Substring(3));
                int second = int.Parse(y.name.Substring(3));
                if (first < second)
                {
                    return -1;
                }
                else if (first > second)
                {
                    return 1;
                }
                return 0;
            }
            catch (System.FormatException e)
            {
                Debug.LogError(e.Message);
            }
            return 0;
        }
    }
}
