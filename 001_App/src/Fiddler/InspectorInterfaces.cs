/*
 * Declares the shared inspector contract over a message body with a dirty and read-only state,
 * request and response variants that add typed headers, and option flags.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Fiddler;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Forms;

namespace Fiddler
{
    /// <summary>
    /// Bit flags, so HideInAutoResponder | HideInNewWindow is 6.
    /// </summary>
    [Flags]
    public enum InspectorFlags
    {
        None = 0,
        AlwaysCommitEdits = 1,
        HideInAutoResponder = 2,
        HideInNewWindow = 4
    }

    public interface IBaseInspector2
    {
        byte[] body { get; set; }

        bool bDirty { get; }

        bool bReadOnly { get; set; }

        void Clear();
    }

    public interface IRequestInspector2 : IBaseInspector2
    {
        HTTPRequestHeaders headers { get; set; }
    }

    public interface IResponseInspector2 : IBaseInspector2
    {
        HTTPResponseHeaders headers { get; set; }
    }
}
