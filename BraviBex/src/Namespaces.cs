// Namespaces that the first commit's files import and that hold nothing those files use.
namespace BraviBex.Utils { }
namespace BraviBex.Util { }
namespace BraviBex.Misc { }
namespace BraviBex.Model.Tracks { }
namespace BraviBex.FormatAAF { }
namespace BraviBex.FormatAAF.Sdk.AAFTypes { }
namespace BraviBex.FormatAAF.Sdk.AAFIface { }
namespace BraviBex.FormatAAF.AAFObjectModel { }
namespace BraviBex.Database.ProTools { }
