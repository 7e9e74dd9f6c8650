using System.IO;
using Xunit;

namespace Assembler.Tests
{
    public class CommandLineTests : ProgramTest
    {
        [Fact]
        public void NoArgumentsOrAnUnknownSwitchShowTheHelp()
        {
            foreach (string[] args in new[] { new string[0], new[] { "-q", "hello.asm" } })
            {
                Run(args);

                Assert.Equal(0, ExitCode);
                Assert.Contains("Retro Assembler V", Output);
                Assert.Contains("Usage: RetroAssembler [options] <input file path> [output file path]", Output);
                Assert.Contains(" -O=<type>: Sets the output file's type (bin, h6x, d64, t64)", Output);
                Assert.Contains("Supported targets: 6502, 65C02, 65SC02", Output);
                Assert.DoesNotContain("Pre-processing", Output);
            }
        }

        [Fact]
        public void AssemblesA6502SourceIntoABinWithItsLoadAddress()
        {
            Run("hello.asm");

            AssertAllOk();
            Assert.True(Helper.CompareGeneratedFiles("hello.bin"));
        }
    }
}
