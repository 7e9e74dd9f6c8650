/*
 * Assembles a list of tokenised source lines into target memory. Parse works on a clone of one
 * line at a time. ParserFlow strips comments, rewrites function calls, turns labels into numbers
 * and evaluates expressions, then hands the line to the instruction encoder, a directive handler
 * or the macro expander. The .if, .loop and .while directives and macro calls re-enter Parse at a
 * greater depth, and each nested call returns how many source lines it consumed so the caller can
 * step over them. Most methods share the codeLine field and hand results onward through fields
 * such as MainLabel, UndefinedLabelFound, IfTrue, LoopCount and WhileTrue. Pass 1 treats an
 * undefined label as a zero placeholder, while pass 2 rejects it and resolves relative branches
 * and file output; any error stored on a line becomes a ParserException in Parse.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Assembler
{
    /// <summary>
    /// One instance keeps state between lines: the target, the macro set and the line counter.
    /// Parse must be entered with codeLine and the handoff fields in a consistent state, and nested
    /// calls overwrite the same fields.
    /// </summary>
    public class Parser
    {

        /// <summary>
        /// Read only by Directive_MemoryDump, which uses InputDirectory as the base folder for
        /// relative output paths.
        /// </summary>
        private Settings settings;
        /// <summary>
        /// Receives every effect of parsing: labels, segments, the current address, emitted bytes
        /// and breakpoints. Both passes write through this same object.
        /// </summary>
        private Target target;
        /// <summary>
        /// Built from the same target in the constructor, so expressions are evaluated against the
        /// target's current state.
        /// </summary>
        private ExpressionEvaluator expressionEvaluator;
        /// <summary>
        /// Looked up by name when a macro call or a function-style macro appears on a line.
        /// </summary>
        private MacroCollection Macros;

        /// <summary>
        /// Working clone of the line being parsed. Every handler reads and mutates it. A nested
        /// Parse call replaces it, so after ProcessIf, ProcessLoop, ProcessWhile or a macro body
        /// returns, it no longer refers to the caller's line.
        /// </summary>
        private CodeLine codeLine;
        /// <summary>
        /// Label defined at the start of the current line, set by PrepareLabels. It is cleared for
        /// each new line so directives such as .equ, .org and .segment can tell whether a label was
        /// given.
        /// </summary>
        private Label MainLabel;
        /// <summary>
        /// Current pass, copied from the Parse argument. It decides whether duplicate labels,
        /// undefined labels and relative branch ranges are reported.
        /// </summary>
        private ParserModes Mode;
        /// <summary>
        /// Set by ReplaceLabelsWithNumbers when any label on the line has no definition yet, and
        /// reset at the start of each line. Many directives refuse to run when it is set.
        /// </summary>
        private bool UndefinedLabelFound;
        /// <summary>
        /// Handoff from Directive_Loop to Parse. Parse reads it right after the .loop line is
        /// handled and resets it to 0.
        /// </summary>
        private int LoopCount;
        /// <summary>
        /// Handoff from Directive_If to Parse. It is set only when the condition equals 1 and is
        /// reset by Parse before the block is processed, so a stale true cannot reach a later .if.
        /// </summary>
        private bool IfTrue;
        /// <summary>
        /// Handoff from Directive_While to Parse and ProcessWhile. ProcessWhile also peeks it after
        /// re-evaluating the condition.
        /// </summary>
        private bool WhileTrue;


        /// <summary>
        /// Parser class constructor.
        /// </summary>
        /// <param name="settingsObject">Settings object</param>
        /// <param name="targetObject">Target object</param>
        /// <param name="macroCollection">Collection of macros</param>
        public Parser(Settings settingsObject, Target targetObject, MacroCollection macroCollection)
        {
            settings = settingsObject;
            target = targetObject;
            Macros = macroCollection;
            // Created here rather than passed in, so the evaluator always sees the same target as
            // the parser.
            expressionEvaluator = new ExpressionEvaluator(target);
        }
        


        /// <summary>
        /// Gets or sets the current global line number being processed.
        /// </summary>
        public int GlobalLineNumber { get; set; }


        /// <summary>
        /// Parses the source code lines.
        /// </summary>
        /// <param name="mode">Current parser mode</param>
        /// <param name="depth">Depth (level) of the source code</param>
        /// <param name="codeLines">List containing CodeLine objects</param>
        /// <param name="codeLineIndex">Index to the codeLines list</param>
        /// <param name="callType">Calling type</param>
        /// <returns>Number of code lines processed</returns>
        public int Parse(ParserModes mode, int depth, List<CodeLine> codeLines, int codeLineIndex, ParserCallTypes callType)
        {
            // Mode is stored in a field because the handlers read it without taking it as an
            // argument. A nested call passes the same mode down.
            this.Mode = mode;
            CodeLine currentCodeLine = null;
            int codeLineCount = 0;
            while (true)
            {
                #region Reaching the end
                // Running past the list is a normal finish only for the top-level and macro-body
                // calls. A block opened by .if, .loop or .while must end at its closer, so
                // reaching the end while inside one is a syntax error. The error is pinned to the
                // last line of the list.
                if (codeLines.Count <= codeLineIndex)
                {
                    // The end has been reached
                    switch (callType)
                    {
                        case ParserCallTypes.Default:
                        case ParserCallTypes.MacroFunction:
                            break;
                        default:
                            string errorText = "End of source code reached, a closer directive is missing.";
                            switch (callType)
                            {
                                case ParserCallTypes.If:
                                    errorText = "End of source code reached, an .endif directive is missing.";
                                    break;
                                case ParserCallTypes.Loop:
                                    errorText = "End of source code reached, an .endloop directive is missing.";
                                    break;
                                case ParserCallTypes.While:
                                    errorText = "End of source code reached, an .endwhile directive is missing.";
                                    break;
                            }
                            // codeLineIndex equals Count here, so index minus one is the final
                            // line of the list. Blocks are entered at an index of at least 1, so
                            // this index is valid for them.
                            codeLines[codeLineIndex - 1].ParserError = ParserErrorTypes.InvalidSyntax;
                            codeLines[codeLineIndex - 1].ParserErrorText = errorText;
                            throw new ParserException(codeLines[codeLineIndex - 1]);
                    }
                    break;
                }
                #endregion
                
                // New code line to be worked on
                codeLine = null;
                // Per-line state is cleared before parsing so that a label defined on the previous
                // line, or an undefined-label flag it raised, does not leak into this one.
                this.MainLabel = null;
                this.UndefinedLabelFound = false;

                // Prepare the current code line
                currentCodeLine = codeLines[codeLineIndex];
                // Each nested .if, .loop, .while or macro call adds 1 to depth. A macro that
                // invokes itself therefore stops with an error at 500 levels instead of recursing
                // without end.
                this.CheckDepthLimit(depth, currentCodeLine);
                // The clone is what gets rewritten (labels replaced, tokens removed). The original
                // stays intact, so a .loop or .while body can be parsed again from its unmodified
                // tokens.
                codeLine = currentCodeLine.Clone();
                // Every parsed line receives a fresh number, including each repeat of a loop body.
                // Label lookups and local-label closing are keyed on it. Lines skipped by
                // FindBlockEnd receive none.
                codeLine.GlobalLineNumber = this.GlobalLineNumber;
                this.GlobalLineNumber++;

                #region Parsing the code line
                // The return value is not used; success is judged only by HasParserError on the
                // clone.
                this.ParserFlow(depth);

                // Errors are copied back to the original list entry so the exception, and any
                // later report, refers to the source line rather than the temporary clone.
                if (codeLine.HasParserError)
                {
                    currentCodeLine.ParserError = codeLine.ParserError;
                    currentCodeLine.ParserErrorText = codeLine.ParserErrorText;
                    throw new ParserException(currentCodeLine);
                }
                #endregion

                // The count includes the current line, so a block closer is counted as well.
                // Callers add 1 for their opener and rely on this to step past the whole block.
                codeLineCount++;

                #region Endif directive
                // Closers are checked after ParserFlow, so Directive_EndIf has already validated
                // the line's format. A closer that matches the call type ends this nested Parse
                // call and returns the lines it consumed. A closer of another kind is an error.
                if (codeLine.DirectiveName == ".endif")
                {
                    if (callType == ParserCallTypes.If)
                    {
                        // Local labels opened inside the block are closed at the closer's global
                        // line number before returning to the enclosing level.
                        target.CloseLocalLabels(codeLine.GlobalLineNumber);
                        return codeLineCount;
                    }
                    else
                    {
                        currentCodeLine.ParserError = ParserErrorTypes.InvalidSyntax;
                        currentCodeLine.ParserErrorText = "Currently not in an .if directive";
                        throw new ParserException(currentCodeLine);
                    }
                }
                #endregion

                #region Endloop directive
                if (codeLine.DirectiveName == ".endloop")
                {
                    if (callType == ParserCallTypes.Loop)
                    {
                        target.CloseLocalLabels(codeLine.GlobalLineNumber);
                        return codeLineCount;
                    }
                    else
                    {
                        currentCodeLine.ParserError = ParserErrorTypes.InvalidSyntax;
                        currentCodeLine.ParserErrorText = "Currently not in a .loop directive.";
                        throw new ParserException(currentCodeLine);
                    }
                }
                #endregion

                #region Endwhile directive
                if (codeLine.DirectiveName == ".endwhile")
                {
                    if (callType == ParserCallTypes.While)
                    {
                        target.CloseLocalLabels(codeLine.GlobalLineNumber);
                        return codeLineCount;
                    }
                    else
                    {
                        currentCodeLine.ParserError = ParserErrorTypes.InvalidSyntax;
                        currentCodeLine.ParserErrorText = "Currently not in a .while directive.";
                        throw new ParserException(currentCodeLine);
                    }
                }
                #endregion

                #region Control structures: if, loop, while
                // For the three openers, the block body starts at codeLineIndex + 1. The returned
                // count covers the body plus its closer, so adding count + 1 moves the index past
                // the closer. For example, with .if at 0, one body line at 1 and .endif at 2, the
                // count is 2 and the index becomes 3.
                int subCodeLineCount = 0;

                #region If directive
                if (codeLine.DirectiveName == ".if")
                {
                    // Directive_If ran inside ParserFlow just before this line and left its result
                    // in IfTrue. It is copied and reset before recursion, because the nested lines
                    // may contain their own .if.
                    bool ifTrue = IfTrue;
                    IfTrue = false;
                    subCodeLineCount = ProcessIf(mode, depth + 1, codeLines, codeLineIndex + 1, ifTrue);
                    codeLineIndex += subCodeLineCount + 1;
                    codeLineCount += subCodeLineCount;
                }
                #endregion

                #region Loop directive
                else if (codeLine.DirectiveName == ".loop")
                {
                    // LoopCount was set by Directive_Loop during ParserFlow. A count below 1
                    // already raised an error and threw above, so ProcessLoop receives at least 1
                    // here.
                    int loopCount = LoopCount;
                    LoopCount = 0;
                    subCodeLineCount = ProcessLoop(mode, depth + 1, codeLines, codeLineIndex + 1, loopCount);
                    codeLineIndex += subCodeLineCount + 1;
                    codeLineCount += subCodeLineCount;
                }
                #endregion

                #region While directive
                else if (codeLine.DirectiveName == ".while")
                {
                    bool whileTrue = WhileTrue;
                    WhileTrue = false;
                    // The original, unparsed .while line is cloned and passed on so its condition
                    // can be re-evaluated from the raw tokens after each pass over the body.
                    subCodeLineCount = ProcessWhile(mode, depth + 1, codeLines, codeLineIndex + 1, whileTrue, currentCodeLine.Clone());
                    codeLineIndex += subCodeLineCount + 1;
                    codeLineCount += subCodeLineCount;
                }
                #endregion

                #region Other than control structures
                else
                {
                    // Any non-block line consumes exactly one list entry.
                    codeLineIndex++;
                }
                #endregion
                #endregion
            }    // End while


            // Reached only on a normal end of the list. Local labels still open at this level are
            // closed before the count is returned.
            target.CloseLocalLabels(codeLine.GlobalLineNumber);
            return codeLineCount;
        }




        /// <summary>
        /// The code line is passed through a pre-parser flow.
        /// </summary>
        /// <param name="depth">Depth (level) of the source code</param>
        /// <returns>True, if the code line passed through the parser without errors</returns>
        private bool ParserFlow(int depth)
        {
            // Comments are dropped first so no later pattern match has to allow for a trailing
            // comment token.
            codeLine.Tokens.RemoveToken(TokenTypes.Comment);
            // Must run before label replacement. It turns a function-macro call into a mnemonic
            // plus a label whose name is then resolved to a number.
            ProcessFunction();

            #region Pre-parsing steps
            // Label tokens are replaced with numbers before expressions are evaluated, so the
            // evaluator works on plain numbers. The leading defining label is handled in the same
            // step.
            if (PrepareLabels() == false)
            {
                return false;
            }

            if (expressionEvaluator.EvaluateExpressions(this.codeLine) == false)
            {
                return false;
            }
            #endregion

            #region Parsing the code line
            // Exactly one branch runs, in this priority order. A line with only a label, or with
            // no tokens left, falls through and emits nothing.
            if (codeLine.ContainsMnemonic)
            {
                ParseInstruction();
            }
            else if (codeLine.ContainsDirective)
            {
                ParseDirective();
            }
            else if (codeLine.ContainsMacro)
            {
                // The macro body is expanded and parsed recursively at depth + 1.
                ProcessMacroFunction(depth);
            }
            #endregion

            return true;
        }




        #region Control structures

        /// <summary>
        /// Processes the if directive.
        /// </summary>
        /// <param name="mode">Current parser mode</param>
        /// <param name="depth">Depth (level) of the source code</param>
        /// <param name="codeLines">List containing CodeLine objects</param>
        /// <param name="codeLineIndex">Index to the codeLines list</param>
        /// <param name="ifTrue">True, if the if statement is true</param>
        /// <returns>Number of code lines processed</returns>
        private int ProcessIf(ParserModes mode, int depth, List<CodeLine> codeLines, int codeLineIndex, bool ifTrue)
        {
            // A true condition parses the body as an .if block, which stops at the matching
            // .endif. A false condition skips to the matching .endif without parsing. Both paths
            // return a count that includes the closer.
            int subCodeLineCount = 0;

            if (ifTrue == true)
            {
                subCodeLineCount = Parse(mode, depth, codeLines, codeLineIndex, ParserCallTypes.If);
            }
            else
            {
                // Nothing inside a skipped block is parsed, so labels defined there are never
                // created and no global line numbers are used.
                subCodeLineCount = FindBlockEnd(".if", codeLines, codeLineIndex);
            }

            return subCodeLineCount;
        }


        /// <summary>
        /// Processes the loop directive.
        /// </summary>
        /// <param name="mode">Current parser mode</param>
        /// <param name="depth">Depth (level) of the source code</param>
        /// <param name="codeLines">List containing CodeLine objects</param>
        /// <param name="codeLineIndex">Index to the codeLines list</param>
        /// <param name="loopCount">Number of times that the loop is to be parsed</param>
        /// <returns>Number of code lines processed</returns>
        private int ProcessLoop(ParserModes mode, int depth, List<CodeLine> codeLines, int codeLineIndex, int loopCount)
        {
            int subCodeLineCount = 0;
            
            // Each repeat starts from the same index. Because the count also covers lines inside
            // nested blocks that were skipped, every pass returns the same number and the last
            // value is kept.
            for (int i = 1; i <= loopCount; i++)
            {
                subCodeLineCount = Parse(mode, depth, codeLines, codeLineIndex, ParserCallTypes.Loop);
            }

            return subCodeLineCount;
        }


        /// <summary>
        /// Processes the while directive.
        /// </summary>
        /// <param name="mode">Current parser mode</param>
        /// <param name="depth">Depth (level) of the source code</param>
        /// <param name="codeLines">List containing CodeLine objects</param>
        /// <param name="codeLineIndex">Index to the codeLines list</param>
        /// <param name="whileTrue">True, if the while statement is true</param>
        /// <param name="codeLineWhile">Original "while" code line</param>
        /// <returns>Number of code lines processed</returns>
        private int ProcessWhile(ParserModes mode, int depth, List<CodeLine> codeLines, int codeLineIndex, bool whileTrue, CodeLine codeLineWhile)
        {
            // The clone keeps its leading label token. That token is removed so that each
            // re-evaluation does not try to define the label again and trip the duplicate-label
            // checks in PrepareLabels.
            if (codeLineWhile.Tokens[0].Type == TokenTypes.Label)
            {
                codeLineWhile.Tokens.RemoveToken(0);
            }

            int subCodeLineCount = 0;

            // The condition was evaluated once when .while was handled. Each pass parses the body,
            // re-parses the stored .while line into codeLine, and continues only if
            // Directive_While set WhileTrue again. The loop has no iteration limit of its own.
            while (whileTrue == true)
            {
                // Re-parse the code
                subCodeLineCount = Parse(mode, depth, codeLines, codeLineIndex, ParserCallTypes.While);

                // Both copies are cleared before the re-evaluation so that only a fresh result of
                // 1 from Directive_While keeps the loop going.
                WhileTrue = false;
                whileTrue = false;

                // Re-parse the while statement
                codeLine = codeLineWhile.Clone();
                // Runs the stored .while line through the full flow again, so labels and variables
                // changed by the body are seen in the new condition value.
                ParserFlow(depth);

                // Peek the while value
                if (WhileTrue == true)
                {
                    // The field is cleared again straight after the peek so that the next .while
                    // line evaluated does not inherit a stale true.
                    whileTrue = true;
                    WhileTrue = false;
                }
                else
                {
                    whileTrue = false;
                    break;
                }
            }

            // Whether the condition was false on entry or became false after some passes, the
            // count is taken from FindBlockEnd. That keeps it equal to the number of lines through
            // the matching .endwhile.
            if (whileTrue == false)
            {
                subCodeLineCount = FindBlockEnd(".while", codeLines, codeLineIndex);
            }

            // Cleared on exit so an outer .while being re-evaluated is not affected by this one.
            WhileTrue = false;
            return subCodeLineCount;
        }

        #endregion



        #region Processing Functions and Macros

        /// <summary>
        /// Function related processing.
        /// </summary>
        private void ProcessFunction()
        {
            // Only the first macro token on the line is examined. A macro without the IsFunction
            // flag is left for ProcessMacroFunction.
            if (codeLine.ContainsMacro)
            {
                int macroTokenIndex = codeLine.Tokens.GetTokenIndex(TokenTypes.Macro);
                if (macroTokenIndex >= 0)
                {
                    string macroName = codeLine.Tokens[macroTokenIndex].Text;
                    Macro macro = Macros.Get(macroName);
                    // The null-conditional makes an unknown macro name fall through without error
                    // at this stage. ProcessMacroFunction reports it later.
                    if (macro?.IsFunction == true)
                    {
                        // The call is rewritten as the target's function-call instruction followed
                        // by a label token carrying the macro name. ReplaceLabelsWithNumbers then
                        // turns that name into the label's value.
                        codeLine.Tokens.RemoveTokens(macroTokenIndex);

                        // Add the function name code line
                        Token newToken = new Token(TokenTypes.Mnemonic);
                        newToken.Text = target.GetCpuInstructionFunction().Name;
                        codeLine.Tokens.Add(newToken);
                        newToken = new Token(TokenTypes.Label);
                        newToken.Text = macroName;
                        codeLine.Tokens.Add(newToken);
                    }
                }
            }
            else if (codeLine.ContainsDirective)
            {
                // .endfunction is rewritten in place into the target's end-function instruction,
                // so ParseInstruction emits it, and the local labels of the function body are
                // closed.
                if (codeLine.DirectiveName == ".endfunction")
                {
                    Token directiveToken = codeLine.Tokens.GetTokenByType(TokenTypes.Directive);
                    directiveToken.Type = TokenTypes.Mnemonic;
                    directiveToken.Text = target.GetCpuInstructionEndFunction().Name;
                    target.CloseLocalLabels(codeLine.GlobalLineNumber, true);
                }
            }
        }


        /// <summary>
        /// Processes a macro function.
        /// </summary>
        /// <param name="depth">Depth (level) of the source code</param>
        private void ProcessMacroFunction(int depth)
        {
            Token token = null;
            int tokenIndex = 0;

            // Verify the code line format
            if (codeLine.Tokens.CountTokenType(TokenTypes.BracketOpen) != 1
                || codeLine.Tokens.CountTokenType(TokenTypes.BracketClose) != 1)
            {
                // Exactly one opening and one closing bracket are required, so nested brackets
                // inside macro arguments are rejected.
                codeLine.ParserError = ParserErrorTypes.InvalidSyntax;
                codeLine.ParserErrorText = "Invalid Macro format, too many or missing brackets.";
                return;
            }

            // The line is known to contain a macro token, since ParserFlow routes only such lines
            // here, so GetTokenByType is expected to find it.
            Macro sourceMacro = Macros.Get(codeLine.Tokens.GetTokenByType(TokenTypes.Macro).Text);
            if (sourceMacro == null)
            {
                codeLine.ParserError = ParserErrorTypes.InvalidMacro;
                codeLine.ParserErrorText = "Unknown Macro.";
                return;
            }

            // Local labels are closed before the expansion so that labels defined before the call
            // stay separate from those inside the body.
            target.CloseLocalLabels(codeLine.GlobalLineNumber, true);

            // Clone the macro object as the original may not contain right amount of arguments
            Macro macro = sourceMacro.Clone();
            // Arguments are written into the clone so the stored macro definition keeps its own
            // placeholder tokens for later calls.
            macro.BuildArgumentIndex();

            // Collect the arguments from the code line to the macro object
            tokenIndex = codeLine.Tokens.GetTokenIndex(TokenTypes.BracketOpen) + 1;
            // argCount is the argument slot being filled. A comma advances it, so a value goes to
            // the slot of its position. For "(a, b)" a goes to slot 0, its comma is skipped with
            // it, and b goes to slot 1. For "(, b)" the leading comma moves to slot 1, and slot 0
            // keeps its placeholder.
            int argCount = 0;
            while (true)
            {
                // The loop ends only at the closing bracket, which the check above guarantees is
                // present. Token types not listed below, such as operators, are stepped over
                // without effect.
                token = codeLine.Tokens[tokenIndex];
                if (token.Type == TokenTypes.BracketClose)
                {
                    // Closing bracket
                    break;
                }
                else if (token.Type == TokenTypes.Comma)
                {
                    argCount++;
                }
                else if (token.Type == TokenTypes.Label || token.Type == TokenTypes.Number || token.Type == TokenTypes.QuoteSingle || token.Type == TokenTypes.QuoteDouble)
                {
                    // Only labels, numbers and quoted strings are accepted as argument values.
                    // Labels have already been replaced by numbers at this point.
                    macro.Arguments[argCount] = token;

                    // Skip comma
                    if (codeLine.Tokens.GetTokenType(tokenIndex + 1) == TokenTypes.Comma)
                    {
                        // The comma after a value is consumed here together with the slot advance,
                        // so the generic comma branch does not advance the slot a second time.
                        tokenIndex++;
                        argCount++;
                    }
                }

                tokenIndex++;
            }

            // Reset arguments of macro arguments type (new type = default value or undefined value)
            foreach (Token macroToken in macro.Arguments)
            {
                // Any slot still holding a MacroArg placeholder, because the caller omitted it,
                // takes the placeholder's default value, which may be an undefined value.
                if (macroToken.Type == TokenTypes.MacroArg)
                {
                    Token tokenValue = macroToken.GetDefaultValue();
                    macroToken.Type = tokenValue.Type;
                    macroToken.Text = tokenValue.Text;
                    macroToken.NumberType = tokenValue.NumberType;
                    macroToken.NumberValue = tokenValue.NumberValue;
                }
            }

            // Copy arguments from the macro to the body
            foreach (CodeLine macroCodeLine in macro.CodeLines)
            {
                // Each MacroArg token in the body is replaced field by field with the argument at
                // the index matching its name. Body lines then look like ordinary source when
                // Parse runs over them.
                foreach (Token macroToken in macroCodeLine.TokenList)
                {
                    if (macroToken.Type == TokenTypes.MacroArg)
                    {
                        token = macro.Arguments[macro.GetArgumentIndex(macroToken.Text)];
                        macroToken.Type = token.Type;
                        macroToken.Text = token.Text;
                        macroToken.NumberType = token.NumberType;
                        macroToken.NumberValue = token.NumberValue;
                        macroToken.UndefinedValue = token.UndefinedValue;
                    }
                }
            }

            // Parse the macro body
            Parse(this.Mode, depth + 1, macro.CodeLines, 0, ParserCallTypes.MacroFunction);
            // The expansion was parsed with the MacroFunction call type, so reaching the end of
            // the body finished it normally. Local labels are closed again after the body.
            target.CloseLocalLabels(codeLine.GlobalLineNumber, true);
            codeLine.Tokens.Clear();
        }

        #endregion
        
        

        /// <summary>
        /// Finds the block end of the block.
        /// </summary>
        /// <param name="directiveName">Name of the block opener directive</param>
        /// <param name="codeLines">List containing CodeLine objects</param>
        /// <param name="codeLineIndex">Index to the codeLines list</param>
        /// <returns>Number of code lines between the block opener and closer directives</returns>
        private int FindBlockEnd(string directiveName, List<CodeLine> codeLines, int codeLineIndex)
        {
            // The closer name is built from the opener, so ".if" becomes ".endif", ".while"
            // becomes ".endwhile" and ".loop" becomes ".endloop".
            string endDirectiveName = directiveName.Replace(".", ".end");
            int codeLineCount = 0;

            try
            {
                // i is the offset from the first body line. childCount tracks how many nested
                // openers of the same kind are open, so an inner .endif closes its own .if and not
                // the outer one.
                int i = 0;
                int childCount = 0;
                while (true)
                {
                    // The count is raised before the check, so the matching closer is included.
                    // With a body of two lines followed by .endif, the result is 3.
                    codeLineCount++;


                    // Only openers of the same name are counted as children. Other block kinds
                    // inside do not affect the nesting depth.
                    if (codeLines[codeLineIndex + i].DirectiveName == directiveName)
                    {
                        // Find any child blocks first
                        childCount++;
                    }
                    else if (codeLines[codeLineIndex + i].DirectiveName == endDirectiveName)
                    {
                        // Block ends, but must be closest of itself (no child blocks before)
                        if (childCount > 0)
                        {
                            childCount--;
                        }
                        else if (childCount == 0)
                        {
                            // The only normal exit from the loop. If no closer is found, the list
                            // index runs past the end and the indexer throws.
                            break;
                        }
                    }

                    i++;
                }
            }

            // Exception, thrown if the end of the block is not found (code line list ends)
            catch
            {
                // Any exception in the search is taken to mean the closer is missing. The error is
                // attached to the opener, which sits just before the body start index.
                codeLines[codeLineIndex - 1].ParserError = ParserErrorTypes.InvalidSyntax;
                codeLines[codeLineIndex - 1].ParserErrorText = string.Format("The {0} directive is missing.", endDirectiveName);
                throw new ParserException(codeLines[codeLineIndex - 1]);
            }

            return codeLineCount;
        }




        #region Processors

        /// <summary>
        /// Prepares labels.
        /// </summary>
        /// <returns>True, if the code line has no label syntax errors</returns>
        private bool PrepareLabels()
        {
            // Replace label tokens with values
            if (ReplaceLabelsWithNumbers() == false)
            {
                return false;
            }


            // Process a label that is defined for the code line
            if (codeLine.StartsWithLabel)
            {
                // Token 0 is the label being defined. It was left untouched by
                // ReplaceLabelsWithNumbers so that its name is still available here.
                string labelName = codeLine.Tokens[0].Text;
                // The lookup passes the global line number together with the name, the same key
                // used by CloseLocalLabels.
                Label label = target.GetLabel(labelName, codeLine.GlobalLineNumber);

                switch (codeLine.DirectiveName)
                {
                    // Variable label
                    case ".var":
                        // A new variable starts at the current address. Directive_Var then
                        // overwrites the value with the operand.
                        if (label == null)
                        {
                            label = target.AddLabel(LabelTypes.Variable, labelName, target.GetCurrentAddress(), codeLine.GlobalLineNumber);
                        }
                        else
                        {
                            // Redefining a variable is an error only in pass 1. In pass 2 the
                            // label exists from the first pass and is reused.
                            if (label.Type == LabelTypes.Variable && this.Mode == ParserModes.Pass1)
                            {
                                SetFormatError(string.Format("The label \"{0}\" is already defined as a variable.", labelName));
                                return false;
                            }
                            else if (label.Type != LabelTypes.Variable)
                            {
                                SetFormatError(string.Format("The label \"{0}\" is already defined as a constant.", labelName));
                                return false;
                            }
                        }
                        break;

                    // Constant label
                    case ".equ":
                        // A new constant starts at the current address until Directive_Equ assigns
                        // its value. If a variable of that name already exists, it is reused
                        // without error and keeps the Variable type.
                        if (label == null)
                        {
                            label = target.AddLabel(LabelTypes.Constant, labelName, target.GetCurrentAddress(), codeLine.GlobalLineNumber);
                        }
                        else if (label.Type != LabelTypes.Variable)
                        {
                            // A duplicate constant is reported only in pass 1. This branch sets
                            // the error without returning false, so the label is still used and
                            // Parse throws on the error it finds.
                            if (this.Mode == ParserModes.Pass1)
                            {
                                SetFormatError(string.Format("The label \"{0}\" is already defined as a constant.", labelName));
                            }
                        }
                        break;

                    // Memory address label
                    default:
                        // Any other line with a leading label defines a memory-address label at
                        // the current address. A duplicate is an error only in pass 1, since in
                        // pass 2 the label already exists from the first pass.
                        if (label == null)
                        {
                            label = target.AddLabel(LabelTypes.MemoryAddress, labelName, target.GetCurrentAddress(), codeLine.GlobalLineNumber);
                        }
                        else if (this.Mode == ParserModes.Pass1)
                        {
                            SetFormatError(string.Format("The label \"{0}\" is already defined.", labelName));
                            return false;
                        }
                        break;
                }

                // Covers a null result from AddLabel, and also an existing label of the wrong kind
                // that reached here without an early return.
                if (label == null)
                {
                    SetFormatError(string.Format("The label \"{0}\" could not be created.", labelName));
                    return false;
                }
                // Exposed to the directive handlers, which may overwrite its value, as .org and
                // .equ do, or reject it, as .segment does.
                MainLabel = label;
                // The defining label is removed so that every pattern match afterwards starts at
                // the mnemonic or directive token.
                codeLine.Tokens.RemoveToken(0);
            }

            return true;
        }


        /// <summary>
        /// Replaces label tokens with number tokens.
        /// </summary>
        /// <returns>True, if all labels have been defined and the operation is successful</returns>
        private bool ReplaceLabelsWithNumbers()
        {
            // Each label token is converted in place into a decimal number token. An unresolved
            // label becomes 0 with UndefinedValue set, so later code can tell a real 0 from a
            // placeholder.
            Label label = null;
            int valueNumber = 0;
            bool isUndefined = false;
            
            int i = 0;
            foreach (Token token in codeLine.TokenList)
            {
                isUndefined = false;
                // The first token of a line that starts with a label is the name being defined,
                // not a reference, so it is not resolved.
                if (i == 0 && codeLine.StartsWithLabel)
                {
                    i++;
                    continue;
                }

                if (token.Type == TokenTypes.Label)
                {
                    label = target.GetLabel(token.Text, codeLine.GlobalLineNumber);
                    if (label != null)
                    {
                        valueNumber = label.Value;
                    }
                    else
                    {
                        // In pass 1 the placeholder lets sizing continue and UndefinedLabelFound
                        // marks the line. In pass 2 every label should exist, so the method stops
                        // with an error at the first unresolved one.
                        this.UndefinedLabelFound = true;
                        valueNumber = 0;
                        isUndefined = true;
                        if (Mode == ParserModes.Pass2)
                        {
                            codeLine.ParserError = ParserErrorTypes.InvalidToken;
                            codeLine.ParserErrorText = string.Format("The label \"{0}\" is not defined.", token.Text);
                            return false;
                        }
                    }

                    // The token's type changes, so the line's pattern checks later see a Number
                    // wherever a label reference was written.
                    token.Type = TokenTypes.Number;
                    token.NumberType = NumberTypes.Decimal;
                    token.NumberValue = valueNumber;
                    token.Text = valueNumber.ToString();
                    token.UndefinedValue = isUndefined;
                }

                i++;
            }

            return true;
        }

        #endregion





        #region Error handling

        /// <summary>
        /// Sets the format error.
        /// </summary>
        /// <param name="text">Error text</param>
        private void SetFormatError(string text)
        {
            codeLine.ParserError = ParserErrorTypes.InvalidSyntax;
            codeLine.ParserErrorText = text;
        }


        /// <summary>
        /// Sets the directive format error.
        /// </summary>
        private void SetDirectiveFormatError()
        {
            this.SetFormatError("Unsupported format of parameters.");
        }


        /// <summary>
        /// Sets the mnemonic format error.
        /// </summary>
        private void SetMnemonicFormatError()
        {
            this.SetFormatError("Unsupported instruction addressing type.");
        }


        /// <summary>
        /// Sets the out of memory error.
        /// </summary>
        private void SetOutOfMemoryError()
        {
            codeLine.ParserError = ParserErrorTypes.OutOfMemory;
            codeLine.ParserErrorText = "Out of memory on the target architecture.";
        }


        /// <summary>
        /// Checks for undefined labels.
        /// </summary>
        /// <returns>True, if an undefined label exists</returns>
        private bool CheckForUndefinedLabel()
        {
            // Used by directives whose effect depends on the operand value at once, such as .org,
            // .equ, .if and .storage. A placeholder 0 from pass 1 would give a wrong result.
            if (this.UndefinedLabelFound == true)
            {
                this.SetFormatError("The value label(s) must be defined before this code line.");
                return true;
            }
            return false;
        }


        /// <summary>
        /// Checks the memory size limit.
        /// </summary>
        /// <param name="memorySizeKB">Requested memory size</param>
        /// <returns>True, if the requested memory size is within limits</returns>
        private bool CheckMemorySizeLimit(int memorySizeKB)
        {
            bool isWithinLimit = true;

            // The range is 1 KB up to the target's MaxMemorySizeKB. The message shows the limit in
            // MB, so a limit of 65536 KB reads as 64 MB, using integer division.
            if (memorySizeKB < 1)
            {
                this.SetFormatError("The requested memory size is too low, must be at least 1 KB.");
                isWithinLimit = false;
            }
            else if (memorySizeKB > target.MaxMemorySizeKB)
            {
                // Integer division means a limit that is not a multiple of 1024 KB is shown
                // rounded down.
                this.SetFormatError(string.Format("The requested memory size is too high, over {0} MB.", target.MaxMemorySizeKB / 1024));
                isWithinLimit = false;
            }

            return isWithinLimit;
        }


        /// <summary>
        /// Checks the parser depth limit.
        /// </summary>
        /// <param name="depth">Current depth</param>
        /// <param name="codeLine">Current code line</param>
        private void CheckDepthLimit(int depth, CodeLine codeLine)
        {
            // The check runs before each line is parsed. Both deep nesting and a self-calling
            // macro raise depth, so either stops here.
            if (depth >= 500)
            {
                codeLine.ParserError = ParserErrorTypes.InvalidSyntax;
                codeLine.ParserErrorText = "Endless loop or excessively deep code nesting detected, terminated.";
                throw new ParserException(codeLine);
            }
        }

        #endregion



        #region Directives

        /// <summary>
        /// Parses the code line containing a directive.
        /// </summary>
        private void ParseDirective()
        {
            // An empty directive name leaves the line untouched and emits nothing.
            if (codeLine.DirectiveName.Length == 0)
            {
                return;
            }
            // Commas are removed before dispatch, so the handlers match patterns such as
            // Directive, Number, Number without separators. Macro-call lines do not come through
            // here, so their commas remain for argument splitting.
            codeLine.Tokens.RemoveToken(TokenTypes.Comma);

            // A directive name with no case here passes through silently. .include and .target are
            // not dispatched here; they are handled by the public methods further down.
            switch (codeLine.DirectiveName)
            {
                case ".org":
                    Directive_Org();
                    break;
                case ".equ":
                    Directive_Equ();
                    break;
                case ".var":
                    Directive_Var();
                    break;

                case ".align":
                    Directive_Align();
                    break;
                case ".storage":
                    Directive_Storage();
                    break;
                case ".segment":
                case ".code":
                case ".data":
                case ".bss":
                    Directive_Segment();
                    break;
                case ".closelabels":
                    Directive_CloseLabels();
                    break;
                case ".debug":
                    Directive_Debug();
                    break;
                case ".break":
                    Directive_Break();
                    break;

                case ".if":
                    Directive_If();
                    break;
                case ".endif":
                    Directive_EndIf();
                    break;
                case ".loop":
                    Directive_Loop();
                    break;
                case ".endloop":
                    Directive_EndLoop();
                    break;
                case ".while":
                    Directive_While();
                    break;
                case ".endwhile":
                    Directive_EndWhile();
                    break;

                case ".incbin":
                    Directive_IncBin();
                    break;
                case ".generate":
                    Directive_Generate();
                    break;
                case ".memory":
                    Directive_Memory();
                    break;
                case ".memorydump":
                    Directive_MemoryDump();
                    break;

                case ".byte":
                    Directive_Byte();
                    break;
                case ".word":
                    Directive_Word();
                    break;
                case ".lobyte":
                    Directive_LoHiByte(false);
                    break;
                case ".hibyte":
                    Directive_LoHiByte(true);
                    break;
                case ".text":
                    Directive_Text(false);
                    break;
                case ".stext":
                    Directive_Text(true);
                    break;
            }

        }


        /// <summary>
        /// Parses the origin directive.
        /// </summary>
        private void Directive_Org()
        {
            // .org needs a real address, so a line that still holds an undefined label does
            // nothing this pass.
            if (this.CheckForUndefinedLabel())
            {
                return;
            }

            if (codeLine.Tokens.IsMatchingPattern(TokenTypes.Directive, TokenTypes.Number))
            {
                // Moves the current address of the target. A label on the same line gets the new
                // address, not the one it had before the move.
                target.SetCurrentAddress(codeLine.Tokens[1].NumberValue);
                if (this.MainLabel != null)
                {
                    MainLabel.Value = codeLine.Tokens[1].NumberValue;
                }
            }
            else
            {
                SetDirectiveFormatError();
            }
        }


        /// <summary>
        /// Parses the equal directive.
        /// </summary>
        private void Directive_Equ()
        {
            if (this.CheckForUndefinedLabel())
            {
                return;
            }

            if (MainLabel != null && codeLine.Tokens.IsMatchingPattern(TokenTypes.Directive, TokenTypes.Number))
            {
                // The operand is already a single number, since the evaluator has reduced any
                // expression.
                MainLabel.Value = codeLine.Tokens[1].NumberValue;
                if (codeLine.Tokens[1].UndefinedValue)
                {
                    // A placeholder value is replaced by 256. In pass 1 a later line using this
                    // label sees 256, which fails the 0–255 test in
                    // IdentifyInstructionAddressingType and selects a 16-bit addressing form.
                    MainLabel.Value = 256;
                }
            }
            else
            {
                SetDirectiveFormatError();
            }
        }


        /// <summary>
        /// Parses the var directive.
        /// </summary>
        private void Directive_Var()
        {
            // .var uses the same assignment rule as .equ. The difference between the two is
            // enforced only in PrepareLabels.
            this.Directive_Equ();
        }


        /// <summary>
        /// Parses the align directive.
        /// </summary>
        private void Directive_Align()
        {
            if (this.CheckForUndefinedLabel())
            {
                return;
            }

            // Alignment is relative to the segment's memory address, so it cannot be computed
            // until that address has been set.
            if (target.GetCurrentSegment().AddressDefined == false)
            {
                // In pass 1 the line is emptied and skipped, so no padding is counted. In pass 2
                // the missing address is an error.
                if (Mode == ParserModes.Pass1)
                {
                    // No memory address defined yet, ignore
                    codeLine.Tokens.Clear();
                    return;
                }
                else
                {
                    SetFormatError("The starting memory address needs to be set in the current segment before .align is allowed to use.");
                    return;
                }
            }

            int align = 0;
            int orgAddress = 0;
            // 234 is the default padding byte when no second operand gives a fill value.
            byte space = 234;

            // The two-number form reads the alignment and then the fill byte, which
            // Utility.GetValueByte8 reduces to a byte.
            if (codeLine.Tokens.IsMatchingPattern(TokenTypes.Directive, TokenTypes.Number, TokenTypes.Number))
            {
                int tokenIndex = codeLine.Tokens.GetTokenIndex(TokenTypes.Number);
                align = codeLine.Tokens[tokenIndex].NumberValue;
                space = Utility.GetValueByte8(codeLine.Tokens[tokenIndex + 1].NumberValue);
            }
            else if (codeLine.Tokens.IsMatchingPattern(TokenTypes.Directive, TokenTypes.Number))
            {
                align = codeLine.Tokens.GetTokenByType(TokenTypes.Number).NumberValue;
            }
            else
            {
                SetDirectiveFormatError();
                return;
            }


            // Create the valid alignment list
            List<int> validAlignList = new List<int>();
            // The accepted values are 2, 4, 8 and so on, each strictly below the segment size in
            // bytes. For a 64 KB segment, 65536 bytes, the list ends at 32768. The value 1 is
            // never accepted.
            int maxSize = target.GetCurrentSegment().Memory.MemorySizeKB * 1024;
            double pow = 1;
            int powValue = 0;
            do
            {
                powValue = (int)Math.Pow(2, pow);
                if (powValue >= maxSize)
                {
                    break;
                }
                validAlignList.Add(powValue);
                pow++;
            }
            while (powValue < maxSize);

            if (validAlignList.Contains(align) == false)
            {
                SetFormatError("The memory alignment value must be the power of 2 (2, 4, 8, 16 etc) and less than the target memory size.");
                return;
            }


            // The start address is saved so the number of padding bytes written can be measured
            // afterwards.
            orgAddress = target.GetCurrentAddress();
            // Padding bytes are written one at a time until the address divides evenly. At address
            // 0x1003 with an alignment of 4, one byte is written, reaching 0x1004. An address
            // already aligned gets no padding.
            while (target.GetCurrentAddress() % align != 0)
            {
                if (target.SetByte(space) == false)
                {
                    SetOutOfMemoryError();
                    break;
                }
            }

            // Take the new applied size into account on relocatable labels
            if (target.HasRelocatableLabels(target.GetCurrentSegment()))
            {
                // Labels from the next global line onward in this segment are shifted by the
                // padding size.
                int newSize = target.GetCurrentAddress() - orgAddress;
                target.AdjustRelocatableLabels(target.GetCurrentSegment(), codeLine.GlobalLineNumber + 1, newSize);
            }
        }


        /// <summary>
        /// Parses the storage directive.
        /// </summary>
        private void Directive_Storage()
        {
            if (this.CheckForUndefinedLabel())
            {
                return;
            }

            int zeroCount = 0;
            byte fillValue = 0;

            // .storage takes a byte count and an optional fill value. Only the low byte of the
            // fill is used, and the default fill is 0.
            if (codeLine.Tokens.IsMatchingPattern(TokenTypes.Directive, TokenTypes.Number, TokenTypes.Number))
            {
                zeroCount = codeLine.Tokens[1].NumberValue;
                fillValue = Utility.GetLowByte(codeLine.Tokens[2].NumberValue);
            }
            else if (codeLine.Tokens.IsMatchingPattern(TokenTypes.Directive, TokenTypes.Number))
            {
                zeroCount = codeLine.Tokens[1].NumberValue;
            }
            else
            {
                this.SetDirectiveFormatError();
                return;
            }

            // A count of 0 or below writes nothing and is not reported as an error. Writing stops
            // at the first byte that does not fit.
            if (zeroCount > 0)
            {
                for (int i = 0; i != zeroCount; i++)
                {
                    if (target.SetByte(fillValue) == false)
                    {
                        SetOutOfMemoryError();
                        break;
                    }
                }
            }
        }


        /// <summary>
        /// Parses the segment directive.
        /// </summary>
        private void Directive_Segment()
        {
            // A segment switch has no address of its own to give, so a label on this line is
            // rejected.
            if (MainLabel != null)
            {
                this.SetFormatError("Label can't be defined for this directive.");
                return;
            }
            if (this.CheckForUndefinedLabel())
            {
                return;
            }

            string directiveName = codeLine.DirectiveName;
            string name = "";
            int memoryAddress = -1;
            // Defaults used by the name-only form: no fixed address, shown as -1, and the target's
            // overall memory size.
            int memorySizeKB = target.MemorySizeKB;
            bool canBeRedefined = false;

            // .code, .data and .bss only select the segments named Code, Data and BSS. They never
            // create them, so selecting one that does not exist fails below.
            switch (directiveName)
            {
                case ".code":
                    name = "Code";
                    break;

                case ".data":
                    name = "Data";
                    break;

                case ".bss":
                    name = "BSS";
                    break;

                default:
                    // The forms are .segment "name", .segment "name" address, and .segment "name"
                    // address sizeKB. Giving an address marks the line as a definition that may
                    // not repeat.
                    if (codeLine.Tokens.IsMatchingPattern(TokenTypes.Directive, TokenTypes.QuoteDouble, TokenTypes.Number, TokenTypes.Number))
                    {
                        name = codeLine.Tokens[1].Text.Trim();
                        memoryAddress = codeLine.Tokens[2].NumberValue;
                        memorySizeKB = codeLine.Tokens[3].NumberValue;
                        canBeRedefined = true;
                    }
                    else if (codeLine.Tokens.IsMatchingPattern(TokenTypes.Directive, TokenTypes.QuoteDouble, TokenTypes.Number))
                    {
                        name = codeLine.Tokens[1].Text.Trim();
                        memoryAddress = codeLine.Tokens[2].NumberValue;
                        canBeRedefined = true;
                    }
                    // A plain name is a selection that also creates the segment in pass 1 if it is
                    // missing. Because it sets canBeRedefined false, it can be used any number of
                    // times.
                    if (codeLine.Tokens.IsMatchingPattern(TokenTypes.Directive, TokenTypes.QuoteDouble))
                    {
                        name = codeLine.Tokens[1].Text.Trim();
                    }

                    // An empty or whitespace name, or a token pattern matching none of the forms,
                    // is rejected.
                    if (name.Length == 0)
                    {
                        SetDirectiveFormatError();
                        return;
                    }
                    // All negative addresses are normalised to -1, the same value used for a
                    // segment created without an address.
                    if (memoryAddress < 0)
                    {
                        memoryAddress = -1;
                    }


                    // Define (first time)
                    if (this.Mode == ParserModes.Pass1)
                    {
                        // Segments are created only in pass 1. Pass 2 reaches the selection step
                        // with the segments already in place.
                        bool exists = target.SegmentExists(name);

                        // Can't redefine
                        if (canBeRedefined & exists)
                        {
                            SetFormatError("The segment already exists, can't be redefined.");
                            return;
                        }

                        // Create segment if it doesn't exist yet
                        if (exists == false)
                        {
                            // The size limit is checked only when a segment is about to be
                            // created.
                            if (CheckMemorySizeLimit(memorySizeKB) == false)
                            {
                                return;
                            }
                            // After creation the new segment is selected, just as an existing one
                            // would be.
                            target.CreateSegment(name, memoryAddress, memorySizeKB);
                        }

                        // Can't redefine
                        else if (canBeRedefined)
                        {
                            SetFormatError("The segment already exists, can't be redefined.");
                            return;
                        }
                    }
                    break;
            }

            // Select
            if (target.SetCurrentSegment(name) == false)
            {
                // Also reached in pass 2 when pass 1 did not create the named segment.
                SetFormatError("The selected segment doesn't exist.");
                return;
            }
        }


        /// <summary>
        /// Parses the close labels directive.
        /// </summary>
        private void Directive_CloseLabels()
        {
            if (MainLabel != null)
            {
                this.SetFormatError("Label can't be defined for this directive.");
                return;
            }

            // The directive takes no operands. Closing labels here has the same effect as the
            // closing done at a macro call or .endfunction.
            if (codeLine.Tokens.IsMatchingPattern(TokenTypes.Directive))
            {
                target.CloseLocalLabels(codeLine.GlobalLineNumber, true);
            }
            else
            {
                SetDirectiveFormatError();
            }
        }


        /// <summary>
        /// Parses the debug directive.
        /// </summary>
        private void Directive_Debug()
        {
            // Output is produced only in pass 2, so each message appears once even though every
            // line is parsed twice.
            if (Mode == ParserModes.Pass1)
            {
                return;
            }

            // The message is built from the tokens after label replacement and evaluation, so it
            // shows values rather than label names.
            string text = "";
            foreach (Token token in codeLine.TokenList)
            {
                if (token.Type != TokenTypes.Directive)
                {
                    text += token.GetText();
                }
            }
            // Uses the source line number, not the global one, so the message points at the line
            // as written even inside a loop.
            Console.WriteLine(string.Format("[Line {0}] {1}", codeLine.LineNumber, text.Trim()));
        }


        /// <summary>
        /// Parses the break directive.
        /// </summary>
        private void Directive_Break()
        {
            if (this.Mode == ParserModes.Pass1)
            {
                return;
            }

            string name = "";

            // The name is optional. Without a quoted string the breakpoint is added with an empty
            // name.
            if (codeLine.Tokens.IsMatchingPattern(TokenTypes.Directive, TokenTypes.QuoteDouble))
            {
                name = codeLine.Tokens.GetTokenByType(TokenTypes.QuoteDouble).Text.Trim();
            }

            // Added only in pass 2, so each breakpoint line adds once per assembly.
            target.AddBreakpoint(name);
        }


        /// <summary>
        /// Parses the if directive.
        /// </summary>
        private void Directive_If()
        {
            if (this.CheckForUndefinedLabel())
            {
                return;
            }

            // Only a value of exactly 1 counts as true. A result of 0, 2 or -1 leaves IfTrue false
            // and the block is skipped.
            if (codeLine.Tokens.IsMatchingPattern(TokenTypes.Directive, TokenTypes.Number))
            {
                int ifValue = codeLine.Tokens[1].NumberValue;
                if (ifValue == 1)
                {
                    IfTrue = true;
                }
            }
            else
            {
                SetDirectiveFormatError();
                return;
            }
        }


        /// <summary>
        /// Parses the endif directive.
        /// </summary>
        private void Directive_EndIf()
        {
            // Only checks the format. Ending the block is done in Parse, which checks the
            // directive name after ParserFlow.
            if (codeLine.Tokens.IsMatchingPattern(TokenTypes.Directive) == false)
            {
                SetDirectiveFormatError();
            }
        }


        /// <summary>
        /// Parses the loop directive.
        /// </summary>
        private void Directive_Loop()
        {
            if (this.CheckForUndefinedLabel())
            {
                return;
            }

            if (codeLine.Tokens.IsMatchingPattern(TokenTypes.Directive, TokenTypes.Number))
            {
                int loopCount = codeLine.Tokens[1].NumberValue;
                // The count is stored before validation. A value below 1 also sets an error, so
                // Parse throws before the stored count is used.
                LoopCount = loopCount;
                if (loopCount < 1)
                {
                    SetFormatError("Invalid loop count.");
                    return;
                }
            }
            else
            {
                SetDirectiveFormatError();
                return;
            }
        }


        /// <summary>
        /// Parses the endloop directive.
        /// </summary>
        private void Directive_EndLoop()
        {
            if (codeLine.Tokens.IsMatchingPattern(TokenTypes.Directive) == false)
            {
                SetDirectiveFormatError();
            }
        }


        /// <summary>
        /// Parses the while directive.
        /// </summary>
        private void Directive_While()
        {
            if (this.CheckForUndefinedLabel())
            {
                return;
            }

            // As with .if, only a value of exactly 1 starts or continues the loop.
            if (codeLine.Tokens.IsMatchingPattern(TokenTypes.Directive, TokenTypes.Number))
            {
                int whileValue = codeLine.Tokens[1].NumberValue;
                if (whileValue == 1)
                {
                    WhileTrue = true;
                }
            }
            else
            {
                SetDirectiveFormatError();
                return;
            }
        }


        /// <summary>
        /// Parses the endwhile directive.
        /// </summary>
        private void Directive_EndWhile()
        {
            if (codeLine.Tokens.IsMatchingPattern(TokenTypes.Directive) == false)
            {
                SetDirectiveFormatError();
            }
        }


        /// <summary>
        /// Parses the include binary directive.
        /// </summary>
        private void Directive_IncBin()
        {
            // The quoted filename may appear anywhere on the line. The pattern checks below then
            // require it directly after the directive, so tokenIndex is 1 in every accepted form.
            int tokenIndex = codeLine.Tokens.GetTokenIndex(TokenTypes.QuoteDouble);
            if (tokenIndex < 0)
            {
                codeLine.ParserError = ParserErrorTypes.InvalidSyntax;
                codeLine.ParserErrorText = "Filename is missing.";
                return;
            }

            bool autoAddress = false;
            int offset = 0;
            int length = 0;
            // The text is used as written, without trimming, and is handed to target.Load
            // unchanged.
            string filename = codeLine.Tokens[tokenIndex].Text;

            // The accepted forms are: file only; file and offset; file, offset and length; or file
            // with the Auto keyword. Auto sets autoAddress and leaves offset and length at 0.
            if (codeLine.Tokens.IsMatchingPattern(TokenTypes.Directive, TokenTypes.QuoteDouble, TokenTypes.Number, TokenTypes.Number))
            {
                offset = codeLine.Tokens[tokenIndex + 1].NumberValue;
                length = codeLine.Tokens[tokenIndex + 2].NumberValue;
            }
            else if (codeLine.Tokens.IsMatchingPattern(TokenTypes.Directive, TokenTypes.QuoteDouble, TokenTypes.Number))
            {
                offset = codeLine.Tokens[tokenIndex + 1].NumberValue;
            }
            else if (codeLine.Tokens.IsMatchingPattern(TokenTypes.Directive, TokenTypes.QuoteDouble, TokenTypes.Auto))
            {
                autoAddress = true;
            }
            else if (codeLine.Tokens.IsMatchingPattern(TokenTypes.Directive, TokenTypes.QuoteDouble) == false)
            {
                SetDirectiveFormatError();
                return;
            }


            // Load into the memory
            if (target.Load(filename, autoAddress, offset, length) == 0)
            {
                // The loader's return value is used as a byte count, so a result of 0, including
                // an empty file, is treated as a failed load.
                codeLine.ParserError = ParserErrorTypes.InvalidFile;
                codeLine.ParserErrorText = "The file could not be loaded into the target memory.";
                return;
            }
        }


        /// <summary>
        /// Parses the data generator directive.
        /// </summary>
        private void Directive_Generate()
        {
            if (this.CheckForUndefinedLabel())
            {
                return;
            }


            string mode = "";

            // Find the mode
            int tokenIndex = codeLine.Tokens.GetTokenIndex(TokenTypes.Directive) + 1;
            // The first operand must be a quoted mode name. Case and surrounding spaces are
            // ignored.
            if (codeLine.Tokens.GetTokenType(tokenIndex) != TokenTypes.QuoteDouble)
            {
                this.SetDirectiveFormatError();
                return;
            }
            mode = codeLine.Tokens[tokenIndex].Text.ToLowerInvariant().Trim();


            // Collect the wave parameters as numbers
            List<int> numbers = new List<int>();
            // All number tokens after the mode are collected in order. Any other tokens in between
            // are ignored, so the parameter count is checked only by the generator.
            while (true)
            {
                tokenIndex++;
                Token token = codeLine.Tokens.GetToken(tokenIndex);
                if (token == null)
                {
                    break;
                }

                if (token.Type == TokenTypes.Number)
                {
                    numbers.Add(token.NumberValue);
                }
            }


            // The names sinwave, coswave and bouncewave select a generator. An unknown mode leaves
            // the list empty.
            DataGenerator generator = new DataGenerator();
            List<byte> values = new List<byte>();

            // Generate
            if (mode == "sinwave")
            {
                values = generator.SinWave(numbers);
            }
            else if (mode == "coswave")
            {
                values = generator.CosWave(numbers);
            }
            else if (mode == "bouncewave")
            {
                values = generator.BounceWave(numbers);
            }

            // An empty result, whether from an unknown mode or from parameters the generator did
            // not accept, is reported as a format error.
            if (values.Count == 0)
            {
                SetDirectiveFormatError();
                return;
            }


            // Add to target memory
            if (target.SetBytes(values) == false)
            {
                // The generated bytes are written as one block at the current address.
                SetOutOfMemoryError();
                return;
            }
        }


        /// <summary>
        /// Parses the memory directive.
        /// </summary>
        private void Directive_Memory()
        {
            // Same mode and number collection as .generate, but the operation works on the current
            // segment's memory and does not emit bytes at the current address.
            if (MainLabel != null)
            {
                this.SetFormatError("Label can't be defined for this directive.");
                return;
            }
            if (this.CheckForUndefinedLabel())
            {
                return;
            }

            string mode = "";

            // Find the mode
            int tokenIndex = codeLine.Tokens.GetTokenIndex(TokenTypes.Directive) + 1;
            if (codeLine.Tokens.GetTokenType(tokenIndex) != TokenTypes.QuoteDouble)
            {
                this.SetDirectiveFormatError();
                return;
            }
            mode = codeLine.Tokens[tokenIndex].Text.ToLowerInvariant().Trim();


            // Collect the parameters as numbers
            List<int> numbers = new List<int>();
            while (true)
            {
                tokenIndex++;
                Token token = codeLine.Tokens.GetToken(tokenIndex);
                if (token == null)
                {
                    break;
                }

                if (token.Type == TokenTypes.Number)
                {
                    numbers.Add(token.NumberValue);
                }
            }


            // Memory handling
            switch (mode)
            {
                // Several modes have two spellings, such as sub and subtract, or eor and xor. The
                // mode string is passed on as written, so ModifyBytes receives the alias itself.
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
                    // ModifyBytes reports failure by returning 0.
                    if (target.GetCurrentSegment().Memory.ModifyBytes(mode, numbers) == 0)
                    {
                        SetFormatError("The memory operation failed, possibly ran out of memory.");
                    }
                    break;

                // "save" is accepted as a mode but does nothing in this handler.
                case "save":
                    break;

                default:
                    SetFormatError("Unknown mode for the .memory directive.");
                    break;
            }
        }


        /// <summary>
        /// Parses the memory dump directive
        /// </summary>
        private void Directive_MemoryDump()
        {
            // The format is .memorydump "file" offset length with an optional fourth number. Any
            // fourth value above 0 selects a binary file; otherwise the bytes are written as text.
            if (MainLabel != null)
            {
                this.SetFormatError("Label can't be defined for this directive.");
                return;
            }
            if (this.CheckForUndefinedLabel())
            {
                return;
            }


            string filename = "";
            int offset = 0;
            int length = 0;
            bool binary = false;

            if (codeLine.Tokens.IsMatchingPattern(TokenTypes.Directive, TokenTypes.QuoteDouble, TokenTypes.Number, TokenTypes.Number, TokenTypes.Number))
            {
                filename = codeLine.Tokens[1].Text.Trim();
                offset = codeLine.Tokens[2].NumberValue;
                length = codeLine.Tokens[3].NumberValue;
                if (codeLine.Tokens[4].NumberValue > 0)
                {
                    binary = true;
                }
            }
            else if (codeLine.Tokens.IsMatchingPattern(TokenTypes.Directive, TokenTypes.QuoteDouble, TokenTypes.Number, TokenTypes.Number))
            {
                filename = codeLine.Tokens[1].Text.Trim();
                offset = codeLine.Tokens[2].NumberValue;
                length = codeLine.Tokens[3].NumberValue;
            }
            else
            {
                this.SetDirectiveFormatError();
                return;
            }


            // The plain | operator evaluates all three conditions. The offset must be 0 or more
            // and the length at least 1.
            if (filename.Length == 0 | offset < 0 | length <= 0)
            {
                this.SetDirectiveFormatError();
                return;
            }


            // Both passes validate the line, but the file is written only in pass 2, after all
            // labels and the memory contents have been resolved.
            if (this.Mode == ParserModes.Pass2)
            {
                // Get bytes from current memory
                List<byte> values = target.GetBytes(offset, length);
                // A leading separator is stripped first, so "/out.bin" counts as relative and is
                // placed under the input directory.
                string pathOrFilename = FileHandler.RemoveSeparatorFromFront(filename);
                if (FileHandler.IsFullPath(pathOrFilename) == false)
                {
                    pathOrFilename = Path.Combine(settings.InputDirectory, pathOrFilename);
                }

                // Save to a binary file
                if (binary)
                {
                    // Binary output writes the raw bytes.
                    FileHandler.SaveBytes(pathOrFilename, values);
                }
                // Save to an text file
                else
                {
                    // Text output renders the bytes as directives, with the offset passed along,
                    // and saves them as ASCII. Only this text path checks whether the save worked.
                    Converter converter = new Converter(new Settings());
                    string text = converter.BytesToDirectives(values, offset);
                    if (FileHandler.SaveText(pathOrFilename, text, Encoding.ASCII) == false)
                    {
                        SetFormatError(string.Format("The file \"{0}\" could not be created.", pathOrFilename));
                    }
                }
                values.Clear();
            }
        }


        /// <summary>
        /// Parses the byte directive.
        /// </summary>
        private void Directive_Byte()
        {
            // Writes operands in order. The first invalid one stops the line with an error, and
            // bytes already written for earlier operands stay written.
            foreach (Token token in codeLine.TokenList)
            {
                if (token.Type != TokenTypes.Directive)
                {
                    if (token.Type == TokenTypes.Number)
                    {
                        // A number must fit in one unsigned byte, 0 to 255, so a negative value is
                        // an error and is not wrapped.
                        if (token.NumberValue >= 0 && token.NumberValue < 256)
                        {
                            if (target.SetByte((byte)token.NumberValue) == false)
                            {
                                SetOutOfMemoryError();
                                break;
                            }
                        }
                        else
                        {
                            SetDirectiveFormatError();
                            break;
                        }
                    }
                    else if (token.Type == TokenTypes.QuoteSingle || token.Type == TokenTypes.QuoteDouble)
                    {
                        // A quoted string is written as its ASCII bytes with no terminator.
                        if (target.SetBytes(GetStringBytes(token.Text, false)) == false)
                        {
                            SetOutOfMemoryError();
                            break;
                        }
                    }
                    else
                    {
                        // Any other token is rejected, including a placeholder number, which is
                        // still a Number token and is therefore range-checked instead.
                        SetDirectiveFormatError();
                        break;
                    }
                }
            }
        }


        /// <summary>
        /// Parses the word directive.
        /// </summary>
        private void Directive_Word()
        {
            foreach (Token token in codeLine.TokenList)
            {
                if (token.Type != TokenTypes.Directive)
                {
                    if (token.Type == TokenTypes.Number)
                    {
                        // Each number must fit in 16 bits, 0 to 65535. Strings are not accepted
                        // here.
                        if (token.NumberValue >= 0 && token.NumberValue < 65536)
                        {
                            // Byte order comes from the CPU's Endianness setting rather than being
                            // fixed.
                            if (target.SetBytes(Utility.GetValueBytes16(token.NumberValue, target.GetCpu().Endianness)) == false)
                            {
                                SetOutOfMemoryError();
                                break;
                            }
                        }
                        else
                        {
                            SetDirectiveFormatError();
                            break;
                        }
                    }
                    else
                    {
                        SetDirectiveFormatError();
                        break;
                    }
                }
            }
        }


        /// <summary>
        /// Parses the lobyte/hibyte directive.
        /// </summary>
        /// <param name="highByte">True, if hi byte is selected</param>
        private void Directive_LoHiByte(bool highByte)
        {
            foreach (Token token in codeLine.TokenList)
            {
                if (token.Type != TokenTypes.Directive)
                {
                    if (token.Type == TokenTypes.Number)
                    {
                        // The value is limited to 16 bits, and one byte of it is emitted per
                        // operand.
                        if (token.NumberValue >= 0 && token.NumberValue < 65536)
                        {
                            // The low byte is taken by default and replaced by the high byte when
                            // .hibyte selected it.
                            byte value = Utility.GetLowByte(token.NumberValue);
                            if (highByte)
                            {
                                value = Utility.GetHighByte(token.NumberValue);
                            }

                            if (target.SetByte(value) == false)
                            {
                                SetOutOfMemoryError();
                                break;
                            }
                        }
                        else
                        {
                            SetDirectiveFormatError();
                            break;
                        }
                    }
                    else
                    {
                        SetDirectiveFormatError();
                        break;
                    }
                }
            }
        }


        /// <summary>
        /// Parses the text/stext directive.
        /// </summary>
        /// <param name="scrollTextMode">True, if scroll text mode is selected</param>
        private void Directive_Text(bool scrollTextMode)
        {
            foreach (Token token in codeLine.TokenList)
            {
                if (token.Type != TokenTypes.Directive)
                {
                    // Only quoted strings are accepted. Scroll-text mode remaps characters in
                    // GetStringBytes.
                    if (token.Type == TokenTypes.QuoteSingle || token.Type == TokenTypes.QuoteDouble)
                    {
                        if (target.SetBytes(GetStringBytes(token.Text, scrollTextMode)) == false)
                        {
                            SetOutOfMemoryError();
                            break;
                        }
                    }
                    else
                    {
                        SetDirectiveFormatError();
                        break;
                    }
                }
            }
        }


        /// <summary>
        /// Parses the include directive.
        /// </summary>
        /// <param name="codeLineObject">Code line witn the directive</param>
        /// <returns>Filename for the included file</returns>
        public string Directive_Include(CodeLine codeLineObject)
        {
            string filename = "";

            // The caller's line is cloned so this check does not change it. Only an error is
            // copied back.
            this.codeLine = codeLineObject.Clone();
            codeLine.Tokens.RemoveToken(TokenTypes.Comment);
            // A leading label is dropped without being defined, since the include line produces no
            // address of its own.
            if (codeLine.StartsWithLabel)
            {
                codeLine.Tokens.RemoveToken(0);
            }

            // Requires exactly .include "file". An empty return value means no file, and in that
            // case the caller's line carries the error.
            if (codeLine.DirectiveName == ".include" && codeLine.Tokens.IsMatchingPattern(TokenTypes.Directive, TokenTypes.QuoteDouble))
            {
                filename = codeLine.Tokens[1].Text.Trim();
                if (filename.Length == 0)
                {
                    SetFormatError("Invalid filename.");
                }
            }
            else
            {
                SetDirectiveFormatError();
            }

            // Read parser errors
            if (codeLine.HasParserError)
            {
                codeLineObject.ParserError = codeLine.ParserError;
                codeLineObject.ParserErrorText = codeLine.ParserErrorText;
            }

            return filename;
        }


        /// <summary>
        /// Parses the target directive.
        /// </summary>
        /// <param name="codeLineObject">Code line witn the directive</param>
        public void Directive_Target(CodeLine codeLineObject)
        {
            // Works on a clone like Directive_Include, but errors are left on the clone and not
            // copied to the caller's line.
            this.codeLine = codeLineObject.Clone();
            codeLine.Tokens.RemoveToken(TokenTypes.Comment);
            // Commas are removed here because this line does not pass through ParseDirective.
            codeLine.Tokens.RemoveToken(TokenTypes.Comma);

            if (this.CheckForUndefinedLabel())
            {
                return;
            }

            // The format is .target "cpu" sizeKB. The CPU name is resolved through Cpu.GetType,
            // and a name it does not know yields None.
            if (codeLine.Tokens.IsMatchingPattern(TokenTypes.Directive, TokenTypes.QuoteDouble, TokenTypes.Number))
            {
                CpuTypes cpuType = Cpu.GetType(codeLine.Tokens[1].Text);
                int memorySizeKB = codeLine.Tokens[2].NumberValue;
                if (cpuType == CpuTypes.None)
                {
                    SetFormatError("Unknown CPU type. Try \"6502\" or similar.");
                    return;
                }
                // The same 1 KB to MaxMemorySizeKB range applies as for segment sizes.
                if (CheckMemorySizeLimit(memorySizeKB) == false)
                {
                    return;
                }

                // A false result from SetTarget means the target refused the change at this point
                // in the assembly.
                if (target.SetTarget(cpuType, memorySizeKB, true) == false)
                {
                    SetFormatError("The target CPU and Memory can't be changed at this point.");
                    return;
                }
            }
            else
            {
                SetDirectiveFormatError();
                return;
            }
        }


        /// <summary>
        /// Gets a list of text converted to bytes.
        /// </summary>
        /// <param name="text">Original text</param>
        /// <param name="scrollTextMode">True, if scroll text mode is to be used</param>
        /// <returns>List of bytes</returns>
        private List<byte> GetStringBytes(string text, bool scrollTextMode)
        {
            // Converts text to ASCII bytes, one per character. Encoding.ASCII replaces characters
            // outside 0–127 with '?'.
            List<byte> bytes = new List<byte>();

            if (scrollTextMode)
            {
                // In scroll-text mode the text is lower-cased first, so letters fall in 97–122 and
                // are remapped below.
                text = text.ToLowerInvariant();
            }

            foreach (byte value in Encoding.ASCII.GetBytes(text))
            {
                byte newValue = value;
                if (scrollTextMode)
                {
                    // In scroll-text mode the bytes 32 to 63 (space, digits and punctuation) are
                    // kept.
                    if (newValue < 32 || newValue >= 64)
                    {
                        if (newValue >= 96 && newValue < 128)
                        {
                            // Bytes 96 to 127 are moved down by 96. In "Hi!", after lower-casing,
                            // 'h' (104) becomes 8, 'i' (105) becomes 9, and '!' (33) stays 33.
                            newValue = Convert.ToByte(newValue - 96);
                        }
                        else
                        {
                            // Everything else becomes 32, a space. This includes control
                            // characters and '@' (64), which lower-casing does not move into
                            // another range.
                            newValue = 32;
                        }
                    }
                }
                bytes.Add(newValue);
            }

            return bytes;
        }
        #endregion




        #region Instruction parsing

        /// <summary>
        /// Parses the code line containing a mnemonic instruction.
        /// </summary>
        private void ParseInstruction()
        {
            // A line routed here without a mnemonic token emits nothing and raises no error.
            string mnemonic = codeLine.Tokens.GetTokenByType(TokenTypes.Mnemonic)?.Text ?? "";
            if (mnemonic.Length == 0)
            {
                return;
            }
            // In pass 2 any label still undefined makes the whole instruction an error, whatever
            // its addressing form.
            if (this.Mode == ParserModes.Pass2 && this.UndefinedLabelFound)
            {
                SetFormatError("Undefined label(s) found.");
                return;
            }


            Instruction instruction = null;
            // The addressing form comes from the token pattern and the size of the operand. The
            // instruction is then looked up as a mnemonic and form pair.
            AddressingTypes type = this.IdentifyInstructionAddressingType();


            // An Unknown form skips the lookup, so instruction stays null and the line gets an
            // unsupported-addressing error.
            if (type != AddressingTypes.Unknown)
            {
                instruction = target.GetCpuInstruction(mnemonic, type);

                // If none found, try relative instead of a16 type
                if (instruction == null && type == AddressingTypes.A16)
                {
                    // A branch to an address of 256 or more is classified as A16. When the
                    // mnemonic has no A16 form, the relative form is tried instead.
                    instruction = target.GetCpuInstruction(mnemonic, AddressingTypes.Rel8);
                }
            }


            if (instruction != null)
            {
                // The instruction's own form is used from here on, because the Rel8 fallback may
                // have changed it.
                type = instruction.AddressingType;
                // The first number on the line is the main operand, or 0 if there is none.
                int value8 = codeLine.Tokens.GetTokenByType(TokenTypes.Number)?.NumberValue ?? 0;
                int value16 = 0;
                // A8Rel8 has two operands: the first number is an 8-bit address and the second is
                // a branch target.
                if (type == AddressingTypes.A8Rel8)
                {
                    value8 = Utility.GetValueByte8(value8);
                    if (this.Mode == ParserModes.Pass2)
                    {
                        int number = 0;
                        // Finds the second Number token on the line, which is the branch target.
                        foreach (Token token in codeLine.Tokens.Items)
                        {
                            if (token.Type == TokenTypes.Number)
                            {
                                if (number == 1)
                                {
                                    value16 = token.NumberValue;
                                    break;
                                }
                                number++;
                            }
                        }
                        // The offset is measured from the end of this 3-byte instruction. At
                        // 0x1000 with a target of 0x1010, the result is 0x1010 - 0x1003 = 13.
                        int orgValue = target.GetCurrentAddress() + 3;
                        int relativeAddress = value16 - orgValue;
                        // An offset must fit a signed byte, -128 to 127. Anything outside is an
                        // error instead of an incorrect encoding.
                        if (relativeAddress < -128 || relativeAddress > 127)
                        {
                            codeLine.ParserError = ParserErrorTypes.InvalidSyntax;
                            codeLine.ParserErrorText = "Branching too far, the relative address is out of reach.";
                            return;
                        }
                        // The signed offset is stored as a byte through Utility.GetValueByte8.
                        value16 = Utility.GetValueByte8(relativeAddress);
                    }
                    else
                    {
                        value16 = 0;
                    }
                }
                // In pass 1 targets may be unknown, so a 0 placeholder is emitted. The instruction
                // size stays correct because it depends only on the form.
                if (type == AddressingTypes.Rel8)
                {
                    if (this.Mode == ParserModes.Pass2)
                    {
                        // The offset is measured from the end of this 2-byte instruction. At
                        // 0x1000 with a target of 0x0FF0, the result is 0x0FF0 - 0x1002 = -18.
                        int orgValue = target.GetCurrentAddress() + 2;
                        int relativeAddress = value8 - orgValue;
                        if (relativeAddress < -128 || relativeAddress > 127)
                        {
                            codeLine.ParserError = ParserErrorTypes.InvalidSyntax;
                            codeLine.ParserErrorText = "Branching too far, the relative address is out of reach.";
                            return;
                        }
                        // value8 is replaced by the encoded offset, which is then written as the
                        // single operand byte.
                        value8 = Utility.GetValueByte8(relativeAddress);
                    }
                    else
                    {
                        // In pass 1 a placeholder 0 is emitted, keeping the byte count of the
                        // line.
                        value8 = 0;
                    }
                }

                // Emits the opcode and operands at the current address. value16 is used only by
                // forms that need a second operand value.
                if (target.SetInstructionBytes(instruction, value8, value16) == false)
                {
                    codeLine.ParserError = ParserErrorTypes.OutOfMemory;
                    codeLine.ParserErrorText = "Out of memory on the target architecture.";
                    return;
                }
            }
            else
            {
                SetMnemonicFormatError();
                return;
            }
        }


        /// <summary>
        /// Identifies the addressing type of the instruction.
        /// </summary>
        /// <returns>Addressing type</returns>
        private AddressingTypes IdentifyInstructionAddressingType()
        {
            AddressingTypes type = AddressingTypes.Unknown;

            // Only the first Number token is used to decide the operand size.
            Token numberToken = codeLine.Tokens.GetTokenByType(TokenTypes.Number);
            // An undefined label anywhere on the line marks the operand as undefined, even if the
            // first number is a real value.
            bool isUndefined = this.UndefinedLabelFound;
            if (numberToken?.UndefinedValue == true)
            {
                isUndefined = true;
            }

            // 8-bit -value only
            bool is8bitValue = false;
            // An 8-bit value must be defined and between 0 and 255. Undefined values are treated
            // as large, so in pass 1 the 16-bit form is chosen and the instruction is sized for
            // the wider operand.
            if (!isUndefined && numberToken != null && numberToken.NumberValue >= 0 && numberToken.NumberValue < 256)
            {
                is8bitValue = true;
            }

            // Only M6502, W65C02 and W65SC02 are handled. Any other CPU type returns Unknown, and
            // ParseInstruction then reports an unsupported addressing type.
            switch (target.CpuType)
            {
                // MOS 6502
                case CpuTypes.M6502:
                    type = IdentifyAddressingType_MOS6502(is8bitValue, isUndefined);
                    break;

                // MOS 65C02, WDC 65C02
                case CpuTypes.W65C02:
                // Both 65C02 variants share one decoder.
                case CpuTypes.W65SC02:
                    type = IdentifyAddressingType_MOS65C02(is8bitValue, isUndefined);
                    break;
            }


            return type;
        }


        /// <summary>
        /// Identifies the addressing type for the MOS 6502 processor.
        /// </summary>
        /// <param name="is8BitValue">True, if the 8-bit value is in use</param>
        /// <param name="undefinedValue">True, if the value is undefined label</param>
        /// <returns></returns>
        private AddressingTypes IdentifyAddressingType_MOS6502(bool is8BitValue, bool undefinedValue)
        {
            // Patterns are tested in order, with the 8-bit forms before the 16-bit ones, so the
            // first match decides. A one-byte operand such as 0x10 gives A8, while 0x1234 falls
            // through to A16.
            string mnemonic = codeLine.GetMnemonic();


            // None
            if (codeLine.Tokens.IsMatchingPattern(TokenTypes.Mnemonic))
            {
                // A bare mnemonic has no operand form, as for implied instructions.
                return AddressingTypes.None;
            }
            // RegA
            else if (codeLine.Tokens.IsMatchingPattern(TokenTypes.Mnemonic, TokenTypes.RegisterA))
            {
                return AddressingTypes.RegA;
            }
            // Imm8
            else if (codeLine.Tokens.IsMatchingPattern(TokenTypes.Mnemonic, TokenTypes.Hash, TokenTypes.Number))
            {
                // Immediate operands are always one byte. A defined value of 256 or more is
                // rejected, but an undefined one is accepted, with its placeholder standing in
                // during pass 1.
                if (undefinedValue == false && is8BitValue == false)
                {
                    return AddressingTypes.Unknown;
                }
                return AddressingTypes.Imm8;
            }
            // A16/A8
            else if (codeLine.Tokens.IsMatchingPattern(TokenTypes.Mnemonic, TokenTypes.Number) && is8BitValue)
            {
                // jmp and jsr take 16-bit addresses only, so a small target is still encoded with
                // the A16 form.
                if (mnemonic == "jmp" || mnemonic == "jsr")
                {
                    return AddressingTypes.A16;
                }
                return AddressingTypes.A8;
            }
            else if (codeLine.Tokens.IsMatchingPattern(TokenTypes.Mnemonic, TokenTypes.Number, TokenTypes.Comma, TokenTypes.RegisterX) && is8BitValue)
            {
                return AddressingTypes.A8X;
            }
            else if (codeLine.Tokens.IsMatchingPattern(TokenTypes.Mnemonic, TokenTypes.Number, TokenTypes.Comma, TokenTypes.RegisterY) && is8BitValue)
            {
                return AddressingTypes.A8Y;
            }
            // A16
            else if (codeLine.Tokens.IsMatchingPattern(TokenTypes.Mnemonic, TokenTypes.Number))
            {
                // Reached when the single number is 256 or more, or undefined.
                return AddressingTypes.A16;
            }
            else if (codeLine.Tokens.IsMatchingPattern(TokenTypes.Mnemonic, TokenTypes.Number, TokenTypes.Comma, TokenTypes.RegisterX))
            {
                return AddressingTypes.A16X;
            }
            else if (codeLine.Tokens.IsMatchingPattern(TokenTypes.Mnemonic, TokenTypes.Number, TokenTypes.Comma, TokenTypes.RegisterY))
            {
                return AddressingTypes.A16Y;
            }
            // Indirect
            else if (codeLine.Tokens.IsMatchingPattern(TokenTypes.Mnemonic, TokenTypes.BracketOpen, TokenTypes.Number, TokenTypes.Comma, TokenTypes.RegisterX, TokenTypes.BracketClose) && is8BitValue)
            {
                // The indexed indirect and indirect indexed forms take an 8-bit address only. A
                // larger value falls through and matches no later pattern.
                return AddressingTypes.I8X;
            }
            else if (codeLine.Tokens.IsMatchingPattern(TokenTypes.Mnemonic, TokenTypes.BracketOpen, TokenTypes.Number, TokenTypes.BracketClose, TokenTypes.Comma, TokenTypes.RegisterY) && is8BitValue)
            {
                return AddressingTypes.I8Y;
            }
            else if (codeLine.Tokens.IsMatchingPattern(TokenTypes.Mnemonic, TokenTypes.BracketOpen, TokenTypes.Number, TokenTypes.BracketClose))
            {
                // Parenthesised indirect with any value is I16. An 8-bit value also lands here
                // because no 8-bit plain-indirect form is tested for this CPU.
                return AddressingTypes.I16;
            }


            // No match found
            return AddressingTypes.Unknown;
        }


        /// <summary>
        /// Identifies the addressing type for the MOS 65C02 processor.
        /// </summary>
        /// <param name="is8BitValue">True, if the 8-bit value is in use</param>
        /// <param name="undefinedValue">True, if the value is undefined label</param>
        /// <returns></returns>
        private AddressingTypes IdentifyAddressingType_MOS65C02(bool is8BitValue, bool undefinedValue)
        {
            // The same order applies as for the 6502, with 65C02 forms added: two-number A8Rel8,
            // 8-bit plain indirect, and 16-bit indexed indirect.
            string mnemonic = codeLine.GetMnemonic();


            // None
            if (codeLine.Tokens.IsMatchingPattern(TokenTypes.Mnemonic))
            {
                return AddressingTypes.None;
            }
            // RegA
            else if (codeLine.Tokens.IsMatchingPattern(TokenTypes.Mnemonic, TokenTypes.RegisterA))
            {
                return AddressingTypes.RegA;
            }
            // Imm8
            else if (codeLine.Tokens.IsMatchingPattern(TokenTypes.Mnemonic, TokenTypes.Hash, TokenTypes.Number))
            {
                // The immediate form follows the same rule as the 6502: a defined value above 255
                // gives Unknown.
                if (undefinedValue == false && is8BitValue == false)
                {
                    return AddressingTypes.Unknown;
                }
                return AddressingTypes.Imm8;
            }
            // A8Rel8
            else if (codeLine.Tokens.IsMatchingPattern(TokenTypes.Mnemonic, TokenTypes.Number, TokenTypes.Comma, TokenTypes.Number))
            {
                // Checked before the single-number patterns. Any line with a mnemonic followed by
                // two comma-separated numbers is treated as this form, whatever their sizes.
                return AddressingTypes.A8Rel8;
            }
            // A16/A8
            else if (codeLine.Tokens.IsMatchingPattern(TokenTypes.Mnemonic, TokenTypes.Number) && is8BitValue)
            {
                // As on the 6502, jmp and jsr are moved to the 16-bit form even for small
                // addresses.
                if (mnemonic == "jmp" || mnemonic == "jsr")
                {
                    return AddressingTypes.A16;
                }
                return AddressingTypes.A8;
            }
            else if (codeLine.Tokens.IsMatchingPattern(TokenTypes.Mnemonic, TokenTypes.Number, TokenTypes.Comma, TokenTypes.RegisterX) && is8BitValue)
            {
                return AddressingTypes.A8X;
            }
            else if (codeLine.Tokens.IsMatchingPattern(TokenTypes.Mnemonic, TokenTypes.Number, TokenTypes.Comma, TokenTypes.RegisterY) && is8BitValue)
            {
                return AddressingTypes.A8Y;
            }
            // A16
            else if (codeLine.Tokens.IsMatchingPattern(TokenTypes.Mnemonic, TokenTypes.Number))
            {
                return AddressingTypes.A16;
            }
            else if (codeLine.Tokens.IsMatchingPattern(TokenTypes.Mnemonic, TokenTypes.Number, TokenTypes.Comma, TokenTypes.RegisterX))
            {
                return AddressingTypes.A16X;
            }
            else if (codeLine.Tokens.IsMatchingPattern(TokenTypes.Mnemonic, TokenTypes.Number, TokenTypes.Comma, TokenTypes.RegisterY))
            {
                return AddressingTypes.A16Y;
            }
            // Indirect
            else if (codeLine.Tokens.IsMatchingPattern(TokenTypes.Mnemonic, TokenTypes.BracketOpen, TokenTypes.Number, TokenTypes.Comma, TokenTypes.RegisterX, TokenTypes.BracketClose) && is8BitValue)
            {
                // jmp with an indexed indirect operand uses the 16-bit I16X form even when the
                // address fits in one byte. Other mnemonics get I8X.
                if (mnemonic == "jmp")
                {
                    return AddressingTypes.I16X;
                }
                return AddressingTypes.I8X;
            }
            else if (codeLine.Tokens.IsMatchingPattern(TokenTypes.Mnemonic, TokenTypes.BracketOpen, TokenTypes.Number, TokenTypes.BracketClose, TokenTypes.Comma, TokenTypes.RegisterY) && is8BitValue)
            {
                return AddressingTypes.I8Y;
            }
            else if (codeLine.Tokens.IsMatchingPattern(TokenTypes.Mnemonic, TokenTypes.BracketOpen, TokenTypes.Number, TokenTypes.BracketClose) && is8BitValue)
            {
                // jmp with a plain indirect operand is kept 16-bit. Other mnemonics with an 8-bit
                // address use the 65C02 I8 form.
                if (mnemonic == "jmp")
                {
                    return AddressingTypes.I16;
                }
                return AddressingTypes.I8;
            }
            else if (codeLine.Tokens.IsMatchingPattern(TokenTypes.Mnemonic, TokenTypes.BracketOpen, TokenTypes.Number, TokenTypes.Comma, TokenTypes.RegisterX, TokenTypes.BracketClose))
            {
                // A 16-bit or undefined operand in indexed indirect form can only be I16X, and the
                // lookup decides whether the mnemonic supports it.
                return AddressingTypes.I16X;
            }
            else if (codeLine.Tokens.IsMatchingPattern(TokenTypes.Mnemonic, TokenTypes.BracketOpen, TokenTypes.Number, TokenTypes.BracketClose))
            {
                return AddressingTypes.I16;
            }


            // No match found
            return AddressingTypes.Unknown;
        }

        #endregion

    }
}
