/*
 * Public entry point that returns the helper for a script language. It hands back the shared
 * JScript or C# helper instance and rejects any other value. Because both helpers are single
 * instances, repeated calls for the same language return the same object.
 */
#pragma warning disable 1591
using Fiddler;
using System;
using System.Windows.Forms;

namespace Fiddler
{
    public class ScriptHelperFactory
    {
        #region Singleton

        private ScriptHelperFactory() { }

        private static ScriptHelperFactory instance;
        public static ScriptHelperFactory Instance
        {
            get
            {
                if (instance == null) { instance = new ScriptHelperFactory(); }
                return instance;
            }
        }
        #endregion

        public IScriptHelper GetHelper(ScriptLanguage language)
        {
            switch (language)
            {
                case ScriptLanguage.JScript:
                    return App.Interop.JScriptScriptHelper.Instance;
                case ScriptLanguage.CSharp:
                    return App.Interop.CSharpScriptHelper.Instance;
                default:
                    // Any enum value other than JScript or CSharp ends up here.
                    throw new ArgumentException("Unknown language.");
            }
        }
    }
}
