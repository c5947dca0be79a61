/*
 * Lists inpatient settlement main records for one admission, with patient, charge class,
 * department, doctor and operator names.
 */
using System;
using System.Data;
using ZYUtilTools;

namespace ZYHISDAL.In
{
    public class InvoiceCodeDAL : AbstractDAL, IInvoiceCodeDAL
    {
        public InvoiceCodeDAL(ITransfer transfer)
            : base(transfer)
        {
        }

        public DataSet SelectSettleMainByConditions(decimal patInHosId, string invoiceCode, int invoiceType, string patInHosCode, DateTime beginTime, DateTime endTime,
            int settleType, string flagInvalid, string operatorId, string isMerge, string isBack, int chargeClassId, string deptId, string wardId, string memo)
        {
            // Filters on admission and inclusive CREATE_TIME range; an empty or null invoiceCode
            // and invoiceType 0 match all; FLAG_INVALID must equal flagInvalid. Doctor and
            // operator names go through USERS_SYS to USERS, as DocName and UESR_NAME.
            return Query("SELECT S.*, P.PAT_IN_HOS_CODE, I.IN_PAT_NAME, I.SEX, I.BIRTHDATE, P.CHARGE_CLASS_ID, C.CHARGE_CLASS_NAME, D.DEPT_NAME,"
                + " DU.UESR_NAME AS DocName, OU.UESR_NAME FROM IN_SETTLE_MAIN S JOIN PAT_IN_HOSPITAL P ON P.PAT_IN_HOS_ID = S.PAT_IN_HOS_ID"
                + " LEFT JOIN IN_PATS I ON I.IN_PAT_ID = P.IN_PAT_ID LEFT JOIN CHARGE_CLASS C ON C.CHARGE_CLASS_ID = P.CHARGE_CLASS_ID"
                + " LEFT JOIN DEPARTMENT D ON D.DEPT_ID = P.PAT_CLINIC_ID LEFT JOIN USERS_SYS DS ON DS.USER_SYS_ID = P.PAT_IN_CHARGE_DOC_ID"
                + " LEFT JOIN USERS DU ON DU.USER_ID = DS.USER_ID LEFT JOIN USERS_SYS OS ON OS.USER_SYS_ID = S.OPERATOR_ID LEFT JOIN USERS OU ON OU.USER_ID = OS.USER_ID"
                + " WHERE S.PAT_IN_HOS_ID = @p0 AND S.CREATE_TIME BETWEEN @p2 AND @p3 AND (ifnull(@p1, '') = '' OR S.INVOICE_CODE = @p1)"
                + " AND (@p4 = 0 OR S.INVOICE_TYPE = @p4) AND S.FLAG_INVALID = @p5 ORDER BY S.INVOICE_ID",
                patInHosId, invoiceCode, beginTime, endTime, invoiceType, flagInvalid);
        }
    }
}
