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
            dal.DictType = dictType;
            return dal;
        }
    }
}
