using System;
using System.Linq;
using System.Text;

namespace Assembler
{
    /// <summary>
    /// Reduces a line's tokens in place. Each operator with its two operands is folded into the
    /// left-hand token until no pattern matches.
    /// </summary>
    public class ExpressionEvaluator
    {
        #region Class variables
        private Target target = null;
        #endregion

        #region Constructors
        public ExpressionEvaluator(Target targetObject)
        {
            target = targetObject;
        }
        #endregion

        #region Public methods

        /// <summary>
        /// Evaluate the mathematical expressions of the left hand side - if any was found.
        /// </summary>
        /// <param name="codeLine">Source code line</param>
        /// <returns>true if all went well, false if an error occurred</returns>
        public bool EvaluateExpressions(CodeLine codeLine)
        {
            // The undefined flag is collected before folding, because folding can remove the
            // tokens that carry it. It is then set on the first number token that remains.
            bool hasUndefinedNumbers = false;
            foreach (Token token in codeLine.TokenList)
            {
                if (token.Type == TokenTypes.Number)
                {
                    if (token.UndefinedValue)
                    {
                        hasUndefinedNumbers = true;
                        break;
                    }
                }
            }


            // Both conversions run before any folding, so asterisks and immediate characters can
            // take part as number operands.
            AsteriskToMemoryAddress(codeLine.Tokens);
            ImmediateCharacterToNumber(codeLine.Tokens);
            try
            {
                // Brackets are folded only on lines that hold a directive. On all other lines they
                // remain as tokens.
                if (codeLine.ContainsDirective && codeLine.Tokens.GetTokenIndex(TokenTypes.BracketOpen) >= 0)
                {
                    int startIndex = 0;
                    int innerTokenCount = 0;

                    // Each pass reduces one innermost group, because FindBracket returns the last
                    // opening bracket before the first closing one. The loop ends once FindBracket
                    // reports -1.
                    do
                    { 
                        if (FindBracket(codeLine.Tokens, out startIndex, out innerTokenCount))
                        {
                            if (innerTokenCount > 0)
                            {
                                EvaluateBracket(codeLine.Tokens, startIndex, innerTokenCount);
                            }
                            else
                            { 
                                // An empty "()" pair is dropped.
                                codeLine.Tokens.RemoveToken(startIndex);    // (
                                codeLine.Tokens.RemoveToken(startIndex);    // )
                            }
                        }
                    }
                    while (startIndex >= 0);

                }
                EvaluateOnTokens(codeLine.Tokens);
            }
            catch
            {
                // Any exception during folding is reported as InvalidSyntax on the line.
                codeLine.ParserError = ParserErrorTypes.InvalidSyntax;
                codeLine.ParserErrorText = "The mathematical expression evaluator failed.";
                return false;
            }

            if (hasUndefinedNumbers)
            {
                Token undefinedToken = codeLine.Tokens.GetTokenByType(TokenTypes.Number);
                if (undefinedToken != null)
                { 
                    undefinedToken.UndefinedValue = true;
                }
            }

            return true;
        }
        #endregion

        #region Private methods

        /// <summary>
        /// Evaluate the expressions that are enclosed within parentheses.
        /// </summary>
        /// <param name="originalTokens">Original tokens</param>
        /// <param name="index">Index of the first opening parenthesis</param>
        /// <param name="innerTokenCount">Number of tokens between the parentheses</param>
        private void EvaluateBracket(TokenCollection originalTokens, int index, int innerTokenCount)
        {
            // The inner tokens are cloned, so evaluating them does not change the original tokens
            // before the original tokens are overwritten.
            TokenCollection tempTokens = new TokenCollection();
            for (int i = 1; i != (innerTokenCount + 1); i++)
            {
                tempTokens.AddToken(originalTokens[index + i].Clone());
            }

            EvaluateOnTokens(tempTokens);

            // The group takes innerTokenCount + 2 slots, counting both brackets. For "(1+2)" that
            // is 5 slots: the single result token is written at the opening bracket's slot and the
            // remaining 4 are removed.
            int tokenCountToRemove = (innerTokenCount + 2 - tempTokens.Count);
            if (tempTokens.Count > 0)
            {
                // Write the tokens over the original bracketed expression
                for (int i = 0; i != tempTokens.Count; i++)
                {
                    originalTokens[index + i] = tempTokens.Items[i];
                }
            }
            for (int i = 0; i != tokenCountToRemove; i++)
            {
                // Remove the rest of the tokens that have not been evaluated
                originalTokens.RemoveToken(index + tempTokens.Count);
            }
        }

        /// <summary>
        /// The order of these passes sets operator precedence: unary signs, then * and /, + and -,
        /// the &lt; and &gt; byte prefixes, + and - again, shifts, &amp;, ^, |, comparisons, and
        /// finally &amp;&amp; and ||. For example "&lt;$1234+1" folds the sum first and gives $35,
        /// while the second + and - pass lets "&lt;$1234+&gt;$5678" fold the two byte values into
        /// $34+$56 = $8a.
        /// </summary>
        private void EvaluateOnTokens(TokenCollection tokens)
        {
            EvalPositiveNumbers(tokens);
            EvalNegativeNumbers(tokens);
            EvalNumbers(tokens, TokenTypes.Asterisk, TokenTypes.Slash); // "*" multiply and "/" division, left to right
            EvalNumbers(tokens, TokenTypes.Plus, TokenTypes.Minus);     // "+" addition and "-" substraction, left to right
            EvalByte(tokens, TokenTypes.SmallerThan);   // "<" low byte
            EvalByte(tokens, TokenTypes.BiggerThan);    // ">" high byte

            EvalNumbers(tokens, TokenTypes.Plus, TokenTypes.Minus);     // "+" addition and "-" substraction, left to right
            EvalNumbers(tokens, TokenTypes.ShiftLeft, TokenTypes.ShiftRight);   // "<<" shift left and ">>" shift right, left to right
            EvalNumbers(tokens, TokenTypes.Ampersand);      // "&" bitwise AND
            EvalNumbers(tokens, TokenTypes.Caret);          // "^" bitwise XOR
            EvalNumbers(tokens, TokenTypes.Pipe);           // "|" bitwise OR
            EvalComparers(tokens, TokenTypes.CompareEquals);            // "==" left and right are equal
            EvalComparers(tokens, TokenTypes.CompareNotEquals);         // "!=" left and right are not equal 
            EvalComparers(tokens, TokenTypes.CompareSmallerEquals);     // "<=" left is equal to or smaller than right
            EvalComparers(tokens, TokenTypes.CompareBiggerEquals);      // ">=" left is equal to or bigger than right
            EvalComparers(tokens, TokenTypes.SmallerThan);              // "<" left is smaller than right
            EvalComparers(tokens, TokenTypes.BiggerThan);               // ">" left is bigger than right
            EvalComparersString(tokens, TokenTypes.CompareEquals);      // "==" left and right are equal  (string version)
            EvalComparersString(tokens, TokenTypes.CompareNotEquals);   // "!=" left and right are not equal  (string version)
            EvalComparers(tokens, TokenTypes.LogicalAnd);   // "&&" left and right are true
            EvalComparers(tokens, TokenTypes.LogicalOr);    // "||" left or right are true
            

        }

        /// <summary>
        /// Iterates the tokens finding the opening and closing parentheses.
        /// When some are found, also calculate the expression count found
        /// inside the parentheses.
        /// </summary>
        /// <param name="tokens">Token collection</param>
        /// <param name="index">token index where the first opening parenthesis was found</param>
        /// <param name="innerTokenCount">Number of tokens found inside the parentheses</param>
        /// <returns>true if a closing parenthesis was found</returns>
        private bool FindBracket(TokenCollection tokens, out int index, out int innerTokenCount)
        {
            index = -1;
            innerTokenCount = 0;
            int i = 0;
            foreach (Token token in tokens.Items)
            {
                // A later opening bracket re-anchors the start and resets the count. For
                // "((1+2)*3)" the result is index 1 with 3 inner tokens.
                if (token.Type == TokenTypes.BracketOpen)
                { 
                    // Anchor the parenthesis expression start index
                    index = i;
                    innerTokenCount = 0;
                }
                else if (token.Type == TokenTypes.BracketClose)
                {
                    // Parenthesis expression end index found
                    return true;
                }
                else if (index >= 0)
                { 
                    innerTokenCount += 1;
                }
                // Increase the token index
                i++;
            }
            index = -1;     // No closing parenthesis, no expression left to evaluate
            return false;
        }

        /// <summary>
        /// Evaluate addition between positive numbers.
        /// e.g. IMM 1024
        /// </summary>
        /// <param name="tokens">Tokens</param>
        private void EvalPositiveNumbers(TokenCollection tokens)
        {
            // A plus with no number before it is unary and is simply dropped.
            int patternIndex = 0;
            do
            {
                patternIndex = tokens.FindPattern(new TokenTypes[]{ TokenTypes.NotNumber, TokenTypes.Plus,    TokenTypes.Number });
                if (patternIndex >= 0)
                {
                    tokens.RemoveToken(patternIndex + 1);   // Remove plus
                }
            }
            while (patternIndex != -1); // if no more patterns were found
        }

        /// <summary>
        /// Evaluate substraction with negative numbers.
        /// e.g. IMM -1024, LDA -128
        /// </summary>
        /// <param name="tokens">Tokens</param>
        private void EvalNegativeNumbers(TokenCollection tokens)
        {
            int patternIndex = 0;
            do
            {
                // Only a minus with a non-number before it is folded into the number, so in "5-3"
                // the minus is left for the subtraction pass.
                patternIndex = tokens.FindPattern(new TokenTypes[] { TokenTypes.NotNumber, TokenTypes.Minus,    TokenTypes.Number });
                if (patternIndex >= 0)
                {
                    Token numberToken = tokens[patternIndex + 2];
                    numberToken.NumberValue = -numberToken.NumberValue;
                    numberToken.Text = "-" + numberToken.Text;
                    tokens.RemoveToken(patternIndex + 1);   // remove minus token
                }
            }
            while (patternIndex != -1); // if no more patterns were found
        }

        /// <summary>
        /// Evaluate the selected math expression between two numbers.
        /// </summary>
        /// <param name="tokens">Tokens</param>
        /// <param name="operations">Math operations of the same precedence</param>
        private void EvalNumbers(TokenCollection tokens, params TokenTypes[] operations)
        {
            int patternIndex = 0;
            do
            {
                // The leftmost of the operations goes first
                patternIndex = -1;
                TokenTypes operation = TokenTypes.None;
                // Every operator of the group is searched for, and the lowest index wins, so
                // operators of equal precedence fold left to right. For example "8-2+1" gives 7,
                // not 5.
                foreach (TokenTypes type in operations)
                {
                    int index = tokens.FindPattern(new TokenTypes[] { TokenTypes.Number, type, TokenTypes.Number });
                    if (index >= 0 && (patternIndex < 0 || index < patternIndex))
                    {
                        patternIndex = index;
                        operation = type;
                    }
                }
                if (patternIndex >= 0)
                {
                    Token numberToken1 = tokens[patternIndex];
                    Token numberToken2 = tokens[patternIndex + 2];

                    switch (operation)
                    {
                        case TokenTypes.Plus:
                            numberToken1.NumberValue = numberToken1.NumberValue + numberToken2.NumberValue;
                            break;
                        case TokenTypes.Minus:
                            numberToken1.NumberValue = numberToken1.NumberValue - numberToken2.NumberValue;
                            break;
                        case TokenTypes.Asterisk:
                            numberToken1.NumberValue = numberToken1.NumberValue * numberToken2.NumberValue;
                            break;
                        case TokenTypes.Slash:
                            numberToken1.NumberValue = numberToken1.NumberValue / numberToken2.NumberValue;
                            break;
                        case TokenTypes.Ampersand:
                            numberToken1.NumberValue = numberToken1.NumberValue & numberToken2.NumberValue;
                            break;
                        case TokenTypes.Pipe:
                            numberToken1.NumberValue = numberToken1.NumberValue | numberToken2.NumberValue;
                            break;
                        case TokenTypes.Caret:
                            numberToken1.NumberValue = numberToken1.NumberValue ^ numberToken2.NumberValue;
                            break;
                        case TokenTypes.ShiftLeft:
                            numberToken1.NumberValue = numberToken1.NumberValue << numberToken2.NumberValue;
                            break;
                        case TokenTypes.ShiftRight:
                            numberToken1.NumberValue = numberToken1.NumberValue >> numberToken2.NumberValue;
                            break;
                        default:
                            break;
                    }

                    numberToken1.Text = numberToken1.NumberValue.ToString();

                    // The right-hand number is removed before the operator, so that patternIndex +
                    // 1 still points at the operator.
                    tokens.RemoveToken(patternIndex + 2);    // remove second number token
                    tokens.RemoveToken(patternIndex + 1);    // remove operation token
                }
            }
            while (patternIndex != -1); // if no more patterns were found
        }

        /// <summary>
        /// Evaluate the selected comparison expression between two numbers.
        /// The left side number holds the result, 1 for true and 0 for false.
        /// </summary>
        /// <param name="tokens">Tokens</param>
        /// <param name="operation">Math operation</param>
        private void EvalComparers(TokenCollection tokens, TokenTypes operation)
        {
            // The result is always 1 or 0. For && and || only values above 0 count as true, so "-1
            // && 1" gives 0.
            int patternIndex = 0;
            do
            {
                patternIndex = tokens.FindPattern(new TokenTypes[] { TokenTypes.Number, operation, TokenTypes.Number });
                if (patternIndex >= 0)
                {
                    Token numberToken1 = tokens[patternIndex];
                    Token numberToken2 = tokens[patternIndex + 2];

                    switch (operation)
                    {
                        case TokenTypes.CompareEquals:
                            if (numberToken1.NumberValue == numberToken2.NumberValue)
                            {
                                numberToken1.NumberValue = 1;
                            }
                            else
                            { 
                                numberToken1.NumberValue = 0;
                            }
                            break;
                        case TokenTypes.CompareNotEquals:
                            if (numberToken1.NumberValue != numberToken2.NumberValue)
                            {
                                numberToken1.NumberValue = 1;
                            }
                            else
                            { 
                                numberToken1.NumberValue = 0;
                            }
                            break;
                        case TokenTypes.CompareSmallerEquals:
                            if (numberToken1.NumberValue <= numberToken2.NumberValue)
                            {
                                numberToken1.NumberValue = 1;
                            }
                            else
                            { 
                                numberToken1.NumberValue = 0;
                            }
                            break;
                        case TokenTypes.CompareBiggerEquals:
                            if (numberToken1.NumberValue >= numberToken2.NumberValue)
                            {
                                numberToken1.NumberValue = 1;
                            }
                            else
                            { 
                                numberToken1.NumberValue = 0;
                            }
                            break;
                        case TokenTypes.SmallerThan:
                            if (numberToken1.NumberValue < numberToken2.NumberValue)
                            {
                                numberToken1.NumberValue = 1;
                            }
                            else
                            { 
                                numberToken1.NumberValue = 0;
                            }
                            break;
                        case TokenTypes.BiggerThan:
                            if (numberToken1.NumberValue > numberToken2.NumberValue)
                            {
                                numberToken1.NumberValue = 1;
                            }
                            else
                            { 
                                numberToken1.NumberValue = 0;
                            }
                            break;
                        case TokenTypes.LogicalAnd:
                            if (numberToken1.NumberValue > 0 && numberToken2.NumberValue > 0)
                            {
                                numberToken1.NumberValue = 1;
                            }
                            else
                            { 
                                numberToken1.NumberValue = 0;
                            }
                            break;
                        case TokenTypes.LogicalOr:
                            if (numberToken1.NumberValue > 0 || numberToken2.NumberValue > 0)
                            {
                                numberToken1.NumberValue = 1;
                            }
                            else
                            { 
                                numberToken1.NumberValue = 0;
                            }
                            break;
                        default:
                            break;
                    }

                    numberToken1.Text = numberToken1.NumberValue.ToString();

                    tokens.RemoveToken(patternIndex + 2);    // remove second number token
                    tokens.RemoveToken(patternIndex + 1);    // remove operation token
                }
            }
            while (patternIndex != -1); // if no more patterns were found
        }

        /// <summary>
        /// Strings are compared by exact Text, which is ordinal and case-sensitive. The left token
        /// becomes a Number holding 1 or 0, so the &amp;&amp; and || passes after it can combine
        /// the result.
        /// </summary>
        private void EvalComparersString(TokenCollection tokens, TokenTypes operation)
        {
            int patternIndex = 0;
            do
            {
                patternIndex = tokens.FindPattern(new TokenTypes[] { TokenTypes.StringOrCharacter, operation, TokenTypes.StringOrCharacter });
                if (patternIndex >= 0)
                {
                    Token token1 = tokens[patternIndex];
                    Token token2 = tokens[patternIndex + 2];

                    switch (operation)
                    {
                        case TokenTypes.CompareEquals:
                            if (token1.Text == token2.Text)
                            {
                                token1.NumberValue = 1;
                            }
                            else
                            {
                                token1.NumberValue = 0;
                            }
                            break;
                        case TokenTypes.CompareNotEquals:
                            if (token1.Text != token2.Text)
                            {
                                token1.NumberValue = 1;
                            }
                            else
                            {
                                token1.NumberValue = 0;
                            }
                            break;
                        default:
                            break;
                    }

                    token1.Text = token1.NumberValue.ToString();
                    token1.Type = TokenTypes.Number;

                    tokens.RemoveToken(patternIndex + 2);    // remove second string token
                    tokens.RemoveToken(patternIndex + 1);    // remove operation token
                }
            }
            while (patternIndex != -1); // if no more patterns were found
        }

        /// <summary>
        /// Evaluate the selected byte expression for a number.
        /// </summary>
        /// <param name="tokens">Tokens</param>
        /// <param name="operation">Selected operation</param>
        private void EvalByte(TokenCollection tokens, TokenTypes operation)
        {
            // Only a < or > that is not preceded by a number is read as a byte prefix. A < or >
            // between two numbers is left for EvalComparers, which runs later.
            if (tokens.Count > 0 && tokens[0].Type == operation)
            {
                tokens.Items.Insert(0, new Token(TokenTypes.None)); // dummy token to make <> work from the beginning of the line
            }

            int patternIndex = 0;
            do
            {
                patternIndex = tokens.FindPattern(new TokenTypes[] { TokenTypes.NotNumber, operation, TokenTypes.Number });
                if (patternIndex >= 0)
                {
                    Token numberToken = tokens[patternIndex + 2];

                    switch (operation)
                    {
                        case TokenTypes.SmallerThan:
                            numberToken.NumberValue = Utility.GetLowByte(numberToken.NumberValue);
                            break;
                        case TokenTypes.BiggerThan:
                            numberToken.NumberValue = Utility.GetHighByte(numberToken.NumberValue);
                            break;
                        default:
                            break;
                    }

                    numberToken.Text = numberToken.NumberValue.ToString();

                    tokens.RemoveToken(patternIndex + 1);    // remove operation token
                    tokens.RemoveTokenByType(TokenTypes.None);  // remove <> dummy token
                }
            }
            while (patternIndex != -1); // if no more patterns were found
        }

        /// <summary>
        /// An asterisk that follows a number, a label or a closing bracket is left as
        /// multiplication. Anywhere else it becomes the current address, so "*+2" means the current
        /// address plus 2.
        /// </summary>
        private void AsteriskToMemoryAddress(TokenCollection tokens)
        {
            TokenTypes previousType = TokenTypes.None;
            foreach (Token token in tokens.Items)
            {
                TokenTypes type = token.Type;
                if (type == TokenTypes.Asterisk)
                { 
                    if (previousType != TokenTypes.Number && 
                        previousType != TokenTypes.Label && 
                        previousType != TokenTypes.BracketClose)
                    {
                        token.Type = TokenTypes.Number;
                        token.NumberType = NumberTypes.Hexadecimal;
                        token.NumberValue = target.GetCurrentAddress();
                        token.Text = token.NumberValue.ToString();
                    }
                }
                previousType = type;
            }
        }

        /// <summary>
        /// This applies only to lines where a mnemonic is directly followed by '#'. A quoted token
        /// of exactly one character becomes its ASCII code, so 'A' becomes 65. Longer quoted text
        /// is left as it is, and a non-ASCII character encodes as '?' (63).
        /// </summary>
        private void ImmediateCharacterToNumber(TokenCollection tokens)
        {
            // change immediate character to number
            if (tokens.FindPattern(new TokenTypes[] { TokenTypes.Mnemonic, TokenTypes.Hash }) >= 0)
            {
                foreach (Token token in tokens.Items)
                {
                    if (token.Type == TokenTypes.QuoteSingle || token.Type == TokenTypes.QuoteDouble)
                    {
                        if (token.Text.Length == 1)
                        {
                            token.Type = TokenTypes.Number;
                            token.NumberValue = Encoding.ASCII.GetBytes(token.Text)[0];
                            token.NumberType = NumberTypes.Hexadecimal;
                            continue;
                        }
                    }
                }
            }
        }
        #endregion
    }
}
