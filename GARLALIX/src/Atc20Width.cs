/*
 * Builds a fixed table that maps each printable ASCII character, from the space through the tilde,
 * to an integer width, and offers it through one static read-only property. The static constructor
 * fills a local dictionary, wraps it, and saves the wrapper in a private static field, which the
 * property returns. Callers need no setup call, because the runtime runs the static constructor
 * before Width is first read. Widths vary per character: for example, 'W' maps to 20 and 'i' maps
 * to 5, so looking up "Wi" character by character gives 20 + 5 = 25.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace GARLALIX
{
	public static class Atc20Width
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
		static Atc20Width()
		{
			Dictionary<char, int> widths = new Dictionary<char, int>();

            // '\x0020' is the space character written as an escape, with a width of 6 here.
            widths.Add('\x0020', 6);
            widths.Add('!', 7);
            widths.Add('"', 8);
            widths.Add('#', 12);
            widths.Add('$', 12);
            widths.Add('%', 19);
            widths.Add('&', 14);
            widths.Add('\'', 5);
            widths.Add('(', 8);
            widths.Add(')', 8);
            widths.Add('*', 9);
            widths.Add('+', 13);
            widths.Add(',', 7);
            widths.Add('-', 8);
            widths.Add('.', 7);
            widths.Add('/', 7);
            // All ten digits share one width of 12.
            widths.Add('0', 12);
            widths.Add('1', 12);
            widths.Add('2', 12);
            widths.Add('3', 12);
            widths.Add('4', 12);
            widths.Add('5', 12);
            widths.Add('6', 12);
            widths.Add('7', 12);
            widths.Add('8', 12);
            widths.Add('9', 12);
            widths.Add(':', 7);
            widths.Add(';', 7);
            widths.Add('<', 13);
            widths.Add('=', 13);
            widths.Add('>', 13);
            widths.Add('?', 12);
            widths.Add('@', 21);
            widths.Add('A', 14);
            widths.Add('B', 14);
            widths.Add('C', 15);
            widths.Add('D', 15);
            widths.Add('E', 14);
            widths.Add('F', 13);
            widths.Add('G', 17);
            widths.Add('H', 15);
            widths.Add('I', 7);
            widths.Add('J', 11);
            widths.Add('K', 14);
            widths.Add('L', 12);
            widths.Add('M', 18);
            widths.Add('N', 15);
            widths.Add('O', 17);
            widths.Add('P', 14);
            widths.Add('Q', 17);
            widths.Add('R', 15);
            widths.Add('S', 14);
            widths.Add('T', 13);
            widths.Add('U', 15);
            widths.Add('V', 14);
            widths.Add('W', 20);
            widths.Add('X', 14);
            widths.Add('Y', 14);
            widths.Add('Z', 13);
            widths.Add('[', 7);
            widths.Add('\\', 7);
            widths.Add(']', 7);
            widths.Add('^', 10);
            widths.Add('_', 12);
            widths.Add('`', 8);
            widths.Add('a', 12);
            widths.Add('b', 12);
            widths.Add('c', 11);
            widths.Add('d', 12);
            widths.Add('e', 12);
            widths.Add('f', 7);
            widths.Add('g', 12);
            widths.Add('h', 12);
            widths.Add('i', 5);
            widths.Add('j', 5);
            widths.Add('k', 11);
            widths.Add('l', 5);
            widths.Add('m', 18);
            widths.Add('n', 12);
            widths.Add('o', 12);
            widths.Add('p', 12);
            widths.Add('q', 12);
            widths.Add('r', 8);
            widths.Add('s', 11);
            widths.Add('t', 7);
            widths.Add('u', 12);
            widths.Add('v', 11);
            widths.Add('w', 15);
            widths.Add('x', 11);
            widths.Add('y', 11);
            widths.Add('z', 11);
            widths.Add('{', 8);
            widths.Add('|', 6);
            widths.Add('}', 8);
            // Tilde (0x7E) is the last entry, so the table holds 95 characters.
            widths.Add('~', 13);

            // Only the read-only view is published, and widths is local, so the table cannot be
            // modified afterwards.
            width = new ReadOnlyDictionary<char, int>(widths);
		}
	}
}
