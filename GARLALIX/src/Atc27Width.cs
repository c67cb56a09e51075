/*
 * Builds a fixed table that maps each printable ASCII character, from the space through the tilde,
 * to an integer width, and offers it through one static read-only property. The static constructor
 * fills a local dictionary, wraps it, and saves the wrapper in a private static field, which the
 * property returns. Callers need no setup call, because the runtime runs the static constructor
 * before Width is first read. Widths vary per character: for example, 'W' maps to 27 and 'i' maps
 * to 7, so looking up "Wi" character by character gives 27 + 7 = 34.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace GARLALIX
{
	public static class Atc27Width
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
		static Atc27Width()
		{
			Dictionary<char, int> widths = new Dictionary<char, int>();

            // '\x0020' is the space character written as an escape, with a width of 8 here, the
            // same as '!'.
            widths.Add('\x0020', 8);
            widths.Add('!', 8);
            widths.Add('"', 11);
            widths.Add('#', 16);
            widths.Add('$', 16);
            widths.Add('%', 25);
            widths.Add('&', 19);
            widths.Add('\'', 7);
            widths.Add('(', 10);
            widths.Add(')', 10);
            widths.Add('*', 11);
            widths.Add('+', 17);
            widths.Add(',', 8);
            widths.Add('-', 10);
            widths.Add('.', 8);
            widths.Add('/', 8);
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
            widths.Add('<', 17);
            widths.Add('=', 17);
            widths.Add('>', 17);
            widths.Add('?', 16);
            widths.Add('@', 28);
            widths.Add('A', 19);
            widths.Add('B', 19);
            widths.Add('C', 21);
            widths.Add('D', 21);
            widths.Add('E', 19);
            widths.Add('F', 18);
            widths.Add('G', 22);
            widths.Add('H', 21);
            widths.Add('I', 8);
            widths.Add('J', 15);
            widths.Add('K', 19);
            widths.Add('L', 16);
            widths.Add('M', 24);
            widths.Add('N', 21);
            widths.Add('O', 22);
            widths.Add('P', 19);
            widths.Add('Q', 22);
            widths.Add('R', 21);
            widths.Add('S', 19);
            widths.Add('T', 18);
            widths.Add('U', 21);
            widths.Add('V', 19);
            widths.Add('W', 27);
            widths.Add('X', 19);
            widths.Add('Y', 19);
            widths.Add('Z', 18);
            widths.Add('[', 8);
            widths.Add('\\', 8);
            widths.Add(']', 8);
            widths.Add('^', 14);
            widths.Add('_', 16);
            widths.Add('`', 10);
            widths.Add('a', 16);
            widths.Add('b', 16);
            widths.Add('c', 15);
            widths.Add('d', 16);
            widths.Add('e', 16);
            widths.Add('f', 8);
            widths.Add('g', 16);
            widths.Add('h', 16);
            widths.Add('i', 7);
            widths.Add('j', 7);
            widths.Add('k', 15);
            widths.Add('l', 7);
            widths.Add('m', 24);
            widths.Add('n', 16);
            widths.Add('o', 16);
            widths.Add('p', 16);
            widths.Add('q', 16);
            widths.Add('r', 10);
            widths.Add('s', 15);
            widths.Add('t', 8);
            widths.Add('u', 16);
            widths.Add('v', 15);
            widths.Add('w', 21);
            widths.Add('x', 15);
            widths.Add('y', 15);
            widths.Add('z', 15);
            widths.Add('{', 10);
            widths.Add('|', 8);
            widths.Add('}', 10);
            // Tilde (0x7E) is the last entry, so the table holds 95 characters.
            widths.Add('~', 17);

            // Callers see only the read-only wrapper, and widths is local, so no entry can be
            // added or changed afterwards.
            width = new ReadOnlyDictionary<char, int>(widths);
		}
	}
}
