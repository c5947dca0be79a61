using System;
using System.Data;
using ZYHISModel.IN;

namespace ZYHISDAL.In
{
    /// <summary>
    /// 住院患者的陪护人与其出入日志
    /// </summary>
    public interface ICaregiversInfoDAL
    {
        /// <summary>
        /// 陪护人，没有时为 null
        /// </summary>
        CaregiversInfo SelectCaregiversInfoById(decimal caregiversId);

        /// <summary>
        /// 陪护人连同性别、地址、门诊号、卡号、登记人姓名；patInHosId、caregiversId 不大于 0、idCard 为空时不限，
        /// flagInvalid 为 0 只取有效的、-1 不限，outPatId 大于 0 时只取这位门诊患者陪护的
        /// </summary>
        DataSet SelectCaregiversInfo(decimal patInHosId, string idCard, decimal caregiversId, decimal outPatId, int flagInvalid);

        /// <summary>
        /// 在院患者中有这位有效陪护人（身份证号）的；patInHosId 大于 0 时只看这位患者
        /// </summary>
        DataSet SelectPatInHosByCaregiverIdCard(string idCard, decimal patInHosId);

        /// <summary>
        /// 在院患者的姓名、住院号、性别、病区；patInHosCode 不为空时按住院号
        /// </summary>
        DataSet SelectPatInfo(decimal patInHosId, string patInHosCode);

        /// <summary>
        /// 写入陪护人，回填新ID
        /// </summary>
        bool InsertCaregiversInfo(CaregiversInfo model);

        /// <summary>
        /// 改有效陪护人的登记信息
        /// </summary>
        bool UpdateCaregiversInfo(CaregiversInfo model);

        bool InvalidCaregiversInfo(decimal caregiversId, string operatorId, DateTime time);

        bool UpdateTermOfValidity(decimal caregiversId, string termOfValidity);

        /// <summary>
        /// 记下陪护人一次进入
        /// </summary>
        bool InsertCaregiversLog(CaregiversInfo model, DateTime time);

        /// <summary>
        /// 陪护人的进入日志，最近的在前
        /// </summary>
        DataSet SelectCaregiversLog(decimal caregiversId);
    }
}
