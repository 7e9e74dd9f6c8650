/*
 * Runs the program with -d to turn binaries back into listings. It checks a listing written to a
 * file, console listings with -r and with a CPU switch, and the failure on a file that cannot be
 * loaded.
 */
using System.IO;
using Xunit;

namespace Assembler.Tests
{
    public class DisassemblerTests : ProgramTest
    {
        [Fact]
        public void DisassemblesABinaryAtItsLoadAddress()
        {
            Run("-d", "ComparerFiles/hello.bin", "hello-list.txt");

            Assert.Equal(0, ExitCode);
            Assert.True(Helper.CompareGeneratedFiles("hello-list.txt"));

            // With -r the first two bytes are not taken as the load address. They are disassembled
            // from $0000, where 01 08 reads as ora ($08,x).
            Run("-d", "-r", "ComparerFiles/hello.bin");

            Assert.Equal(0, ExitCode);
            Assert.Contains("$0000 01 08      ora ($08,x)\n$0002 a9 01      lda #$01\n", Output);

            // Writes a file with load address $1000 and phx's 65C02 opcode. The -C switch is then
            // needed to list it as phx.
            File.WriteAllBytes(Helper.GetTestFilePath("phx.prg"), Hex("0010 da"));
            Run("-d", "-C=65C02", "phx.prg");

            Assert.Equal(0, ExitCode);
            Assert.Contains("$1000 da         phx", Output);
        }

        [Fact]
        public void AFileThatCannotBeLoadedFails()
        {
            Run("-d", "missing.bin");

            Assert.Equal(1, ExitCode);
            Assert.Contains("ERROR: The file \"missing.bin\" could not be loaded.", Output);
        }
    }
}
