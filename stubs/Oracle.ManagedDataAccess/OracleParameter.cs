// Stand-in for ODP.NET's OracleParameter: a name, a type, a direction and a value (an array
// when the command binds arrays).
using System;
using System.Data;

namespace Oracle.ManagedDataAccess.Client
{
    public sealed class OracleParameter : IDisposable
    {
        public OracleParameter(string parameterName, object obj)
        {
            ParameterName = parameterName;
            // OracleDbType keeps its default here; ODP.NET infers it from the value's type.
            Value = obj;
        }

        public OracleParameter(string parameterName, OracleDbType oraType)
        {
            ParameterName = parameterName;
            OracleDbType = oraType;
        }

        public OracleParameter(string parameterName, OracleDbType oraType, ParameterDirection direction)
            : this(parameterName, oraType)
        {
            Direction = direction;
        }

        public OracleParameter(string parameterName, OracleDbType oraType, object obj, ParameterDirection direction)
            : this(parameterName, oraType, direction)
        {
            Value = obj;
        }

        public string ParameterName { get; set; }

        public OracleDbType OracleDbType { get; set; }

        public ParameterDirection Direction { get; set; } = ParameterDirection.Input;

        public int Size { get; set; }

        public object Value { get; set; }

        public void Dispose()
        {
        }
    }
}
