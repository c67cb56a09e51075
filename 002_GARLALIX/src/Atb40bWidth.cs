using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace GARLALIX
{
	/// <summary>
	/// One width per printable ASCII character, space through tilde (95 keys). A string's width is
	/// the sum of its entries, so "Hi" is 30 + 12 = 42.
	/// </summary>
	public static class Atb40bWidth
	{
		private static ReadOnlyDictionary<char, int> width;
		/// <summary>
		/// Any character outside that range, such as a tab, newline or accented letter, throws
		/// KeyNotFoundException from the indexer. TryGetValue avoids that.
		/// </summary>
		public static ReadOnlyDictionary<char, int> Width
		{
			get { return width; }
		}

		/// <summary>
		/// Add throws on a duplicate key. Inside a static constructor that becomes
		/// TypeInitializationException, and the class stays unusable afterwards.
		/// </summary>
		static Atb40bWidth()
		{
			Dictionary<char, int> moment = new Dictionary<char, int>();

            // '\x0020' is the space, so each word gap costs 12 here.
            moment.Add('\x0020', 12);
            moment.Add('!', 13);
            moment.Add('"', 20);
            moment.Add('#', 23);
            moment.Add('$', 23);
            moment.Add('%', 35);
            moment.Add('&', 30);
            moment.Add('\'', 11);
            moment.Add('(', 14);
            moment.Add(')', 14);
            moment.Add('*', 17);
            moment.Add('+', 24);
            moment.Add(',', 12);
            moment.Add('-', 14);
            moment.Add('.', 12);
            moment.Add('/', 12);
            // The digits all share the width 23, so "1234" is 4 × 23 = 92 whatever the digits are.
            moment.Add('0', 23);
            moment.Add('1', 23);
            moment.Add('2', 23);
            moment.Add('3', 23);
            moment.Add('4', 23);
            moment.Add('5', 23);
            moment.Add('6', 23);
            moment.Add('7', 23);
            moment.Add('8', 23);
            moment.Add('9', 23);
            moment.Add(':', 15);
            moment.Add(';', 15);
            moment.Add('<', 24);
            moment.Add('=', 24);
            moment.Add('>', 24);
            moment.Add('?', 25);
            moment.Add('@', 40);
            moment.Add('A', 28);
            moment.Add('B', 30);
            moment.Add('C', 30);
            moment.Add('D', 30);
            moment.Add('E', 28);
            moment.Add('F', 25);
            moment.Add('G', 32);
            moment.Add('H', 30);
            moment.Add('I', 11);
            moment.Add('J', 23);
            moment.Add('K', 30);
            moment.Add('L', 25);
            moment.Add('M', 34);
            moment.Add('N', 30);
            moment.Add('O', 32);
            moment.Add('P', 28);
            moment.Add('Q', 32);
            moment.Add('R', 30);
            moment.Add('S', 28);
            moment.Add('T', 25);
            moment.Add('U', 30);
            moment.Add('V', 28);
            moment.Add('W', 40);
            moment.Add('X', 28);
            moment.Add('Y', 27);
            moment.Add('Z', 25);
            moment.Add('[', 14);
            moment.Add('\\', 12);
            moment.Add(']', 14);
            moment.Add('^', 24);
            moment.Add('_', 23);
            moment.Add('`', 14);
            moment.Add('a', 23);
            moment.Add('b', 25);
            moment.Add('c', 23);
            moment.Add('d', 25);
            moment.Add('e', 23);
            moment.Add('f', 14);
            moment.Add('g', 25);
            moment.Add('h', 24);
            moment.Add('i', 12);
            moment.Add('j', 11);
            moment.Add('k', 23);
            moment.Add('l', 12);
            moment.Add('m', 37);
            moment.Add('n', 24);
            moment.Add('o', 25);
            moment.Add('p', 25);
            moment.Add('q', 25);
            moment.Add('r', 17);
            moment.Add('s', 23);
            moment.Add('t', 14);
            moment.Add('u', 24);
            moment.Add('v', 22);
            moment.Add('w', 32);
            moment.Add('x', 22);
            moment.Add('y', 23);
            moment.Add('z', 21);
            moment.Add('{', 17);
            moment.Add('|', 12);
            moment.Add('}', 17);
            moment.Add('~', 24);

            // Callers only see this read-only wrapper, and moment never leaves the constructor, so
            // the table cannot be edited.
            width = new ReadOnlyDictionary<char, int>(moment);
		}
	}
}
