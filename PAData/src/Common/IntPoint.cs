using System;

namespace PAData.Common
{
    /// <summary>
    /// Integer point (X = column, Y = row). Equal coordinates make equal points, so it serves as a
    /// dictionary key.
    /// </summary>
    public struct IntPoint : IEquatable<IntPoint>
    {
        public int X { get; }
        public int Y { get; }

        public IntPoint(int X, int Y)
        {
            this.X = X;
            this.Y = Y;
        }

        public bool Equals(IntPoint other) => X == other.X && Y == other.Y;
        public override bool Equals(object obj) => obj is IntPoint p && Equals(p);
        public override int GetHashCode() => (X * 397) ^ Y;
        public override string ToString() => $"({X}, {Y})";
    }
}
