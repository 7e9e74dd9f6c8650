/*
 * Operand kinds: none, 8- to 32-bit numbers, or 8- and 16-bit relative offsets.
 */
namespace Assembler
{
    public enum InstructionParameterTypes
    {
        None,
        Num8,
        Num16,
        Num24,
        Num32,
        Rel8,
        Rel16
    }
}
