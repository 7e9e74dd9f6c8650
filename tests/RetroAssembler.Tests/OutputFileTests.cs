/*
 * Checks the h6x, t64 and d64 output types made from hello.asm and segments.asm. The t64 test
 * reads fixed offsets in the tape image's header and 32-byte directory entries. The d64 test
 * relies on a c1541 stub found by walking up from the build folder. The last test shows what
 * happens when that tool cannot be found.
 */
using System.IO;
using System.Linq;
using System.Text;
using Xunit;

namespace Assembler.Tests
{
    public class OutputFileTests : ProgramTest
    {
        [Fact]
        public void H6xHoldsTheAddressAndUpToEightBytesALine()
        {
            // Deletes any earlier h6x so a leftover file cannot pass the comparison.
            File.Delete(Helper.GetTestFilePath("hello.h6x"));

            Run("-O=h6x", "hello.asm");

            AssertAllOk();
            Assert.True(Helper.CompareGeneratedFiles("hello.h6x"));
        }

        [Fact]
        public void T64HoldsTheProgramAndOneEntryPerSegment()
        {
            Run("-O=t64", "hello.asm");

            AssertAllOk();
            byte[] t64 = Bytes("hello.t64");
            // The 0x400 bytes of header and directory come first, followed by the 9 code bytes.
            Assert.Equal(0x400 + 9, t64.Length);
            Assert.Equal("C64S tape image file", Encoding.ASCII.GetString(t64, 0, 20));
            Assert.Equal(30, t64[0x22]);
            // The byte at 0x24 counts the used entries: one for hello, five for segments.
            Assert.Equal(1, t64[0x24]);
            // Entry: normal file, start $0801, end $080a, data at $400, name
            Assert.Equal(Hex("0101 0108 0a08 0000 00040000"), t64.Skip(0x40).Take(12));
            Assert.Equal("HELLO           ", Encoding.ASCII.GetString(t64, 0x50, 16));
            Assert.Equal(Hex("a9018d20d0e8d0fd60"), t64.Skip(0x400));

            Run("-O=t64", "segments.asm");

            AssertAllOk();
            t64 = Bytes("segments.t64");
            Assert.Equal(5, t64[0x24]);
            // Entries are 32 bytes long, so the second entry's name sits at 0x70.
            Assert.Equal("S-CODE          ", Encoding.ASCII.GetString(t64, 0x70, 16));
        }

        [Fact]
        public void D64IsMadeFromTheT64ByC1541AtVicePath()
        {
            string root = Helper.BaseDirectory;
            // Climbs parent folders until one holds stubs/c1541.
            while (!File.Exists(Path.Combine(root, "stubs", "c1541")))
            {
                root = Path.GetDirectoryName(Path.TrimEndingDirectorySeparator(root));
            }

            RunWithSettings("<add key=\"VicePath\" value=\"" + Path.Combine(root, "stubs") + "\"/>", "-O=d64", "hello.asm");

            AssertAllOk();
            // The t64 is only an intermediate step and is removed once the d64 is made.
            Assert.False(File.Exists(Helper.GetTestFilePath("hello.t64")));
            byte[] d64 = Bytes("hello.d64");
            // 174848 is 683 sectors of 256 bytes, the size of a standard 35-track image.
            Assert.Equal(174848, d64.Length);
            // The first directory entry (track 18, sector 1): a PRG file named HELLO ...
            int entry = 0x16600;
            Assert.Equal(0x82, d64[entry + 2]);
            Assert.Equal(Hex("48454c4c4f a0a0a0a0a0a0a0a0a0a0a0"), d64.Skip(entry + 5).Take(16));
            // ... whose first block (tracks 1-17 have 21 sectors) holds the load address and the code
            int block = ((d64[entry + 3] - 1) * 21 + d64[entry + 4]) * 256;
            // Skips the two link bytes that start the block.
            Assert.Equal(Hex("0108 a9018d20d0e8d0fd60"), d64.Skip(block + 2).Take(11));
        }

        [Fact]
        public void D64WithoutC1541KeepsTheT64()
        {
            // Without a VicePath setting, c1541 is not found. Only the error text and the files
            // left behind are checked, not the exit code.
            Run("-O=d64", "hello.asm");

            Assert.Contains("ERROR: The file \"c1541\" doesn't exist. T64 file kept.", Errors);
            Assert.True(File.Exists(Helper.GetTestFilePath("hello.t64")));
            Assert.False(File.Exists(Helper.GetTestFilePath("hello.d64")));
        }
    }
}
