/*
 * Describes the 65816/65802 processor to the assembler. The constructor sets its identity and
 * little-endian byte order, starts in emulation mode with 8-bit memory and index widths, and then
 * fills the register list and the opcode table. While code is assembled, UpdateFlags follows the
 * processor status through the instructions that change it. GetPreferredAddressingFormat reads the
 * tracked memory and index widths to choose between the 8-bit and 16-bit immediate entries, which
 * share one opcode. GetRegister and the two function-call helpers map source text and calls onto
 * registers and table entries.
 */
using System;
using System.Collections.Generic;

namespace Assembler
{
    /// <summary>
    /// 65816/65802
    /// </summary>
    public class Cpu65816 : Cpu
    {
        /// <summary>
        /// Sets up the reset state in emulation mode, with FlagMemory and FlagIndexRegister both
        /// true. GetPreferredAddressingFormat treats true as 8-bit width, so immediates stay 8-bit
        /// until a rep instruction or an xce that leaves emulation clears these flags. Registers
        /// are added before instructions, so both lists are filled by the time the constructor
        /// returns.
        /// </summary>
        public Cpu65816()
        {
            Name = "65816";
            Type = CpuTypes.Cpu65816;
            Endianness = EndianType.LittleEndian;

            ExtensionsAllowed = true;

            // Flags
            Has24Bit = true;
            // These three flags together describe the state the processor starts in. UpdateFlags
            // keeps them consistent afterwards, and xce forces memory and index back to true
            // whenever emulation is set again.
            FlagEmulation = true;
            FlagMemory = true;
            FlagIndexRegister = true;

            // Add Registers
            AddRegisters();

            // Add Instructions
            AddInstructions();
        }

        /// <summary>
        /// Matches register names without regard to case, so "A" and "a" both give RegisterTypes.A.
        /// Any other name, including "b" or "d", gives RegisterTypes.None. The name must not be
        /// null, because ToLowerInvariant is called on it directly.
        /// </summary>
        public override RegisterTypes GetRegister(string name)
        {
            // None is the fallback value, returned by the default branch when no case matches.
            RegisterTypes reg = RegisterTypes.None;

            switch (name.ToLowerInvariant())
            {
                // The position of the default branch does not matter: C# tests every case label
                // before it falls back to default.
                default:
                    break;

                case "a":
                    reg = RegisterTypes.A;
                    break;

                case "x":
                    reg = RegisterTypes.X;
                    break;

                case "y":
                    reg = RegisterTypes.Y;
                    break;

                case "s":
                    reg = RegisterTypes.S;
                    break;
            }

            return reg;
        }

        /// <summary>
        /// Supplies the instruction used to call a function: jsr with a 16-bit absolute operand
        /// pattern, taken from the table that AddInstructions builds.
        /// </summary>
        public override Instruction GetInstruction_Function()
        {
            return GetInstruction("jsr", "{Num16}");
        }

        /// <summary>
        /// Supplies the instruction that returns from a function: rts with an empty operand
        /// pattern.
        /// </summary>
        public override Instruction GetInstruction_FunctionEnd()
        {
            return GetInstruction("rts", "");
        }

        /// <summary>
        /// Updates the tracked processor flags after an instruction is assembled. Each branch
        /// checks for one mnemonic and returns as soon as it matches, and instructions not checked
        /// here leave every flag unchanged. Only rep and sep read the encoded bytes.
        /// </summary>
        public override void UpdateFlags(Instruction instruction, List<byte> bytes)
        {
            // Set Flags
            if (instruction.Name == "sec")
            {
                // sec and clc only change the tracked carry. The carry matters later because xce
                // swaps it into the emulation flag.
                FlagCarry = true;
                return;
            }

            if (instruction.Name == "clc")
            {
                FlagCarry = false;
                return;
            }

            // sei and cli set and clear the interrupt-disable flag.
            if (instruction.Name == "sei")
            {
                FlagIrqDisable = true;
                return;
            }

            if (instruction.Name == "cli")
            {
                FlagIrqDisable = false;
                return;
            }

            // sed and cld set and clear decimal mode.
            if (instruction.Name == "sed")
            {
                FlagDecimalMode = true;
                return;
            }

            if (instruction.Name == "cld")
            {
                FlagDecimalMode = false;
                return;
            }

            // xce swaps carry and emulation. Example: clc followed by xce gives carry=true and
            // emulation=false, which is native mode, and the width flags stay as they were. sec
            // followed by xce gives emulation=true and carry equal to the old emulation value.
            if (instruction.Name == "xce")
            {
                // Exchange carry and emulation; emulation mode forces 8-bit memory and index registers
                bool carry = FlagCarry;
                FlagCarry = FlagEmulation;
                FlagEmulation = carry;
                // Going back into emulation forces both widths to 8-bit. Without this, a later lda
                // # could still be assembled with a 16-bit immediate that the processor would not
                // read.
                if (FlagEmulation) { FlagMemory = true; FlagIndexRegister = true; }
                return;
            }
			
			// rep clears and sep sets each status bit named in its mask operand. Bits 0x02, 0x40
			// and 0x80 are not tracked and are ignored.
			if (instruction.Name == "rep" || instruction.Name == "sep")
            {
                // bytes[0] is the opcode and bytes[1] is the mask byte from the "#{Num8}" operand.
                // The list must hold at least two bytes.
                byte flags = bytes[1];

                bool set = true;
                // set is true for sep and false for rep, so one mask test serves both
                // instructions.
                if (instruction.Name == "rep") { set = false; }

                // Example: rep #$30 has bits 0x10 and 0x20 set, so FlagIndexRegister and
                // FlagMemory both become false, and lda #, ldx # and the other listed opcodes then
                // take the "#{Num16}" form. sep #$20 sets only FlagMemory back to true.
                if ((flags & 0x1) > 0)		// C
                {
                    FlagCarry = set;
                }

                if ((flags & 0x4) > 0)		// Irq
                {
                    FlagIrqDisable = set;
                }

                if ((flags & 0x8) > 0)		// D
                {
                    FlagDecimalMode = set;
                }

                // Bit 0x10 controls the width of the X and Y registers, which decides the
                // immediate size for ldx, ldy, cpx and cpy.
                if ((flags & 0x10) > 0)		// Index
                {
                    FlagIndexRegister = set;
                }

                // Bit 0x20 controls the width of the accumulator and memory, which decides the
                // immediate size for lda, adc, and, ora, eor, cmp, sbc and bit.
                if ((flags & 0x20) > 0)		// Memory
                {
                    FlagMemory = set;
                }
            }
        }

        /// <summary>
        /// Returns the operand pattern that should be preferred for an opcode that has several
        /// table entries. The immediate opcodes are registered as both "#{Num8}" and "#{Num16}", so
        /// this picks the 16-bit entry when the relevant width flag is clear. An empty string means
        /// no preference, both for opcodes not listed here and when the width is 8-bit.
        /// </summary>
        public override string GetPreferredAddressingFormat(byte opcode)
        {
            string format = "";

            switch (opcode)
            {
                // ADDR + M
                case 0x09: // ORA
                case 0x29: // AND
                case 0x49: // EOR
                case 0x69: // ADC
                case 0x89: // BIT
                case 0xA9: // LDA
                case 0xC9: // CMP
                case 0xE9: // SBC
                    // With FlagMemory true the accumulator is 8-bit, so no preference is returned.
                    // Example: after rep #$20, opcode 0xA9 (lda) yields "#{Num16}".
                    if (FlagMemory) { break; }
                    format = "#{Num16}";
                    break;

                // ADDR + X
                case 0xA0: // LDY
                case 0xA2: // LDX
                case 0xC0: // CPY
                case 0xE0: // CPX
                    // With FlagIndexRegister true, X and Y are 8-bit and no preference is
                    // returned. After rep #$10, opcodes 0xA0, 0xA2, 0xC0 and 0xE0 yield
                    // "#{Num16}".
                    if (FlagIndexRegister) { break; }
                    format = "#{Num16}";
                    break;
            }

            return format;
        }

        /// <summary>
        /// Fills the register list in the order A, X, Y, S. These are the same four names that
        /// GetRegister recognises.
        /// </summary>
        protected void AddRegisters()
        {
            Registers.Add(RegisterTypes.A);
            Registers.Add(RegisterTypes.X);
            Registers.Add(RegisterTypes.Y);
            Registers.Add(RegisterTypes.S);
        }

        /// <summary>
        /// Builds the opcode table. Each call gives a mnemonic, an operand pattern made of the
        /// placeholders {Num8}, {Num16}, {Num24}, {Rel8} and {Rel16}, and the opcode byte. A '|'
        /// separates alternatives, as in the "bcc|blt" and "eor|xor" aliases and in patterns such
        /// as "{Rel8}|{Num8}". The number in each group's comment is the group's count and the
        /// letters are the flags it affects.
        /// </summary>
        protected void AddInstructions()
        {
            string name = "";

            // adc (80) _C
            name = "adc";
            // The immediate form appears twice with the same opcode, 0x69. Which width is used
            // depends on the tracked FlagMemory, through GetPreferredAddressingFormat.
            AddInstruction(name, "#{Num8}", 0x69);
            AddInstruction(name, "#{Num16}", 0x69);
            AddInstruction(name, "{Num8}", 0x65);
            AddInstruction(name, "{Num8},x", 0x75);
            AddInstruction(name, "{Num16}", 0x6D);
            AddInstruction(name, "{Num16},x", 0x7D);
            AddInstruction(name, "{Num16},y", 0x79);
            AddInstruction(name, "({Num8},x)", 0x61);
            AddInstruction(name, "({Num8}),y", 0x71);
            AddInstruction(name, "({Num8})", 0x72);
            // ",s" forms address relative to the stack pointer, and "({Num8},s),y" is the
            // indirect-indexed version of that.
            AddInstruction(name, "{Num8},s", 0x63);
            AddInstruction(name, "({Num8},s),y", 0x73);
            // {Num24} forms take a full 24-bit long address, which the constructor allows by
            // setting Has24Bit.
            AddInstruction(name, "{Num24}", 0x6F);
            AddInstruction(name, "{Num24},x", 0x7F);
            // Square brackets mark indirect-long forms, which read a 24-bit pointer from an 8-bit
            // address.
            AddInstruction(name, "[{Num8}]", 0x67);
            AddInstruction(name, "[{Num8}],y", 0x77);

            // and (72) _C
            name = "and";
            AddInstruction(name, "#{Num8}", 0x29);
            AddInstruction(name, "#{Num16}", 0x29);
            AddInstruction(name, "{Num8}", 0x25);
            AddInstruction(name, "{Num8},x", 0x35);
            AddInstruction(name, "{Num16}", 0x2D);
            AddInstruction(name, "{Num16},x", 0x3D);
            AddInstruction(name, "{Num16},y", 0x39);
            AddInstruction(name, "({Num8},x)", 0x21);
            AddInstruction(name, "({Num8}),y", 0x31);
            AddInstruction(name, "({Num8})", 0x32);
            AddInstruction(name, "{Num8},s", 0x23);
            AddInstruction(name, "({Num8},s),y", 0x33);
            AddInstruction(name, "{Num24}", 0x2F);
            AddInstruction(name, "{Num24},x", 0x3F);
            AddInstruction(name, "[{Num8}]", 0x27);
            AddInstruction(name, "[{Num8}],y", 0x37);

            // asl (23), NZC
            name = "asl";
            // The pattern "|a" has an empty alternative, so the accumulator form accepts either a
            // bare "asl" or "asl a".
            AddInstruction(name, "|a", 0x0A);
            AddInstruction(name, "{Num8}", 0x06);
            AddInstruction(name, "{Num8},x", 0x16);
            AddInstruction(name, "{Num16}", 0x0E);
            AddInstruction(name, "{Num16},x", 0x1E);

            // bit (10) _Z, _NV
            name = "bit";
            // bit has an immediate form, and 0x89 is listed in GetPreferredAddressingFormat, so
            // its width also follows FlagMemory.
            AddInstruction(name, "#{Num8}", 0x89);
            AddInstruction(name, "#{Num16}", 0x89);
            AddInstruction(name, "{Num8}", 0x24);
            AddInstruction(name, "{Num16}", 0x2C);
            AddInstruction(name, "{Num8},x", 0x34);
            AddInstruction(name, "{Num16},x", 0x3C);

            // branching (16)
            AddInstruction("bpl", "{Rel8}|{Num8}", 0x10);
            AddInstruction("bmi", "{Rel8}|{Num8}", 0x30);
            AddInstruction("bvc", "{Rel8}|{Num8}", 0x50);
            AddInstruction("bvs", "{Rel8}|{Num8}", 0x70);
            AddInstruction("bra", "{Rel8}|{Num8}", 0x80);

            AddInstruction("bcc|blt", "{Rel8}|{Num8}", 0x90);
            AddInstruction("bcs|bge", "{Rel8}|{Num8}", 0xB0);

            AddInstruction("bne", "{Rel8}|{Num8}", 0xD0);
            AddInstruction("beq", "{Rel8}|{Num8}", 0xF0);

            // brl is the long branch, with a 16-bit relative target instead of the 8-bit one the
            // other branches use.
            AddInstruction("brl", "{Rel16}|{Num8}", 0x82); //16

            // break & coprocessor (8)
            name = "brk";
            AddInstruction(name, "{Num8}", 0x00);
            // The form without an operand adds a 0x00 byte after the opcode, so it encodes to the
            // same length as the "{Num8}" form.
            AddInstruction(name, "", 0x00).AdditionalOpcodeBytes.Add(0x00);

            name = "cop";
            AddInstruction(name, "{Num8}", 0x02);
            // cop follows the same two-form scheme as brk.
            AddInstruction(name, "", 0x02).AdditionalOpcodeBytes.Add(0x00);

            // cmp (80) _NZC
            name = "cmp";
            AddInstruction(name, "#{Num8}", 0xC9);
            AddInstruction(name, "#{Num16}", 0xC9);
            AddInstruction(name, "{Num8}", 0xC5);
            AddInstruction(name, "{Num8},x", 0xD5);
            AddInstruction(name, "{Num16}", 0xCD);
            AddInstruction(name, "{Num16},x", 0xDD);
            AddInstruction(name, "{Num16},y", 0xD9);
            AddInstruction(name, "({Num8},x)", 0xC1);
            AddInstruction(name, "({Num8}),y", 0xD1);
            AddInstruction(name, "({Num8})", 0xD2);
            AddInstruction(name, "{Num8},s", 0xC3);
            AddInstruction(name, "({Num8},s),y", 0xD3);
            AddInstruction(name, "{Num24}", 0xCF);
            AddInstruction(name, "{Num24},x", 0xDF);
            AddInstruction(name, "[{Num8}]", 0xC7);
            AddInstruction(name, "[{Num8}],y", 0xD7);

            // cpx (12) _NZC
            name = "cpx";
            // cpx and cpy have 16-bit immediates that follow FlagIndexRegister, not FlagMemory.
            AddInstruction(name, "#{Num8}", 0xE0);
            AddInstruction(name, "#{Num16}", 0xE0);
            AddInstruction(name, "{Num8}", 0xE4);
            AddInstruction(name, "{Num16}", 0xEC);

            // cpy (12) _NZC
            name = "cpy";
            AddInstruction(name, "#{Num8}", 0xC0);
            AddInstruction(name, "#{Num16}", 0xC0);
            AddInstruction(name, "{Num8}", 0xC4);
            AddInstruction(name, "{Num16}", 0xCC);

            // dec (7) NZ
            name = "dec";
            AddInstruction(name, "|a", 0x3A);
            AddInstruction(name, "{Num8}", 0xC6);
            AddInstruction(name, "{Num8},x", 0xD6);
            AddInstruction(name, "{Num16}", 0xCE);
            AddInstruction(name, "{Num16},x", 0xDE);

            // inc (7) NZ
            name = "inc";
            AddInstruction(name, "|a", 0x1A);
            AddInstruction(name, "{Num8}", 0xE6);
            AddInstruction(name, "{Num8},x", 0xF6);
            AddInstruction(name, "{Num16}", 0xEE);
            AddInstruction(name, "{Num16},x", 0xFE);

            // eor (80) _NZ
            name = "eor|xor";
            AddInstruction(name, "#{Num8}", 0x49);
            AddInstruction(name, "#{Num16}", 0x49);
            AddInstruction(name, "{Num8}", 0x45);
            AddInstruction(name, "{Num8},x", 0x55);
            AddInstruction(name, "{Num16}", 0x4D);
            AddInstruction(name, "{Num16},x", 0x5D);
            AddInstruction(name, "{Num16},y", 0x59);
            AddInstruction(name, "({Num8},x)", 0x41);
            AddInstruction(name, "({Num8}),y", 0x51);
            AddInstruction(name, "({Num8})", 0x52);
            AddInstruction(name, "{Num8},s", 0x43);
            AddInstruction(name, "({Num8},s),y", 0x53);
            AddInstruction(name, "{Num24}", 0x4F);
            AddInstruction(name, "{Num24},x", 0x5F);
            AddInstruction(name, "[{Num8}]", 0x47);
            AddInstruction(name, "[{Num8}],y", 0x57);

            // flag operations
            AddInstruction("clc", "", 0x18); // C = 0
            AddInstruction("cld", "", 0xD8); // D = 0
            AddInstruction("cli", "", 0x58); // I = 0
            AddInstruction("clv", "", 0xB8); // V = 0

            AddInstruction("sec", "", 0x38); // C = 1
            AddInstruction("sed", "", 0xF8); // D = 1
            AddInstruction("sei", "", 0x78); // I = 1

            // jmp (11) PC
            AddInstruction("jmp", "{Num16}|{Num8}", 0x4C); //16 bit
            AddInstruction("jmp", "({Num16})|({Num8})", 0x6C);
            AddInstruction("jmp", "({Num16},x)|({Num8},x)", 0x7C);

            // Long jumps are reachable as either jmp or jml. Both the 24-bit form and the
            // bracketed indirect-long form use these mnemonics.
            AddInstruction("jmp|jml", "{Num24}", 0x5C);
            AddInstruction("jmp|jml", "[{Num16}]|[{Num8}]", 0xDC);

            // jsr (3) Stack = PCL PCH, PC = Addr16/Num24
            AddInstruction("jsr", "{Num16}|{Num8}", 0x20);
            AddInstruction("jsr", "({Num16},x)|({Num8},x)", 0xFC);
            AddInstruction("jsr|jsl", "{Num24}", 0x22);

            // lda (10) _NZ
            name = "lda";
            AddInstruction(name, "#{Num8}", 0xA9);
            AddInstruction(name, "#{Num16}", 0xA9);
            AddInstruction(name, "{Num8}", 0xA5);
            AddInstruction(name, "{Num8},x", 0xB5);
            AddInstruction(name, "{Num16}", 0xAD);
            AddInstruction(name, "{Num16},x", 0xBD);
            AddInstruction(name, "{Num16},y", 0xB9);
            AddInstruction(name, "({Num8},x)", 0xA1);
            AddInstruction(name, "({Num8}),y", 0xB1);
            AddInstruction(name, "({Num8})", 0xB2);
            AddInstruction(name, "{Num8},s", 0xA3);
            AddInstruction(name, "({Num8},s),y", 0xB3);
            AddInstruction(name, "{Num24}", 0xAF);
            AddInstruction(name, "{Num24},x", 0xBF);
            AddInstruction(name, "[{Num8}]", 0xA7);
            AddInstruction(name, "[{Num8}],y", 0xB7);

            // ldx (6) _NZ
            name = "ldx";
            // ldx indexes only with y, and ldy only with x, since neither can use its own register
            // as the index.
            AddInstruction(name, "#{Num8}", 0xA2);
            AddInstruction(name, "#{Num16}", 0xA2);
            AddInstruction(name, "{Num8}", 0xA6);
            AddInstruction(name, "{Num8},y", 0xB6);
            AddInstruction(name, "{Num16}", 0xAE);
            AddInstruction(name, "{Num16},y", 0xBE);

            // ldy (6) _NZ
            name = "ldy";
            AddInstruction(name, "#{Num8}", 0xA0);
            AddInstruction(name, "#{Num16}", 0xA0);
            AddInstruction(name, "{Num8}", 0xA4);
            AddInstruction(name, "{Num8},x", 0xB4);
            AddInstruction(name, "{Num16}", 0xAC);
            AddInstruction(name, "{Num16},x", 0xBC);

            // lsr (7) 0NZC
            name = "lsr";
            AddInstruction(name, "|a", 0x4A);
            AddInstruction(name, "{Num8}", 0x46);
            AddInstruction(name, "{Num8},x", 0x56);
            AddInstruction(name, "{Num16}", 0x4E);
            AddInstruction(name, "{Num16},x", 0x5E);

            // move block (2)
            AddInstruction("mvn", "{Num8},{Num8}", 0x54);
            AddInstruction("mvp", "{Num8},{Num8}", 0x44);

            // nop (1)
            AddInstruction("nop", "", 0xEA);

            // ora (80) _NZ
            name = "ora";
            AddInstruction(name, "#{Num8}", 0x09);
            AddInstruction(name, "#{Num16}", 0x09);
            AddInstruction(name, "{Num8}", 0x05);
            AddInstruction(name, "{Num8},x", 0x15);
            AddInstruction(name, "{Num16}", 0x0D);
            AddInstruction(name, "{Num16},x", 0x1D);
            AddInstruction(name, "{Num16},y", 0x19);
            AddInstruction(name, "({Num8},x)", 0x01);
            AddInstruction(name, "({Num8}),y", 0x11);
            AddInstruction(name, "({Num8})", 0x12);
            AddInstruction(name, "{Num8},s", 0x03);
            AddInstruction(name, "({Num8},s),y", 0x13);
            AddInstruction(name, "{Num24}", 0x0F);
            AddInstruction(name, "{Num24},x", 0x1F);
            AddInstruction(name, "[{Num8}]", 0x07);
            AddInstruction(name, "[{Num8}],y", 0x17);

            // dec/inc index (4) NZ
            AddInstruction("dex", "", 0xCA);
            AddInstruction("dey", "", 0x88);
            AddInstruction("inx", "", 0xE8);
            AddInstruction("iny", "", 0xC8);

            // rol (7) NZ
            name = "rol";
            AddInstruction(name, "|a", 0x2A);
            AddInstruction(name, "{Num8}", 0x26);
            AddInstruction(name, "{Num8},x", 0x36);
            AddInstruction(name, "{Num16}", 0x2E);
            AddInstruction(name, "{Num16},x", 0x3E);

            // ror (7) NZ
            name = "ror";
            AddInstruction(name, "|a", 0x6A);
            AddInstruction(name, "{Num8}", 0x66);
            AddInstruction(name, "{Num8},x", 0x76);
            AddInstruction(name, "{Num16}", 0x6E);
            AddInstruction(name, "{Num16},x", 0x7E);

            // return (3)
            AddInstruction("rti", "", 0x40);
            AddInstruction("rtl", "", 0x6B);
            AddInstruction("rts", "", 0x60);

            // sbc (80) _NZC
            name = "sbc";
            AddInstruction(name, "#{Num8}", 0xE9);
            AddInstruction(name, "#{Num16}", 0xE9);
            AddInstruction(name, "{Num8}", 0xE5);
            AddInstruction(name, "{Num8},x", 0xF5);
            AddInstruction(name, "{Num16}", 0xED);
            AddInstruction(name, "{Num16},x", 0xFD);
            AddInstruction(name, "{Num16},y", 0xF9);
            AddInstruction(name, "({Num8},x)", 0xE1);
            AddInstruction(name, "({Num8}),y", 0xF1);
            AddInstruction(name, "({Num8})", 0xF2);
            AddInstruction(name, "{Num8},s", 0xE3);
            AddInstruction(name, "({Num8},s),y", 0xF3);
            AddInstruction(name, "{Num24}", 0xEF);
            AddInstruction(name, "{Num24},x", 0xFF);
            AddInstruction(name, "[{Num8}]", 0xE7);
            AddInstruction(name, "[{Num8}],y", 0xF7);

            // sta (10) No Flags
            name = "sta";
            // sta has no immediate form, so GetPreferredAddressingFormat does not list its
            // opcodes.
            AddInstruction(name, "{Num8}", 0x85);
            AddInstruction(name, "{Num8},x", 0x95);
            AddInstruction(name, "{Num16}", 0x8D);
            AddInstruction(name, "{Num16},x", 0x9D);
            AddInstruction(name, "{Num16},y", 0x99);
            AddInstruction(name, "({Num8},x)", 0x81);
            AddInstruction(name, "({Num8}),y", 0x91);
            AddInstruction(name, "({Num8})", 0x92);
            AddInstruction(name, "{Num8},s", 0x83);
            AddInstruction(name, "({Num8},s),y", 0x93);
            AddInstruction(name, "{Num24}", 0x8F);
            AddInstruction(name, "{Num24},x", 0x9F);
            AddInstruction(name, "[{Num8}]", 0x87);
            AddInstruction(name, "[{Num8}],y", 0x97);

            // stx (3) No Flags
            name = "stx";
            AddInstruction(name, "{Num8}", 0x86);
            AddInstruction(name, "{Num8},y", 0x96);
            AddInstruction(name, "{Num16}", 0x8E);

            // sty (3) No Flags
            name = "sty";
            AddInstruction(name, "{Num8}", 0x84);
            AddInstruction(name, "{Num8},x", 0x94);
            AddInstruction(name, "{Num16}", 0x8C);

            // stz (4) No Flags
            name = "stz";
            AddInstruction(name, "{Num8}", 0x64);
            AddInstruction(name, "{Num8},x", 0x74);
            AddInstruction(name, "{Num16}", 0x9C);
            AddInstruction(name, "{Num16},x", 0x9E);

            // Status & Transfer Instructions (13) _C
            AddInstruction("rep", "#{Num8}", 0xC2); // reset P
            AddInstruction("sep", "#{Num8}", 0xE2);

            name = "trb";
            AddInstruction(name, "{Num8}", 0x14); //_Z
            AddInstruction(name, "{Num16}", 0x1C);

            name = "tsb";
            AddInstruction(name, "{Num8}", 0x04); //_Z
            AddInstruction(name, "{Num16}", 0x0C);

            AddInstruction("pea", "{Num16}", 0xF4);
            AddInstruction("pei", "({Num8})", 0xD4);
            // per takes a 16-bit relative operand, like brl.
            AddInstruction("per", "{Rel16}|{Num8}", 0x62);
            AddInstruction("pha", "", 0x48);
            AddInstruction("phb", "", 0x8B);
            AddInstruction("phd", "", 0x0B);
            AddInstruction("phk", "", 0x4B);
            AddInstruction("php", "", 0x08);
            AddInstruction("phx", "", 0xDA);
            AddInstruction("phy", "", 0x5A);

            AddInstruction("pla", "", 0x68); //_NZ
            AddInstruction("plb", "", 0xAB); //_NZ
            AddInstruction("pld", "", 0x2B); //_NZ
            AddInstruction("plp", "", 0x28); //_ (flags)
            AddInstruction("plx", "", 0xFA); //_NZ
            AddInstruction("ply", "", 0x7A); //_NZ

            AddInstruction("tax", "", 0xAA); //_NZ
            AddInstruction("tay", "", 0xA8); //_NZ
            AddInstruction("tcd", "", 0x5B); //_NZ
            AddInstruction("tcs", "", 0x1B);
            AddInstruction("tdc", "", 0x7B); //_NZ
            AddInstruction("tsc", "", 0x3B); //_NZ
            AddInstruction("tsx", "", 0xBA); //_NZ
            AddInstruction("txa", "", 0x8A); //_NZ
            AddInstruction("txs", "", 0x9A);
            AddInstruction("txy", "", 0x9B); //_NZ
            AddInstruction("tya", "", 0x98); //_NZ
            AddInstruction("tyx", "", 0xBB); //_NZ
            // xba has no effect on the tracked flags. xce is the only one of these transfer
            // instructions that UpdateFlags handles.
            AddInstruction("xba", "", 0xEB); //_NZ
            AddInstruction("xce", "", 0xFB); //_C

            // wai and stp are registered with no operand.
            AddInstruction("wai", "", 0xCB);
            AddInstruction("stp", "", 0xDB);
        }
    }
}
