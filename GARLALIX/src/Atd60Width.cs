/*
 * Builds a fixed table that maps each printable ASCII character, from the space through the tilde,
 * to an integer width, and offers it through one static read-only property. The static constructor
 * fills a local dictionary, wraps it, and saves the wrapper in a private static field, which the
 * property returns. Callers need no setup call, because the runtime runs the static constructor
 * before Width is first read. Widths vary per character: for example, 'W' maps to 61 and 'i' maps
 * to 21, so looking up "Wi" character by character gives 61 + 21 = 82.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace GARLALIX
{
	public static class Atd60Width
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
		static Atd60Width()
		{
			Dictionary<char, int> widths = new Dictionary<char, int>();

            // '\x0020' is the space character written as an escape, with a width of 20 here.
            widths.Add('\x0020', 20);
            widths.Add('!', 21);
            widths.Add('"', 31);
            widths.Add('#', 41);
            widths.Add('$', 41);
            widths.Add('%', 61);
            widths.Add('&', 54);
            widths.Add('\'', 18);
            widths.Add('(', 24);
            widths.Add(')', 24);
            widths.Add('*', 34);
            widths.Add('+', 41);
            widths.Add(',', 21);
            widths.Add('-', 21);
            widths.Add('.', 21);
            widths.Add('/', 18);
            // All ten digits share one width of 41, which many lowercase letters below also use.
            widths.Add('0', 41);
            widths.Add('1', 41);
            widths.Add('2', 41);
            widths.Add('3', 41);
            widths.Add('4', 41);
            widths.Add('5', 41);
            widths.Add('6', 41);
            widths.Add('7', 41);
            widths.Add('8', 41);
            widths.Add('9', 41);
            widths.Add(':', 21);
            widths.Add(';', 21);
            widths.Add('<', 41);
            widths.Add('=', 41);
            widths.Add('>', 41);
            widths.Add('?', 38);
            widths.Add('@', 45);
            widths.Add('A', 48);
            widths.Add('B', 48);
            widths.Add('C', 48);
            widths.Add('D', 48);
            widths.Add('E', 44);
            widths.Add('F', 41);
            widths.Add('G', 51);
            widths.Add('H', 51);
            widths.Add('I', 24);
            widths.Add('J', 41);
            widths.Add('K', 51);
            widths.Add('L', 41);
            widths.Add('M', 58);
            widths.Add('N', 51);
            widths.Add('O', 51);
            widths.Add('P', 44);
            widths.Add('Q', 51);
            widths.Add('R', 48);
            widths.Add('S', 44);
            widths.Add('T', 44);
            widths.Add('U', 51);
            widths.Add('V', 48);
            widths.Add('W', 61);
            widths.Add('X', 48);
            widths.Add('Y', 48);
            widths.Add('Z', 44);
            widths.Add('[', 24);
            widths.Add('\\', 18);
            widths.Add(']', 24);
            widths.Add('^', 41);
            widths.Add('_', 31);
            widths.Add('`', 21);
            widths.Add('a', 41);
            widths.Add('b', 41);
            widths.Add('c', 41);
            widths.Add('d', 41);
            widths.Add('e', 41);
            widths.Add('f', 24);
            widths.Add('g', 41);
            widths.Add('h', 41);
            widths.Add('i', 21);
            widths.Add('j', 21);
            widths.Add('k', 41);
            widths.Add('l', 21);
            widths.Add('m', 61);
            widths.Add('n', 41);
            widths.Add('o', 41);
            widths.Add('p', 41);
            widths.Add('q', 41);
            widths.Add('r', 28);
            widths.Add('s', 38);
            widths.Add('t', 28);
            widths.Add('u', 41);
            widths.Add('v', 38);
            widths.Add('w', 58);
            widths.Add('x', 41);
            widths.Add('y', 38);
            widths.Add('z', 34);
            widths.Add('{', 24);
            widths.Add('|', 18);
            widths.Add('}', 24);
            // Tilde (0x7E) is the last entry, so the table holds 95 characters.
            widths.Add('~', 41);

            // Callers get only the read-only wrapper, and widths never leaves this constructor, so
            // no one can alter entries.
            width = new ReadOnlyDictionary<char, int>(widths);
		}
	}
}
