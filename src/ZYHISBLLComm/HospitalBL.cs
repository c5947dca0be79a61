/*
 * Business-layer access to hospital campus data. Each lookup asks the inherited GetDALInstance for
 * the hospitals data-access object and returns its answer unchanged, with no checks of its own.
 */
using System.Data;
using ZYHISDAL.COMM;
using ZYHISModel;
using ZYUtilTools;

namespace ZYHISBLLComm
{
    /// <summary>
    /// 院区业务
    /// </summary>
    public class HospitalBL : AbstractBLL
    {
        public HospitalBL(HISDataObj hisDataObj)
            : base(hisDataObj)
        {
        }

        /// <summary>
        /// Used when the lookups should run on a transfer the caller already holds.
        /// </summary>
        public HospitalBL(ITransfer transfer, HISDataObj hisDataObj)
            : base(transfer, hisDataObj)
        {
        }

        /// <summary>
        /// 按院区ID取院区，没有时为 null
        /// </summary>
        public Hospitals GetHospital(string hospitalId)
        {
            return GetDALInstance<IHospitalsDAL>().SelectHospital(hospitalId);
        }

        /// <summary>
        /// 有效院区；hospitalId 为空时取全部
        /// </summary>
        public DataSet GetHospitalList(string hospitalId)
        {
            return GetDALInstance<IHospitalsDAL>().SelectHospitalList(hospitalId);
        }
    }
}
