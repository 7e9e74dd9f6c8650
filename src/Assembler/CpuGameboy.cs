using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;

namespace Assembler
{
	/// <summary>
	/// This is the CPU model for the Gameboy CPU.
	/// </summary>
	public class CpuGameboy : Cpu
	{




        /// <summary>
        /// Constructs the CPU.
        /// </summary>
        public CpuGameboy()
            : base()
        {
            Name = "Gameboy";
			Type = CpuTypes.CpuGameboy;
			Endianness = EndianType.LittleEndian;
			ExtensionsAllowed = true;

			// Registers go in first, because AddInstructionWithRegisters expects them to be in
			// place.
			AddRegisters();
			AddInstructions();
        }




		/// <summary>
		/// Returns the registry type from a variable's name. If the name is not a
		/// register, \c RegisterTypes.None is returned.
		/// </summary>
		/// <param name="name">The name of the variable.</param>
		/// <returns>The type of the register.</returns>
		public override RegisterTypes GetRegister(string name)
		{
			RegisterTypes Result = RegisterTypes.None;
			// The condition names nz, z and nc are returned as register types too. "c" resolves to
			// RegisterTypes.C whether it means the register or the carry condition.
			switch (name.ToLowerInvariant())
			{
				case "a": Result = RegisterTypes.A; break;
				case "b": Result = RegisterTypes.B; break;
				case "c": Result = RegisterTypes.C; break;
				case "d": Result = RegisterTypes.D; break;
				case "e": Result = RegisterTypes.E; break;
				case "h": Result = RegisterTypes.H; break;
				case "l": Result = RegisterTypes.L; break;
				case "af": Result = RegisterTypes.AF; break;
				case "bc": Result = RegisterTypes.BC; break;
				case "de": Result = RegisterTypes.DE; break;
				case "hl": Result = RegisterTypes.HL; break;
				case "sp": Result = RegisterTypes.SP; break;
				case "hld": Result = RegisterTypes.HLD; break;
				case "hli": Result = RegisterTypes.HLI; break;
				case "nc": Result = RegisterTypes.NC; break;
				case "z": Result = RegisterTypes.Z; break;
				case "nz": Result = RegisterTypes.NZ; break;
			}

			return Result;
		}




		/// <summary>
		/// Returns an instruction object based on the function instruction.
		/// </summary>
		/// <returns>A function instruction.</returns>
		public override Instruction GetInstruction_Function()
		{
			return GetInstruction("jr", "{Num16}");
		}




		/// <summary>
		/// Returns an instruction object based on the function end instruction.
		/// </summary>
		/// <returns>A function end instruction.</returns>
		public override Instruction GetInstruction_FunctionEnd()
		{
			return GetInstruction("ret", "");
		}




		/// <summary>
		/// Adds the list of registers to the architecture.
		/// </summary>
		protected void AddRegisters()
		{
			// This list mirrors GetRegister, including hld/hli and the condition names.
			Registers.Add(RegisterTypes.A);
			Registers.Add(RegisterTypes.B);
			Registers.Add(RegisterTypes.C);
			Registers.Add(RegisterTypes.D);
			Registers.Add(RegisterTypes.E);
			Registers.Add(RegisterTypes.H);
			Registers.Add(RegisterTypes.L);
			Registers.Add(RegisterTypes.AF);
			Registers.Add(RegisterTypes.BC);
			Registers.Add(RegisterTypes.DE);
			Registers.Add(RegisterTypes.HL);
			Registers.Add(RegisterTypes.SP);
			Registers.Add(RegisterTypes.HLD);
			Registers.Add(RegisterTypes.HLI);
			Registers.Add(RegisterTypes.NC);
			Registers.Add(RegisterTypes.Z);
			Registers.Add(RegisterTypes.NZ);
		}




		/// <summary>
		/// Adds the list of instructions to the architecture.
		/// </summary>
		private void AddInstructions()
		{
			// Ins keeps the returned instruction so that extra bytes can be attached to halt and
			// stop.
			Instruction Ins = null;
			string Name = "";

			Name = "ld";
			AddInstruction(Name, "a,{Num8}", 0x3e);
			AddInstruction(Name, "b,{Num8}", 0x06);
			AddInstruction(Name, "c,{Num8}", 0x0e);
			AddInstruction(Name, "d,{Num8}", 0x16);
			AddInstruction(Name, "e,{Num8}", 0x1e);
			AddInstruction(Name, "h,{Num8}", 0x26);
			AddInstruction(Name, "l,{Num8}", 0x2e);
			AddInstruction(Name, "(hl),{Num8}", 0x36);

			// The base is the b encoding; a is base+7 and (hl) is base+6. For example, ld b,c =
			// 0x40+1 = 0x41 and ld a,a = 0x78+7 = 0x7f.
			AddInstructionWithRegisters(Name, "a,?", 0x78);
			AddInstructionWithRegisters(Name, "b,?", 0x40);
			AddInstructionWithRegisters(Name, "c,?", 0x48);
			AddInstructionWithRegisters(Name, "d,?", 0x50);
			AddInstructionWithRegisters(Name, "e,?", 0x58);
			AddInstructionWithRegisters(Name, "h,?", 0x60);
			AddInstructionWithRegisters(Name, "l,?", 0x68);
			// (hl) is left out because ld (hl),(hl) would be 0x70+6 = 0x76, which is halt.
			AddInstructionWithRegisters(Name, "(hl),?", false, 0x70);

			AddInstruction(Name, "a,(bc)", 0x0a);
			AddInstruction(Name, "a,(de)", 0x1a);
			AddInstruction(Name, "(bc),a", 0x02);
			AddInstruction(Name, "(de),a", 0x12);

			// The {Num8} alternative lets a small address still match, and both spellings select
			// the same opcode.
			AddInstruction(Name, "({Num16}),a|({Num8}),a", 0xea);
			AddInstruction(Name, "a,({Num16})|a,({Num8})", 0xfa);

			AddInstruction(Name, "bc,{Num16}|bc,{Num8}", 0x01);
			AddInstruction(Name, "de,{Num16}|de,{Num8}", 0x11);
			AddInstruction(Name, "hl,{Num16}|hl,{Num8}", 0x21);
			AddInstruction(Name, "sp,{Num16}|sp,{Num8}", 0x31);

			// (hl-), (hld) and ldd with (hl) are spellings of one opcode; the increment forms at
			// 0x22 and 0x2a follow the same scheme.
			AddInstruction(Name, "(hl-),a|(hld),a", 0x32);
			AddInstruction("ldd", "(hl),a", 0x32);//from ldd
			AddInstruction(Name, "a,(hl-)|a,(hld)", 0x3a);
			AddInstruction("ldd", "a,(hl)", 0x3a);//from ldd

			AddInstruction(Name, "(hl+),a|(hli),a", 0x22);
			AddInstruction("ldi", "(hl),a", 0x22);//from ldi
			AddInstruction(Name, "a,(hl+)|a,(hli)", 0x2a);
			AddInstruction("ldi", "a,(hl)", 0x2a);//from ldi

			// (c) addresses 0xff00 plus register c. FixInstructionInParser rewrites ($ff00+c) into
			// these forms.
			AddInstruction(Name, "(c),a", 0xe2);
			AddInstruction(Name, "a,(c)", 0xf2);

			// The ldh operand is an offset from 0xff00. FixInstructionInParser rewrites ld with an
			// address in 0xff00-0xffff into this form.
			AddInstruction("ldh", "({Num8}),a", 0xe0);
			AddInstruction("ldh", "a,({Num8})", 0xf0);

			AddInstruction("ldhl", "sp,{Num8}", 0xf8);
			// This is an alias of ldhl sp,{Num8}. FixInstructionInParser checks the operand as a
			// signed byte.
			AddInstruction(Name, "hl,sp{Num8}|hl,(sp{Num8})", 0xf8);	//alias

			AddInstruction(Name, "sp,hl", 0xf9);

			AddInstruction(Name, "({Num16}),sp|({Num8}),sp", 0x08);

			Name = "push";
			AddInstruction(Name, "af", 0xf5);
			AddInstruction(Name, "bc", 0xc5);
			AddInstruction(Name, "de", 0xd5);
			AddInstruction(Name, "hl", 0xe5);

			Name = "pop";
			AddInstruction(Name, "af", 0xf1);
			AddInstruction(Name, "bc", 0xc1);
			AddInstruction(Name, "de", 0xd1);
			AddInstruction(Name, "hl", 0xe1);

			Name = "add";
			AddInstruction(Name, "a,{Num8}", 0xc6);
			AddInstructionWithRegisters(Name, "a,?", 0x80);
			AddInstruction(Name, "hl,bc", 0x09);
			AddInstruction(Name, "hl,de", 0x19);
			AddInstruction(Name, "hl,hl", 0x29);
			AddInstruction(Name, "hl,sp", 0x39);
			AddInstruction(Name, "sp,{Num8}", 0xe8);

			Name = "adc";
			AddInstruction(Name, "a,{Num8}", 0xce);
			AddInstructionWithRegisters(Name, "a,?", 0x88);

			Name = "sub";
			// sub, and, or, xor and cp also accept the operand without the "a," prefix; add, adc
			// and sbc require it.
			AddInstruction(Name, "{Num8}|a,{Num8}", 0xd6);
			AddInstructionWithRegisters(Name, "?|a,?", 0x90);

			Name = "sbc";
			AddInstruction(Name, "a,{Num8}", 0xde);
			AddInstructionWithRegisters(Name, "a,?", 0x98);

			Name = "and";
			AddInstruction(Name, "{Num8}|a,{Num8}", 0xe6);
			AddInstructionWithRegisters(Name, "?|a,?", 0xa0);

			Name = "or";
			AddInstruction(Name, "{Num8}|a,{Num8}", 0xf6);
			AddInstructionWithRegisters(Name, "?|a,?", 0xb0);

			Name = "xor";
			AddInstruction(Name, "{Num8}|a,{Num8}", 0xee);
			AddInstructionWithRegisters(Name, "?|a,?", 0xa8);

			Name = "cp";
			AddInstruction(Name, "{Num8}|a,{Num8}", 0xfe);
			AddInstructionWithRegisters(Name, "?|a,?", 0xb8);

			Name = "inc";
			AddInstruction(Name, "a", 0x3c);
			AddInstruction(Name, "b", 0x04);
			AddInstruction(Name, "c", 0x0c);
			AddInstruction(Name, "d", 0x14);
			AddInstruction(Name, "e", 0x1c);
			AddInstruction(Name, "h", 0x24);
			AddInstruction(Name, "l", 0x2c);
			AddInstruction(Name, "(hl)", 0x34);
			AddInstruction(Name, "bc", 0x03);
			AddInstruction(Name, "de", 0x13);
			AddInstruction(Name, "hl", 0x23);
			AddInstruction(Name, "sp", 0x33);

			Name = "dec";
			AddInstruction(Name, "a", 0x3d);
			AddInstruction(Name, "b", 0x05);
			AddInstruction(Name, "c", 0x0d);
			AddInstruction(Name, "d", 0x15);
			AddInstruction(Name, "e", 0x1d);
			AddInstruction(Name, "h", 0x25);
			AddInstruction(Name, "l", 0x2d);
			AddInstruction(Name, "(hl)", 0x35);
			AddInstruction(Name, "bc", 0x0b);
			AddInstruction(Name, "de", 0x1b);
			AddInstruction(Name, "hl", 0x2b);
			AddInstruction(Name, "sp", 0x3b);

			AddInstruction("daa", "|a", 0x27);
			AddInstruction("cpl", "|a", 0x2f);
			AddInstruction("ccf", "", 0x3f);
			AddInstruction("scf", "", 0x37);

			AddInstruction("nop", "", 0x00);
			AddInstruction("di", "", 0xf3);
			AddInstruction("ei", "", 0xfb);

			// An extra 0x00 byte can follow halt and stop. The settings are read while the table
			// is built, so changing them afterwards does not affect this instance.
			Ins = AddInstruction("halt", "", 0x76);
            if (Settings.Current.GetBoolean("GameboyPutNopAfterHalt")) {
                Ins.AdditionalOpcodeBytes.Add(0x00);
            }
			Ins = AddInstruction("stop", "", 0x10);
            if (Settings.Current.GetBoolean("GameboyPutNopAfterStop")) {
                Ins.AdditionalOpcodeBytes.Add(0x00);
            }

			AddInstruction("rlca", "|a", 0x07);
			AddInstruction("rla", "|a", 0x17);
			AddInstruction("rrca", "|a", 0x0f);
			AddInstruction("rra", "|a", 0x1f);

			Name = "jp";
			AddInstruction(Name, "{Num16}|{Num8}", 0xc3);
			AddInstruction(Name, "nz,{Num16}|nz,{Num8}", 0xc2);
			AddInstruction(Name, "z,{Num16}|z,{Num8}", 0xca);
			AddInstruction(Name, "nc,{Num16}|nc,{Num8}", 0xd2);
			AddInstruction(Name, "c,{Num16}|c,{Num8}", 0xda);
			AddInstruction(Name, "(hl)", 0xe9);

			Name = "jr";
			AddInstruction(Name, "{Rel8}|{Num8}", 0x18);
			AddInstruction(Name, "nz,{Rel8}|nz,{Num8}", 0x20);
			AddInstruction(Name, "z,{Rel8}|z,{Num8}", 0x28);
			AddInstruction(Name, "nc,{Rel8}|nc,{Num8}", 0x30);
			AddInstruction(Name, "c,{Rel8}|c,{Num8}", 0x38);

			Name = "call";
			AddInstruction(Name, "{Num16}|{Num8}", 0xcd);
			AddInstruction(Name, "nz,{Num16}|nz,{Num8}", 0xc4);
			AddInstruction(Name, "z,{Num16}|z,{Num8}", 0xcc);
			AddInstruction(Name, "nc,{Num16}|nc,{Num8}", 0xd4);
			AddInstruction(Name, "c,{Num16}|c,{Num8}", 0xdc);

			Name = "rst";
			// Only these eight vectors exist. FixInstructionInParser turns rst {Num8} into the
			// literal "$xx" text matched here, e.g. rst $18 gives 0xdf.
			AddInstruction(Name, "$00", 0xc7);
			AddInstruction(Name, "$08", 0xcf);
			AddInstruction(Name, "$10", 0xd7);
			AddInstruction(Name, "$18", 0xdf);
			AddInstruction(Name, "$20", 0xe7);
			AddInstruction(Name, "$28", 0xef);
			AddInstruction(Name, "$30", 0xf7);
			AddInstruction(Name, "$38", 0xff);

			AddInstruction("ret", "", 0xc9);
			AddInstruction("ret", "nz", 0xc0);
			AddInstruction("ret", "z", 0xc8);
			AddInstruction("ret", "nc", 0xd0);
			AddInstruction("ret", "c", 0xd8);
			AddInstruction("reti", "", 0xd9);

			// For CB-prefixed instructions the prefix byte stays fixed and only the second byte
			// varies by register. Example: rl c = 0xcb, 0x11.
			AddInstructionWithRegisters("rlc", "?", 0xcb, 0x00);
			AddInstructionWithRegisters("rrc", "?", 0xcb, 0x08);
			AddInstructionWithRegisters("rl", "?", 0xcb, 0x10);
			AddInstructionWithRegisters("rr", "?", 0xcb, 0x18);
			AddInstructionWithRegisters("sla", "?", 0xcb, 0x20);
			AddInstructionWithRegisters("sra", "?", 0xcb, 0x28);
			AddInstructionWithRegisters("swap", "?", 0xcb, 0x30);
			AddInstructionWithRegisters("srl", "?", 0xcb, 0x38);

			Name = "bit";
			// The second byte is 0x40 + 8*bit + the register offset, e.g. bit 3,e = 0xcb, 0x58+3 =
			// 0x5b. FixInstructionInParser places the bit number into the format text.
			AddInstructionWithRegisters(Name, "0,?", 0xcb, 0x40);
			AddInstructionWithRegisters(Name, "1,?", 0xcb, 0x48);
			AddInstructionWithRegisters(Name, "2,?", 0xcb, 0x50);
			AddInstructionWithRegisters(Name, "3,?", 0xcb, 0x58);
			AddInstructionWithRegisters(Name, "4,?", 0xcb, 0x60);
			AddInstructionWithRegisters(Name, "5,?", 0xcb, 0x68);
			AddInstructionWithRegisters(Name, "6,?", 0xcb, 0x70);
			AddInstructionWithRegisters(Name, "7,?", 0xcb, 0x78);

			Name = "res";
			AddInstructionWithRegisters(Name, "0,?", 0xcb, 0x80);
			AddInstructionWithRegisters(Name, "1,?", 0xcb, 0x88);
			AddInstructionWithRegisters(Name, "2,?", 0xcb, 0x90);
			AddInstructionWithRegisters(Name, "3,?", 0xcb, 0x98);
			AddInstructionWithRegisters(Name, "4,?", 0xcb, 0xa0);
			AddInstructionWithRegisters(Name, "5,?", 0xcb, 0xa8);
			AddInstructionWithRegisters(Name, "6,?", 0xcb, 0xb0);
			AddInstructionWithRegisters(Name, "7,?", 0xcb, 0xb8);

			Name = "set";
			AddInstructionWithRegisters(Name, "0,?", 0xcb, 0xc0);
			AddInstructionWithRegisters(Name, "1,?", 0xcb, 0xc8);
			AddInstructionWithRegisters(Name, "2,?", 0xcb, 0xd0);
			AddInstructionWithRegisters(Name, "3,?", 0xcb, 0xd8);
			AddInstructionWithRegisters(Name, "4,?", 0xcb, 0xe0);
			AddInstructionWithRegisters(Name, "5,?", 0xcb, 0xe8);
			AddInstructionWithRegisters(Name, "6,?", 0xcb, 0xf0);
			AddInstructionWithRegisters(Name, "7,?", 0xcb, 0xf8);

			AddInstruction("ex", "(sp),hl", 0xe3);
        }




		/// <summary>
		/// Adds an entire list of instructions using the specified registers. Be sure
		/// to add the registers first.
		/// The last opcode in the opcodes byte array is replaced with these registers
		/// in the order 'a', 'b', 'c', 'd', 'e', 'h', 'l', '(hl)'.
		/// The ? in the addressing format should only exist where the registers are.
		/// </summary>
		/// <param name="name">The instruction's name.</param>
		/// <param name="addressingFormat">The instruction's addressing format. Use
		/// '?' to represent the register.</param>
		/// <param name="addHL">Set to true to include a register of type
		/// RegisterTypes.HL, which is represented as '(hl)' in the assembly code.</param>
		/// <param name="opcodes">The byte values of the instruction's opcodes.</param>
		private void AddInstructionWithRegisters(string name,
			string addressingFormat, bool addHL, params byte[] opcodes)
		{
			// The last byte is the register slot. An empty opcodes array fails here with
			// IndexOutOfRangeException.
			int n = opcodes.Length - 1;
			// Offsets run b=0 to l=5, (hl)=6, a=7. Convert.ToByte throws OverflowException once
			// base+7 passes 255, so the base must be at most 0xf8; set 7 uses exactly that and
			// reaches 0xff.
			byte registers = opcodes[n];

			//Ex: 'ld a,a' = 127 or 0x7f
			//Ex: 'ld a,b' = 120 or 0x78
			//Ex: 'ld a,c' = 121 or 0x79
			//Ex: 'ld a,d' = 122 or 0x7a
			//Ex: 'ld a,e' = 123 or 0x7b
			//Ex: 'ld a,h' = 124 or 0x7c
			//Ex: 'ld a,l' = 125 or 0x7d
			//Ex: 'ld a,(hl)' = 126 or 0x7e

			//Add 'a' register opcodes.
			opcodes[n] = Convert.ToByte(registers + 7);
			AddInstruction(name, addressingFormat.Replace("?", "a"), opcodes);

			//Add 'b' register opcodes.
			opcodes[n] = Convert.ToByte(registers);
			AddInstruction(name, addressingFormat.Replace("?", "b"), opcodes);

			//Add 'c' register opcodes.
			opcodes[n] = Convert.ToByte(registers + 1);
			AddInstruction(name, addressingFormat.Replace("?", "c"), opcodes);

			//Add 'd' register opcodes.
			opcodes[n] = Convert.ToByte(registers + 2);
			AddInstruction(name, addressingFormat.Replace("?", "d"), opcodes);

			//Add 'e' register opcodes.
			opcodes[n] = Convert.ToByte(registers + 3);
			AddInstruction(name, addressingFormat.Replace("?", "e"), opcodes);

			//Add 'h' register opcodes.
			opcodes[n] = Convert.ToByte(registers + 4);
			AddInstruction(name, addressingFormat.Replace("?", "h"), opcodes);

			//Add 'l' register opcodes.
			opcodes[n] = Convert.ToByte(registers + 5);
			AddInstruction(name, addressingFormat.Replace("?", "l"), opcodes);

			// When addHL is false, the base+6 (hl) variant is never registered.
			if (addHL)
			{
				//Add '(hl)' register opcodes.
				opcodes[n] = Convert.ToByte(registers + 6);
				AddInstruction(name, addressingFormat.Replace("?", "(hl)"), opcodes);
			}
		}




		/// <summary>
		/// Adds an entire list of instructions using the specified registers. Be sure
		/// to add the registers first.
		/// The last opcode in the opcodes byte array is replaced with these registers
		/// in the order 'a', 'b', 'c', 'd', 'e', 'h', 'l', '(hl)'.
		/// The ? in the addressing format should only exist where the registers are.
		/// </summary>
		/// <param name="name">The instruction's name.</param>
		/// <param name="addressingFormat">The instruction's addressing format. Use
		/// '?' to represent the register.</param>
		/// <param name="opcodes">The byte values of the instruction's opcodes.</param>
		private void AddInstructionWithRegisters(string name,
			string addressingFormat, params byte[] opcodes)
		{
			// The (hl) variant is included by default.
			AddInstructionWithRegisters(name, addressingFormat, true, opcodes);
		}



		/// <summary>
		/// Fix instruction bytes.
		/// </summary>
		/// <param name="name">Name of the instruction.</param>
		/// <param name="addressFormatAsm">Address format.</param>
		/// <param name="parameters">List of values.</param>
		public override void FixInstructionInParser(ref string name, ref string addressFormatAsm, List<long> parameters)
		{
			//Change [] to ()
			addressFormatAsm = addressFormatAsm.Replace("[", "(");
			// Brackets are normalised before any comparison below, so "[hl]" matches the "(hl)"
			// formats.
			addressFormatAsm = addressFormatAsm.Replace("]", ")");

			const string Format8OutOfRangeException = "The value ${0:x02} is" +
				" outside the 7+1 bit signed byte value range.";

			const string FormatBitOutOfRangeException = "The value ${0:x02} is" +
				" outside the 0-7 bit number range.";

			const string FormatValueInvalidException = "The value ${0:x02} is" +
				" invalid for this instruction.";

			//ld hl,sp{Num8} or ld hl,(sp{Num8}) or ldhl(sp{Num8})
			if ((name == "ld" && addressFormatAsm == "hl,sp{Num8}") ||
				(name == "ld" && addressFormatAsm == "hl,(sp{Num8})") ||
				(name == "ldhl" && addressFormatAsm == "sp,{Num8}") ||
				(name == "add" && addressFormatAsm == "sp,{Num8}"))
			{
				// These forms take a signed offset, and a value outside Utility.IsSignedByte
				// throws. This and the branches below read parameters[0], so the format must have
				// produced at least one value.
				if (!Utility.IsSignedByte(parameters[0]))
				{
					throw new Exception(string.Format(Format8OutOfRangeException,
						parameters[0]));
				}
			}
			else if (name == "bit" || name == "set" || name == "res")
			{
				// The bit number becomes part of the format text and the list is cleared, so it is
				// not emitted as an operand byte. Example: "bit 3,a" goes from "{Num8},a" to
				// "3,a", matching the table entry.
				long value = parameters[0];
				if (value < 0 || value > 7)
				{
					throw new Exception(string.Format(FormatBitOutOfRangeException,
						parameters[0]));
				}

				addressFormatAsm = addressFormatAsm.Replace("{Num8}", value.ToString());
				parameters.Clear();
			}
			//ld ({Num16}+c),a = ld (c),a
			else if (name == "ld" && addressFormatAsm == "({Num16}+c),a" &&
				parameters[0] == 0xff00)
			{
				// Only a base of exactly 0xff00 maps to (c); any other base leaves the format
				// unchanged.
				addressFormatAsm = "(c),a";
				parameters.Clear();
			}
			//ld a,({Num16}+c) = ld a,(c)
			else if (name == "ld" && addressFormatAsm == "a,({Num16}+c)" &&
				parameters[0] == 0xff00)
			{
				addressFormatAsm = "a,(c)";
				parameters.Clear();
			}
			//ld ({Num16}),a for values 0xff00 - 0xffff to ldh ($num8),a
			else if (name == "ld" && addressFormatAsm == "({Num16}),a" &&
				parameters[0] >= 0xff00 && parameters[0] <= 0xffff)
			{
				// Example: ld ($ff44),a becomes ldh ($44),a. The range check keeps the offset
				// within 0-0xff.
				name = "ldh";
				addressFormatAsm = "({Num8}),a";
				parameters[0] = parameters[0] - 0xff00;
			}
			//ld a,({Num16}) for values 0xff00 - 0xffff to ldh a,($num8)
			else if (name == "ld" && addressFormatAsm == "a,({Num16})" &&
				parameters[0] >= 0xff00 && parameters[0] <= 0xffff)
			{
				name = "ldh";
				addressFormatAsm = "a,({Num8})";
				parameters[0] = parameters[0] - 0xff00;
			}
            else if (name == "rst" && addressFormatAsm == "{Num8}")
            {
				// Any value other than the eight vectors throws.
				switch (parameters[0])
				{
					case 0x00:
					case 0x08:
					case 0x10:
					case 0x18:
					case 0x20:
					case 0x28:
					case 0x30:
					case 0x38:
						// x02 gives two hex digits, e.g. 0x18 becomes "$18", matching the rst
						// formats.
						addressFormatAsm = string.Format("${0:x02}", parameters[0]);
						break;
					default:
						throw new Exception(string.Format(FormatValueInvalidException,
							parameters[0]));
				}

				// The list is cleared because the vector is encoded in the opcode, not emitted as
				// an operand byte.
				parameters.Clear();
            }
        }
    }
}
