/*
 * Turns one raw source line into a typed token list and runs a first syntax check on it, so later
 * passes only see lines with code and a known shape. Tokenize scans the trimmed text character by
 * character and hands each token start to CreateToken, which consumes the rest of that token from
 * a shared queue. Keywords are then classified against the target's registers and mnemonics and
 * the settings' directives. ValidateTokens runs last; it rewrites alternate syntax into standard
 * directives and records the first error it finds in ParserError and ParserErrorText instead of
 * throwing.
 */
using System;
using System.Collections.Generic;

namespace Assembler
{
    public class CodeLine
    {
        public CodeFile CodeFile { get; set; }
        public int LineNumber { get; set; }
        public int GlobalLineNumber { get; set; }

        public string RawText { get; set; } = "";
        /// <summary>
        /// Set only at the end of a Tokenize call that gets past the empty-line check, so a blank
        /// or whitespace-only line never sets it.
        /// </summary>
        public bool IsTokenized { get; set; } = false;

        /// <summary>
        /// True once the line has at least one token and does not start with a comment; the
        /// compiler skips lines where it is false.
        /// </summary>
        public bool HasCodeContent { get; set; } = false;
        public ParserErrorTypes ParserError { get; set; } = ParserErrorTypes.None;
        public string ParserErrorText { get; set; } = "";
        public bool CommentBlockOpened { get; set; } = false;

        /// <summary>
        /// Ordered tokens of the line; ValidateTokens may retype, rename, remove or clear entries,
        /// so after tokenizing the list is no longer a literal copy of the text.
        /// </summary>
        public TokenCollection Tokens = new TokenCollection();

        // ----------------------------

        Settings settings;
        /// <summary>
        /// Supplies the CPU registers, mnemonics and CPU type used to classify keywords; the
        /// settings object beside it supplies case mode, known directives and directive renaming.
        /// </summary>
        Target target;

        public bool HasParserError { get { if (ParserError != ParserErrorTypes.None) { return true; } return false; } }

        /// <summary>
        /// Read by RenameAlternateDirectives to find a colon that directly follows a leading label.
        /// </summary>
        public bool StartsWithLabel { get { if (Tokens.Count > 0) { if (Tokens[0].Type == TokenTypes.Label) { return true; } } return false; } }
        /// <summary>
        /// These tests look only at token types, so they reflect the tokens as left by
        /// ValidateTokens, after renames and macro detection.
        /// </summary>
        public bool ContainsDirective { get { if (Tokens.GetTokenByType(TokenTypes.Directive) != null) { return true; } return false; } }
        public bool ContainsMnemonic { get { if (Tokens.GetTokenByType(TokenTypes.Mnemonic) != null) { return true; } return false; } }
        public bool ContainsMacro { get { if (Tokens.GetTokenByType(TokenTypes.Macro) != null) { return true; } return false; } }

        /// <summary>
        /// Lowercased text of the Directive token found by GetTokenByType, or an empty string when
        /// the line has none; the compiler compares it with names such as ".include" and ".macro".
        /// </summary>
        public string DirectiveName {
            get {
                Token t = Tokens.GetTokenByType(TokenTypes.Directive);
                if (t != null) {
                    return t.Text.ToLowerInvariant();
                }
                else {
                    return "";
                }                
            }
        }

        public List<Token> TokenList { get { return Tokens.Items; } }



        // ----------------------------

        public CodeLine(Settings settingsObject, Target targetObject, CodeFile codeFile, int lineNumber, string text)
        {
            // Only stores the inputs; the line has no tokens and no error state until Tokenize is
            // called.
            settings = settingsObject;
            target = targetObject;
            CodeFile = codeFile;
            LineNumber = lineNumber;
            RawText = text;
        }

        public override string ToString()
        {
            // Gives a normalized copy for display: tabs become spaces and runs of spaces shrink to
            // one, so "lda\t\t#1" prints as "lda #1"; RawText itself is unchanged.
            string s = RawText.Replace("\t", " ");
            // Repeating until no double space remains collapses runs of any length, such as four
            // spaces, which a single Replace pass would only halve.
            while (s.Contains("  ")) { s = s.Replace("  ", " "); }
            return s;
        }

        public CodeLine Clone()
        {
            // The new line shares the same settings, target and CodeFile objects; the token
            // collection is copied through its own Clone.
            CodeLine cLine = new CodeLine(settings, target, CodeFile, LineNumber, RawText);
            cLine.GlobalLineNumber = GlobalLineNumber;
            cLine.IsTokenized = IsTokenized;
            cLine.HasCodeContent = HasCodeContent;
            cLine.ParserError = ParserError;
            cLine.ParserErrorText = ParserErrorText;
            cLine.CommentBlockOpened = CommentBlockOpened;
            cLine.Tokens = Tokens.Clone();
            return cLine;
        }

        public string GetMnemonic()
        {
            // Same lookup as DirectiveName but for the Mnemonic token, lowercased, or an empty
            // string when the line has none.
            Token token = Tokens.GetTokenByType(TokenTypes.Mnemonic);
            if (token != null) { return token.Text.ToLowerInvariant(); }
            return "";
        }

        public void Tokenize()
        {
            // Starts from a clean state, resetting the error and code flags too, so a line can be
            // tokenized again after RawText changes.
            Tokens.Clear();

            ParserError = ParserErrorTypes.None;
            ParserErrorText = "";
            HasCodeContent = false;

            string s = RawText.Trim();
            // A blank or whitespace-only line returns here with no tokens and no error, before
            // IsTokenized is set and before validation runs.
            if (s.Length == 0) { return; }

            // Each branch below removes the characters it consumes, and CreateToken keeps
            // dequeuing for multi-character tokens, so every loop turn starts at the first
            // character of the next token.
            Queue<char> queue = new Queue<char>(s.ToCharArray());
            char c = ' ';
            char n = ' ';

            while (queue.Count > 0)
            {
                c = queue.Dequeue();

                n = ' ';
                // n is a lowercased one-character look-ahead, or a space at the end of the line;
                // lowercasing lets "0X" match the hex prefix test below just like "0x".
                if (queue.Count != 0) { n = char.ToLowerInvariant(queue.Peek()); }


                if (c == ' ' || c == '\t')
                {
                    // ignore space characters
                }

                // comments
                else if (c == ';')
                {
                    // A semicolon starts a comment that takes the rest of the line; the semicolon
                    // itself is not stored in the token text.
                    CreateToken(TokenTypes.Comment, queue, c);
                }

                // comments
                else if (c == '/' && n == '/')
                {
                    // The second slash is consumed here so it does not appear in the comment text.
                    queue.Dequeue();
                    CreateToken(TokenTypes.Comment, queue, c);
                }

                // comment open
                else if (c == '/' && n == '*')
                {
                    queue.Dequeue();
                    CreateToken(TokenTypes.Comment, queue, c, "/*");
                }

                // shift left
                else if (c == '<' && n == '<')
                {
                    // Two-character operators are tested before their one-character forms, so "<<"
                    // never becomes two SmallerThan tokens; the second character is dequeued here
                    // and forText carries the fixed token text.
                    queue.Dequeue();
                    CreateToken(TokenTypes.ShiftLeft, queue, c, "<<");
                }

                else if (c == '>' && n == '>')
                {
                    queue.Dequeue();
                    CreateToken(TokenTypes.ShiftRight, queue, c, ">>");
                }

                // logical and compare tokens
                else if (c == '=' && n == '=')
                {
                    queue.Dequeue();
                    CreateToken(TokenTypes.CompareEquals, queue, c, "==");
                }

                else if (c == '!' && n == '=')
                {
                    queue.Dequeue();
                    CreateToken(TokenTypes.CompareNotEquals, queue, c, "!=");
                }

                else if (c == '<' && n == '=')
                {
                    queue.Dequeue();
                    CreateToken(TokenTypes.CompareSmallerEquals, queue, c, "<=");
                }

                else if (c == '>' && n == '=')
                {
                    queue.Dequeue();
                    CreateToken(TokenTypes.CompareBiggerEquals, queue, c, ">=");
                }

                else if (c == '&' && n == '&')
                {
                    queue.Dequeue();
                    CreateToken(TokenTypes.LogicalAnd, queue, c, "&&");
                }

                else if (c == '|' && n == '|')
                {
                    queue.Dequeue();
                    CreateToken(TokenTypes.LogicalOr, queue, c, "||");
                }

                // other tokens
                else if (c == '*')
                {
                    // Single-character tokens reach these branches only after every two-character
                    // form that starts with the same character was ruled out; CreateToken stores
                    // the character itself as their text.
                    CreateToken(TokenTypes.Asterisk, queue, c);
                }

                else if (c == ',')
                {
                    CreateToken(TokenTypes.Comma, queue, c);
                }

                else if (c == '=')
                {
                    CreateToken(TokenTypes.Equals, queue, c);
                }

                else if (c == '#')
                {
                    CreateToken(TokenTypes.Hash, queue, c);
                }

                else if (c == '+')
                {
                    CreateToken(TokenTypes.Plus, queue, c);
                }

                else if (c == '-')
                {
                    CreateToken(TokenTypes.Minus, queue, c);
                }

                else if (c == ':')
                {
                    CreateToken(TokenTypes.Colon, queue, c);
                }

                else if (c == '^')
                {
                    CreateToken(TokenTypes.Caret, queue, c);
                }

                else if (c == '&')
                {
                    CreateToken(TokenTypes.Ampersand, queue, c);
                }

                else if (c == '|')
                {
                    CreateToken(TokenTypes.Pipe, queue, c);
                }

                else if (c == '/')
                {
                    CreateToken(TokenTypes.Slash, queue, c);
                }

                else if (c == '(')
                {
                    CreateToken(TokenTypes.BracketOpen, queue, c);
                }

                else if (c == ')')
                {
                    CreateToken(TokenTypes.BracketClose, queue, c);
                }

                else if (c == '\'')
                {
                    // Quotes start literal tokens: CreateToken reads up to the matching quote and
                    // stores only what lies between the quotes.
                    CreateToken(TokenTypes.QuoteSingle, queue, c);
                }

                else if (c == '"')
                {
                    CreateToken(TokenTypes.QuoteDouble, queue, c);
                }

                else if (c == '<')
                {
                    CreateToken(TokenTypes.SmallerThan, queue, c);
                }

                else if (c == '>')
                {
                    CreateToken(TokenTypes.BiggerThan, queue, c);
                }

                // keywords, registers and mnemonic tokens
                else if (c == '@' || c == '_' || c == '.' || char.IsLetter(c))
                {
                    // Identifiers may begin with @, _, . or a letter; CreateToken reads the rest
                    // and then decides whether it is a register, directive, mnemonic or label.
                    CreateToken(TokenTypes.Keyword, queue, c);
                }

                // numerical tokens
                else if (c == '0' && n == 'x')
                {
                    // For "0x1F" the 'x' is dropped here and '$' is passed as the start character,
                    // so the hex branch in CreateToken reads "1F" and stores 31.
                    queue.Dequeue();
                    CreateToken(TokenTypes.Number, queue, '$');
                }

                else if (c == '$' || c == '%' || char.IsNumber(c))
                {
                    // A leading decimal digit is kept in the token text, while '$' and '%' only
                    // select the base and are not stored.
                    CreateToken(TokenTypes.Number, queue, c);
                }

                // unknown token

                else
                {
                    // Any other character becomes a one-character Unknown token flagged
                    // InvalidToken, which ValidateTokens reports as an invalid word.
                    CreateToken(TokenTypes.Unknown, queue, c);
                }
            }

            // ValidateTokens needs the complete token list because its checks depend on token
            // order and counts.
            IsTokenized = true;
            ValidateTokens();
        }

        // ----------------------------

        private void CreateToken(TokenTypes type, Queue<char> queue, char c)
        {
            CreateToken(type, queue, c, "");
        }

        private void CreateToken(TokenTypes type, Queue<char> queue, char c, string forText)
        {
            // The type passed in is only a starting point for keywords; IdentifyTokenKeyword
            // replaces it once the whole word is read.
            Token token = new Token(type);

            if (type == TokenTypes.Comment)
            {
                //
                // Comment token processing
                // ---------------------------------------------------------
                while (queue.Count > 0)
                {
                    // A comment takes every remaining character of the line, leaving the queue
                    // empty so the tokenizing loop ends.
                    token.Text += queue.Dequeue();
                }

                token.Text = token.Text.Trim();

                if (forText == "/*" && !token.Text.Contains("*/"))
                {
                    CommentBlockOpened = true;
                }
            }

            else if (type == TokenTypes.Keyword)
            {
                //
                // Keyword token processing
                // ---------------------------------------------------------
                // In the processing of keywords, we accept a small range
                // of alternative syntax options, such as labels starting 
                // with either dots, at-signs or underscores, but that has
                // no influence on the end product, just syntax flexibility

                if (c == '@')
                {
                    // At-sign syntax found
                    if (queue.Count > 0 && queue.Peek() == '@')
                    {
                        // Regional labels start with two at-signs,
                        // and labels can contain letters, numbers and underscores
                        queue.Dequeue();
                        // Two at-signs are stored as "@@" so IdentifyTokenKeyword can mark a
                        // regional label; a single one is stored as "@" for a local label.
                        token.Text += "@@";
                    }
                    else
                    {
                        // A single at-sign means a local label
                        token.Text += "@";
                    }
                }
                else
                {
                    // Stuff that doesn't start with at-signs
                    token.Text += c;
                }

                // Now we process the rest of the token
                while (queue.Count > 0)
                {
                    // Find the end of the token
                    char p = queue.Peek();
                    // Only letters, digits and underscores continue a keyword, so a dot or an
                    // operator ends it; "loop.x" yields "loop" and then a separate ".x" keyword.
                    if (char.IsLetterOrDigit(p) || p == '_')
                    {
                        token.Text += queue.Dequeue();
                    }
                    else
                    {
                        break;
                    }
                }

                // Identify the keyword type
                IdentifyTokenKeyword(token);
            }

            else if (type == TokenTypes.Number)
            {
                //
                // Number token processing
                // ---------------------------------------------------------
                if (c == '$')
                {
                    // Hexadecimal numbers start with '$' or '0x'
                    token.NumberType = NumberTypes.Hexadecimal;
                    // Hex digits are matched case-insensitively by lowercasing each candidate, so
                    // "$FF" and "$ff" both read as 255.
                    string hexChars = "0123456789abcdef";
                    while (queue.Count > 0)
                    {
                        char p = queue.Peek();
                        if (hexChars.Contains(p.ToString().ToLowerInvariant()))
                        {
                            token.Text += queue.Dequeue();
                        }
                        else
                        {
                            break;
                        }
                    }
                }
                else if (c == '%')
                {
                    // Binary numbers start with '%'
                    token.NumberType = NumberTypes.Binary;
                    while (queue.Count > 0)
                    {                        
                        char p = queue.Peek();
                        // Binary reading stops at the first character that is not 0 or 1, so
                        // "%1012" gives the token "101" and then a separate decimal 2.
                        if (p == '0' || p == '1')
                        {                            
                            token.Text += queue.Dequeue();
                        }
                        else
                        {
                            break;
                        }
                    }
                }                
                else
                {
                    // Decimal number syntax
                    token.NumberType = NumberTypes.Decimal;
                    token.Text += c;
                    while (queue.Count > 0)
                    {
                        if (char.IsNumber(queue.Peek()))
                        {
                            token.Text += queue.Dequeue();
                        }
                        else
                        {
                            break;
                        }
                    }
                }

                // An empty text means a bare '$' or '%' with no digits after it, which is flagged
                // as an invalid number.
                if (token.Text.Length > 0)
                {
                    try
                    {
                        // Each base uses its own parser: "1F" in hex gives 31, "101" in binary
                        // gives 5 and "42" stays 42; a parse failure is caught below and only
                        // marks the token.
                        if (token.NumberType == NumberTypes.Hexadecimal) { token.NumberValue = int.Parse(token.Text, System.Globalization.NumberStyles.HexNumber); }
                        else if (token.NumberType == NumberTypes.Binary) { token.NumberValue = Convert.ToInt32(token.Text, 2); }
                        else { token.NumberValue = Convert.ToInt32(token.Text); }
                    }
                    catch
                    {
                        // Over 32 bits, or a digit that isn't 0-9
                        token.ErrorType = TokenErrorTypes.InvalidNumber;
                    }
                }
                else
                {
                    token.ErrorType = TokenErrorTypes.InvalidNumber;
                }
            }

            else if (type == TokenTypes.QuoteSingle)
            {
                //
                // Character token processing
                // ---------------------------------------------------------
                bool hasClosingQuote = false;

                // Reading stops at the first unescaped closing quote; the quote characters
                // themselves never enter the text.
                while (queue.Count > 0)
                {
                    c = queue.Dequeue();
                    if (c == '\'')
                    {
                        hasClosingQuote = true;
                        break;
                    }
                    else if (c == '\\')
                    {
                        // Escaped characters
                        if (queue.Count > 0)
                        {
                            // A backslash takes the next character through GetEscapedCharacter, so
                            // an escaped quote is stored instead of ending the literal; a
                            // backslash at the very end of the line adds nothing.
                            token.Text += GetEscapedCharacter(queue.Dequeue()).ToString();
                        }
                        continue;
                    }
                    else
                    {
                        token.Text += c.ToString();
                    }

                }

                // A character literal must close and hold exactly one character after escapes: 'a'
                // and '\n' pass, while '' and 'ab' are flagged.
                if (hasClosingQuote == false || token.Text.Length != 1)
                {
                    token.ErrorType = TokenErrorTypes.InvalidCharacter;
                }
            }

            else if (type == TokenTypes.QuoteDouble)
            {
                //
                // String token processing
                // ---------------------------------------------------------
                bool hasClosingQuote = false;

                while (queue.Count > 0)
                {
                    c = queue.Dequeue();
                    if (c == '"')
                    {
                        hasClosingQuote = true;
                        break;
                    }
                    else if (c == '\\')
                    {
                        // Escaped characters
                        if (queue.Count > 0)
                        {
                            // Strings use the same escape handling, so "a\"b" holds three
                            // characters: a, a quote and b.
                            token.Text += GetEscapedCharacter(queue.Dequeue());
                        }
                        continue;
                    }
                    else
                    {
                        token.Text += c.ToString();
                    }

                }

                // A string must close and be non-empty, so "" is flagged as badly formatted.
                if (hasClosingQuote == false || token.Text.Length == 0)
                {
                    token.ErrorType = TokenErrorTypes.InvalidString;
                }
            }

            else if (type == TokenTypes.Unknown)
            {
                // The text is the single offending character so the error message can quote it.
                token.ErrorType = TokenErrorTypes.InvalidToken;
                token.Text = c.ToString();
            }

            else if (forText.Length > 0)
            {
                // Special forced tokens
                token.Text = forText;
            }

            else
            {
                // Default token processing
                token.Text = c.ToString();
            }

            // Every branch, error cases included, adds exactly one token, so malformed input still
            // appears in the list for ValidateTokens to report.
            Tokens.Add(token);
        }

        // ----------------------------

        private void IdentifyTokenKeyword(Token token)
        {
            // In case-insensitive mode keywords are lowercased before classification, so "Loop"
            // and "loop" become the same label text; in case-sensitive mode only the lookups below
            // use lowercase.
            if (!settings.CaseSensitiveMode)
            {
                token.Text = token.Text.ToLowerInvariant();
            }

            string text = token.Text;
            string textLower = text.ToLowerInvariant();

            // Registers are checked first, so a word the target treats as a register never becomes
            // a label; any register type other than A, X, Y or PC marks the token Unknown.
            RegisterTypes type = target.GetCpuRegister(textLower);
            switch (type)
            {
                case RegisterTypes.A: token.Type = TokenTypes.RegisterA; return;
                case RegisterTypes.X: token.Type = TokenTypes.RegisterX; return;
                case RegisterTypes.Y: token.Type = TokenTypes.RegisterY; return;
                case RegisterTypes.PC: token.Type = TokenTypes.RegisterPC; return;
                case RegisterTypes.None: break;
                default: token.Type = TokenTypes.Unknown; return;
            }

            // Directives
            if (settings.DirectiveExists(textLower))
            {
                // Known directives and mnemonics are stored in lowercase even in case-sensitive
                // mode, so later code can compare them directly.
                token.Type = TokenTypes.Directive;
                token.Text = textLower;
                return;
            }

            // Mnemonics
            if (target.MnemonicExists(textLower))
            {
                token.Type = TokenTypes.Mnemonic;
                token.Text = textLower;
                return;
            }
            
            // Invalid but unknown keywords
            if (text.Length == 1)
            {
                // A single-character word that is not a register, directive or mnemonic is
                // rejected, which also rules out one-letter labels and a lone "@" or "_".
                token.Type = TokenTypes.Unknown;
                token.ErrorType = TokenErrorTypes.InvalidToken;
                return;
            }

            if (text.StartsWith("."))
            {
                // A dot-prefixed word that is not a known directive is still typed as a directive
                // but flagged, so the error message names it as an unsupported directive.
                token.Type = TokenTypes.Directive;
                token.ErrorType = TokenErrorTypes.InvalidDirective;
                return;
            }

            // The test uses the text as kept by the case mode, so in case-sensitive mode only
            // lowercase "auto" is recognized.
            if (text == "auto")
            {
                token.Type = TokenTypes.Auto;
                return;
            }

            // Labels
            if (text.StartsWith("@@"))
            {
                // "@@name" sets both RegionalLabel and LocalLabel, while "@name" below sets only
                // LocalLabel.
                token.Type = TokenTypes.Label;
                token.RegionalLabel = true;
                token.LocalLabel = true;
                return;
            }

            if (text.StartsWith("@"))
            {
                token.Type = TokenTypes.Label;
                token.LocalLabel = true;
                token.RegionalLabel = false;
                return;
            }

            // Everything left, such as "start" or "_loop", is a label with neither flag set.
            token.Type = TokenTypes.Label;
            token.LocalLabel = false;
            token.RegionalLabel = false;
           
        }

        // ----------------------------

        private void ValidateTokens()
        {
            // Perform a basic level of validation of the tokenised code line.
            // This is simple a syntax validation, not a semantic validation.
            // The main purpose is to report basic syntax error early and detect
            // comments and empty code lines, to simplify further processing.
            ParserError = ParserErrorTypes.None;
            // Clearing the result first means each call reports only the first problem found in
            // the current tokens.
            ParserErrorText = "";
            HasCodeContent = false;

            if (Tokens.Count == 0) { return; }

            // A line that starts with a comment has no code, so HasCodeContent stays false and no
            // checks run; the compiler then drops the line.
            if (Tokens.GetTokenType(0) == TokenTypes.Comment) { return; }

            HasCodeContent = true;

            // 1. Invalid tokens
            Token invalidToken = Tokens.GetInvalidToken();
            // Token-level errors are checked before any renaming, and only the token that
            // GetInvalidToken returns is reported.
            if (invalidToken != null)
            {
                ParserError = ParserErrorTypes.InvalidToken;
                switch (invalidToken.ErrorType)
                {
                    case TokenErrorTypes.InvalidDirective: ParserErrorText = string.Format("The Directive \"{0}\" is not supported.", invalidToken.Text); break;
                    case TokenErrorTypes.InvalidCharacter: ParserErrorText = string.Format("The Character '{0}' is badly formatted.", invalidToken.Text); break;
                    case TokenErrorTypes.InvalidString: ParserErrorText = string.Format("The String \"{0}\" is badly formatted.", invalidToken.Text); break;
                    case TokenErrorTypes.InvalidNumber: ParserErrorText = string.Format("The Number \"{0}\" is badly formatted.", invalidToken.Text); break;
                    default: ParserErrorText = string.Format("The word \"{0}\" is invalid.", invalidToken.Text); break;
                }
                return;
            }

            // 2. Rename tokens
            RenameAlternateDirectives();

            // 3. Check the first token of a code line
            TokenTypes firstTokenType = Tokens.GetTokenType(0);
            // Renaming has already run, so "*=$1000" arrives here as a directive and "COUNT = 5"
            // still starts with a label; a line opening with, for example, a number or a register
            // fails.
            if (firstTokenType != TokenTypes.Label && firstTokenType != TokenTypes.Directive && firstTokenType != TokenTypes.Mnemonic &&
                firstTokenType != TokenTypes.Asterisk && firstTokenType != TokenTypes.Comment && firstTokenType != TokenTypes.None)
            {
                ParserError = ParserErrorTypes.InvalidFirstTokenType;
                ParserErrorText = "The code line must start with a Label, Directive or Mnemonic.";
                return;
            }

            // 4. Multiple directives or mnemonics
            int directiveCount = Tokens.CountTokenType(TokenTypes.Directive);
            int mnemonicCount = Tokens.CountTokenType(TokenTypes.Mnemonic);

            // Counts are taken after renaming, so a label line rewritten to use .equ counts that
            // directive too.
            if (directiveCount > 1)
            { 
                ParserError = ParserErrorTypes.MultipleDirectives;
                ParserErrorText = "Only one Directive is allowed in a code line.";
                return;
            }

            if (mnemonicCount > 1)
            {
                ParserError = ParserErrorTypes.MultipleMnemonics;
                ParserErrorText = "Only one Mnemonic is allowed in a code line.";
                return;
            }

            // 5. Directives and mnemonics in the same code line
            if (directiveCount > 0 && mnemonicCount > 0)
            {
                ParserError = ParserErrorTypes.InvalidSyntax;
                ParserErrorText = "Directives and Mnemonics are not allowed in the same code line.";
                return;
            }

            // 6. Macro invocation, a label followed by an opening bracket
            int macroIndex = Tokens.FindPattern(new TokenTypes[] { TokenTypes.Label, TokenTypes.BracketOpen });
            // Only the label that FindPattern locates directly before an opening bracket is
            // retyped to Macro; step 8 then no longer counts it as a label.
            if (macroIndex >= 0)
            {
                Token tok = Tokens[macroIndex];
                tok.Type = TokenTypes.Macro;
                if (!settings.CaseSensitiveMode)
                {
                    tok.Text = tok.Text.ToLowerInvariant();
                }
            }

            // 7. Remove .region and .endregion
            // We only need to know they are valid and then discard
            if (DirectiveName == ".region" || DirectiveName == ".endregion")
            {
                // The whole token list is emptied, but HasCodeContent stays true and no error is
                // set, so the line is passed on with no tokens.
                Tokens.Clear();                
            }

            // 8. Validate syntax
            int consecutiveLabels = 0;
            int consecutiveCommas = 0;
            int bracketLevel = 0;
            // One left-to-right pass tracks runs of labels and commas and the bracket depth; for
            // "lda ($10),,x" the second comma in a row stops the scan.
            foreach (Token t in TokenList)
            {                
                if (t.Type == TokenTypes.Label)
                {
                    consecutiveLabels++;
                    if (consecutiveLabels == 2) {
                        ParserError = ParserErrorTypes.MultipleLabels;
                        ParserErrorText = "Multiple labels entered in a row.";
                        return;
                    }
                }
                else
                {
                    consecutiveLabels = 0;
                }

                if (t.Type == TokenTypes.Comma)
                {
                    consecutiveCommas++;
                    if (consecutiveCommas == 2)
                    {
                        ParserError = ParserErrorTypes.InvalidSyntax;
                        ParserErrorText = string.Format("Multiple commas entered in a row.");
                        return;
                    }
                }
                else
                {
                    consecutiveCommas = 0;
                }

                if (t.Type == TokenTypes.BracketOpen)
                {
                    bracketLevel++;
                }
                else if (t.Type == TokenTypes.BracketClose)
                {
                    bracketLevel--;
                }

                // A closing bracket with no open partner drives the depth below zero at once, as
                // in "( ) )" at the third token.
                if (bracketLevel < 0)
                {
                    ParserError = ParserErrorTypes.InvalidSyntax;
                    ParserErrorText = "Incorrect configuration of brackets.";
                    return;
                }
            }

            // 9. Validate brackets
            if (bracketLevel != 0)
            {
                // A depth still above zero after the last token means an opening bracket was never
                // closed.
                ParserError = ParserErrorTypes.InvalidSyntax;
                ParserErrorText = "Brackets were left open.";
                return;
            }
        }

        private void RenameAlternateDirectives()
        {
            foreach (Token t in TokenList)
            {
                // Each token goes through settings.RenameDirective before any pattern below is
                // matched, so the patterns see the renamed tokens.
                settings.RenameDirective(t);

                // Some CPU targets have a dedicated Program Counter register, for
                // assemblers like these there is no need to write alternative stuff
                // like "*=$1000"
                if (target.CpuType == CpuTypes.M6502 && t.Type == TokenTypes.RegisterPC)
                {
                    // Processors that have a dedicated PC register will use the same
                    // syntax as for the 6502 target (for developer convenience).
                    t.Type = TokenTypes.Asterisk;
                    t.Text = "*";
                }
            }

            // To simplify syntax processing in the parser, I will remove colons
            // in the processed token list to discard them because they are not
            // used in any other way than labels.
            if (StartsWithLabel && Tokens.GetTokenType(1) == TokenTypes.Colon)
            {
                // Only a colon directly after a leading label is removed, so "loop: dex" reaches
                // later steps as "loop dex"; colons elsewhere stay.
                Tokens.RemoveToken(1);
            }
            
            // The 6502 target syntax allows for using an equals sign after an
            // asterisk, used to move the program counter, to set the
            // current code position to the value behind.
            int asteriskIndex = Tokens.GetTokenIndex(TokenTypes.Asterisk);
            // When the asterisk that GetTokenIndex finds is followed by =, it becomes a .org
            // directive and the = is removed, so "*=$1000" ends as ".org $1000"; returning here
            // skips the label check below.
            if (asteriskIndex >= 0 && Tokens.GetTokenType(asteriskIndex + 1) == TokenTypes.Equals)
            {
                Tokens[asteriskIndex].Type = TokenTypes.Directive;
                Tokens[asteriskIndex].Text = ".org";
                Tokens.RemoveToken(asteriskIndex + 1);
                return;
            }

            // Assembler Directives also have two different styles, let's see if 
            // we have one of these scenario's right now... :)
            if (Tokens.GetTokenType(0) == TokenTypes.Label && Tokens.GetTokenType(1) == TokenTypes.Equals)
            {
                // LABEL = NUMBER
                Tokens[1].Type = TokenTypes.Directive;
                // The label stays as token 0 and only the = becomes .equ, so "COUNT = 5" reads as
                // "COUNT .equ 5".
                Tokens[1].Text = ".equ";
                return;
            }
        }

        private char GetEscapedCharacter(char c)
        {
            // char.ToLower makes the escape letters case-insensitive, so \N also gives a newline;
            // any other character, such as a backslash or a quote, is returned as it is.
            switch (char.ToLower(c))
            {
                case 't': c = '\t'; break;
                case 'r': c = '\r'; break;
                case 'n': c = '\n'; break;
                case 'b': c = '\b'; break;
                case 'f': c = '\f'; break;
                case 'v': c = '\v'; break;
                case '0': c = '\0'; break;
            }
            return c;
        }
    }
}
