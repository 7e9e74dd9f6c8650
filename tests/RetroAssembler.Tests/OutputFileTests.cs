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
            Assert.Equal(0x400 + 9, t64.Length);
            Assert.Equal("C64S tape image file", Encoding.ASCII.GetString(t64, 0, 20));
            Assert.Equal(30, t64[0x22]);
            Assert.Equal(1, t64[0x24]);
            // Entry: normal file, start $0801, end $080a, data at $400, name
            Assert.Equal(Hex("0101 0108 0a08 0000 00040000"), t64.Skip(0x40).Take(12));
            Assert.Equal("HELLO           ", Encoding.ASCII.GetString(t64, 0x50, 16));
            Assert.Equal(Hex("a9018d20d0e8d0fd60"), t64.Skip(0x400));

            Run("-O=t64", "segments.asm");

            AssertAllOk();
            t64 = Bytes("segments.t64");
            Assert.Equal(5, t64[0x24]);
            Assert.Equal("S-CODE          ", Encoding.ASCII.GetString(t64, 0x70, 16));
        }
    }
}
