/*
 * Converts a string's characters to hexadecimal digit values using a table built once in the
 * static constructor; DecodeHexString stores each visited character's value at the same index of
 * an array as long as the string.
 */
using System;
using System.Collections.Generic;
using System.Linq;

internal static class HexDecoder
{
	static HexDecoder()
	{
		// A digit's position in this string is its value, so 'F' maps to 15.
		HexValues = "0123456789ABCDEF"
			.Select((char a, int c) => new Pair<char, byte>(a, (byte)c))
			.ToDictionary((Pair<char, byte> pair) => pair.Char, (Pair<char, byte> pair) => pair.Value);
	}

	public static byte[] DecodeHexString(string str)
	{
		if (str == null)
		{
			return null;
		}
		byte[] array = new byte[str.Length];
		for (int i = StateCodes.ymi(0); i < array.Length; i += StateCodes.ymi(2))
		{
			array[i] = HexDecoder.DecodeHexChar(str[i]);
		}
		return array;
	}

	private static byte DecodeHexChar(char candidate)
	{
		byte result;
		// Lower-case input is upper-cased first, so 'a' gives 10; any other character throws.
		if (!HexDecoder.HexValues.TryGetValue(char.ToUpper(candidate), out result))
		{
			throw new ArgumentException($"The #{candidate} character is not valid hexadecimal character.", "input");
		}
		return result;
	}

	private static readonly Dictionary<char, byte> HexValues;
}
