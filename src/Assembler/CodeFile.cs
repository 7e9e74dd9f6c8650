/*
 * Reads one source file into memory as full text and as a list of lines for the compiler to
 * tokenize; LineNumber is reset on each load and advanced by the compiler as it walks the lines.
 */
using System;
using System.Collections.Generic;

namespace Assembler
{
    public class CodeFile
    {
        public int LineNumber { get; set; }
        public bool IsLoaded { get; set; }
        public string Filename { get; set; } = "";
        public string RawText { get; set; } = "";

        public List<string> RawLines = new List<string>();

        // -----------------------------------

        public CodeFile()
        {
        }

        public CodeFile(string filename, bool load)
        {
            Filename = filename.Trim();
            if (load) { Load(); }
        }

        public override string ToString()
        {
            return Filename;
        }

        /// <summary>
        /// Clears every field first, so a missing or empty file leaves the object unloaded with no
        /// lines. Dropping carriage returns before splitting on line feeds gives CRLF and LF files
        /// the same lines.
        /// </summary>
        public bool Load()
        {
            Filename = Filename.Trim();

            LineNumber = 0;
            RawText = "";
            RawLines.Clear();
            IsLoaded = false;

            if (FileHandler.Exists(Filename))
            {
                RawText = FileHandler.LoadText(Filename);
                if (RawText.Length > 0)
                {
                    IsLoaded = true;

                    string[] arr = RawText.Replace("\r", "").Split('\n');
                    foreach (string s in arr)
                    {
                        RawLines.Add(s);
                    }
                }
            }

            return IsLoaded;
        }

        public bool Load(string filename)
        {
            Filename = filename;
            return Load();
        }
    }
}
