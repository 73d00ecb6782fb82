// Stands in for the Aspose.Words library, which needs a paid licence: only the members that
// CSTunnel calls, handing the .docx work on to DocumentFormat.OpenXml.
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;

namespace Aspose.Words
{
    public class License
    {
        // No licence can be checked here, so every one is refused.
        public void SetLicense(string szFilename)
        {
            throw new InvalidOperationException("This stand-in refuses every licence.");
        }
    }

    public class Document
    {
        private readonly WordprocessingDocument m_Package;

        // The file is read into memory, so it is never changed itself.
        public Document(string szFilename)
        {
            MemoryStream Stream = new MemoryStream();
            Stream.Write(File.ReadAllBytes(szFilename));
            m_Package = WordprocessingDocument.Open(Stream, true);
            Range = new Range(m_Package.MainDocumentPart.Document.Body);
        }

        public Range Range { get; }

        public void Save(string szFilename)
        {
            m_Package.Clone(szFilename).Dispose();
        }
    }

    public class Range
    {
        private readonly Body m_Body;

        internal Range(Body Body)
        {
            m_Body = Body;
        }

        public int Replace(string szOld, string szNew, bool bMatchCase, bool bWholeWord)
        {
            if (szOld.Length == 0)
            {
                return 0;
            }
            string szPattern = Regex.Escape(szOld);
            if (bWholeWord)
            {
                szPattern = @"(?<![\p{L}\p{Nd}])" + szPattern + @"(?![\p{L}\p{Nd}])";
            }
            Regex Pattern = new Regex(szPattern, bMatchCase ? RegexOptions.None : RegexOptions.IgnoreCase);
            int iCount = 0;
            foreach (Paragraph Para in m_Body.Descendants<Paragraph>())
            {
                // A text box's paragraphs inside this one are searched on their own.
                Text[] aTexts = Para.Descendants<Text>().Where(T => T.Ancestors<Paragraph>().First() == Para).ToArray();
                MatchCollection aMatches = Pattern.Matches(string.Concat(aTexts.Select(T => T.Text)));
                if (aMatches.Count == 0)
                {
                    continue;
                }
                // Each character of the paragraph with the index of the text (run) that holds it. A match
                // leaves all its characters, and its replacement goes where its first one stood.
                var aChars = aTexts.SelectMany((T, j) => T.Text.Select(ch => (j, sz: ch.ToString()))).ToList();
                foreach (Match M in aMatches.Reverse())
                {
                    aChars[M.Index] = (aChars[M.Index].j, szNew);
                    aChars.RemoveRange(M.Index + 1, M.Length - 1);
                }
                for (int j = 0; j < aTexts.Length; j++)
                {
                    aTexts[j].Text = string.Concat(aChars.Where(C => C.j == j).Select(C => C.sz));
                    aTexts[j].Space = SpaceProcessingModeValues.Preserve;
                }
                iCount += aMatches.Count;
            }
            return iCount;
        }
    }
}
