using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace GARLALIX
{
	/// <summary>
	/// One width per printable ASCII character, space through tilde (95 keys). A string's width is
	/// the sum of its characters' entries, so "Hi" is 23 + 7 = 30.
	/// </summary>
	public static class AdWidth
	{
		private static ReadOnlyDictionary<char, int> width;
		/// <summary>
		/// Indexing with any other character, such as a tab, newline or accented letter, throws
		/// KeyNotFoundException. Use TryGetValue for unrestricted text.
		/// </summary>
		public static ReadOnlyDictionary<char, int> Width
		{
			get { return width; }
		}

		/// <summary>
		/// A repeated key makes Add throw. That surfaces as TypeInitializationException and leaves
		/// the class unusable for the whole run.
		/// </summary>
		static AdWidth()
		{
			Dictionary<char, int> moment = new Dictionary<char, int>();

			moment.Add(' ', 9); // space
			moment.Add('!', 11); // exclamation mark
			moment.Add('"', 11); // double apostrophe 
			moment.Add('#', 18); // number sign 
			moment.Add('$', 18); // dollar sign 
			moment.Add('%', 28); // percent 
			moment.Add('&', 21); // ampersand 
			moment.Add('\'', 6); // single apostrophe 
			moment.Add('(', 11); // open parenthesis 
			moment.Add(')', 11); // close parenthesis 
			moment.Add('*', 12); // asterisk 
			moment.Add('+', 19); // plus 
			moment.Add(',', 9); // comma 
			moment.Add('-', 11); // hyphen 
			moment.Add('.', 9); // period 
			moment.Add('/', 9); // slash 
			// All ten digits share one width, so "1234" is always 4 × 18 = 72.
			moment.Add('0', 18); // zero 
			moment.Add('1', 18); // one 
			moment.Add('2', 18); // two 
			moment.Add('3', 18); // three 
			moment.Add('4', 18); // four 
			moment.Add('5', 18); // five 
			moment.Add('6', 18); // six 
			moment.Add('7', 18); // seven 
			moment.Add('8', 18); // eight 
			moment.Add('9', 18); // nine 
			moment.Add(':', 9); // colon 
			moment.Add(';', 9); // semicolon 
			moment.Add('<', 19); // less than 
			moment.Add('=', 19); // equals 
			moment.Add('>', 19); // greater than 
			moment.Add('?', 18); // question mark 
			moment.Add('@', 32); // at sign 
			moment.Add('A', 21); // A
			moment.Add('B', 21); // B
			moment.Add('C', 23); // C
			moment.Add('D', 23); // D
			moment.Add('E', 21); // E
			moment.Add('F', 20); // F
			moment.Add('G', 25); // G
			moment.Add('H', 23); // H
			moment.Add('I', 9); // I
			moment.Add('J', 16); // J
			moment.Add('K', 21); // K
			moment.Add('L', 18); // L
			moment.Add('M', 27); // M
			moment.Add('N', 23); // N
			moment.Add('O', 25); // O
			moment.Add('P', 21); // P
			moment.Add('Q', 25); // Q
			moment.Add('R', 23); // R
			moment.Add('S', 21); // S
			moment.Add('T', 19); // T
			moment.Add('U', 23); // U
			moment.Add('V', 21); // V
			moment.Add('W', 32); // W
			moment.Add('X', 21); // X
			moment.Add('Y', 21); // Y
			moment.Add('Z', 20); // Z
			moment.Add('[', 9); // open bracket 
			moment.Add('\\', 9); // back slash 
			moment.Add(']', 9); // close bracket 
			moment.Add('^', 14); // caret 
			moment.Add('_', 18); // underscore 
			moment.Add('`', 11); // grave accent 
			moment.Add('a', 17); // a
			moment.Add('b', 17); // b
			moment.Add('c', 16); // c
			moment.Add('d', 17); // d
			moment.Add('e', 17); // e
			moment.Add('f', 10); // f
			moment.Add('g', 17); // g
			moment.Add('h', 18); // h
			moment.Add('i', 7); // i
			moment.Add('j', 7); // j
			moment.Add('k', 16); // k
			moment.Add('l', 7); // l
			moment.Add('m', 27); // m
			moment.Add('n', 18); // n
			moment.Add('o', 17); // o
			moment.Add('p', 17); // p
			moment.Add('q', 17); // q
			moment.Add('r', 11); // r
			moment.Add('s', 16); // s
			moment.Add('t', 9); // t
			moment.Add('u', 18); // u
			moment.Add('v', 15); // v
			moment.Add('w', 23); // w
			moment.Add('x', 14); // x
			moment.Add('y', 15); // y
			moment.Add('z', 15); // z
			moment.Add('{', 11); // open curly brace 
			moment.Add('|', 8); // pipe 
			moment.Add('}', 11); // close curly brace 
			moment.Add('~', 19); // tilde 

			// Only the read-only wrapper is exposed and moment stays local, so no caller can add
			// or change entries.
			width = new ReadOnlyDictionary<char, int>(moment);
		}
	}
}
