/*
 * Declares a stream-writing callback, a password callback taking archive and inner file names, and
 * a reader exposing it.
 */
using System.IO;
using System.Diagnostics.CodeAnalysis;

namespace Fiddler
{
    public delegate void SAZWriterDelegate(Stream oStreamToWrite);

    public delegate string GetPasswordDelegate(string sSAZ, string sInnerFile);

    public interface ISAZReader2 : ISAZReader
    {
        GetPasswordDelegate PasswordCallback { get; set; }
    }
}
