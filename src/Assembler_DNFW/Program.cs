/*
 * Entry point of the command-line assembler. With no arguments it prints usage and checks for
 * updates. Otherwise it sets up from the arguments, runs BeforeBuild and the build, and then
 * either prints the error and exits with code 1, or runs the update check, AfterBuild and Launch.
 * Any exception that escapes these steps prints a fatal error to standard error and exits with
 * code 1.
 */
using System;
using System.Text;
using Assembler;

namespace Assembler_DNFW
{
    public class Program
    {
        static void Main(string[] args)
        {
            MonoTerminalFix();

            try
            {
                MainConsole mainConsole = new MainConsole();

                if (args.Length == 0)
                {
                    mainConsole.DisplayAppInfo(true);
                    mainConsole.UpdateCheck();
                    return;
                }

                mainConsole.DisplayAppInfo(false);
                // Setup's return value is not used here; HasError carries its outcome.
                mainConsole.Setup(args);
                if(!mainConsole.HasError)
                {
                    mainConsole.BeforeBuild();
                    mainConsole.Execute();
                }

                if (mainConsole.HasError)
                {
                    // "-" marks a failure with nothing more to print, so only real messages, such
                    // as those from Setup, go to standard error.
                    if (mainConsole.ErrorMessage.Length > 0 && mainConsole.ErrorMessage != "-")
                        Console.Error.WriteLine(mainConsole.ErrorMessage);
                    Environment.Exit(1);
                }
                else
                {
                    mainConsole.UpdateCheck();
                    mainConsole.AfterBuild();
                    mainConsole.Launch();
                }

                return;
            }
            catch (Exception ex)
            {
                string message = ex.Message;
                Console.Error.WriteLine("FATAL ERROR -- Something was handled incorrectly in the application.");
                Console.Error.WriteLine("*** Sorry! If you'd contact me at -= support@vendor.example =-");
                Console.Error.WriteLine("*** about this issue, I'd appreciate it and I'll fix the problem ASAP.");
                Environment.Exit(1);
            }
        }

        /// <summary>
        /// Sets TERM to xterm whenever it holds any other value. Any exception is swallowed,
        /// including the one raised when TERM is unset and its null value is lowercased.
        /// </summary>
        private static void MonoTerminalFix()
        {
            try
            {
                if (Environment.GetEnvironmentVariable("TERM").ToLowerInvariant() != "xterm")
                    Environment.SetEnvironmentVariable("TERM", "xterm");
            }
            catch { }
        }

        private static void SaveInstructionListDoc()
        {
            StringBuilder sb = new StringBuilder();
            Cpu cpu = new Cpu6502();
            sb.AppendLine(cpu.Name).AppendLine();
            sb.AppendLine(cpu.GetInstructionListForDocs());
            sb.AppendLine().AppendLine();

            cpu = new Cpu65C02();
            sb.AppendLine(cpu.Name).AppendLine();
            sb.AppendLine(cpu.GetInstructionListForDocs());
            sb.AppendLine().AppendLine();

            cpu = new Cpu65816();
            sb.AppendLine(cpu.Name).AppendLine();
            sb.AppendLine(cpu.GetInstructionListForDocs());
            sb.AppendLine().AppendLine();

            cpu = new CpuGameboy();
            sb.AppendLine(cpu.Name).AppendLine();
            sb.AppendLine(cpu.GetInstructionListForDocs());
            sb.AppendLine().AppendLine();

            cpu = new CpuZ80();
            sb.AppendLine(cpu.Name).AppendLine();
            sb.AppendLine(cpu.GetInstructionListForDocs());
            sb.AppendLine().AppendLine();

            FileHandler.SaveText("InstructionList.txt", sb.ToString(), System.Text.Encoding.ASCII);
        }

        private static void Test()
        {
        }
    }
}
