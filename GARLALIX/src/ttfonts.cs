/*
 * Holds three fixed, read-only lookup tables, one per class, that map each printable ASCII
 * character from space to tilde to an integer width value. Each class builds its private
 * dictionary once, in a static initializer, and exposes it through a get-only Width property. A
 * caller can total a string's width by summing the values of its characters; the indexer throws
 * KeyNotFoundException for any character outside the 95 keys, so accented letters, tabs and
 * newlines must be filtered or looked up with TryGetValue.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;

namespace GARLALIX
{
    /// <summary>
    /// For example, "Hi" sums to 23 + 10 = 33 in this table.
    /// </summary>
    public static class Atd27Width
    {
        /// <summary>
        /// ReadOnlyDictionary wraps the inner Dictionary without copying it. Since nothing else
        /// holds a reference to that inner instance, the table cannot be changed after
        /// construction, and concurrent reads from several threads are safe.
        /// </summary>
        private static readonly ReadOnlyDictionary<char, int> width = new ReadOnlyDictionary<char, int>(
            new Dictionary<char, int>()
            {
                { ' ', 9 },{ '!', 10 },{ '"', 14 },{ '#', 19 },
                { '$', 19 },{ '%', 28 },{ '&', 25 },{ '\'', 9 },
                { '(', 11 },{ ')', 11 },{ '*', 16 },{ '+', 19 },
                { ',', 10 },{ '-', 10 },{ '.', 10 },{ '/', 9 },
                { '0', 19 },{ '1', 19 },{ '2', 19 },{ '3', 19 },
                { '4', 19 },{ '5', 19 },{ '6', 19 },{ '7', 19 },
                { '8', 19 },{ '9', 19 },{ ':', 10 },{ ';', 10 },
                { '<', 19 },{ '=', 19 },{ '>', 19 },{ '?', 17 },
                { '@', 21 },{ 'A', 22 },{ 'B', 22 },{ 'C', 22 },
                { 'D', 22 },{ 'E', 20 },{ 'F', 19 },{ 'G', 23 },
                { 'H', 23 },{ 'I', 11 },{ 'J', 19 },{ 'K', 23 },
                { 'L', 19 },{ 'M', 26 },{ 'N', 23 },{ 'O', 23 },
                { 'P', 20 },{ 'Q', 23 },{ 'R', 22 },{ 'S', 20 },
                { 'T', 20 },{ 'U', 23 },{ 'V', 22 },{ 'W', 28 },
                { 'X', 22 },{ 'Y', 22 },{ 'Z', 20 },{ '[', 11 },
                { '\\', 9 },{ ']', 11 },{ '^', 19 },{ '_', 14 },
                { '`', 10 },{ 'a', 19 },{ 'b', 19 },{ 'c', 19 },
                { 'd', 19 },{ 'e', 19 },{ 'f', 11 },{ 'g', 19 },
                { 'h', 19 },{ 'i', 10 },{ 'j', 10 },{ 'k', 19 },
                { 'l', 10 },{ 'm', 28 },{ 'n', 19 },{ 'o', 19 },
                { 'p', 19 },{ 'q', 19 },{ 'r', 13 },{ 's', 17 },
                { 't', 13 },{ 'u', 19 },{ 'v', 17 },{ 'w', 26 },
                { 'x', 19 },{ 'y', 17 },{ 'z', 16 },{ '{', 11 },
                { '|', 9 },{ '}', 11 },{ '~', 19 }
            });
        /// <summary>
        /// Returns the same shared instance on every call. Callers get only read operations, so
        /// they cannot add or alter entries.
        /// </summary>
        public static ReadOnlyDictionary<char, int> Width
        {
            get { return width; }
        }
    }

    /// <summary>
    /// This table has the same 95 keys as Atd27Width, but its values differ character by character:
    /// "Hi" sums to 14 + 5 = 19 here.
    /// </summary>
    public static class Ata18Width
    {
        /// <summary>
        /// Built the same way as the other tables. Duplicate keys in this collection initializer
        /// would throw when the type is first used, because Dictionary.Add rejects repeated keys.
        /// </summary>
        private static readonly ReadOnlyDictionary<char, int> width = new ReadOnlyDictionary<char, int>(
            new Dictionary<char, int>()
            {
                { ' ', 6 },{ '!', 7 },{ '"', 7 },{ '#', 11 },
                { '$', 11 },{ '%', 17 },{ '&', 13 },{ '\'', 4 },
                { '(', 7 },{ ')', 7 },{ '*', 8 },{ '+', 12 },
                { ',', 6 },{ '-', 7 },{ '.', 6 },{ '/', 6 },
                { '0', 11 },{ '1', 11 },{ '2', 11 },{ '3', 11 },
                { '4', 11 },{ '5', 11 },{ '6', 11 },{ '7', 11 },
                { '8', 11 },{ '9', 11 },{ ':', 6 },{ ';', 6 },
                { '<', 12 },{ '=', 12 },{ '>', 12 },{ '?', 11 },
                { '@', 19 },{ 'A', 12 },{ 'B', 13 },{ 'C', 14 },
                { 'D', 14 },{ 'E', 13 },{ 'F', 12 },{ 'G', 15 },
                { 'H', 14 },{ 'I', 5 },{ 'J', 10 },{ 'K', 13 },
                { 'L', 11 },{ 'M', 16 },{ 'N', 14 },{ 'O', 15 },
                { 'P', 13 },{ 'Q', 15 },{ 'R', 14 },{ 'S', 13 },
                { 'T', 13 },{ 'U', 14 },{ 'V', 12 },{ 'W', 18 },
                { 'X', 12 },{ 'Y', 13 },{ 'Z', 12 },{ '[', 6 },
                { '\\', 6 },{ ']', 6 },{ '^', 8 },{ '_', 11 },
                { '`', 7 },{ 'a', 11 },{ 'b', 11 },{ 'c', 10 },
                { 'd', 11 },{ 'e', 11 },{ 'f', 6 },{ 'g', 11 },
                { 'h', 11 },{ 'i', 5 },{ 'j', 5 },{ 'k', 10 },
                { 'l', 5 },{ 'm', 15 },{ 'n', 11 },{ 'o', 11 },
                { 'p', 11 },{ 'q', 11 },{ 'r', 7 },{ 's', 10 },
                { 't', 6 },{ 'u', 11 },{ 'v', 10 },{ 'w', 14 },
                { 'x', 9 },{ 'y', 10 },{ 'z', 9 },{ '{', 7 },
                { '|', 7 },{ '}', 7 },{ '~', 12 }
            });
        /// <summary>
        /// Read-only access to the single shared table, in the same pattern as Atd27Width.Width.
        /// </summary>
        public static ReadOnlyDictionary<char, int> Width
        {
            get { return width; }
        }
    }

    /// <summary>
    /// Another 95-entry table over the same character range. "Hi" sums to 14 + 6 = 20 here, and the
    /// digits 0 to 9 all share one value, so numbers of equal length always total the same width.
    /// </summary>
    public static class Atb19Width
    {
        /// <summary>
        /// Initialized once, on first access to the class. Any edit to an entry changes the total
        /// for every string that contains that character.
        /// </summary>
        private static readonly ReadOnlyDictionary<char, int> width = new ReadOnlyDictionary<char, int>(
            new Dictionary<char, int>()
            {
                { ' ', 6 },{ '!', 6 },{ '"', 10 },{ '#', 12 },
                { '$', 12 },{ '%', 18 },{ '&', 15 },{ '\'', 6 },
                { '(', 7 },{ ')', 7 },{ '*', 8 },{ '+', 12 },
                { ',', 6 },{ '-', 7 },{ '.', 6 },{ '/', 6 },
                { '0', 12 },{ '1', 12 },{ '2', 12 },{ '3', 12 },
                { '4', 12 },{ '5', 12 },{ '6', 12 },{ '7', 12 },
                { '8', 12 },{ '9', 12 },{ ':', 8 },{ ';', 8 },
                { '<', 12 },{ '=', 12 },{ '>', 12 },{ '?', 13 },
                { '@', 20 },{ 'A', 14 },{ 'B', 15 },{ 'C', 15 },
                { 'D', 15 },{ 'E', 14 },{ 'F', 13 },{ 'G', 16 },
                { 'H', 14 },{ 'I', 6 },{ 'J', 12 },{ 'K', 15 },
                { 'L', 13 },{ 'M', 18 },{ 'N', 14 },{ 'O', 16 },
                { 'P', 14 },{ 'Q', 16 },{ 'R', 14 },{ 'S', 14 },
                { 'T', 14 },{ 'U', 14 },{ 'V', 14 },{ 'W', 18 },
                { 'X', 14 },{ 'Y', 14 },{ 'Z', 12 },{ '[', 7 },
                { '\\', 6 },{ ']', 7 },{ '^', 12 },{ '_', 12 },
                { '`', 7 },{ 'a', 12 },{ 'b', 13 },{ 'c', 12 },
                { 'd', 13 },{ 'e', 12 },{ 'f', 7 },{ 'g', 13 },
                { 'h', 13 },{ 'i', 6 },{ 'j', 6 },{ 'k', 12 },
                { 'l', 6 },{ 'm', 18 },{ 'n', 13 },{ 'o', 13 },
                { 'p', 13 },{ 'q', 13 },{ 'r', 9 },{ 's', 12 },
                { 't', 7 },{ 'u', 13 },{ 'v', 12 },{ 'w', 16 },
                { 'x', 12 },{ 'y', 12 },{ 'z', 11 },{ '{', 8 },
                { '|', 5 },{ '}', 8 },{ '~', 12 }
            });
        /// <summary>
        /// Exposes the wrapped table in the same way as the other two classes.
        /// </summary>
        public static ReadOnlyDictionary<char, int> Width
        {
            get { return width; }
        }
    }
}
