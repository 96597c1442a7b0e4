/*
 * Plain serializable pair of integer X and Y coordinates.
 */
namespace TORVALIX.Windows
{
    using System;

    [Serializable]
    public struct POINT
    {
        public int X;
        public int Y;

        public POINT(int x, int y)
        {
            this.X = x;
            this.Y = y;
        }
    }
}
