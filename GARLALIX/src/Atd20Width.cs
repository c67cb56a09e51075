/*
 * Builds a fixed table that maps each printable ASCII character, from the space through the tilde,
 * to an integer width, and exposes it through one static read-only property. The static
 * constructor fills a local dictionary, wraps it, and stores the wrapper in a private static
 * field, which the property returns. Callers make no setup call, because the runtime runs the
 * static constructor before the first access to Width. Widths vary per character: for example, 'W'
 * maps to 21 and 'i' maps to 8, so looking up "Wi" character by character gives 21 + 8 = 29.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace GARLALIX
{
	public static class Atd20Width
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
		static Atd20Width()
		{
			Dictionary<char, int> widths = new Dictionary<char, int>();

            // '\x0020' is the space character written as an escape, with a width of 7 here.
            widths.Add('\x0020', 7);
            widths.Add('!', 8);
            widths.Add('"', 11);
            widths.Add('#', 14);
            widths.Add('$', 14);
            widths.Add('%', 21);
            widths.Add('&', 19);
            widths.Add('\'', 7);
            widths.Add('(', 9);
            widths.Add(')', 9);
            widths.Add('*', 12);
            widths.Add('+', 14);
            widths.Add(',', 8);
            widths.Add('-', 8);
            widths.Add('.', 8);
            widths.Add('/', 7);
            // All ten digits share one width of 14.
            widths.Add('0', 14);
            widths.Add('1', 14);
            widths.Add('2', 14);
            widths.Add('3', 14);
            widths.Add('4', 14);
            widths.Add('5', 14);
            widths.Add('6', 14);
            widths.Add('7', 14);
            widths.Add('8', 14);
            widths.Add('9', 14);
            widths.Add(':', 8);
            widths.Add(';', 8);
            widths.Add('<', 14);
            widths.Add('=', 14);
            widths.Add('>', 14);
            widths.Add('?', 13);
            widths.Add('@', 16);
            widths.Add('A', 17);
            widths.Add('B', 17);
            widths.Add('C', 17);
            widths.Add('D', 17);
            widths.Add('E', 15);
            widths.Add('F', 14);
            widths.Add('G', 18);
            widths.Add('H', 18);
            widths.Add('I', 9);
            widths.Add('J', 14);
            widths.Add('K', 18);
            widths.Add('L', 14);
            widths.Add('M', 20);
            widths.Add('N', 18);
            widths.Add('O', 18);
            widths.Add('P', 15);
            widths.Add('Q', 18);
            widths.Add('R', 17);
            widths.Add('S', 15);
            widths.Add('T', 15);
            widths.Add('U', 18);
            widths.Add('V', 17);
            widths.Add('W', 21);
            widths.Add('X', 17);
            widths.Add('Y', 17);
            widths.Add('Z', 15);
            widths.Add('[', 9);
            widths.Add('\\', 7);
            widths.Add(']', 9);
            widths.Add('^', 14);
            widths.Add('_', 11);
            widths.Add('`', 8);
            widths.Add('a', 14);
            widths.Add('b', 14);
            widths.Add('c', 14);
            widths.Add('d', 14);
            widths.Add('e', 14);
            widths.Add('f', 9);
            widths.Add('g', 14);
            widths.Add('h', 14);
            widths.Add('i', 8);
            widths.Add('j', 8);
            widths.Add('k', 14);
            widths.Add('l', 8);
            widths.Add('m', 21);
            widths.Add('n', 14);
            widths.Add('o', 14);
            widths.Add('p', 14);
            widths.Add('q', 14);
            widths.Add('r', 10);
            widths.Add('s', 13);
            widths.Add('t', 10);
            widths.Add('u', 14);
            widths.Add('v', 13);
            widths.Add('w', 20);
            widths.Add('x', 14);
            widths.Add('y', 13);
            widths.Add('z', 12);
            widths.Add('{', 9);
            widths.Add('|', 7);
            widths.Add('}', 9);
            // Tilde (0x7E) is the last entry, so the table holds 95 characters.
            widths.Add('~', 14);

            // Only the read-only wrapper leaves this constructor, and widths stays local, so
            // entries cannot change later.
            width = new ReadOnlyDictionary<char, int>(widths);
		}
	}
}
