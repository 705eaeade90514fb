/*
 * Supporting code for a cloud tag whitelist web service. It provides reflection helpers that copy
 * dictionary entries and data reader columns onto object properties, table-name and schema-script
 * providers for two table sets selected by a flag, and plain holders for project/node data and
 * MQTT settings. ServerConfig reads project, node and MQTT settings from an Access configuration
 * database found through a registry path. Each lookup calls SQLCommand Init, then FetchRow with a
 * callback that fills a temporary object, which is copied to the out parameter only on success.
 * WaLogger configures log4net from a file under the web app's physical path.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using log4net;
using System.Web;
using System.Data;
using System.Data.OleDb;
using System.Diagnostics;

namespace WaCloudWhitelist
{
	/// <summary>
	/// Reflection helpers. Most property lookups ignore case and skip names that have no public
	/// instance property.
	/// </summary>
	public static class ObjectExtensions
	{
		/// <summary>
		/// Builds a new T and assigns each entry to the property whose name matches the key,
		/// ignoring case. SetValue does no conversion, so each value must already be assignable to
		/// the property type. Only properties are searched, so a target like ProjScadaInfo, which
		/// declares fields, comes back with no values set.
		/// </summary>
		public static T ToValueObject<T>(this IDictionary<string, object> source)
			where T : class, new()
		{
			var instance = new T();
			Type type = instance.GetType();


			foreach (var item in source)
			{
				var targetProperty = type.GetProperty(item.Key, BindingFlags.Public | BindingFlags.IgnoreCase | BindingFlags.Instance);
				if (targetProperty != null)
				{
					targetProperty.SetValue(instance, item.Value, null);
				}
			}
			return instance;
		}

		/// <summary>
		/// Applies the same per-key mapping as ToValueObject to each dictionary and keeps the
		/// source order. An empty source gives an empty list.
		/// </summary>
		public static List<T> ToValueObjectList<T>(this IList<Dictionary<string, object>> source)
			where T : class, new()
		{
			var result = new List<T>();
			foreach (var dic in source)
			{
				var instance = new T();
				Type type = instance.GetType();
				
				foreach (var item in dic)
				{
					var targetProperty = type.GetProperty(item.Key, BindingFlags.Public | BindingFlags.IgnoreCase | BindingFlags.Instance);
					if (targetProperty != null)
					{
						targetProperty.SetValue(instance, item.Value, null);
					}
				}

				result.Add(instance);
			}
			return result;
		}

		/// <summary>
		/// With the default flags, only public instance properties declared on the runtime type
		/// itself are read; inherited properties are left out. Property names become the keys.
		/// </summary>
		public static IDictionary<string, object> AsDictionary(this object source, BindingFlags bindingAttr = BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.Instance)
		{
			return source.GetType().GetProperties(bindingAttr).ToDictionary
			(
				propInfo => propInfo.Name,
				propInfo => propInfo.GetValue(source, null)
			);

		}
		/// <summary>
		/// Add new object to list after the objects that match the specified condition.
		/// </summary>
		/// <typeparam name="T">Type of objects in list.</typeparam>
		/// <param name="list">Objects list.</param>
		/// <param name="condition">Condition function.</param>
		/// <param name="objectToAdd">Object to add to list.</param>
		public static void AddAfterEach<T>(this List<T> list, Func<T, bool> condition, T objectToAdd)
		{
			// All matching indices are collected and sorted from highest to lowest before any
			// insert. OrderByDescending buffers the whole list on first enumeration, and inserting
			// at later positions first keeps earlier indices valid. Example: [a,b,a] with
			// condition x==a matches indices 2 and 0. Inserting after 2 appends, giving [a,b,a,n];
			// then inserting at 1 gives [a,n,b,a,n].
			var partners = list.Select((o, i) => new {Value = o, Index = i}).Where(p => condition(p.Value)).OrderByDescending(p => p.Index);
			foreach (var itemToInsert in partners)
			{
				// A match on the last element is handled by appending instead of inserting.
				if (itemToInsert.Index + 1 == list.Count)
					list.Add(objectToAdd);
				else
					list.Insert(itemToInsert.Index + 1, objectToAdd);
			}
		}



		/// <summary>
		/// This lookup is case-sensitive and takes no binding flags, unlike the IgnoreCase lookups
		/// used elsewhere in this class.
		/// </summary>
		public static bool HasProperty(this object obj, string propertyName)
		{
			return obj.GetType().GetProperty(propertyName) != null;
		}

		public static HashSet<string> GetPropertiesName(this object obj)
		{
			// Names come from TypeDescriptor, the component-model view of the object, not from
			// plain reflection. The HashSet keeps each name once.
			var props = from PropertyDescriptor prop in TypeDescriptor.GetProperties(obj)
						select prop;

			var names = new HashSet<string>();
			foreach (var prop in props)
			{
				names.Add(prop.Name);
			}
			return names;
		}

		public static object GetPropertyValue(this object obj, string propname)
		{
			// The lookup is case-sensitive. An unknown name makes GetProperty return null, so
			// GetValue then throws NullReferenceException.
			return obj.GetType().GetProperty(propname).GetValue(obj,null);
		}
		public static void SetPropertyValue(this object obj, string propname, object value)
		{

			// Unknown names are skipped silently.
			var p = obj.GetType().GetProperty(propname, BindingFlags.Public | BindingFlags.IgnoreCase | BindingFlags.Instance);
			if (p != null)
			{
				Type type = p.PropertyType;
				// The value is converted to the property type first. For example, the string "60"
				// assigned to an int property is stored as 60. A value that cannot be converted
				// makes Convert.ChangeType throw.
				p.SetValue(obj, Convert.ChangeType(value, type), null);
			}
		}

		/// <summary>
		/// Extension method for getting data reader value based on ordinal name
		/// </summary>
		/// <param name="dr"></param>
		/// <param name="name">DbDataReader value</param>
		/// <returns></returns>
		public static object GetValue(this System.Data.Common.DbDataReader dr, string name)
		{
			// GetOrdinal resolves the column name and throws IndexOutOfRangeException if no column
			// has that name.
			return dr.GetValue(dr.GetOrdinal(name));
		}
	}

	/// <summary>
	/// Returns the table names for one of two table sets. When isWisePaas is true, the WS-prefixed
	/// names are used, which match the tables built by ServerConfig's CreateWS* scripts.
	/// </summary>
	public class WhitelistTableMgt
	{
		bool _isWisePaas;
		public WhitelistTableMgt(bool isWisePaas)
		{
			_isWisePaas = isWisePaas;
		}

		public string Whitelist
		{ 
			get
			{ 
				if ( _isWisePaas ) 
					return "pWSCloudWhitelist";
				return "pCloudWhitelist";
			}
		}
		public string Event 
		{ 
			get
			{ 
				if ( _isWisePaas ) 
					return "pWSWhitelistEvent";
				return "pWhitelistEvent";
			}
		}
		public string EventTags
		{ 
			get
			{ 
				if ( _isWisePaas ) 
					return "pWSWhitelistEventTags";
				return "pWhitelistEventTags";
			}
		}
		public string EventTriggerTags
		{ 
			get
			{ 
				if ( _isWisePaas ) 
				return "pWSWhitelistEventTriggerTags";
				return "pWhitelistEventTriggerTags";
			}
		}
	}

	/// <summary>
	/// Filled by ServerConfig.TryGetProjScadaInfo. The backup fields are set only by the overload
	/// that looks up the node by name, and only when the node has a backup id greater than zero.
	/// ToString leaves out BackupAccRight.
	/// </summary>
	public class ProjScadaInfo
	{
		public string ProjName;
		public string ScadaName;
		public int ProjID;
		public int ScadaID;
		public string ScadaDesc;
		public int BackupNodeId;
		public string BackupNodeName;
		public int BackupAccRight;

		public override string ToString()
		{
			return string.Format("ProjName:{0} ScadaName:{1} ProjID:{2} ScadaID:{3} ScadaDesc:{4} BackupNodeId: {5} BackupNodeName: {6}", ProjName, ScadaName, ProjID, ScadaID, ScadaDesc, BackupNodeId, BackupNodeName);
		}
	}
	/// <summary>
	/// 雲端通訊參數
	/// </summary>
	public class WAMQTTConnection
	{
		/// <summary>
		/// TryGetMQTTConnectionSettings matches property names exactly against pSystem Key values,
		/// case-sensitively. ProjIdbw and ProjNodeIdbw are filled from the pivot query's grouping
		/// columns.
		/// </summary>
		public int ProjIdbw
		{
			get;
			set;
		}

		public int ProjNodeIdbw
		{
			get;
			set;
		}

		public string CLOUD_ENABLE
		{
			get;
			set;
		}
		public string CLOUD_PROJECT_NAME
		{
			get;
			set;
		}
		public string CLOUD_SCADA_NAME
		{
			get;
			set;
		}
		public string CLOUD_PRIMARY_DEVICE_ID
		{
			get;
			set;
		}
		public string CLOUD_BACKUP_DEVICE_ID
		{
			get;
			set;
		}

		public string CLOUD_BROKER_IP
		{
			get;
			set;
		}

		/// <summary>
		/// The initializer value is kept whenever pSystem has no CLOUD_BROKER_PORT row for the
		/// node, because the pivot then has no column for that key.
		/// </summary>
		public string CLOUD_BROKER_PORT
		{
			get;
			set;
		} = "1883";

		public string CLOUD_SSL_TLS
		{
			get;
			set;
		}
		public string CLOUD_USER_NAME
		{
			get;
			set;
		}
		public string CLOUD_PASSWORD
		{
			get;
			set;
		}
		/// <summary>
		/// Loaded holding the stored encrypted text. TryGetWebAccessMQTTConnectionSettings then
		/// replaces it with the decrypted value, or with CLOUD_PASSWORD when no encrypted value was
		/// read.
		/// </summary>
		public string CLOUD_PASSWORD_ENCRYPT
		{
			get;
			set;
		}
		public string CLOUD_DATA_PUBLISH_INTERVAL
		{
			get;
			set;
		}
		public string CLOUD_TCP
		{
			get;
			set;
		} = "1";

		/// <summary>
		/// Filled by matching this exact name against the stored key, so renaming the property
		/// stops it from being set.
		/// </summary>
		public string CLOUD_DATA_CHNAGE_ENABLE
		{
			get;
			set;
		}

		public string CLOUD_KEEP_ALIVE
		{
			get;
			set;
		} = "60";

		public string CLOUD_DATAON_ENABLE
		{
			get;
			set;
		}
	}

	/// <summary>
	/// WISE Cloud Publish通訊參數 參考webaccessdcs
	/// </summary>
	public class WISEMQTTConnection
	{
		/// <summary>
		/// Filled the same way as WAMQTTConnection, but from keys matching WPCLOUD_%. The
		/// initializers below stay in effect for any key missing from pSystem.
		/// </summary>
		public int ProjIdbw
		{
			get;
			set;
		}

		public int ProjNodeIdbw
		{
			get;
			set;
		}

		public string WPCLOUD_ENABLE
		{
			get;
			set;
		}
		public string WPCLOUD_PRIMARY_SCADA_ID
		{
			get;
			set;
		}
		public string WPCLOUD_BACKUP_SCADA_ID
		{
			get;
			set;
		}
		public string WPCLOUD_KEEP_ALIVE
		{
			get;
			set;
		} = "60";

		public string WPCLOUD_DATA_PUBLISH_INTERVAL
		{
			get;
			set;
		} = "1";
		public string WPCLOUD_DATA_CHNAGE_ENABLE
		{
			get;
			set;
		}

		public string WPCLOUD_CREDENTIAL_KEY
		{
			get;
			set;
		} = "";

		public string WPCLOUD_DCCS_API_URL
		{
			get;
			set;
		} = "";
	}

	public class ServerConfig : Singleton<ServerConfig>
	{
		/// <summary>
		/// Fixed key strings; GetTagNamesDeviceKey combines the ids, e.g. pid 3 and nid 7 give
		/// "WW_TagNamesDevice3_7".
		/// </summary>
		public static string UsrIdKey { get { return "WaCloudWhitelist_UsrIdKey"; } }
		public static string PwKey { get { return "WaCloudWhitelist_PwKey"; } }

		public static string GetTagNamesDeviceKey(int pid, int nid)
		{
			return "WW_TagNamesDevice" + pid + "_" + nid;
		}

        /// <summary>
        /// The two create-table arrays are built once per instance and cached. The event table
        /// arrays are rebuilt on every read.
        /// </summary>
        private string[]	_createWhitelistSqls = null;
        private string[]	_createWSWhitelistSqls = null;
        private string	_addResourceType = null;


        public ServerConfig()
		{
		}

		public string SigninPage
		{
			get
			{
				return "/broadweb/user/signinonly.asp";

			}
		}

		public string[] CreateWSWhitelistSqls
		{
			get
			{
				if (_createWSWhitelistSqls == null)
				{
					// Jet SQL. The table must exist before its indexes, so the order matters. WITH
					// PRIMARY makes (ProjNodeIdbw, TagName) the primary key, so the same tag name
					// cannot appear twice for one node.
					_createWSWhitelistSqls = new string[] {
                        "Create table pWSCloudWhitelist(ProjNodeIdbw integer not null, TagName varChar(32) not null, ProjIdbw integer not null, Deadband double not null, BeUploadCloud YESNO not null, TagType integer not null, TagTypeWA varChar(32) not null, DeviceIdbw integer not null, ComportIdbw integer not null, CloudDataLog YESNO not null,ArraySize integer not null , DeviceName varChar(50), ScanType integer not null)",
                        "CREATE INDEX Idx_pWSCloudWhitelist ON pWSCloudWhitelist(ProjNodeIdbw, TagName) WITH PRIMARY",
                        "CREATE INDEX Idx_pWSCloudWhitelist2 ON pWSCloudWhitelist(ProjIdbw)"
					};
				}
				return _createWSWhitelistSqls;
			}
		}
		public string[] CreateWhitelistSqls
		{
			get
			{
				if (_createWhitelistSqls == null)
				{
					// Same columns and keys as the WS script, under the other table name.
					_createWhitelistSqls = new string[] {
						"Create table pCloudWhitelist(ProjNodeIdbw integer not null, TagName varChar(32) not null, ProjIdbw integer not null, Deadband double not null, BeUploadCloud YESNO not null, TagType integer not null, TagTypeWA varChar(32) not null, DeviceIdbw integer not null, ComportIdbw integer not null, CloudDataLog YESNO not null,ArraySize integer not null, DeviceName varChar(50), ScanType integer not null )",
						"CREATE INDEX Idx_pCloudWhitelist ON pCloudWhitelist(ProjNodeIdbw, TagName) WITH PRIMARY",
						"CREATE INDEX Idx_pCloudWhitelist2 ON pCloudWhitelist(ProjIdbw)"
					};
				}
				return _createWhitelistSqls;
			}
		}

		public string[] CreateWSWhitelistEventTbl
		{
			get
			{
				// EventId is generated by AUTOINCREMENT. The primary key covers (ProjNodeIdbw,
				// EventId, EventName), and separate indexes support lookups by project and by
				// event name.
				return new string[] {
					"Create table pWSWhitelistEvent(ProjIdbw integer not null, ProjNodeIdbw integer not null, EventId AUTOINCREMENT, EventName varChar(32) not null, Descript varChar(64) not null, EventType varChar(32) not null)",
					"CREATE INDEX Idx_pWSWhitelistEvent ON pWSWhitelistEvent(ProjNodeIdbw, EventId, EventName) WITH PRIMARY",
					"CREATE INDEX Idx_pWSWhitelistEvent2 ON pWSWhitelistEvent(ProjIdbw)",
					"CREATE INDEX Idx_pWSWhitelistEvent3 ON pWSWhitelistEvent(EventName)"
				};
			}
		}

		public string[] CreateWSWhitelistEventTriggerTbl
		{
			get
			{
				// The primary key allows each tag only once per event on a node.
				return new string[] {
					"Create table pWSWhitelistEventTriggerTags(ProjIdbw integer not null, ProjNodeIdbw integer not null, EventId integer not null, TagName varChar(32) not null)",
					"CREATE INDEX Idx_pWSWhitelistEventTriggerTags ON pWSWhitelistEventTriggerTags(ProjNodeIdbw, EventId, TagName) WITH PRIMARY"
				};
			}
		}

		public string[] CreateWSWhitelistEventTagsTbl
		{
			get
			{
				return new string[] {
					"Create table pWSWhitelistEventTags(ProjIdbw integer not null, ProjNodeIdbw integer not null, EventId integer not null, TagName varChar(32) not null)",
					"CREATE INDEX Idx_pWSWhitelistEventTags ON pWSWhitelistEventTags(ProjNodeIdbw, EventId, TagName) WITH PRIMARY"
				};
			}
		}


		public string AddResuouceToDB
		{
			get
			{
				// The getter reassigns the field on every read. Only pCloudWhitelist is altered,
				// not the WS table.
				_addResourceType = "ALTER TABLE pCloudWhitelist  ADD ResourceType integer";
				return _addResourceType;
			}
		}

        public bool TryGetProjScadaInfo(int pid, int nid, out ProjScadaInfo info)
		{
			// Init runs on every call with a connection string built from the registry-derived
			// bwCfgMdb path, before any FetchRow.
			SQLCommand<OleSQLFactory>.Instance.Init("Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + bwCfgMdb);


			info = new ProjScadaInfo();
			bool success = false;
			ProjScadaInfo tmpInfo = new ProjScadaInfo();
			// Joins pProject and pNode so that one row carries both the project name and the node
			// name for the given ids.
			string sql = "select p.ProjName,n.NodeName,p.ProjIdbw,n.ProjNodeIdbw,n.NodeDesc from pProject p, pNode n where p.ProjIdbw=" + pid + " and n.ProjNodeIdbw=" + nid + " and n.ProjIdbw=p.ProjIdbw";
			// The callback reads only the first row. The captured tmpInfo and success are checked
			// after FetchRow returns.
			SQLCommand<OleSQLFactory>.Instance.FetchRow(sql,
				dr =>
				{

					if (dr.HasRows && dr.Read())
					{
						tmpInfo.ProjName = Convert.ToString(dr.GetValue(0));
						tmpInfo.ScadaName = Convert.ToString(dr.GetValue(1));
						tmpInfo.ProjID = Convert.ToInt32(dr.GetValue(2));
						tmpInfo.ScadaID = Convert.ToInt32(dr.GetValue(3));
						tmpInfo.ScadaDesc = Convert.ToString(dr.GetValue(4));

						success = true;
					}
					else
					{
						WaLogger.Instance.Error("[ServerConfig.ProjScadaInfo] Cannot get ProjScadaInfo from SQL. sql="+sql);
					}

				});	
			if (success)
			{
				// On failure, info stays a freshly constructed ProjScadaInfo rather than null.
				info = tmpInfo;
			}
			else
			{
				WaLogger.Instance.Error("[ServerConfig.ProjScadaInfo] Cannot get ProjScadaInfo from SQL. sql=" + sql);

			}

			return success;
		}

		// 取得專案資訊，增加取得備援scada相關設定
		public bool TryGetProjScadaInfo(int projID, string projName, string scadaName, out ProjScadaInfo info)
		{
			SQLCommand<OleSQLFactory>.Instance.Init("Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + bwCfgMdb);

			info = new ProjScadaInfo();
			bool success = false;
			ProjScadaInfo tmpInfo = new ProjScadaInfo();
			// Single quotes are doubled for the SQL literal; for example, A'B is written as
			// 'A''B'.
			string safeScadaName = scadaName == null ? null : scadaName.Replace("'", "''");
			// ReservedInt1 is read as the backup node id. projName is not queried; it is copied
			// into the result as given.
			string script = "Select Top 1 ProjIdbw AS ProjID, ProjNodeIdbw AS ScadaID, NodeDesc, ReservedInt1 as BackupNodeId " +
							"From pNode Where ProjIdbw=" + projID + " And NodeName='" + safeScadaName + "';";

			SQLCommand<OleSQLFactory>.Instance.FetchRow(script,
				dr =>
				{
					if (dr.HasRows && dr.Read())
					{
						tmpInfo.ProjName = projName;
						tmpInfo.ScadaName = scadaName;
						tmpInfo.ProjID = Convert.ToInt32(dr.GetValue(0));
						tmpInfo.ScadaID = Convert.ToInt32(dr.GetValue(1));
						tmpInfo.ScadaDesc = Convert.ToString(dr.GetValue(2));
						tmpInfo.BackupNodeId = Convert.ToInt32(dr.GetValue(3));

						// Only a positive id triggers the backup lookup. It runs nested inside
						// this callback, so ProjName and BackupNodeId are already set when it
						// starts.
						if (tmpInfo.BackupNodeId > 0)
						{
							var scriptBackupNode = "Select Top 1 NodeName as BackupNodeName, `Address`, `ReservedText1`, `PortNbr1`, `NodeTimeOut`, `AccessSecurityCode` " +
							"From pNode Where ProjIdbw=" + projID + " And ProjNodeIdbw=" + tmpInfo.BackupNodeId + ";";

							SQLCommand<OleSQLFactory>.Instance.FetchRow(scriptBackupNode,
								backupDr =>
								{
									if (backupDr.HasRows && backupDr.Read())
									{
										tmpInfo.BackupNodeName = Convert.ToString(backupDr.GetValue(0));
										string address = Convert.ToString(backupDr.GetValue(1));
										string address2 = Convert.ToString(backupDr.GetValue(2));
										int port = Convert.ToInt32(backupDr.GetValue(3));
										int timeout = Convert.ToInt32(backupDr.GetValue(4));
										string accessSecurityCode = Convert.ToString(backupDr.GetValue(5));

										// ReservedText1 is appended to Address with no separator,
										// and only when it is non-empty.
										string scadaAddress = string.IsNullOrEmpty(address2) ? address : string.Format("{0}{1}", address, address2);
										CWebdobj webDbObj = new CWebdobj();
										// The access security code is trimmed before being passed
										// along with the node address, port and timeout.
										tmpInfo.BackupAccRight = webDbObj.CanAccessNode(tmpInfo.ProjName, tmpInfo.BackupNodeName, scadaAddress, port, timeout, accessSecurityCode.Trim());
									}
									else
									{
										WaLogger.Instance.Error("[ServerConfig.ProjScadaInfo] Cannot get ProjScadaInfo from SQL. sql=" + script);
									}
								});
						}

						// Success depends only on the primary node row. A failed backup lookup
						// leaves BackupNodeName null and BackupAccRight 0, and the method still
						// returns true.
						success = true;
					}
					else
					{
						WaLogger.Instance.Error("[ServerConfig.ProjScadaInfo] Cannot get ProjScadaInfo from SQL. sql=" + script);
					}

				});
			if (success)
			{
				info = tmpInfo;
			}
			else
			{
				WaLogger.Instance.Error("[ServerConfig.ProjScadaInfo] Cannot get ProjScadaInfo from SQL. sql=" + script);

			}

			return success;
		}

		/// <summary>
		/// 取得WISE cloud mqtt 連線設定
		/// </summary>
		/// <param name="projIdbw"></param>
		/// <param name="projNodeIdbw"></param>
		/// <param name="info"></param>
		/// <returns></returns>
		public bool TryGetWISEMQTTConnectionSettings(int projIdbw, int projNodeIdbw, out WISEMQTTConnection info)
		{
			return TryGetMQTTConnectionSettings(projIdbw, projNodeIdbw, true, out info);
		}

		/// <summary>
		/// 取得WA cloud mqtt 連線設定
		/// </summary>
		/// <param name="projIdbw"></param>
		/// <param name="projNodeIdbw"></param>
		/// <param name="info"></param>
		/// <returns></returns>
		public bool TryGetWebAccessMQTTConnectionSettings(int projIdbw, int projNodeIdbw, out WAMQTTConnection info)
		{
			// res is returned unchanged. On failure, info is default-constructed, so both password
			// properties are null and neither branch below runs.
			var res = TryGetMQTTConnectionSettings(projIdbw, projNodeIdbw, false, out info);
			// 解密密碼
			CWebdobj webDbObj = new CWebdobj();
			if (info.CLOUD_PASSWORD_ENCRYPT != null)
			{
				// The value at index 1 of the decrypt result becomes the password. Callers read
				// CLOUD_PASSWORD_ENCRYPT in both branches.
				var passwordDecrypt = webDbObj.BlowfishDecrypt(info.CLOUD_PASSWORD_ENCRYPT).GetValue(1).ToString();
				info.CLOUD_PASSWORD_ENCRYPT = passwordDecrypt;
			}
			else if (info.CLOUD_PASSWORD != null)
			{
				info.CLOUD_PASSWORD_ENCRYPT = info.CLOUD_PASSWORD;
			}
			return res;
		}
		private bool TryGetMQTTConnectionSettings<T>(int projIdbw, int projNodeIdbw, bool isWISE, out T info) where T: new()
		{
			// The LIKE pattern limits the pivot to one family of keys, so WA and WISE settings are
			// read separately.
			var keyPattern = isWISE ? "WPCLOUD_%" : "CLOUD_%";
			SQLCommand<OleSQLFactory>.Instance.Init("Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + bwCfgMdb);


			info = new T();
			bool success = false;
			T tmpInfo = new T();
			// Jet crosstab query: PIVOT turns each matching Key row into a column named after the
			// key, holding FIRST(Value). For example, rows (CLOUD_TCP,"1") and
			// (CLOUD_KEEP_ALIVE,"30") give one row with columns ProjIdbw, ProjNodeIdbw,
			// CLOUD_KEEP_ALIVE and CLOUD_TCP.
			string script = string.Format(@"
                TRANSFORM FIRST([Value])
                SELECT ProjIdbw, ProjNodeIdbw
                FROM pSystem
                WHERE ProjIdbw = {0}
                    AND ProjNodeIdbw = {1}
                    AND [Key] like '{2}'
                GROUP BY ProjIdbw, ProjNodeIdbw
                PIVOT[Key]
            ", projIdbw, projNodeIdbw, keyPattern);

			SQLCommand<OleSQLFactory>.Instance.FetchRow(script,
				dr =>
				{
					if (dr.HasRows && dr.Read())
					{
						for (int i = 0; i < dr.FieldCount; i++)
						{
							string fieldName = dr.GetName(i);
							object fieldValue = dr.GetValue(i);
							// Column names are matched case-sensitively to public properties of T.
							// Columns without a matching property are ignored.
							var p = tmpInfo.GetType().GetProperty(fieldName);
							if (p != null)
							{
								if (p.PropertyType == typeof(string))
								{
									// String values are trimmed. Other property types receive the
									// raw reader value without conversion.
									p.SetValue(tmpInfo, fieldValue.ToString().Trim(), null);
								}
								else
								{

									p.SetValue(tmpInfo, fieldValue, null);
								}
							}
						}

						success = true;
					}
					else
					{
						WaLogger.Instance.Error("[ServerConfig.WAMQTTConnection] Cannot get WAMQTTConnection from SQL. sql=" + script);
					}

				});
			if (success)
			{
				info = tmpInfo;
			}
			else
			{
				WaLogger.Instance.Error("[ServerConfig.WAMQTTConnection] Cannot get WAMQTTConnection from SQL. sql=" + script);

			}

			return success;
		}

		public string WaConfigIniPath
		{
			get
			{
				// Path of the kernel backup file under the install directory.
				return WaPath + @"\$kernel.bak";
			}
		}

		/// <summary>
		/// WebAccessProInstallDir，WebAccess安裝路徑
		/// </summary>
		public string WaPath
		{
			get
			{
				// Registry.GetValue returns "" when the value is missing, and null when the key
				// itself is absent. The registry is read again on every access, as are the paths
				// built from it.
				return (string)Microsoft.Win32.Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\BroadWinExe", "Path", "");
			}
		}

		public string bwCfgMdb
		{
			get
			{
				return WaPath + @"\config\bwCfg.mdb";
			}
		}


		/// <summary>
		/// 當前執行目錄
		/// </summary>
		public string PhysicalPath
		{
			get
			{
				return System.Web.Hosting.HostingEnvironment.MapPath("~");
			}
		}


		public bool VisibleFuncEventGroup()
		{
			// Returns true only when bwserver.ini exists and its [wisepaas] groupsend value is
			// "1". A missing file or key gives false.
			var fileName = WaPath + @"\bwserver.ini";
			var fileInfo = new FileInfo(fileName);
			if (fileInfo.Exists)
			{
				IniFile iniFile = new IniFile(fileName);
				return "1" == iniFile.getKeyValue("wisepaas", "groupsend", "0");
			}
			return false;
		}
	}




	/// <summary>
	/// Creates T lazily on the first Instance read. Each closed generic type has its own static
	/// field, so Singleton&lt;ServerConfig&gt; and Singleton&lt;WaLogger&gt; hold separate objects.
	/// </summary>
	public class Singleton<T> where T : class, new()
	{
		private static T _instance = null;
		public static T Instance
		{
			get
			{
				if (_instance == null)
					_instance = new T();
				return _instance;
			}
		}
	}
	public class WaLogger : Singleton<WaLogger>
	{
		private static ILog _log;

		public WaLogger()
		{
			// Runs once, on the first WaLogger.Instance read. Loading bin\log4net.config from
			// ServerConfig.PhysicalPath also creates the ServerConfig singleton if it does not
			// exist yet.
			_log = LogManager.GetLogger(typeof(WaLogger));
			log4net.Config.XmlConfigurator.Configure(new FileInfo(ServerConfig.Instance.PhysicalPath + @"\bin\log4net.config"));
		}
		public void Debug(string str)
		{
			_log.Debug(str);
		}
		public void Info(string str)
		{
			_log.Info(str);
		}
		public void Warn(string str)
		{
			_log.Warn(str);
		}
		public void Error(string str)
		{
			_log.Error(str);
		}
		public void Fatal(string str)
		{
			_log.Fatal(str);
		}
	}

	public class WaMessage
	{
		public string getMsg(short msgID)
		{
			try
			{
				// A COM object is created on every call and GetTextMsg is bound at run time
				// through dynamic.
				Type aspMsgType = Type.GetTypeFromCLSID(new Guid("5484805F-03B3-4837-8C70-BD2705605CE4"));
                dynamic aspmsg = Activator.CreateInstance(aspMsgType);
				return aspmsg.GetTextMsg(msgID);
			}
			catch (Exception)
			{
				// Any failure, such as an unregistered class or a call error, falls back to the
				// id's digits; for example, 1203 gives "1203".
				return msgID.ToString();
			}
		}

	}


}
