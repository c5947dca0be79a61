/*
 * Bundles what cancelling a registration needs. The constructor loads the registration by ID and
 * throws when none exists, so construction succeeds only with a loaded record.
 */
using System;
using System.Collections.Generic;
using ZYHISDAL;
using ZYHISDAL.Out;
using ZYHISModel;
using ZYUtilTools;

namespace ZYHISBLLMZSK
{
    /// <summary>
    /// 退号的参数：建立时按挂号ID取出挂号记录
    /// </summary>
    public class ParamInvalidRegister
    {
        public ParamInvalidRegister(HISDataObj hisDataObj, decimal registerId)
        {
            HisDataObj = hisDataObj;
            // The read goes through ClassBuilder directly, not through Transfer, which is still
            // unset at this point.
            Register = ClassBuilder.GetInstance().GetClass<IRegisterDAL>().SelectRegisterById(registerId);
            if (Register == null)
            {
                throw new Exception("挂号记录" + registerId + "不存在");
            }
        }

        public RegisterInfo Register { get; set; }

        /// <summary>
        /// 挂号费发票各明细要退的数量：发票明细ID → 数量
        /// </summary>
        public Dictionary<decimal, decimal> RefundPay { get; set; }

        /// <summary>
        /// 退号所在的事务，退号后提交
        /// </summary>
        public ITransfer Transfer { get; set; }

        public HISDataObj HisDataObj { get; set; }

        /// <summary>
        /// 原发票的收费类别
        /// </summary>
        public int ChargeClassId { get; set; }

        /// <summary>
        /// 试算，各调用方均传 false
        /// </summary>
        public bool IsPreTest { get; set; }
    }
}
