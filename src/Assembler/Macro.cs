using System.Collections.Generic;



namespace Assembler
{
  /////////////////////////////////////////////////////////////////////////////////////////////////////
  /// <summary>
  /// Macro/function data.
  /// </summary>
  public class Macro
  {

    // Arguments.
    public List<Token> Arguments { get; set; } = new List<Token>();
    // Code lines.
    public List<CodeLine> CodeLines { get; set; } = new List<CodeLine>();
    // Function?
    public bool IsFunction { get; set; }
    // Name.
    public string Name { get; set; } = "";

    // Argument index/lookup table.
    private Dictionary<string, int> ArgumentIndex = new Dictionary<string, int>();

    /////////////////////////////////////////////////////////////////////////////////////////////////
    /// <summary>
    /// Add code line.
    /// </summary>
    public void AddCodeLine(CodeLine codeLine)
    {
      // Function bodies are never stored here; a function call is emitted through the
      // function-call mnemonic instead.
      if (IsFunction)
        return;

      // Labels named like an argument are retyped as MacroArg so an expansion can substitute them.
      // The line's tokens are changed in place.
      foreach (Token token in codeLine.TokenList)
        if (token.Type == TokenTypes.Label && ArgumentExists(token.Text))
          token.Type = TokenTypes.MacroArg;

      CodeLines.Add(codeLine);
    }

    /////////////////////////////////////////////////////////////////////////////////////////////////
    /// <summary>
    /// Creates a new macro.
    /// </summary>
    public bool CreateMacro(CodeLine codeLine)
    {
      // Check for right amount of brackets.
      if (codeLine.Tokens.CountTokenType(TokenTypes.BracketOpen) != 1 || codeLine.Tokens.CountTokenType(TokenTypes.BracketClose) != 1)
      {
        codeLine.ParserError = ParserErrorTypes.InvalidSyntax;
        codeLine.ParserErrorText = "Invalid Macro format, too many or missing brackets.";
        return false;
      }

      // Tokenize the label.
      int index = codeLine.Tokens.GetTokenIndex(TokenTypes.Macro);
      // The bracket-open token is expected right after the macro name, hence the skip of two
      // tokens.
      Name = codeLine.Tokens[index].Text;

      // Skip macro and bracket open.
      index += 2;

      // Process all arguments.
      Token token = null;
      // Runs until the closing bracket. Each argument is a label, optionally followed by '=' and a
      // default, and the comma is skipped when present.
      while (true)
      {
        // Next argument?
        token = codeLine.Tokens[index];
        if (token.Type == TokenTypes.Label)
        {
          Token tokenArg = new Token(TokenTypes.MacroArg);
          tokenArg.Text = token.Text;

          // Check for duplicate names.
          if (ArgumentExists(tokenArg.Text))
          {
            // Names must be unique because BuildArgumentIndex adds them as dictionary keys, which
            // would throw on a duplicate.
            codeLine.ParserError = ParserErrorTypes.InvalidSyntax;
            codeLine.ParserErrorText = "Repeated Macro argument name.";
            return false;
          }

          // Is there a default argument?
          if (codeLine.Tokens.GetTokenType(index + 1) == TokenTypes.Equals)
          {
            index += 2;

            token = codeLine.Tokens[index];
            // A default can only be a label, a number or a quoted string.
            if (token.Type == TokenTypes.Label || token.Type == TokenTypes.Number || token.Type == TokenTypes.QuoteSingle || token.Type == TokenTypes.QuoteDouble)
              tokenArg.DefaultValue = token;
            else
            {
              codeLine.ParserError = ParserErrorTypes.InvalidSyntax;
              codeLine.ParserErrorText = "Invalid value type for default argument value.";
              return false;
            }
          }

          // Add argument.
          Arguments.Add(tokenArg);

          // Skip past label.
          index++;

          // Skip past comma and continue.
          if (codeLine.Tokens.GetTokenType(index) == TokenTypes.Comma)
            index++;

          continue;
        }

        // Done with all arguments.
        else if (token.Type == TokenTypes.BracketClose)
          break;

        // Unexpected character.
        else
        {
          codeLine.ParserError = ParserErrorTypes.InvalidSyntax;
          codeLine.ParserErrorText = "Invalid argument type, must be a Label.";
          return false;
        }
      }

      return true;
    }

    /////////////////////////////////////////////////////////////////////////////////////////////////
    /// <summary>
    /// Creates a new function.
    /// </summary>
    public bool CreateFunction(CodeLine codeLine)
    {
      // Check for right amount of brackets.
      if (codeLine.Tokens.CountTokenType(TokenTypes.BracketOpen) != 1 || codeLine.Tokens.CountTokenType(TokenTypes.BracketClose) != 1)
      {
        codeLine.ParserError = ParserErrorTypes.InvalidSyntax;
        codeLine.ParserErrorText = "Invalid Function format, too many brackets.";
        return false;
      }

      // Tokenize the label.
      int index = codeLine.Tokens.GetTokenIndex(TokenTypes.Macro);
      // Only the name is taken; arguments of a function are not parsed.
      Name = codeLine.Tokens[index].Text;

      // Mark it as a function.
      IsFunction = true;

      return true;
    }

    /////////////////////////////////////////////////////////////////////////////////////////////////
    /// <summary>
    /// Clone.
    /// </summary>
    public Macro Clone()
    {
      // Arguments and code lines are cloned one by one because an expansion overwrites their
      // tokens. The argument index is not copied, so BuildArgumentIndex must be called on the
      // clone before GetArgumentIndex.
      Macro clone = new Macro();
      clone.Name = Name;
      clone.IsFunction = IsFunction;

      // Copy arguments.
      foreach (Token token in Arguments)
        clone.Arguments.Add(token.Clone());

      // Copy code lines.
      foreach (CodeLine codeLine in CodeLines)
        clone.CodeLines.Add(codeLine.Clone());

      return clone;
    }

    /////////////////////////////////////////////////////////////////////////////////////////////////
    /// <summary>
    /// Get argument by name.
    /// </summary>
    public Token GetArgument(string name)
    {
      // The first match wins. Returns null when no argument has that name.
      foreach (Token token in Arguments)
        if (token.Text == name)
          return token;

      return null;
    }

    /////////////////////////////////////////////////////////////////////////////////////////////////
    /// <summary>
    /// Argument name exists?
    /// </summary>
    private bool ArgumentExists(string name)
    {
      if (GetArgument(name) != null)
        return true;

      return false;
    }

    /////////////////////////////////////////////////////////////////////////////////////////////////
    /// <summary>
    /// Build argument look-up table.
    /// </summary>
    public void BuildArgumentIndex()
    {
      // Positions follow the order of Arguments, so (a, b, c) maps b to 1.
      ArgumentIndex.Clear();

      int index = 0;
      foreach (Token token in Arguments)
      {
        ArgumentIndex.Add(token.Text, index);
        index++;
      }
    }

    /////////////////////////////////////////////////////////////////////////////////////////////////
    /// <summary>
    /// Get argument index.
    /// </summary>
    public int GetArgumentIndex(string name)
    {
      // Throws KeyNotFoundException for a name that was not indexed, including when
      // BuildArgumentIndex was never called.
      return ArgumentIndex[name];
    }

    /// <summary>
    /// To string override.
    /// </summary>
    public override string ToString()
    {
      return string.Format("{0}()", Name);
    }
  }
}
