/*
 * Checks that Utility.Tools.Validate refuses to pass and ends the process it runs in. The test
 * compiles a one-line program that calls Validate and then prints "passed". It runs that program
 * under mono and expects a nonzero exit code, no standard output and the refusal text on standard
 * error.
 */
using System;
using System.CodeDom.Compiler;
using System.Diagnostics;
using System.IO;
using Microsoft.CSharp;
using Xunit;

namespace Tests.Utility
{
    public class LicenceTests
    {
        [Fact]
        public void ValidateRefusesAndEndsTheProgram()
        {
            // The check ends its process, so it runs in a small program that loads the tests' Utility.dll.
            var dir = AppDomain.CurrentDomain.BaseDirectory;
            // A new Guid for each run keeps the temporary executable apart from those of other
            // runs.
            var exe = Path.Combine(Path.GetTempPath(), "validate-" + Guid.NewGuid().ToString("N") + ".exe");
            // The reference to Utility.dll in the test output folder lets the generated Main call
            // Tools.Validate.
            var options = new CompilerParameters(new[] { Path.Combine(dir, "Utility.dll") }, exe) { GenerateExecutable = true };
            var compiled = new CSharpCodeProvider().CompileAssemblyFromSource(options,
                "class P { static void Main() { Utility.Tools.Validate(); System.Console.Write(\"passed\"); } }");
            Assert.False(compiled.Errors.HasErrors);
            try
            {
                var start = new ProcessStartInfo("mono", "\"" + exe + "\"")
                {
                    UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true, WorkingDirectory = dir
                };
                // MONO_PATH points the runtime at the test folder, so it can load Utility.dll
                // beside the temporary exe.
                start.EnvironmentVariables["MONO_PATH"] = dir;
                using var process = Process.Start(start);
                var output = process.StandardOutput.ReadToEnd();
                var error = process.StandardError.ReadToEnd();
                Assert.True(process.WaitForExit(60000));
                // The exit code must be nonzero and "passed" must never be printed, so Validate
                // must end the program instead of returning.
                Assert.NotEqual(0, process.ExitCode);
                Assert.Equal("", output);
                Assert.Contains("licence check refused", error);
            }
            finally
            {
                // The finally block deletes the executable even when an assertion fails.
                File.Delete(exe);
            }
        }
    }
}
