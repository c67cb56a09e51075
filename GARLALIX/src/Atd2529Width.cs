/*
 * Builds a fixed table that maps each printable ASCII character, from the space through the tilde,
 * to an integer width, and exposes it through one static read-only property. The static
 * constructor fills a local dictionary, wraps it, and stores the wrapper in a private static
 * field, which the property returns. Callers make no setup call, because the runtime runs the
 * static constructor before the first access to Width. Widths vary per character: for example, 'W'
 * maps to 26 and 'i' maps to 9, so looking up "Wi" character by character gives 26 + 9 = 35.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace GARLALIX
{
	public static class Atd2529Width
	{
		/// <summary>
		/// Holds null until the static constructor assigns it, and that constructor runs before any
		/// access to Width, so callers never see null.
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
		static Atd2529Width()
		{
			Dictionary<char, int> widths = new Dictionary<char, int>();

            // '\x0020' is the space character written as an escape, with a width of 9 here, the
            // same as '!'.
            widths.Add('\x0020', 9);
            widths.Add('!', 9);
            widths.Add('"', 13);
            widths.Add('#', 17);
            widths.Add('$', 18);
            widths.Add('%', 26);
            widths.Add('&', 23);
            widths.Add('\'', 8);
            widths.Add('(', 11);
            widths.Add(')', 11);
            widths.Add('*', 15);
            widths.Add('+', 17);
            widths.Add(',', 9);
            widths.Add('-', 9);
            widths.Add('.', 9);
            widths.Add('/', 8);
            // All ten digits share one width of 18, the same as '$' just above, while '#' is 17.
            widths.Add('0', 18);
            widths.Add('1', 18);
            widths.Add('2', 18);
            widths.Add('3', 18);
            widths.Add('4', 18);
            widths.Add('5', 18);
            widths.Add('6', 18);
            widths.Add('7', 18);
            widths.Add('8', 18);
            widths.Add('9', 18);
            widths.Add(':', 9);
            widths.Add(';', 9);
            widths.Add('<', 17);
            widths.Add('=', 17);
            widths.Add('>', 17);
            widths.Add('?', 16);
            widths.Add('@', 19);
            widths.Add('A', 20);
            widths.Add('B', 20);
            widths.Add('C', 20);
            widths.Add('D', 20);
            widths.Add('E', 19);
            widths.Add('F', 18);
            widths.Add('G', 22);
            widths.Add('H', 22);
            widths.Add('I', 11);
            widths.Add('J', 18);
            widths.Add('K', 22);
            widths.Add('L', 18);
            widths.Add('M', 25);
            widths.Add('N', 22);
            widths.Add('O', 22);
            widths.Add('P', 19);
            widths.Add('Q', 22);
            widths.Add('R', 20);
            widths.Add('S', 19);
            widths.Add('T', 19);
            widths.Add('U', 22);
            widths.Add('V', 20);
            widths.Add('W', 26);
            widths.Add('X', 20);
            widths.Add('Y', 20);
            widths.Add('Z', 19);
            widths.Add('[', 11);
            widths.Add('\\', 8);
            widths.Add(']', 11);
            widths.Add('^', 17);
            widths.Add('_', 13);
            widths.Add('`', 9);
            widths.Add('a', 18);
            widths.Add('b', 18);
            widths.Add('c', 18);
            widths.Add('d', 18);
            widths.Add('e', 18);
            widths.Add('f', 11);
            widths.Add('g', 18);
            widths.Add('h', 18);
            widths.Add('i', 9);
            widths.Add('j', 9);
            widths.Add('k', 18);
            widths.Add('l', 9);
            widths.Add('m', 26);
            widths.Add('n', 18);
            widths.Add('o', 18);
            widths.Add('p', 18);
            widths.Add('q', 18);
            widths.Add('r', 12);
            widths.Add('s', 16);
            widths.Add('t', 12);
            widths.Add('u', 18);
            widths.Add('v', 16);
            widths.Add('w', 25);
            widths.Add('x', 18);
            widths.Add('y', 16);
            widths.Add('z', 15);
            widths.Add('{', 11);
            widths.Add('|', 8);
            widths.Add('}', 11);
            // Tilde (0x7E) is the last entry, so the table holds 95 characters.
            widths.Add('~', 17);

            // Only the read-only view is published, and widths is local, so no entry can be added
            // or changed later.
            width = new ReadOnlyDictionary<char, int>(widths);
		}
	}
}
