/*
 * Keeps named, undoable filters in step between a FilterTargetSystem and the view's list of filter
 * items. Each Hide* or ShowOnlyProcess call builds a display key and skips empty input or a key
 * already present. It then applies the filter, stores a lambda that reverses it, and adds the key
 * to the view. When an item is removed in the view, the matching undo runs and the filters
 * refresh. At startup, rules read from XML are given to the filter system and then replayed
 * through these same methods, so each rule also gets a view item.
 */
using System;
using System.Collections.Generic;
using Fiddler;
using Notifications;

namespace App.Commands
{
	internal class FilterController : IDisposable, IStatusReporter
	{
		private readonly FilterTargetSystem filterTargetSystem;

		private readonly IFilterView view;

		/// <summary>
		/// The key is the view item's text and also the duplicate guard. HideHost, HidePath,
		/// HideMimeType and HideUrlContaining all build "Hide 'x'", so HidePath("a") after
		/// HideHost("a") is skipped entirely.
		/// </summary>
		private readonly IDictionary<string, Action> undoActions = new Dictionary<string, Action>();

		public FilterController(IFilterView view)
		{
			this.view = view;
			this.view.RemoveFilterClicked += OnRemoveFilterClicked;
			this.view.TitleHovered += OnTitleHovered;
			FilterNowRules filterNowRules = LoadRules();
			filterTargetSystem = new FilterTargetSystem(filterNowRules);
			ApplyRules(filterNowRules);
		}

		public void Refresh()
		{
			filterTargetSystem.Refresh();
		}

		public void ShowOnlyProcess(int processId)
		{
			// ApplyRules always passes ShowOnlyPID, so a negative stored value leaves no show-only
			// filter.
			if (processId < 0)
			{
				return;
			}
			// "!=" keeps this key apart from HideProcess's "Hide Process=" key, so both can exist
			// for one id.
			string text = string.Format("Hide Process!={0}", processId);
			if (undoActions.ContainsKey(text))
			{
				return;
			}
			filterTargetSystem.ShowOnlyProcess(processId);
			// The lambda captures processId, so the later undo clears the right id even though the
			// key is only text.
			undoActions.Add(text, () => filterTargetSystem.ClearShowOnlyProcess(processId));
			view.AddFilterItem(text);
		}

		public void HideHost(string hostName)
		{
			if (string.IsNullOrEmpty(hostName))
			{
				return;
			}
			string text = "Hide '" + hostName + "'";
			if (undoActions.ContainsKey(text))
			{
				return;
			}
			filterTargetSystem.HideHost(hostName);
			undoActions.Add(text, () => filterTargetSystem.UnhideHost(hostName));
			view.AddFilterItem(text);
		}

		public void HidePath(string path)
		{
			if (string.IsNullOrEmpty(path))
			{
				return;
			}
			string text = "Hide '" + path + "'";
			if (undoActions.ContainsKey(text))
			{
				return;
			}
			filterTargetSystem.HidePath(path);
			undoActions.Add(text, () => filterTargetSystem.UnhidePath(path));
			view.AddFilterItem(text);
		}

		public void HideProcess(int processId)
		{
			if (processId < 0)
			{
				return;
			}
			string text = string.Format("Hide Process={0}", processId);
			if (undoActions.ContainsKey(text))
			{
				return;
			}
			filterTargetSystem.HideProcess(processId);
			undoActions.Add(text, () => filterTargetSystem.UnhideProcess(processId));
			view.AddFilterItem(text);
		}

		public void HideMimeType(string mimeType)
		{
			if (string.IsNullOrEmpty(mimeType))
			{
				return;
			}
			string text = "Hide '" + mimeType + "'";
			if (undoActions.ContainsKey(text))
			{
				return;
			}
			filterTargetSystem.HideMimeType(mimeType);
			undoActions.Add(text, () => filterTargetSystem.UnhideMimeType(mimeType));
			view.AddFilterItem(text);
		}

		public void HideProcessName(string processName)
		{
			if (string.IsNullOrEmpty(processName))
			{
				return;
			}
			// The trailing '*' keeps process-name keys apart from the other "Hide '...'" keys:
			// "app" gives "Hide 'app*'".
			string text = "Hide '" + processName + "*'";
			if (undoActions.ContainsKey(text))
			{
				return;
			}
			filterTargetSystem.HideProcessName(processName);
			undoActions.Add(text, () => filterTargetSystem.UnhideProcessName(processName));
			view.AddFilterItem(text);
		}

		public void HideUrlContaining(string urlFragment)
		{
			if (string.IsNullOrEmpty(urlFragment))
			{
				return;
			}
			string text = "Hide '" + urlFragment + "'";
			if (undoActions.ContainsKey(text))
			{
				return;
			}
			filterTargetSystem.HideUrlContaining(urlFragment);
			undoActions.Add(text, () => filterTargetSystem.UnhideUrlContaining(urlFragment));
			view.AddFilterItem(text);
		}

		public void Dispose()
		{
			// Handlers are detached before the filter system is disposed, so later view events no
			// longer reach it.
			view.RemoveFilterClicked -= OnRemoveFilterClicked;
			view.TitleHovered -= OnTitleHovered;
			filterTargetSystem.Dispose();
		}

		private void OnRemoveFilterClicked(object sender, TextEventArgs e)
		{
			string text = e.Text;
			if (string.IsNullOrEmpty(text))
			{
				return;
			}
			if (!undoActions.TryGetValue(text, out var undo))
			{
				return;
			}
			// Removing the key first lets the same filter be added again later. Only removal calls
			// Refresh; adding filters does not.
			undoActions.Remove(text);
			undo();
			view.RemoveFilterItem(text);
			Refresh();
		}

		private void OnTitleHovered(object sender, EventArgs e)
		{
			// The count is read only on hover, so it can be stale between hovers.
			view.FilteredCount = filterTargetSystem.FilteredCount;
		}

		private static FilterNowRules LoadRules()
		{
			// A null read result falls back to empty rules, so the constructor still gets a rules
			// object to apply.
			return Utilities.ReadXmlFile<FilterNowRules>(CONFIG.GetPath("FilterNowRulesXmlFile")) ?? new FilterNowRules();
		}

		/// <summary>
		/// Rules are replayed in this order: paths, hosts, URL fragments, MIME types, process
		/// names, PIDs, then the show-only PID. Because of this order, a later rule whose key text
		/// matches an earlier one is dropped.
		/// </summary>
		private void ApplyRules(FilterNowRules filterNowRules)
		{
			foreach (string blockedPath in filterNowRules.BlockedPaths)
			{
				HidePath(blockedPath);
			}
			foreach (string blockedHostName in filterNowRules.BlockedHostNames)
			{
				HideHost(blockedHostName);
			}
			foreach (string urlFragment in filterNowRules.BlockedURLsContaining)
			{
				HideUrlContaining(urlFragment);
			}
			foreach (string mimeType in filterNowRules.BlockedMIMEs)
			{
				HideMimeType(mimeType);
			}
			foreach (string blockedProcessName in filterNowRules.BlockedProcessNames)
			{
				HideProcessName(blockedProcessName);
			}
			int[] blockedPIDs = filterNowRules.BlockedPIDs;
			for (int i = 0; i < blockedPIDs.Length; i++)
			{
				HideProcess(blockedPIDs[i]);
			}
			ShowOnlyProcess(filterNowRules.ShowOnlyPID);
		}
	}
}
