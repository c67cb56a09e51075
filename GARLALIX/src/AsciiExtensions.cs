using System.Globalization;
using System.Text;

namespace GARLALIX
{
    /// <summary>
    /// Turns text into what the label printer fonts can print: printable ASCII and line breaks.
    /// </summary>
    public static class AsciiExtensions
    {
        /// <summary>
        /// Accented letters lose their accents (é gives e); any other character outside ASCII is
        /// replaced by replacement. A null text gives null.
        /// </summary>
        public static string ToAscii(this string text, string replacement = "")
        {
            if (text == null)
                return null;
            var sb = new StringBuilder(text.Length);
            foreach (char c in text.Normalize(NormalizationForm.FormD))
            {
                if (CharUnicodeInfo.GetUnicodeCategory(c) == UnicodeCategory.NonSpacingMark)
                    continue;
                if ((c >= ' ' && c <= '~') || c == '\r' || c == '\n')
                    sb.Append(c);
                else
                    sb.Append(replacement);
            }
            return sb.ToString();
        }
    }
}
