/*
 * Connects account callbacks from the native account wrapper to the WPF UI. Init registers this
 * instance with AccountBusinessCLRWrapper so that the business layer can call back into it.
 */
using AISearchCLR;
using System;
using System.Reflection;
using System.Windows.Threading;
using RennoRen;
using RennoRen.Helper;
using RennoRen.Services.UI.Interface;

namespace ZalsaNo.Services.UI.Instance
{
    internal class AccountService : AccountUICLRWrapper, IBaseUIService
    {
        void IBaseUIService.Init()
        {
            AccountBusinessCLRWrapper.GetInstance().SetAccountUICLRWrapperPtr(this);
        }

        void AccountUICLRWrapper.OnLoginSuccess()
        {
            LogHelper.Info(GetType().Name, "-->" + MethodBase.GetCurrentMethod().Name + " Login Success");
            // A successful login refreshes the note switch status shown to the page.
            MainHelper.NotifyAiSearchNoteSwitchStatus();
        }

        void AccountUICLRWrapper.OnLoginFailed()
        {
            LogHelper.Info(GetType().Name, "-->" + MethodBase.GetCurrentMethod().Name+ "  main window hide");
            // Invoke blocks the calling thread until the main window has been hidden on the UI
            // thread; called from the UI thread itself, it runs directly.
            App.Current.Dispatcher.Invoke(new Action(() =>
            {
                App.Current.MainWindow.Hide();
            }));
        }
    }
}
