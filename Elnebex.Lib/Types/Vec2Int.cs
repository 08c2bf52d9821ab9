/*
 * An immutable pair of integers, compared by value like any record.
 */
namespace Elnebex.Lib.Types;

public readonly record struct Vec2Int(int X, int Y);
