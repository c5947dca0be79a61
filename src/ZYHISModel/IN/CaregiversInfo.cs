using System;

namespace ZYHISModel.IN
{
    /// <summary>
    /// 住院患者的陪护人（表 CAREGIVERS_INFO）
    /// </summary>
    public class CaregiversInfo
    {
        public decimal CaregiversId { get; set; }

        public string CaregiversName { get; set; }

        public string IdCard { get; set; }

        public decimal PatInHosId { get; set; }

        public string TelePhone { get; set; }

        public int AddressId { get; set; }

        public int SexId { get; set; }

        /// <summary>
        /// 流行病学史
        /// </summary>
        public string Epidemiology { get; set; }

        public string CaregiverTypeCode { get; set; }

        public string CaregiverTypeName { get; set; }

        /// <summary>
        /// 身份证为空的原因
        /// </summary>
        public string IdCardEmptyReason { get; set; }

        /// <summary>
        /// 陪护人的门诊患者ID
        /// </summary>
        public decimal CaregiversOutPatId { get; set; }

        public DateTime CreateTime { get; set; }

        public string CreateOperatorId { get; set; }

        public DateTime InvalidTime { get; set; }

        public string InvalidOperatorId { get; set; }

        /// <summary>
        /// 证件照片（存于 ID_IMAGE）
        /// </summary>
        public string IdImages { get; set; }

        /// <summary>
        /// 与患者关系（存于 RELATIONSHIP）
        /// </summary>
        public string relationShip { get; set; }

        /// <summary>
        /// 人脸照片（存于 FACE_IMAGE）
        /// </summary>
        public string faceImages { get; set; }

        /// <summary>
        /// 有效期
        /// </summary>
        public string termOfValidity { get; set; }

        /// <summary>
        /// 本次是否到访：0 到访 1 未到访 2 待核酸结果
        /// </summary>
        public int infoSource { get; set; }

        /// <summary>
        /// 患者的第一位陪护人（存于 FLAG_FIRST）
        /// </summary>
        public bool IsFirst { get; set; }
    }
}
