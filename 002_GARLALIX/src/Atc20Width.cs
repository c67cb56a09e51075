using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace GARLALIX
{
	/// <summary>
	/// One width per printable ASCII character, space through tilde (95 keys). A string's width is
	/// the sum of its entries, so "Hi" is 15 + 5 = 20.
	/// </summary>
	public static class Atc20Width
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
		/// A duplicate key makes Add throw, which surfaces as TypeInitializationException and
		/// breaks every later access to the class.
		/// </summary>
		static Atc20Width()
		{
			Dictionary<char, int> moment = new Dictionary<char, int>();

            // '\x0020' is the space, so one word gap adds 6.
            moment.Add('\x0020', 6);
            moment.Add('!', 7);
            moment.Add('"', 8);
            moment.Add('#', 12);
            moment.Add('$', 12);
            moment.Add('%', 19);
            moment.Add('&', 14);
            moment.Add('\'', 5);
            moment.Add('(', 8);
            moment.Add(')', 8);
            moment.Add('*', 9);
            moment.Add('+', 13);
            moment.Add(',', 7);
            moment.Add('-', 8);
            moment.Add('.', 7);
            moment.Add('/', 7);
            // Every digit is 12 wide, so "1234" is 4 × 12 = 48 whichever digits it holds.
            moment.Add('0', 12);
            moment.Add('1', 12);
            moment.Add('2', 12);
            moment.Add('3', 12);
            moment.Add('4', 12);
            moment.Add('5', 12);
            moment.Add('6', 12);
            moment.Add('7', 12);
            moment.Add('8', 12);
            moment.Add('9', 12);
            moment.Add(':', 7);
            moment.Add(';', 7);
            moment.Add('<', 13);
            moment.Add('=', 13);
            moment.Add('>', 13);
            moment.Add('?', 12);
            moment.Add('@', 21);
            moment.Add('A', 14);
            moment.Add('B', 14);
            moment.Add('C', 15);
            moment.Add('D', 15);
            moment.Add('E', 14);
            moment.Add('F', 13);
            moment.Add('G', 17);
            moment.Add('H', 15);
            moment.Add('I', 7);
            moment.Add('J', 11);
            moment.Add('K', 14);
            moment.Add('L', 12);
            moment.Add('M', 18);
            moment.Add('N', 15);
            moment.Add('O', 17);
            moment.Add('P', 14);
            moment.Add('Q', 17);
            moment.Add('R', 15);
            moment.Add('S', 14);
            moment.Add('T', 13);
            moment.Add('U', 15);
            moment.Add('V', 14);
            moment.Add('W', 20);
            moment.Add('X', 14);
            moment.Add('Y', 14);
            moment.Add('Z', 13);
            moment.Add('[', 7);
            moment.Add('\\', 7);
            moment.Add(']', 7);
            moment.Add('^', 10);
            moment.Add('_', 12);
            moment.Add('`', 8);
            moment.Add('a', 12);
            moment.Add('b', 12);
            moment.Add('c', 11);
            moment.Add('d', 12);
            moment.Add('e', 12);
            moment.Add('f', 7);
            moment.Add('g', 12);
            moment.Add('h', 12);
            moment.Add('i', 5);
            moment.Add('j', 5);
            moment.Add('k', 11);
            moment.Add('l', 5);
            moment.Add('m', 18);
            moment.Add('n', 12);
            moment.Add('o', 12);
            moment.Add('p', 12);
            moment.Add('q', 12);
            moment.Add('r', 8);
            moment.Add('s', 11);
            moment.Add('t', 7);
            moment.Add('u', 12);
            moment.Add('v', 11);
            moment.Add('w', 15);
            moment.Add('x', 11);
            moment.Add('y', 11);
            moment.Add('z', 11);
            moment.Add('{', 8);
            moment.Add('|', 6);
            moment.Add('}', 8);
            moment.Add('~', 13);

            // Only the read-only view is published, and moment is local, so the table cannot be
            // modified afterwards.
            width = new ReadOnlyDictionary<char, int>(moment);
		}
	}
}
