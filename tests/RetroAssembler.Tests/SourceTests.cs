/*
 * Assembles the prepared sample sources and compares the output bytes, load address first. Where
 * directives write extra files (dump, monitor commands), those are compared too, so these tests
 * depend on the sample files and the reference files under ComparerFiles.
 */
using System.IO;
using System.Linq;
using Xunit;

namespace Assembler.Tests
{
    public class SourceTests : ProgramTest
    {
        [Fact]
        public void LabelsValuesExpressionsAndComments()
        {
            Run("syntax.asm");

            AssertAllOk();
            // The load address is $1000; the trailing bytes come from the data lines in
            // syntax.asm.
            Assert.Equal(Hex("0010 a919 a210 a041 8d0604 4c0c10 a202 ca d0fd a002 88 d0fd ea d0fd" +
                " 05 08 31 02 10 01 00 00 01 34 12 12 08 10"), Bytes("syntax.bin"));
        }

        [Fact]
        public void DataDirectives()
        {
            Run("data.asm");

            AssertAllOk();
            Assert.Equal(Hex("0020 01ff414243 02 34120020 0500 3478 1256 486921 61 011a2031 eeeeee 0000 07" +
                " eaea 99 00000000000000 0755"), Bytes("data.bin"));
        }

        [Fact]
        public void IfLoopWhileMacroFunctionAndEnd()
        {
            Run("control.asm");

            AssertAllOk();
            Assert.Equal(Hex("0030 01 aaaaaa bbbb a9018d20d0 a9ff8d21d0 201430 60 e8 60"), Bytes("control.bin"));
        }

        [Fact]
        public void SegmentsAreLinkedAndSavedOneFileEach()
        {
            Run("segments.asm");

            AssertAllOk();
            // Each segment gets its own file, named after the source plus the segment, with its
            // own load address.
            Assert.Equal(Hex("0010 ad0610 ae0710"), Bytes("segments-Code.bin"));
            Assert.Equal(Hex("0610 42"), Bytes("segments-Data.bin"));
            Assert.Equal(Hex("0710 0000"), Bytes("segments-BSS.bin"));
            Assert.Equal(Hex("0040 0102"), Bytes("segments-Tables.bin"));
            byte[] merged = Bytes("segments.bin");
            // The merged file spans $1000 to $4001 plus the two-byte load address, so the gap
            // before the Tables segment at $4000 is filled in.
            Assert.Equal(2 + 0x4002 - 0x1000, merged.Length);
            // Code, then the Data byte 42 at $1006, then the two BSS bytes at $1007.
            Assert.Equal(Hex("0010 ad0610 ae0710 42 0000"), merged.Take(11));
            Assert.Equal(Hex("0102"), merged.Skip(merged.Length - 2));
        }

        [Fact]
        public void SegmentSizeArgumentSetsTheSegmentMemory()
        {
            Run(Source("bigsegment.asm", "        .segment \"High\", $10000, 128\n        .byte $42\n"));

            AssertAllOk();
            // The load address keeps only the low 16 bits of $10000, which gives 0000.
            Assert.Equal(Hex("0000 42"), Bytes("bigsegment.bin"));
        }

        [Fact]
        public void MemoryGenerateAndMemoryDumpDirectives()
        {
            Run("memory.asm");

            AssertAllOk();
            Assert.Equal(Hex("0010 06010000bf0b0401fcfb 80daffda80250025 64320032 00b4ffb4 ff4b004b 64240a24"), Bytes("memory.bin"));
            Assert.True(Helper.CompareGeneratedFiles("dump.txt"));
            Assert.Equal(Hex("06010000"), Bytes("dump.bin"));
        }

        [Fact]
        public void BreakWritesMonitorCommandsAndDebugPrints()
        {
            Run("break.asm");

            AssertAllOk();
            Assert.True(Helper.CompareGeneratedFiles("moncommands.txt"));
            // The debug print shows start in decimal: 49152 is $C000, the same value as the c000
            // load address.
            Assert.Contains("[Line 8] start=49152", Output);
            Assert.Equal(Hex("00c0 78 a900 4c03c0"), Bytes("break.bin"));
        }

        [Fact]
        public void IncludeAndIncbinFindFilesInTheIncludeFolder()
        {
            Run("search.asm");

            AssertAllOk();
            byte[] bytes = Bytes("search.bin");
            // The file spans $1000 to $3003 plus the load address, and it ends with the four bytes
            // at $3000.
            Assert.Equal(2 + 0x3004 - 0x1000, bytes.Length);
            Assert.Equal(Hex("0010 77 003011223344 3344 11"), bytes.Take(12));
            Assert.Equal(Hex("11223344"), bytes.Skip(bytes.Length - 4));
        }
    }
}
