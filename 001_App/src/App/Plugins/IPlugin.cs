/*
 * Declares a named plugin that can be started and polled for readiness.
 */
namespace App.Plugins
{
    public interface IPlugin
    {
        string Name { get; }

        void Start();

        bool IsReady();
    }
}
