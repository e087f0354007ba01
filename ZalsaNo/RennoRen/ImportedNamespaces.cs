// Namespaces and static classes that files of this program import but that hold nothing they use.
namespace RennoRen.Models { }
namespace RennoRen.Config { }
namespace RennoRen.Dao { }
namespace RennoRen.Services.UI.Base { }
namespace RennoRen.WebJSCommandsRouter { }
namespace ZalsaNo.Utils { }
namespace AISearchBar.Helper { }

namespace RennoRen.Ctrl
{
    internal static class CtrlHelper
    {
    }
}

namespace RennoRen.Services.Business.Instance
{
    internal static class GlobalEmitService
    {
    }
}
