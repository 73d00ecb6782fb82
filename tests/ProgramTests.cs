/*
 * Tests CSTunnel's Program end to end with xUnit by writing small .docx and text files into a
 * temporary folder, then calling Main, ReadText and ReplaceTexts and reading the saved document
 * back. Each test builds its own inputs through MakeDocx and MakeTexts, and Run chains ReadText
 * into ReplaceTexts the same way Main does.
 */
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using Xunit;

namespace CSTunnel.Tests
{
    public class ProgramTests
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so each test gets its own temporary folder.
        /// </summary>
        private readonly string m_szFolder = Directory.CreateTempSubdirectory().FullName;

        // Each argument is a paragraph; '|' splits it into runs.
        private string MakeDocx(params string[] aszParagraphs)
        {
            // Every call writes the same path, so a later call in one test overwrites the earlier
            // file.
            string szPath = Path.Combine(m_szFolder, "in.docx");
            using WordprocessingDocument Word = WordprocessingDocument.Create(szPath, DocumentFormat.OpenXml.WordprocessingDocumentType.Document);
            Word.AddMainDocumentPart().Document = new Document(new Body(aszParagraphs.Select(szPara =>
                new Paragraph(szPara.Split('|').Select(szRun => new Run(new Text(szRun) { Space = DocumentFormat.OpenXml.SpaceProcessingModeValues.Preserve }))))));
            return szPath;
        }

        // Each text ends with a zero byte.
        private string MakeTexts(params string[] aszTexts)
        {
            string szPath = Path.Combine(m_szFolder, "texts.txt");
            File.WriteAllBytes(szPath, Encoding.UTF8.GetBytes(string.Concat(aszTexts.Select(sz => sz + "\0"))));
            return szPath;
        }

        private static string[] ReadParagraphs(string szPath)
        {
            using WordprocessingDocument Word = WordprocessingDocument.Open(szPath, false);
            // Runs are joined with '|' as in MakeDocx, so the expected values read like the
            // inputs.
            return Word.MainDocumentPart.Document.Body.Elements<Paragraph>().Select(Para => string.Join("|", Para.Elements<Run>().Select(R => R.InnerText))).ToArray();
        }

        // Reads TEXTS, then counts or replaces, as Main joins them behind the licence check.
        private int Run(bool bReplace, string szIn, string szOut, params string[] aszTexts)
        {
            // The flag is static, so it is set here rather than left over from an earlier test.
            Program.bDoReplace = bReplace;
            StringCollection aszSearchTexts = new StringCollection();
            StringCollection aszReplaceTexts = new StringCollection();
            Assert.True(Program.ReadText(MakeTexts(aszTexts), ref aszSearchTexts, ref aszReplaceTexts));
            return Program.ReplaceTexts(szIn, szOut, aszSearchTexts, aszReplaceTexts);
        }

        [Fact]
        public void StartRunsThroughItsChecksAndTheLicenceRefuses()
        {
            string szOut = Path.Combine(m_szFolder, "out.docx");
            string[] aszArgs = { MakeDocx("A cat"), szOut, MakeTexts("cat", "dog"), "-r" };
            MethodInfo Main = typeof(Program).GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static);

            Assert.Equal(-1, Main.Invoke(null, new object[] { aszArgs }));
            Assert.False(File.Exists(szOut));
        }

        [Fact]
        public void CountIgnoresCaseMatchesInsideWordsCountsOverlapsAndWritesNothing()
        {
            string szOut = Path.Combine(m_szFolder, "out.docx");

            // "cat" matches "Cat" and the "cat" inside "category" (2), "category" matches once and
            // "mat" once, giving 4.
            Assert.Equal(4, Run(false, MakeDocx("The Cat and the category", "A mat"), szOut, "cat", "category", "mat"));
            Assert.False(File.Exists(szOut));
        }

        [Fact]
        public void ReplaceSavesEachReplacementAndLeavesInUnchanged()
        {
            string szIn = MakeDocx("Un caf|é au lait, café", "Nothing here");
            byte[] abIn = File.ReadAllBytes(szIn);
            string szOut = Path.Combine(m_szFolder, "out.docx");

            // The texts are two pairs: "café" becomes "tea" twice, once across a run boundary, and
            // "lait" becomes empty once, giving 3.
            Assert.Equal(3, Run(true, szIn, szOut, "café", "tea", "lait", ""));
            // The split "café" puts "tea" in the first run, where "caf" stood, and removes "é"
            // from the second run.
            Assert.Equal(new[] { "Un tea| au , tea", "Nothing here" }, ReadParagraphs(szOut));
            Assert.Equal(abIn, File.ReadAllBytes(szIn));
        }

        [Fact]
        public void MissingOrUnpairedTextsOrNoWordDocumentFails()
        {
            StringCollection aszTexts = new StringCollection();

            Assert.False(Program.ReadText(Path.Combine(m_szFolder, "none.txt"), ref aszTexts, ref aszTexts));
            Program.bDoReplace = true;
            // With replace mode on, three texts leave one search text without a replacement, so
            // ReadText fails.
            Assert.False(Program.ReadText(MakeTexts("cat", "dog", "mat"), ref aszTexts, ref aszTexts));
            Assert.Equal(-1, Program.ReplaceTexts(MakeTexts("not a document"), Path.Combine(m_szFolder, "out.docx"), aszTexts, aszTexts));
        }
    }
}
