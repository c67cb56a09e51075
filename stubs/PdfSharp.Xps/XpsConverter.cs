// Stands in for PdfSharp.Xps (the PDFsharp XPS add-on): writes through PDFsharp a PDF page per fixed page, holding the text of its glyphs.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Xml.Linq;
using PdfSharp.Drawing;
using PdfSharp.Fonts;
using PdfSharp.Pdf;
using PdfSharp.WPFonts;

namespace PdfSharp.Xps
{
    public static class XpsConverter
    {
        private const double PointsPerXpsUnit = 72.0 / 96.0;

        public static void Convert(string xpsFilename, string pdfFilename, int docIndex)
        {
            if (GlobalFontSettings.FontResolver == null)
                GlobalFontSettings.FontResolver = new GlyphFontResolver();

            using (ZipArchive xps = ZipFile.OpenRead(xpsFilename))
            using (PdfDocument pdf = new PdfDocument())
            {
                XElement relationship = Load(xps, "_rels/.rels").Elements()
                    .First(r => ((string)r.Attribute("Type")).EndsWith("/fixedrepresentation", StringComparison.Ordinal));
                string sequencePart = Resolve("", (string)relationship.Attribute("Target"));
                XElement document = Children(Load(xps, sequencePart), "DocumentReference").ElementAt(docIndex);
                string documentPart = Resolve(sequencePart, (string)document.Attribute("Source"));

                foreach (XElement content in Children(Load(xps, documentPart), "PageContent"))
                {
                    XElement fixedPage = Load(xps, Resolve(documentPart, (string)content.Attribute("Source")));
                    PdfPage page = pdf.AddPage();
                    page.Width = XUnit.FromPoint(Number(fixedPage, "Width") * PointsPerXpsUnit);
                    page.Height = XUnit.FromPoint(Number(fixedPage, "Height") * PointsPerXpsUnit);
                    using (XGraphics gfx = XGraphics.FromPdfPage(page))
                    {
                        gfx.ScaleTransform(PointsPerXpsUnit);
                        Draw(gfx, fixedPage);
                    }
                }
                pdf.Save(pdfFilename);
            }
        }

        /// <summary>
        /// Only Glyphs text is drawn, in black, in one fixed font and at the glyph origin; paths,
        /// images, brushes and glyph spacing are skipped, whereas PdfSharp.Xps renders the whole
        /// page.
        /// </summary>
        private static void Draw(XGraphics gfx, XElement element)
        {
            XGraphicsState state = null;
            string transform = (string)element.Attribute("RenderTransform");
            if (transform != null && !transform.StartsWith("{", StringComparison.Ordinal))
            {
                double[] m = transform.Split(new[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries)
                    .Select(v => double.Parse(v, CultureInfo.InvariantCulture)).ToArray();
                state = gfx.Save();
                gfx.MultiplyTransform(new XMatrix(m[0], m[1], m[2], m[3], m[4], m[5]));
            }

            string name = element.Name.LocalName;
            string text = (string)element.Attribute("UnicodeString");
            if (name == "Glyphs" && !string.IsNullOrEmpty(text))
            {
                if (text.StartsWith("{}", StringComparison.Ordinal))
                    text = text.Substring(2);
                XFont font = new XFont(GlyphFontResolver.FaceName, Number(element, "FontRenderingEmSize"));
                gfx.DrawString(text, font, XBrushes.Black, Number(element, "OriginX"), Number(element, "OriginY"), XStringFormats.BaseLineLeft);
            }
            else if (name == "FixedPage" || name == "Canvas")
            {
                foreach (XElement child in element.Elements())
                    Draw(gfx, child);
            }

            if (state != null)
                gfx.Restore(state);
        }

        private static XElement Load(ZipArchive xps, string partName)
        {
            ZipArchiveEntry entry = xps.Entries.First(e => string.Equals(e.FullName, partName, StringComparison.OrdinalIgnoreCase));
            using (Stream stream = entry.Open())
                return XDocument.Load(stream).Root;
        }

        private static string Resolve(string basePart, string source)
        {
            Uri uri = new Uri(new Uri("http://part/" + basePart), source);
            return Uri.UnescapeDataString(uri.AbsolutePath.TrimStart('/'));
        }

        private static IEnumerable<XElement> Children(XElement parent, string localName)
        {
            return parent.Elements().Where(e => e.Name.LocalName == localName);
        }

        private static double Number(XElement element, string attribute)
        {
            return double.Parse((string)element.Attribute(attribute), CultureInfo.InvariantCulture);
        }

        private class GlyphFontResolver : IFontResolver
        {
            public const string FaceName = "Segoe WP";

            public FontResolverInfo ResolveTypeface(string familyName, bool bold, bool italic)
            {
                return new FontResolverInfo(FaceName);
            }

            public byte[] GetFont(string faceName)
            {
                return FontDataHelper.SegoeWP;
            }
        }
    }
}
