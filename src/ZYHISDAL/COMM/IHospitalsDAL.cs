using System.Data;
using ZYHISModel;

namespace ZYHISDAL.COMM
{
    /// <summary>
    /// 院区（HOSPITALS）
    /// </summary>
    public interface IHospitalsDAL
    {
        /// <summary>
        /// 按院区ID取院区，没有时为 null
        /// </summary>
        Hospitals SelectHospital(string hospitalId);

        /// <summary>
        /// 有效院区；hospitalId 为空时取全部
        /// </summary>
        DataSet SelectHospitalList(string hospitalId);
    }
}
