using Oracle.ManagedDataAccess.Client;
using BLL;

namespace Mtfshortfall
{
    public partial class mtfshort : BLL.BllDisposable
    {
    }
}
