/*
 * Reads and creates a doctor's consultation record for one patient registration.
 */
using ZYHISDAL.Out;
using ZYHISModel;
using ZYHISModel.OUT;

namespace ZYHISBLLComm.Out
{
    /// <summary>
    /// 医生接诊记录业务
    /// </summary>
    public class DocRegisterBLL : AbstractBLL
    {
        public DocRegisterBLL(HISDataObj hisDataObj)
            : base(hisDataObj)
        {
        }

        /// <summary>
        /// 患者一次挂号下某医生的接诊记录，没有时为 null
        /// </summary>
        public DocRegister GetOutPatDocRegisterByRegisterIdDocId(decimal outPatId, decimal registerId, string docId)
        {
            return GetDALInstance<IDocRegisterDAL>().SelectDocRegister(outPatId, registerId, docId);
        }

        /// <summary>
        /// 新建接诊记录，回填其 DocRegisterId
        /// </summary>
        public bool AddOneDocRegister(DocRegister docRegister)
        {
            // The ID returned by the insert is written back even when it signals failure; success
            // means an ID above zero.
            docRegister.DocRegisterId = GetDALInstance<IDocRegisterDAL>().InsertDocRegister(docRegister);
            return docRegister.DocRegisterId > 0;
        }
    }
}
