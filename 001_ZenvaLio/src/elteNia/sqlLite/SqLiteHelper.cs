/*
 * Builds SQL text from table and column names and runs it on one connection opened in the
 * constructor. Inserts and updates bind values as @p0, @p1 and so on through ExecuteNonQuery. The
 * WHERE clauses for reads and deletes are built by Where from value text the caller writes. Reads
 * return an open reader.
 */
using System;
using System.Data.SQLite;

namespace elteNia.sqlLite
{
    /// <summary>
    /// SQLite 数据库操作。
    /// 条件值（ReadTable、ReadTableOr、DeleteValuesAND）由调用方写成 SQL 文本（字符串自带引号），
    /// 插入和更新的值作为参数传入（null 写为空串）。
    /// </summary>
    public class SqLiteHelper
    {
        private SQLiteConnection dbConnection;

        /// <summary>
        /// 打开数据库，文件不存在时新建
        /// </summary>
        /// <param name="dbFile">数据库文件</param>
        public SqLiteHelper(string dbFile)
        {
            // The connection stays open for this object's lifetime, and every command below runs
            // on it.
            dbConnection = new SQLiteConnection("Data Source=" + dbFile);
            dbConnection.Open();
        }

        /// <summary>
        /// 创建表（已存在则不动）
        /// </summary>
        public int CreateTable(string tableName, string[] colNames, string[] colTypes)
        {
            // colNames and colTypes pair by index and must be non-empty. For example,
            // {"id","name"} with {"TEXT","TEXT"} gives "CREATE TABLE IF NOT EXISTS t ( id TEXT,
            // name TEXT )".
            string queryString = "CREATE TABLE IF NOT EXISTS " + tableName + " ( " + colNames[0] + " " + colTypes[0];
            for (int i = 1; i < colNames.Length; i++)
            {
                queryString += ", " + colNames[i] + " " + colTypes[i];
            }
            queryString += " )";
            return ExecuteNonQuery(queryString, null);
        }

        /// <summary>
        /// 插入一行，按列的顺序
        /// </summary>
        public int InsertValues(string tableName, string[] values)
        {
            // Values go in table-column order with one placeholder each; three values give "VALUES
            // (@p0, @p1, @p2 )".
            string queryString = "INSERT INTO " + tableName + " VALUES (@p0";
            for (int i = 1; i < values.Length; i++)
            {
                queryString += ", @p" + i;
            }
            queryString += " )";
            return ExecuteNonQuery(queryString, values);
        }

        /// <summary>
        /// 更新 key operation value 的行
        /// </summary>
        public int UpdateValues(string tableName, string[] colNames, string[] colValues, string key, string value, string operation)
        {
            // Setters use @p0 to @p(n-1) and the key value uses @pn, so colValues must match
            // colNames in length. For example, {a,b} with key id and "=" gives "SET a = @p0, b =
            // @p1 WHERE id = @p2".
            string queryString = "UPDATE " + tableName + " SET " + colNames[0] + " = @p0";
            for (int i = 1; i < colNames.Length; i++)
            {
                queryString += ", " + colNames[i] + " = @p" + i;
            }
            queryString += " WHERE " + key + " " + operation + " @p" + colNames.Length;
            // The key value goes last so that its index matches the @pn in the WHERE clause.
            string[] values = new string[colValues.Length + 1];
            colValues.CopyTo(values, 0);
            values[colValues.Length] = value;
            return ExecuteNonQuery(queryString, values);
        }

        /// <summary>
        /// 删除同时满足所有条件的行
        /// </summary>
        public int DeleteValuesAND(string tableName, string[] colNames, string[] colValues, string[] operations)
        {
            string queryString = "DELETE FROM " + tableName + " WHERE " + Where(colNames, operations, colValues, " AND ");
            return ExecuteNonQuery(queryString, null);
        }

        /// <summary>
        /// 查询同时满足所有条件的行
        /// </summary>
        public SQLiteDataReader ReadTable(string tableName, string[] items, string[] colNames, string[] operations, string[] colValues, string other = null)
        {
            // other is appended after the conditions as written; a null other adds only a trailing
            // space.
            return ExecuteQuery("SELECT " + string.Join(", ", items) + " FROM " + tableName + " WHERE " + Where(colNames, operations, colValues, " AND ") + " " + other);
        }

        /// <summary>
        /// 查询满足任一条件的行
        /// </summary>
        public SQLiteDataReader ReadTableOr(string tableName, string[] items, string[] colNames, string[] operations, string[] colValues, string other)
        {
            return ExecuteQuery("SELECT " + string.Join(", ", items) + " FROM " + tableName + " WHERE " + Where(colNames, operations, colValues, " OR ") + " " + other);
        }

        private static string Where(string[] colNames, string[] operations, string[] colValues, string join)
        {
            // Joins name, operator and value text by index. For example, {"a","b"}, {"=","<"} and
            // {"'x'","3"} joined with " AND " give "a = 'x' AND b < 3". An empty colNames throws.
            string where = colNames[0] + " " + operations[0] + " " + colValues[0];
            for (int i = 1; i < colNames.Length; i++)
            {
                where += join + colNames[i] + " " + operations[i] + " " + colValues[i];
            }
            return where;
        }

        private SQLiteDataReader ExecuteQuery(string queryString)
        {
            SQLiteCommand dbCommand = dbConnection.CreateCommand();
            dbCommand.CommandText = queryString;
            // The command is not disposed here; the caller owns the returned reader and should
            // close it.
            return dbCommand.ExecuteReader();
        }

        private int ExecuteNonQuery(string queryString, string[] values)
        {
            using (SQLiteCommand dbCommand = dbConnection.CreateCommand())
            {
                dbCommand.CommandText = queryString;
                for (int i = 0; values != null && i < values.Length; i++)
                {
                    // Null is bound as an empty string, so these methods never write NULL.
                    dbCommand.Parameters.AddWithValue("@p" + i, values[i] ?? "");
                }
                return dbCommand.ExecuteNonQuery();
            }
        }
    }
}
