/*
 * Picks which AppContainer prompt to show and turns the view's button events into actions. Run
 * shows the WinConfig panel only when the description is exactly "AppContainer", and the plain
 * warning otherwise. Yes opens a help link, Cancel turns the warning preference off, and WinConfig
 * launches the toolbar's WinConfig tool.
 */
using System;
using BrowserDetection;
using Fiddler;
using Notifications;

namespace App.Commands
{
	internal class AppContainerWarningPresenter : IRunnable
	{
		private readonly IDescriptionProvider service;

		private readonly IAppContainerWarningView view;

		public AppContainerWarningPresenter(IDescriptionProvider service, IAppContainerWarningView view)
		{
			this.service = service;
			this.view = view;
			this.view.YesClicked += OnYesClicked;
			this.view.CancelClicked += OnCancelClicked;
			this.view.WinConfigClicked += OnWinConfigClicked;
		}

		public void Run()
		{
			if (service.GetDescription() == "AppContainer")
			{
				view.ShowWinConfigPanel();
			}
			else
			{
				view.ShowWarning();
			}
		}

		private void OnYesClicked(object sender, EventArgs e)
		{
			Utilities.LaunchHyperlink(CONFIG.GetRedirUrl("Win8EL"));
		}

		private void OnCancelClicked(object sender, EventArgs e)
		{
			// The dialog text tells the user that Cancel disables this warning; storing false here
			// is how that happens.
			FiddlerApplication.Prefs.SetBoolPref("fiddler.proxy.WarnAboutAppContainers", prefValue: false);
		}

		private void OnWinConfigClicked(object sender, EventArgs e)
		{
			FiddlerToolbar.LaunchWinConfig(sender, e);
		}
	}
}
