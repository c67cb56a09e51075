using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace GARLALIX
{
	/// <summary>
	/// Widths for the 95 printable ASCII characters from space to tilde. Summing the entries gives
	/// a string's width, so "Hi" is 51 + 21 = 72.
	/// </summary>
	public static class Atd60Width
	{
		private static ReadOnlyDictionary<char, int> width;
		/// <summary>
		/// Indexing with a character outside that range, such as a tab, newline or accented letter,
		/// throws KeyNotFoundException. TryGetValue avoids that.
		/// </summary>
		public static ReadOnlyDictionary<char, int> Width
		{
			get { return width; }
		}

		/// <summary>
		/// Add throws on a duplicate key. Raised here, it becomes TypeInitializationException and
		/// leaves the class unusable for the rest of the run.
		/// </summary>
		static Atd60Width()
		{
			Dictionary<char, int> moment = new Dictionary<char, int>();

            // '\x0020' is the space, so each word gap costs 20 here.
            moment.Add('\x0020', 20);
            moment.Add('!', 21);
            moment.Add('"', 31);
            moment.Add('#', 41);
            moment.Add('$', 41);
            moment.Add('%', 61);
            moment.Add('&', 54);
            moment.Add('\'', 18);
            moment.Add('(', 24);
            moment.Add(')', 24);
            moment.Add('*', 34);
            moment.Add('+', 41);
            moment.Add(',', 21);
            moment.Add('-', 21);
            moment.Add('.', 21);
            moment.Add('/', 18);
            // All ten digits are 41 wide, so "1234" always measures 4 × 41 = 164.
            moment.Add('0', 41);
            moment.Add('1', 41);
            moment.Add('2', 41);
            moment.Add('3', 41);
            moment.Add('4', 41);
            moment.Add('5', 41);
            moment.Add('6', 41);
            moment.Add('7', 41);
            moment.Add('8', 41);
            moment.Add('9', 41);
            moment.Add(':', 21);
            moment.Add(';', 21);
            moment.Add('<', 41);
            moment.Add('=', 41);
            moment.Add('>', 41);
            moment.Add('?', 38);
            moment.Add('@', 45);
            moment.Add('A', 48);
            moment.Add('B', 48);
            moment.Add('C', 48);
            moment.Add('D', 48);
            moment.Add('E', 44);
            moment.Add('F', 41);
            moment.Add('G', 51);
            moment.Add('H', 51);
            moment.Add('I', 24);
            moment.Add('J', 41);
            moment.Add('K', 51);
            moment.Add('L', 41);
            moment.Add('M', 58);
            moment.Add('N', 51);
            moment.Add('O', 51);
            moment.Add('P', 44);
            moment.Add('Q', 51);
            moment.Add('R', 48);
            moment.Add('S', 44);
            moment.Add('T', 44);
            moment.Add('U', 51);
            moment.Add('V', 48);
            moment.Add('W', 61);
            moment.Add('X', 48);
            moment.Add('Y', 48);
            moment.Add('Z', 44);
            moment.Add('[', 24);
            moment.Add('\\', 18);
            moment.Add(']', 24);
            moment.Add('^', 41);
            moment.Add('_', 31);
            moment.Add('`', 21);
            moment.Add('a', 41);
            moment.Add('b', 41);
            moment.Add('c', 41);
            moment.Add('d', 41);
            moment.Add('e', 41);
            moment.Add('f', 24);
            moment.Add('g', 41);
            moment.Add('h', 41);
            moment.Add('i', 21);
            moment.Add('j', 21);
            moment.Add('k', 41);
            moment.Add('l', 21);
            moment.Add('m', 61);
            moment.Add('n', 41);
            moment.Add('o', 41);
            moment.Add('p', 41);
            moment.Add('q', 41);
            moment.Add('r', 28);
            moment.Add('s', 38);
            moment.Add('t', 28);
            moment.Add('u', 41);
            moment.Add('v', 38);
            moment.Add('w', 58);
            moment.Add('x', 41);
            moment.Add('y', 38);
            moment.Add('z', 34);
            moment.Add('{', 24);
            moment.Add('|', 18);
            moment.Add('}', 24);
            moment.Add('~', 41);

            // Callers get only the read-only wrapper, and moment never leaves this constructor, so
            // no one can alter entries.
            width = new ReadOnlyDictionary<char, int>(moment);
		}
	}
}
