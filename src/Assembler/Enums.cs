namespace Assembler
{
    /// <summary>
    /// The addressing modes of an instruction operand
    /// </summary>
    public enum AddressingTypes
    {
        /// <summary>
        /// The 8 and 16 in these names give the operand size in bytes: 1 for 8 and 2 for 16. A8Rel8
        /// holds two separate single bytes, while None, RegA and Unknown have no operand bytes.
        /// </summary>
        None = 0,
        RegA = 1,
        Imm8 = 2,
        Rel8 = 3,
        A8Rel8 = 4,
        A8 = 5,
        A8X = 6,
        A8Y = 7,
        A16 = 8,
        A16X = 9,
        A16Y = 10,
        I8 = 11,
        I8X = 12,
        I8Y = 13,
        I16 = 14,
        I16X = 15,
        Unknown = 16
    }

    /// <summary>
    /// The supported target CPU types
    /// </summary>
    public enum CpuTypes
    {
        None = 0,
        M6502 = 1,
        W65C02 = 2,
        W65SC02 = 3,
        W65C816 = 4
    }

    /// <summary>
    /// The byte order of multi-byte values
    /// </summary>
    public enum EndianType
    {
        /// <summary>
        /// Sets the order of the two bytes in 16-bit operands; LittleEndian stores the low byte
        /// first.
        /// </summary>
        LittleEndian = 0,
        BigEndian = 1
    }

    /// <summary>
    /// The output file types
    /// </summary>
    public enum FileTypes
    {
        Bin = 0,
        H6X = 1,
        D64 = 2,
        T64 = 3
    }

    /// <summary>
    /// The kinds of labels
    /// </summary>
    public enum LabelTypes
    {
        MemoryAddress = 0,
        Constant = 1,
        Variable = 2
    }

    /// <summary>
    /// The number formats
    /// </summary>
    public enum NumberTypes
    {
        None = 0,
        Decimal = 1,
        Hexadecimal = 2,
        Binary = 3
    }

    /// <summary>
    /// The contexts in which the parser is called
    /// </summary>
    public enum ParserCallTypes
    {
        Default = 0,
        If = 1,
        Loop = 2,
        MacroFunction = 3,
        While = 4
    }

    /// <summary>
    /// The parser error types
    /// </summary>
    public enum ParserErrorTypes
    {
        None = 0,
        InvalidFile = 1,
        InvalidToken = 2,
        /// <summary>
        /// Also set when the expression evaluator throws.
        /// </summary>
        InvalidSyntax = 3,
        InvalidFirstTokenType = 4,
        InvalidMacro = 5,
        MultipleLabels = 6,
        MultipleDirectives = 7,
        MultipleMnemonics = 8,
        OutOfMemory = 9
    }

    /// <summary>
    /// The parser passes
    /// </summary>
    public enum ParserModes
    {
        Pass1 = 0,
        Pass2 = 1
    }

    /// <summary>
    /// The CPU register types
    /// </summary>
    public enum RegisterTypes
    {
        None = 0,
        A = 1,
        B = 2,
        C = 3,
        D = 4,
        E = 5,
        F = 6,
        H = 7,
        I = 8,
        L = 9,
        AF = 10,
        BC = 11,
        DE = 12,
        HL = 13,
        R = 14,
        IX = 15,
        IY = 16,
        X = 17,
        Y = 18,
        PC = 19,
        SP = 20
    }

    /// <summary>
    /// The token error types
    /// </summary>
    public enum TokenErrorTypes
    {
        None = 0,
        InvalidToken = 1,
        InvalidDirective = 2,
        InvalidNumber = 3,
        InvalidCharacter = 4,
        InvalidString = 5
    }

    /// <summary>
    /// The token types
    /// </summary>
    public enum TokenTypes
    {
        None = 0,
        Unknown = 1,
        Keyword = 2,
        Comment = 3,
        Label = 4,
        Directive = 5,
        Mnemonic = 6,
        Macro = 7,
        MacroArg = 8,
        Number = 9,
        Auto = 10,
        RegisterA = 11,
        RegisterX = 12,
        RegisterY = 13,
        RegisterPC = 14,
        RegisterSP = 15,
        /// <summary>
        /// Asterisk means multiplication only after a number, a label or a closing bracket.
        /// Elsewhere it is replaced with the current address.
        /// </summary>
        Asterisk = 16,
        Comma = 17,
        Equals = 18,
        Hash = 19,
        Plus = 20,
        Minus = 21,
        Colon = 22,
        Caret = 23,
        Ampersand = 24,
        Pipe = 25,
        Slash = 26,
        BracketOpen = 27,
        BracketClose = 28,
        QuoteSingle = 29,
        QuoteDouble = 30,
        SmallerThan = 31,
        /// <summary>
        /// SmallerThan and BiggerThan act both as low and high byte prefixes and as comparisons.
        /// The evaluator decides which by whether a number stands before them.
        /// </summary>
        BiggerThan = 32,
        ShiftLeft = 33,
        ShiftRight = 34,
        CompareEquals = 35,
        CompareNotEquals = 36,
        CompareSmallerEquals = 37,
        CompareBiggerEquals = 38,
        LogicalAnd = 39,
        LogicalOr = 40,
        /// <summary>
        /// NotNumber appears in the evaluator's pattern searches as the left neighbour of a unary
        /// sign or byte prefix.
        /// </summary>
        NotNumber = 41,
        StringOrCharacter = 42,
        Any = 43
    }
}
