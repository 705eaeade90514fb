/*
 * Holds shared program settings: message text slots, a five-slot command-type array, a default DSN
 * connection string, one-character delimiter strings, and a per-database column-name map.
 * GetPDbCol looks up a logical column name under the current PDbType and returns its quoted form,
 * or the name itself when no mapping exists. ADOKey holds three string constants.
 */
using System;
using System.Collections.Generic;
using DatabaseManager;

namespace ElviRio
{
  class global_val
  {
    public Boolean IsGtWebAccess83;
    public int nbrCmdType;
    public String[] cmdTypeArr;
    public string TextMsg456;
    public string TextMsg872;
    public string TextMsg873;
    public string TextMsg874;
    public string TextMsg875;
    public string TextMsg890;
    public string TextMsg892;
    public string TextMsg893;
    public string TextMsg894;
    public string TextMsg1561;
    public string TextMsg1569;
    public string TextMsg1571;
    public string TextMsg1576;
    public string TextMsg1588;
    public string TextMsg1661;
    public string TextMsg1669;
    public string TextMsg1671;
    public string TextMsg1737;
    public string TextMsg1999;
    public string CharFont;
    public string sqlConnectDataDefault;
    public string PrtIdf;

    public string ChrDq;
    public string ChrComma;
	public string ChrLmt;
	public string FldLmt;


	/// <summary>
	/// The default is Access, which has no entry in the map, so GetPDbCol returns names unchanged
	/// until this is set to PostgreSQL or Oracle.
	/// </summary>
	public DbType PDbType;
    private Dictionary<DbType, Dictionary<string, string>> _pdbTypeDict;

    /// <summary>
    /// For example, with PDbType set to Oracle, "TagName" gives "\"TAGNAME\"". With PostgreSQL it
    /// gives "\"TagName\"", and with Access, or for an unmapped key such as "Foo", it gives the key
    /// itself.
    /// </summary>
    public string GetPDbCol(string key)
    {
      bool find = false;
      Dictionary<string, string> dict;
      // col is set to the default value by TryGetValue when the lookup fails, so the find flag is
      // needed to fall back to key.
      string col = key;
      if (_pdbTypeDict.TryGetValue(PDbType, out dict) && dict.TryGetValue(key, out col))
      {
        find = true;
      }
      if (!find)
      {
        return key;
      }
      return col;
    }

    public global_val()
    {
      this.IsGtWebAccess83 = false;
      nbrCmdType = 0;
      cmdTypeArr = new String[5];
      sqlConnectDataDefault = "DSN=bwpdata_Access";
      // These are character codes turned into one-character strings: 34 is the double quote, 44
      // the comma, 59 the semicolon and 9 the tab.
      PrtIdf = Convert.ToString((Char)(5));
      ChrDq = Convert.ToString((Char)(34));
      ChrComma = Convert.ToString((Char)(44));
      ChrLmt = Convert.ToString((Char)(59));
      FldLmt = Convert.ToString((Char)(9));



      PDbType = DbType.DBTYPE_ACCESS;
      _pdbTypeDict = new Dictionary<DbType, Dictionary<string, string>>();
      // PostgreSQL names keep their case inside the quotes, while Oracle names are upper-cased
      // inside them, just as EscapeString does for Oracle.
      _pdbTypeDict[DbType.DBTYPE_POSTGRESQL] = new Dictionary<string, string>()
        {
          {"LogDate","\"LogDate\"" },
          {"ProjNodeId","\"ProjNodeId\"" },
          {"TagName","\"TagName\"" },
          {"LogTime","\"LogTime\"" },
          {"MaxValue","\"MaxValue\"" },
          {"MinValue","\"MinValue\"" },
          {"LastValue","\"LastValue\"" },
          {"AvgValue","\"AvgValue\"" }
        };
      _pdbTypeDict[DbType.DBTYPE_ORACLE] = new Dictionary<string, string>()
        {
          {"LogDate","\"LOGDATE\"" },
          {"ProjNodeId","\"PROJNODEID\"" },
          {"TagName","\"TAGNAME\"" },
          {"LogTime","\"LOGTIME\"" },
          {"MaxValue","\"MAXVALUE\"" },
          {"MinValue","\"MINVALUE\"" },
          {"LastValue","\"LASTVALUE\"" },
          {"AvgValue","\"AVGVALUE\"" }
        };

    }
  }

  /// <summary>
  /// Each constant's value is the same as its name.
  /// </summary>
  internal class ADOKey {
	public ADOKey()
	{
	}
	public static String BwVbText = "BwVbText";
    public static String BwCfg = "BwCfg";
    public static String BwPData = "BwPData";
  };


}
