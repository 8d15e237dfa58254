/*
 * Declares a startup flow that can start, stop, refresh and reset, list item names, select one by
 * name and commit.
 */
using Fiddler;
using System.Collections.Generic;

namespace App.Settings2
{
    internal interface IStartupFlow
    {
        void Start();

        void Stop();

        void Refresh();

        void Reset();

        IEnumerable<string> ListNames();

        void SelectItem(string name);

        void Commit();
    }
}
