/*
 * Runs SQL against SQLite through one lazily opened connection per thread, reopened whenever the
 * process-wide connection string changes. The first open of each connection string in the process
 * also runs an embedded schema script. Each instance opens its own uniquely named savepoint just
 * before its first write. ExecuteAll then releases that savepoint or rolls it back, depending on
 * LastOperationSuccess. A per-thread counter of unreleased savepoints lets RollbackAbandoned
 * discard whatever a call left open.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.IO;
using System.Threading;
using Mono.Data.Sqlite;

namespace ZYUtilTools
{
    /// <summary>
    /// 数据库事务传输对象（SQLite）：每个线程共用一个连接，每个 Transfer 在首次写入时开一个保存点，
    /// 嵌套的 Transfer 各自提交或回滚自己的保存点；IsOnTransactionScope 为 false 时语句立即生效
    /// </summary>
    public class Transfer : ITransfer
    {
        /// <summary>
        /// Thread-static, so each thread has its own connection together with the connection string
        /// it was opened with.
        /// </summary>
        [ThreadStatic]
        private static SqliteConnection connection;
        [ThreadStatic]
        private static string connectionOf;
        /// <summary>
        /// Shared by all threads: assigning a new value makes every thread reopen on its next
        /// Connection access.
        /// </summary>
        private static string connectionString;
        /// <summary>
        /// Connection strings whose schema script has already run in this process; shared across
        /// threads, hence the lock below.
        /// </summary>
        private static readonly HashSet<string> created = new HashSet<string>();
        /// <summary>
        /// The interlocked counter is process-wide, so savepoint names (T1, T2, …) never clash
        /// between instances nested on the same connection.
        /// </summary>
        private static int savepointSeed;
        /// <summary>
        /// Savepoints opened on this thread's connection that are not yet released or rolled back.
        /// </summary>
        [ThreadStatic]
        private static int openSavepoints;
        /// <summary>
        /// Null while this instance has no open savepoint; set by BeginTran and cleared by commit
        /// or rollback.
        /// </summary>
        private string savepoint;

        public Transfer()
            : this(true)
        {
        }

        public Transfer(bool isOnTransactionScope)
        {
            IsOnTransactionScope = isOnTransactionScope;
            // Starts true, so ExecuteAll commits unless a caller sets it false after a failure.
            LastOperationSuccess = true;
        }

        public bool LastOperationSuccess { get; set; }

        public bool IsOnTransactionScope { get; set; }

        /// <summary>
        /// 连接串：App.config 的 HIS，可由测试改写
        /// </summary>
        public static string ConnectionString
        {
            get
            {
                if (connectionString == null)
                {
                    ConnectionStringSettings his = ConfigurationManager.ConnectionStrings["HIS"];
                    // Without an "HIS" entry, the database is the file his.db, relative to the
                    // working directory.
                    connectionString = his == null ? "Data Source=his.db" : his.ConnectionString;
                }
                return connectionString;
            }
            set { connectionString = value; }
        }

        /// <summary>
        /// 本线程的连接；库第一次打开时执行 db/his.sql
        /// </summary>
        public static SqliteConnection Connection
        {
            get
            {
                string cs = ConnectionString;
                // The connection is reopened when this thread has none or the connection string
                // has changed since it was opened.
                if (connection == null || connectionOf != cs)
                {
                    if (connection != null)
                    {
                        connection.Dispose();
                    }
                    connection = new SqliteConnection(cs + ";Enlist=False");
                    // Savepoints die with the old connection, so the counter restarts.
                    openSavepoints = 0;
                    connection.Open();
                    // SQLite then waits up to 10 000 ms for a lock held by another connection
                    // (another thread) instead of failing at once as busy.
                    Run(connection, "PRAGMA busy_timeout=10000;");
                    lock (created)
                    {
                        // HashSet.Add is false for a string already seen, so the script runs only
                        // once per connection string per process.
                        if (created.Add(cs))
                        {
                            using (Stream s = typeof(Transfer).Assembly.GetManifestResourceStream("his.sql"))
                            using (StreamReader reader = new StreamReader(s))
                            {
                                // BEGIN and COMMIT apply the whole script as one transaction; the
                                // extra ";" covers a script without a trailing semicolon.
                                Run(connection, "BEGIN;" + reader.ReadToEnd() + ";COMMIT;");
                            }
                        }
                    }
                    // Recorded last, so if opening or the script throws, the next access sees a
                    // mismatch and reopens.
                    connectionOf = cs;
                }
                return connection;
            }
        }

        public void BeginTran()
        {
            // There is one savepoint per instance; later writes by the same instance reuse it.
            if (savepoint == null)
            {
                savepoint = "T" + Interlocked.Increment(ref savepointSeed);
                // Outside any transaction, SAVEPOINT starts one. Inside another instance's
                // savepoint on this thread, it nests, and its changes become durable only when the
                // outermost savepoint is released.
                Run(Connection, "SAVEPOINT " + savepoint);
                openSavepoints++;
            }
        }

        public bool ExecuteAll()
        {
            // Once a caller has marked a failure, ExecuteAll rolls back and returns false.
            if (!LastOperationSuccess)
            {
                RollbackTran();
                return false;
            }
            return TryCommitTran();
        }

        public bool TryCommitTran()
        {
            if (savepoint == null)
            {
                // No savepoint means nothing was written, which counts as success.
                return true;
            }
            bool done = false;
            try
            {
                // Releasing the outermost savepoint commits to the file; releasing an inner one
                // only merges it into the savepoint that encloses it.
                Run(Connection, "RELEASE " + savepoint);
                done = true;
                return true;
            }
            catch (SqliteException ex)
            {
                //外层保存点已先提交时本保存点已随之提交
                done = ex.Message.Contains("no such savepoint");
                // Any other error, such as a busy database, returns false and keeps the savepoint
                // so the caller can retry or roll back.
                return done;
            }
            finally
            {
                if (done)
                {
                    savepoint = null;
                    // Math.Max keeps the counter at zero or above, for example after a reopened
                    // connection has already reset it.
                    openSavepoints = Math.Max(0, openSavepoints - 1);
                }
            }
        }

        public void RollbackTran()
        {
            if (savepoint == null)
            {
                return;
            }
            try
            {
                // ROLLBACK TO undoes the changes but leaves the savepoint open, so RELEASE then
                // removes it. Errors are ignored so that this instance's state is cleared anyway.
                Run(Connection, "ROLLBACK TO " + savepoint + "; RELEASE " + savepoint);
            }
            catch (SqliteException)
            {
            }
            savepoint = null;
            openSavepoints = Math.Max(0, openSavepoints - 1);
        }

        /// <summary>
        /// 一次调用结束时：本线程上既未提交也未回滚（被丢下）的保存点一并回滚，如同丢下的事务随连接关闭而回滚
        /// </summary>
        public static void RollbackAbandoned()
        {
            // A plain ROLLBACK ends the connection's whole transaction, discarding every savepoint
            // on this thread, including those of other instances. A connection that was never
            // opened is left untouched.
            if (openSavepoints > 0 && connection != null)
            {
                Run(connection, "ROLLBACK");
            }
            openSavepoints = 0;
        }

        public DataSet ExecuteDataSet(string sql, params object[] args)
        {
            DataSet ds = new DataSet();
            using (SqliteCommand cmd = Command(sql, args))
            using (SqliteDataAdapter adapter = new SqliteDataAdapter(cmd))
            {
                // Reads never open a savepoint, but on the same connection they see this thread's
                // uncommitted writes.
                adapter.Fill(ds);
            }
            return ds;
        }

        public int ExecuteNonQuery(string sql, params object[] args)
        {
            if (IsOnTransactionScope)
            {
                // When IsOnTransactionScope is false, the statement commits on its own, unless
                // another instance's savepoint is open on this thread; then it joins that
                // savepoint.
                BeginTran();
            }
            using (SqliteCommand cmd = Command(sql, args))
            {
                return cmd.ExecuteNonQuery();
            }
        }

        public object ExecuteScalar(string sql, params object[] args)
        {
            // Only text starting with SELECT, after leading whitespace, counts as a read. Anything
            // else, such as "INSERT …; SELECT last_insert_rowid()", opens a savepoint.
            if (IsOnTransactionScope && !sql.TrimStart().StartsWith("SELECT", StringComparison.OrdinalIgnoreCase))
            {
                BeginTran();
            }
            using (SqliteCommand cmd = Command(sql, args))
            {
                return cmd.ExecuteScalar();
            }
        }

        /// <summary>
        /// 参数依次绑定为 @p0、@p1 …
        /// </summary>
        private static SqliteCommand Command(string sql, object[] args)
        {
            SqliteCommand cmd = new SqliteCommand(sql, Connection);
            // Binding is by position: args[0] binds to @p0 and args[1] to @p1, so the SQL must use
            // those names.
            for (int i = 0; i < args.Length; i++)
            {
                object value = args[i];
                if (value == null)
                {
                    value = DBNull.Value;
                }
                else if (value is DateTime)
                {
                    // Dates are stored as text to the second, so milliseconds and the DateTime's
                    // Kind are lost.
                    value = ((DateTime)value).ToString("yyyy-MM-dd HH:mm:ss");
                }
                else if (value is bool)
                {
                    value = (bool)value ? 1 : 0;
                }
                else if (value is decimal)
                {
                    // Converting to double rounds decimals beyond double precision, such as
                    // 28-digit values.
                    value = (double)(decimal)value;
                }
                else if (value is Enum)
                {
                    // Enums are stored by number, for example OrderTypeEnum.SHORT as 2. An
                    // underlying value outside the int range throws OverflowException.
                    value = Convert.ToInt32(value);
                }
                cmd.Parameters.Add(new SqliteParameter("@p" + i, value));
            }
            return cmd;
        }

        /// <summary>
        /// Internal statements bypass parameter conversion and savepoint handling.
        /// </summary>
        private static void Run(SqliteConnection conn, string sql)
        {
            using (SqliteCommand cmd = new SqliteCommand(sql, conn))
            {
                cmd.ExecuteNonQuery();
            }
        }
    }
}
