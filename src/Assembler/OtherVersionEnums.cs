using System.Linq;

namespace Assembler
{
    /// <summary>
    /// Cannot be instantiated, because its only constructor is private.
    /// </summary>
    public class Enums
    {
        private Enums()
        {
        }
    }

    /// <summary>
    /// Available CPU types for the assembler.
    /// </summary>
    public enum CpuTypes
    {   
        /// <summary>
        /// None of these enums set explicit values, so members are numbered 0, 1, 2 in the order
        /// listed. Reordering them changes their numeric values.
        /// </summary>
        MOS6502,        // MOS 6502
        MOS65C02,       // MOS 65C02
    }

    /// <summary>
    /// Assembler modes.
    /// </summary>
    public enum AssemblerModes
    {
        SourceCode,     // Normal parsing of the sourcecode
        LoadDump,       // Do not parse anything from the sourcecode but reuse any lables, segments and settings that are in the file
        Disassemble,    // Translate the incoming assembly text file to opcode human readable listing
    }

    /// <summary>
    /// Output modes.
    /// </summary>
    public enum OutputModes
    {
        Normal,         // Regular output
        Verbose,        // Include detailed output
        Compact,        // No output at all
    }

    /// <summary>
    /// Error producing modes.
    /// </summary>
    public enum ErrorModes
    {
        Normal,         // Only internal errors cause a return value of 1
        Strict,         // Internal errors and warnings cause a return value of 1
        Panic,          // Minimal amount of errors allowed
    }

    /// <summary>
    /// Available endianness types.
    /// </summary>
    public enum EndianTypes
    {
        Little,
        Big,
    }

    /// <summary>
    /// Endianness type.
    /// </summary>
    public enum EndianType
    { 
        Little,
        Big,
    } 
}
