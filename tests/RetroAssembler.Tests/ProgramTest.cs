/*
 * Each test calls Run or RunWithSettings, which start the assembler as a child process. Afterwards
 * ExitCode, Output and Errors hold the results of that latest run only. Source writes inputs and
 * Bytes reads outputs in the test files folder, which is also the process's working directory, so
 * relative names passed as arguments resolve there.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

// The tests share UnitTestFiles, which UnitTestHelper clears: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Assembler.Tests
{
    /// <summary>
    /// Runs the built RetroAssembler as a user does: "dotnet RetroAssembler.dll options input [output]",
    /// in the UnitTestFiles folder.
    /// </summary>
    public abstract class ProgramTest
    {
        protected readonly UnitTestHelper Helper = new UnitTestHelper();

        protected int ExitCode;
        protected string Output = "";
        protected string Errors = "";

        protected void Run(params string[] args)
        {
            RunProgram(Helper.BaseDirectory, args);
        }

        /// <summary>
        /// Runs a copy of the program beside a settings file that holds these app settings.
        /// </summary>
        protected void RunWithSettings(string appSettings, params string[] args)
        {
            // The temp folder has a fixed name, and files are copied with overwrite on. Each call
            // therefore replaces the previous copy and its config.
            string directory = Path.Combine(Path.GetTempPath(), "RetroAssembler.Tests.Program");
            Directory.CreateDirectory(directory);
            // Copies the program's files and the System.*.dll libraries together, so the copy can
            // start from the temp folder.
            foreach (string pattern in new[] { "RetroAssembler.*", "System.*.dll" })
            {
                foreach (string file in Directory.GetFiles(Helper.BaseDirectory, pattern))
                {
                    File.Copy(file, Path.Combine(directory, Path.GetFileName(file)), true);
                }
            }
            // The fragment is inserted as is, so callers must pass well-formed add elements.
            File.WriteAllText(Path.Combine(directory, "RetroAssembler.dll.config"),
                "<configuration><appSettings>" + appSettings + "</appSettings></configuration>");
            RunProgram(directory, args);
        }

        private void RunProgram(string programDirectory, string[] args)
        {
            ProcessStartInfo start = new ProcessStartInfo("dotnet")
            {
                WorkingDirectory = Helper.UnitTestFilesDirectory,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            // ArgumentList passes each argument as one item, so paths with spaces need no quoting.
            start.ArgumentList.Add(Path.Combine(programDirectory, "RetroAssembler.dll"));
            foreach (string arg in args)
            {
                start.ArgumentList.Add(arg);
            }

            using (Process process = Process.Start(start))
            {
                // Stderr is read asynchronously while stdout is read to its end. A full pipe on
                // either stream then cannot stall the child.
                var errors = process.StandardError.ReadToEndAsync();
                Output = process.StandardOutput.ReadToEnd();
                Errors = errors.Result;
                process.WaitForExit();
                ExitCode = process.ExitCode;
            }
        }

        /// <summary>
        /// Writes a source file into UnitTestFiles and returns its name.
        /// </summary>
        protected string Source(string name, string text)
        {
            File.WriteAllText(Helper.GetTestFilePath(name), text);
            return name;
        }

        protected byte[] Bytes(string filename)
        {
            return Helper.LoadBinaryFile(Helper.GetTestFilePath(filename));
        }

        protected static byte[] Hex(string text)
        {
            // Spaces only aid readability. An odd number of hex digits makes FromHexString throw.
            return Convert.FromHexString(text.Replace(" ", ""));
        }

        protected void AssertAllOk()
        {
            // On failure, the message shows both streams of the run.
            Assert.True(ExitCode == 0, Output + Errors);
            Assert.Contains("All OK", Output);
        }

        protected void AssertFailed(string message)
        {
            Assert.Equal(1, ExitCode);
            // Only the error stream is searched for the message.
            Assert.Contains(message, Errors);
        }
    }
}
