/*
 * Gives the C# scripts their helper. One instance is created on first use and then shared. It
 * builds a regex that finds a public static method declaration by name, and it looks up C# code
 * snippets in the C# resource table, using the element's enum name as the key.
 */
#pragma warning disable 1591
using Fiddler;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace App.Interop
{
    internal class CSharpScriptHelper : ScriptHelperBase
    {
        private static CSharpScriptHelper instance;
        private CSharpScriptHelper() { }

        public static CSharpScriptHelper Instance
        {
            get
            {
                if (instance == null) { instance = new CSharpScriptHelper(); }
                return instance;
            }
        }
        public override Regex ComposeRegexMatchingSignatureOf(string methodName)
        {
            string returnTypePattern = "[\\w]+";
            // For "OnBeforeRequest" the pattern is
            // public[\s]+static[\s]+[\w]+[\s]+OnBeforeRequest[\s]*\([^()]*\), which matches
            // "public static void OnBeforeRequest(Session oSession)". The name goes in as raw
            // pattern text, and a parameter list that holds parentheses does not match.
            return new Regex(string.Format("public{0}static{0}{1}{0}{2}{3}{4}{5}{6}", new object[] { WhitespacePattern, returnTypePattern, methodName, OptionalWhitespacePattern, OpenParenPattern, NonParenthesesPattern, CloseParenPattern }));
        }
        public override string GetCodeFor(ScriptElement element)
        {
            // ResourceManager.GetString returns null when no resource has this key.
            return CSharpResources.ResourceManager.GetString(element.ToString());
        }
    }
}
