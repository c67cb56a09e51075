using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace GARLALIX
{
	/// <summary>
	/// One width per printable ASCII character from space to tilde (95 keys). A string's width is
	/// the sum of its entries, so "Hi" is 17 + 6 = 23.
	/// </summary>
	public static class Atc22Width
	{
		private static ReadOnlyDictionary<char, int> width;
		/// <summary>
		/// A tab, newline, accented letter or any other character outside that range makes the
		/// indexer throw KeyNotFoundException. Use TryGetValue where text is unrestricted.
		/// </summary>
		public static ReadOnlyDictionary<char, int> Width
		{
			get { return width; }
		}

		/// <summary>
		/// Add throws on a repeated key. Here that would become TypeInitializationException and
		/// disable the class for the whole run.
		/// </summary>
		static Atc22Width()
		{
			Dictionary<char, int> moment = new Dictionary<char, int>();

            // '\x0020' is the space, so each word gap costs 7 here.
            moment.Add('\x0020', 7);
            moment.Add('!', 7);
            moment.Add('"', 9);
            moment.Add('#', 13);
            moment.Add('$', 13);
            moment.Add('%', 21);
            moment.Add('&', 16);
            moment.Add('\'', 6);
            moment.Add('(', 8);
            moment.Add(')', 8);
            moment.Add('*', 9);
            moment.Add('+', 14);
            moment.Add(',', 7);
            moment.Add('-', 8);
            moment.Add('.', 7);
            moment.Add('/', 7);
            // Digits share the width 13, so "1234" is 4 × 13 = 52.
            moment.Add('0', 13);
            moment.Add('1', 13);
            moment.Add('2', 13);
            moment.Add('3', 13);
            moment.Add('4', 13);
            moment.Add('5', 13);
            moment.Add('6', 13);
            moment.Add('7', 13);
            moment.Add('8', 13);
            moment.Add('9', 13);
            moment.Add(':', 7);
            moment.Add(';', 7);
            moment.Add('<', 14);
            moment.Add('=', 14);
            moment.Add('>', 14);
            moment.Add('?', 13);
            moment.Add('@', 23);
            moment.Add('A', 16);
            moment.Add('B', 16);
            moment.Add('C', 17);
            moment.Add('D', 17);
            moment.Add('E', 16);
            moment.Add('F', 15);
            moment.Add('G', 18);
            moment.Add('H', 17);
            moment.Add('I', 7);
            moment.Add('J', 12);
            moment.Add('K', 16);
            moment.Add('L', 13);
            moment.Add('M', 19);
            moment.Add('N', 17);
            moment.Add('O', 18);
            moment.Add('P', 16);
            moment.Add('Q', 18);
            moment.Add('R', 17);
            moment.Add('S', 16);
            moment.Add('T', 15);
            moment.Add('U', 17);
            moment.Add('V', 16);
            moment.Add('W', 22);
            moment.Add('X', 16);
            moment.Add('Y', 16);
            moment.Add('Z', 15);
            moment.Add('[', 7);
            moment.Add('\\', 7);
            moment.Add(']', 7);
            moment.Add('^', 11);
            moment.Add('_', 13);
            moment.Add('`', 8);
            moment.Add('a', 13);
            moment.Add('b', 13);
            moment.Add('c', 12);
            moment.Add('d', 13);
            moment.Add('e', 13);
            moment.Add('f', 7);
            moment.Add('g', 13);
            moment.Add('h', 13);
            moment.Add('i', 6);
            moment.Add('j', 6);
            moment.Add('k', 12);
            moment.Add('l', 6);
            moment.Add('m', 19);
            moment.Add('n', 13);
            moment.Add('o', 13);
            moment.Add('p', 13);
            moment.Add('q', 13);
            moment.Add('r', 8);
            moment.Add('s', 12);
            moment.Add('t', 7);
            moment.Add('u', 13);
            moment.Add('v', 12);
            moment.Add('w', 17);
            moment.Add('x', 12);
            moment.Add('y', 12);
            moment.Add('z', 12);
            moment.Add('{', 8);
            moment.Add('|', 7);
            moment.Add('}', 8);
            moment.Add('~', 14);

            // Only the read-only wrapper is stored and exposed, and moment stays local, so entries
            // are fixed from here on.
            width = new ReadOnlyDictionary<char, int>(moment);
		}
	}
}
