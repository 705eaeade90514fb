/*
 * Declares the contracts shared by the data layer. IOperation is a generic create, read, update
 * and delete set in which every call names its table. The SQL contract interfaces register
 * parameters and expose a result dictionary. ISQLFactory creates provider-specific connections,
 * commands and parameters. BlockTagInfo ties a block name and a tag name to a device id.
 */
using System.Collections.Generic;
using System.Data.Common;

namespace WaCloudWhitelist
{
    /// <summary>
    /// T must be a class with a parameterless constructor. Each member takes the target table as
    /// tb, so one implementation can serve more than one table.
    /// </summary>
    public interface IOperation<T> where T : class, new()
    {
        IEnumerable<T> Get(Dictionary<string, object> args, string tb, string device);
        int GetCount(Dictionary<string, object> args, string tb);
        void Create(T item, string tb);
        void Create(T[] item, string tb);
        void Update(T item, string tb);
        void Update(T[] item, string tb);
        void Delete(T item, string tb);
        void Delete(T[] item, string tb);
    }

    /// <summary>
    /// A value type. SearchTag fills BlockName with the block tag's own name and leaves TagName
    /// empty.
    /// </summary>
    public struct BlockTagInfo
    {
        public string BlockName, TagName;
        public int DeviceID;
    }

    public interface ISQLContractHandle
    {
        void ClearData();
        int GetSqlType(string name);
        Dictionary<string, object> GetResult { get; }
    }

    public interface ISQLContractInfo
    {
        /// <summary>
        /// sqlType is a plain int, so the interface itself does not tie callers to any one
        /// provider's type enumeration.
        /// </summary>
        void AddParamInput(string name, object value, int sqlType, int sqlTypeSize = 0);
        void AddParamOutput(string name, object value, int sqlType, int sqlTypeSize = 0);
    }

    public interface ISQLFactory
    {
        DbConnection CreateConnection(string connectionString);
        DbCommand CreateCommand(string sqlScript, DbConnection connection);
        DbParameter CreateParameter(string parameterName, int dbType);
        DbParameter CreateParameter(string parameterName, int dbType, int size);

        /// <summary>
        /// Returns the query that yields the identity of the last inserted row,
        /// which differs between database engines.
        /// </summary>
        string QueryLastInsertID();
    }
}
