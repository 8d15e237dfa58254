/*
 * Declares callback shapes for before, after and failed rule compilation, the failure carrying a
 * position.
 */
using Fiddler;

namespace Fiddler
{
    public delegate void RulesAfterCompileHandler();

    public delegate void RulesBeforeCompileHandler(string sFilename);

    public delegate void RulesCompileFailedHandler(string sDescription, int iLine, int iStartColumn, int iEndColumn);
}
