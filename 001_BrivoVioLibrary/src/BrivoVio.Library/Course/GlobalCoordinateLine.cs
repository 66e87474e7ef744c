/*
 * Named segment between two geographic coordinates, with value equality over the name and both
 * endpoints.
 */
namespace BrivoVio.Library.Course;
using Geodesy;
using System;

public class GlobalCoordinateLine
{
    public string LineName { get; set; } = "";

    public GlobalCoordinates A { get; set; }

    public GlobalCoordinates B { get; set; }

    public GlobalCoordinateLine()
    {

    }

    public GlobalCoordinateLine(GlobalCoordinates a, GlobalCoordinates b) : this()
    {
        this.A = a;
        this.B = b;
    }

    public GlobalCoordinateLine(string name, GlobalCoordinates a, GlobalCoordinates b) : this(a, b)
    {
        this.LineName = name;
    }

    /// <summary>
    /// Returns a new line with the same name and endpoints.
    /// </summary>
    public GlobalCoordinateLine DeepCopy() => new GlobalCoordinateLine(this.LineName, this.A, this.B);

    //==（演算子）のオーバーロード（public staticメソッド）
    public static bool operator ==(GlobalCoordinateLine c1, GlobalCoordinateLine c2)
    {
        // Also covers both operands being null, which compare equal.
        if (ReferenceEquals(c1, c2))
        {
            return true;
        }
        if (c1 is null || c2 is null)
        {
            return false;
        }
        return c1.Equals(c2);
    }

    //等価比較演算子
    //!=（演算子）のオーバーロード（public staticメソッド）
    public static bool operator !=(GlobalCoordinateLine c1, GlobalCoordinateLine c2) => !(c1 == c2);

    public override bool Equals(object? obj)
    {
        if (obj is GlobalCoordinateLine line)
        {
            // Two lines are equal only when the name and both endpoints match in the same A/B
            // order; a reversed line is not equal.
            return this.LineName == line.LineName && this.A == line.A && this.B == line.B;
        }

        // Any non-line argument falls back to reference equality.
        return base.Equals(obj);
    }

    /// <summary>
    /// Hashes the same three fields that Equals compares, so equal lines produce equal hash codes.
    /// </summary>
    public override int GetHashCode() => HashCode.Combine(LineName, A, B);
}
