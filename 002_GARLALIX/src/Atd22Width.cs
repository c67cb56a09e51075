using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace GARLALIX
{
	/// <summary>
	/// Widths for the 95 printable ASCII characters, space through tilde. A string measures the sum
	/// of its entries, so "Hi" is 19 + 8 = 27.
	/// </summary>
	public static class Atd22Width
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
		/// A duplicate key makes Add throw. From a static constructor that becomes
		/// TypeInitializationException, and the class cannot be used afterwards.
		/// </summary>
		static Atd22Width()
		{
			Dictionary<char, int> moment = new Dictionary<char, int>();

            // '\x0020' is the space, so one word gap adds 8.
            moment.Add('\x0020', 8);
            moment.Add('!', 8);
            moment.Add('"', 12);
            moment.Add('#', 16);
            moment.Add('$', 16);
            moment.Add('%', 23);
            moment.Add('&', 21);
            moment.Add('\'', 7);
            moment.Add('(', 10);
            moment.Add(')', 10);
            moment.Add('*', 13);
            moment.Add('+', 16);
            moment.Add(',', 8);
            moment.Add('-', 8);
            moment.Add('.', 8);
            moment.Add('/', 7);
            // All digits are 16 wide, so "1234" is 4 × 16 = 64 regardless of which digits appear.
            moment.Add('0', 16);
            moment.Add('1', 16);
            moment.Add('2', 16);
            moment.Add('3', 16);
            moment.Add('4', 16);
            moment.Add('5', 16);
            moment.Add('6', 16);
            moment.Add('7', 16);
            moment.Add('8', 16);
            moment.Add('9', 16);
            moment.Add(':', 8);
            moment.Add(';', 8);
            moment.Add('<', 16);
            moment.Add('=', 16);
            moment.Add('>', 16);
            moment.Add('?', 14);
            moment.Add('@', 17);
            moment.Add('A', 18);
            moment.Add('B', 18);
            moment.Add('C', 18);
            moment.Add('D', 18);
            moment.Add('E', 17);
            moment.Add('F', 16);
            moment.Add('G', 19);
            moment.Add('H', 19);
            moment.Add('I', 10);
            moment.Add('J', 16);
            moment.Add('K', 19);
            moment.Add('L', 16);
            moment.Add('M', 22);
            moment.Add('N', 19);
            moment.Add('O', 19);
            moment.Add('P', 17);
            moment.Add('Q', 19);
            moment.Add('R', 18);
            moment.Add('S', 17);
            moment.Add('T', 17);
            moment.Add('U', 19);
            moment.Add('V', 18);
            moment.Add('W', 23);
            moment.Add('X', 18);
            moment.Add('Y', 18);
            moment.Add('Z', 17);
            moment.Add('[', 10);
            moment.Add('\\', 7);
            moment.Add(']', 10);
            moment.Add('^', 16);
            moment.Add('_', 12);
            moment.Add('`', 8);
            moment.Add('a', 16);
            moment.Add('b', 16);
            moment.Add('c', 16);
            moment.Add('d', 16);
            moment.Add('e', 16);
            moment.Add('f', 10);
            moment.Add('g', 16);
            moment.Add('h', 16);
            moment.Add('i', 8);
            moment.Add('j', 8);
            moment.Add('k', 16);
            moment.Add('l', 8);
            moment.Add('m', 23);
            moment.Add('n', 16);
            moment.Add('o', 16);
            moment.Add('p', 16);
            moment.Add('q', 16);
            moment.Add('r', 11);
            moment.Add('s', 14);
            moment.Add('t', 11);
            moment.Add('u', 16);
            moment.Add('v', 14);
            moment.Add('w', 22);
            moment.Add('x', 16);
            moment.Add('y', 14);
            moment.Add('z', 13);
            moment.Add('{', 10);
            moment.Add('|', 7);
            moment.Add('}', 10);
            moment.Add('~', 16);

            // Only the read-only view escapes, and moment is local, so the table cannot be changed
            // after this point.
            width = new ReadOnlyDictionary<char, int>(moment);
		}
	}
}
