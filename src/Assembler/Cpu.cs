/*
 * Builds and queries the instruction table for the 6502 family of CPUs an assembler can target.
 * The constructor picks the byte order and register set from the CPU type. It then fills a list of
 * Instruction entries, each pairing a mnemonic and an addressing type with an opcode byte: the
 * base 6502 set, optionally the undocumented 6502 set, or the base set plus 65C02 extensions.
 * Last, it derives a de-duplicated mnemonic list from that table. Callers then look up
 * instructions by name and addressing type or by opcode, check whether a mnemonic exists, map
 * register names, and fetch the call and return instructions used for functions.
 */
namespace Assembler {
    public class Cpu {
        /// <summary>
        /// The initializer is always replaced in the constructor, which assigns the validated type
        /// before any table is built.
        /// </summary>
        public CpuTypes Type { get; set; } = CpuTypes.M6502;
        /// <summary>
        /// Set only inside the constructor switch, so a CPU type outside that switch keeps the
        /// enum's default value.
        /// </summary>
        public EndianType Endianness { get; set; }
        /// <summary>
        /// Master table, searched front to back by both GetInstruction overloads. Insertion order
        /// therefore decides which entry wins when two entries share a name and addressing type, or
        /// share an opcode.
        /// </summary>
        private System.Collections.Generic.List<Instruction> Instructions = new System.Collections.Generic.List<Instruction>();
        /// <summary>
        /// Distinct Instruction.Name values, filled once at the end of the constructor, so it
        /// reflects every table added before that point.
        /// </summary>
        private System.Collections.Generic.List<string> Mnemonics = new System.Collections.Generic.List<string>();
        /// <summary>
        /// Registers available to the chosen CPU, filled in the constructor. GetRegister answers
        /// from a switch on Type rather than from this list.
        /// </summary>
        private System.Collections.Generic.List<RegisterTypes> Registers = new System.Collections.Generic.List<RegisterTypes>();
        /// <summary>
        /// Setup order is fixed: validate, set Type, choose the byte order and registers, build the
        /// table, then collect mnemonics. A type outside the switch yields an empty table and an
        /// empty mnemonic list.
        /// </summary>
        public Cpu(CpuTypes type, bool undocumentedInstructions) {
            if (type == CpuTypes.None) throw new System.Exception("CPU type must be set!");
            // Must come before the switch, because SetInstructions_M65C02 reads Type to decide
            // whether to add the W65C02-only entries.
            Type = type;
            switch (type) {
                case CpuTypes.M6502:
                case CpuTypes.W65C02:
                case CpuTypes.W65SC02:
                    // All three supported types share little-endian order and the same four
                    // registers; they differ only in their instruction tables.
                    Endianness = EndianType.LittleEndian;
                    Registers.Add(RegisterTypes.A);
                    Registers.Add(RegisterTypes.X);
                    Registers.Add(RegisterTypes.Y);
                    Registers.Add(RegisterTypes.PC);
                    // M6502 gets the base table and, on request, the undocumented one. W65C02 and
                    // W65SC02 both go through SetInstructions_M65C02, which builds the base table
                    // itself. The undocumented flag is ignored for those two types.
                    if (type == CpuTypes.M6502) {
                        SetInstructions_M6502();
                        if (undocumentedInstructions) SetInstructions_M6502_Undocumented();
                    }
                    else SetInstructions_M65C02();
                    break;
            }
            // Runs after every table is built, so aliases and extension mnemonics are included.
            // Names repeated across addressing types, such as the eight ADC entries, collapse to
            // one Mnemonics entry.
            foreach (Instruction i in Instructions)
                if (!Mnemonics.Contains(i.Name))
                    Mnemonics.Add(i.Name);
        }
        #region "Public Methods"
        /// <summary>
        /// Static parser from a CPU name string to CpuTypes, returning None for anything
        /// unrecognised. A null name throws at ToLowerInvariant.
        /// </summary>
        public static CpuTypes GetType(string name) {
            CpuTypes type = CpuTypes.None;
            // Matching is case-insensitive and ignores surrounding whitespace. For example, "
            // MOS6510 " becomes "mos6510" here and then "6510" after the prefix is stripped.
            name = name.ToLowerInvariant().Trim();
            // Only a leading "mos" is removed, so "mos6502" and "6502" both map to M6502. A name
            // like "w65c02" keeps its prefix, matches no case and returns None.
            if (name.StartsWith("mos")) name = name.Substring(3);
            switch (name) {
                case "6502":
                case "6510":
                    type = CpuTypes.M6502;
                    break;
                case "65sc02":
                    type = CpuTypes.W65SC02;
                    break;
                case "65c02":
                    type = CpuTypes.W65C02;
                    break;
            }
            // None is what the constructor rejects, so passing an unparsed name straight to new
            // Cpu(...) throws.
            return type;
        }
        /// <summary>
        /// Case-insensitive mapping from a register name to RegisterTypes, where "X" and "x" both
        /// give X. The input is not trimmed, so "a " returns None. Any CPU type outside the switch
        /// also gets None.
        /// </summary>
        public RegisterTypes GetRegister(string name) {
            RegisterTypes register = RegisterTypes.None;
            switch (Type) {
                case CpuTypes.M6502:
                case CpuTypes.W65C02:
                case CpuTypes.W65SC02:
                    switch (name.ToLowerInvariant()) {
                        case "a":
                            register = RegisterTypes.A;
                            break;
                        case "x":
                            register = RegisterTypes.X;
                            break;
                        case "y":
                            register = RegisterTypes.Y;
                            break;
                        case "pc":
                            register = RegisterTypes.PC;
                            break;
                    }
                    break;
            }
            return register;
        }
        /// <summary>
        /// Lowercases and trims the input, then tests it against Mnemonics. It matches only when
        /// Instruction.Name holds the lower-case form, so "  Lda" matches a stored "lda".
        /// </summary>
        public bool MnemonicExists(string name) {
            if (Mnemonics.Contains(name.ToLowerInvariant().Trim())) {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Linear search returning the first entry whose name and addressing type both match, or
        /// null when the mnemonic lacks that addressing type. The input is lowercased and trimmed,
        /// so the same lower-case naming rule as MnemonicExists applies.
        /// </summary>
        public Instruction GetInstruction(string name, AddressingTypes addressingType) {
            name = name.ToLowerInvariant().Trim();
            // First match wins. With the undocumented table loaded, ("sbc", Imm8) returns the 0xE9
            // entry, because it is added before the 0xEB one.
            foreach (Instruction i in Instructions) {
                if (i.Name == name && i.AddressingType == addressingType) {
                    return i;
                }
            }
            // Null also covers a known mnemonic in an addressing type the CPU lacks, such as STA
            // with Imm8, so callers must check for null.
            return null;
        }
        /// <summary>
        /// Reverse lookup from an opcode byte, returning the first table entry with that byte, or
        /// null for bytes absent from this CPU's table.
        /// </summary>
        public Instruction GetInstruction(byte opCode) {
            // Several opcodes are shared, so list order picks the result. 0x0A gives the ASL None
            // entry rather than RegA, 0x49 gives EOR rather than its XOR alias, and 0x02 gives KIL
            // rather than JAM or HLT. On a plain M6502 without undocumented entries, 0xFF returns
            // null; on W65C02 it returns BBS7.
            foreach (Instruction i in Instructions) {
                if (i.OpCode == opCode) {
                    return i;
                }
            }
            return null;
        }
        /// <summary>
        /// Returns the instruction used to call a function, which is JSR in its A16 form for every
        /// supported type. It is null for other types, or when the name lookup fails.
        /// </summary>
        public Instruction GetInstructionFunction() {
            Instruction instruction = null;
            switch (Type) {
                case CpuTypes.M6502:
                case CpuTypes.W65C02:
                case CpuTypes.W65SC02:
                    instruction = GetInstruction("jsr", AddressingTypes.A16);
                    break;
            }
            return instruction;
        }
        /// <summary>
        /// Counterpart of GetInstructionFunction, returning the return instruction RTS in its None
        /// form. It is null under the same conditions.
        /// </summary>
        public Instruction GetInstructionEndFunction() {
            Instruction instruction = null;
            switch (Type) {
                case CpuTypes.M6502:
                case CpuTypes.W65C02:
                case CpuTypes.W65SC02:
                    instruction = GetInstruction("rts", AddressingTypes.None);
                    break;
            }
            return instruction;
        }
        #endregion
        #region "Private Methods"
        /// <summary>
        /// Base table shared by all three types. The entries for each mnemonic stay together, and
        /// that order sets which entry wins in the first-match lookups.
        /// </summary>
        private void SetInstructions_M6502() {
            string iname = "ADC";
            Instructions.Add(new Instruction(this, iname, AddressingTypes.Imm8, 0x69));
            Instructions.Add(new Instruction(this, iname, AddressingTypes.A8, 0x65));
            Instructions.Add(new Instruction(this, iname, AddressingTypes.A8X, 0x75));
            Instructions.Add(new Instruction(this, iname, AddressingTypes.A16, 0x6D));
            Instructions.Add(new Instruction(this, iname, AddressingTypes.A16X, 0x7D));
            Instructions.Add(new Instruction(this, iname, AddressingTypes.A16Y, 0x79));
            Instructions.Add(new Instruction(this, iname, AddressingTypes.I8X, 0x61));
            Instructions.Add(new Instruction(this, iname, AddressingTypes.I8Y, 0x71));
            iname = "AND";
            Instructions.Add(new Instruction(this, iname, AddressingTypes.Imm8, 0x29));
            Instructions.Add(new Instruction(this, iname, AddressingTypes.A8, 0x25));
            Instructions.Add(new Instruction(this, iname, AddressingTypes.A8X, 0x35));
            Instructions.Add(new Instruction(this, iname, AddressingTypes.A16, 0x2D));
            Instructions.Add(new Instruction(this, iname, AddressingTypes.A16X, 0x3D));
            Instructions.Add(new Instruction(this, iname, AddressingTypes.A16Y, 0x39));
            Instructions.Add(new Instruction(this, iname, AddressingTypes.I8X, 0x21));
            Instructions.Add(new Instruction(this, iname, AddressingTypes.I8Y, 0x31));
            iname = "ASL";
            // The accumulator shift appears twice with the same opcode, once as None and once as
            // RegA, so both operand spellings resolve. A reverse lookup of 0x0A returns the None
            // entry.
            Instructions.Add(new Instruction(this, iname, AddressingTypes.None, 0x0A));
            Instructions.Add(new Instruction(this, iname, AddressingTypes.RegA, 0x0A));
            Instructions.Add(new Instruction(this, iname, AddressingTypes.A8, 0x06));
            Instructions.Add(new Instruction(this, iname, AddressingTypes.A8X, 0x16));
            Instructions.Add(new Instruction(this, iname, AddressingTypes.A16, 0x0E));
            Instructions.Add(new Instruction(this, iname, AddressingTypes.A16X, 0x1E));
            iname = "BIT";
            Instructions.Add(new Instruction(this, iname, AddressingTypes.A8, 0x24));
            Instructions.Add(new Instruction(this, iname, AddressingTypes.A16, 0x2C));
            // Branches take the Rel8 addressing type only, so GetInstruction with any other type
            // returns null for them.
            Instructions.Add(new Instruction(this, "BPL", AddressingTypes.Rel8, 0x10));
            Instructions.Add(new Instruction(this, "BMI", AddressingTypes.Rel8, 0x30));
            Instructions.Add(new Instruction(this, "BVC", AddressingTypes.Rel8, 0x50));
            Instructions.Add(new Instruction(this, "BVS", AddressingTypes.Rel8, 0x70));
            Instructions.Add(new Instruction(this, "BCC", AddressingTypes.Rel8, 0x90));
            Instructions.Add(new Instruction(this, "BCS", AddressingTypes.Rel8, 0xB0));
            Instructions.Add(new Instruction(this, "BNE", AddressingTypes.Rel8, 0xD0));
            Instructions.Add(new Instruction(this, "BEQ", AddressingTypes.Rel8, 0xF0));
            Instructions.Add(new Instruction(this, "BRK", AddressingTypes.None, 0x00));
            iname = "CMP";
            Instructions.Add(new Instruction(this, iname, AddressingTypes.Imm8, 0xC9));
            Instructions.Add(new Instruction(this, iname, AddressingTypes.A8, 0xC5));
            Instructions.Add(new Instruction(this, iname, AddressingTypes.A8X, 0xD5));
            Instructions.Add(new Instruction(this, iname, AddressingTypes.A16, 0xCD));
            Instructions.Add(new Instruction(this, iname, AddressingTypes.A16X, 0xDD));
            Instructions.Add(new Instruction(this, iname, AddressingTypes.A16Y, 0xD9));
            Instructions.Add(new Instruction(this, iname, AddressingTypes.I8X, 0xC1));
            Instructions.Add(new Instruction(this, iname, AddressingTypes.I8Y, 0xD1));
            iname = "CPX";
            Instructions.Add(new Instruction(this, iname, AddressingTypes.Imm8, 0xE0));
            Instructions.Add(new Instruction(this, iname, AddressingTypes.A8, 0xE4));
            Instructions.Add(new Instruction(this, iname, AddressingTypes.A16, 0xEC));
            iname = "CPY";
            Instructions.Add(new Instruction(this, iname, AddressingTypes.Imm8, 0xC0));
            Instructions.Add(new Instruction(this, iname, AddressingTypes.A8, 0xC4));
            Instructions.Add(new Instruction(this, iname, AddressingTypes.A16, 0xCC));
            iname = "DEC";
            Instructions.Add(new Instruction(this, iname, AddressingTypes.A8, 0xC6));
            Instructions.Add(new Instruction(this, iname, AddressingTypes.A8X, 0xD6));
            Instructions.Add(new Instruction(this, iname, AddressingTypes.A16, 0xCE));
            Instructions.Add(new Instruction(this, iname, AddressingTypes.A16X, 0xDE));
            iname = "EOR";
            Instructions.Add(new Instruction(this, iname, AddressingTypes.Imm8, 0x49));
            Instructions.Add(new Instruction(this, iname, AddressingTypes.A8, 0x45));
            Instructions.Add(new Instruction(this, iname, AddressingTypes.A8X, 0x55));
            Instructions.Add(new Instruction(this, iname, AddressingTypes.A16, 0x4D));
            Instructions.Add(new Instruction(this, iname, AddressingTypes.A16X, 0x5D));
            Instructions.Add(new Instruction(this, iname, AddressingTypes.A16Y, 0x59));
            Instructions.Add(new Instruction(this, iname, AddressingTypes.I8X, 0x41));
            Instructions.Add(new Instruction(this, iname, AddressingTypes.I8Y, 0x51));
            // XOR repeats every EOR entry with identical opcodes, so either spelling assembles to
            // the same bytes. Since the EOR entries come first, opcode lookups always report EOR.
            iname = "XOR";
            Instructions.Add(new Instruction(this, iname, AddressingTypes.Imm8, 0x49));
            Instructions.Add(new Instruction(this, iname, AddressingTypes.A8, 0x45));
            Instructions.Add(new Instruction(this, iname, AddressingTypes.A8X, 0x55));
            Instructions.Add(new Instruction(this, iname, AddressingTypes.A16, 0x4D));
            Instructions.Add(new Instruction(this, iname, AddressingTypes.A16X, 0x5D));
            Instructions.Add(new Instruction(this, iname, AddressingTypes.A16Y, 0x59));
            Instructions.Add(new Instruction(this, iname, AddressingTypes.I8X, 0x41));
            Instructions.Add(new Instruction(this, iname, AddressingTypes.I8Y, 0x51));
            Instructions.Add(new Instruction(this, "CLC", AddressingTypes.None, 0x18));
            Instructions.Add(new Instruction(this, "SEC", AddressingTypes.None, 0x38));
            Instructions.Add(new Instruction(this, "CLI", AddressingTypes.None, 0x58));
            Instructions.Add(new Instruction(this, "SEI", AddressingTypes.None, 0x78));
            Instructions.Add(new Instruction(this, "CLV", AddressingTypes.None, 0xB8));
            Instructions.Add(new Instruction(this, "CLD", AddressingTypes.None, 0xD8));
            Instructions.Add(new Instruction(this, "SED", AddressingTypes.None, 0xF8));
            iname = "INC";
            Instructions.Add(new Instruction(this, iname, AddressingTypes.A8, 0xE6));
            Instructions.Add(new Instruction(this, iname, AddressingTypes.A8X, 0xF6));
            Instructions.Add(new Instruction(this, iname, AddressingTypes.A16, 0xEE));
            Instructions.Add(new Instruction(this, iname, AddressingTypes.A16X, 0xFE));
            iname = "JMP";
            // JMP is the only base mnemonic with I16; the 65C02 table adds I16X for it.
            Instructions.Add(new Instruction(this, iname, AddressingTypes.A16, 0x4C));
            Instructions.Add(new Instruction(this, iname, AddressingTypes.I16, 0x6C));
            // GetInstructionFunction fetches this entry by name and A16.
            Instructions.Add(new Instruction(this, "JSR", AddressingTypes.A16, 0x20));
            iname = "LDA";
            Instructions.Add(new Instruction(this, iname, AddressingTypes.Imm8, 0xA9));
            Instructions.Add(new Instruction(this, iname, AddressingTypes.A8, 0xA5));
            Instructions.Add(new Instruction(this, iname, AddressingTypes.A8X, 0xB5));
            Instructions.Add(new Instruction(this, iname, AddressingTypes.A16, 0xAD));
            Instructions.Add(new Instruction(this, iname, AddressingTypes.A16X, 0xBD));
            Instructions.Add(new Instruction(this, iname, AddressingTypes.A16Y, 0xB9));
            Instructions.Add(new Instruction(this, iname, AddressingTypes.I8X, 0xA1));
            Instructions.Add(new Instruction(this, iname, AddressingTypes.I8Y, 0xB1));
            iname = "LDX";
            Instructions.Add(new Instruction(this, iname, AddressingTypes.Imm8, 0xA2));
            Instructions.Add(new Instruction(this, iname, AddressingTypes.A8, 0xA6));
            Instructions.Add(new Instruction(this, iname, AddressingTypes.A8Y, 0xB6));
            Instructions.Add(new Instruction(this, iname, AddressingTypes.A16, 0xAE));
            Instructions.Add(new Instruction(this, iname, AddressingTypes.A16Y, 0xBE));
            iname = "LDY";
            Instructions.Add(new Instruction(this, iname, AddressingTypes.Imm8, 0xA0));
            Instructions.Add(new Instruction(this, iname, AddressingTypes.A8, 0xA4));
            Instructions.Add(new Instruction(this, iname, AddressingTypes.A8X, 0xB4));
            Instructions.Add(new Instruction(this, iname, AddressingTypes.A16, 0xAC));
            Instructions.Add(new Instruction(this, iname, AddressingTypes.A16X, 0xBC));
            iname = "LSR";
            // Same None and RegA pairing as ASL, here with opcode 0x4A; ROL and ROR below follow
            // the same pattern.
            Instructions.Add(new Instruction(this, iname, AddressingTypes.None, 0x4A));
            Instructions.Add(new Instruction(this, iname, AddressingTypes.RegA, 0x4A));
            Instructions.Add(new Instruction(this, iname, AddressingTypes.A8, 0x46));
            Instructions.Add(new Instruction(this, iname, AddressingTypes.A8X, 0x56));
            Instructions.Add(new Instruction(this, iname, AddressingTypes.A16, 0x4E));
            Instructions.Add(new Instruction(this, iname, AddressingTypes.A16X, 0x5E));
            Instructions.Add(new Instruction(this, "NOP", AddressingTypes.None, 0xEA));
            iname = "ORA";
            Instructions.Add(new Instruction(this, iname, AddressingTypes.Imm8, 0x09));
            Instructions.Add(new Instruction(this, iname, AddressingTypes.A8, 0x05));
            Instructions.Add(new Instruction(this, iname, AddressingTypes.A8X, 0x15));
            Instructions.Add(new Instruction(this, iname, AddressingTypes.A16, 0x0D));
            Instructions.Add(new Instruction(this, iname, AddressingTypes.A16X, 0x1D));
            Instructions.Add(new Instruction(this, iname, AddressingTypes.A16Y, 0x19));
            Instructions.Add(new Instruction(this, iname, AddressingTypes.I8X, 0x01));
            Instructions.Add(new Instruction(this, iname, AddressingTypes.I8Y, 0x11));
            Instructions.Add(new Instruction(this, "TAX", AddressingTypes.None, 0xAA));
            Instructions.Add(new Instruction(this, "TXA", AddressingTypes.None, 0x8A));
            Instructions.Add(new Instruction(this, "DEX", AddressingTypes.None, 0xCA));
            Instructions.Add(new Instruction(this, "INX", AddressingTypes.None, 0xE8));
            Instructions.Add(new Instruction(this, "TAY", AddressingTypes.None, 0xA8));
            Instructions.Add(new Instruction(this, "TYA", AddressingTypes.None, 0x98));
            Instructions.Add(new Instruction(this, "DEY", AddressingTypes.None, 0x88));
            Instructions.Add(new Instruction(this, "INY", AddressingTypes.None, 0xC8));
            iname = "ROL";
            Instructions.Add(new Instruction(this, iname, AddressingTypes.None, 0x2A));
            Instructions.Add(new Instruction(this, iname, AddressingTypes.RegA, 0x2A));
            Instructions.Add(new Instruction(this, iname, AddressingTypes.A8, 0x26));
            Instructions.Add(new Instruction(this, iname, AddressingTypes.A8X, 0x36));
            Instructions.Add(new Instruction(this, iname, AddressingTypes.A16, 0x2E));
            Instructions.Add(new Instruction(this, iname, AddressingTypes.A16X, 0x3E));
            iname = "ROR";
            Instructions.Add(new Instruction(this, iname, AddressingTypes.None, 0x6A));
            Instructions.Add(new Instruction(this, iname, AddressingTypes.RegA, 0x6A));
            Instructions.Add(new Instruction(this, iname, AddressingTypes.A8, 0x66));
            Instructions.Add(new Instruction(this, iname, AddressingTypes.A8X, 0x76));
            Instructions.Add(new Instruction(this, iname, AddressingTypes.A16, 0x6E));
            Instructions.Add(new Instruction(this, iname, AddressingTypes.A16X, 0x7E));
            Instructions.Add(new Instruction(this, "RTI", AddressingTypes.None, 0x40));
            // GetInstructionEndFunction fetches this entry by name and None.
            Instructions.Add(new Instruction(this, "RTS", AddressingTypes.None, 0x60));
            iname = "SBC";
            Instructions.Add(new Instruction(this, iname, AddressingTypes.Imm8, 0xE9));
            Instructions.Add(new Instruction(this, iname, AddressingTypes.A8, 0xE5));
            Instructions.Add(new Instruction(this, iname, AddressingTypes.A8X, 0xF5));
            Instructions.Add(new Instruction(this, iname, AddressingTypes.A16, 0xED));
            Instructions.Add(new Instruction(this, iname, AddressingTypes.A16X, 0xFD));
            Instructions.Add(new Instruction(this, iname, AddressingTypes.A16Y, 0xF9));
            Instructions.Add(new Instruction(this, iname, AddressingTypes.I8X, 0xE1));
            Instructions.Add(new Instruction(this, iname, AddressingTypes.I8Y, 0xF1));
            iname = "STA";
            Instructions.Add(new Instruction(this, iname, AddressingTypes.A8, 0x85));
            Instructions.Add(new Instruction(this, iname, AddressingTypes.A8X, 0x95));
            Instructions.Add(new Instruction(this, iname, AddressingTypes.A16, 0x8D));
            Instructions.Add(new Instruction(this, iname, AddressingTypes.A16X, 0x9D));
            Instructions.Add(new Instruction(this, iname, AddressingTypes.A16Y, 0x99));
            Instructions.Add(new Instruction(this, iname, AddressingTypes.I8X, 0x81));
            Instructions.Add(new Instruction(this, iname, AddressingTypes.I8Y, 0x91));
            iname = "STX";
            Instructions.Add(new Instruction(this, iname, AddressingTypes.A8, 0x86));
            Instructions.Add(new Instruction(this, iname, AddressingTypes.A8Y, 0x96));
            Instructions.Add(new Instruction(this, iname, AddressingTypes.A16, 0x8E));
            iname = "STY";
            Instructions.Add(new Instruction(this, iname, AddressingTypes.A8, 0x84));
            Instructions.Add(new Instruction(this, iname, AddressingTypes.A8X, 0x94));
            Instructions.Add(new Instruction(this, iname, AddressingTypes.A16, 0x8C));
            // The remaining base entries take no operand and are added with the None addressing
            // type.
            Instructions.Add(new Instruction(this, "TXS", AddressingTypes.None, 0x9A));
            Instructions.Add(new Instruction(this, "TSX", AddressingTypes.None, 0xBA));
            Instructions.Add(new Instruction(this, "PHA", AddressingTypes.None, 0x48));
            Instructions.Add(new Instruction(this, "PLA", AddressingTypes.None, 0x68));
            Instructions.Add(new Instruction(this, "PHP", AddressingTypes.None, 0x08));
            Instructions.Add(new Instruction(this, "PLP", AddressingTypes.None, 0x28));
        }
        /// <summary>
        /// Added only for M6502 when undocumentedInstructions is true, always after the base table.
        /// Where a byte or a name/addressing pair repeats an earlier entry, the earlier entry keeps
        /// winning lookups.
        /// </summary>
        private void SetInstructions_M6502_Undocumented() {
            string iname = "";
            iname = "NOP";
            // These NOP forms add operand-taking variants alongside the documented NOP with None,
            // so each addressing type still maps to a single opcode.
            Instructions.Add(new Instruction(this, iname, AddressingTypes.Imm8, 0x80));
            Instructions.Add(new Instruction(this, iname, AddressingTypes.A8, 0x04));
            Instructions.Add(new Instruction(this, iname, AddressingTypes.A8X, 0x14));
            Instructions.Add(new Instruction(this, iname, AddressingTypes.A16, 0x0C));
            Instructions.Add(new Instruction(this, iname, AddressingTypes.A16X, 0x1C));
            // Three names for one opcode; all three are valid mnemonics, but a reverse lookup of
            // 0x02 reports KIL.
            Instructions.Add(new Instruction(this, "KIL", AddressingTypes.None, 0x02));
            Instructions.Add(new Instruction(this, "JAM", AddressingTypes.None, 0x02));
            Instructions.Add(new Instruction(this, "HLT", AddressingTypes.None, 0x02));
            Instructions.Add(new Instruction(this, "ANC", AddressingTypes.Imm8, 0x0B));
            // ALR and ASR share 0x4B, and LAS and LAR below share 0xBB. In each pair, the first
            // name added is the one reported by opcode lookup.
            Instructions.Add(new Instruction(this, "ALR", AddressingTypes.Imm8, 0x4B));
            Instructions.Add(new Instruction(this, "ASR", AddressingTypes.Imm8, 0x4B));
            Instructions.Add(new Instruction(this, "ARR", AddressingTypes.Imm8, 0x6B));
            Instructions.Add(new Instruction(this, "XAA", AddressingTypes.Imm8, 0x8B));
            // LAX Imm8 is added here, separate from the memory forms of LAX further down, which
            // together give LAX seven addressing types.
            Instructions.Add(new Instruction(this, "LAX", AddressingTypes.Imm8, 0xAB));
            Instructions.Add(new Instruction(this, "AXS", AddressingTypes.Imm8, 0xCB));
            // Second SBC Imm8 entry. GetInstruction("sbc", Imm8) still returns 0xE9 from the base
            // table, so this entry is reachable only by opcode.
            Instructions.Add(new Instruction(this, "SBC", AddressingTypes.Imm8, 0xEB));
            Instructions.Add(new Instruction(this, "AHX", AddressingTypes.A16Y, 0x9F));
            Instructions.Add(new Instruction(this, "AHX", AddressingTypes.I8Y, 0x93));
            Instructions.Add(new Instruction(this, "SHX", AddressingTypes.A16Y, 0x9E));
            Instructions.Add(new Instruction(this, "SHY", AddressingTypes.A16X, 0x9C));
            Instructions.Add(new Instruction(this, "TAS", AddressingTypes.A16Y, 0x9B));
            Instructions.Add(new Instruction(this, "LAS", AddressingTypes.A16Y, 0xBB));
            Instructions.Add(new Instruction(this, "LAR", AddressingTypes.A16Y, 0xBB));
            // SLO and ASO below carry identical opcode sets. The same holds for SRE/LSE and
            // ISC/ISB, so the first name of each pair is the one opcode lookup reports.
            iname = "SLO";
            Instructions.Add(new Instruction(this, iname, AddressingTypes.A8, 0x07));
            Instructions.Add(new Instruction(this, iname, AddressingTypes.A8X, 0x17));
            Instructions.Add(new Instruction(this, iname, AddressingTypes.A16, 0x0F));
            Instructions.Add(new Instruction(this, iname, AddressingTypes.A16X, 0x1F));
            Instructions.Add(new Instruction(this, iname, AddressingTypes.A16Y, 0x1B));
            Instructions.Add(new Instruction(this, iname, AddressingTypes.I8X, 0x03));
            Instructions.Add(new Instruction(this, iname, AddressingTypes.I8Y, 0x13));
            iname = "ASO";
            Instructions.Add(new Instruction(this, iname, AddressingTypes.A8, 0x07));
            Instructions.Add(new Instruction(this, iname, AddressingTypes.A8X, 0x17));
            Instructions.Add(new Instruction(this, iname, AddressingTypes.A16, 0x0F));
            Instructions.Add(new Instruction(this, iname, AddressingTypes.A16X, 0x1F));
            Instructions.Add(new Instruction(this, iname, AddressingTypes.A16Y, 0x1B));
            Instructions.Add(new Instruction(this, iname, AddressingTypes.I8X, 0x03));
            Instructions.Add(new Instruction(this, iname, AddressingTypes.I8Y, 0x13));
            iname = "SRE";
            Instructions.Add(new Instruction(this, iname, AddressingTypes.A8, 0x47));
            Instructions.Add(new Instruction(this, iname, AddressingTypes.A8X, 0x57));
            Instructions.Add(new Instruction(this, iname, AddressingTypes.A16, 0x4F));
            Instructions.Add(new Instruction(this, iname, AddressingTypes.A16X, 0x5F));
            Instructions.Add(new Instruction(this, iname, AddressingTypes.A16Y, 0x5B));
            Instructions.Add(new Instruction(this, iname, AddressingTypes.I8X, 0x43));
            Instructions.Add(new Instruction(this, iname, AddressingTypes.I8Y, 0x53));
            iname = "LSE";
            Instructions.Add(new Instruction(this, iname, AddressingTypes.A8, 0x47));
            Instructions.Add(new Instruction(this, iname, AddressingTypes.A8X, 0x57));
            Instructions.Add(new Instruction(this, iname, AddressingTypes.A16, 0x4F));
            Instructions.Add(new Instruction(this, iname, AddressingTypes.A16X, 0x5F));
            Instructions.Add(new Instruction(this, iname, AddressingTypes.A16Y, 0x5B));
            Instructions.Add(new Instruction(this, iname, AddressingTypes.I8X, 0x43));
            Instructions.Add(new Instruction(this, iname, AddressingTypes.I8Y, 0x53));
            iname = "RLA";
            Instructions.Add(new Instruction(this, iname, AddressingTypes.A8, 0x27));
            Instructions.Add(new Instruction(this, iname, AddressingTypes.A8X, 0x37));
            Instructions.Add(new Instruction(this, iname, AddressingTypes.A16, 0x2F));
            Instructions.Add(new Instruction(this, iname, AddressingTypes.A16X, 0x3F));
            Instructions.Add(new Instruction(this, iname, AddressingTypes.A16Y, 0x3B));
            Instructions.Add(new Instruction(this, iname, AddressingTypes.I8X, 0x23));
            Instructions.Add(new Instruction(this, iname, AddressingTypes.I8Y, 0x33));
            iname = "RRA";
            Instructions.Add(new Instruction(this, iname, AddressingTypes.A8, 0x67));
            Instructions.Add(new Instruction(this, iname, AddressingTypes.A8X, 0x77));
            Instructions.Add(new Instruction(this, iname, AddressingTypes.A16, 0x6F));
            Instructions.Add(new Instruction(this, iname, AddressingTypes.A16X, 0x7F));
            Instructions.Add(new Instruction(this, iname, AddressingTypes.A16Y, 0x7B));
            Instructions.Add(new Instruction(this, iname, AddressingTypes.I8X, 0x63));
            Instructions.Add(new Instruction(this, iname, AddressingTypes.I8Y, 0x73));
            iname = "LAX";
            Instructions.Add(new Instruction(this, iname, AddressingTypes.A8, 0xA7));
            Instructions.Add(new Instruction(this, iname, AddressingTypes.A8Y, 0xB7));
            Instructions.Add(new Instruction(this, iname, AddressingTypes.A16, 0xAF));
            Instructions.Add(new Instruction(this, iname, AddressingTypes.A16Y, 0xBF));
            Instructions.Add(new Instruction(this, iname, AddressingTypes.I8X, 0xA3));
            Instructions.Add(new Instruction(this, iname, AddressingTypes.I8Y, 0xB3));
            iname = "SAX";
            // SAX has four addressing types, with A8Y instead of A8X, unlike the seven-entry
            // groups around it.
            Instructions.Add(new Instruction(this, iname, AddressingTypes.A8, 0x87));
            Instructions.Add(new Instruction(this, iname, AddressingTypes.A8Y, 0x97));
            Instructions.Add(new Instruction(this, iname, AddressingTypes.A16, 0x8F));
            Instructions.Add(new Instruction(this, iname, AddressingTypes.I8X, 0x83));
            iname = "DCP";
            Instructions.Add(new Instruction(this, iname, AddressingTypes.A8, 0xC7));
            Instructions.Add(new Instruction(this, iname, AddressingTypes.A8X, 0xD7));
            Instructions.Add(new Instruction(this, iname, AddressingTypes.A16, 0xCF));
            Instructions.Add(new Instruction(this, iname, AddressingTypes.A16X, 0xDF));
            Instructions.Add(new Instruction(this, iname, AddressingTypes.A16Y, 0xDB));
            Instructions.Add(new Instruction(this, iname, AddressingTypes.I8X, 0xC3));
            Instructions.Add(new Instruction(this, iname, AddressingTypes.I8Y, 0xD3));
            iname = "ISC";
            Instructions.Add(new Instruction(this, iname, AddressingTypes.A8, 0xE7));
            Instructions.Add(new Instruction(this, iname, AddressingTypes.A8X, 0xF7));
            Instructions.Add(new Instruction(this, iname, AddressingTypes.A16, 0xEF));
            Instructions.Add(new Instruction(this, iname, AddressingTypes.A16X, 0xFF));
            Instructions.Add(new Instruction(this, iname, AddressingTypes.A16Y, 0xFB));
            Instructions.Add(new Instruction(this, iname, AddressingTypes.I8X, 0xE3));
            Instructions.Add(new Instruction(this, iname, AddressingTypes.I8Y, 0xF3));
            iname = "ISB";
            Instructions.Add(new Instruction(this, iname, AddressingTypes.A8, 0xE7));
            Instructions.Add(new Instruction(this, iname, AddressingTypes.A8X, 0xF7));
            Instructions.Add(new Instruction(this, iname, AddressingTypes.A16, 0xEF));
            Instructions.Add(new Instruction(this, iname, AddressingTypes.A16X, 0xFF));
            Instructions.Add(new Instruction(this, iname, AddressingTypes.A16Y, 0xFB));
            Instructions.Add(new Instruction(this, iname, AddressingTypes.I8X, 0xE3));
            Instructions.Add(new Instruction(this, iname, AddressingTypes.I8Y, 0xF3));
        }
        /// <summary>
        /// Used for both W65C02 and W65SC02. It builds the full base 6502 table first, then appends
        /// the additions, so every base entry still wins on any shared name/addressing pair or
        /// opcode.
        /// </summary>
        private void SetInstructions_M65C02() {
            SetInstructions_M6502();
            string iname = "ADC";
            // I8 is a new addressing type here, absent from the base table, and is added for ADC,
            // AND, CMP, EOR, XOR, LDA, ORA, SBC and STA.
            Instructions.Add(new Instruction(this, iname, AddressingTypes.I8, 0x72));
            iname = "AND";
            Instructions.Add(new Instruction(this, iname, AddressingTypes.I8, 0x32));
            iname = "BIT";
            // BIT gains Imm8, A8X and A16X on top of its base A8 and A16 forms.
            Instructions.Add(new Instruction(this, iname, AddressingTypes.Imm8, 0x89));
            Instructions.Add(new Instruction(this, iname, AddressingTypes.A8X, 0x34));
            Instructions.Add(new Instruction(this, iname, AddressingTypes.A16X, 0x3C));
            // BRA takes 0x80, the byte that the undocumented NOP Imm8 uses. The two never share a
            // table, because the undocumented entries are added only for M6502.
            Instructions.Add(new Instruction(this, "BRA", AddressingTypes.Rel8, 0x80));
            iname = "CMP";
            Instructions.Add(new Instruction(this, iname, AddressingTypes.I8, 0xD2));
            iname = "DEC";
            // Accumulator forms of DEC and INC, each listed under both None and RegA with the same
            // opcode, as ASL does in the base table.
            Instructions.Add(new Instruction(this, iname, AddressingTypes.None, 0x3A));
            Instructions.Add(new Instruction(this, iname, AddressingTypes.RegA, 0x3A));
            iname = "EOR";
            Instructions.Add(new Instruction(this, iname, AddressingTypes.I8, 0x52));
            iname = "XOR";
            // Keeps the XOR alias in step with EOR for the new I8 form.
            Instructions.Add(new Instruction(this, iname, AddressingTypes.I8, 0x52));
            iname = "INC";
            Instructions.Add(new Instruction(this, iname, AddressingTypes.None, 0x1A));
            Instructions.Add(new Instruction(this, iname, AddressingTypes.RegA, 0x1A));
            iname = "JMP";
            Instructions.Add(new Instruction(this, iname, AddressingTypes.I16X, 0x7C));
            iname = "LDA";
            Instructions.Add(new Instruction(this, iname, AddressingTypes.I8, 0xB2));
            iname = "ORA";
            Instructions.Add(new Instruction(this, iname, AddressingTypes.I8, 0x12));
            iname = "SBC";
            Instructions.Add(new Instruction(this, iname, AddressingTypes.I8, 0xF2));
            iname = "STA";
            Instructions.Add(new Instruction(this, iname, AddressingTypes.I8, 0x92));
            // STZ, TRB and TSB reuse bytes that the undocumented 6502 table gives to other
            // mnemonics. They cannot clash, since this path never loads that table.
            iname = "STZ";
            Instructions.Add(new Instruction(this, iname, AddressingTypes.A8, 0x64));
            Instructions.Add(new Instruction(this, iname, AddressingTypes.A8X, 0x74));
            Instructions.Add(new Instruction(this, iname, AddressingTypes.A16, 0x9C));
            Instructions.Add(new Instruction(this, iname, AddressingTypes.A16X, 0x9E));
            iname = "TRB";
            Instructions.Add(new Instruction(this, iname, AddressingTypes.A8, 0x14));
            Instructions.Add(new Instruction(this, iname, AddressingTypes.A16, 0x1C));
            iname = "TSB";
            Instructions.Add(new Instruction(this, iname, AddressingTypes.A8, 0x04));
            Instructions.Add(new Instruction(this, iname, AddressingTypes.A16, 0x0C));
            Instructions.Add(new Instruction(this, "PHX", AddressingTypes.None, 0xDA));
            Instructions.Add(new Instruction(this, "PHY", AddressingTypes.None, 0x5A));
            Instructions.Add(new Instruction(this, "PLX", AddressingTypes.None, 0xFA));
            Instructions.Add(new Instruction(this, "PLY", AddressingTypes.None, 0x7A));
            // Reads the Type set in the constructor before this method runs. W65SC02 stops here
            // without the bit-branch, bit-set/reset, STP and WAI entries, so for that type
            // GetInstruction(0x0F) returns null.
            if (Type == CpuTypes.W65C02) {
                // Each bit number is part of the mnemonic, BBR0 through BBS7, rather than an
                // operand. A8Rel8 is used only by these sixteen entries, and the opcode steps by
                // 0x10 per bit, as in 0x0F for bit 0 and 0x1F for bit 1.
                Instructions.Add(new Instruction(this, "BBR0", AddressingTypes.A8Rel8, 0x0F));
                Instructions.Add(new Instruction(this, "BBR1", AddressingTypes.A8Rel8, 0x1F));
                Instructions.Add(new Instruction(this, "BBR2", AddressingTypes.A8Rel8, 0x2F));
                Instructions.Add(new Instruction(this, "BBR3", AddressingTypes.A8Rel8, 0x3F));
                Instructions.Add(new Instruction(this, "BBR4", AddressingTypes.A8Rel8, 0x4F));
                Instructions.Add(new Instruction(this, "BBR5", AddressingTypes.A8Rel8, 0x5F));
                Instructions.Add(new Instruction(this, "BBR6", AddressingTypes.A8Rel8, 0x6F));
                Instructions.Add(new Instruction(this, "BBR7", AddressingTypes.A8Rel8, 0x7F));
                Instructions.Add(new Instruction(this, "BBS0", AddressingTypes.A8Rel8, 0x8F));
                Instructions.Add(new Instruction(this, "BBS1", AddressingTypes.A8Rel8, 0x9F));
                Instructions.Add(new Instruction(this, "BBS2", AddressingTypes.A8Rel8, 0xAF));
                Instructions.Add(new Instruction(this, "BBS3", AddressingTypes.A8Rel8, 0xBF));
                Instructions.Add(new Instruction(this, "BBS4", AddressingTypes.A8Rel8, 0xCF));
                Instructions.Add(new Instruction(this, "BBS5", AddressingTypes.A8Rel8, 0xDF));
                Instructions.Add(new Instruction(this, "BBS6", AddressingTypes.A8Rel8, 0xEF));
                Instructions.Add(new Instruction(this, "BBS7", AddressingTypes.A8Rel8, 0xFF));
                // RMB and SMB likewise carry the bit number in the name, use A8 only, and step
                // their opcode by 0x10 per bit, starting from 0x07 and 0x87.
                Instructions.Add(new Instruction(this, "RMB0", AddressingTypes.A8, 0x07));
                Instructions.Add(new Instruction(this, "RMB1", AddressingTypes.A8, 0x17));
                Instructions.Add(new Instruction(this, "RMB2", AddressingTypes.A8, 0x27));
                Instructions.Add(new Instruction(this, "RMB3", AddressingTypes.A8, 0x37));
                Instructions.Add(new Instruction(this, "RMB4", AddressingTypes.A8, 0x47));
                Instructions.Add(new Instruction(this, "RMB5", AddressingTypes.A8, 0x57));
                Instructions.Add(new Instruction(this, "RMB6", AddressingTypes.A8, 0x67));
                Instructions.Add(new Instruction(this, "RMB7", AddressingTypes.A8, 0x77));
                Instructions.Add(new Instruction(this, "SMB0", AddressingTypes.A8, 0x87));
                Instructions.Add(new Instruction(this, "SMB1", AddressingTypes.A8, 0x97));
                Instructions.Add(new Instruction(this, "SMB2", AddressingTypes.A8, 0xA7));
                Instructions.Add(new Instruction(this, "SMB3", AddressingTypes.A8, 0xB7));
                Instructions.Add(new Instruction(this, "SMB4", AddressingTypes.A8, 0xC7));
                Instructions.Add(new Instruction(this, "SMB5", AddressingTypes.A8, 0xD7));
                Instructions.Add(new Instruction(this, "SMB6", AddressingTypes.A8, 0xE7));
                Instructions.Add(new Instruction(this, "SMB7", AddressingTypes.A8, 0xF7));
                // STP and WAI take the None addressing type and are the last entries added, so
                // they lose any first-match tie, though neither byte appears earlier in this
                // type's table.
                Instructions.Add(new Instruction(this, "STP", AddressingTypes.None, 0xDB));
                Instructions.Add(new Instruction(this, "WAI", AddressingTypes.None, 0xCB));
            }
        }
        #endregion
    }
}
