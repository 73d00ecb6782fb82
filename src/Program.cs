/*
 * Loads a list of texts from a file where each entry ends with a zero byte, then runs each one
 * through Aspose.Words find-and-replace on a document. It either replaces each search text with
 * its paired replacement and saves the result, or only counts matches without saving. Main first
 * requires a sibling .exe whose lowercased name contains both "report" and "king", then checks the
 * arguments and sets the shared bDoReplace flag. Only after that does it read the texts, apply the
 * license and call ReplaceTexts. The exit code is the total match count, or -1 on any failure.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Collections.Specialized;
using Aspose.Words;

namespace CSTunnel
{
    class Program
    {
        /// <summary>
        /// Shared by ReadText and ReplaceTexts, so Main must set it before ReadText runs, because
        /// it decides whether entries are read in pairs. It stays false (count mode) unless the
        /// fourth argument is "-r".
        /// </summary>
        public static bool bDoReplace = false;
        /// <summary>
        /// Returns false only when the stream is already at its end. The zero byte is consumed but
        /// not stored, so bytes 'a','b',0 give "ab", and two adjacent zeros give an empty entry
        /// with true.
        /// </summary>
        private static bool ReadStringFromFile(System.IO.FileStream fs, ref string szOutput)
        {
            szOutput = "";
            List<byte> abOutput = new List<byte>();

            if (fs.Position == fs.Length)
            {
                return false;
            }

            while (true)
            {
                if (fs.Position == fs.Length)
                {
                    break;
                }

                // The entry's bytes are collected and decoded as UTF-8 at its end.
                int iByte = fs.ReadByte();
                if (iByte == 0)
                {
                    break;
                }

                abOutput.Add((byte)iByte);
            }
            szOutput = System.Text.Encoding.UTF8.GetString(abOutput.ToArray());

            return true;
        }
        /// <summary>
        /// In replace mode, entries alternate between search and replacement texts, which keeps
        /// both collections the same length for ReplaceTexts. For example, with entries x, y, z,
        /// the pair x-&gt;y is added, then z finds no replacement and the method returns false.
        /// Every entry is a search text in count mode.
        /// </summary>
        internal static bool ReadText(string szFilename, ref StringCollection SearchTexts, ref StringCollection ReplaceTexts)
        {
            bool bFlag = true;
            string szSearchtext = "";
            string szReplacetext = "";

            if (false == File.Exists(szFilename))
            {
                return false;
            }

            System.IO.FileStream fs2 = System.IO.File.OpenRead(szFilename);

            while (bFlag)
            {
                bFlag = ReadStringFromFile(fs2, ref szSearchtext);
                if (!bFlag)
                {
                    break;
                }
                SearchTexts.Add(szSearchtext);
                if (bDoReplace)
                {
                    bFlag = ReadStringFromFile(fs2, ref szReplacetext);
                    if (!bFlag)
                    {
                        // A search text with no replacement after it fails the run.
                        fs2.Close();
                        return false;
                    }
                    ReplaceTexts.Add(szReplacetext);
                }
            }

            fs2.Close();
            return true;
        }


        static int Main(string[] args)
        {
            string szInputFilename;
            string szOutputFilename;
            string szTexFilename;
            StringCollection aszSearchTexts = new StringCollection();
            StringCollection aszReplaceTexts = new StringCollection();
            string szExcecutablePath = System.Reflection.Assembly.GetExecutingAssembly().Location;
            // Remove keeps the trailing separator, leaving the executable's folder.
            int iLastIndex = szExcecutablePath.LastIndexOf(Path.DirectorySeparatorChar);
            szExcecutablePath = szExcecutablePath.Remove(iLastIndex + 1);
            bool bHaveReportKing = false;
            //查找对应目录下是否存在报表王exe
            string[] aszFiles = Directory.GetFiles(szExcecutablePath, "*.exe");
            foreach (string szFilename in aszFiles)
            {
                string szFilenameLower = szFilename.ToLower();
                if (szFilenameLower.Contains("report") && szFilenameLower.Contains("king"))
                {
                    bHaveReportKing = true;
                    break;
                }
            }
            if (bHaveReportKing == false)
            {
                return -1;
            }
            // This check runs after the folder scan, so a missing sibling .exe returns -1 before
            // the arguments are looked at.
            if (args.GetLength(0) < 3 || args.GetLength(0) > 4)
            {
                return -1;
            }

            szInputFilename = args[0];
            szOutputFilename = args[1];
            szTexFilename = args[2];
            if (false == File.Exists(szInputFilename))
            {
                return -1;
            }
            if (false == File.Exists(szTexFilename))
            {
                return -1;
            }

            // Any fourth argument other than "-r" or "-c" leaves count mode unchanged.
            if (args.GetLength(0) == 4)
            {
                if (args[3] == "-r")
                {
                    bDoReplace = true;
                }
                if (args[3] == "-c")
                {
                    bDoReplace = false;
                }
            }
            if (false == ReadText(szTexFilename, ref aszSearchTexts, ref aszReplaceTexts))
            {
                return -1;
            }

            // A missing or rejected license file, resolved as a relative path, ends the run with
            // -1 before the document is opened.
            try
            {
                Aspose.Words.License License = new Aspose.Words.License();
                License.SetLicense("Aspose.Words.lic");
            }
            catch
            {
                return -1;
            }
            return ReplaceTexts(szInputFilename, szOutputFilename, aszSearchTexts, aszReplaceTexts);
        }
        /// <summary>
        /// Adds up the matches for every text in list order. In replace mode, each pass works on
        /// text already changed by earlier pairs, so a-&gt;b followed by b-&gt;c turns an original
        /// "a" into "c".
        /// </summary>
        internal static int ReplaceTexts(string szInputFilename, string szOutputFilename, StringCollection aszSearchTexts, StringCollection aszReplaceTexts)
        {
            int i = 0;
            int iCount = 0;
            Aspose.Words.Document Doc;
            try
            {
                Doc = new Aspose.Words.Document(szInputFilename);
            }
            catch
            {
                return -1;
            }

            // An empty list returns 0, and in replace mode it still saves an unchanged copy.
            for (i = 0; i < aszSearchTexts.Count; i++)
            {
                string szNewContent = aszSearchTexts[i];
                if (bDoReplace)
                {
                    szNewContent = aszReplaceTexts[i];
                }

                // The arguments ignore case and allow partial-word matches. Count mode puts the
                // search text back for each match, so, case aside, the next texts count the same document.
                iCount += Doc.Range.Replace(aszSearchTexts[i], szNewContent, false, false);
            }
            // Count mode never writes the output file.
            if (true == bDoReplace)
            {
                try
                {
                    Doc.Save(szOutputFilename);
                }
                catch
                {
                    return -1;
                }
            }
            return iCount;
        }
    }
}
