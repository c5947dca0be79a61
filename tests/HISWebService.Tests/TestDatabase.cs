/*
 * Each test instance points the static Transfer.ConnectionString at its own new SQLite file, and
 * Exec and Rows build a Transfer per call against it; test parallelization is off because that
 * setting is shared.
 */
using System;
using System.Data;
using System.IO;
using Xunit;
using ZYUtilTools;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace HISWebService.Tests
{
    /// <summary>
    /// 测试类的每个实例（即每个测试）一个新的 SQLite 库文件；Exec 放入用例要的行，Rows 读出写入的行
    /// </summary>
    public abstract class TestDatabase
    {
        protected TestDatabase()
        {
            string folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "db");
            Directory.CreateDirectory(folder);
            // The GUID gives every instance a distinct file.
            string file = Path.Combine(folder, GetType().Name + "-" + Guid.NewGuid().ToString("N") + ".db");
            Transfer.ConnectionString = "Data Source=" + file;
        }

        protected static void Exec(string sql, params object[] args)
        {
            new Transfer(false).ExecuteNonQuery(sql, args);
        }

        protected static DataRowCollection Rows(string sql, params object[] args)
        {
            // Only the first result table is read.
            return new Transfer(false).ExecuteDataSet(sql, args).Tables[0].Rows;
        }
    }
}
