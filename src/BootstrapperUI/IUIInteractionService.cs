/*
 * Shows messages, closes the UI and exits, and runs actions on the UI thread.
 */
using System;

namespace BootstrapperUI
{
    public interface IUIInteractionService
    {
        void ShowMessageBox(string message);
        void CloseUIAndExit();
        void RunOnUIThread(Action body);
    }
}
