/*
 * Operand widths valued by their bit count, with None and Invalid as markers.
 */
namespace Assembler
{
    public enum NumberSizes
    {
        None = 0,
        Bit8 = 8,
        Bit16 = 16,
        Bit24 = 24,
        Bit32 = 32,
        Invalid = 1000
    }
}
