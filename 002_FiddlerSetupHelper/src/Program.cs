/*
 * Adds one directory to, or removes one from, the current user's PATH value in the registry. Main
 * validates the arguments, then AddPath or RemovePath reads the stored value, compares entries
 * after trimming and ignoring case, and writes back a joined string. The read and write helpers
 * share the valueKind field, so each write reuses the kind seen by the latest read. Failures are
 * collected as ExitCode flags, printed, and returned as the process exit code.
 */
namespace Fiddler.SetupHelper
{
    using System;
    using System.Linq;

    using Microsoft.Win32;

    internal class Program
    {
        private const String KeyName = "HKEY_CURRENT_USER\\Environment";

        private const String SubKeyName = "Environment";

        private const String ValueName = "PATH";

        /// <summary>
        /// Set by every read and used by every write, so a value stored as an expandable string
        /// keeps that kind; it stays a plain string when the value is absent.
        /// </summary>
        private static RegistryValueKind valueKind = RegistryValueKind.String;

        private static Int32 Main(String[] args)
        {
            if (args.Length == 0 || args[0] == Constants.HelpOperation)
            {
                Console.WriteLine(Constants.UsageMessage);
                return (Int32) ExitCode.Success;
            }

            var exitCode = CheckUserInput(args);
            LogErrorsIfAny(exitCode);
            if (exitCode != ExitCode.Success)
            {
                return (Int32) exitCode;
            }

            var operation = args[0];
            var path = Utilities.GetTrimmedPathFromArgs(args);

            // After validation the switch can only be /a or /r, so exactly one branch runs and any
            // failure flag it returns is OR-ed into Success.
            if (operation.Equals(Constants.AddOperation, StringComparison.OrdinalIgnoreCase))
            {
                exitCode |= AddPath(path);
            }
            else if (operation.Equals(Constants.RemoveOperation, StringComparison.OrdinalIgnoreCase))
            {
                exitCode |= RemovePath(path);
            }

            LogErrorsIfAny(exitCode);

            return (Int32) exitCode;
        }

        private static ExitCode CheckUserInput(String[] args)
        {
            // A wrong count returns at once, without running the switch and directory checks that
            // read args[0] and args[1].
            if (args.Length != Constants.RequiredArgumentsCount)
            {
                Console.Error.WriteLine(Constants.ArgumentsCountErrorMessage);
                return ExitCode.InvalidArgumentsCount;
            }

            var exitCode = ExitCode.Success;

            var operation = args[0];
            if (!operation.Equals(Constants.AddOperation, StringComparison.OrdinalIgnoreCase) &&
                !operation.Equals(Constants.RemoveOperation, StringComparison.OrdinalIgnoreCase))
            {
                Console.Error.WriteLine(String.Format(Constants.InvalidOperationErrorFormatMessage, operation));
                exitCode |= ExitCode.InvalidOperation;
            }

            var path = Utilities.GetTrimmedPathFromArgs(args);
            // This check runs even when the switch is bad, so one call can return both flags
            // combined.
            if (!Utilities.PathIsValid(path))
            {
                Console.Error.WriteLine(String.Format(Constants.InvalidDirectoryPathErrorFormatMessage, path));
                exitCode |= ExitCode.InvalidDirectoryPath;
            }

            return exitCode;
        }

        private static ExitCode AddPath(String path)
        {
            if (PathIsAdded(path))
            {
                return ExitCode.Success;
            }

            if (!TryGetRegistryValueAsString(out var envValue))
            {
                return ExitCode.CannotReadPathFromRegistry;
            }

            if (envValue == null) // Variable does not exist, create new variable
            {
                if (!TrySetStringRegistryValue(path))
                {
                    return ExitCode.CannotWritePathToRegistry;
                }
            }
            else // Variable already exists, add a new path to the end
            {
                // Only the two lengths are counted; for example, 2000 existing characters plus a
                // 48-character directory gives 2048, which is refused.
                if (envValue.Length + path.Length >= Constants.MaxPathLength)
                {
                    return ExitCode.PathWillExceed2048Chars;
                }

                // A blank existing value is replaced by the directory alone, so the result does
                // not start with a separator.
                if (!TrySetStringRegistryValue(String.IsNullOrWhiteSpace(envValue) ? path : envValue + Constants.PathSeparator + path))
                {
                    return ExitCode.CannotWritePathToRegistry;
                }
            }

            return ExitCode.Success;
        }

        private static ExitCode RemovePath(String path)
        {
            // A directory that is not found, including when the value could not be read, counts as
            // already removed.
            if (!PathIsAdded(path))
            {
                return ExitCode.Success;
            }

            if (!TryGetRegistryValueAsString(out var envValue) || envValue == null)
            {
                return ExitCode.CannotReadPathFromRegistry;
            }

            var paths = envValue.Split(Constants.PathSeparator).ToList();
            // Every matching entry is dropped, duplicates included, and the others are rejoined
            // unchanged; for example, removing C:\Tools from C:\A;"c:\tools\";C:\B leaves
            // C:\A;C:\B.
            paths.RemoveAll(p => Utilities.TrimPath(p).Equals(path, StringComparison.OrdinalIgnoreCase));
            if (!TrySetStringRegistryValue(String.Join(Constants.PathSeparator.ToString(), paths)))
            {
                return ExitCode.CannotWritePathToRegistry;
            }

            return ExitCode.Success;
        }

        private static Boolean PathIsAdded(String path)
        {
            if (!TryGetRegistryValueAsString(out var envValue) || envValue == null)
            {
                return false;
            }

            return envValue
                .Split(Constants.PathSeparator)
                .Any(p => Utilities.TrimPath(p).Equals(path, StringComparison.OrdinalIgnoreCase));
        }


        private static Boolean TryGetRegistryValueAsString(out String value)
        {
            try
            {
                // Read as stored, so that %VARIABLE% references are kept and written back unexpanded,
                // in the value's own kind.
                using (var key = Registry.CurrentUser.OpenSubKey(SubKeyName))
                {
                    value = key?.GetValue(ValueName, null, RegistryValueOptions.DoNotExpandEnvironmentNames) as String;
                    // A missing key, a missing value or a non-string value gives null and resets
                    // the kind to a plain string; otherwise the stored kind is kept for the next
                    // write.
                    valueKind = value == null ? RegistryValueKind.String : key.GetValueKind(ValueName);
                }
                return true;
            }
            catch
            {
                value = null;
                return false;
            }
        }

        private static Boolean TrySetStringRegistryValue(String value)
        {
            try
            {
                // Uses the full key path and writes with the kind captured by the last read; any
                // exception becomes false, which callers turn into CannotWritePathToRegistry.
                Registry.SetValue(KeyName, ValueName, value, valueKind);
                return true;
            }
            catch
            {
                return false;
            }
        }

        private static void LogErrorsIfAny(ExitCode exitCode)
        {
            if (exitCode != ExitCode.Success)
            {
                // Because of [Flags], combined codes print as a comma-separated list of names, for
                // example "InvalidOperation, InvalidDirectoryPath".
                Console.Error.WriteLine("Errors found: " + exitCode);
                Console.WriteLine(Constants.HelpMessage);
            }
        }
    }
}
