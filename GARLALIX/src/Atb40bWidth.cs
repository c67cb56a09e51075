/*
 * Builds a fixed table that maps each printable ASCII character, from the space through the tilde,
 * to an integer width, and exposes it through one static read-only property. The static
 * constructor fills a local dictionary, wraps it, and stores the wrapper in a private static
 * field, which the property returns. Callers make no setup call, because the runtime runs the
 * static constructor before the first access to Width. Widths differ per character: for example,
 * 'W' maps to 40 and 'i' maps to 12, so looking up "Wi" character by character gives 40 + 12 = 52.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace GARLALIX
{
	public static class Atb40bWidth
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
		static Atb40bWidth()
		{
			Dictionary<char, int> widths = new Dictionary<char, int>();

            // '\x0020' is the space character written as an escape, with a width of 12 here.
            widths.Add('\x0020', 12);
            widths.Add('!', 13);
            widths.Add('"', 20);
            widths.Add('#', 23);
            widths.Add('$', 23);
            widths.Add('%', 35);
            widths.Add('&', 30);
            widths.Add('\'', 11);
            widths.Add('(', 14);
            widths.Add(')', 14);
            widths.Add('*', 17);
            widths.Add('+', 24);
            widths.Add(',', 12);
            widths.Add('-', 14);
            widths.Add('.', 12);
            widths.Add('/', 12);
            // All ten digits share one width of 23.
            widths.Add('0', 23);
            widths.Add('1', 23);
            widths.Add('2', 23);
            widths.Add('3', 23);
            widths.Add('4', 23);
            widths.Add('5', 23);
            widths.Add('6', 23);
            widths.Add('7', 23);
            widths.Add('8', 23);
            widths.Add('9', 23);
            widths.Add(':', 15);
            widths.Add(';', 15);
            widths.Add('<', 24);
            widths.Add('=', 24);
            widths.Add('>', 24);
            widths.Add('?', 25);
            widths.Add('@', 40);
            widths.Add('A', 28);
            widths.Add('B', 30);
            widths.Add('C', 30);
            widths.Add('D', 30);
            widths.Add('E', 28);
            widths.Add('F', 25);
            widths.Add('G', 32);
            widths.Add('H', 30);
            widths.Add('I', 11);
            widths.Add('J', 23);
            widths.Add('K', 30);
            widths.Add('L', 25);
            widths.Add('M', 34);
            widths.Add('N', 30);
            widths.Add('O', 32);
            widths.Add('P', 28);
            widths.Add('Q', 32);
            widths.Add('R', 30);
            widths.Add('S', 28);
            widths.Add('T', 25);
            widths.Add('U', 30);
            widths.Add('V', 28);
            widths.Add('W', 40);
            widths.Add('X', 28);
            widths.Add('Y', 27);
            widths.Add('Z', 25);
            widths.Add('[', 14);
            widths.Add('\\', 12);
            widths.Add(']', 14);
            widths.Add('^', 24);
            widths.Add('_', 23);
            widths.Add('`', 14);
            widths.Add('a', 23);
            widths.Add('b', 25);
            widths.Add('c', 23);
            widths.Add('d', 25);
            widths.Add('e', 23);
            widths.Add('f', 14);
            widths.Add('g', 25);
            widths.Add('h', 24);
            widths.Add('i', 12);
            widths.Add('j', 11);
            widths.Add('k', 23);
            widths.Add('l', 12);
            widths.Add('m', 37);
            widths.Add('n', 24);
            widths.Add('o', 25);
            widths.Add('p', 25);
            widths.Add('q', 25);
            widths.Add('r', 17);
            widths.Add('s', 23);
            widths.Add('t', 14);
            widths.Add('u', 24);
            widths.Add('v', 22);
            widths.Add('w', 32);
            widths.Add('x', 22);
            widths.Add('y', 23);
            widths.Add('z', 21);
            widths.Add('{', 17);
            widths.Add('|', 12);
            widths.Add('}', 17);
            // Tilde (0x7E) is the last entry, so the table holds 95 characters.
            widths.Add('~', 24);

            // Callers only see this read-only wrapper, and widths never leaves the constructor, so
            // the table cannot be edited.
            width = new ReadOnlyDictionary<char, int>(widths);
		}
	}
}
