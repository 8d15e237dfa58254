// The sample rules script. Rules > Customize Rules copies it to CustomRules.js in the user's Scripts
// folder and opens that copy in the script editor. Its Handlers class holds the rule functions:
// OnBeforeRequest for a request, OnBeforeResponse for a response, OnExecAction for a command.
import System;
import System.Windows.Forms;
import Fiddler;

class Handlers
{
    // A rules option; checked, 304 responses are hidden from the session list.
    public static RulesOption("Hide 304s")
    var m_Hide304s: boolean = false;

    // Set by the command "hide HOST" (OnExecAction): the sessions of that host are hidden.
    static var m_sHideHost: String = null;

    static function OnBeforeRequest(oSession: Session) {
        if ((null != m_sHideHost) && oSession.host.EndsWith(m_sHideHost)) {
            oSession["ui-hide"] = "QuickExec hide";
        }
    }

    static function OnBeforeResponse(oSession: Session) {
        if (m_Hide304s && (oSession.responseCode == 304)) {
            oSession["ui-hide"] = "Hide 304s";
        }
    }

    // Returns true when the command was handled. "hide HOST" starts hiding a host, "hide" alone stops.
    static function OnExecAction(sParams: String[]): Boolean {
        switch (sParams[0].toLowerCase()) {
            case "hide":
                m_sHideHost = (sParams.Length > 1) ? sParams[1] : null;
                return true;
            default:
                return false;
        }
    }
}
