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
            this.name = ArgumentChecks.smethod_0(name, "name");
            this.action = ArgumentChecks.smethod_0(action, "action");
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
