/*
 * Loads a binary file into the target's current segment and turns its bytes into a text listing of
 * addresses, opcode bytes and mnemonics. Disassemble runs Load first, then BuildContent, which
 * walks the segment memory from its data start address and calls PrintCodeLine for each decoded
 * instruction. The finished text goes either to the output file through Save or to standard
 * output. Settings and the Target built from them are shared by every step.
 */
using System;
using System.Text;

namespace Assembler
{
    public class Disassembler
    {
        #region Class variables
        /// <summary>
        /// Shared with the caller; the constructor may change its memory size.
        /// </summary>
        private Settings settings = null;
        /// <summary>
        /// Built from the settings after the memory size check, so its segment memory is at least
        /// 64 KB.
        /// </summary>
        private Target target = null;
        #endregion

        #region Constructors
        public Disassembler(Settings settingsObject)
        {
            settings = settingsObject;
            // Raises any smaller memory size to 64 KB before the target is built. The change is
            // made on the settings object the caller passed in.
            if (settings.MemorySizeKB < 64)
            {
                settings.MemorySizeKB = 64;
            }
            target = new Target(settings);
        }
        #endregion

        #region Public methods

        /// <summary>
        /// Load the input file and write its opcode listing to the output file or the console.
        /// </summary>
        /// <returns>true if all went well, otherwise false</returns>
        public bool Disassemble()
        {
            if (!Load())
            {
                return false;
            }

            // Any exception while building or saving the listing is caught below and reported as a
            // failure, so the caller only ever gets true or false.
            try
            {
                string result = BuildContent();

                // An empty output filename means the listing is printed instead of written to a
                // file.
                if (settings.OutputFilename.Length > 0)
                {
                    if (!Save(result))
                    {
                        return false;
                    }
                }
                else
                {
                    Console.WriteLine(result);  // stdout
                }
            }
            catch
            {
                Console.WriteLine("ERROR: The disassembler failed, something weird is going on.");
                return false;
            }
            return true;
        }
        #endregion

        #region Private methods
        /// <summary>
        /// Build the opcode content.
        /// </summary>
        /// <returns>Opcode content as text</returns>
        private string BuildContent()
        {
            StringBuilder sb = new StringBuilder();

            SegmentMemory memory = target.GetCurrentSegment().Memory;
            // Decoding starts at the first byte the load placed in memory, not at address zero.
            int index = memory.DataStartAddress;

            do
            {
                byte opCode = memory.GetByte(index);
                Instruction instruction = target.GetCpuInstruction(opCode);
                // A byte the CPU table does not know still gets a line: it is shown as "???" with
                // no addressing mode, which has no operands, so the walk moves on by one byte.
                if (instruction == null)
                {
                    instruction = new Instruction(target.GetCpu(), "???", AddressingTypes.None, opCode);
                }
                // The operand count, taken from the addressing mode, decides how many bytes follow
                // the opcode and how far the index jumps. For example, an opcode at 0x1000 with
                // two operands uses bytes 0x1001 and 0x1002, and the next opcode is read at
                // 0x1003.
                if (instruction.Operands == 2)
                {
                    PrintCodeLine(sb, index, instruction, new byte[] { memory.GetByte(index + 1), memory.GetByte(index + 2) });
                    index += 3;
                }
                else if (instruction.Operands == 1)
                {
                    PrintCodeLine(sb, index, instruction, new byte[] { memory.GetByte(index + 1) });
                    index += 2;
                }
                else
                {
                    PrintCodeLine(sb, index, instruction, new byte[] { });
                    index += 1;
                }
            }
            while (index <= memory.MaximumAddress);

            return sb.ToString();
        }

        /// <summary>
        /// Prints a single line to the opcode output.
        /// </summary>
        /// <param name="sb">Output StringBuilder</param>
        /// <param name="address">Segment address</param>
        /// <param name="instruction">Instruction object</param>
        /// <param name="operands">Operands for instruction as bytes</param>
        private void PrintCodeLine(StringBuilder sb, int address, Instruction instruction, params byte[] operands)
        {
            string prefix = "";

            if (operands.Length > 1)
            {
                // Addresses are four lowercase hex digits and bytes two, e.g. "$1000 20 00 10".
                prefix = string.Format("${0:x04} {1:x02} {2:x02} {3:x02}", address, instruction.OpCode, operands[0], operands[1]);
            }
            else if (operands.Length == 1)
            {
                prefix = string.Format("${0:x04} {1:x02} {2:x02}", address, instruction.OpCode, operands[0]);
            }
            else
            {
                prefix = string.Format("${0:x04} {1:x02}", address, instruction.OpCode);
            }

            // The byte prefix is left-aligned in a 16-character column, so the mnemonic text lines
            // up whatever the operand count.
            sb.AppendFormat("{0,-16} {1}", prefix, instruction.GetAsText(address, operands));
            sb.AppendLine();
        }

        private bool Load()
        {
            bool autoLoad = true;
            // Raw files have no load address header and are placed at address 0. Otherwise the
            // first two bytes of the file are read as a little-endian load address.
            if (settings.UseRawFiles)
            {
                autoLoad = false;
                target.SetCurrentAddress(0);
            }

            // Loading counts as failed both when no bytes were loaded and when the segment memory
            // stayed empty.
            if (target.Load(settings.InputFilename, autoLoad, 0, 0) <= 0 || target.GetCurrentSegment().Memory.IsEmpty)
            {
                Console.WriteLine(string.Format("ERROR: The file \"{0}\" could not be loaded.", settings.InputFilename));
                return false;
            }
            return true;
        }

        private bool Save(string content)
        {
            // The listing is written as ASCII text.
            if (FileHandler.SaveText(settings.OutputFilename, content, Encoding.ASCII))
            {
                Console.WriteLine(string.Format("The file \"{0}\" has been created.", settings.OutputFilename));
                return true;
            }

            Console.WriteLine(string.Format("ERROR: The file \"{0}\" could not be created.", settings.OutputFilename));
            return false;
        }
        #endregion
    }
}
