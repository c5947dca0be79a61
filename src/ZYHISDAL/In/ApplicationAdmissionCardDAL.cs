/*
 * Stores an admission request and returns its new ID as text.
 */
using ZYHISModel;
using ZYUtilTools;

namespace ZYHISDAL.In
{
    /// <summary>
    /// 入院申请（表 APPLICATION_ADMISSION_CARD）
    /// </summary>
    public class ApplicationAdmissionCardDAL : AbstractDAL, IApplicationAdmissionCardDAL
    {
        public ApplicationAdmissionCardDAL(ITransfer transfer)
            : base(transfer)
        {
        }

        public string InsertApplicationAdmissionCard(ApplicationAdmissionCardModel model)
        {
            // The extra name/value pairs fill DIAGNOSIS_ID and DIAGNOSIS_NAME from the model's
            // DiagnoSis_ properties.
            decimal id = Insert("APPLICATION_ADMISSION_CARD", model, "DIAGNOSIS_ID", model.DiagnoSis_Id, "DIAGNOSIS_NAME", model.DiagnoSis_Name);
            // An ID of zero or less becomes "-1".
            return id > 0 ? id.ToString() : "-1";
        }
    }
}
