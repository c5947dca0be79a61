namespace ZYHISBLLComm.Wards
{
    /// <summary>
    /// 换床时患者随之更新的信息
    /// </summary>
    public class PatChangeBedType
    {
        /// <summary>
        /// 换床类型，记为床位使用记录的操作类型
        /// </summary>
        public int ChangeBedType { get; set; }

        /// <summary>
        /// 在院科室
        /// </summary>
        public string PatClinicId { get; set; }

        /// <summary>
        /// 主治医师
        /// </summary>
        public string PatInChargeDocId { get; set; }

        /// <summary>
        /// 住院医师
        /// </summary>
        public string PatInHosDocId { get; set; }

        public string ManageBedNurseId { get; set; }

        public int NursingClass { get; set; }
    }
}
