#pragma warning disable 1591
using Fiddler;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace App.Interop
{
    /// <summary>
    /// Holds the regex fragments that both language helpers join, through string.Format, into a
    /// pattern for a method signature. Each subclass supplies only the keyword order and the
    /// resource table it reads.
    /// </summary>
    internal abstract class ScriptHelperBase : IScriptHelper
    {
        protected string WhitespacePattern = "[\\s]+";
        protected string OptionalWhitespacePattern = "[\\s]*";
        protected string OpenParenPattern = "\\(";
        protected string CloseParenPattern = "\\)";
        protected string NonParenthesesPattern = "[^()]*";

        #region IScriptHelper Members

        public abstract Regex ComposeRegexMatchingSignatureOf(string methodName);
        public abstract string GetCodeFor(ScriptElement element);
        #endregion
    }
}
