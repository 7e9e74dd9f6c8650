/*
 * Turns assembler directive lines into actions on the build target: emitting or reserving bytes,
 * defining banks and segments, setting label values, changing settings, and flagging loop and
 * condition state for the parser. Parse reads the directive name of the parser's current code line
 * and dispatches to one private handler per directive. Each handler checks the tokens after the
 * directive with IsMatchingPattern, reads values through GetToken, writes memory through the
 * target and reports problems through the parser. All shared state (current line, target, main
 * label, pass mode, loop and condition flags) lives in the Parser given to the constructor, so one
 * Directive works on whatever line the parser currently holds. Parse's switch lists only canonical
 * names, so alias spellings reach it only after the static RenameAlternatives has rewritten them,
 * while the static Exists answers whether a word is a directive at all.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Assembler
{
    public class Directive
    {
        /// <summary>
        /// Lowercase directive names, canonical and alias, shared by all instances; it stays empty
        /// until the first Exists call fills it through SetNames.
        /// </summary>
        private static List<string> Names = new List<string>();
        /// <summary>
        /// Only the Parser constructor sets this; every property below reads through it, so
        /// handlers see the parser's current line, target and pass mode.
        /// </summary>
        private Parser parser;

        #region Methods

        /// <summary>
        /// Accepts only a bare .break and records it in parser.BreakSet, but only while
        /// parser.WhileDepth shows an open .while; otherwise the line gets an error.
        /// </summary>
        private void Break()
        {
            if (!IsMatchingPattern())
            {
                SetFormatError();
            }
            else
            {
                if (parser.WhileDepth > 0)
                {
                    parser.BreakSet = true;
                }
                else
                {
                    SetFormatError("The .break directive can only be used in a .while loop.");
                }
            }
        }

        /// <summary>
        /// Creates a memory bank or updates an existing one, from a bank number, size, map address
        /// and an optional quoted filler string.
        /// </summary>
        private void Bank()
        {
            // Banks are created or updated in the first pass only; the second pass leaves them as
            // they are.
            if (ParserMode == ParserModes.Pass2) { return; }

            // Don't allow to have a label for this directive.
            if (MainLabel != null)
            {
                SetFormatError("Label can't be defined for this directive.");
                return;
            }
            // Stops when the parser reports an undefined label on this line, so no bank is built
            // from an unresolved value.
            if (CheckForUndefinedLabel()) { return; }

            // [number] [number] [number] [filler]
            //   ^        ^         ^        ^
            //  bank    size     address   filler

            if (IsMatchingPattern(TokenTypes.Number, TokenTypes.Number, TokenTypes.Number) ||
                IsMatchingPattern(TokenTypes.Number, TokenTypes.Number, TokenTypes.Number, TokenTypes.QuoteDouble))
            {
                // Token positions follow the diagram above: 1 is the bank number, 2 the size, 3
                // the address, 4 the optional filler.
                int number = (int)GetToken(1).NumberValue;
                int size = (int)GetToken(2).NumberValue;
                uint address = GetToken(3).NumberValue32;
                string filler = "";

                // The address is tested through the signed NumberValue, since NumberValue32 is
                // unsigned and cannot show a negative input; for example an address of -1 is
                // rejected here, as is a size of 0.
                if (number < 0 || size < 1 || GetToken(3).NumberValue < 0)
                {
                    SetFormatError();
                    return;
                }
                // With only three numbers there is no fourth token, so the filler stays an empty
                // string.
                if (GetToken(4) != null)
                {
                    filler = GetToken(4).Text.Trim();
                }

                var bank = target.GetBank(number);
                if (bank == null)
                {
                    // A new bank is created with the given values.
                    target.CreateBank(number, size, address, filler);
                    // Clearing the current segment after a new bank means later data lines fail
                    // Parse's "no memory Segment selected" check until a .segment line picks one.
                    target.Segments.Current = null;
                }
                else
                {
                    target.UpdateBank(number, size, address, filler);
                }
            }
            else { SetFormatError(); }
        }

        /// <summary>
        /// Gives the line's label a random value in a range that defaults to 0 and 255; one number
        /// sets only the upper bound, two numbers set both bounds, and a bare directive keeps the
        /// defaults.
        /// </summary>
        private void Random()
        {
            if (CheckForUndefinedLabel()) { return; }

            if (MainLabel != null)
            {
                int min = 0;
                int max = 255;

                if (IsMatchingPattern(TokenTypes.Number))
                {
                    // With a single argument only the upper bound changes; for example ".random
                    // 10" keeps min at 0 and sets max to 10.
                    max = Convert.ToInt32(GetToken(1).NumberValue);
                }
                else if (IsMatchingPattern(TokenTypes.Number, TokenTypes.Number))
                {
                    min = Convert.ToInt32(GetToken(1).NumberValue);
                    max = Convert.ToInt32(GetToken(2).NumberValue);
                }
                else if (!IsMatchingPattern())
                {
                    SetFormatError();
                    return;
                }

                // Rejects reversed bounds such as ".random 20, 10" before the random source is
                // called.
                if (min > max) { SetFormatError(); return; }

                // The drawn value goes to the label; without a label the else branch reports a
                // format error.
                MainLabel.Value = Settings.Random.Next(min, max);
            }
            else { SetFormatError(); }
        }

        /// <summary>
        /// Emits the bytes for every argument after the directive, left to right: 8-bit numbers as
        /// one byte each, quoted strings through GetStringBytes, and "?" as one reserved byte
        /// without a value. The first bad argument stops the walk, and bytes already emitted for
        /// earlier arguments stay in memory.
        /// </summary>
        private void Byte()
        {
            foreach (Token t in codeLine.TokenList)
            {
                if (t.Type != TokenTypes.Directive)
                {
                    if (t.Type == TokenTypes.Number)
                    {
                        if (t.NumberSize == NumberSizes.Bit8)
                        {
                            // Numbers are accepted only when their size is 8 bits; the byte cast
                            // keeps the lowest 8 bits, so a negative 8-bit value such as -1 is
                            // stored as $FF.
                            if (!target.SetByte((byte)t.NumberValue)) { SetOutOfMemoryError(); return; }
                        }
                        else
                        {
                            // Writing the error straight into the code line sets a more specific
                            // error type than SetFormatError would.
                            codeLine.ParserError = ParserErrorTypes.InvalidNumberOverLimit;
                            codeLine.ParserErrorText = string.Format("The value {0} is over the limits of an 8 bit number (max 255 for unsigned positive or -128 for signed negative numbers).", t.NumberValue);
                            return;
                        }
                    }
                    else if (t.Type == TokenTypes.QuoteSingle || t.Type == TokenTypes.QuoteDouble)
                    {
                        // Strings are converted with scroll-text mode off, unlike the .stext path
                        // of Text.
                        if (!target.SetBytes(Utility.GetStringBytes(t.Text, false))) { SetOutOfMemoryError(); return; }
                    }
                    else if (t.Type == TokenTypes.Question)
                    {
                        // A "?" reserves one byte without writing a value.
                        if (!target.AllocateBytes(1)) { SetOutOfMemoryError(); return; }
                    }
                    else { SetFormatError(); return; }
                }
            }
        }

        /// <summary>
        /// Emits four bytes per numeric argument in the target CPU's byte order, and reserves four
        /// bytes for each "?".
        /// </summary>
        private void DWord()
        {
            foreach (Token t in codeLine.TokenList)
            {
                if (t.Type != TokenTypes.Directive)
                {
                    if (t.Type == TokenTypes.Number)
                    {
                        // Any size except Invalid fits in 32 bits, so 8-, 16- and 32-bit values
                        // are all widened to four bytes.
                        if (t.NumberSize != NumberSizes.Invalid)
                        {
                            if (!target.SetBytes(Utility.GetValueBytes32(t.NumberValue32, target.Cpu.Endianness))) { SetOutOfMemoryError(); return; }
                        }
                        else
                        {
                            codeLine.ParserError = ParserErrorTypes.InvalidNumberOverLimit;
                            codeLine.ParserErrorText = string.Format("The value {0} is over the limits of a 32 bit number (max $ffff,ffff for unsigned positive or -$8000,0000 for signed negative numbers).", t.NumberValue);
                            return;
                        }
                    }
                    else if (t.Type == TokenTypes.Question)
                    {
                        if (!target.AllocateBytes(4)) { SetOutOfMemoryError(); return; }
                    }
                    else { SetFormatError(); return; }
                }
            }
        }

        /// <summary>
        /// Accepts only the bare directive; an argument after it is a format error and nothing else
        /// is done here.
        /// </summary>
        private void EndLoop()
        {
            if (!IsMatchingPattern())
            {
                SetFormatError();
            }
        }

        /// <summary>
        /// Same bare-only check as EndLoop.
        /// </summary>
        private void EndWhile()
        {
            if (!IsMatchingPattern())
            {
                SetFormatError();
            }
        }

        /// <summary>
        /// Emits a table of wave data whose kind is named by the first quoted argument and shaped
        /// by the numbers that follow.
        /// </summary>
        private void Generate()
        {
            if (CheckForUndefinedLabel()) { return; }

            // Taking the position after the directive token keeps this working when a label comes
            // first on the line.
            int i = Tokens.GetTokenIndex(TokenTypes.Directive) + 1;
            if (Tokens.GetTokenType(i) != TokenTypes.QuoteDouble) { SetFormatError(); return; }

            // The wave name is lowercased and trimmed, so "SinWave" and " sinwave " select the
            // same generator.
            string name = codeLine.Tokens[i].Text.ToLowerInvariant().Trim();

            List<int> values = new List<int>();
            // Collects every later number token as an int and silently skips tokens of other
            // types.
            while (true)
            {
                i++;
                var token = Tokens.GetToken(i);
                if (token == null) { break; }

                if (token.Type == TokenTypes.Number) { values.Add((int)token.NumberValue); }
            }

            var dataGenerator = new DataGenerator();
            var dataBytes = new List<byte>();
            // An unknown name leaves the list empty, which the check below turns into a format
            // error.
            if (name == "sinwave") { dataBytes = dataGenerator.SinWave(values); }
            else if (name == "coswave") { dataBytes = dataGenerator.CosWave(values); }
            else if (name == "bouncewave") { dataBytes = dataGenerator.BounceWave(values); }

            // An empty result, whether from an unknown name or from a generator returning nothing,
            // is reported as a format error.
            if (dataBytes.Count == 0) { SetFormatError(); return; }

            if (!target.SetBytes(dataBytes)) { SetOutOfMemoryError(); return; }
        }

        /// <summary>
        /// Loads a file into target memory, taking the first double-quoted token as the file name,
        /// then either a start offset, a start offset and length, or the Auto keyword.
        /// </summary>
        private void IncBin()
        {
            // The file name is found by type, not position, so its absence is reported before any
            // pattern is checked.
            int index = Tokens.GetTokenIndex(TokenTypes.QuoteDouble);
            if (index < 0)
            {
                codeLine.ParserError = ParserErrorTypes.InvalidSyntax;
                codeLine.ParserErrorText = "Filename is missing.";
                return;
            }

            // Positions 2 and 3 are the start and length arguments; a negative one ends the line
            // with an error.
            if (IsNegativeTokenValue(2, 3)) { return; }

            bool startAddressAutomatic = false;
            // A length of 0 is passed to Load when no length is given.
            long startAddress = 0, length = 0;
            string file = codeLine.Tokens[index].Text;
            // The longest pattern is tested first; the bare file name is the only other form
            // allowed.
            if (IsMatchingPattern(TokenTypes.QuoteDouble, TokenTypes.Number, TokenTypes.Number))
            {
                startAddress = GetToken(2).NumberValue;
                length = GetToken(3).NumberValue;
            }
            else if (IsMatchingPattern(TokenTypes.QuoteDouble, TokenTypes.Number))
            {
                startAddress = GetToken(2).NumberValue;
            }
            else if (IsMatchingPattern(TokenTypes.QuoteDouble, TokenTypes.Auto))
            {
                startAddressAutomatic = true;
            }
            else if (!IsMatchingPattern(TokenTypes.QuoteDouble))
            {
                SetFormatError();
                return;
            }

            // Load reports the number of bytes loaded, and 0 is treated as failure.
            var size = target.Load(file, startAddressAutomatic, startAddress, length);
            if (size == 0)
            {
                codeLine.ParserError = ParserErrorTypes.InvalidFile;
                codeLine.ParserErrorText = "The file could not be loaded into the target memory.";
            }
        }

        /// <summary>
        /// Pulls the file name out of an .include line and returns it, or returns an empty string
        /// when the line is malformed.
        /// </summary>
        public string Include(CodeLine codeLineObject)
        {
            string fileName = "";

            // The clone becomes the parser's current line through the codeLine setter, so removing
            // comment and label tokens below leaves the caller's object untouched; afterwards the
            // parser holds the clone.
            codeLine = codeLineObject.Clone();
            // Comments are removed so the pattern check sees only the directive and its argument.
            Tokens.RemoveToken(TokenTypes.Comment);

            // Remove labels
            if (codeLine.StartsWithLabel) { Tokens.RemoveToken(0); }

            if (Name == ".include" && IsMatchingPattern(TokenTypes.QuoteDouble))
            {
                fileName = GetToken(1).Text.Trim();
                if (fileName.Length == 0) { SetFormatError("Invalid filename."); }
            }
            else { SetFormatError(); }

            // Errors were recorded on the clone, so they are copied back to the caller's line to
            // become visible there.
            if (codeLine.HasParserError)
            {
                codeLineObject.ParserError = codeLine.ParserError;
                codeLineObject.ParserErrorText = codeLine.ParserErrorText;
            }

            return fileName;
        }

        /// <summary>
        /// Emits one byte per numeric argument: the low byte, or the high byte when highByte is
        /// set. Numbers wider than 16 bits are rejected, and so are strings and "?".
        /// </summary>
        private void LoHiByte(bool highByte)
        {
            foreach (Token t in codeLine.TokenList)
            {
                if (t.Type != TokenTypes.Directive)
                {
                    if (t.Type == TokenTypes.Number)
                    {
                        if (t.NumberSize == NumberSizes.Bit8 || t.NumberSize == NumberSizes.Bit16)
                        {
                            // The low byte is computed first and replaced only for the high-byte
                            // form, so a single SetByte call serves both directives.
                            byte b = Utility.GetLowByte(t.NumberValue32);
                            if (highByte) { b = Utility.GetHighByte(t.NumberValue32); }
                            if (!target.SetByte(b)) { SetOutOfMemoryError(); return; }
                        }
                        else
                        {
                            codeLine.ParserError = ParserErrorTypes.InvalidNumberOverLimit;
                            codeLine.ParserErrorText = string.Format("The value {0} is over the limits of a 16 bit number (max 65535 for unsigned positive or -32768 for signed negative numbers).", t.NumberValue);
                            return;
                        }
                    }
                    else
                    {
                        SetFormatError();
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Emits the low or high 16-bit word of each numeric argument as two bytes in the target
        /// CPU's byte order; any valid number size is accepted.
        /// </summary>
        private void LoHiWord(bool highWord)
        {
            foreach (Token t in codeLine.TokenList)
            {
                if (t.Type != TokenTypes.Directive)
                {
                    if (t.Type == TokenTypes.Number)
                    {
                        if (t.NumberSize != NumberSizes.Invalid)
                        {
                            uint w = Utility.GetLowWord(t.NumberValue32);
                            if (highWord) { w = Utility.GetHighWord(t.NumberValue32); }
                            // GetValueBytes16 applies the CPU's endianness, so the byte order of
                            // the word depends on the target.
                            if (!target.SetBytes(Utility.GetValueBytes16(w, target.Cpu.Endianness))) { SetOutOfMemoryError(); return; }
                        }
                        else
                        {
                            codeLine.ParserError = ParserErrorTypes.InvalidNumberOverLimit;
                            codeLine.ParserErrorText = string.Format("The value {0} is over the limits of a 32 bit number (max $ffff,ffff for unsigned positive or -$8000,0000 for signed negative numbers).", t.NumberValue);
                            return;
                        }
                    }
                    else
                    {
                        SetFormatError();
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Checks a .loop count and hands it to the parser as parser.LoopCount.
        /// </summary>
        private void Loop()
        {
            if (CheckForUndefinedLabel()) { return; }

            // Position 1 is the count; a negative one is rejected before the range check.
            if (IsNegativeTokenValue(1)) { return; }

            if (IsMatchingPattern(TokenTypes.Number))
            {
                var count = GetToken(1).NumberValue;
                // The range is 1 through 99999; for example 100000 or 0 is rejected.
                if (count < 1 || count >= 100000)
                {
                    SetFormatError("Invalid loop count.");
                    return;
                }
                parser.LoopCount = (int)count;
            }
            else { SetFormatError(); }
        }

        private void EndIf()
        {
            if (!IsMatchingPattern())
            {
                SetFormatError();
            }
        }

        /// <summary>
        /// Reads a single numeric condition and sets parser.IfTrue only when the value is exactly
        /// 1.
        /// </summary>
        private void If()
        {
            if (CheckForUndefinedLabel()) { return; }

            long value = 0;
            if (IsMatchingPattern(TokenTypes.Number))
            {
                value = GetToken(1).NumberValue;
            }
            else { SetFormatError(); return; }

            // Only exactly 1 sets the flag; 0 or 2 leave parser.IfTrue unchanged, and this method
            // never sets it back to false.
            if (value == 1) { parser.IfTrue = true; }
        }

        /// <summary>
        /// Adds a breakpoint in the second pass only, with an optional quoted name.
        /// </summary>
        private void Breakpoint()
        {
            if (ParserMode == ParserModes.Pass1) { return; }

            string name = "";
            // Any other argument shape still adds a breakpoint, with an empty name.
            if (IsMatchingPattern(TokenTypes.QuoteDouble)) { name = Tokens.GetTokenByType(TokenTypes.QuoteDouble).Text.Trim(); }
            target.AddBreakpoint(name);
        }

        /// <summary>
        /// Prints, in the second pass only, the line number and the text of all arguments after the
        /// directive.
        /// </summary>
        private void Debug()
        {
            if (ParserMode == ParserModes.Pass1) { return; }

            string s = "";
            foreach (Token t in codeLine.TokenList)
            {
                // Token texts are joined with no separator, and only the ends of the result are
                // trimmed.
                if (t.Type != TokenTypes.Directive) { s += t.GetText(); }
            }
            Console.WriteLine($"[{codeLine.LineNumber}] {s.Trim()}");
        }

        /// <summary>
        /// Closes the target's local labels at this line's global line number; the line may carry
        /// neither a label nor arguments.
        /// </summary>
        private void CloseLabels()
        {
            // Don't allow to have a label for this directive.
            if (MainLabel != null)
            {
                SetFormatError("Label can't be defined for this directive.");
                return;
            }

            if (IsMatchingPattern())
            {
                target.CloseLocalLabels(codeLine.GlobalLineNumber, true);
            }
            else { SetFormatError(); }
        }

        /// <summary>
        /// Runs an in-place operation on the current segment's memory, named by a quoted mode and
        /// driven by the numbers after it.
        /// </summary>
        private void Memory()
        {
            // Don't allow to have a label for this directive.
            if (MainLabel != null)
            {
                SetFormatError("Label can't be defined for this directive.");
                return;
            }
            if (CheckForUndefinedLabel()) { return; }

            // Check for negative values
            if (IsNegativeTokenValue(2, 3, 4, 5)) { return; }

            int i = Tokens.GetTokenIndex(TokenTypes.Directive) + 1;
            if (Tokens.GetTokenType(i) != TokenTypes.QuoteDouble) { SetFormatError(); return; }

            // The mode is lowercased, so the case labels below match any letter case.
            string mode = codeLine.Tokens[i].Text.ToLowerInvariant().Trim();

            // Step 1: get the parameters
            List<uint> values = new List<uint>();
            // Every later number token is collected as an unsigned value; tokens of other types
            // are skipped.
            while (true)
            {
                i++;
                var token = Tokens.GetToken(i);
                if (token == null) { break; }

                if (token.Type == TokenTypes.Number) { values.Add(token.NumberValue32); }
            }

            // Step 2. Choose a mode
            switch (mode)
            {
                case "fill":
                case "copy":
                case "move":
                case "replace":
                case "add":
                case "subtract":
                case "sub":
                case "shiftleft":
                case "left":
                case "shiftright":
                case "right":
                case "negate":
                case "neg":
                case "xor":
                case "eor":
                case "or":
                case "and":
                    {
                        // The mode text is passed on unchanged, so short forms such as "sub" or
                        // "eor" reach ModifyBytes as written; a result of 0 is treated as failure.
                        uint result = target.GetCurrentSegment().Memory.ModifyBytes(mode, values);
                        if (result == 0) { SetFormatError("The memory operation failed, possibly ran out of memory."); }
                    }
                    break;
                // "save" is accepted but does nothing.
                case "save":
                    break;

                default:
                    SetFormatError("Unknown mode for the .memory directive.");
                    break;
            }
        }

        /// <summary>
        /// Writes a range of bank memory to a file in the second pass, either as raw bytes or as
        /// directive text, from a quoted file name, a bank, a start address, a length and an
        /// optional binary flag.
        /// </summary>
        private void MemoryDump()
        {
            // Don't allow to have a label for this directive.
            if (MainLabel != null)
            {
                SetFormatError("Label can't be defined for this directive.");
                return;
            }
            if (CheckForUndefinedLabel()) { return; }

            // Check for negative values
            if (IsNegativeTokenValue(2, 3)) { return; }

            string fileName = "";
            int bank = 0;
            uint startAddress = 0, length = 0;
            bool saveBinary = false;
            // The five-argument form is tested first so a trailing fifth argument is read as the
            // binary flag.
            if (IsMatchingPattern(TokenTypes.QuoteDouble, TokenTypes.Number, TokenTypes.Number, TokenTypes.Number, TokenTypes.Any))
            {
                fileName = GetToken(1).Text.Trim();
                bank = (int)GetToken(2).NumberValue;
                startAddress = GetToken(3).NumberValue32;
                length = GetToken(4).NumberValue32;
                // Any token is allowed in the fifth position; only a value above zero selects
                // binary output, so 0 keeps text output.
                if (GetToken(5).NumberValue > 0) { saveBinary = true; }
            }
            else if (IsMatchingPattern(TokenTypes.QuoteDouble, TokenTypes.Number, TokenTypes.Number, TokenTypes.Number))
            {
                fileName = GetToken(1).Text.Trim();
                bank = (int)GetToken(2).NumberValue;
                startAddress = GetToken(3).NumberValue32;
                length = GetToken(4).NumberValue32;
            }
            else
            {
                SetFormatError();
                return;
            }

            // Rejects an empty file name or a zero length, such as ".memorydump "out.bin", 0,
            // $1000, 0".
            if (fileName.Length == 0 || startAddress < 0 || length <= 0)
            {
                SetFormatError();
                return;
            }

            // The first pass only validates the line; the file is written in the second pass.
            if (ParserMode == ParserModes.Pass2)
            {
                var result = target.GetBytes(bank, startAddress, length);
                // A leading path separator is stripped, and a path that is still relative is
                // placed under the configured input directory.
                var fullFileName = FileHandler.RemoveSeparatorFromFront(fileName);
                if (!FileHandler.IsFullPath(fullFileName)) { fullFileName = Path.Combine(Settings.Current.InputDirectory, fullFileName); }
                if (saveBinary)
                {
                    FileHandler.SaveBytes(fullFileName, result);
                }
                else
                {
                    Converter c = new Converter();
                    // In text mode the bytes are turned into directive source that starts at
                    // startAddress and saved as ASCII; a failed save becomes a format error.
                    string text = c.BytesToDirectives(result, startAddress);

                    if (!FileHandler.SaveText(fullFileName, text, Encoding.ASCII)) { SetFormatError(string.Format("The file \"{0}\" could not be created.", fullFileName)); }
                }

                result.Clear();
            }
        }

        /// <summary>
        /// Switches the current segment, creating a named segment in the first pass when it does
        /// not exist yet.
        /// </summary>
        private void Segment()
        {
            // Don't allow to have a label for this directive.
            if (MainLabel != null)
            {
                SetFormatError("Label can't be defined for this directive.");
                return;
            }
            if (CheckForUndefinedLabel()) { return; }

            // segment name [bank]
            // For CODE, DATA and BSS, the name is fixed, the parameter for [name] is not needed.
            // The [bank] is also optional.

            string name = Name;
            // .code, .data and .bss map to fixed names, and any arguments after them are not
            // checked.
            string segmentName = "";
            int bankNumber = 0;
            if (name == ".code") { segmentName = "Code"; }
            else if (name == ".data") { segmentName = "Data"; }
            else if (name == ".bss") { segmentName = "BSS"; }
            else
            {
                if (IsMatchingPattern(TokenTypes.QuoteDouble))
                {
                    segmentName = GetToken(1).Text.Trim();
                    // With only a name, the segment goes into the current bank, or bank 0 when no
                    // bank is current.
                    bankNumber = target.GetCurrentBank() != null ? target.GetCurrentBank().Number : 0;
                }
                else if (IsMatchingPattern(TokenTypes.QuoteDouble, TokenTypes.Number))
                {
                    segmentName = GetToken(1).Text.Trim();
                    bankNumber = (int)GetToken(2).NumberValue;
                }
                // If neither pattern matched, the name is still empty and the line gets a format
                // error.
                if (segmentName.Length == 0 || bankNumber < 0)
                {
                    SetFormatError();
                    return;
                }

                // Segments are created in the first pass only; the second pass finds them by name.
                if (ParserMode == ParserModes.Pass1)
                {
                    var segment = target.GetSegment(segmentName);
                    if (segment == null)
                    {
                        var bank = target.GetBank(bankNumber);
                        if (bank == null)
                        {
                            SetFormatError(string.Format("The selected memory bank [{0}] doesn't exist.", bankNumber));
                            return;
                        }

                        // The segment starts at the bank's map address, and the last argument is
                        // true only when the bank has no segments yet.
                        if (bank.Segments.Count == 0) { segment = target.CreateSegment(segmentName, bank.Number, bank.MapAddress, true); }
                        else { segment = target.CreateSegment(segmentName, bank.Number, bank.MapAddress, false); }
                        if (segment == null) { SetFormatError("The segment could not be created."); return; }
                    }
                }
            }

            // Runs in both passes and for fixed names too, so .code, .data or .bss fail here if no
            // segment of that name was created.
            if (!target.SetCurrentSegment(segmentName)) { SetFormatError("The selected segment doesn't exist."); return; }
        }

        /// <summary>
        /// Reserves a block of memory, or writes a fill byte into it when a second number is given.
        /// </summary>
        private void Storage()
        {
            if (CheckForUndefinedLabel()) { return; }

            // Position 1 is the size; a negative size ends the line with an error.
            if (IsNegativeTokenValue(1)) { return; }

            uint size = 0;
            byte fillValue = 0;
            bool setFillValue = false;
            if (IsMatchingPattern(TokenTypes.Number, TokenTypes.Number))
            {
                size = GetToken(1).NumberValue32;
                // Only the low byte of the fill argument is used.
                fillValue = Utility.GetLowByte(GetToken(2).NumberValue32);
                setFillValue = true;
            }
            else if (IsMatchingPattern(TokenTypes.Number)) { size = GetToken(1).NumberValue32; }
            else { SetFormatError(); return; }

            // A size of 0 emits nothing and is not an error.
            if (size > 0)
            {
                if (setFillValue)
                {
                    // With a fill value, each byte is written separately; for example ".storage 4,
                    // 0" writes four zero bytes, while ".storage 4" only reserves four bytes.
                    for (int i = 0; i != size; i++)
                    {
                        if (!target.SetByte(fillValue)) { SetOutOfMemoryError(); return; }
                    }
                }
                else
                {
                    if (!target.AllocateBytes(size)) { SetOutOfMemoryError(); }
                }
            }
        }

        /// <summary>
        /// Pads the current segment up to the next multiple of a power-of-two alignment, with zero
        /// bytes or a given filler, and then shifts later relocatable labels by the padding added.
        /// </summary>
        private void Align()
        {
            if (CheckForUndefinedLabel()) { return; }

            // If the segment address is not defined, the alignment becomes relative, and this can never work.
            if (!target.GetCurrentSegment().AddressDefined)
            {
                // In the first pass the tokens are cleared and the method returns with no error;
                // the second pass reports the error for an undefined address.
                if (ParserMode == ParserModes.Pass1)
                {
                    Tokens.Clear();
                }
                else
                {
                    SetFormatError("The starting memory address needs to be set in the current segment before .align is allowed to use.");
                }
                return;
            }

            // Check for negative values
            if (IsNegativeTokenValue(1)) { return; }

            int index = 0;
            uint value = 0;
            byte filler = 0;
            bool useFiller = false;

            // align value [filler]
            if (IsMatchingPattern(TokenTypes.Number, TokenTypes.Number))
            {
                // The filler is the number right after the alignment value, and only the 8-bit
                // value from GetValueByte8 is used.
                index = Tokens.GetTokenIndex(TokenTypes.Number);
                value = codeLine.Tokens[index].NumberValue32;
                filler = Utility.GetValueByte8(codeLine.Tokens[index + 1].NumberValue32);
                useFiller = true;
            }
            else if (IsMatchingPattern(TokenTypes.Number)) { value = Tokens.GetTokenByType(TokenTypes.Number).NumberValue32; }
            else { SetFormatError(); return; }

            // Only powers of two are allowed as the alignment value.
            // We get the allowed values by first creating a power of 2 list until the 1 megabyte limitation and then 
            // get the list containing whether our input parameter value exists.
            var validValues = new List<int>();
            // The list holds 2 to the powers 1 through 19, that is 2 up to 524288; 2^20 equals the
            // limit and stops the loop, and 1 is never in the list.
            int max = 1048576;
            double powerOfTwo = 1;
            int result;
            do
            {
                result = (int)Math.Pow(2, powerOfTwo);
                if (result >= max) { break; }
                validValues.Add(result);
                powerOfTwo++;
            } while (result < max);

            // For example 3 or 1 is rejected, while 256 is accepted.
            if (!validValues.Contains((int)value)) { SetFormatError("The memory alignment value must be the power of 2 (2, 4, 8, 16 etc) and less than 1 megabyte."); return; }

            // Count how much the address changes after the align so we can adjust the relocatable labels if needed.
            uint oldAddress = target.GetCurrentAddress();

            // Fill the needed space with zero bytes or the set filler value.
            while (target.GetCurrentAddress() % value != 0)
            {
                if (useFiller)
                {
                    // A failed write leaves the loop, so the label adjustment below still runs
                    // with the padding written so far.
                    if (!target.SetByte(filler)) { SetOutOfMemoryError(); break; }
                }
                else
                {
                    if (!target.AllocateBytes(1)) { SetOutOfMemoryError(); return; }
                }
            }

            // Adjust all the relocatable labels that are after the position of the .align directive.
            // This allows using labels with .align inside them.
            if (target.HasRelocatableLabels(target.GetCurrentSegment()))
            {
                // The offset is the padding just added, 253 in the $1003 example, and it is
                // applied to labels defined after this line.
                uint offset = target.GetCurrentAddress() - oldAddress;
                target.AdjustRelocatableLabels(target.GetCurrentSegment(), codeLine.GlobalLineNumber + 1, offset);
            }
        }

        /// <summary>
        /// Sets a build setting from a quoted name and a number, a string, or .true/.false,
        /// handling a few names specially before the general setting store.
        /// </summary>
        private void Setting()
        {
            // The equals sign is removed first, so the patterns below see only the name and the
            // value.
            Tokens.RemoveToken(TokenTypes.Equals);

            string settingName = "";
            object settingValue = 0;

            // .setting "name" = <number>
            // .setting "name" = "text"
            // .setting "name" = .true
            // .setting "name" = .false
            if (IsMatchingPattern(TokenTypes.QuoteDouble, TokenTypes.Number))
            {
                settingName = GetToken(1).Text;
                Token token = GetToken(2);
                // A boolean-typed number becomes true when it is nonzero; any other number is
                // stored as an int.
                if (token.NumberType == NumberTypes.Boolean) { settingValue = Convert.ToBoolean((int)token.NumberValue); } else { settingValue = (int)token.NumberValue; }
            }
            else if (IsMatchingPattern(TokenTypes.QuoteDouble, TokenTypes.QuoteDouble))
            {
                settingName = GetToken(1).Text;
                settingValue = GetToken(2).Text;
            }
            else if (IsMatchingPattern(TokenTypes.QuoteDouble, TokenTypes.True) ||
                IsMatchingPattern(TokenTypes.QuoteDouble, TokenTypes.False))
            {
                settingName = GetToken(1).Text;
                if (GetToken(2).Type == TokenTypes.True) { settingValue = true; } else { settingValue = false; }
            }
            else
            {
                SetFormatError();
                return;
            }

            // Names are compared in lowercase, so "RandomSeed" and "randomseed" are the same
            // setting.
            switch (settingName.ToLowerInvariant())
            {
                case "cputype":
                    // cputype is not set here; the warning points to .target.
                    SetWarning("Use .target to set the CPU type");
                    break;

                case "outputfiletype":
                case "outputformat":
                    Settings.Current.SetOutputFileType(Convert.ToString(settingValue));
                    // SetOutputFileType reports a bad value through HasError, which becomes a
                    // format error here.
                    if (Settings.Current.HasError) { SetFormatError("Invalid output file type."); }
                    break;

                case "includepath":
                case "vicepath":
                case "gameboyputnopafterhalt":
                case "gameboyputnopafterstop":
                    // These names only produce a warning and change nothing.
                    SetWarning("This value must be set up in retroassembler-settings.xml");
                    break;

                case "afterbuild":
                    {
                        // Restricted to the first pass so a line processed in both passes adds its
                        // command only once, and only string values are taken.
                        if ((ParserMode == ParserModes.Pass1) && (settingValue is string))
                        {
                            string cmd = settingValue.ToString().Trim();
                            if (cmd != "") { Settings.Current.AfterBuildCommands.Add(cmd); }
                        }
                        break;
                    }

                default:
                    if (Settings.Current.Contains(settingName))
                    {
                        // The value is stored only when its type matches the existing setting;
                        // otherwise only a warning is given.
                        if (Settings.Current.CompareSettingType(settingName, settingValue))
                        {
                            Settings.Current.Set(settingName, settingValue);

                            // A new random seed resets the shared random generator, so later
                            // .random lines follow the new seed.
                            if (settingName.ToLowerInvariant() == "randomseed") { Settings.ResetRandom(); }
                            else if ((settingName.ToLowerInvariant() == "beforebuild") && (ParserMode == ParserModes.Pass1)) { Settings.Current.BeforeBuild(); }
                        }
                        else
                        {
                            SetWarning("Incorrect setting value type");
                        }
                    }
                    else
                    {
                        SetWarning("Unknown setting");
                    }
                    break;
            }
        }

        /// <summary>
        /// Sets the CPU type from a quoted name, optionally followed by a number that is not read;
        /// the line may not carry a label.
        /// </summary>
        public void Target()
        {
            // Don't allow to have a label for this directive.
            if (MainLabel != null)
            {
                SetFormatError("Label can't be defined for this directive.");
                return;
            }
            if (CheckForUndefinedLabel()) { return; }

            if (IsMatchingPattern(TokenTypes.QuoteDouble) || IsMatchingPattern(TokenTypes.QuoteDouble, TokenTypes.Number))
            {
                // An unknown CPU name stops the line before the setting changes.
                CpuTypes type = Cpu.GetType(GetToken(1).Text);
                if (type == CpuTypes.Unknown) { SetFormatError("Unknown CPU type. Try \"6502\" or similar."); return; }

                Settings.Current.CpuType = type;

                // Do not load the opcodes here. Wait until the assembling has been done.
                // This prevents the Instruction.TryParse from getting opcode definitions of other targets.
            }
            else { SetFormatError(); }
        }

        /// <summary>
        /// Runs Target on a clone of the given line, which becomes the parser's current line
        /// through the codeLine setter.
        /// </summary>
        public void Target(CodeLine codeLineObject)
        {
            codeLine = codeLineObject.Clone();
            // Comments and commas are removed here because this path does not go through Parse,
            // which removes commas itself.
            Tokens.RemoveToken(TokenTypes.Comment);
            Tokens.RemoveToken(TokenTypes.Comma);
            Target();
        }

        /// <summary>
        /// Emits the bytes of each quoted string argument; scrollTextMode is passed to
        /// GetStringBytes and is true for .stext. Any other argument type stops the line with an
        /// error.
        /// </summary>
        private void Text(bool scrollTextMode)
        {
            foreach (Token t in codeLine.TokenList)
            {
                if (t.Type != TokenTypes.Directive)
                {
                    if (t.Type == TokenTypes.QuoteSingle || t.Type == TokenTypes.QuoteDouble)
                    {
                        if (!target.SetBytes(Utility.GetStringBytes(t.Text, scrollTextMode))) { SetOutOfMemoryError(); return; }
                    }
                    else { SetFormatError(); return; }
                }
            }
        }

        /// <summary>
        /// Gives the line's label the value of one numeric argument; without a label or with
        /// another shape the line is a format error.
        /// </summary>
        private void Var()
        {
            if (CheckForUndefinedLabel()) { return; }

            if (MainLabel != null && IsMatchingPattern(TokenTypes.Number))
            {
                MainLabel.Value = GetToken(1).NumberValue;
                // When the argument value is marked undefined, the label is set to 256 instead.
                if (GetToken(1).UndefinedValue) { MainLabel.Value = 256; }
            }
            else { SetFormatError(); }
        }

        /// <summary>
        /// Uses the same rule as Var: one number goes to the required label, and an undefined value
        /// is stored as 256.
        /// </summary>
        private void Equ()
        {
            if (CheckForUndefinedLabel()) { return; }

            if (MainLabel != null && IsMatchingPattern(TokenTypes.Number))
            {
                MainLabel.Value = GetToken(1).NumberValue;
                if (GetToken(1).UndefinedValue) { MainLabel.Value = 256; }
            }
            else { SetFormatError(); }
        }

        /// <summary>
        /// Moves the current address of the segment to the given number, and gives the line's label
        /// that address if there is one.
        /// </summary>
        private void Org()
        {
            if (CheckForUndefinedLabel()) { return; }

            // Position 1 is the address; a negative one ends the line with an error.
            if (IsNegativeTokenValue(1)) { return; }

            // If there's bytes stored already in this segment and the starting address of the
            // segment is not defined, that means the address will become relative, which isn't allowed.
            if (!target.Segments.Current.Memory.IsEmpty && !target.Segments.Current.AddressDefined)
            {
                SetFormatError(string.Format("The segment {0} contains relocatable data, you can't set a memory address for further data stored in it. Create a new segment, or set a start address for this segment before your first line of code for it.", target.Segments.Current.Name));
                return;
            }

            if (IsMatchingPattern(TokenTypes.Number))
            {
                target.SetCurrentAddress(GetToken(1).NumberValue32);
                if (MainLabel != null) { MainLabel.Value = GetToken(1).NumberValue; }
            }
            else { SetFormatError(); }
        }

        /// <summary>
        /// The setter replaces the parser's current line, which is how Include and Target(CodeLine)
        /// make later steps work on a clone.
        /// </summary>
        public CodeLine codeLine { get { return parser.codeLine; } set { parser.codeLine = value; } }
        public Target target { get { return parser.target; } }
        /// <summary>
        /// This reads the parser's line directly, so it always gives the same tokens as
        /// codeLine.Tokens.
        /// </summary>
        public TokenCollection Tokens { get { return parser.codeLine.Tokens; } }
        public Label MainLabel { get { return parser.MainLabel; } }
        public ParserModes ParserMode { get { return parser.Mode; } }
        public string Name { get { return codeLine.DirectiveName; } }

        #endregion

        #region Constructor

        /// <summary>
        /// This leaves parser unset; the static members do not need it, but every instance member
        /// reaches through it.
        /// </summary>
        public Directive() { }

        public Directive(Parser parser)
        {
            this.parser = parser;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Dispatches the parser's current line to the handler for its directive name; lines with
        /// no directive return at once.
        /// </summary>
        public void Parse()
        {
            if (codeLine.DirectiveName.Length == 0) { return; }

            // Every directive except .bank and .segment needs a selected segment; .code, .data and
            // .bss are still blocked here when no segment is current.
            if (target.GetCurrentSegment() == null && (codeLine.DirectiveName != ".bank" && codeLine.DirectiveName != ".segment"))
            {
                SetFormatError("There is no memory Segment selected, use the .segment directive!");
                return;
            }
            // Commas are removed so patterns list only values, for example ".byte 1, 2" is matched
            // as Directive, Number, Number.
            codeLine.Tokens.RemoveToken(TokenTypes.Comma);

            // Names known to Exists but missing here, such as .include, .macro or .region, do
            // nothing in this switch.
            switch (codeLine.DirectiveName)
            {
                case ".target": Target(); break;
                case ".org": Org(); break;
                case ".equ": Equ(); break;
                case ".var": Var(); break;
                case ".random": Random(); break;
                case ".setting": Setting(); break;
                case ".align": Align(); break;
                case ".storage": Storage(); break;
                case ".segment":
                case ".code":
                case ".data":
                case ".bss": Segment(); break;
                case ".bank": Bank(); break;
                case ".closelabels": CloseLabels(); break;
                case ".debug": Debug(); break;
                case ".breakpoint": Breakpoint(); break;
                case ".if": If(); break;
                case ".endif": EndIf(); break;
                case ".loop": Loop(); break;
                case ".endloop": EndLoop(); break;
                case ".while": While(); break;
                case ".endwhile": EndWhile(); break;
                case ".break": Break(); break;
                case ".incbin": IncBin(); break;
                case ".generate": Generate(); break;
                case ".memory": Memory(); break;
                case ".memorydump": MemoryDump(); break;
                case ".byte": Byte(); break;
                case ".word": Word(); break;
                case ".dword": DWord(); break;
                case ".lobyte": LoHiByte(false); break;
                case ".hibyte": LoHiByte(true); break;
                case ".loword": LoHiWord(false); break;
                case ".hiword": LoHiWord(true); break;
                case ".text": Text(false); break;
                case ".stext": Text(true); break;
            }
        }

        /// <summary>
        /// Index 0 is the token list's first token, so index 1 is the first argument when the
        /// directive comes first.
        /// </summary>
        public Token GetToken(int index)
        {
            return Tokens.GetToken(index);
        }

        /// <summary>
        /// Puts a Directive entry in front of the requested types unless the caller already did; no
        /// arguments means the line must be the bare directive. For example
        /// IsMatchingPattern(Number) checks Directive, Number.
        /// </summary>
        public bool IsMatchingPattern(params TokenTypes[] list)
        {
            List<TokenTypes> items = new List<TokenTypes>(list);

            if (items.Count > 0)
            {
                if (items[0] != TokenTypes.Directive) { items.Insert(0, TokenTypes.Directive); }
            }
            else { items.Add(TokenTypes.Directive); }

            return Tokens.IsMatchingPattern(items);
        }

        /// <summary>
        /// Checks the given token positions in order; missing tokens are skipped, and the first
        /// negative value sets an error and returns true.
        /// </summary>
        private bool IsNegativeTokenValue(params int[] list)
        {
            foreach (int i in list)
            {
                var t = GetToken(i);
                if (t != null && t.NumberValue < 0)
                {
                    SetFormatError("Negative numbers are not allowed.");
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Checks plain integers rather than token positions, with the same error text and result
        /// as IsNegativeTokenValue.
        /// </summary>
        private bool IsNegative(params int[] list)
        {
            foreach (int i in list)
            {
                if (i < 0)
                {
                    SetFormatError("Negative numbers are not allowed.");
                    return true;
                }
            }
            return false;
        }

        public void SetWarning(string text)
        {
            parser.SetWarning(text);
        }

        /// <summary>
        /// All errors are recorded by the parser on its current line.
        /// </summary>
        public void SetFormatError(string text)
        {
            parser.SetFormatError(text);
        }
        /// <summary>
        /// This is the generic error used for any argument shape a handler does not accept.
        /// </summary>
        public void SetFormatError()
        {
            SetFormatError("Unsupported format of parameters.");
        }

        public void SetOutOfMemoryError()
        {
            parser.SetOutOfMemoryError();
        }

        /// <summary>
        /// True means the parser has found an undefined label on this line; every caller returns at
        /// once.
        /// </summary>
        public bool CheckForUndefinedLabel()
        {
            return parser.CheckForUndefinedLabel();
        }

        /// <summary>
        /// Collects all the existing directive names into a name list for Names.Contains() check.
        /// </summary>
        private static void SetNames()
        {
            // Clearing first keeps the list free of duplicates if it is filled again.
            Names.Clear();
            Names.Add(".org");
            Names.Add(".equ");
            Names.Add(".var");
            Names.Add(".random");
            Names.Add(".setting");
            Names.Add(".storage");
            Names.Add(".align");
            Names.Add(".target");
            Names.Add(".debug");
            Names.Add(".breakpoint");
            Names.Add(".closelabels");
            Names.Add(".end");
            Names.Add(".region");
            Names.Add(".endregion");
            Names.Add(".segment");
            Names.Add(".code");
            Names.Add(".data");
            Names.Add(".bss");
            Names.Add(".bank");
            Names.Add(".include");
            Names.Add(".incbin");
            Names.Add(".macro");
            Names.Add(".endmacro");
            Names.Add(".function");
            Names.Add(".endfunction");
            Names.Add(".if");
            Names.Add(".endif");
            Names.Add(".loop");
            Names.Add(".endloop");
            Names.Add(".while");
            Names.Add(".endwhile");
            Names.Add(".break");
            Names.Add(".generate");
            Names.Add(".memory");
            Names.Add(".memorydump");
            Names.Add(".byte");
            Names.Add(".word");
            Names.Add(".dword");
            Names.Add(".lobyte");
            Names.Add(".hibyte");
            Names.Add(".loword");
            Names.Add(".hiword");
            Names.Add(".text");
            Names.Add(".stext");

            // Aliases are listed so Exists accepts them; RenameAlternatives maps each one to the
            // name shown in its trailing comment.
            Names.Add(".cpu");          // .target
            Names.Add(".pc");           // .org
            Names.Add(".rnd");          // .random
            Names.Add(".ds");           // .storage
            Names.Add(".fill");         // .storage
            Names.Add(".endm");         // .endmacro
            Names.Add(".endf");         // .endfunction
            Names.Add(".endl");         // .endloop
            Names.Add(".endw");         // .endwhile
            Names.Add(".out");          // .debug
            Names.Add(".b");            // .byte
            Names.Add(".w");            // .word
            Names.Add(".dw");           // .dword
            Names.Add(".t");            // .text
            Names.Add(".txt");          // .text
            Names.Add(".st");           // .stext
            Names.Add(".stxt");         // .stext
        }

        /// <summary>
        /// Fills the name list on first use and looks up the name in lowercase, so ".ORG" is found
        /// like ".org".
        /// </summary>
        public static bool Exists(string name)
        {
            if (Names.Count == 0) { SetNames(); }

            if (Names.Contains(name.ToLowerInvariant())) { return true; }
            return false;
        }

        /// <summary>
        /// Renames alternative styled directives to their proper retroassembler names.
        /// In addition, this method removes the colon from labels followed by colon.
        /// </summary>
        public static void RenameAlternatives(CodeLine cl)
        {
            foreach (Token t in cl.TokenList)
            {
                if (t.Type == TokenTypes.Directive)
                {
                    if (t.Text == ".cpu") { t.Text = ".target"; }
                    else if (t.Text == ".pc") { t.Text = ".org"; }
                    else if (t.Text == ".rnd") { t.Text = ".random"; }
                    else if (t.Text == ".ds" || t.Text == ".fill") { t.Text = ".storage"; }
                    else if (t.Text == ".endm") { t.Text = ".endmacro"; }
                    else if (t.Text == ".endf") { t.Text = ".endfunction"; }
                    else if (t.Text == ".endl") { t.Text = ".endloop"; }
                    else if (t.Text == ".endw") { t.Text = ".endwhile"; }
                    else if (t.Text == ".out") { t.Text = ".debug"; }
                    else if (t.Text == ".b") { t.Text = ".byte"; }
                    else if (t.Text == ".w") { t.Text = ".word"; }
                    else if (t.Text == ".dw") { t.Text = ".dword"; }
                    else if (t.Text == ".t" || t.Text == ".txt") { t.Text = ".text"; }
                    else if (t.Text == ".st" || t.Text == ".stxt") { t.Text = ".stext"; }
                }
            }
            // Drops the colon after a leading label, so "start: nop" is seen as a label followed
            // by "nop".
            if (cl.StartsWithLabel && cl.Tokens.GetTokenType(1) == TokenTypes.Colon) { cl.Tokens.RemoveToken(1); }

            // Only the first asterisk on the line is checked, and it counts only when an equals
            // sign follows it directly.
            int index = cl.Tokens.GetTokenIndex(TokenTypes.Asterisk);
            if (index >= 0 && cl.Tokens.GetTokenType(index + 1) == TokenTypes.Equals)
            {
                // Turn * = $500 into .org $500
                cl.Tokens[index].Type = TokenTypes.Directive;
                cl.Tokens[index].Text = ".org";
                cl.Tokens.RemoveToken(index + 1);
            }
            else if (cl.Tokens.GetTokenType(0) == TokenTypes.Label && cl.Tokens.GetTokenType(1) == TokenTypes.Equals)
            {
                // Turn [label] = [expr] into label .equ [expr]
                cl.Tokens[1].Type = TokenTypes.Directive;
                cl.Tokens[1].Text = ".equ";
            }
        }

        /// <summary>
        /// Reads a single numeric loop condition and sets parser.WhileTrue only when the value is
        /// exactly 1; any other value leaves the flag as it is.
        /// </summary>
        private void While()
        {
            // This method does check for undefined labels, but the syntax doesn't allow assignments.
            // Therefore, it's just normal value of 0 or 1 by default.
            if (CheckForUndefinedLabel()) { return; }

            long value = 0;
            if (IsMatchingPattern(TokenTypes.Number))
            {
                value = GetToken(1).NumberValue;
            }
            else { SetFormatError(); return; }

            if (value == 1) { parser.WhileTrue = true; }
        }

        /// <summary>
        /// Emits two bytes per 8- or 16-bit number in the target CPU's byte order, and reserves two
        /// bytes for each "?". Strings are rejected here, unlike in .byte.
        /// </summary>
        private void Word()
        {
            foreach (Token t in codeLine.TokenList)
            {
                if (t.Type != TokenTypes.Directive)
                {
                    if (t.Type == TokenTypes.Number)
                    {
                        if (t.NumberSize == NumberSizes.Bit8 || t.NumberSize == NumberSizes.Bit16)
                        {
                            // An 8-bit value is widened to a full word, so ".word 5" still takes
                            // two bytes.
                            if (!target.SetBytes(Utility.GetValueBytes16(t.NumberValue32, target.Cpu.Endianness))) { SetOutOfMemoryError(); return; }
                        }
                        else
                        {
                            codeLine.ParserError = ParserErrorTypes.InvalidNumberOverLimit;
                            codeLine.ParserErrorText = string.Format("The value {0} is over the limits of a 16 bit number (max 65535 for unsigned positive or -32768 for signed negative numbers).", t.NumberValue);
                            return;
                        }
                    }
                    else if (t.Type == TokenTypes.Question)
                    {
                        if (!target.AllocateBytes(2)) { SetOutOfMemoryError(); return; }
                    }
                    else { SetFormatError(); return; }
                }
            }
        }

        #endregion
    }
}
