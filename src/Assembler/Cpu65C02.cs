using System;
using System.Linq;
using System.Numerics;

namespace Assembler
{
	/// <summary>
	/// This is the CPU model for the 65C02 CPU. This CPU is little-endian.
	/// </summary>
	public class Cpu65C02 : Cpu
	{




		/// <summary>
		/// Constructs the CPU.
		/// </summary>
		public Cpu65C02()
			: base()
		{
			Name = "65C02";
			Type = CpuTypes.Cpu65C02;
			Endianness = EndianType.LittleEndian;
			ExtensionsAllowed = true;

			// This builds on the full documented 6502 table but not its undocumented set. Several
			// 65C02 opcodes reuse those bytes, such as 0x80 (bra vs nop #), 0x9c (stz vs shy) and
			// 0xcb (wai vs axs).
			AddRegisters6502();
			AddInstructions6502();
			AddInstructions();
		}




		/// <summary>
		/// Returns a RegisterTypes value from a variable's name. If the name is not
		/// a register, RegisterTypes.None is returned.
		/// </summary>
		/// <param name="name">The name of the variable.</param>
		/// <returns>The type of the register.</returns>
		public override RegisterTypes GetRegister(string name)
		{
			RegisterTypes Result = RegisterTypes.None;
			switch (name.ToLowerInvariant())
			{
				case "a": Result = RegisterTypes.A; break;
				case "x": Result = RegisterTypes.X; break;
				case "y": Result = RegisterTypes.Y; break;
			}

			return Result;
		}




		/// <summary>
		/// Returns an instruction object based on the function instruction.
		/// </summary>
		/// <returns>A function instruction.</returns>
		public override Instruction GetInstruction_Function()
		{
			return GetInstruction("jsr", "{Num16}");
		}




		/// <summary>
		/// Returns an instruction object based on the function end instruction.
		/// </summary>
		/// <returns>A function end instruction.</returns>
		public override Instruction GetInstruction_FunctionEnd()
		{
			return GetInstruction("rts", "");
		}




		/// <summary>
		/// Adds the list of instructions to the architecture.
		/// </summary>
		private void AddInstructions()
		{
			string Name = "";
			// ({Num8}) is zero-page indirect with no index register, distinct from the ({Num8},x)
			// and ({Num8}),y forms.
			AddInstruction("adc", "({Num8})", 0x72);

			AddInstruction("and", "({Num8})", 0x32);

			Name = "bit";
			AddInstruction(Name, "#{Num8}", 0x89);
			AddInstruction(Name, "{Num8},x", 0x34);
			AddInstruction(Name, "{Num16},x", 0x3c);

			// A value that parses as {Num8} is also accepted as the branch operand.
			AddInstruction("bra", "{Rel8}|{Num8}", 0x80);

			AddInstruction("cmp", "({Num8})", 0xd2);

			// An empty alternative makes the operand optional: "dec" and "dec a" both give 0x3a.
			AddInstruction("dec", "|a", 0x3a);

			AddInstruction("eor|xor", "({Num8})", 0x52);

			AddInstruction("inc", "|a", 0x1a);

			// A small address that matches ({Num8},x) still selects opcode 0x7c.
			AddInstruction("jmp", "({Num16},x)|({Num8},x)", 0x7c);

			AddInstruction("lda", "({Num8})", 0xb2);

			AddInstruction("ora", "({Num8})", 0x12);

			AddInstruction("sbc", "({Num8})", 0xf2);

			AddInstruction("sta", "({Num8})", 0x92);

			Name = "stz";
			AddInstruction(Name, "{Num8}", 0x64);
			AddInstruction(Name, "{Num8},x", 0x74);
			AddInstruction(Name, "{Num16}", 0x9c);
			AddInstruction(Name, "{Num16},x", 0x9e);

			Name = "trb";
			AddInstruction(Name, "{Num8}", 0x14);
			AddInstruction(Name, "{Num16}", 0x1c);

			Name = "tsb";
			AddInstruction(Name, "{Num8}", 0x04);
			AddInstruction(Name, "{Num16}", 0x0c);

			AddInstruction("phx", "", 0xda);
			AddInstruction("phy", "", 0x5a);
			AddInstruction("plx", "", 0xfa);
			AddInstruction("ply", "", 0x7a);

			// The opcode is 0x0f plus 0x10 times the bit number, e.g. bbr3 = 0x3f; bbs adds 0x80
			// (bbs3 = 0xbf). The zero-page address comes before the relative target.
			AddInstruction("bbr0", "{Num8},{Rel8}", 0x0f);
			AddInstruction("bbr1", "{Num8},{Rel8}", 0x1f);
			AddInstruction("bbr2", "{Num8},{Rel8}", 0x2f);
			AddInstruction("bbr3", "{Num8},{Rel8}", 0x3f);
			AddInstruction("bbr4", "{Num8},{Rel8}", 0x4f);
			AddInstruction("bbr5", "{Num8},{Rel8}", 0x5f);
			AddInstruction("bbr6", "{Num8},{Rel8}", 0x6f);
			AddInstruction("bbr7", "{Num8},{Rel8}", 0x7f);

			AddInstruction("bbs0", "{Num8},{Rel8}", 0x8f);
			AddInstruction("bbs1", "{Num8},{Rel8}", 0x9f);
			AddInstruction("bbs2", "{Num8},{Rel8}", 0xaf);
			AddInstruction("bbs3", "{Num8},{Rel8}", 0xbf);
			AddInstruction("bbs4", "{Num8},{Rel8}", 0xcf);
			AddInstruction("bbs5", "{Num8},{Rel8}", 0xdf);
			AddInstruction("bbs6", "{Num8},{Rel8}", 0xef);
			AddInstruction("bbs7", "{Num8},{Rel8}", 0xff);

			// This follows the same pattern on low nibble 7: rmbN = 0x07 + 0x10*N and smbN = 0x87
			// + 0x10*N, so smb5 = 0xd7.
			AddInstruction("rmb0", "{Num8}", 0x07);
			AddInstruction("rmb1", "{Num8}", 0x17);
			AddInstruction("rmb2", "{Num8}", 0x27);
			AddInstruction("rmb3", "{Num8}", 0x37);
			AddInstruction("rmb4", "{Num8}", 0x47);
			AddInstruction("rmb5", "{Num8}", 0x57);
			AddInstruction("rmb6", "{Num8}", 0x67);
			AddInstruction("rmb7", "{Num8}", 0x77);

			AddInstruction("smb0", "{Num8}", 0x87);
			AddInstruction("smb1", "{Num8}", 0x97);
			AddInstruction("smb2", "{Num8}", 0xa7);
			AddInstruction("smb3", "{Num8}", 0xb7);
			AddInstruction("smb4", "{Num8}", 0xc7);
			AddInstruction("smb5", "{Num8}", 0xd7);
			AddInstruction("smb6", "{Num8}", 0xe7);
			AddInstruction("smb7", "{Num8}", 0xf7);

			AddInstruction("wai", "", 0xcb);
			AddInstruction("stp", "", 0xdb);
		}
	}
}
