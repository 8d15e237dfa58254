/*
 * Runs SetupHelper.exe under Mono with HOME set to a fresh temp folder, so its HKCU\Environment
 * writes land in Mono's registry file under that folder. UserPath reads PATH back from that file
 * with a regex. The tests cover help output, adding and removing folders, keeping an expandable
 * value, the error exit codes and the 2048-character limit.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using Xunit;

namespace Tools.Tests
{
    public class SetupHelperTests
    {
        private readonly string home = ToolRunner.NewTempDir();

        private int Run(string sArgs, out string sOutput) { return ToolRunner.Run("SetupHelper.exe", sArgs, home, null, out sOutput); }

        // The PATH value as Mono's registry keeps it for HKCU\Environment.
        private string UserPath()
        {
            string f = Path.Combine(home, ".mono/registry/CurrentUser/environment/values.xml");
            if (!File.Exists(f)) return null;
            // Captures the text between the PATH value's '>' and the next '<'; returns null if the
            // file or the value is absent. XML entities are not decoded.
            Match m = Regex.Match(File.ReadAllText(f), "name=\"PATH\"[^>]*>([^<]*)<");
            return m.Success ? m.Groups[1].Value : null;
        }

        [Fact]
        public void UsageWithHelpOrNoArguments()
        {
            Assert.Equal(0, Run("/?", out string s1));
            Assert.Contains("Usage:", s1);
            Assert.Equal(0, Run("", out string s2));
            Assert.Contains("/r - Removes the path", s2);
        }

        [Fact]
        public void AddTwiceThenRemove()
        {
            string dir1 = Path.Combine(home, "bin1"), dir2 = Path.Combine(home, "bin2");
            Assert.Equal(0, Run("/a " + dir1, out _));
            Assert.Equal(0, Run("/a " + dir2, out _));
            // "/A" works in upper case, and adding dir1 again does not duplicate it, so PATH stays
            // "dir1;dir2".
            Assert.Equal(0, Run("/A " + dir1, out _));
            Assert.Equal(dir1 + ";" + dir2, UserPath());
            // Removing the first entry also drops its ';' separator, leaving only dir2.
            Assert.Equal(0, Run("/r " + dir1, out _));
            Assert.Equal(dir2, UserPath());
        }

        [Fact]
        public void ExpandablePathKeepsItsVariablesAndKind()
        {
            string f = Path.Combine(home, ".mono/registry/CurrentUser/environment/values.xml");
            Directory.CreateDirectory(Path.GetDirectoryName(f));
            // The file is seeded with an expand-type PATH, so the test can check that %HOME% stays
            // unexpanded and the type is kept.
            File.WriteAllText(f, "<values><value name=\"PATH\" type=\"expand\">%HOME%/tools</value></values>");
            Assert.Equal(0, Run("/a /opt/x", out _));
            Assert.Equal("%HOME%/tools;/opt/x", UserPath());
            Assert.Contains("type=\"expand\"", File.ReadAllText(f));
        }

        [Fact]
        public void WrongInputExitCodes()
        {
            Assert.Equal(1, Run("/a", out string s));
            Assert.Contains("You must provide 2 arguments.", s);
            // Expected codes: 1 for a missing argument, 2 for an unknown operation, 4 for a
            // relative folder, and 6 when the operation and the folder are both wrong.
            Assert.Equal(2, Run("/x /tmp", out s));
            Assert.Contains("The operation \"/x\" is not valid.", s);
            Assert.Equal(4, Run("/a relative/dir", out s));
            Assert.Contains("The directory path \"relative/dir\" is not valid.", s);
            Assert.Equal(6, Run("/x relative", out s));
        }

        [Fact]
        public void PathPast2048CharactersIsRefused()
        {
            // The first entry is 2031 characters; adding ";" plus the 17-character
            // "/opt/one-more-dir" would make 2049, over 2048, so the tool exits 32 and leaves PATH
            // unchanged.
            string longDir = "/" + new string('d', 2030);
            Assert.Equal(0, Run("/a " + longDir, out _));
            Assert.Equal(32, Run("/a /opt/one-more-dir", out string s));
            Assert.Contains("PathWillExceed2048Chars", s);
            Assert.Equal(longDir, UserPath());
        }
    }
}
