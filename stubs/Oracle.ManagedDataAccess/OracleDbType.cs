// Stand-in for ODP.NET's OracleDbType: the types that the library names.
namespace Oracle.ManagedDataAccess.Client
{
    public enum OracleDbType
    {
        Char = 104,
        Date = 106,
        Double = 108,
        Int32 = 112,
        Int64 = 113,
        NChar = 117,
        Varchar2 = 126
    }
}
