/*
 * Two extension helpers: one turns a string into a usable file name, and one yields every visual
 * descendant of a given type.
 */
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Media;

namespace GARLALIX
{
    public static class MiscExtensions
    {
        public static string ReplaceInvalidFileNameChars(this string fileName, string replacement)
        {
            // Splits on each invalid character and rejoins with the replacement, so every invalid
            // character is replaced; for example, "a:b?c" with "_" becomes "a_b_c".
            return string.Join(replacement, fileName.Split(Path.GetInvalidFileNameChars()));
        }

        public static IEnumerable<T> FindVisualChildrenOfType<T>(this DependencyObject parent) where T : DependencyObject
        {
            if (parent == null)
            {
                yield break;
            }
            // The search is depth-first and pre-order: a match is yielded before its own
            // descendants, and the search still descends into the children of a match.
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(parent, i);
                if (child is T found)
                {
                    yield return found;
                }
                foreach (T descendant in child.FindVisualChildrenOfType<T>())
                {
                    yield return descendant;
                }
            }
        }
    }
}
