// Namespaces that files of this program import but that hold nothing they use.
namespace XiaoaiAgent.Models { }
namespace XiaoaiAgent.Config { }
namespace XiaoaiAgent.AppConfig { }
namespace XiaoaiAgent.Services.UI.Impl { }
namespace RennoRen.Component { }
