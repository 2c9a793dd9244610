// Stand-in for ODP.NET's OracleParameterCollection: the command's parameters in the order added.
using System;
using System.Collections.Generic;
using System.Data;

namespace Oracle.ManagedDataAccess.Client
{
    public sealed class OracleParameterCollection
    {
        internal readonly List<OracleParameter> Items = new List<OracleParameter>();

        public OracleParameter Add(OracleParameter param)
        {
            Items.Add(param);
            return param;
        }

        public OracleParameter Add(string name, object val)
        {
            return Add(new OracleParameter(name, val));
        }

        public OracleParameter Add(string name, OracleDbType dbType)
        {
            return Add(new OracleParameter(name, dbType));
        }

        public OracleParameter Add(string name, OracleDbType dbType, int size)
        {
            return Add(new OracleParameter(name, dbType) { Size = size });
        }

        public OracleParameter Add(string name, OracleDbType dbType, object val, ParameterDirection dir)
        {
            return Add(new OracleParameter(name, dbType, val, dir));
        }

        public void AddRange(Array paramArray)
        {
            foreach (OracleParameter loParameter in paramArray)
            {
                Items.Add(loParameter);
            }
        }

        public void Clear()
        {
            Items.Clear();
        }
    }
}
