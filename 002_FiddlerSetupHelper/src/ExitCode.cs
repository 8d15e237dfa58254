/*
 * Each failure has its own bit, so several can be OR-ed into one exit code; for example, a bad
 * switch and a bad directory give 6.
 */
namespace Fiddler.SetupHelper
{
    using System;

    [Flags]
    internal enum ExitCode
    {
        Success = 0,
        InvalidArgumentsCount = 1 << 0,
        InvalidOperation = 1 << 1,
        InvalidDirectoryPath = 1 << 2,
        CannotReadPathFromRegistry = 1 << 3,
        CannotWritePathToRegistry = 1 << 4,
        PathWillExceed2048Chars = 1 << 5
    }
}
