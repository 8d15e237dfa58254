/*
 * Runs ForceCPU.exe against a fake 1024-byte Fiddler.exe in a fresh temp folder, where only the
 * byte at BitnessOffset is set. The tests check the exit codes, the printed text and the byte
 * after each command.
 */
using System.IO;
using Xunit;

namespace Tools.Tests
{
    public class ForceCpuTests
    {
        private const int BitnessOffset = 0x218;
        /// <summary>
        /// xUnit creates a new instance for each test, so each test gets its own folder.
        /// </summary>
        private readonly string dir = ToolRunner.NewTempDir();

        /// <summary>
        /// The working folder is dir, where MakeExe writes Fiddler.exe; HOME is left as inherited.
        /// </summary>
        private int Run(string sArgs, out string sOutput) { return ToolRunner.Run("ForceCPU.exe", sArgs, null, dir, out sOutput); }

        private string MakeExe(byte bBitness)
        {
            var bytes = new byte[1024];
            bytes[BitnessOffset] = bBitness;
            string f = Path.Combine(dir, "Fiddler.exe");
            File.WriteAllBytes(f, bytes);
            return f;
        }

        [Fact]
        public void TestReportsBitnessFromTheByte()
        {
            MakeExe(1);
            // Byte 1 reports 64, and byte 3 reports 32; the command matches whether written as
            // "test" or "TEST".
            Assert.Equal(64, Run("test", out string s));
            Assert.Contains("Setting %ERRORLEVEL% to 64", s);
            MakeExe(3);
            Assert.Equal(32, Run("TEST", out _));
        }

        [Fact]
        public void X86AndAnySetTheByte()
        {
            string f = MakeExe(1);
            Assert.Equal(32, Run("x86", out string s));
            Assert.Contains("Setting MachineType to x86", s);
            // x86 writes 3 and exits 32; any then writes 1 and exits 64, and the file keeps its
            // length.
            Assert.Equal(3, File.ReadAllBytes(f)[BitnessOffset]);
            Assert.Equal(64, Run("any", out s));
            Assert.Equal(1, File.ReadAllBytes(f)[BitnessOffset]);
            Assert.Equal(1024, new FileInfo(f).Length);
        }

        [Fact]
        public void UsageAndMissingFile()
        {
            Assert.Equal(255, Run("", out string s));
            Assert.Contains("FORCECPU.EXE [test|x86|any]", s);
            Assert.Equal(255, Run("amd64", out s));
            Assert.Contains("Usage:", s);
            // No Fiddler.exe has been made in this test's folder, so x86 fails with 255.
            Assert.Equal(255, Run("x86", out s));
            Assert.Contains("Error: Could not find file", s);
        }
    }
}
