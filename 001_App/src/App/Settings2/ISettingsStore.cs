/*
 * Declares a settings store with one startup flag, a generic keyed save and a Try-style load.
 */
using Fiddler;
using App.Commands;
using App.Network;

namespace App.Settings2
{
    internal interface ISettingsStore
    {
        bool ShowOnStartupSetting { get; set; }

        void SaveValue<T>(string key, T value);

        bool TryLoadValue<T>(string key, out T value);
    }
}
