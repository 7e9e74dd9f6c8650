/*
 * Holds the assembler's options with their defaults, plus the set of recognized directive names.
 * The directive list is filled once in the constructor. DirectiveExists checks names against it
 * case-insensitively, and RenameDirective rewrites alias tokens in place to the primary directive
 * text, so later code only needs to handle primary names. GetOutputFilename and AddIncludePath
 * normalize paths taken from the options.
 */
using System;
using System.IO;
using System.Configuration;
using System.Collections.Generic;

namespace Assembler
{
    public class Settings
    {
        public string InputDirectory { get; set; } = "";

        public string InputFilename { get; set; } = "";

        public string OutputDirectory { get; set; } = "";

        public string OutputFilename { get; set; } = "";

        /// <summary>
        /// Target.Save picks the writer from this: Bin and H6X are saved per segment, any other
        /// type goes through a T64 byte list, and D64 is converted from that T64 file.
        /// </summary>
        public FileTypes OutputFileType { get; set; }

        public CpuTypes CpuType { get; set; } = CpuTypes.M6502;

        public int MemorySizeKB { get; set; } = 64;

        /// <summary>
        /// Target copies this into its own MaxMemorySizeKB, above which CreateSegment returns null.
        /// </summary>
        public int MaxMemorySizeKB { get; } = 131072;

        /// <summary>
        /// Target places the Code segment at this address when it creates the default segments.
        /// </summary>
        public int DefaultStartAddress { get; } = 0x0800;

        public bool CaseSensitiveMode { get; set; }

        public bool ShowLabelsAfterCompiling { get; set; }

        public bool UndocumentedInstructions { get; set; }

        /// <summary>
        /// Entries added through AddIncludePath end in FileHandler.Separator and are unique; the
        /// field is public, so direct additions bypass those checks.
        /// </summary>
        public List<string> IncludePaths = new List<string>();

        /// <summary>
        /// Every entry is lowercase, matching the lowercasing in DirectiveExists.
        /// </summary>
        private List<string> Directives = new List<string>();

        public string VicePath { get; set; } = "";

        public bool UseRawFiles { get; set; }

        public bool ShowAddressesInFilename { get; set; }

        public bool Disassembler { get; set; }

        public Settings()
        {
            this.SetDirectives();
        }

        /// <summary>
        /// A missing key comes back as an empty string instead of null.
        /// </summary>
        public static string GetAppSetting( string name )
        {
            string setting = ConfigurationManager.AppSettings.Get(name);

            if( setting == null )
            {
                setting = "";
            }

            return setting;
        }

        /// <summary>
        /// OutputFilename is used when set, otherwise the input name. The extension is dropped and
        /// spaces become underscores, so "my game" becomes "my_game". If that leaves nothing, the
        /// input name is tried instead, but the directory still comes from the first choice.
        /// </summary>
        public string GetOutputFilename()
        {
            string outputFilename = this.InputFilename;

            if( this.OutputFilename.Length > 0 )
            {
                outputFilename = this.OutputFilename;
            }

            string result = FileHandler.GetFileNameWithoutExtension( outputFilename ).Replace( " ", "_" );

            if( result.Length == 0 )
            {
                result = FileHandler.GetFileNameWithoutExtension( this.InputFilename ).Replace(" ", "_");
            }

            return Path.Combine( FileHandler.GetDirectoryName( outputFilename ), result );
        }

        /// <summary>
        /// Appending the separator guarantees a trailing one; a path that already ended in it gets
        /// a doubled pair, which the Replace folds back to one. The path is added only if the
        /// directory exists and the identical string is not already listed, so two spellings of one
        /// directory can both be added.
        /// </summary>
        public void AddIncludePath( string path )
        {
            path = path.Trim();

            if( path.Length > 0 )
            {
                path += FileHandler.Separator;

                path = path.Replace( FileHandler.Separator + FileHandler.Separator, FileHandler.Separator );

                if( Directory.Exists( path ) && !this.IncludePaths.Contains( path ) )
                {
                    this.IncludePaths.Add( path );
                }
            }
        }

        /// <summary>
        /// Every alias added here also needs a branch in RenameDirective, or DirectiveExists
        /// accepts it but later code receives it under its alias name.
        /// </summary>
        private void SetDirectives()
        {
            this.Directives.Clear();
            this.Directives.Add( ".org" );
            this.Directives.Add( ".equ" );
            this.Directives.Add(".var");
            this.Directives.Add( ".storage" );
            this.Directives.Add( ".align" );
            this.Directives.Add( ".target" );
            this.Directives.Add( ".debug" );
            this.Directives.Add( ".break" );
            this.Directives.Add( ".closelabels" );
            this.Directives.Add( ".end" );
            this.Directives.Add( ".region" );
            this.Directives.Add( ".endregion" );
            this.Directives.Add( ".segment" );
            this.Directives.Add( ".code" );
            this.Directives.Add( ".data" );
            this.Directives.Add( ".bss" );
            this.Directives.Add( ".include" );
            this.Directives.Add(".incbin");
            this.Directives.Add( ".macro" );
            this.Directives.Add( ".endmacro" );
            this.Directives.Add(".function");
            this.Directives.Add(".endfunction");
            this.Directives.Add( ".if" );
            this.Directives.Add( ".endif" );
            this.Directives.Add( ".loop" );
            this.Directives.Add( ".endloop" );
            this.Directives.Add( ".while" );
            this.Directives.Add( ".endwhile" );
            this.Directives.Add( ".generate" );
            this.Directives.Add( ".memory" );
            this.Directives.Add( ".memorydump" );
            this.Directives.Add( ".byte" );
            this.Directives.Add( ".word" );
            this.Directives.Add( ".lobyte" );
            this.Directives.Add( ".hibyte" );
            this.Directives.Add( ".text" );
            this.Directives.Add( ".stext" );

            // Aliases:
            this.Directives.Add(".pc");
            this.Directives.Add( ".ds" );
            this.Directives.Add( ".fill" );
            this.Directives.Add( ".endlabels" );
            this.Directives.Add(".endm");
            this.Directives.Add(".endf");
            this.Directives.Add(".endl");
            this.Directives.Add(".endw");
            this.Directives.Add( ".out" );

            // Use Primary directives instead.
            this.Directives.Add( ".b" );
            this.Directives.Add( ".w" );
            this.Directives.Add( ".t" );
            this.Directives.Add( ".txt" );
            this.Directives.Add( ".st" );
            this.Directives.Add( ".stxt" );
        }

        /// <summary>
        /// Lowercasing the input makes ".ORG" and ".org" both match.
        /// </summary>
        public bool DirectiveExists( string name )
        {
            name = name.ToLowerInvariant();

            if( this.Directives.Contains( name ) )
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Comparisons are exact and case-sensitive, so only lowercase alias text is rewritten.
        /// Tokens of any other type, and directives that are already primary, pass through
        /// unchanged. The token is modified in place.
        /// </summary>
        public void RenameDirective( Token token )
        {
            if( token.Type == TokenTypes.Directive )
            {
                if( token.Text == ".pc" )
                {
                    token.Text = ".org";
                }
                else if( token.Text == ".ds" || token.Text == ".fill" )
                {
                    token.Text = ".storage";
                }
                else if( token.Text == ".endlabels" )
                {
                    token.Text = ".closelabels";
                }
                else if (token.Text == ".endm")
                {
                    token.Text = ".endmacro";
                }
                else if (token.Text == ".endf")
                {
                    token.Text = ".endfunction";
                }
                else if (token.Text == ".endl")
                {
                    token.Text = ".endloop";
                }
                else if (token.Text == ".endw")
                {
                    token.Text = ".endwhile";
                }
                else if( token.Text == ".out" )
                {
                    token.Text = ".debug";
                }
                else if( token.Text == ".b" )
                {
                    token.Text = ".byte";
                }
                else if( token.Text == ".w" )
                {
                    token.Text = ".word";
                }
                else if( token.Text == ".t" || token.Text == ".txt" )
                {
                    token.Text = ".text";
                }
                else if( token.Text == ".st" || token.Text == ".stxt" )
                {
                    token.Text = ".stext";
                }
            }
        }
    }
}
