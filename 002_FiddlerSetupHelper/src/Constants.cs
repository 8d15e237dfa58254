/*
 * Holds the fixed texts, switches and limits shared by Program and Utilities, including the help
 * and error messages printed to the console and the separator used to split and rejoin the PATH
 * value.
 */
namespace Fiddler.SetupHelper
{
    using System;

    internal static class Constants
    {
        public static readonly String ProgramName = "SetupHelper";

        public static readonly String HelpMessage = "Please, type " + ProgramName + " /? for help!";

        /// <summary>
        /// Built with CRLF line breaks and printed unchanged by Main when there are no arguments or
        /// the first argument is the help switch.
        /// </summary>
        public static readonly String UsageMessage =
            "Description:" + "\r\n" +
            "\r\n" +
            "  Adds or removes directories to or from the current user's PATH environment variable." + "\r\n" +
            "\r\n" +
            "Usage:" + "\r\n" +
            "\r\n" +
            "  " + ProgramName + " Operation Directory" + "\r\n" +
            "\r\n" +
            "    Operation [/a | /r]" + "\r\n" +
            "      /a - Adds the path to the current user's PATH environment variable." + "\r\n" +
            "      /r - Removes the path from the current user's PATH environment variable." + "\r\n" +
            "\r\n" +
            "    Directory - A directory to add to or remove from the current user's PATH.";

        public const String HelpOperation = "/?";

        public const String AddOperation = "/a";

        public const String RemoveOperation = "/r";

        /// <summary>
        /// Exactly this many arguments are accepted: the operation switch followed by one
        /// directory.
        /// </summary>
        public const Int32 RequiredArgumentsCount = 2;

        public static readonly String ArgumentsCountErrorMessage =
            $"You must provide {RequiredArgumentsCount} arguments.";

        public const String InvalidOperationErrorFormatMessage = "The operation \"{0}\" is not valid.";

        public const String InvalidDirectoryPathErrorFormatMessage = "The directory path \"{0}\" is not valid.";

        /// <summary>
        /// AddPath refuses to append once the existing value length plus the new directory length
        /// reaches this limit.
        /// </summary>
        public const Int32 MaxPathLength = 2048;

        public const Char PathSeparator = ';';
    }
}
