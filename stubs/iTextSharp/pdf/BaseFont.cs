// Stand-in for iTextSharp 5 (not served here): holds only the members RalroMex calls,
// and hands the PDF writing to PDFsharp 6.2.4.
using System;
using System.Collections.Generic;
using System.IO;
using PdfSharp.Fonts;

namespace iTextSharp.text.pdf
{
    /// <summary>A TrueType font file. The text is always written with Unicode (Identity-H) encoding
    /// and the font is always embedded (as a subset), so Cyrillic comes out as real text.</summary>
    public class BaseFont
    {
        public const string IDENTITY_H = "Identity-H";

        internal readonly string FamilyName;
        internal static BaseFont FirstCreated;

        private BaseFont(string familyName)
        {
            FamilyName = familyName;
        }

        /// <summary>Loads the font file (a path relative to the working folder, or absolute).</summary>
        public static BaseFont CreateFont(string name, string encoding, bool embedded)
        {
            var font = new BaseFont(FontFileResolver.Register(name));
            if (FirstCreated == null)
                FirstCreated = font;
            return font;
        }
    }

    /// <summary>Serves PDFsharp the bytes of the font files given to BaseFont.CreateFont.
    /// One instance, installed once per process (PDFsharp refuses a different resolver after use).</summary>
    internal sealed class FontFileResolver : IFontResolver
    {
        private const string BoldSuffix = "#bold";
        private static readonly FontFileResolver Instance = new FontFileResolver();
        private static readonly object Sync = new object();
        private readonly Dictionary<string, string> familyByPath = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, byte[]> bytesByFamily = new Dictionary<string, byte[]>(StringComparer.OrdinalIgnoreCase);

        /// <summary>Reads the file (once per full path) and returns the family name PDFsharp knows it by.</summary>
        internal static string Register(string path)
        {
            string fullPath = Path.GetFullPath(path);
            lock (Sync)
            {
                if (!Instance.familyByPath.TryGetValue(fullPath, out string family))
                {
                    byte[] bytes = File.ReadAllBytes(fullPath);
                    family = "iTextStandIn" + (Instance.familyByPath.Count + 1) + " " + Path.GetFileNameWithoutExtension(fullPath);
                    Instance.bytesByFamily[family] = bytes;
                    Instance.familyByPath[fullPath] = family;
                }
                if (!ReferenceEquals(GlobalFontSettings.FontResolver, Instance))
                    GlobalFontSettings.FontResolver = Instance;
                return family;
            }
        }

        public FontResolverInfo ResolveTypeface(string familyName, bool bold, bool italic)
        {
            lock (Sync)
            {
                if (!bytesByFamily.ContainsKey(familyName))
                    return null;
            }
            // One file serves both styles; PDFsharp simulates bold (and italic) from it.
            return new FontResolverInfo(bold ? familyName + BoldSuffix : familyName, bold, italic);
        }

        public byte[] GetFont(string faceName)
        {
            if (faceName.EndsWith(BoldSuffix, StringComparison.Ordinal))
                faceName = faceName.Substring(0, faceName.Length - BoldSuffix.Length);
            lock (Sync)
            {
                return bytesByFamily.TryGetValue(faceName, out byte[] bytes) ? bytes : null;
            }
        }
    }
}
