using System;

namespace Notifications
{
    /// <summary>
    /// The AppContainer warning as AppContainerWarningPresenter drives it.
    /// </summary>
    internal interface IAppContainerWarningView
    {
        event EventHandler YesClicked;

        event EventHandler CancelClicked;

        event EventHandler WinConfigClicked;

        void ShowWarning();

        void ShowWinConfigPanel();
    }
}
