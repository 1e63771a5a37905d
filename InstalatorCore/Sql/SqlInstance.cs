using Microsoft.Win32;
using System;

namespace InstalatorCore.Sql
{
    /// <summary>
    /// A SQL Server instance of this machine; the default instance is named MSSQLSERVER.
    /// </summary>
    public class SqlInstance
    {
        internal SqlInstance(string instanceName, string id, RegistryView view, Version patchLevel, string edition)
        {
            InstanceName = instanceName;
            Id = id;
            View = view;
            PatchLevel = patchLevel;
            Edition = edition;
        }

        public string InstanceName { get; }

        /// <summary>
        /// The version with its updates; null when the registry gives none.
        /// </summary>
        public Version PatchLevel { get; }

        internal string Edition { get; }

        /// <summary>
        /// The registry view, and the key under it, of the instance's settings (such as MSSQL15.NAME).
        /// </summary>
        internal RegistryView View { get; }

        internal string Id { get; }

        internal string Key => SqlInstanceFactory.SqlServerKey + "\\" + Id;

        internal string TcpKey => Key + @"\MSSQLServer\SuperSocketNetLib\Tcp";
    }

    public class SqlInstanceStatus
    {
        internal SqlInstanceStatus(SqlInstance sqlInstance, CandidateStatus status)
        {
            SqlInstance = sqlInstance;
            Status = status;
        }

        public SqlInstance SqlInstance { get; }

        public CandidateStatus Status { get; }
    }

    /// <summary>
    /// How an instance meets the products' requirement: Match and RemotelyNotAccessible (other
    /// computers cannot reach it) can hold the products' databases, the others cannot.
    /// </summary>
    public enum CandidateStatus
    {
        Match,
        RemotelyNotAccessible,
        SQL_Server_Version_Is_Too_Low,
        SQL_Server_Edition_Is_Not_Supported
    }
}
