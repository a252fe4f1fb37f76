using System;

// Grid coordinate plus a third value (a block's side) used as a dictionary key.
public struct IntPoint3 : IEquatable<IntPoint3>
{
    public int x;
    public int y;
    public int z;

    public IntPoint3(int x, int y, int z)
    {
        this.x = x;
        this.y = y;
        this.z = z;
    }

    public bool Equals(IntPoint3 other)
    {
        return x == other.x && y == other.y && z == other.z;
    }

    public override bool Equals(object obj)
    {
        return obj is IntPoint3 && Equals((IntPoint3)obj);
    }

    public override int GetHashCode()
    {
        return (((x * 397) ^ y) * 397) ^ z;
    }
}
