using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace GARLALIX
{
	/// <summary>
	/// Widths for the 95 printable ASCII characters from space to tilde. Summing the entries gives
	/// a string's width, so "Hi" is 22 + 9 = 31.
	/// </summary>
	public static class Atd2529Width
	{
		private static ReadOnlyDictionary<char, int> width;
		/// <summary>
		/// Characters outside that range, such as tabs, newlines or accented letters, make the
		/// indexer throw KeyNotFoundException. Use TryGetValue for arbitrary text.
		/// </summary>
		public static ReadOnlyDictionary<char, int> Width
		{
			get { return width; }
		}

		/// <summary>
		/// A duplicate key makes Add throw, which turns into TypeInitializationException and breaks
		/// every later use of the class.
		/// </summary>
		static Atd2529Width()
		{
			Dictionary<char, int> moment = new Dictionary<char, int>();

            // '\x0020' is the space, so each word gap costs 9 here.
            moment.Add('\x0020', 9);
            moment.Add('!', 9);
            moment.Add('"', 13);
            moment.Add('#', 17);
            moment.Add('$', 18);
            moment.Add('%', 26);
            moment.Add('&', 23);
            moment.Add('\'', 8);
            moment.Add('(', 11);
            moment.Add(')', 11);
            moment.Add('*', 15);
            moment.Add('+', 17);
            moment.Add(',', 9);
            moment.Add('-', 9);
            moment.Add('.', 9);
            moment.Add('/', 8);
            // Every digit is 18 wide, so "1234" always measures 4 × 18 = 72.
            moment.Add('0', 18);
            moment.Add('1', 18);
            moment.Add('2', 18);
            moment.Add('3', 18);
            moment.Add('4', 18);
            moment.Add('5', 18);
            moment.Add('6', 18);
            moment.Add('7', 18);
            moment.Add('8', 18);
            moment.Add('9', 18);
            moment.Add(':', 9);
            moment.Add(';', 9);
            moment.Add('<', 17);
            moment.Add('=', 17);
            moment.Add('>', 17);
            moment.Add('?', 16);
            moment.Add('@', 19);
            moment.Add('A', 20);
            moment.Add('B', 20);
            moment.Add('C', 20);
            moment.Add('D', 20);
            moment.Add('E', 19);
            moment.Add('F', 18);
            moment.Add('G', 22);
            moment.Add('H', 22);
            moment.Add('I', 11);
            moment.Add('J', 18);
            moment.Add('K', 22);
            moment.Add('L', 18);
            moment.Add('M', 25);
            moment.Add('N', 22);
            moment.Add('O', 22);
            moment.Add('P', 19);
            moment.Add('Q', 22);
            moment.Add('R', 20);
            moment.Add('S', 19);
            moment.Add('T', 19);
            moment.Add('U', 22);
            moment.Add('V', 20);
            moment.Add('W', 26);
            moment.Add('X', 20);
            moment.Add('Y', 20);
            moment.Add('Z', 19);
            moment.Add('[', 11);
            moment.Add('\\', 8);
            moment.Add(']', 11);
            moment.Add('^', 17);
            moment.Add('_', 13);
            moment.Add('`', 9);
            moment.Add('a', 18);
            moment.Add('b', 18);
            moment.Add('c', 18);
            moment.Add('d', 18);
            moment.Add('e', 18);
            moment.Add('f', 11);
            moment.Add('g', 18);
            moment.Add('h', 18);
            moment.Add('i', 9);
            moment.Add('j', 9);
            moment.Add('k', 18);
            moment.Add('l', 9);
            moment.Add('m', 26);
            moment.Add('n', 18);
            moment.Add('o', 18);
            moment.Add('p', 18);
            moment.Add('q', 18);
            moment.Add('r', 12);
            moment.Add('s', 16);
            moment.Add('t', 12);
            moment.Add('u', 18);
            moment.Add('v', 16);
            moment.Add('w', 25);
            moment.Add('x', 18);
            moment.Add('y', 16);
            moment.Add('z', 15);
            moment.Add('{', 11);
            moment.Add('|', 8);
            moment.Add('}', 11);
            moment.Add('~', 17);

            // Only the read-only view is published, and moment is local, so no entry can be added
            // or changed later.
            width = new ReadOnlyDictionary<char, int>(moment);
		}
	}
}
