using Fiddler;


namespace App.Commands
{
    internal interface IStatusReporter
    {
        void SetProgress(int value);

        void SetTimeout(int value);

        void ShowMessage(string text);

        void AppendLog(string text);

        void SetTitle(string text);

        void SetStatus(string text);

        void SetFooter(string text);

        void Refresh();
    }

    internal interface IRunnable
    {
        void Run();
    }
}
