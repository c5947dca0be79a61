using System;
using System.Data;
using ZYHISModel;

namespace ZYHISDAL.Out
{
    /// <summary>
    /// 挂号（表 REGISTER）
    /// </summary>
    public interface IRegisterDAL
    {
        /// <summary>
        /// 排班（唯一ID）下的号源（时间点）：POOL_STATUS、SERIAL_NUMBER、TIME_DIAN、CYCLE_ID
        /// </summary>
        DataSet GetTimeDianByTimeIdANDWatchId(string timeDianId, string watchScheduleUniqueId);

        /// <summary>
        /// 医生某日的有效挂号数
        /// </summary>
        int SelectDocRegisterCount(string docId, DateTime registerDate);

        /// <summary>
        /// 患者某日挂该医生的有效号数
        /// </summary>
        int SelectRegisterCount(decimal outPatId, string docId, DateTime registerDate);

        /// <summary>
        /// 患者在该科室的有效挂号数
        /// </summary>
        int SelectRegisterCountByDept(decimal outPatId, string deptId);

        /// <summary>
        /// 患者某日的有效挂号：REGISTER_ID、REGISTER_TYPE_NAME（挂号类别）、DEPT_ID、DEPT_NAME、REGISTER_TIME、AMOUNT
        /// </summary>
        DataSet SelectValidRegisterList(decimal outPatId, DateTime registerDate);


        /// <summary>
        /// 按挂号ID取挂号记录，没有时为 null
        /// </summary>
        RegisterInfo SelectRegisterById(decimal registerId);

        /// <summary>
        /// 同 SelectRegisterById
        /// </summary>
        RegisterInfo SelectRegister(decimal registerId);
    

        bool InsertRegister(RegisterInfo registerInfo);

        /// <summary>
        /// 挂号记录的门诊病历书写状态；docId 为 null 时不改写病历的医生
        /// </summary>
        bool UpdateRegisterIsWriteEmr(decimal registerId, decimal outPatId, int isWritedEmr, string docId);

        /// <summary>
        /// 患者有效的挂号中，挂号费发票含此发票明细、且挂号类别为 VIP 的个数
        /// </summary>
        int SelectVipRegisterCountByInvoiceDetailId(decimal invoiceDetailId, decimal outPatId);

        /// <summary>
        /// 正常（状态 0）的挂号记录改为某状态
        /// </summary>
        bool UpdateRegisterStatus(decimal registerId, int registerStatus);

        /// <summary>
        /// 医生看诊时改初诊标志，registerClassId 大于 0 时改挂号类别
        /// </summary>
        bool UpdateRegisterForDiagnose(decimal registerId, bool isFirst, int registerClassId);

        /// <summary>
        /// 医生收取或取消挂号费：收取标志（FLAG_CHARGE）与挂号费金额
        /// </summary>
        bool UpdateRegisterCharge(decimal registerId, bool isCharge, decimal amount);

        /// <summary>
        /// 患者有效且不再有未收临时收费的挂号置为已清费；有改到的行为 true
        /// </summary>
        bool UpdateRegisterClearCharge(decimal outPatId);

        /// <summary>
        /// 患者挂号时间在范围内的挂号（科室为空不作条件），invalidFirst 为 "1" 时作废的排前
        /// </summary>
        DataSet SelectRegistRecordByOutPatId(decimal outPatId, string deptId, DateTime beginTime, DateTime endTime, string invalidFirst);

        /// <summary>
        /// 号源（时间点）置为已挂号（POOL_STATUS 30）
        /// </summary>
        bool UpdateTimeDianUsed(string timeDianId);

        /// <summary>
        /// 挂号费发票为此发票的挂号，没有时为 null
        /// </summary>
        RegisterInfo SelectRegisterbyInvoiceId(decimal invoiceId);

        /// <summary>
        /// 有效的挂号作废并记下原因；有改到的行为 true
        /// </summary>
        bool UpdateRegisterInvalid(decimal registerId, string invalidCause);

        /// <summary>
        /// 号源（时间点）放回为可用（POOL_STATUS 40）
        /// </summary>
        bool UpdateTimeDianFree(string timeDianId);

        /// <summary>
        /// 执行院方设置的语句，返回其第一行第一列
        /// </summary>
        object ExecSql(string sql, params object[] args);
    }
}
