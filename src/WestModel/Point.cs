/*
 * A mutable value type holding integer X and Y coordinates.
 */
using UnityEngine;

namespace WestModel
{
    public struct Point
    {
        public int X;
        public int Y;

        public Point(int x, int y)
        {
            X = x;
            Y = y;
        }
    }
}
