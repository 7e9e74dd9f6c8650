/*
 * Update-check outcomes. They are cached by integer value, so their order matters.
 */
namespace Assembler
{
    public enum UpdateCheckResults
    {
        UpdateNotFound,
        UpdateFound,
        FileNotFound,
        NetworkIssue
    }
}
