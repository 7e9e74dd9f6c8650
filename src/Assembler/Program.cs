using System;
using System.Reflection;
using System.IO;
using System.Globalization;

namespace Assembler
{
    /// <summary>
    /// A console application to take in a plain text source code file,
    /// and then tokenize and parse it to get the mnemonic and directive commands
    /// from as a build in the target CPU language's native binary code machine format
    /// </summary>
    public class Program
    {
        /// <summary>
        /// The program's main entry point where parameters are processed and the command is executed
        /// </summary>
        /// <param name="args">The list of string arguments to process through</param>
        static void Main(string[] args)
        {
            // Makes sure we have en-US formatting for system outputs
            CultureInfo.CurrentCulture = CultureInfo.GetCultureInfo("en-US");

            // Displays console output

            Console.WriteLine(string.Format("Retro Assembler V{0} -- Crafted by Alex Sample with 8-Bit Love", GetAppVersion()));
            Console.WriteLine("(C) 2017 Sample Works");
            Console.WriteLine();
            
            // See if the command line has parameters, otherwise give help

            if (args.Length == 0)
            {
                // DisplayOptions always ends the process with exit code 0, so with no arguments
                // nothing below runs.
                DisplayOptions();
            }

            // Create the settings object and set the defaults

            Settings settings = new Settings();

            // Set default include paths
            settings.AddIncludePath(Environment.CurrentDirectory);
            // Both "include" and "Include" are added because file names may be case sensitive on
            // some platforms.
            settings.AddIncludePath(Path.Combine(Environment.CurrentDirectory , "include"));
            settings.AddIncludePath(Path.Combine(Environment.CurrentDirectory, "Include"));
            settings.AddIncludePath(AppDomain.CurrentDomain.BaseDirectory);
            settings.AddIncludePath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "include"));
            settings.AddIncludePath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Include"));

            // Process the program's AppConfig file for user settings

            ProcessAppConfig(settings);

            // Process command line arguments for input, output, and settings

            ProcessCommandLine(settings, args);

            // Add the input file's path to the includes

            AddInputIncludePaths(settings);

            // Start either the assembler or disassembler run

            bool success = false;

            if (settings.Disassembler)
            {
                // Disassemble the target machine code file

                Disassembler disassembler = new Disassembler(settings);

                success = disassembler.Disassemble();
            }
            else
            {
                // Compile the source code file

                Compiler compiler = new Compiler(settings);

                success = compiler.Compile();
            }

            // Complete with failure exit code

            if (!success)
            {
                // A successful run simply returns, giving exit code 0.
                Environment.Exit(1);
            }
        }

        /// <summary>
        /// Displays the application's command help screen
        /// </summary>
        private static void DisplayOptions()
        {
            Console.WriteLine(string.Format("Usage: {0} [options] <input file path> [output file path]",AppDomain.CurrentDomain.FriendlyName));
            Console.WriteLine();
            Console.WriteLine("Options:");

            Console.WriteLine(" -a: Assembles (compiles) the selected source code file (default)");

            Console.WriteLine(" -d: Disassembles the selected binary input file");

            Console.WriteLine(" -c: Turns Case Sensitive mode ON for Labels, Functions and Macros");

            Console.WriteLine(" -m: Puts the Start-End memory addresses into the output file name(s)");

            Console.WriteLine(" -x: Prints out Global Labels and Values after a successful code compiling");

            Console.WriteLine(" -r: Saves (A) or Loads (D) raw binary files without the load address header");

            Console.WriteLine(" -u: Allows using undocumented instructions in certain CPU types");

            Console.WriteLine(" -C=<name>: Sets the target platform's CPU type (default 6502)");

            Console.WriteLine(" -M=<number>: Sets the target platform's memory size in kilobytes (default 64)");

            Console.WriteLine(" -O=<type>: Sets the output file's type (bin, h6x, d64, t64)");

            Console.WriteLine();

            Console.WriteLine("Supported targets: 6502, 65C02, 65SC02");

            Console.WriteLine();

            Environment.Exit(0);
        }

        /// <summary>
        /// Gets the application's version from our assembly info
        /// </summary>
        private static string GetAppVersion()
        {
            string version = "";
            Version code = Assembly.GetExecutingAssembly().GetName().Version;

            if (code.Build > 0)
            {
                version = string.Format("{0}.{1}.{2}", code.Major, code.Minor, code.Build);
            }
            else
            {
                version = string.Format("{0}.{1}", code.Major, code.Minor);
            }

            return version;
        }

        /// <summary>
        /// Processes the application's AppConfig file for user settings
        /// </summary>
        private static void ProcessAppConfig(Settings settings)
        {
            // The config file is read before the command line, so any switch given on the command
            // line overrides these values. An empty value leaves the default in place.
            if (Settings.GetAppSetting("CpuType") != "")
            {
                SetCpuType(settings, Settings.GetAppSetting("CpuType"));
            }

            if (Settings.GetAppSetting("MemorySizeKB") != "")
            {
                SetMemorySize(settings, Settings.GetAppSetting("MemorySizeKB"));
            }

            if (Settings.GetAppSetting("OutputFileType") != "")
            {
                SetOutputFileType(settings, Settings.GetAppSetting("OutputFileType"));
            }

            // Only the exact text "1" turns a flag on; the config file can never turn a flag off.
            if (Settings.GetAppSetting("CaseSensitiveMode") == "1")
            {
                settings.CaseSensitiveMode = true;
            }

            if (Settings.GetAppSetting("UndocumentedInstructions") == "1")
            {
                settings.UndocumentedInstructions = true;
            }

            if (Settings.GetAppSetting("ShowLabelsAfterCompiling") == "1")
            {
                settings.ShowLabelsAfterCompiling = true;
            }

            if (Settings.GetAppSetting("UseRawFiles") == "1")
            {
                settings.UseRawFiles = true;
            }

            if (Settings.GetAppSetting("ShowAddressesInFilename") == "1")
            {
                settings.ShowAddressesInFilename = true;
            }

            // Add includes
            string[] folders = Settings.GetAppSetting("IncludePath").Split(';');

            // An empty setting still yields one empty entry, and every entry is passed on
            // untrimmed.
            foreach (string folder in folders)
            {
                settings.AddIncludePath(folder);
            }

            // Add VICE path
            settings.VicePath = Settings.GetAppSetting("VicePath").Trim();
        }

        /// <summary>
        /// Processes the application's command line arguments
        /// </summary>
        private static void ProcessCommandLine(Settings settings, string[] args)
        {
            // Counts positional arguments: the first is the input file, the second the output
            // file, and any further ones are counted but ignored.
            int inputs = 1;

            // Process command line values

            for (int i = 0; i != args.Length; i++)
            {
                // Any argument starting with "-" is treated as a switch, so a file name beginning
                // with "-" is never taken as input or output.
                if (args[i].StartsWith("-"))
                {
                    // Do command switches
                    CommandLineSwitches(settings, args[i].Trim());
                }
                else
                {
                    // Do command values

                    switch (inputs)
                    {
                        // Get the source code filename to open
                        case 1:
                            settings.InputFilename = args[i].Trim();
                            break;

                        // Get the output filename
                        case 2:
                            settings.OutputFilename = args[i].Trim();
                            break;
                    }

                    inputs++;
                }
            }
        }

        /// <summary>
        /// Processes the application's command line switches
        /// </summary>
        private static void CommandLineSwitches(Settings settings, string text)
        {
            // A lone "-" does nothing.
            if (text.StartsWith("-") && text.Length > 1)
            {
                // Check multi-char switches

                if (text.StartsWith("-C="))
                {
                    // The "-C=", "-M=" and "-O=" forms must be checked before single letters, or
                    // "C", "M" and "O" would reach the default case and end the program.
                    SetCpuType(settings, text.Substring(3));
                }
                else if (text.StartsWith("-M="))
                {
                    SetMemorySize(settings, text.Substring(3));
                }
                else if (text.StartsWith("-O="))
                {
                    SetOutputFileType(settings, text.Substring(3));
                }
                else
                {
                    // Letters may be combined, as in "-dcx"; each is applied in order, so with
                    // both "a" and "d" the last one wins.
                    for (int j = 1; j != text.Length; j++)
                    {
                        // Check switches
                        switch (text[j])
                        {
                            // Switch to Compiler Mode
                            case 'a':
                                settings.Disassembler = false;
                                break;

                            // Switch to Disassembler Mode
                            case 'd':
                                settings.Disassembler = true;
                                break;

                            // Set Case Sensitive Mode for Labels, Functions and Macros
                            case 'c':
                                settings.CaseSensitiveMode = true;
                                break;

                            // Allow Undocumented Instructions
                            case 'u':
                                settings.UndocumentedInstructions = true;
                                break;

                            // Show Labels After Code Compiling Successful
                            case 'x':
                                settings.ShowLabelsAfterCompiling = true;
                                break;

                            // Use Raw Binary Files without Header
                            case 'r':
                                settings.UseRawFiles = true;
                                break;

                            // Put [Start-End] Memory Addresses in Filename
                            case 'm':
                                settings.ShowAddressesInFilename = true;
                                break;

                            default:
                                // An unknown letter prints the help and exits with code 0,
                                // skipping the rest of the command line.
                                DisplayOptions();
                                break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Generates the input include paths based on the source code and output files
        /// </summary>
        private static void AddInputIncludePaths(Settings settings)
        {
            // Get source file path, set the default

            settings.InputDirectory = Environment.CurrentDirectory;

            // If the input file does not exist, the current directory stays the input directory
            // and no extra include paths are added.
            if (settings.InputFilename.Length > 0)
            {
                // Add source code file path
                FileInfo file = new FileInfo(settings.InputFilename);

                if (file.Exists)
                {
                    settings.InputDirectory = file.DirectoryName;

                    settings.AddIncludePath(settings.InputDirectory);
                    settings.AddIncludePath(Path.Combine(settings.InputDirectory, "include"));
                    settings.AddIncludePath(Path.Combine(settings.InputDirectory, "Include"));
                }
            }

            // Get output file path, set the default

            settings.OutputDirectory = settings.InputDirectory;

            // The output directory defaults to the input directory, so this must run after the
            // input directory is set.
            if (settings.OutputFilename.Length > 0)
            {
                // Set the output file path
                FileInfo file = new FileInfo(settings.OutputFilename);

                // Only the directory has to exist; the output file itself may be new.
                if (file.Directory.Exists)
                {
                    settings.OutputDirectory = file.DirectoryName;
                }
            }
        }

        /// <summary>
        /// Sets the requested CPU target in a variety of allowed naming formats
        /// </summary>
        private static void SetCpuType(Settings settings, string text)
        {
            // Quotes are stripped so quoted values such as "6502" or '6502' from the config file
            // or the shell still match.
            CpuTypes cpu = Cpu.GetType(text.Replace("\"", "").Replace("'",""));

            if (cpu == CpuTypes.None)
            {
                Console.Error.WriteLine("Unknown CPU type. Try \"MOS6502\" or similar.");
                // An unknown CPU type ends the program at once, whether it came from the config
                // file or the command line.
                Environment.Exit(1);
            }

            settings.CpuType = cpu;
        }

        /// <summary>
        /// Sets the requested memory size in kilobytes
        /// </summary>
        private static void SetMemorySize(Settings settings, string text)
        {
            int value = 0;

            try
            {
                // Non-numeric or out-of-range text throws and becomes 0, which is then reported as
                // too low.
                value = Convert.ToInt32(text.Trim());
            }
            catch
            {
                value = 0;
            }

            // The accepted range is 1 to MaxMemorySizeKB inclusive.
            if (value < 1)
            {
                Console.Error.WriteLine("The requested memory size is too low, must be at least 1 KB.");
                Environment.Exit(1);
            }
            else if (value > settings.MaxMemorySizeKB)
            {
                // Integer division reports whole megabytes, for example 16384 KB prints as 16 MB.
                Console.Error.WriteLine(string.Format("The requested memory size is too high, over {0} MB.", settings.MaxMemorySizeKB / 1024));
                Environment.Exit(1);
            }

            settings.MemorySizeKB = value;
        }

        /// <summary>
        /// Sets the requested output file type
        /// </summary>
        private static void SetOutputFileType(Settings settings, string text)
        {
            FileTypes fileType = FileTypes.Bin;

            // Matching ignores case; any unrecognised name, including a typo, silently falls back
            // to Bin.
            switch (text.ToLowerInvariant())
            {
                case "h6x":
                    fileType = FileTypes.H6X;
                    break;

                // Commodore 64 native disk 1541

                case "d64":
                    fileType = FileTypes.D64;
                    break;

                // Commodore 64 native tape

                case "t64":
                    fileType = FileTypes.T64;
                    break;

                default:

                    fileType = FileTypes.Bin;
                    break;
            }

            settings.OutputFileType = fileType;
        }
    }
}
