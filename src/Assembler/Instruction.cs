/*
 * Describes one CPU instruction: its mnemonic, addressing mode, opcode byte and the number of
 * operand bytes that the mode implies. The assembler side calls GetBytes to encode an instruction
 * with its values, and the disassembler calls GetAsText to turn operand bytes read from memory
 * back into text. Both depend on the operand count set in the constructor and on the endianness of
 * the CPU the instruction belongs to.
 */
using System;
using System.Collections.Generic;

namespace Assembler
{
    /// <summary>
    /// CPU instruction.
    /// </summary>
    public class Instruction
    {
        #region Class properties
        /// <summary>
        /// CpuType and Endianness read through this object. The parameterless constructor sets no
        /// CPU.
        /// </summary>
        private Cpu cpu { get; set; } = null;

        #endregion

        #region Public properties
        /// <summary>
        /// The mnemonic instruction.
        /// </summary>
        public string Name { get; set; } = "";

        /// <summary>
        /// The addressing type.
        /// </summary>
        public AddressingTypes AddressingType { get; set; }

        /// <summary>
        /// The opcode.
        /// </summary>
        public byte OpCode { get; set; }

        /// <summary>
        /// Number of operands, excluding the instruction.
        /// </summary>
        public int Operands { get; set; }

        /// <summary>
        /// The CPU for this instruction.
        /// </summary>
        public CpuTypes CpuType
        {
            get{ return cpu.Type; }
        }

        /// <summary>
        /// Endianness type for 16 bit instructions.
        /// </summary>
        public EndianType Endianness
        {
            get { return cpu.Endianness; }
        }
        #endregion

        #region Constructors
        /// <summary>
        /// Constructor.
        /// </summary>
        public Instruction()
        {
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="cpu">Cpu</param>
        /// <param name="name">Instruction name</param>
        /// <param name="addressingType">Addressing type</param>
        /// <param name="opCode">Operation code</param>
        public Instruction(Cpu cpu, string name, AddressingTypes addressingType, byte opCode)
        {
            this.cpu = cpu;
            // Mnemonics are stored in lower case, so listings always show lower-case names.
            this.Name = name.ToLowerInvariant();
            this.AddressingType = addressingType;
            this.OpCode = opCode;
            // The operand count is derived once here; later changes to AddressingType do not
            // update it.
            this.Operands = GetOperandCount(addressingType);
        }
        #endregion

        #region Public methods

        /// <summary>
        /// Returns the operand count based on the addressing type.
        /// </summary>
        /// <param name="addressingType">Addressing type as enum</param>
        /// <returns>Operand count</returns>
        public int GetOperandCount(AddressingTypes addressingType)
        {
            // Modes without a case here, namely None, RegA and Unknown, keep zero operand bytes.
            int operands = 0;

            switch (addressingType)
            {
                case AddressingTypes.Imm8:
                case AddressingTypes.A8:
                case AddressingTypes.A8X:
                case AddressingTypes.A8Y:
                case AddressingTypes.I8:
                case AddressingTypes.I8X:
                case AddressingTypes.I8Y:
                case AddressingTypes.Rel8:
                    operands = 1;
                    break;
                case AddressingTypes.A16:
                case AddressingTypes.A16X:
                case AddressingTypes.A16Y:
                case AddressingTypes.I16:
                case AddressingTypes.I16X:
                    operands = 2;
                    break;
                // Two separate single-byte operands, a zero page address followed by a relative
                // branch offset, rather than one 16-bit value.
                case AddressingTypes.A8Rel8:
                    operands = 2;
                    break;
            }

            return operands;
        }

        /// <summary>
        /// Get the opcode bytes for the instruction.
        /// </summary>
        /// <param name="value">Value or address for the opcode</param>
        /// <param name="value2">Second value for the opcode</param>
        /// <returns>Opcode value bytes</returns>
        public List<byte> GetBytes(int value, int value2)
        {
            List<byte> bytes = new List<byte>();
            bytes.Add(this.OpCode);
            // The opcode always comes first; value2 is used only by the A8Rel8 mode.
            if (this.Operands == 2)
            {
                if (this.AddressingType == AddressingTypes.A8Rel8)
                {
                    bytes.Add(Utility.GetValueByte8(value));
                    bytes.Add(Utility.GetValueByte8(value2));
                }
                else
                {
                    // A 16-bit value is split into two bytes in the CPU's byte order.
                    bytes.AddRange(Utility.GetValueBytes16(value, this.Endianness));
                }
            }
            else if (this.Operands == 1)
            {
                bytes.Add(Utility.GetValueByte8(value));
            }
            return bytes;
        }

        /// <summary>
        /// Get instruction opcode as text.
        /// </summary>
        /// <param name="address">Instruction address</param>
        /// <param name="operands">Instruction operands</param>
        /// <returns>Opcode as text</returns>
        public string GetAsText(int address, params byte[] operands)
        {
            string opCodeAsText = "";
            int value = 0;
            int value2 = 0;

            // When the number of operand bytes does not match the addressing mode, value stays 0
            // and the text shows that.
            if (operands.Length == 2)
            {
                if (this.AddressingType == AddressingTypes.A8Rel8)
                {
                    value = operands[0];
                    int offset = operands[1];
                    // Offset bytes of 128 or more are negative in two's complement. For example,
                    // 0xfe gives (256 - 254) * -1 = -2.
                    if (offset >= 128)
                    {
                        offset = (256 - operands[1]) * -1;
                    }
                    // Branch targets are counted from the end of the three-byte instruction. At
                    // 0x1000 with offset -2, the target is 0x1000 + 3 - 2 = 0x1001.
                    value2 = address + 3 + offset;
                }
                else if (this.Endianness == EndianType.LittleEndian)
                {
                    // In little-endian order the low byte comes first, so the bytes 0x34, 0x12
                    // give 0x1234.
                    value = (operands[1] << 8) | operands[0];
                }
                else
                {
                    value = (operands[0] << 8) | operands[1];
                }
            }
            else if (operands.Length == 1)
            {
                if (this.AddressingType == AddressingTypes.Rel8)
                {
                    int offset = operands[0];
                    if (offset >= 128)
                    {
                        offset = (256 - operands[0]) * -1;
                    }
                    // Counted from the end of the two-byte instruction. At 0x1000, offset 0x10
                    // gives 0x1012, and offset 0xfe gives 0x1000.
                    value = address + 2 + offset;
                }
                else
                { 
                    value = operands[0];
                }
            }

            switch (this.AddressingType)
            {
                case AddressingTypes.Imm8:
                    opCodeAsText = string.Format("{0} #${1:x02}", this.Name, value);
                    break;
                case AddressingTypes.Rel8:
                    // Relative branches print the computed target address, not the raw offset
                    // byte.
                    opCodeAsText = string.Format("{0} ${1:x04}", this.Name, value);
                    break;
                case AddressingTypes.A8:
                    opCodeAsText = string.Format("{0} ${1:x02}", this.Name, value);
                    break;
                case AddressingTypes.A8Rel8:
                    opCodeAsText = string.Format("{0} ${1:x02},${2:x04}", this.Name, value, value2);
                    break;
                case AddressingTypes.A8X:
                    opCodeAsText = string.Format("{0} ${1:x02},x", this.Name, value);
                    break;
                case AddressingTypes.A8Y:
                    opCodeAsText = string.Format("{0} ${1:x02},y", this.Name, value);
                    break;
                case AddressingTypes.A16:
                    opCodeAsText = string.Format("{0} ${1:x04}", this.Name, value);
                    break;
                case AddressingTypes.A16X:
                    opCodeAsText = string.Format("{0} ${1:x04},x", this.Name, value);
                    break;
                case AddressingTypes.A16Y:
                    opCodeAsText = string.Format("{0} ${1:x04},y", this.Name, value);
                    break;
                case AddressingTypes.I8:
                    opCodeAsText = string.Format("{0} (${1:x02})", this.Name, value);
                    break;
                case AddressingTypes.I8X:
                    opCodeAsText = string.Format("{0} (${1:x02},x)", this.Name, value);
                    break;
                case AddressingTypes.I8Y:
                    opCodeAsText = string.Format("{0} (${1:x02}),y", this.Name, value);
                    break;
                case AddressingTypes.I16:
                    opCodeAsText = string.Format("{0} (${1:x04})", this.Name, value);
                    break;
                case AddressingTypes.I16X:
                    opCodeAsText = string.Format("{0} (${1:x04},x)", this.Name, value);
                    break;
                case AddressingTypes.RegA:
                    opCodeAsText = string.Format("{0} a", this.Name);
                    break;
                // None and Unknown print the mnemonic alone; this is how the disassembler's "???"
                // placeholder appears.
                default:
                    opCodeAsText = string.Format("{0}", this.Name);
                    break;
            }
            return opCodeAsText;
        }
        #endregion
    }
}
