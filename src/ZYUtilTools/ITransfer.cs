using System.Data;

namespace ZYUtilTools
{
    /// <summary>
    /// 数据库事务传输对象：一个连接、一个事务
    /// </summary>
    public interface ITransfer
    {
        /// <summary>
        /// 最后一次操作是否成功（为 false 时 ExecuteAll 回滚）
        /// </summary>
        bool LastOperationSuccess { get; set; }

        /// <summary>
        /// 是否在事务范围内（为 false 时每条语句立即提交）
        /// </summary>
        bool IsOnTransactionScope { get; set; }

        void BeginTran();

        /// <summary>
        /// 提交全部操作；LastOperationSuccess 为 false 时回滚
        /// </summary>
        bool ExecuteAll();

        bool TryCommitTran();

        void RollbackTran();

        DataSet ExecuteDataSet(string sql, params object[] args);

        int ExecuteNonQuery(string sql, params object[] args);

        object ExecuteScalar(string sql, params object[] args);
    }
}
