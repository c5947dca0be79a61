/*
 * Base class for business classes. It holds the operation context and a transfer, builds DAL
 * objects on that transfer, hands out prefetched sequence values, and can run work in a
 * transaction of its own. GetDALInstance() uses whatever the transfer field holds at call time,
 * which is how InTransfer redirects the DALs created inside its work.
 */
using System;
using System.Collections.Generic;
using ZYHISDAL;
using ZYHISDAL.DICT;
using ZYHISModel;
using ZYUtilTools;

namespace ZYHISBLLComm
{
    /// <summary>
    /// 业务类基类：操作上下文 hisDataObj 与事务 transfer；未给 transfer 时语句立即生效
    /// </summary>
    public abstract class AbstractBLL
    {
        public HISDataObj hisDataObj;
        public ITransfer transfer;
        /// <summary>
        /// Prefetched sequence values keyed by sequence name. They belong to this instance only, so
        /// two business objects never share values.
        /// </summary>
        private readonly Dictionary<string, Queue<decimal>> serialsPool = new Dictionary<string, Queue<decimal>>();

        protected AbstractBLL()
            : this(null, null)
        {
        }

        protected AbstractBLL(HISDataObj hisDataObj)
            : this(null, hisDataObj)
        {
        }

        protected AbstractBLL(ITransfer transfer, HISDataObj hisDataObj)
        {
            // A null transfer is replaced here, so the field is never null after construction
            // unless reassigned.
            this.transfer = transfer ?? new Transfer(false);
            this.hisDataObj = hisDataObj;
        }

        /// <summary>
        /// 操作上下文（同 hisDataObj）
        /// </summary>
        public HISDataObj HisDataObj
        {
            get { return hisDataObj; }
            set { hisDataObj = value; }
        }

        /// <summary>
        /// 取 DAL 接口 T 的实现，建在本对象的 transfer 上
        /// </summary>
        public T GetDALInstance<T>()
        {
            return GetDALInstance<T>(transfer);
        }

        public T GetDALInstance<T>(ITransfer transfer)
        {
            return ClassBuilder.GetInstance().GetClass<T>(transfer, hisDataObj);
        }
    

        /// <summary>
        /// 预取 count 个某序列的新值备用；isClear 时先丢掉该序列未用完的值
        /// </summary>
        public void CreateGetSerialsPool(string serialName, int count, bool isClear)
        {
            Queue<decimal> pool;
            // isClear replaces the queue and so discards unused values. Otherwise new values join
            // behind the old ones, e.g. 2 left plus count 3 gives 5 queued.
            if (isClear || !serialsPool.TryGetValue(serialName, out pool))
            {
                pool = serialsPool[serialName] = new Queue<decimal>();
            }
            foreach (decimal serial in GetDALInstance<ICreateSerial>().GetNBewSerials(serialName, count))
            {
                pool.Enqueue(serial);
            }
        }

        /// <summary>
        /// 取预取的序列值；用完时再取一个
        /// </summary>
        public decimal GetSerialBySerialsPool(string serialName)
        {
            Queue<decimal> pool;
            // Example: after CreateGetSerialsPool("S", 3, false), three calls dequeue those values
            // in order, and the fourth first fetches one new value.
            if (!serialsPool.TryGetValue(serialName, out pool) || pool.Count == 0)
            {
                CreateGetSerialsPool(serialName, 1, false);
                pool = serialsPool[serialName];
            }
            return pool.Dequeue();
        }

        /// <summary>
        /// 按系统用户ID取系统用户，没有时为 null
        /// </summary>
        public SystemUser GetSysUser(string systemUserId)
        {
            return new SystemUserBL(transfer, hisDataObj).GetSystemUserById(systemUserId);
        }

        /// <summary>
        /// 某类通用字典
        /// </summary>
        public IDictDAL GetDict(HisDictType dictType)
        {
            return GetDict(dictType, transfer);
        }

        public IDictDAL GetDict(HisDictType dictType, ITransfer transfer)
        {
            IDictDAL dal = GetDALInstance<IDictDAL>(transfer);
            // DictType must be set before the DAL is used, because it selects which dictionary the
            // shared IDictDAL reads.
            dal.DictType = dictType;
            return dal;
        }

        /// <summary>
        /// 在本对象的一个新事务中执行：成功提交，异常回滚后再抛出
        /// </summary>
        protected T InTransfer<T>(Func<T> work)
        {
            // The current transfer is swapped out so that every DAL the work creates through
            // GetDALInstance() joins the new transaction. finally restores it even on failure, and
            // a nested call gets a transaction of its own.
            ITransfer outer = transfer;
            transfer = new Transfer();
            try
            {
                T result = work();
                // ExecuteAll sits inside the try, so a failure while committing is also rolled
                // back and rethrown.
                transfer.ExecuteAll();
                return result;
            }
            catch
            {
                transfer.RollbackTran();
                throw;
            }
            finally
            {
                transfer = outer;
            }
        }
    }
}
