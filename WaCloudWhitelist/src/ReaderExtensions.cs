/*
 * Extension methods that read a DbDataReader column by name instead of by ordinal, giving a type
 * default (0, false, "", or the default DateTime or TimeSpan) when the column is DB null. Each one
 * resolves the ordinal with GetOrdinal, checks IsDBNull, then calls the reader's typed getter. The
 * string parameter keeps them apart from the reader's own ordinal-based getters of the same names.
 */
using System;
using System.Data.Common;
using System.Text;

namespace WaCloudWhitelist
{
    public static class ReaderExtensions
    {
        public static byte GetByte(
            this DbDataReader reader,
            string name)
        {
            var index = reader.GetOrdinal(name);
            if (!reader.IsDBNull(index))
            {
                return reader.GetByte(index);
            }
            return 0;
        }

        public static Boolean GetBoolean(
            this DbDataReader reader,
            string name)
        {
            var index = reader.GetOrdinal(name);
            // The && short-circuits, so a null column gives false without calling GetBoolean.
            return !reader.IsDBNull(index) && reader.GetBoolean(index);
        }

        public static String GetString(
            this DbDataReader reader,
            string name)
        {
            var index = reader.GetOrdinal(name);
            if (!reader.IsDBNull(index))
            {
                return reader.GetString(index);
            }
            // Callers get "" for a null column, never null.
            return "";
        }

        public static UInt32 GetUInt32(
            this DbDataReader reader,
            string name)
        {
            var index = reader.GetOrdinal(name);
            if (!reader.IsDBNull(index))
            {
                // The column is read as a signed Int32 and cast; in an unchecked context, -1
                // becomes 4294967295.
                return (UInt32)reader.GetInt32(index);
            }
            return 0;
        }

        public static UInt64 GetUInt64(
            this DbDataReader reader,
            string name)
        {
            var index = reader.GetOrdinal(name);
            if (!reader.IsDBNull(index))
            {
                // Read as Int64 and cast; in an unchecked context a negative value wraps the same
                // way, so -1 becomes UInt64.MaxValue.
                return (UInt64)reader.GetInt64(index);
            }
            return 0;
        }

        public static Int32 GetInt32(
            this DbDataReader reader,
            string name)
        {
            var index = reader.GetOrdinal(name);
            if (!reader.IsDBNull(index))
            {
                return reader.GetInt32(index);
            }
            return 0;
        }

        public static Int64 GetInt64(
            this DbDataReader reader,
            string name)
        {
            var index = reader.GetOrdinal(name);
            if (!reader.IsDBNull(index))
            {
                return reader.GetInt64(index);
            }
            return 0;
        }

        public static DateTime GetDateTime(
            this DbDataReader reader,
            string name)
        {
            var index = reader.GetOrdinal(name);
            if (!reader.IsDBNull(index))
            {
                return reader.GetDateTime(index);
            }
            return default(DateTime);
        }

        public static TimeSpan GetTimeSpan(
            this DbDataReader reader,
            string name)
        {
            var index = reader.GetOrdinal(name);
            if (reader.IsDBNull(index))
            {
                return default(TimeSpan);
            }
            // Unlike the other getters, this one reads the boxed value and checks its runtime
            // type, so any non-TimeSpan column type, such as a DateTime, throws an Exception that
            // includes the value's text.
            var obj = reader.GetValue(index);
            if (obj is TimeSpan)
            {
                return (TimeSpan)obj;
            }
            throw new Exception("unknow data type. " +
                $"data.str = {obj.ToString()}");
        }
    }
}
