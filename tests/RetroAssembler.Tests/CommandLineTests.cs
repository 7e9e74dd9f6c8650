/*
 * Tests the assembler's command-line switches and app settings by running the program as a
 * separate process through ProgramTest, then checking the exit code, the console text and the
 * bytes of the generated file. Expected binaries are written with Hex. Unless raw output is
 * requested, their first two bytes are the little-endian load address, so "0010" means $1000.
 * Several tests write a small source with Source and reuse that name for later runs. Each Run then
 * overwrites the same output file, so only the latest result is checked.
 */
using System.IO;
using Xunit;

namespace Assembler.Tests
{
    public class CommandLineTests : ProgramTest
    {
        [Fact]
        public void NoArgumentsOrAnUnknownSwitchShowTheHelp()
        {
            // Both an empty argument list and the unrecognised "-q" switch must print the help and
            // exit with 0, not 1. The missing "Pre-processing" text shows that no assembly
            // started.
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

        [Fact]
        public void ASecondArgumentNamesTheOutputFile()
        {
            Run("hello.asm", "named.bin");

            AssertAllOk();
            Assert.True(Helper.CompareGeneratedFiles(Helper.GetTestFilePath("named.bin"), Helper.GetTestFilePath("ComparerFiles/hello.bin")));
            // Naming an output file replaces the default name derived from the input; it does not
            // add a second file.
            Assert.False(File.Exists(Helper.GetTestFilePath("hello.bin")));
        }

        [Fact]
        public void RawSwitchLeavesOutTheLoadAddress()
        {
            Run("-r", "hello.asm");

            AssertAllOk();
            // Without the two load-address bytes, only the nine code bytes of hello.asm remain.
            Assert.Equal(Hex("a9 01 8d 20 d0 e8 d0 fd 60"), Bytes("hello.bin"));
        }

        [Fact]
        public void AddressSwitchPutsStartAndEndInTheFileName()
        {
            Run("-m", "hello.asm");

            AssertAllOk();
            // The content matches the normal output; only the name changes. The end address is the
            // start plus nine bytes minus one: $0801 + 9 - 1 = $0809.
            Assert.True(Helper.CompareGeneratedFiles(Helper.GetTestFilePath("hello_$0801-$0809.bin"), Helper.GetTestFilePath("ComparerFiles/hello.bin")));
        }

        [Fact]
        public void CpuSwitchSelectsThe65C02InstructionSets()
        {
            Run("-C=65C02", "cpu65c02.asm");
            AssertAllOk();
            // After the $1000 load address come opcodes that exist only with the 65C02 sets, such
            // as da (phx) and 5a (phy).
            Assert.Equal(Hex("0010 8000 da 5a fa 7a 6410 9e3412 1420 0c0020 b230 1a 3a 7c3412"), Bytes("cpu65c02.bin"));

            // The bbr/bbs/rmb/smb/stp/wai group is the 65C02's only: elsewhere "stp" is a label
            string source = Source("stp.asm", "        * = $1000\nloop    bbr0 $12, loop\n        rmb1 $12\n        stp\n        nop\n");
            Run("-C=65C02", source);
            AssertAllOk();
            // "bbr0 $12, loop" at $1000 gives 0f 12 fd. The next instruction is at $1003, and the
            // offset fd (-3) leads back to $1000. stp gives db and nop gives ea.
            Assert.Equal(Hex("0010 0f12fd 1712 db ea"), Bytes("stp.bin"));
            Run("-C=65SC02", Source("stp.asm", "        * = $1000\n        phx\n        stp\n        nop\n"));
            AssertAllOk();
            // On the 65SC02 phx still assembles, but stp produces no byte, so only da and ea
            // follow the load address.
            Assert.Equal(Hex("0010 da ea"), Bytes("stp.bin"));

            Run("-C=MOS6502", "hello.asm");
            AssertAllOk();
            Run("-C=Z80", "hello.asm");
            // Names such as MOS6502 are accepted, as the run above shows, but Z80 is rejected with
            // a hint.
            AssertFailed("Unknown CPU type. Try \"MOS6502\" or similar.");
        }

        [Fact]
        public void TargetDirectiveSelectsTheCpuOnceBeforeAnyInstruction()
        {
            // No -C switch is given here, so phx assembles only because the directive selected the
            // 65C02.
            Run(Source("target.asm", "        .target \"65C02\", 64\n        * = $1000\n        phx\n"));
            AssertAllOk();
            Assert.Equal(Hex("0010 da"), Bytes("target.bin"));

            // The order rule: once any instruction has been assembled, the target can no longer
            // change.
            Run(Source("target.asm", "        nop\n        .target \"65C02\", 64\n"));
            AssertFailed("Problem: The Target CPU/RAM can't be changed after using instructions.");
            Run(Source("target.asm", "        .target \"65C02\", 64\n        .target \"6502\", 64\n"));
            AssertFailed("Problem: The Target CPU/RAM can be set up only once in the source code.");
        }

        [Fact]
        public void FunctionsWorkOnThe65SC02()
        {
            // The call becomes jsr $1004 (20 04 10), which points past the rts. There the body asl
            // (0a) is followed by an rts (60) that the assembler adds itself.
            Run("-C=65SC02", Source("function.asm", "        * = $1000\n        twice()\n        rts\n        .function twice()\n        asl\n        .endfunction\n"));

            AssertAllOk();
            Assert.Equal(Hex("0010 200410 60 0a 60"), Bytes("function.bin"));
        }

        [Fact]
        public void MemorySizeSwitchSetsTheTargetMemory()
        {
            string source = Source("memory4.asm", "        * = $2000\n        nop\n");
            // $2000 is the 8 KB mark, so a 4 KB target runs out of memory and a 16 KB target does
            // not. Valid sizes run from 1 KB to 131072 KB (128 MB), so 0 and 131073 are the
            // nearest rejected values on each side.
            Run("-M=4", source);
            AssertFailed("Problem: Out of memory on the target architecture.");
            Run("-M=16", source);
            AssertAllOk();

            Run("-M=0", source);
            AssertFailed("The requested memory size is too low, must be at least 1 KB.");
            Run("-M=131073", source);
            AssertFailed("The requested memory size is too high, over 128 MB.");
        }

        [Fact]
        public void UndocumentedSwitchMakesTheIllegalOpcodesInstructions()
        {
            string source = Source("illegal.asm", "        * = $1000\n        lax $10\n        rts\n");
            // With -u, lax takes a zero-page operand, giving a7 10.
            Run("-u", source);
            AssertAllOk();
            Assert.Equal(Hex("0010 a710 60"), Bytes("illegal.bin"));

            // Without -u "lax" is only a label
            Run(source);
            // The label takes no bytes, so only the rts (60) follows the load address.
            AssertAllOk();
            Assert.Equal(Hex("0010 60"), Bytes("illegal.bin"));
        }

        [Fact]
        public void CaseSwitchKeepsLabelsApartByCase()
        {
            string source = Source("case.asm", "        * = $1000\nStart   nop\nstart   jmp Start\n");
            // With -c the two spellings are separate labels, and jmp Start goes to $1000 (4c 00
            // 10).
            Run("-c", source);
            AssertAllOk();
            Assert.Equal(Hex("0010 ea 4c0010"), Bytes("case.bin"));

            Run(source);
            // Without -c the two names clash, and the error cites the second spelling.
            AssertFailed("Problem: The label \"start\" is already defined.");
        }

        [Fact]
        public void LabelsSwitchPrintsTheGlobalLabels()
        {
            Run("-x", "hello.asm");

            AssertAllOk();
            Assert.Contains("* Global Labels & Values *", Output);
            Assert.Contains("start                $0801", Output);
            Assert.Contains("loop                 $0806", Output);
        }

        [Fact]
        public void SettingsFileSetsTheDefaultsThatSwitchesAddTo()
        {
            string include = Helper.GetTestFilePath("extra");
            // The settings give the CPU, the h6x type, addresses in the file name and the include
            // folder. The -x switch adds the label listing on top of them. In "1000 DA 66", DA is
            // phx and 66 can only come from the included extra.asm.
            RunWithSettings(
                "<add key=\"CpuType\" value=\"65C02\"/><add key=\"OutputFileType\" value=\"h6x\"/>" +
                "<add key=\"ShowAddressesInFilename\" value=\"1\"/><add key=\"IncludePath\" value=\"" + include + "\"/>",
                "-x", Source("settings.asm", "        * = $1000\nstart   phx\n        .include \"extra.asm\"\n"));
            AssertAllOk();
            Assert.Equal("1000 DA 66\n", File.ReadAllText(Helper.GetTestFilePath("settings_$1000-$1001.h6x")));
            Assert.Contains("start                $1000", Output);

            // Each key has the same effect as a switch: raw output without a load address, lax
            // enabled, case-sensitive labels and a label listing. jmp Start targets $0100, giving
            // 4c 00 01.
            RunWithSettings(
                "<add key=\"UseRawFiles\" value=\"1\"/><add key=\"UndocumentedInstructions\" value=\"1\"/>" +
                "<add key=\"CaseSensitiveMode\" value=\"1\"/><add key=\"ShowLabelsAfterCompiling\" value=\"1\"/>",
                Source("settings.asm", "        * = $0100\nStart   lax $10\nstart   jmp Start\n"));
            AssertAllOk();
            Assert.Equal(Hex("a710 4c0001"), Bytes("settings.bin"));
            Assert.Contains("Start                $0100", Output);
            // MemorySizeKB has the same effect as -M=4 above.
            RunWithSettings("<add key=\"MemorySizeKB\" value=\"4\"/>", Source("settings.asm", "        * = $2000\n        nop\n"));
            AssertFailed("Problem: Out of memory on the target architecture.");
        }
    }
}
