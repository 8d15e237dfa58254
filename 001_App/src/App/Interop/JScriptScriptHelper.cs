/*
 * Gives the JScript.NET scripts their helper, in the same way as the C# one. It keeps one shared
 * instance, builds a regex that finds a "static function" declaration by name, and takes snippets
 * from the JScript resource table, keyed by the element's enum name.
 */
#pragma warning disable 1591
using Fiddler;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace App.Interop
{
    internal class JScriptScriptHelper : ScriptHelperBase
    {
        private static JScriptScriptHelper instance;
        private JScriptScriptHelper() { }

        public static JScriptScriptHelper Instance
        {
            get
            {
                if (instance == null) { instance = new JScriptScriptHelper(); }
                return instance;
            }
        }
        public override Regex ComposeRegexMatchingSignatureOf(string methodName)
        {
            // An optional trailing return-type annotation such as " : void", with spaces around
            // the colon allowed.
            string typeAnnotationPattern = string.Format("({0}:{0}[\\w]+)?", OptionalWhitespacePattern);
            // For "OnBeforeRequest" the pattern matches both "static function
            // OnBeforeRequest(oSession: Session)" and "static function OnBeforeRequest(oSession:
            // Session) : void". Colons inside the parentheses are allowed because [^()]* accepts
            // them.
            return new Regex(string.Format("static{0}function{0}{1}{2}{3}{4}{5}{6}", new object[] { WhitespacePattern, methodName, OptionalWhitespacePattern, OpenParenPattern, NonParenthesesPattern, CloseParenPattern, typeAnnotationPattern }));
        }
        public override string GetCodeFor(ScriptElement element)
        {
            return JScriptResources.ResourceManager.GetString(element.ToString());
        }
    }
}
