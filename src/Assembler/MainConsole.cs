/*
 * Drives one command-line run of the assembler. It fixes the culture, loads default and then user
 * XML settings from the application directory, applies command-line switches and file names to the
 * shared Settings.Current, and then runs either the compiler or the disassembler. Errors are
 * tracked in a single ErrorMessage string, and each setup step runs only while it is empty. Setup
 * must come before Execute, and the caller runs BeforeBuild, AfterBuild, Launch and UpdateCheck
 * around the build.
 */
using System;
using System.Globalization;
using System.Threading;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Net;

namespace Assembler
{
    public class MainConsole
    {
        /// <summary>
        /// True whenever ErrorMessage has any text, including the "-" marker that Execute stores on
        /// failure.
        /// </summary>
        public bool HasError
        {
            get
            {
                if (ErrorMessage.Length > 0)
                    return true;
                return false;
            }
        }

        /// <summary>
        /// Set by the host, and only used to pick the framework label sent in the update check's
        /// user-agent header.
        /// </summary>
        public bool DotNetCore { get; set; }

        public string ErrorMessage { get; set; } = "";

        private string[] args;
        private string baseDirectory = "";
        private string currentDirectory = "";
        private string appName = "";

        public MainConsole()
        {
            try
            {
                // Forces en-US as both the default culture and the current thread's culture, so
                // culture-sensitive formatting and parsing behave the same on every machine. If
                // this fails, the error is ignored and the machine's culture stays.
                System.Globalization.CultureInfo.DefaultThreadCurrentCulture = CultureInfo.GetCultureInfo("en-US");
                System.Threading.Thread.CurrentThread.CurrentCulture = CultureInfo.GetCultureInfo("en-US");
            }
            catch { }

            // The application name appears in the usage line. The base directory holds the
            // settings XML files and the update cache, and the current directory feeds the include
            // paths.
            appName = AppDomain.CurrentDomain.FriendlyName;
            baseDirectory = AppDomain.CurrentDomain.BaseDirectory;
            currentDirectory = Environment.CurrentDirectory;
        }

        public void DisplayAppInfo(bool displayOptions)
        {
            // The banner's end year is the current year, but it never goes below a fixed floor.
            int yearNow = DateTime.Now.Year;
            if (yearNow < 2019)
                yearNow = 2019;

            System.Console.WriteLine($"Retro Assembler V{Settings.Version} -- Crafted by Jane Doe with 8-Bit Love");
            System.Console.WriteLine($"(C) 2017-{yearNow} Example Studio in West Virginia, USA");
            System.Console.WriteLine();

            // With false, only the banner is printed, which is how it appears before a build.
            if (!displayOptions)
                return;

            System.Console.WriteLine($"Usage: {appName} [options] <input file path> [output file path]");
            System.Console.WriteLine();
            System.Console.WriteLine("Options:");
            System.Console.WriteLine(" -d: Disassembles the selected binary input file (Prg, or Bin etc)");
            System.Console.WriteLine(" -D=<number>: Sets the load address of the disassembled file ($4000, see doc)");
            System.Console.WriteLine(" -c: Turns Case Sensitive mode ON for Labels, Functions and Macros");
            System.Console.WriteLine(" -u: Allows using undocumented instructions in certain CPU types");
            System.Console.WriteLine(" -x: Prints out Global Labels and Values after a successful code compiling");
            System.Console.WriteLine(" -L: Sets LaunchEnabled to True for IDEs like VS Code to Build & Start");
            System.Console.WriteLine(" -C=<name>: Sets the target platform's CPU type (default 6502)");
            System.Console.WriteLine(" -O=<type>: Sets the output file's type (bin, prg, t64, gb, nes, sfc, txt etc)");
            System.Console.WriteLine();
            System.Console.WriteLine("Supported targets: 6502, 65C02/65SC02, 65816, Gameboy, Z80");
            System.Console.WriteLine();
        }

        /// <summary>
        /// Each step runs only if no earlier step set ErrorMessage, in a fixed order. Settings
        /// files come first, then the command line (so switches are applied after the XML values),
        /// then include paths, then a settings backup. Returns true only when all steps succeed. An
        /// empty argument list fails at once.
        /// </summary>
        public bool Setup(string[] programArgs)
        {
            bool success = false;
            args = programArgs;

            if (args.Length == 0)
                ErrorMessage = "No input file set.";

            if (!HasError)
            {
                LoadSettings("retroassembler-settings.xml");
                LoadSettings("retroassembler-usersettings.xml");
            }

            if (!HasError)
                ProcessCommandLine();

            if(!HasError)
                Settings.Current.AddIncludePathsInOrder(baseDirectory, currentDirectory);

            if (!HasError)
            {
                Settings.Current.BackupSettings();
                success = true;
            }

            return success;
        }

        public bool Setup(List<string> programArgs)
        {
            return Setup(programArgs.ToArray());
        }

        /// <summary>
        /// Does nothing and returns false if Setup left an error. The -d switch decides which tool
        /// runs. A failed run stores "-", which makes HasError true while Program prints no extra
        /// message.
        /// </summary>
        public bool Execute()
        {
            bool success = false;

            if(!HasError)
            {
                if (!Settings.Current.Disassembler)
                {
                    Compiler compiler = new Compiler();
                    success = compiler.Compile();

                }
                else
                {
                    Disassembler disassembler = new Disassembler();
                    success = disassembler.Disassemble();
                }

                if (!success)
                    ErrorMessage = "-";
            }

            return success;
        }

        private void LoadSettings(string xmlFile)
        {
            // Looks only in the application's base directory. A missing file is silently skipped,
            // while a file that fails to load sets ErrorMessage with the settings' own error text
            // appended.
            string loadfile = Path.Combine(baseDirectory, xmlFile);
            if(File.Exists(loadfile))
            {
                if(!Settings.Current.LoadXml(loadfile))
                    ErrorMessage = $"Problem with {xmlFile}" + Environment.NewLine + Settings.Current.ErrorMessage;
            }
        }
        

        /// <summary>
        /// Arguments starting with "-" are switches wherever they appear. The first other argument
        /// is the input file and the second is the output file; any further ones are counted but
        /// ignored. Because the input name is always handled first, the output name can still
        /// override the output directory afterwards.
        /// </summary>
        private void ProcessCommandLine()
        {
            int inputCount = 1;
            for (int a = 0; a != args.Length; a++)
            {
                if (args[a].StartsWith("-"))
                {
                    CommandLineSwitches(args[a].Trim());
                }
                else
                {
                    switch (inputCount)
                    {
                        case 1:
                            SetInputFilename(args[a].Trim());
                            break;
                        case 2:
                            SetOutputFilename(args[a].Trim());
                            break;
                    }
                    inputCount++;
                }
            }
        }

        /// <summary>
        /// A bare "-" is ignored. The -C=, -D= and -O= switches take a value after the equals sign.
        /// Any other switch is read letter by letter, so "-dux" turns on disassembly, undocumented
        /// instructions and the label dump together.
        /// </summary>
        private void CommandLineSwitches(string text)
        {
            if (text.StartsWith("-") && text.Length > 1)
            {
                if (text.StartsWith("-C="))
                {
                    Settings.Current.SetCpuType(text.Substring(3));
                }
                else if (text.StartsWith("-D="))
                {
                    // Reads up to three comma-separated numbers: load address, start offset and
                    // length. Any extra values are ignored.
                    int count = 0;
                    string[] values = text.Substring(3).Split(',');
                    for(int a = 0; a < values.Length; a++, count++)
                    {
                        string value = values[a];
                        switch(count)
                        {
                            case 0:
                                NumberInfo numberInfo = NumberInfo.Get(value);
                                // A negative first value is taken as an offset into the file
                                // rather than a load address. For example, "-D=-$10" parses as
                                // -16, which gives offset 16 and load address 0.
                                if(numberInfo.Value < 0)
                                {
                                    Settings.Current.DisassemblerOffset = System.Convert.ToUInt32(numberInfo.Value * -1);
                                    Settings.Current.DisassemblerLoadAddress = 0;
                                }
                                else
                                {
                                    Settings.Current.DisassemblerLoadAddress = numberInfo.ValueUInt32;
                                }
                                break;
                            case 1:
                                Settings.Current.DisassemblerFrom = NumberInfo.Get(value).ValueUInt32;
                                break;
                            case 2:
                                Settings.Current.DisassemblerLength = NumberInfo.Get(value).ValueUInt32;
                                break;
                        }
                    }
                }
                else if (text.StartsWith("-O="))
                {
                    Settings.Current.SetOutputFileType(text.Substring(3));
                }
                else
                {
                    for (int a = 1; a != text.Length; a++)
                    {
                        switch (text[a])
                        {
                            case 'd':
                                Settings.Current.Disassembler = true;
                                break;
                            case 'u':
                                Settings.Current.AllowUndocumentedInstructions = true;
                                break;
                            case 'c':
                                Settings.Current.Set("CaseSensitiveMode", true);
                                break;
                            case 'x':
                                Settings.Current.Set("ShowLabelsAfterCompiling", true);
                                break;
                            case 'L':
                                Settings.Current.LaunchEnabledOverride = true;
                                break;
                            default:
                                // An unknown letter records an error on Settings but scanning
                                // continues, so a later unknown letter replaces the message.
                                Settings.Current.ErrorMessage = "Unknown command line option: " + text[a];
                                break;
                        }
                    }
                }
            }

            // Any error text on Settings.Current at this point is copied here, which makes
            // HasError true and stops the rest of Setup.
            if (Settings.Current.HasError)
                ErrorMessage = Settings.Current.ErrorMessage;
        }

        /// <summary>
        /// The input directory defaults to the working directory and becomes the file's own
        /// directory only if the file exists. The output directory is then reset to match, which is
        /// why this runs before SetOutputFilename.
        /// </summary>
        private void SetInputFilename(string filename)
        {
            Settings.Current.InputDirectory = Environment.CurrentDirectory;
            if (filename.Length > 0)
            {
                Settings.Current.InputFilename = filename;

                FileInfo fileInfo = new FileInfo(Settings.Current.InputFilename);
                if (fileInfo.Exists)
                {
                    Settings.Current.InputDirectory = fileInfo.DirectoryName;
                }
            }
            Settings.Current.OutputDirectory = Settings.Current.InputDirectory;
        }

        private void SetOutputFilename(string filename)
        {
            // The output directory changes only when the named file's directory exists; otherwise
            // the one chosen from the input file stays.
            if (filename.Length > 0)
            {
                Settings.Current.OutputFilename = filename;

                FileInfo fileInfo = new FileInfo(Settings.Current.OutputFilename);
                if (fileInfo.Directory.Exists)
                {
                    Settings.Current.OutputDirectory = fileInfo.DirectoryName;
                }
            }
        }

        /// <summary>
        /// Skipped unless the UpdateCheck setting is true. A cache file in the base directory holds
        /// "ticks;result;version" from the last check and decides whether the site is queried
        /// again.
        /// </summary>
        public void UpdateCheck()
        {
            if (!Settings.Current.GetBoolean("UpdateCheck"))
                return;

            UpdateCheckResults result = UpdateCheckResults.UpdateNotFound;

            bool doSiteCheck = true;
            string siteUrl = "https://vendor.example/update/retroassembler.txt";
            string filepath = Path.Combine(baseDirectory, "updatecheck.txt");
            string dnn = ".Net Framework 4.7";
            if(DotNetCore)
                dnn = ".Net Core 2.1";


            string checkVersionString = Settings.Version.ToLowerInvariant();


            try
            {
                string storedInfo = FileHandler.LoadText(filepath);
                if(storedInfo.Length > 0)
                {
                    string[] text = storedInfo.Split(';');
                    if(text.Length == 3)
                    {
                        doSiteCheck = false;
                        System.DateTime date = new System.DateTime(System.Convert.ToInt64(text[0]));
                        result = (UpdateCheckResults)System.Convert.ToInt32(text[1]);
                        if (text[2].Length > 0)
                            checkVersionString = text[2];

                        // A cached UpdateFound is reported again without rechecking. Other results
                        // expire after 168 hours for FileNotFound, 24 for NetworkIssue and 8
                        // otherwise. For example, a NetworkIssue cached 30 hours ago triggers a
                        // new check.
                        if(result != UpdateCheckResults.UpdateFound)
                        {
                            int hours = 0;
                            switch(result)
                            {
                                case UpdateCheckResults.FileNotFound:
                                    hours = 168;
                                    break;
                                case UpdateCheckResults.NetworkIssue:
                                    hours = 24;
                                    break;
                                default:
                                    hours = 8;
                                    break;
                            }
                            if (System.DateTime.Now.CompareTo(date.AddHours(hours)) == 1)
                                doSiteCheck = true;
                        }
                    }
                    else
                    {
                        // A cache without exactly three fields is deleted and replaced by a fresh
                        // check.
                        File.Delete(filepath);
                        doSiteCheck = true;
                    }
                }
            }
            catch
            {
                // A parse failure in the cache, such as bad ticks or a bad result number, also
                // deletes it and forces a fresh check.
                File.Delete(filepath);
                doSiteCheck = true;
            }


            if (doSiteCheck)
            {
                try
                {
                    WebClient webClient = new WebClient();
                    // The user-agent header carries the version, the framework label and the
                    // GetSystemInfo details.
                    webClient.Headers.Add("user-agent", $"UpdateCheck (Retro Assembler;Version {Settings.Version};{dnn};{GetSystemInfo()})");
                    string webcontents = webClient.DownloadString(siteUrl);

                    // A reply longer than 20 characters is not taken as a version string and
                    // counts as FileNotFound.
                    if (webcontents.Length > 20)
                    {
                        result = UpdateCheckResults.FileNotFound;
                        checkVersionString = "0.0";
                    }
                    else
                    {
                        checkVersionString = webcontents;

                        // Versions are compared component by component, so a reply of "2.3.1"
                        // beats a local "2.3". A malformed reply throws and is recorded as
                        // NetworkIssue below.
                        Version vcheck = new Version(checkVersionString);
                        Version v = new Version(Settings.Version);
                        if (v.CompareTo(vcheck) < 0)
                        {
                            result = UpdateCheckResults.UpdateFound;
                        }
                    }
                }
                catch
                {
                    result = UpdateCheckResults.NetworkIssue;
                    checkVersionString = "0.0";
                }

                try
                {
                    // The result is cached with the current time so the expiry intervals above
                    // apply on the next run. A failed save is ignored.
                    string saveinfo = $"{DateTime.Now.Ticks};{(int)result};{checkVersionString}";
                    FileHandler.SaveText(filepath, saveinfo, Encoding.ASCII);
                }
                catch { }
            }

            // Prints the version found, whether it came from the cache or a fresh download.
            if (result == UpdateCheckResults.UpdateFound)
            {
                System.Console.WriteLine();
                System.Console.WriteLine("*** UPDATE FOUND! ***");
                System.Console.WriteLine($"Retro Assembler V{checkVersionString} is available to download from this URL:");
                System.Console.WriteLine();
                System.Console.WriteLine("https://vendor.example/retroassembler/");
                System.Console.WriteLine();
            }
        }

        /// <summary>
        /// Builds a semicolon-separated string of OS version, platform, 32 or 64 bit, processor
        /// count and lowercased machine name. Any failure yields "Unknown".
        /// </summary>
        private string GetSystemInfo()
        {
            string info = "";

            try
            {
                info = Environment.OSVersion.VersionString + ";";
                info += Environment.OSVersion.Platform.ToString() + ";";
                if (Environment.Is64BitOperatingSystem) info += "64;";
                else info += "32;";
                info += Environment.ProcessorCount.ToString() + ";";
                info += Environment.MachineName.ToString().ToLowerInvariant().Trim();
            }
            catch
            {
                info = "Unknown";
            }
            return info;
        }

        public void BeforeBuild()
        {
            Settings.Current.BeforeBuild();
        }

        public void AfterBuild()
        {
            Settings.Current.AfterBuild();
        }

        public void Launch()
        {
            // Runs the LaunchCommand setting when LaunchEnabled is true in the settings or the -L
            // switch was given.
            if (Settings.Current.GetBoolean("LaunchEnabled") || Settings.Current.LaunchEnabledOverride)
                Settings.Current.Execute("Launch", Settings.Current.GetString("LaunchCommand"));
        }
    }
}
