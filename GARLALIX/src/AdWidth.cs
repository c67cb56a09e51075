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
			Dictionary<char, int> widths = new Dictionary<char, int>();

			widths.Add(' ', 9); // space
			widths.Add('!', 11); // exclamation mark
			widths.Add('"', 11); // double apostrophe 
			widths.Add('#', 18); // number sign 
			widths.Add('$', 18); // dollar sign 
			widths.Add('%', 28); // percent 
			widths.Add('&', 21); // ampersand 
			widths.Add('\'', 6); // single apostrophe 
			widths.Add('(', 11); // open parenthesis 
			widths.Add(')', 11); // close parenthesis 
			widths.Add('*', 12); // asterisk 
			widths.Add('+', 19); // plus 
			widths.Add(',', 9); // comma 
			widths.Add('-', 11); // hyphen 
			widths.Add('.', 9); // period 
			widths.Add('/', 9); // slash 
			// All ten digits share one width, so "1234" is always 4 × 18 = 72.
			widths.Add('0', 18); // zero 
			widths.Add('1', 18); // one 
			widths.Add('2', 18); // two 
			widths.Add('3', 18); // three 
			widths.Add('4', 18); // four 
			widths.Add('5', 18); // five 
			widths.Add('6', 18); // six 
			widths.Add('7', 18); // seven 
			widths.Add('8', 18); // eight 
			widths.Add('9', 18); // nine 
			widths.Add(':', 9); // colon 
			widths.Add(';', 9); // semicolon 
			widths.Add('<', 19); // less than 
			widths.Add('=', 19); // equals 
			widths.Add('>', 19); // greater than 
			widths.Add('?', 18); // question mark 
			widths.Add('@', 32); // at sign 
			widths.Add('A', 21); // A
			widths.Add('B', 21); // B
			widths.Add('C', 23); // C
			widths.Add('D', 23); // D
			widths.Add('E', 21); // E
			widths.Add('F', 20); // F
			widths.Add('G', 25); // G
			widths.Add('H', 23); // H
			widths.Add('I', 9); // I
			widths.Add('J', 16); // J
			widths.Add('K', 21); // K
			widths.Add('L', 18); // L
			widths.Add('M', 27); // M
			widths.Add('N', 23); // N
			widths.Add('O', 25); // O
			widths.Add('P', 21); // P
			widths.Add('Q', 25); // Q
			widths.Add('R', 23); // R
			widths.Add('S', 21); // S
			widths.Add('T', 19); // T
			widths.Add('U', 23); // U
			widths.Add('V', 21); // V
			widths.Add('W', 32); // W
			widths.Add('X', 21); // X
			widths.Add('Y', 21); // Y
			widths.Add('Z', 20); // Z
			widths.Add('[', 9); // open bracket 
			widths.Add('\\', 9); // back slash 
			widths.Add(']', 9); // close bracket 
			widths.Add('^', 14); // caret 
			widths.Add('_', 18); // underscore 
			widths.Add('`', 11); // grave accent 
			widths.Add('a', 17); // a
			widths.Add('b', 17); // b
			widths.Add('c', 16); // c
			widths.Add('d', 17); // d
			widths.Add('e', 17); // e
			widths.Add('f', 10); // f
			widths.Add('g', 17); // g
			widths.Add('h', 18); // h
			widths.Add('i', 7); // i
			widths.Add('j', 7); // j
			widths.Add('k', 16); // k
			widths.Add('l', 7); // l
			widths.Add('m', 27); // m
			widths.Add('n', 18); // n
			widths.Add('o', 17); // o
			widths.Add('p', 17); // p
			widths.Add('q', 17); // q
			widths.Add('r', 11); // r
			widths.Add('s', 16); // s
			widths.Add('t', 9); // t
			widths.Add('u', 18); // u
			widths.Add('v', 15); // v
			widths.Add('w', 23); // w
			widths.Add('x', 14); // x
			widths.Add('y', 15); // y
			widths.Add('z', 15); // z
			widths.Add('{', 11); // open curly brace 
			widths.Add('|', 8); // pipe 
			widths.Add('}', 11); // close curly brace 
			widths.Add('~', 19); // tilde 

			// Only the read-only wrapper is exposed and widths stays local, so no caller can add
			// or change entries.
			width = new ReadOnlyDictionary<char, int>(widths);
		}
	}
}
