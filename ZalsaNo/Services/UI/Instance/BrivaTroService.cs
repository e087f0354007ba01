using AISearchCLR;
using System;
using System.Reflection;
using System.Windows.Threading;
using RennoRen;
using RennoRen.Helper;
using RennoRen.Services.UI.Interface;

namespace ZalsaNo.Services.UI.Instance
{
    internal class BrivaTroService : BrivaTroUICLRWrapper, IBaseUIService
    {
        void IBaseUIService.Init()
        {
            BrivaTroBusinessCLRWrapper.GetInstance().SetBrivaTroUICLRWrapperPtr(this);
        }

        void BrivaTroUICLRWrapper.OnLoginSuccess()
        {
            LogHelper.Info(GetType().Name, "-->" + MethodBase.GetCurrentMethod().Name + " Login Success");
            MainHelper.NotifyAiSearchNoteSwitchStatus();
        }

        void BrivaTroUICLRWrapper.OnLoginFailed()
        {
            LogHelper.Info(GetType().Name, "-->" + MethodBase.GetCurrentMethod().Name+ "  main window hide");
            App.Current.Dispatcher.Invoke(new Action(() =>
            {
                App.Current.MainWindow.Hide();
            }));
        }
    }
}
