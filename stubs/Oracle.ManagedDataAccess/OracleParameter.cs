// Stand-in for the Oracle client's parameters (see OracleConnection.cs): they hold the values that
// OracleCommand hands on to PostgreSQL.
using System;
using System.Collections.Generic;
using System.Data;

namespace Oracle.ManagedDataAccess.Client
{
    public enum OracleDbType
    {
        Char,
        NChar,
        Double,
        Int32
    }

    public sealed class OracleParameter : IDisposable
    {
        internal readonly string mcName;
        internal readonly OracleDbType mnType;

        public OracleParameter(string tcName, OracleDbType tnType)
        {
            mcName = tcName;
            mnType = tnType;
        }

        public OracleParameter(string tcName, OracleDbType tnType, int tnSize) : this(tcName, tnType)
        {
        }

        /// <summary>
        /// The direction and size are dropped in this stub, so an output parameter never gets a
        /// value back, unlike the Oracle client, which keeps both.
        /// </summary>
        public OracleParameter(string tcName, OracleDbType tnType, ParameterDirection tnDirection) : this(tcName, tnType)
        {
        }

        public OracleParameter(string tcName, OracleDbType tnType, int tnSize, ParameterDirection tnDirection) : this(tcName, tnType)
        {
        }

        public OracleParameter(string tcName, OracleDbType tnType, object toValue, ParameterDirection tnDirection) : this(tcName, tnType)
        {
            Value = toValue;
        }

        public object Value { get; set; }

        public void Dispose()
        {
        }
    }

    public sealed class OracleParameterCollection : List<OracleParameter>
    {
        public new OracleParameter Add(OracleParameter toParameter)
        {
            base.Add(toParameter);
            return toParameter;
        }

        public OracleParameter Add(string tcName, OracleDbType tnType)
        {
            return Add(new OracleParameter(tcName, tnType));
        }
    }
}
