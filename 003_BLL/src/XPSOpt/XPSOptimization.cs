using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.RegularExpressions;

namespace BLL.XPSOpt
{
    /// <summary>
    /// Merges the pages of several XPS packages into one archive written through a ZipManager. The
    /// pages go to Documents/1/Pages/N.fpage in the order given; the caller then writes
    /// Documents/1/FixedDocument.fdoc listing them (ListenBO.CreateMasterDocument).
    /// </summary>
    public static class XPSOptimization
    {
        /// <summary>
        /// The placeholders CreatePartPackage draws in the footer. They hold every digit, so the
        /// font subset of the page has all glyphs the real date and page numbers need.
        /// </summary>
        public const string PLATZHALTER_DRUCKDATUM = "Druck vom 12.34.5678, 90:12:34";
        public const string PLATZHALTER_SEITE = "Seite 12345 von 67890";

        private const string PAGES_FOLDER = "Documents/1/Pages";

        private static readonly ConditionalWeakTable<ZipManager, HashSet<string>> written = new ConditionalWeakTable<ZipManager, HashSet<string>>();

        private static readonly Regex rxGlyphs = new Regex("<Glyphs\\b[^>]*>", RegexOptions.Compiled);
        private static readonly Regex rxIndices = new Regex("\\sIndices=\"[^\"]*\"", RegexOptions.Compiled);
        private static readonly Regex rxQuoted = new Regex("\"([^\"{}<>]+\\.[A-Za-z0-9]+)\"", RegexOptions.Compiled);
        private static readonly Regex rxSource = new Regex("Source=\"([^\"]+)\"", RegexOptions.Compiled);

        /// <summary>
        /// Copies the pages of zipIn into zipOut, numbering them from Seite on (Seite is the next
        /// free number afterwards). The first document also writes the package frame. With
        /// SeitenBis and sDruckdatum set, the footer placeholders become "Seite n" + SeitenBis and
        /// sDruckdatum. A demo document gets a grey diagonal band over each page.
        /// </summary>
        public static void MergeXPS(Stream msOut, ZipInManager zipIn, ZipManager zipOut, ref int Seite, ref bool bFirstDocument, string SeitenBis, string sDruckdatum, bool IstDemo)
        {
            var files = zipIn.GetFilesFromFolder(null).ToDictionary(n => Combine(n.Folder, n.FileName), StringComparer.OrdinalIgnoreCase);
            var done = written.GetOrCreateValue(zipOut);

            if (bFirstDocument)
            {
                WriteFrame(zipOut, files, done);
                bFirstDocument = false;
            }

            foreach (string pagePath in GetPagePaths(files))
            {
                ZipFileInfo page;
                if (!files.TryGetValue(pagePath, out page))
                    continue;
                string pageFolder = page.Folder;
                string xml = Encoding.UTF8.GetString(page.Content);

                ZipFileInfo rels;
                files.TryGetValue(Combine(pageFolder + "/_rels", page.FileName + ".rels"), out rels);
                string relsXml = rels == null ? null : Encoding.UTF8.GetString(rels.Content);

                // Resources the page names are copied once; a name already taken by another
                // document is given a new one, and the page and its relations point at it.
                foreach (string reference in rxQuoted.Matches(xml + relsXml).Cast<Match>().Select(m => m.Groups[1].Value).Distinct().ToList())
                {
                    string partName = Resolve(pageFolder, reference);
                    ZipFileInfo res;
                    if (!files.TryGetValue(partName, out res) || res == page || partName.EndsWith(".fpage", StringComparison.OrdinalIgnoreCase))
                        continue;
                    string target = partName;
                    if (done.Contains(target) && !target.EndsWith(".odttf", StringComparison.OrdinalIgnoreCase))
                    {
                        string newName = Path.GetFileNameWithoutExtension(res.FileName) + "_" + Guid.NewGuid().ToString("N") + Path.GetExtension(res.FileName);
                        target = Combine(res.Folder, newName);
                        xml = xml.Replace("/" + res.FileName + "\"", "/" + newName + "\"");
                        if (relsXml != null)
                            relsXml = relsXml.Replace("/" + res.FileName + "\"", "/" + newName + "\"");
                    }
                    Write(zipOut, done, target, res.Content);
                }

                if (SeitenBis != null && sDruckdatum != null)
                {
                    xml = ReplaceText(xml, PLATZHALTER_DRUCKDATUM, sDruckdatum);
                    xml = ReplaceText(xml, PLATZHALTER_SEITE, "Seite " + Seite.ToString() + SeitenBis);
                }
                if (IstDemo)
                    xml = AddDemoBand(xml);

                Write(zipOut, done, Combine(PAGES_FOLDER, Seite.ToString() + ".fpage"), Encoding.UTF8.GetBytes(xml));
                if (relsXml != null)
                    Write(zipOut, done, Combine(PAGES_FOLDER + "/_rels", Seite.ToString() + ".fpage.rels"), Encoding.UTF8.GetBytes(relsXml));
                Seite++;
            }
            msOut.Flush();
        }

        /// <summary>
        /// The pages of the first fixed document, in the order of its PageContent entries.
        /// </summary>
        private static List<string> GetPagePaths(Dictionary<string, ZipFileInfo> files)
        {
            var fdoc = files.Values.FirstOrDefault(n => n.FileName.EndsWith(".fdoc", StringComparison.OrdinalIgnoreCase));
            if (fdoc == null)
                return files.Keys.Where(n => n.EndsWith(".fpage", StringComparison.OrdinalIgnoreCase)).ToList();
            return rxSource.Matches(Encoding.UTF8.GetString(fdoc.Content)).Cast<Match>()
                .Select(m => Resolve(fdoc.Folder, m.Groups[1].Value)).ToList();
        }

        /// <summary>
        /// Content types, the start relation and the document sequence of the merged package.
        /// The content types go by extension, so renamed resources keep theirs.
        /// </summary>
        private static void WriteFrame(ZipManager zipOut, Dictionary<string, ZipFileInfo> files, HashSet<string> done)
        {
            var types = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
            {
                { "rels", "application/vnd.openxmlformats-package.relationships+xml" },
                { "fdseq", "application/vnd.ms-package.xps-fixeddocumentsequence+xml" },
                { "fdoc", "application/vnd.ms-package.xps-fixeddocument+xml" },
                { "fpage", "application/vnd.ms-package.xps-fixedpage+xml" },
                { "odttf", "application/vnd.ms-package.obfuscated-opentype" },
                { "ttf", "application/vnd.ms-opentype" },
                { "png", "image/png" },
                { "jpg", "image/jpeg" },
                { "tif", "image/tiff" },
                { "wdp", "image/vnd.ms-photo" },
                { "xml", "application/vnd.ms-printing.printticket+xml" }
            };
            ZipFileInfo ct;
            if (files.TryGetValue("[Content_Types].xml", out ct))
            {
                foreach (Match m in Regex.Matches(Encoding.UTF8.GetString(ct.Content), "<Default\\s+Extension=\"([^\"]+)\"\\s+ContentType=\"([^\"]+)\""))
                {
                    if (!types.ContainsKey(m.Groups[1].Value))
                        types.Add(m.Groups[1].Value, m.Groups[2].Value);
                }
            }
            var sb = new StringBuilder("<?xml version=\"1.0\" encoding=\"utf-8\"?><Types xmlns=\"http://schemas.openxmlformats.org/package/2006/content-types\">");
            foreach (var t in types)
                sb.Append("<Default Extension=\"" + t.Key + "\" ContentType=\"" + t.Value + "\" />");
            sb.Append("</Types>");
            Write(zipOut, done, "[Content_Types].xml", Encoding.UTF8.GetBytes(sb.ToString()));
            Write(zipOut, done, "_rels/.rels", Encoding.UTF8.GetBytes("<?xml version=\"1.0\" encoding=\"utf-8\"?><Relationships xmlns=\"http://schemas.openxmlformats.org/package/2006/relationships\"><Relationship Type=\"http://schemas.microsoft.com/xps/2005/06/fixedrepresentation\" Target=\"/FixedDocumentSequence.fdseq\" Id=\"R0\" /></Relationships>"));
            Write(zipOut, done, "FixedDocumentSequence.fdseq", Encoding.UTF8.GetBytes("<FixedDocumentSequence xmlns=\"http://schemas.microsoft.com/xps/2005/06\"><DocumentReference Source=\"Documents/1/FixedDocument.fdoc\" /></FixedDocumentSequence>"));
        }

        /// <summary>
        /// Puts text in place of a placeholder inside a Glyphs element. Its Indices (glyph numbers
        /// and advances of the old text) are dropped, so the viewer lays out the new text from the
        /// font.
        /// </summary>
        private static string ReplaceText(string xml, string placeholder, string text)
        {
            return rxGlyphs.Replace(xml, m => m.Value.Contains(placeholder)
                ? rxIndices.Replace(m.Value.Replace(placeholder, System.Security.SecurityElement.Escape(text)), "")
                : m.Value);
        }

        private static string AddDemoBand(string xml)
        {
            int iEnd = xml.LastIndexOf("</FixedPage>", StringComparison.Ordinal);
            if (iEnd < 0)
                return xml;
            return xml.Insert(iEnd, "<Path Data=\"M 0,1122 L 793,0\" Stroke=\"#80D3D3D3\" StrokeThickness=\"60\" />");
        }

        private static void Write(ZipManager zipOut, HashSet<string> done, string name, byte[] content)
        {
            if (!done.Add(name))
                return;
            int iSlash = name.LastIndexOf('/');
            using (MemoryStream ms = new MemoryStream(content))
            {
                zipOut.AddFileFromStream(name.Substring(iSlash + 1), iSlash < 0 ? "" : name.Substring(0, iSlash).Replace('/', '\\'), ms);
            }
        }

        private static string Combine(string folder, string file)
        {
            return string.IsNullOrEmpty(folder) ? file : folder + "/" + file;
        }

        /// <summary>
        /// The archive name of a reference made from a part in folder: absolute ("/a/b") or
        /// relative ("../b"), without a fragment.
        /// </summary>
        private static string Resolve(string folder, string reference)
        {
            reference = reference.Split('#')[0].Replace('\\', '/');
            var parts = new List<string>(reference.StartsWith("/") || string.IsNullOrEmpty(folder) ? new string[0] : folder.Split('/'));
            foreach (string seg in reference.TrimStart('/').Split('/'))
            {
                if (seg == "..") { if (parts.Count > 0) parts.RemoveAt(parts.Count - 1); }
                else if (seg != "." && seg != "") parts.Add(Uri.UnescapeDataString(seg));
            }
            return string.Join("/", parts);
        }
    }
}
