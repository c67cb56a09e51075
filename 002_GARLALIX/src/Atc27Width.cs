using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace GARLALIX
{
	/// <summary>
	/// One width per printable ASCII character from space to tilde (95 keys). A string's width is
	/// the sum of its entries, so "Hi" is 21 + 7 = 28.
	/// </summary>
	public static class Atc27Width
	{
		private static ReadOnlyDictionary<char, int> width;
		/// <summary>
		/// A tab, newline, accented letter or other character outside that range makes the indexer
		/// throw KeyNotFoundException. Use TryGetValue for unrestricted text.
		/// </summary>
		public static ReadOnlyDictionary<char, int> Width
		{
			get { return width; }
		}

		/// <summary>
		/// A duplicate key makes Add throw. Here that becomes TypeInitializationException and
		/// disables the class for the rest of the run.
		/// </summary>
		static Atc27Width()
		{
			Dictionary<char, int> moment = new Dictionary<char, int>();

            // '\x0020' is the space, so each word gap costs 8 here.
            moment.Add('\x0020', 8);
            moment.Add('!', 8);
            moment.Add('"', 11);
            moment.Add('#', 16);
            moment.Add('$', 16);
            moment.Add('%', 25);
            moment.Add('&', 19);
            moment.Add('\'', 7);
            moment.Add('(', 10);
            moment.Add(')', 10);
            moment.Add('*', 11);
            moment.Add('+', 17);
            moment.Add(',', 8);
            moment.Add('-', 10);
            moment.Add('.', 8);
            moment.Add('/', 8);
            // Digits are all 16 wide, so "1234" always measures 4 × 16 = 64.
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
            moment.Add('<', 17);
            moment.Add('=', 17);
            moment.Add('>', 17);
            moment.Add('?', 16);
            moment.Add('@', 28);
            moment.Add('A', 19);
            moment.Add('B', 19);
            moment.Add('C', 21);
            moment.Add('D', 21);
            moment.Add('E', 19);
            moment.Add('F', 18);
            moment.Add('G', 22);
            moment.Add('H', 21);
            moment.Add('I', 8);
            moment.Add('J', 15);
            moment.Add('K', 19);
            moment.Add('L', 16);
            moment.Add('M', 24);
            moment.Add('N', 21);
            moment.Add('O', 22);
            moment.Add('P', 19);
            moment.Add('Q', 22);
            moment.Add('R', 21);
            moment.Add('S', 19);
            moment.Add('T', 18);
            moment.Add('U', 21);
            moment.Add('V', 19);
            moment.Add('W', 27);
            moment.Add('X', 19);
            moment.Add('Y', 19);
            moment.Add('Z', 18);
            moment.Add('[', 8);
            moment.Add('\\', 8);
            moment.Add(']', 8);
            moment.Add('^', 14);
            moment.Add('_', 16);
            moment.Add('`', 10);
            moment.Add('a', 16);
            moment.Add('b', 16);
            moment.Add('c', 15);
            moment.Add('d', 16);
            moment.Add('e', 16);
            moment.Add('f', 8);
            moment.Add('g', 16);
            moment.Add('h', 16);
            moment.Add('i', 7);
            moment.Add('j', 7);
            moment.Add('k', 15);
            moment.Add('l', 7);
            moment.Add('m', 24);
            moment.Add('n', 16);
            moment.Add('o', 16);
            moment.Add('p', 16);
            moment.Add('q', 16);
            moment.Add('r', 10);
            moment.Add('s', 15);
            moment.Add('t', 8);
            moment.Add('u', 16);
            moment.Add('v', 15);
            moment.Add('w', 21);
            moment.Add('x', 15);
            moment.Add('y', 15);
            moment.Add('z', 15);
            moment.Add('{', 10);
            moment.Add('|', 8);
            moment.Add('}', 10);
            moment.Add('~', 17);

            // Callers see only the read-only wrapper, and moment is local, so no entry can be
            // added or changed afterwards.
            width = new ReadOnlyDictionary<char, int>(moment);
		}
	}
}
