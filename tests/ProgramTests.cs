using System;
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
        private readonly string m_szFolder = Directory.CreateTempSubdirectory().FullName;

        // Each argument is a paragraph; '|' splits it into runs.
        private string MakeDocx(params string[] aszParagraphs)
        {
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

        [Fact]
        public void StartRunsThroughItsChecksAndTheLicenceRefuses()
        {
            string szOut = Path.Combine(m_szFolder, "out.docx");
            string[] aszArgs = { MakeDocx("A cat"), szOut, MakeTexts("cat", "dog"), "-r" };
            MethodInfo Main = Type.GetType("CSTunnel.Program, CSTunnel").GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static);

            Assert.Equal(-1, Main.Invoke(null, new object[] { aszArgs }));
            Assert.False(File.Exists(szOut));
        }
    }
}
