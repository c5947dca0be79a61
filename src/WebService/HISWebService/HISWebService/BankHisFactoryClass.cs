using System;
using ZYHISBLLComm;
using ZYHISModel;
using ZYHISModel.COMM;
using System.Collections.Generic;
namespace HISWebService
{
    /// <summary>
    /// Static pass-through to DataBaseInfo for the database server's current time, which can differ
    /// from this host's clock.
    /// </summary>
    public class LocDataBaseInfo
    {
        /// <summary>
        /// 获取当前数据库服务器时间
        /// </summary>
        public static DateTime GetDataBaseNow()
        {
            return DataBaseInfo.GetDataBaseNow();
        }
    }

    /// <summary>
    /// Reply envelope for the facade methods. result is "1" on success and "0" on failure.
    /// errMessage normally carries the failure reason, but GetOutPatInfo also fills it on success
    /// with a fee notice.
    /// </summary>
    public class BankHisOutParam
    {
        /// <summary>
        /// The nested models start non-null and both fee totals start at zero, so callers can
        /// assign outPat ids directly, as ExecRegister does. OutOrderChargeTmps and invoiceMainIds
        /// stay null until set.
        /// </summary>
        public BankHisOutParam()
        {
            outPat = new OutPAT();
            outCards = new OutCards();
            patAccount = new PatAccount();
            patInHosModel = new PatInHospital();
            UndergraduateAmount = Decimal.Zero;
            UnPayAmount = Decimal.Zero;
        }
        /// <summary>
        /// 操作结果 1成功 0失败
        /// </summary>
        public string result { get; set; }
        /// <summary>
        /// 错误信息 
        /// </summary>
        public string errMessage { get; set; }
        /// <summary>
        /// 患者信息
        /// </summary>
        public OutPAT outPat { get; set; }
        /// <summary>
        /// 患者卡信息
        /// </summary>
        public OutCards outCards { get; set; }
        /// <summary>
        /// 患者账户
        /// </summary>
        public PatAccount patAccount { get; set; }
        /// <summary>
        /// 患者处方
        /// </summary>
        public IList<ZYHISModel.OutOrderChargeTmp> OutOrderChargeTmps { get; set; }
        /// <summary>
        /// 挂号流水号
        /// </summary>
        public decimal registerId { get; set; }
        /// <summary>
        /// 业务金额
        /// </summary>
        public decimal businessAmount { get; set; }

        /// <summary>
        /// 发票主键
        /// </summary>
        public decimal[] invoiceMainIds { get; set; }

        /// <summary>
        /// 任意业务的余额
        /// </summary>
        public decimal Blance { get; set; }

        /// <summary>
        /// 任意业务的流水号
        /// </summary>
        public string businessNo { get; set; }

        /// <summary>
        /// 住院患者住院信息
        /// </summary>
        public PatInHospital patInHosModel { get; set; }

        /// <summary>
        /// 任意业务的创建日期
        /// </summary>
        public DateTime createTime { get; set; }

        /// <summary>
        /// 患者所有的本科室未记账费用
        /// </summary>
        public decimal UndergraduateAmount { get; set; }
        /// <summary>
        /// 患者所有的 本科室已记账 未缴费用 
        /// </summary>
        public decimal UnPayAmount { get; set; }
    }
        
}
