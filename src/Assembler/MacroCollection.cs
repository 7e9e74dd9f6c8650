/*
 * Keeps the parsed macros and functions and builds new entries from definition lines. Add and
 * AddFunction each create a Macro, let it parse the line, and append it only on success; otherwise
 * the parse error stays on the code line and null is returned. Names are not checked for
 * duplicates.
 */
using System.Collections.Generic;



namespace Assembler
{
  ///////////////////////////////////////////////////////////////////////////////////////////////////
  /// <summary>
  /// Macro collection.
  /// </summary>
  public class MacroCollection
  {
    // Macro list.
    public List<Macro> Items = new List<Macro>();

    //////////////////////////////////////////////////////////////////////////////////////////////
    /// <summary>
    /// Add macro.
    /// </summary>
    public Macro Add(CodeLine codeLine)
    {
      Macro macro = new Macro();

      // CreateMacro fails on bracket counts other than one pair, repeated argument names or bad
      // default values, so callers must check for null.
      if (macro.CreateMacro(codeLine))
        Items.Add(macro);
      else
        macro = null;

      return macro;
    }

    //////////////////////////////////////////////////////////////////////////////////////////////
    /// <summary>
    /// Add function.
    /// </summary>
    public Macro AddFunction(CodeLine codeLine)
    {
      Macro macro = new Macro();

      // CreateFunction checks only the bracket count and takes the name; it reads no arguments.
      if (macro.CreateFunction(codeLine))
        Items.Add(macro);
      else
        macro = null;

      return macro;
    }

    //////////////////////////////////////////////////////////////////////////////////////////////
    /// <summary>
    /// Contains macro?
    /// </summary>
    public bool Contains(string name)
    {
      if (Get(name) != null)
        return true;

      return false;
    }

    //////////////////////////////////////////////////////////////////////////////////////////////
    /// <summary>
    /// Get macro.
    /// </summary>
    public Macro Get(string name)
    {
      // Comparison is exact and case-sensitive; with duplicate names, the earliest added wins, and
      // null means none matched.
      return Items.Find(itemData => itemData.Name == name);
    }
  }
}
