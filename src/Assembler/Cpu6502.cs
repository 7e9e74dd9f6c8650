using System;
using System.Linq;
using System.Numerics;

namespace Assembler
{
	/// <summary>
	/// This is the CPU model for the 6502 CPU. This CPU is little-endian.
	/// </summary>
	public class Cpu6502 : Cpu
	{




		/// <summary>
		/// Constructs the CPU.
		/// </summary>
		public Cpu6502()
			: base()
		{
			Name = "6502";
			Type = CpuTypes.Cpu6502;
			Endianness = EndianType.LittleEndian;
			ExtensionsAllowed = true;

			// Registers are added before any instruction table, and the undocumented opcodes go in
			// last, on top of the documented set.
			AddRegisters6502();
			AddInstructions6502();
			AddUndocumentedInstructions();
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
			// The match is case-insensitive and culture-independent, so "A" and "a" both resolve.
			// Only a, x and y are registers here; any other name yields RegisterTypes.None.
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
			// Functions are entered with jsr to a 16-bit absolute address and left with the rts
			// from GetInstruction_FunctionEnd.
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
		/// Adds undocumented instructions to the architecture.
		/// </summary>
		private void AddUndocumentedInstructions()
		{
			string Name = "";

			//Multi-byte NOPs
			Name = "nop";
			// Each form carries the operand its addressing mode implies: one byte for #{Num8} and
			// zero-page, two bytes for {Num16}.
			AddUndocumentedInstruction(Name, "#{Num8}", 0x80);
			AddUndocumentedInstruction(Name, "{Num8}", 0x04);
			AddUndocumentedInstruction(Name, "{Num8},x", 0x14);
			AddUndocumentedInstruction(Name, "{Num16}", 0x0c);
			AddUndocumentedInstruction(Name, "{Num16},x", 0x1c);

			//JAM / HLT
			AddUndocumentedInstruction("kil|jam|hlt", "", 0x02);

			//ANC - AND byte with accumulator.
			AddUndocumentedInstruction("anc", "#{Num8}", 0x0b);

			//ALR / ASR - AND byte with accumulator, then shift right one bit in
			//accumulator.
			AddUndocumentedInstruction("alr", "#{Num8}", 0x4b);
			// asr is a second spelling of alr. Both map to 0x4b; they are registered separately
			// rather than as "alr|asr".
			AddUndocumentedInstruction("asr", "#{Num8}", 0x4b);

			//ARR - AND byte with accumulator, then rotate one bit right in
			//accumulator.
			AddUndocumentedInstruction("arr", "#{Num8}", 0x6b);

			//XAA
			AddUndocumentedInstruction("xaa", "#{Num8}", 0x8b);

			//LAX
			AddUndocumentedInstruction("lax", "#{Num8}", 0xab);

			//AXS - AND X register with accumulator and store result in X register,
			//then subtract byte from X register (without borrow).
			AddUndocumentedInstruction("axs", "#{Num8}", 0xcb);

			//AHX
			AddUndocumentedInstruction("ahx", "{Num16},y", 0x9f);
			// The ({Num8}),y form takes a zero-page pointer, unlike the absolute {Num16},y form
			// above it.
			AddUndocumentedInstruction("ahx", "({Num8}),y", 0x93);

			//SHX
			AddUndocumentedInstruction("shx", "{Num16},y", 0x9e);

			//SHY
			AddUndocumentedInstruction("shy", "{Num16},x", 0x9c);

			//TAS
			AddUndocumentedInstruction("tas", "{Num16},y", 0x9b);

			//LAS/LAR
			AddUndocumentedInstruction("las|lar", "{Num16},y", 0xbb);

			//ASO / SLO
			Name = "slo|aso";
			// The read-modify-write groups share one layout of low nibbles: zp 7, zp,x 7 (next
			// row), abs f, abs,x f, abs,y b, (zp,x) 3, (zp),y 3. Only the high nibble changes per
			// group: slo 0x0_, rla 0x2_, sre 0x4_, rra 0x6_, dcp 0xc_, isc 0xe_.
			AddUndocumentedInstruction(Name, "{Num8}", 0x07);
			AddUndocumentedInstruction(Name, "{Num8},x", 0x17);
			AddUndocumentedInstruction(Name, "{Num16}", 0x0f);
			AddUndocumentedInstruction(Name, "{Num16},x", 0x1f);
			AddUndocumentedInstruction(Name, "{Num16},y", 0x1b);
			AddUndocumentedInstruction(Name, "({Num8},x)", 0x03);
			AddUndocumentedInstruction(Name, "({Num8}),y", 0x13);

			//LSE / SRE
			Name = "sre|lse";
			AddUndocumentedInstruction(Name, "{Num8}", 0x47);
			AddUndocumentedInstruction(Name, "{Num8},x", 0x57);
			AddUndocumentedInstruction(Name, "{Num16}", 0x4f);
			AddUndocumentedInstruction(Name, "{Num16},x", 0x5f);
			AddUndocumentedInstruction(Name, "{Num16},y", 0x5b);
			AddUndocumentedInstruction(Name, "({Num8},x)", 0x43);
			AddUndocumentedInstruction(Name, "({Num8}),y", 0x53);

			//RLA
			Name = "rla";
			AddUndocumentedInstruction(Name, "{Num8}", 0x27);
			AddUndocumentedInstruction(Name, "{Num8},x", 0x37);
			AddUndocumentedInstruction(Name, "{Num16}", 0x2f);
			AddUndocumentedInstruction(Name, "{Num16},x", 0x3f);
			AddUndocumentedInstruction(Name, "{Num16},y", 0x3b);
			AddUndocumentedInstruction(Name, "({Num8},x)", 0x23);
			AddUndocumentedInstruction(Name, "({Num8}),y", 0x33);

			//RRA
			Name = "rra";
			AddUndocumentedInstruction(Name, "{Num8}", 0x67);
			AddUndocumentedInstruction(Name, "{Num8},x", 0x77);
			AddUndocumentedInstruction(Name, "{Num16}", 0x6f);
			AddUndocumentedInstruction(Name, "{Num16},x", 0x7f);
			AddUndocumentedInstruction(Name, "{Num16},y", 0x7b);
			AddUndocumentedInstruction(Name, "({Num8},x)", 0x63);
			AddUndocumentedInstruction(Name, "({Num8}),y", 0x73);

			//LAX
			Name = "lax";
			// lax and sax index zero-page and absolute by y, not x; for example, 0xb7 is lax
			// {Num8},y. The immediate lax #{Num8} form is registered earlier, at 0xab.
			AddUndocumentedInstruction(Name, "{Num8}", 0xa7);
			AddUndocumentedInstruction(Name, "{Num8},y", 0xb7);
			AddUndocumentedInstruction(Name, "{Num16}", 0xaf);
			AddUndocumentedInstruction(Name, "{Num16},y", 0xbf);
			AddUndocumentedInstruction(Name, "({Num8},x)", 0xa3);
			AddUndocumentedInstruction(Name, "({Num8}),y", 0xb3);

			//SAX
			Name = "sax";
			// sax has no absolute-indexed or (zp),y form in this table, so those spellings will
			// not match.
			AddUndocumentedInstruction(Name, "{Num8}", 0x87);
			AddUndocumentedInstruction(Name, "{Num8},y", 0x97);
			AddUndocumentedInstruction(Name, "{Num16}", 0x8f);
			AddUndocumentedInstruction(Name, "({Num8},x)", 0x83);

			//DCP
			Name = "dcp";
			AddUndocumentedInstruction(Name, "{Num8}", 0xc7);
			AddUndocumentedInstruction(Name, "{Num8},x", 0xd7);
			AddUndocumentedInstruction(Name, "{Num16}", 0xcf);
			AddUndocumentedInstruction(Name, "{Num16},x", 0xdf);
			AddUndocumentedInstruction(Name, "{Num16},y", 0xdb);
			AddUndocumentedInstruction(Name, "({Num8},x)", 0xc3);
			AddUndocumentedInstruction(Name, "({Num8}),y", 0xd3);

			//ISC
			Name = "isc|isb";
			AddUndocumentedInstruction(Name, "{Num8}", 0xe7);
			AddUndocumentedInstruction(Name, "{Num8},x", 0xf7);
			AddUndocumentedInstruction(Name, "{Num16}", 0xef);
			AddUndocumentedInstruction(Name, "{Num16},x", 0xff);
			AddUndocumentedInstruction(Name, "{Num16},y", 0xfb);
			AddUndocumentedInstruction(Name, "({Num8},x)", 0xe3);
			AddUndocumentedInstruction(Name, "({Num8}),y", 0xf3);
		}
	}
}
