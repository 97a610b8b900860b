/*
 * Runs the exporter's entry point on a sample drawing and on bad input, checking the output file
 * and what it prints. Each test gets its own temporary directory, removed in Dispose.
 */
using System;
using System.IO;
using System.Reflection;
using System.Text;
using Xunit;

namespace TeighaTextExport.Tests
{
    // Runs the program through its own Main, as a user does.
    public class ProgramTests : IDisposable
    {
        static readonly string Drawing = Path.Combine(AppContext.BaseDirectory, "../../../../../shared/dwg/example_2018.dwg");
        readonly string dir = Directory.CreateTempSubdirectory().FullName;

        public void Dispose() { Directory.Delete(dir, true); }

        static string Run(params string[] args)
        {
            var printed = new StringWriter();
            // Run returns only what Main writes to standard output; standard error is not
            // captured.
            Console.SetOut(printed);
            // Wrapping args in an object array passes it as Main's single parameter.
            Assembly.Load("TeighaTextExport").EntryPoint.Invoke(null, new object[] { args });
            return printed.ToString();
        }

        [Fact]
        public void ExportsTheTextOfEveryBlockRecordInUtf16()
        {
            string output = Path.Combine(dir, "out.txt");
            Run(Drawing, "DWG", output);

            // The file must start with the little-endian UTF-16 byte order mark.
            Assert.Equal(new byte[] { 0xFF, 0xFE }, File.ReadAllBytes(output)[..2]);
            string[] lines = File.ReadAllLines(output, Encoding.Unicode);
            Assert.Equal(20, lines.Length);
            // MTEXT keeps its \P paragraph codes, so the verbatim string checks them raw.
            Assert.Contains(@"Teksto granda nur por testi.\PAlia linio.\PAlia pli.", lines);
            Assert.Contains("108°", lines);
            Assert.Contains("test", lines);
        }

        [Fact]
        public void WritesNothingForOtherArgumentsOrUnreadableFiles()
        {
            string output = Path.Combine(dir, "out.txt");
            // With no output path nothing is printed.
            Assert.Equal("", Run(Drawing, "dwg"));
            Assert.Equal("", Run(Drawing, "dxf", output));
            Assert.False(File.Exists(output));

            string not_drawing = Path.Combine(dir, "x.dwg");
            File.WriteAllText(not_drawing, "plain text");
            foreach (string input in new[] { Path.Combine(dir, "missing.dwg"), not_drawing })
            {
                string printed = Run(input, "dwg", output);
                // Dropping empty entries lets a trailing newline pass as one line.
                Assert.Single(printed.Split('\n', StringSplitOptions.RemoveEmptyEntries));
                Assert.Contains(input, printed);
                Assert.False(File.Exists(output));
            }
        }
    }
}
