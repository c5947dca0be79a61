/*
 * A text-only counterpart of CaregiversInfo in which every value, including ids, flags and times,
 * is a string. Conversion to and from the typed fields therefore happens outside this class, and
 * an unset value is null rather than 0 or false. A few properties, such as PatCardNo, AddressName,
 * SexName, CaregiversOutPatCode and CreateOperatorName, have no counterpart in CaregiversInfo.
 */
namespace ZYHISModel.IN
{
    /// <summary>
    /// 陪护人信息（接口应答用，均为文本）
    /// </summary>
    public class CaregiversInfoJson
    {
        public string CaregiversId { get; set; }
        public string IdCard { get; set; }
        public string PatInHosId { get; set; }
        public string PatCardNo { get; set; }
        public string TelePhone { get; set; }
        public string CaregiversName { get; set; }
        public string AddressId { get; set; }
        public string AddressName { get; set; }
        public string SexId { get; set; }
        public string SexName { get; set; }
        public string Epidemiology { get; set; }
        public string CaregiverTypeCode { get; set; }
        public string CaregiverTypeName { get; set; }
        public string IdCardEmptyReason { get; set; }
        public string CaregiversOutPatId { get; set; }
        public string CaregiversOutPatCode { get; set; }
        public string CreateTime { get; set; }
        public string CreateOperatorId { get; set; }
        public string CreateOperatorName { get; set; }
        /// <summary>
        /// A string here but a bool in CaregiversInfo, so the code that fills this property chooses
        /// its text form.
        /// </summary>
        public string IsFirst { get; set; }
        public string IdImages { get; set; }
        /// <summary>
        /// The lower-camel casing matches the same-named CaregiversInfo properties and differs from
        /// the rest of this class.
        /// </summary>
        public string relationShip { get; set; }
        public string faceImages { get; set; }
        /// <summary>
        /// Has no counterpart in CaregiversInfo, so it must be filled from another source.
        /// </summary>
        public string detectionResult { get; set; }
        /// <summary>
        /// CaregiversInfo has no flag with this name, only InvalidTime and InvalidOperatorId.
        /// </summary>
        public string flagInvalid { get; set; }
        public string termOfValidity { get; set; }
        public string infoSource { get; set; }
    }
}
