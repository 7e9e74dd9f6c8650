/*
 * Each inline case writes a short source into error.asm and runs it. The run must exit with 1,
 * show the file-level message, and report the 1-based line number and the problem on the error
 * stream.
 */
using Xunit;

namespace Assembler.Tests
{
    public class ErrorTests : ProgramTest
    {
        [Theory]
        [InlineData("        lda undefined\n", 1, "The label \"undefined\" is not defined.")]
        [InlineData("        bne far\n        .storage 200\nfar     rts\n", 1, "Branching too far, the relative address is out of reach.")]
        [InlineData("        lda #$1000\n", 1, "Unsupported instruction addressing type.")]
        [InlineData("        .foo 1\n", 1, "The Directive \".foo\" is not supported.")]
        [InlineData("        lda ~1\n", 1, "The word \"~\" is invalid.")]
        [InlineData("twice   nop\ntwice   nop\n", 2, "The label \"twice\" is already defined.")]
        [InlineData("@@wait  nop\n        .closelabels\n        jmp @@wait\n", 3, "The label \"@@wait\" is not defined.")]
        [InlineData("        .loop 2\n        nop\n", 2, "End of source code reached, an .endloop directive is missing.")]
        public void AnIncorrectLineIsReportedWithItsProblem(string source, int line, string problem)
        {
            Run(Source("error.asm", source));

            AssertFailed("Error: The file \"error.asm\" has at least one incorrect code line.");
            Assert.Contains("[Line " + line + "]", Errors);
            Assert.Contains("Problem: " + problem, Errors);
        }

        [Fact]
        public void AMissingIncludeFails()
        {
            // A missing include stops the whole run with a file-level message, not a problem on a
            // line.
            Run(Source("error.asm", "        .include \"missing.asm\"\n"));

            AssertFailed("Error: The file \"missing.asm\" could not be loaded.");
        }
    }
}
