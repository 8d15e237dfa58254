/*
 * Reads or patches one byte at a fixed offset in fiddler.exe in the current directory, as chosen
 * by the first command-line argument, and reports the result as the process exit code. "test"
 * reads the byte and maps it to 64 or 32, while "any" and "x86" write the matching value. Bad
 * arguments and failed writes exit with -1.
 */
using System;
using System.IO;

namespace ForceX86
{
    internal class Program
    {
        // bitness is 3 for x86, 1 for Any Machine.
        private const int CONST_BITNESSOFFSET = 0x0218;
        private const Byte CONST_BITNESS_X86 = 3;
        private const Byte CONST_BITNESS_ANY = 1;

        /// <summary>
        /// Returns the raw byte at the bitness offset. If the file cannot be opened or read, it
        /// prints the error and returns -1.
        /// </summary>
        private static int GetCurrentBitness()
        {
            try
            {
                using (FileStream fs = new FileStream("fiddler.exe", FileMode.Open, FileAccess.Read))
                {
                    var reader = new BinaryReader(fs);
                    fs.Seek(CONST_BITNESSOFFSET, SeekOrigin.Begin);
                    return reader.ReadByte();
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("Error: " + e.Message);
            }
            return -1;
        }

        /// <summary>
        /// Overwrites just the one byte at the bitness offset and leaves the rest of the file as it
        /// was. Prints the error and returns false if opening or writing fails.
        /// </summary>
        private static bool UpdateBitness(Byte newValue)
        {
            try
            {
                var fs = new FileStream("fiddler.exe", FileMode.Open, FileAccess.Write);
                var writer = new BinaryWriter(fs);
                writer.Seek(CONST_BITNESSOFFSET, SeekOrigin.Begin);
                writer.Write(newValue);
                // Closing the writer also flushes and closes the underlying stream, so the byte
                // reaches the file before true is returned.
                writer.Close();
                return true;
            }
            catch(Exception e)
            {
                Console.WriteLine("Error: " + e.Message);
            }
            return false;
        }

        private static void WriteBadParamMessage()
        {
            Console.WriteLine("Usage:\n\n\tFORCECPU.EXE [test|x86|any]\n");
            Console.WriteLine("For instance, to force Fiddler to run in 32bit mode, type\n\n\tforcecpu X86");
            Console.WriteLine("\nNote: You must run this tool with Administrative permissions.");
            Console.WriteLine("\nNote: This tool will invalidate the Authenticode digital signature");
            Console.WriteLine("on Fiddler.exe, which is generally harmless, but may cause");
            Console.WriteLine("firewall or antivirus alerts.");
            Console.WriteLine("\nVisit: http://tools.example/r/?bitness to learn more.");
        }

        private static int Main(string[] args)
        {
            if (1 > args.Length)
            {
                WriteBadParamMessage();
                return -1;
            }

            // Each check is a case-insensitive substring match, tried in the order test, any, x86,
            // so an argument such as "x86test" takes the test branch.
            if (-1 < args[0].IndexOf("test", StringComparison.OrdinalIgnoreCase))
            {
                int bitness = GetCurrentBitness();
                // A byte other than 1 or 3, or -1 from a failed read, is returned unchanged as the
                // exit code.
                if (CONST_BITNESS_ANY == bitness)
                {
                    bitness = 64;
                }
                else if (CONST_BITNESS_X86 == bitness)
                {
                    bitness = 32;
                }
                Console.WriteLine("Setting %ERRORLEVEL% to " + bitness);
                return bitness;
            }

            if (-1 < args[0].IndexOf("any", StringComparison.OrdinalIgnoreCase))
            {
                Console.WriteLine("Reverting to AnyMachine");
                // The exit code matches the test mapping, giving 64 after a successful write.
                return ((true == UpdateBitness(CONST_BITNESS_ANY)) ? 64 : -1);
            }

            if (-1 < args[0].IndexOf("x86", StringComparison.OrdinalIgnoreCase))
            {
                Console.WriteLine("Setting MachineType to x86");
                return ((true == UpdateBitness(CONST_BITNESS_X86)) ? 32 : -1);
            }

            WriteBadParamMessage();
            return -1;
        }
    }
}
