using System;
using System.Data.Common;
using FirebirdSql.Data.FirebirdClient;

using Npgsql;

using CYBERO.Delegates;

namespace CYBERO.Utils
{
    /// <summary>
    /// enumeration all available connection types for <see cref=" ConnectionProvider "/>
    /// </summary>
    public enum ConnectionType
    {
        /// <summary>
        /// a connection to firebird or interbase
        /// </summary>
        ctFirebird = 2,
        /// <summary>
        /// Selects PSQLProvider in CreateInstance; no enum value is 1.
        /// </summary>
        ctProstgres = 3
    }

    internal enum DbDataType
    {
        dtInteger = 1,
        dtString = 2,
        dtFloat = 3,
        dtTimestamp = 4,
        dtSmallInt = 5,
        dtBigInt = 6
    }

    /// <summary>
    /// A connection provider is a connection factory interface to some database implementation.
    /// The connection provider is used inside <see cref="DbConnector"/> and shouldn't be used from everywhere
    /// </summary>
    abstract class ConnectionProvider
    {
        /// <summary>
        /// One string is shared by every connection this provider creates; set it before
        /// CreateConnection, which assigns it to each new connection.
        /// </summary>
        protected string? connectionString = "";

        /// <summary>
        /// The base version ignores every key, and neither shown provider overrides it.
        /// </summary>
        public virtual void SetParameter(string aKey, string aValue)
        {
        }

        /// <summary>
        /// create an instance of ConnectionProvider and initialized type dependet functions
        /// just as createConnection, queryGenerator etc..
        /// </summary>
        /// <param name="aType"></param>
        public static ConnectionProvider? CreateInstance(ConnectionType aType)
        {
            // Any other value, including an integer cast to ConnectionType, yields null, so
            // callers must check the result.
            switch (aType)
            {
                case ConnectionType.ctFirebird: return new FDBProvider();
                case ConnectionType.ctProstgres: return new PSQLProvider();
                default: return null;
            }
        }

        public void SetConnectionString(string aSetting)
        {
            connectionString = aSetting;
        }

        public string? GetConnectionString()
        {
            return connectionString;
        }

        /// <summary>
        /// returns a new connection to the database
        /// </summary>
        /// <param name="aConnectionName">name (id) of connection</param>
        /// <returns>a connection to the database</returns>
        public abstract DbConnection CreateConnection(string aConnectionName);

        /// <summary>
        /// Prefix for query parameter placeholders: "?" for Firebird, "@" for Postgres.
        /// </summary>
        public abstract string ParameterChar();
        /// <summary>
        /// Returns null on success, otherwise an error message; exceptions from opening are caught
        /// and returned as text instead of thrown.
        /// </summary>
        public abstract string? Connect(DbConnection aConnection);

        /// <summary>
        /// The default returns the string unchanged; both providers keep that behaviour.
        /// </summary>
        public virtual object PrepareData(string aKey, string aValue)
        {
            return aValue;
        }

        public class SQLServerConnectionException : Exception
        {


            /// <summary>
            /// Constructor with message.
            /// </summary>
            public SQLServerConnectionException(string message)
            : base(message)
            {
            }

        }

        public class ConnectionException : Exception
        {
            /// <summary>
            /// Constructor with message.
            /// </summary>
            public ConnectionException(string message)
              : base(message)
            {
            }
        }

    }

}
