/*
 * Stores the drug traceability codes scanned while receiving stock. For one scanned receipt
 * detail, each code record in its list is inserted through the control code DAL, in list order.
 */
using ZYHISBLLComm;
using ZYHISDAL.Drug;
using ZYHISModel;
using ZYHISModel.DRUG;
using ZYUtilTools;

namespace ZYHISBLLDRUG.DrugCommon.MCU
{
    /// <summary>
    /// 药品追溯码
    /// </summary>
    public class DrugControlCodeBL : AbstractBLL
    {
        public DrugControlCodeBL(ITransfer transfer, HISDataObj hisDataObj)
            : base(transfer, hisDataObj)
        {
        }

        /// <summary>
        /// 记下一条入库明细扫到的各追溯码
        /// </summary>
        public void InsertInStorageDetailControlCode(InStorageScanParam scan)
        {
            // The DAL is fetched once and reused for every insert. An empty list inserts nothing.
            IDrugControlCodeDAL dal = GetDALInstance<IDrugControlCodeDAL>();
            foreach (InStorageControlCodeInfo info in scan.InStorageDetailControlCodeInfos)
            {
                dal.InsertInStorageDetailControlCode(info);
            }
        }
    }
}
