using System.Resources;

namespace Fiddler
{
    /// <summary>
    /// The C# rule-script snippets the script editor inserts, one per ScriptElement name.
    /// </summary>
    internal static class CSharpResources
    {
        private static ResourceManager resourceMan;

        internal static ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                {
                    resourceMan = new ResourceManager("Fiddler.CSharpResources", typeof(CSharpResources).Assembly);
                }
                return resourceMan;
            }
        }
    }
}
