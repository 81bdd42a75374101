/// <summary>
/// A pair of values.
/// </summary>
internal record Pair<T1, T2>(T1 Char, T2 Value);
