/*
 * Groups shared enums. DataType takes each member's value from the DataType enum of
 * HISWebService.ServiceforHLHT, so its values follow that enum and change with it. EMROrderStatus
 * defines only Sign, with value 2.
 */
namespace ZYHISModel
{
    /// <summary>
    /// 公用枚举
    /// </summary>
    public class CommonEnumData
    {
        /// <summary>
        /// 国家标准对照字典的类别（值同互联互通的 HISWebService.ServiceforHLHT.DataType）
        /// </summary>
        public enum DataType
        {
            /// <summary>
            /// Each member reuses the member of the same name in the service enum, so converting
            /// between the two through their numeric values keeps the meaning.
            /// </summary>
            Sex = HISWebService.ServiceforHLHT.DataType.Sex,
            Marital = HISWebService.ServiceforHLHT.DataType.Marital,
            EthnicGroup = HISWebService.ServiceforHLHT.DataType.EthnicGroup,
            Beneficiary = HISWebService.ServiceforHLHT.DataType.Beneficiary,
            Occupation = HISWebService.ServiceforHLHT.DataType.Occupation,
            ProfessionalTitle = HISWebService.ServiceforHLHT.DataType.ProfessionalTitle,
            DoctorProjectsType = HISWebService.ServiceforHLHT.DataType.DoctorProjectsType,
            UseOfMedicine = HISWebService.ServiceforHLHT.DataType.UseOfMedicine,
            PatType = HISWebService.ServiceforHLHT.DataType.PatType,
            PresType = HISWebService.ServiceforHLHT.DataType.PresType
        }

        /// <summary>
        /// 电子病历医嘱状态
        /// </summary>
        public enum EMROrderStatus
        {
            /// <summary>
            /// 已签名
            /// </summary>
            Sign = 2
        }
    }
}
