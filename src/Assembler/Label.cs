using System;

namespace Assembler
{
    /// <summary>
    /// Label that points at a code address.
    /// </summary>
    public class Label
    {
        #region Public properties
        /// <summary>
        /// Label name.
        /// </summary>
        public string Name { get; set; } = "";

        /// <summary>
        /// Label type.
        /// </summary>
        public LabelTypes Type { get; set; }

        /// <summary>
        /// Label value, usually an address.
        /// </summary>
        public int Value { get; set; }

        /// <summary>
        /// Local the label is only avaialbe to the top level code block.
        /// </summary>
        public bool IsLocal { get; set; }

        /// <summary>
        /// Regional labels can be enclosed inside other code blocks, e.g. procedures or macros.
        /// </summary>
        public bool IsRegional { get; set; }

        /// <summary>
        /// Line number start for scope reference (regional/local labels).
        /// </summary>
        public int LineNumberStart { get; set; }

        /// <summary>
        /// Line number where the scope ends (regional/local labels).
        /// </summary>
        public int LineNumberEnd { get; set; }

        /// <summary>
        /// Set if the value is defined as relocatable.
        /// </summary>
        public bool IsRelocatable { get; set; }
        #endregion

        #region Constructors

        /// <summary>
        /// Constructor.
        /// </summary>
        public Label()
        {
        }
        #endregion

        #region Public methods

        /// <summary>
        /// Overridden ToString.
        /// </summary>
        /// <returns>Name and value as text</returns>
        public override string ToString()
        {
            // The value is printed in decimal.
            return string.Format("{0} : {1}", Name, Value) ;
        }

        /// <summary>
        /// Check if this label is in the scope of the given source code line number.
        /// </summary>
        /// <param name="lineNumber">Source code line number</param>
        /// <returns>True if label is in the given scope</returns>
        public bool IsInScope(int lineNumber)
        {
            // Labels that are neither local nor regional are in scope on every line.
            bool isInScope = true;
            if (this.IsLocal || this.IsRegional)
            { 
                // Both ends of the scope are inclusive, and an end of 0 means the scope is
                // open-ended. With start 10 and end 0, every line from 10 onward is in scope.
                isInScope = this.LineNumberStart <= lineNumber &&
                    (this.LineNumberEnd == 0 || this.LineNumberEnd >= lineNumber);
            }
            return isInScope;
        }
        #endregion
    }
}
