using System;
using System.Text;

namespace Fiddler
{
    /// <summary>
    /// One-line descriptions of exceptions for the log.
    /// </summary>
    internal static class ExceptionText
    {
        /// <summary>
        /// "Type: message", followed by " > Type: message" for each inner exception.
        /// </summary>
        public static string Describe(Exception eX)
        {
            StringBuilder sbResult = new StringBuilder();
            for (Exception eCurrent = eX; null != eCurrent; eCurrent = eCurrent.InnerException)
            {
                if (sbResult.Length > 0) sbResult.Append(" > ");
                sbResult.AppendFormat("{0}: {1}", eCurrent.GetType().Name, eCurrent.Message);
            }
            return sbResult.ToString();
        }
    }
}
