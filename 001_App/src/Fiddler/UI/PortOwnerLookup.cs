using System;
using WindowsPlatform;

namespace Fiddler
{
    /// <summary>
    /// Who listens on a local TCP port (over WindowsPlatform.TcpPortOwnerLookup).
    /// </summary>
    internal static class PortOwnerLookup
    {
        /// <summary>
        /// The process listening on the port as "name:pid"; null when none is found.
        /// </summary>
        public static string GetPortOwners(int iPort)
        {
            string sProcessName, sError;
            int iPID;
            if (!TcpPortOwnerLookup.LookupProcessOwner(iPort, out sProcessName, out iPID, out sError) || iPID < 1)
            {
                return null;
            }
            return sProcessName + ":" + iPID;
        }
    }
}
