/*
 * Declares two contracts: a reporter with one show member and several hide members, each taking a
 * single process id, path, host, process name, URL fragment or MIME type, plus Refresh, and a
 * runnable with one Run.
 */
using Fiddler;


namespace App.Commands
{
    internal interface IStatusReporter
    {
        void ShowOnlyProcess(int processId);

        void HideProcess(int processId);

        void HidePath(string path);

        void HideHost(string hostName);

        void HideProcessName(string processName);

        void HideUrlContaining(string urlFragment);

        void HideMimeType(string mimeType);

        void Refresh();
    }

    internal interface IRunnable
    {
        void Run();
    }
}
