// Stand-in for NReco.PdfGenerator.HtmlToPdfConverter (HTML to PDF through wkhtmltopdf; not served on NuGet),
// written from the project's callers in TalriRel. It does not render the page: it lays out the
// page's text (tags dropped, line breaks of block elements, <br>, <pre> and "white-space: pre" kept)
// on A4 pages of a real PDF made with PDFsharp. Of CustomWkHtmlArgs only --title is read; without it
// the page's <title> is the PDF title.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using PdfSharp;
using PdfSharp.Drawing;
using PdfSharp.Fonts;
using PdfSharp.Pdf;

namespace NReco.PdfGenerator
{
    /// <summary>
    /// GeneratePdf first turns the HTML into plain text with HtmlToText and takes the PDF title
    /// from --title, or else from the page's title element. Wrap then breaks each paragraph into
    /// lines measured against the width between the 50-point margins. Lines are drawn in a 10-point
    /// font with 1.15 line spacing, and a new A4 page starts when the next line would pass the
    /// bottom margin. The static constructor installs TextFontResolver only when no resolver is set
    /// yet. That resolver loads its font lazily on first use, so on a machine with no .ttf file
    /// GeneratePdf fails with FileNotFoundException. Unlike wkhtmltopdf, images, colours, fonts and
    /// table columns are not reproduced.
    /// </summary>
    public class HtmlToPdfConverter
    {
        private const double Margin = 50;
        private const double FontSize = 10;

        static HtmlToPdfConverter()
        {
            if (GlobalFontSettings.FontResolver == null)
                GlobalFontSettings.FontResolver = new TextFontResolver();
        }

        public LicenseInfo License { get; } = new LicenseInfo();

        /// <summary>Extra wkhtmltopdf arguments; the stand-in reads --title from them.</summary>
        public string CustomWkHtmlArgs { get; set; }

        public byte[] GeneratePdf(string htmlContent)
        {
            string text = HtmlToText(htmlContent ?? string.Empty, out string pageTitle);

            var document = new PdfDocument();
            document.Info.Title = TitleFromArgs(CustomWkHtmlArgs) ?? pageTitle ?? string.Empty;

            var font = new XFont(TextFontResolver.FamilyName, FontSize, XFontStyleEx.Regular);
            PdfPage page = null;
            XGraphics gfx = null;
            double lineHeight = font.GetHeight() * 1.15;
            double y = 0;

            void NewPage()
            {
                gfx?.Dispose();
                page = document.AddPage();
                page.Size = PageSize.A4;
                gfx = XGraphics.FromPdfPage(page);
                y = Margin;
            }

            NewPage();
            double width = page.Width.Point - 2 * Margin;
            foreach (string paragraph in text.Split('\n'))
            {
                foreach (string line in Wrap(paragraph, font, gfx, width))
                {
                    if (y + lineHeight > page.Height.Point - Margin)
                        NewPage();
                    if (line.Length > 0)
                        gfx.DrawString(line, font, XBrushes.Black, Margin, y, XStringFormats.TopLeft);
                    y += lineHeight;
                }
            }
            gfx.Dispose();

            using (var output = new MemoryStream())
            {
                document.Save(output, false);
                return output.ToArray();
            }
        }

        private static string TitleFromArgs(string args)
        {
            if (string.IsNullOrWhiteSpace(args)) return null;
            Match m = Regex.Match(args, @"--title\s+(?:""([^""]*)""|(\S+))");
            return m.Success ? (m.Groups[1].Success ? m.Groups[1].Value : m.Groups[2].Value) : null;
        }

        /// <summary>Breaks one paragraph into lines no wider than width, at spaces, or inside a word too long for a line.</summary>
        private static IEnumerable<string> Wrap(string paragraph, XFont font, XGraphics gfx, double width)
        {
            if (paragraph.Length == 0)
            {
                yield return string.Empty;
                yield break;
            }
            var current = new StringBuilder();
            foreach (string token in Regex.Split(paragraph, @"(?<= )"))
            {
                if (current.Length > 0 && gfx.MeasureString(current + token.TrimEnd(), font).Width > width)
                {
                    yield return current.ToString().TrimEnd();
                    current.Clear();
                }
                string rest = token;
                while (current.Length == 0 && rest.Length > 1 && gfx.MeasureString(rest.TrimEnd(), font).Width > width)
                {
                    int fit = 1;
                    while (fit < rest.Length && gfx.MeasureString(rest.Substring(0, fit + 1), font).Width <= width) fit++;
                    yield return rest.Substring(0, fit);
                    rest = rest.Substring(fit);
                }
                current.Append(rest);
            }
            if (current.Length > 0)
                yield return current.ToString().TrimEnd();
        }

        private static readonly HashSet<string> BlockTags = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "p", "div", "h1", "h2", "h3", "h4", "h5", "h6", "tr", "table", "tbody", "thead", "ul", "ol", "li",
            "pre", "blockquote", "hr", "section", "article", "header", "footer", "body", "dl", "dt", "dd"
        };

        /// <summary>The text of the page, one paragraph per line.</summary>
        private static string HtmlToText(string html, out string title)
        {
            Match t = Regex.Match(html, @"<title[^>]*>(.*?)</title\s*>", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            title = t.Success ? WebUtility.HtmlDecode(t.Groups[1].Value).Trim() : null;

            html = Regex.Replace(html, @"<!--.*?-->|<(head|script|style)\b[^>]*>.*?</\1\s*>", string.Empty, RegexOptions.IgnoreCase | RegexOptions.Singleline);
            html = html.Replace("\r\n", "\n").Replace('\r', '\n');

            var sb = new StringBuilder();
            var preserve = new Stack<string>();
            foreach (Match m in Regex.Matches(html, @"<(/?)([a-zA-Z][a-zA-Z0-9]*)([^>]*)>|<![^>]*>|[^<]+|<"))
            {
                if (!m.Groups[2].Success)
                {
                    if (m.Value.StartsWith("<") && m.Value.Length > 1) continue; // doctype and the like
                    string segment = WebUtility.HtmlDecode(m.Value).Replace('\u00A0', ' ').Replace("\t", "    ");
                    if (preserve.Count == 0)
                    {
                        segment = Regex.Replace(segment, @"\s+", " ");
                        if (sb.Length == 0 || sb[sb.Length - 1] == '\n' || sb[sb.Length - 1] == ' ')
                            segment = segment.TrimStart();
                    }
                    sb.Append(segment);
                    continue;
                }

                bool closing = m.Groups[1].Value == "/";
                string name = m.Groups[2].Value.ToLowerInvariant();
                string attributes = m.Groups[3].Value;

                if (name == "br")
                    sb.Append('\n');
                else if (BlockTags.Contains(name))
                    NewLine(sb);
                else if (!closing && (name == "td" || name == "th") && sb.Length > 0 && sb[sb.Length - 1] != '\n')
                    sb.Append("   ");

                if (!closing && name == "li")
                    sb.Append("- ");

                if (!closing && !attributes.TrimEnd().EndsWith("/") && (name == "pre" || Regex.IsMatch(attributes, @"white-space\s*:\s*pre", RegexOptions.IgnoreCase)))
                    preserve.Push(name);
                else if (closing && preserve.Count > 0 && preserve.Peek() == name)
                    preserve.Pop();
            }

            string text = Regex.Replace(sb.ToString(), @"[ ]+\n", "\n");
            return Regex.Replace(text, @"\n{3,}", "\n\n").Trim('\n');
        }

        private static void NewLine(StringBuilder sb)
        {
            while (sb.Length > 0 && sb[sb.Length - 1] == ' ') sb.Length--;
            if (sb.Length > 0 && sb[sb.Length - 1] != '\n') sb.Append('\n');
        }
    }

    /// <summary>Stand-in for the converter's License property: keeps the owner and key it is given.</summary>
    public class LicenseInfo
    {
        internal string Owner { get; private set; }
        internal string Key { get; private set; }

        public void SetLicenseKey(string owner, string key)
        {
            Owner = owner;
            Key = key;
        }
    }

    /// <summary>
    /// PDFsharp font resolver for the stand-in's one font: the first TrueType sans font found on the machine
    /// (DejaVu Sans or Liberation Sans on Linux, Arial on Windows, else any .ttf under the font folders).
    /// </summary>
    internal class TextFontResolver : IFontResolver
    {
        public const string FamilyName = "NRecoStandInSans";

        private static readonly Lazy<byte[]> FontData = new Lazy<byte[]>(LoadFont);

        public FontResolverInfo ResolveTypeface(string familyName, bool bold, bool italic)
        {
            return familyName == FamilyName ? new FontResolverInfo(FamilyName) : null;
        }

        public byte[] GetFont(string faceName)
        {
            return faceName == FamilyName ? FontData.Value : null;
        }

        private static byte[] LoadFont()
        {
            string windowsFonts = Environment.GetFolderPath(Environment.SpecialFolder.Fonts);
            var candidates = new List<string>
            {
                "/usr/share/fonts/truetype/dejavu/DejaVuSans.ttf",
                "/usr/share/fonts/dejavu/DejaVuSans.ttf",
                "/usr/share/fonts/truetype/liberation/LiberationSans-Regular.ttf",
            };
            if (!string.IsNullOrEmpty(windowsFonts))
                candidates.Add(Path.Combine(windowsFonts, "arial.ttf"));
            foreach (string file in candidates)
            {
                if (File.Exists(file)) return File.ReadAllBytes(file);
            }
            foreach (string dir in new[] { "/usr/share/fonts", "/usr/local/share/fonts", windowsFonts })
            {
                if (string.IsNullOrEmpty(dir) || !Directory.Exists(dir)) continue;
                foreach (string file in Directory.EnumerateFiles(dir, "*.ttf", SearchOption.AllDirectories))
                    return File.ReadAllBytes(file);
            }
            throw new FileNotFoundException("No TrueType font found for the PDF text (on Debian: apt-get install fonts-dejavu-core)");
        }
    }
}
