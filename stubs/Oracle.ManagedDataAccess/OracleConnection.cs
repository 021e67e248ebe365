// Stand-in for the Oracle client and the Oracle server: this folder replaces both on a machine
// where no Oracle server can run, and hands every call on to Npgsql and PostgreSQL. The
// connection string is an Npgsql connection string.
using System;
using System.Data;
using Npgsql;

namespace Oracle.ManagedDataAccess.Client
{
    public sealed class OracleConnection : IDisposable
    {
        internal readonly NpgsqlConnection moConnection;

        public OracleConnection(string tcConnectionstring)
        {
            moConnection = new NpgsqlConnection(tcConnectionstring);
        }

        public ConnectionState State => moConnection.State;

        public void Open()
        {
            OracleException.Run(() => { moConnection.Open(); return 0; });
        }

        public void Close()
        {
            moConnection.Close();
        }

        public void Dispose()
        {
            moConnection.Dispose();
        }

        public OracleCommand CreateCommand()
        {
            return new OracleCommand() { Connection = this };
        }

        public OracleTransaction BeginTransaction()
        {
            return new OracleTransaction(moConnection.BeginTransaction());
        }
    }

    public sealed class OracleTransaction : IDisposable
    {
        internal readonly NpgsqlTransaction moTransaction;

        internal OracleTransaction(NpgsqlTransaction toTransaction)
        {
            moTransaction = toTransaction;
        }

        public void Commit()
        {
            moTransaction.Commit();
        }

        public void Rollback()
        {
            moTransaction.Rollback();
        }

        public void Dispose()
        {
            moTransaction.Dispose();
        }
    }

    /// <summary>
    /// A database error, carrying the error code of the PostgreSQL error behind it.
    /// </summary>
    public sealed class OracleException : Exception
    {
        private OracleException(NpgsqlException toError) : base(toError.Message, toError)
        {
            ErrorCode = toError.ErrorCode;
        }

        public int ErrorCode { get; }

        internal static T Run<T>(Func<T> toCall)
        {
            try
            {
                return toCall();
            }
            catch (NpgsqlException loError)
            {
                throw new OracleException(loError);
            }
        }
    }
}
