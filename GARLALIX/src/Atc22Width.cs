/*
 * Builds a fixed table that maps each printable ASCII character, from the space through the tilde,
 * to an integer width, and exposes it through one static read-only property. The static
 * constructor fills a local dictionary, wraps it, and keeps the wrapper in a private static field,
 * which the property returns. Callers make no setup call, because the runtime runs the static
 * constructor before the first access to Width. Widths vary per character: for example, 'W' maps
 * to 22 and 'i' maps to 6, so looking up "Wi" character by character gives 22 + 6 = 28.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace GARLALIX
{
	public static class Atc22Width
	{
		/// <summary>
		/// Holds null until the static constructor assigns it, and that constructor runs before any
		/// access to Width, so callers never receive null.
		/// </summary>
		private static ReadOnlyDictionary<char, int> width;
		/// <summary>
		/// The indexer throws KeyNotFoundException for a character not in the table, such as a tab
		/// or an accented letter, while TryGetValue returns false instead.
		/// </summary>
		public static ReadOnlyDictionary<char, int> Width
		{
			get { return width; }
		}

		/// <summary>
		/// Dictionary.Add throws on a repeated key, so listing any character twice makes this
		/// constructor fail, and each later access to the type then throws
		/// TypeInitializationException.
		/// </summary>
		static Atc22Width()
		{
			Dictionary<char, int> widths = new Dictionary<char, int>();

            // '\x0020' is the space character written as an escape, with a width of 7 here, the
            // same as '!'.
            widths.Add('\x0020', 7);
            widths.Add('!', 7);
            widths.Add('"', 9);
            widths.Add('#', 13);
            widths.Add('$', 13);
            widths.Add('%', 21);
            widths.Add('&', 16);
            widths.Add('\'', 6);
            widths.Add('(', 8);
            widths.Add(')', 8);
            widths.Add('*', 9);
            widths.Add('+', 14);
            widths.Add(',', 7);
            widths.Add('-', 8);
            widths.Add('.', 7);
            widths.Add('/', 7);
            // All ten digits share one width of 13.
            widths.Add('0', 13);
            widths.Add('1', 13);
            widths.Add('2', 13);
            widths.Add('3', 13);
            widths.Add('4', 13);
            widths.Add('5', 13);
            widths.Add('6', 13);
            widths.Add('7', 13);
            widths.Add('8', 13);
            widths.Add('9', 13);
            widths.Add(':', 7);
            widths.Add(';', 7);
            widths.Add('<', 14);
            widths.Add('=', 14);
            widths.Add('>', 14);
            widths.Add('?', 13);
            widths.Add('@', 23);
            widths.Add('A', 16);
            widths.Add('B', 16);
            widths.Add('C', 17);
            widths.Add('D', 17);
            widths.Add('E', 16);
            widths.Add('F', 15);
            widths.Add('G', 18);
            widths.Add('H', 17);
            widths.Add('I', 7);
            widths.Add('J', 12);
            widths.Add('K', 16);
            widths.Add('L', 13);
            widths.Add('M', 19);
            widths.Add('N', 17);
            widths.Add('O', 18);
            widths.Add('P', 16);
            widths.Add('Q', 18);
            widths.Add('R', 17);
            widths.Add('S', 16);
            widths.Add('T', 15);
            widths.Add('U', 17);
            widths.Add('V', 16);
            widths.Add('W', 22);
            widths.Add('X', 16);
            widths.Add('Y', 16);
            widths.Add('Z', 15);
            widths.Add('[', 7);
            widths.Add('\\', 7);
            widths.Add(']', 7);
            widths.Add('^', 11);
            widths.Add('_', 13);
            widths.Add('`', 8);
            widths.Add('a', 13);
            widths.Add('b', 13);
            widths.Add('c', 12);
            widths.Add('d', 13);
            widths.Add('e', 13);
            widths.Add('f', 7);
            widths.Add('g', 13);
            widths.Add('h', 13);
            widths.Add('i', 6);
            widths.Add('j', 6);
            widths.Add('k', 12);
            widths.Add('l', 6);
            widths.Add('m', 19);
            widths.Add('n', 13);
            widths.Add('o', 13);
            widths.Add('p', 13);
            widths.Add('q', 13);
            widths.Add('r', 8);
            widths.Add('s', 12);
            widths.Add('t', 7);
            widths.Add('u', 13);
            widths.Add('v', 12);
            widths.Add('w', 17);
            widths.Add('x', 12);
            widths.Add('y', 12);
            widths.Add('z', 12);
            widths.Add('{', 8);
            widths.Add('|', 7);
            widths.Add('}', 8);
            // Tilde (0x7E) is the last entry, so the table holds 95 characters.
            widths.Add('~', 14);

            // Only the read-only wrapper is stored and exposed, and widths stays local, so entries
            // are fixed from here on.
            width = new ReadOnlyDictionary<char, int>(widths);
		}
	}
}
