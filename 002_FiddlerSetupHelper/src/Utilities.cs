/*
 * Trims and validates directory strings taken from the command line and from PATH entries.
 */
namespace Fiddler.SetupHelper
{
    using System;
    using System.IO;

    internal static class Utilities
    {
        public static Boolean PathIsValid(String path)
        {
            try
            {
                var fullPath = Path.GetFullPath(path);
                // Only a path that is already absolute and normalized passes: C:\Tools does, but
                // Tools or C:\a\..\b does not.
                return path == fullPath;
            }
            catch
            {
                return false;
            }
        }

        public static String TrimPath(String path)
        {
            // Whitespace is removed first, then quotes, then trailing backslashes, so "C:\Tools\"
            // with its quotes becomes C:\Tools.
            return path.Trim().Trim('\"').TrimEnd('\\');
        }

        public static String GetTrimmedPathFromArgs(String[] args)
        {
            return TrimPath(args[1]);
        }
    }
}
