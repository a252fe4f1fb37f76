using System;

// Grid coordinate (block x, block z) used as a dictionary key.
public struct IntPoint : IEquatable<IntPoint>
{
    public int x;
    public int y;

    public IntPoint(int x, int y)
    {
        this.x = x;
        this.y = y;
    }

    public bool Equals(IntPoint other)
    {
        return x == other.x && y == other.y;
    }

    public override bool Equals(object obj)
    {
        return obj is IntPoint && Equals((IntPoint)obj);
    }

    public override int GetHashCode()
    {
        return (x * 397) ^ y;
    }
}
