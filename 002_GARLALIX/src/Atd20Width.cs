using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace GARLALIX
{
	/// <summary>
	/// Widths for the 95 printable ASCII characters, space through tilde. A string measures the sum
	/// of its entries, so "Hi" is 18 + 8 = 26.
	/// </summary>
	public static class Atd20Width
	{
		private static ReadOnlyDictionary<char, int> width;
		/// <summary>
		/// Any key outside that range, such as a tab, newline or accented letter, throws
		/// KeyNotFoundException from the indexer. TryGetValue avoids the exception.
		/// </summary>
		public static ReadOnlyDictionary<char, int> Width
		{
			get { return width; }
		}

		/// <summary>
		/// Add throws on a repeated key. From a static constructor that becomes
		/// TypeInitializationException, and the class stays unusable afterwards.
		/// </summary>
		static Atd20Width()
		{
			Dictionary<char, int> moment = new Dictionary<char, int>();

            // '\x0020' is the space, so each word gap costs 7 here.
            moment.Add('\x0020', 7);
            moment.Add('!', 8);
            moment.Add('"', 11);
            moment.Add('#', 14);
            moment.Add('$', 14);
            moment.Add('%', 21);
            moment.Add('&', 19);
            moment.Add('\'', 7);
            moment.Add('(', 9);
            moment.Add(')', 9);
            moment.Add('*', 12);
            moment.Add('+', 14);
            moment.Add(',', 8);
            moment.Add('-', 8);
            moment.Add('.', 8);
            moment.Add('/', 7);
            // All digits share the width 14, so "1234" is 4 × 14 = 56.
            moment.Add('0', 14);
            moment.Add('1', 14);
            moment.Add('2', 14);
            moment.Add('3', 14);
            moment.Add('4', 14);
            moment.Add('5', 14);
            moment.Add('6', 14);
            moment.Add('7', 14);
            moment.Add('8', 14);
            moment.Add('9', 14);
            moment.Add(':', 8);
            moment.Add(';', 8);
            moment.Add('<', 14);
            moment.Add('=', 14);
            moment.Add('>', 14);
            moment.Add('?', 13);
            moment.Add('@', 16);
            moment.Add('A', 17);
            moment.Add('B', 17);
            moment.Add('C', 17);
            moment.Add('D', 17);
            moment.Add('E', 15);
            moment.Add('F', 14);
            moment.Add('G', 18);
            moment.Add('H', 18);
            moment.Add('I', 9);
            moment.Add('J', 14);
            moment.Add('K', 18);
            moment.Add('L', 14);
            moment.Add('M', 20);
            moment.Add('N', 18);
            moment.Add('O', 18);
            moment.Add('P', 15);
            moment.Add('Q', 18);
            moment.Add('R', 17);
            moment.Add('S', 15);
            moment.Add('T', 15);
            moment.Add('U', 18);
            moment.Add('V', 17);
            moment.Add('W', 21);
            moment.Add('X', 17);
            moment.Add('Y', 17);
            moment.Add('Z', 15);
            moment.Add('[', 9);
            moment.Add('\\', 7);
            moment.Add(']', 9);
            moment.Add('^', 14);
            moment.Add('_', 11);
            moment.Add('`', 8);
            moment.Add('a', 14);
            moment.Add('b', 14);
            moment.Add('c', 14);
            moment.Add('d', 14);
            moment.Add('e', 14);
            moment.Add('f', 9);
            moment.Add('g', 14);
            moment.Add('h', 14);
            moment.Add('i', 8);
            moment.Add('j', 8);
            moment.Add('k', 14);
            moment.Add('l', 8);
            moment.Add('m', 21);
            moment.Add('n', 14);
            moment.Add('o', 14);
            moment.Add('p', 14);
            moment.Add('q', 14);
            moment.Add('r', 10);
            moment.Add('s', 13);
            moment.Add('t', 10);
            moment.Add('u', 14);
            moment.Add('v', 13);
            moment.Add('w', 20);
            moment.Add('x', 14);
            moment.Add('y', 13);
            moment.Add('z', 12);
            moment.Add('{', 9);
            moment.Add('|', 7);
            moment.Add('}', 9);
            moment.Add('~', 14);

            // Only the read-only wrapper leaves this constructor, and moment stays local, so
            // entries cannot change later.
            width = new ReadOnlyDictionary<char, int>(moment);
		}
	}
}
