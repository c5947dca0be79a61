using System.Collections.Generic;
using System.Data;
using System.Linq;
using ZYHISDAL.Order;
using ZYHISModel;
using ZYUtilTools;

namespace ZYHISBLLComm
{
    /// <summary>
    /// 门诊主医嘱公共业务
    /// </summary>
    public class FaceMainOrder : AbstractBLL
    {
        public FaceMainOrder(HISDataObj hisDataObj)
            : base(hisDataObj)
        {
        }

        public FaceMainOrder(ITransfer transfer, HISDataObj hisDataObj)
            : base(transfer, hisDataObj)
        {
        }

        /// <summary>
        /// 门诊患者当日开过此医嘱的条数
        /// </summary>
        public int CheckIsHaveOrderToday(decimal patId, decimal orderId)
        {
            return GetDALInstance<IMainOrderDAL>().SelectTodayOrderCount(patId, orderId, DataBaseInfo.GetDataBaseNow());
        }

        /// <summary>
        /// 补录申请单：主医嘱ID → 申请单ID
        /// </summary>
        public bool ModifyMainOrderForRequestInfo(Dictionary<decimal, decimal> mainOrderVsRequestForm, int requestType)
        {
            IMainOrderDAL dal = GetDALInstance<IMainOrderDAL>();
            return mainOrderVsRequestForm.All(p => dal.UpdateRequestForm(p.Key, p.Value, requestType) > 0);
        }

        /// <summary>
        /// 门诊医生站处方的主医嘱（prescriptionStatus 小于 0 时不限签名状态）
        /// </summary>
        public IList<MainOrders> GetMZYSZCFOrderForParam(string mainOrderIds, int prescriptionStatus)
        {
            return GetDALInstance<IMainOrderDAL>().SelectMainOrders(mainOrderIds, prescriptionStatus);
        }

        /// <summary>
        /// 处方中尚无申请单的主医嘱：表 0 检验、1 检查、2 其他、3 心电；检验、检查、心电只在其“签名前检查申请单”配置为 1 时查
        /// </summary>
        public DataSet GetMainOrdersNoRequestForm(decimal patId, string presCode, string mainOrderIds, string checkLis, string checkPacs, string checkEcg)
        {
            IMainOrderDAL dal = GetDALInstance<IMainOrderDAL>();
            string[] checks = { checkLis, checkPacs, "1", checkEcg };
            DataSet ds = new DataSet();
            for (int kind = 0; kind < checks.Length; kind++)
            {
                DataTable table = dal.SelectMainOrdersNoRequestForm(patId, presCode, mainOrderIds, kind);
                if (checks[kind] != "1")
                {
                    table.Clear();
                }
                table.TableName = "Table" + kind;
                ds.Tables.Add(table);
            }
            return ds;
        }
    }
}
