using System;

/// <summary>
/// A cell of the wheel in doubled hexagon coordinates (x + y even): neighbours differ by (±2, 0)
/// or (±1, ±1). Level layouts and the wheels' dictionaries use its key "x,y".
/// </summary>
public struct Point
{
    public int x;
    public int y;

    public Point(int x, int y)
    {
        this.x = x;
        this.y = y;
    }

    public Point(string key)
    {
        string[] xy = key.Split(',');
        x = int.Parse(xy[0]);
        y = int.Parse(xy[1]);
    }

    public string key
    {
        get { return x + "," + y; }
    }

    /// <summary>
    /// Ring distance from the centre; rings 0 and 1 are the wheel's core.
    /// </summary>
    public int height
    {
        get { return this - new Point(0, 0); }
    }

    public Point getOpposite()
    {
        return new Point(-x, -y);
    }

    /// <summary>
    /// Distance in cells.
    /// </summary>
    public static int operator -(Point a, Point b)
    {
        int dx = Math.Abs(a.x - b.x);
        int dy = Math.Abs(a.y - b.y);
        return dy + Math.Max(0, (dx - dy) / 2);
    }

    public static bool operator ==(Point a, Point b)
    {
        return a.x == b.x && a.y == b.y;
    }

    public static bool operator !=(Point a, Point b)
    {
        return !(a == b);
    }

    public override bool Equals(object obj)
    {
        return obj is Point && this == (Point)obj;
    }

    public override int GetHashCode()
    {
        return x * 397 ^ y;
    }

    public override string ToString()
    {
        return key;
    }
}
