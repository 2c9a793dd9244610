using Oracle.ManagedDataAccess.Client;

namespace Mtfshortfall
{
    public partial class mtfshort : BLL.BllDisposable
    {
    }
}
