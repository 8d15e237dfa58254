/*
 * Turns a named delegate into a plugin: name and action go through ArgumentChecks at construction,
 * IsReady always returns true, and Start runs the action on the caller's thread.
 */
using System;

using App.Diagnostics;

using App.Plugins;

namespace App.Settings2
{
    internal class ActionCommand : IPlugin
    {
        private readonly string name;
        private readonly Action action;

        public ActionCommand(string name, Action action)
        {
            this.name = ArgumentChecks.ArgumentNotNull(name, "name");
            this.action = ArgumentChecks.ArgumentNotNull(action, "action");
        }

        public string Name
        {
            get
            {
                return name;
            }
        }

        public bool IsReady()
        {
            return true;
        }

        public void Start()
        {
            action.Invoke();
        }
    }
}
