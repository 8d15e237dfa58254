using System.Resources;

namespace Fiddler
{
    /// <summary>
    /// The JScript.NET rule-script snippets the script editor inserts, one per ScriptElement name.
    /// </summary>
    internal static class JScriptResources
    {
        private static ResourceManager resourceMan;

        internal static ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                {
                    resourceMan = new ResourceManager("Fiddler.JScriptResources", typeof(JScriptResources).Assembly);
                }
                return resourceMan;
            }
        }
    }
}
