/*
 * Supplies font data to PdfSharp from font files under wwwroot/content/webfonts. ResolveTypeface
 * turns a family and style into a full file path, which PdfSharp then passes as the face name to
 * GetFont. GetFont reads that file into a byte array. Poppins maps to one of four style files, and
 * any other family maps to cour.ttf.
 */
using PdfSharp.Drawing;
using PdfSharp.Fonts;
using ProtectorNet.Config.Abstract;
using System;
using System.IO;

namespace ProtectorNet.Reports.PDFs
{
    public class FontResolver : IFontResolver
    {
        private readonly IPathLocator _pathLocator;

        public string DefaultFontName => "Poppins";
        public FontResolver(IPathLocator pathLocator)
        {
            this._pathLocator = pathLocator;
        }

        public byte[] GetFont(string faceName)
        {
            // An empty face name falls back to the cour.ttf path. Every other face name is opened
            // as a file path as it stands.
            if (string.IsNullOrEmpty(faceName)) faceName =  Path.Combine(_pathLocator.WWWRootPath, "content", "webfonts", "cour.ttf");
            using (MemoryStream memoryStream = new MemoryStream())
            {
                // FileMode.Open throws if the file is missing, so every path returned by
                // ResolveTypeface must exist.
                using (FileStream fs = File.Open(faceName, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    fs.CopyTo(memoryStream);
                    memoryStream.Position = 0;
                    return memoryStream.ToArray();
                }
            }
        }

        public FontResolverInfo ResolveTypeface(string familyName, bool isBold, bool isItalic)
        {
            string webfontsPath = Path.Combine(_pathLocator.WWWRootPath, "content", "webfonts");
            // The comparison ignores case, so "poppins" also resolves to the Poppins files.
            if (familyName.Equals("Poppins", StringComparison.CurrentCultureIgnoreCase))
            {
                // The bold-and-italic case is checked first. Otherwise a bold italic request would
                // be caught by the bold-only branch.
                if (isBold & isItalic)
                {
                    return new FontResolverInfo(Path.Combine(webfontsPath,"Poppins-BoldItalic.ttf"));
                }
                else if (isBold)
                {
                    return new FontResolverInfo(Path.Combine(webfontsPath, "Poppins-Bold.ttf"));
                }
                else if (isItalic)
                {
                    return new FontResolverInfo(Path.Combine(webfontsPath, "Poppins-Italic.ttf"));
                }
                else
                {
                    return new FontResolverInfo(Path.Combine(webfontsPath, "Poppins-Regular.ttf"));

                }
            }

            // Any family other than Poppins, in any style, gets the same cour.ttf file.
            return new FontResolverInfo(Path.Combine(webfontsPath, "cour.ttf"));
        }
    }
}
