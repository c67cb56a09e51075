/*
 * Builds a fixed table that maps each printable ASCII character, from the space through the tilde,
 * to an integer width, and offers it through one static read-only property. The static constructor
 * fills a local dictionary, wraps it, and keeps the wrapper in a private static field, which the
 * property returns. Callers need no setup call, because the runtime runs the static constructor
 * before Width is first read. Widths vary per character: for example, 'W' maps to 23 and 'i' maps
 * to 8, so looking up "Wi" character by character gives 23 + 8 = 31.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace GARLALIX
{
	public static class Atd22Width
	{
		/// <summary>
		/// Stays null until the static constructor assigns it, and that constructor runs before any
		/// read of Width, so callers never get null.
		/// </summary>
		private static ReadOnlyDictionary<char, int> width;
		/// <summary>
		/// The indexer throws KeyNotFoundException for a character missing from the table, such as
		/// a tab or an accented letter, while TryGetValue returns false instead.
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
		static Atd22Width()
		{
			Dictionary<char, int> widths = new Dictionary<char, int>();

            // '\x0020' is the space character written as an escape, with a width of 8 here, the
            // same as '!'.
            widths.Add('\x0020', 8);
            widths.Add('!', 8);
            widths.Add('"', 12);
            widths.Add('#', 16);
            widths.Add('$', 16);
            widths.Add('%', 23);
            widths.Add('&', 21);
            widths.Add('\'', 7);
            widths.Add('(', 10);
            widths.Add(')', 10);
            widths.Add('*', 13);
            widths.Add('+', 16);
            widths.Add(',', 8);
            widths.Add('-', 8);
            widths.Add('.', 8);
            widths.Add('/', 7);
            // All ten digits share one width of 16.
            widths.Add('0', 16);
            widths.Add('1', 16);
            widths.Add('2', 16);
            widths.Add('3', 16);
            widths.Add('4', 16);
            widths.Add('5', 16);
            widths.Add('6', 16);
            widths.Add('7', 16);
            widths.Add('8', 16);
            widths.Add('9', 16);
            widths.Add(':', 8);
            widths.Add(';', 8);
            widths.Add('<', 16);
            widths.Add('=', 16);
            widths.Add('>', 16);
            widths.Add('?', 14);
            widths.Add('@', 17);
            widths.Add('A', 18);
            widths.Add('B', 18);
            widths.Add('C', 18);
            widths.Add('D', 18);
            widths.Add('E', 17);
            widths.Add('F', 16);
            widths.Add('G', 19);
            widths.Add('H', 19);
            widths.Add('I', 10);
            widths.Add('J', 16);
            widths.Add('K', 19);
            widths.Add('L', 16);
            widths.Add('M', 22);
            widths.Add('N', 19);
            widths.Add('O', 19);
            widths.Add('P', 17);
            widths.Add('Q', 19);
            widths.Add('R', 18);
            widths.Add('S', 17);
            widths.Add('T', 17);
            widths.Add('U', 19);
            widths.Add('V', 18);
            widths.Add('W', 23);
            widths.Add('X', 18);
            widths.Add('Y', 18);
            widths.Add('Z', 17);
            widths.Add('[', 10);
            widths.Add('\\', 7);
            widths.Add(']', 10);
            widths.Add('^', 16);
            widths.Add('_', 12);
            widths.Add('`', 8);
            widths.Add('a', 16);
            widths.Add('b', 16);
            widths.Add('c', 16);
            widths.Add('d', 16);
            widths.Add('e', 16);
            widths.Add('f', 10);
            widths.Add('g', 16);
            widths.Add('h', 16);
            widths.Add('i', 8);
            widths.Add('j', 8);
            widths.Add('k', 16);
            widths.Add('l', 8);
            widths.Add('m', 23);
            widths.Add('n', 16);
            widths.Add('o', 16);
            widths.Add('p', 16);
            widths.Add('q', 16);
            widths.Add('r', 11);
            widths.Add('s', 14);
            widths.Add('t', 11);
            widths.Add('u', 16);
            widths.Add('v', 14);
            widths.Add('w', 22);
            widths.Add('x', 16);
            widths.Add('y', 14);
            widths.Add('z', 13);
            widths.Add('{', 10);
            widths.Add('|', 7);
            widths.Add('}', 10);
            // Tilde (0x7E) is the last entry, so the table holds 95 characters.
            widths.Add('~', 16);

            // Only the read-only view escapes, and widths is local, so the table cannot be changed
            // after this point.
            width = new ReadOnlyDictionary<char, int>(widths);
		}
	}
}
