/*
 * Drives a full assembly run: loads the main source file and its includes into one flat list of
 * tokenized code lines, hands that list to the parser twice and saves the target's output. Loading
 * is where .include, .target, .macro, .function and .end take effect, so macro bodies go into the
 * macro collection and never reach the list, while function bodies stay in it between their label
 * and their .endfunction line. ForcedEnd, InMacro and CurrentMacro carry state across nested
 * LoadCodeLines calls, and the parser shares the Macros collection filled here. Errors surface as
 * exceptions that Compile reports before returning false.
 */
using System.Diagnostics;
using System.Collections.Generic;

namespace Assembler
{
    public class Compiler
    {
        Settings settings;
        Target target;
        Parser parser;

        /// <summary>
        /// Once set by .end it stops the current file and every file that included it, because each
        /// LoadCodeLines level checks it before reading its next line.
        /// </summary>
        bool ForcedEnd = false;
        /// <summary>
        /// InMacro and CurrentMacro are fields, so a macro or function body may be opened in one
        /// file and closed in another.
        /// </summary>
        bool InMacro = false;
        Macro CurrentMacro;
        bool TargetDirectiveUsed = false;

        public List<CodeFile> CodeFiles = new List<CodeFile>();
        public List<CodeLine> CodeLines = new List<CodeLine>();
        public MacroCollection Macros = new MacroCollection();

        // ---------------------------

        public Compiler(Settings settingsObject)
        {
            settings = settingsObject;
            target = new Target(settings);
            // Used during loading for the .include and .target directives; Compile builds a fresh
            // Parser over the same objects before the passes.
            parser = new Parser(settings, target, Macros);
        }

        // ---------------------------

        public bool Compile()
        {
            Stopwatch sw = new Stopwatch();
            sw.Start();

            // File and line lists start empty on each call.
            CodeFiles.Clear();
            CodeLines.Clear();

            bool OK = true;
            try {
                System.Console.Write("Pre-processing the source code file... ");
                // The main file is loaded at include depth 0; this call fills CodeLines and Macros
                // before any parsing.
                LoadCodeLines(settings.InputFilename, 0);
                System.Console.WriteLine("{0} lines of code loaded.", CodeLines.Count);
                parser = new Parser(settings, target, Macros);

                System.Console.WriteLine("Compiling, 1st pass... (Processing)");
                ParseCodeLines(ParserModes.Pass1);

                System.Console.WriteLine("Compiling, 2nd pass... (Finalizing)");
                // Both passes walk the same CodeLines list; pass 2 first finalizes the target's
                // segments.
                ParseCodeLines(ParserModes.Pass2);

                // Output result file(s)
                target.Save();
            }
            catch (ParserException e)
            {
                // A ParserException prints its own message; every failure path sets OK to false,
                // so the summary, label listing and breakpoint saving below are skipped.
                OK = false;
                System.Console.WriteLine();
                e.PrintError();
            }
            catch (System.OutOfMemoryException)
            {
                OK = false;
                System.Console.WriteLine();
                System.Console.WriteLine("ERROR: The application ran out of accessible memory.");
            }
            catch (System.Exception ex)
            {
                OK = false;
                System.Console.WriteLine();
                System.Console.WriteLine("ERROR: Unhandled exception");
                System.Console.WriteLine();
                System.Console.WriteLine(ex.ToString());
                if (ex.InnerException != null) { System.Console.WriteLine(ex.InnerException.ToString()); }
            }

            sw.Stop();
            if (OK)
            {
                // Minutes are shown only when at least one whole minute passed, so 65.25 seconds
                // prints as 01:05.250 and 5.25 seconds as 05.250.
                if (sw.Elapsed.Minutes > 0){
                    System.Console.WriteLine($"All OK, Elapsed time: {sw.Elapsed.Minutes:00}:{sw.Elapsed.Seconds:00}.{sw.Elapsed.Milliseconds:000}");
                }
                else {
                    System.Console.WriteLine($"All OK, Elapsed time: {sw.Elapsed.Seconds:00}.{sw.Elapsed.Milliseconds:000}");
                }

                if (settings.ShowLabelsAfterCompiling)
                { 
                    target.PrintGlobalLabels();
                }

                target.SaveBreakpoints();
            }

            return OK;
        }


        // ---------------------------
        
        private bool LoadCodeLines(string filename, int depth)
        {
            // Load code lines and pre-process them (tokenise) for later parsing

            CodeFile codeFile = new CodeFile(filename, true);
            // A missing file and an empty file both fail here, since CodeFile.Load reports an
            // empty file as not loaded.
            if (!codeFile.IsLoaded)
            {
                throw new ParserException(string.Format("The file \"{0}\" could not be loaded.", codeFile.Filename));
            }

            CodeFiles.Add(codeFile);
            // Block-comment state is local to each file, so a comment left open at the end of an
            // included file does not carry into the file that included it.
            bool commentBlockOpened = false;

            foreach (string rawLine in codeFile.RawLines)
            {
                if (ForcedEnd) { return true; }
                codeFile.LineNumber++;

                string line = rawLine;

                // Block comments support
                if (commentBlockOpened)
                {
                    if (line.Contains("*/"))
                    {
                        line = line.Substring(line.IndexOf("*/") + 2);
                        commentBlockOpened = false;
                    }
                    else
                    {
                        line = "";
                    }  
                }

                // Process code lines
                CodeLine codeLine = new CodeLine(settings, target, codeFile, codeFile.LineNumber, line);
                codeLine.Tokenize();

                // Lines without code or with a tokenizer error skip this dispatch; directive lines
                // handled here are not added to CodeLines unless their handler adds them itself.
                if (codeLine.HasCodeContent && !codeLine.HasParserError)
                {
                    // Special handling of directives and macros that loads other code lines immediately
                    if (codeLine.DirectiveName == ".include") { ProcessInclude(codeLine, depth); }
                    else if (codeLine.DirectiveName == ".target") { ProcessTarget(codeLine); }
                    else if (codeLine.DirectiveName == ".macro") { ProcessMacro(codeLine); }
                    else if (codeLine.DirectiveName == ".endmacro") { ProcessEndMacro(codeLine); }
                    else if (codeLine.DirectiveName == ".function") { ProcessFunction(codeLine); }
                    else if (codeLine.DirectiveName == ".endfunction") { ProcessEndFunction(codeLine); }
                    else if (codeLine.DirectiveName == ".end")
                    {
                        // FORCED END, exit pre-processing loop
                        ForcedEnd = true;
                        return true;
                    }
                    else
                    {
                        // Lines inside a .macro definition become the macro body and are left out
                        // of CodeLines; lines inside a .function stay in CodeLines after the
                        // function's label line.
                        if (InMacro)
                        {
                            if (!CurrentMacro.IsFunction)
                            {
                                CurrentMacro.AddCodeLine(codeLine);
                            }
                            else
                            {
                                CodeLines.Add(codeLine);
                            }
                        }
                        else
                        {
                            CodeLines.Add(codeLine);
                        }
                    }
                }

                // Checked after dispatch so that errors set by the Process methods, as well as
                // tokenizer errors, stop loading with an exception.
                if (codeLine.HasParserError)
                {
                    throw new ParserException(codeLine);
                }

                // The flag is read after the line is handled, so only the lines after this one are
                // blanked.
                if (codeLine.CommentBlockOpened)
                {
                    commentBlockOpened = true;
                }
            }
            return true;
        }

        // ---------------------------

        private bool ProcessInclude(CodeLine codeLine, int depth)
        {
            // Directive_Include extracts the file name and may set an error on the line, which is
            // thrown at once.
            string filename = parser.Directive_Include(codeLine);
            if (codeLine.HasParserError)
            {
                throw new ParserException(codeLine);
            }

            // Find included file
            filename = FileHandler.FindFile(filename, settings.IncludePaths);

            // Preserve line labels
            if (codeLine.Tokens.GetTokenType(0) == TokenTypes.Label)
            {
                // A label on the include line is kept as a line of its own and added before the
                // included lines, so it marks the start of the included code; the rest of the line
                // is dropped.
                Token token = codeLine.Tokens.GetToken(0);
                codeLine.Tokens.Clear();
                codeLine.Tokens.Add(token);
                codeLine.RawText = token.Text;
                CodeLines.Add(codeLine); // Add label
            }

            // The main file is depth 0, so a chain of includes can reach depth 16; an include from
            // a depth-16 file throws, which also stops a file that includes itself.
            if (depth < 16)
            {
                LoadCodeLines(filename, depth + 1);
            }
            else
            {
                throw new ParserException("The file \"{0}\" is nested too deep in recursive includes.", new object[] { filename });
            }

            return true;
        }

        private void ProcessTarget(CodeLine codeLine)
        {
            // A second .target anywhere in the sources is an error.
            if (TargetDirectiveUsed)
            {
                codeLine.ParserError = ParserErrorTypes.InvalidSyntax;
                codeLine.ParserErrorText = "The Target CPU/RAM can be set up only once in the source code.";
                return;
            }

            // .target is accepted only while CodeLines is still empty; a label kept from an
            // include line or a function label already counts as content.
            if (CodeLines.Count > 0)
            {
                codeLine.ParserError = ParserErrorTypes.InvalidSyntax;
                codeLine.ParserErrorText = "The Target CPU/RAM can't be changed after using instructions.";
                return;
            }

            TargetDirectiveUsed = true;
            parser.Directive_Target(codeLine);
        }

        private void ProcessMacro(CodeLine codeLine)
        {
            // InMacro is also true inside a function, so neither kind of definition can open
            // inside the other.
            if (InMacro)
            {
                codeLine.ParserError = ParserErrorTypes.InvalidSyntax;
                codeLine.ParserErrorText = "Macro definitions can't be nested.";
                return;
            }
            else
            {
                // Macros.Add returns null for a bad definition and may set its own error on the
                // line; the generic message is used only when it did not.
                CurrentMacro = Macros.Add(codeLine);
                if (CurrentMacro != null)
                {
                    InMacro = true;
                    return;
                }
                else
                {
                    if (!codeLine.HasParserError)
                    {
                        codeLine.ParserError = ParserErrorTypes.InvalidSyntax;
                        codeLine.ParserErrorText = "Invalid Macro definition.";
                    }
                }
            }       
        }

        private void ProcessEndMacro(CodeLine codeLine)
        {
            // Ending a macro is an error outside any definition and inside a function, so
            // .endmacro cannot close a .function.
            if (!InMacro || CurrentMacro.IsFunction)
            {
                codeLine.ParserError = ParserErrorTypes.InvalidSyntax;
                codeLine.ParserErrorText = "Currently not in a Macro.";
                return;
            }
            InMacro = false;
            CurrentMacro = null;
        }

        private void ProcessFunction(CodeLine codeLine)
        {
            if (InMacro)
            {
                codeLine.ParserError = ParserErrorTypes.InvalidSyntax;
                codeLine.ParserErrorText = "Funcion definitions can't be nested.";
                return;
            }
            else
            {
                CurrentMacro = Macros.AddFunction(codeLine);
                if (CurrentMacro != null)
                {
                    InMacro = true;
                    // Add the function label
                    Token label = codeLine.Tokens.GetTokenByType(TokenTypes.Macro);
                    // The function's name token, typed Macro by ValidateTokens because a bracket
                    // follows it, is retyped as a label and stored alone in CodeLines, so the body
                    // lines that follow sit behind that label.
                    label.Type = TokenTypes.Label;
                    codeLine.Tokens.Clear();
                    codeLine.Tokens.Add(label);
                    CodeLines.Add(codeLine);
                    return;
                }
                else
                {
                    if (!codeLine.HasParserError)
                    {
                        codeLine.ParserError = ParserErrorTypes.InvalidSyntax;
                        codeLine.ParserErrorText = "Invalid Function definition.";
                    }
                }
            }
        }

        private void ProcessEndFunction(CodeLine codeLine)
        {
            if (!InMacro || !CurrentMacro.IsFunction)
            {
                codeLine.ParserError = ParserErrorTypes.InvalidSyntax;
                codeLine.ParserErrorText = "Currently not in a Function.";
                return;
            }
            // Unlike .endmacro, the .endfunction line is kept in CodeLines after the body lines.
            InMacro = false;
            CurrentMacro = null;

            // Add a tailing directive
            CodeLines.Add(codeLine);
        }

        private bool ParseCodeLines(ParserModes parserMode)
        {
            if (parserMode == ParserModes.Pass2)
            {
                // Segments are finalized only before pass 2, after pass 1 has processed every
                // line.
                target.FinalizeSegments();
            }

            // The global line counter restarts at 1 for each pass, and parsing always covers the
            // whole list from index 0.
            parser.GlobalLineNumber = 1;
            parser.Parse(parserMode, 0, CodeLines, 0, ParserCallTypes.Default);
            return true;
        }
    }
}
