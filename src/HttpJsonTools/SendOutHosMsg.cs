/*
 * When serialized by Json.NET, property names go out unchanged, so these lowercase names are the
 * exact JSON keys the receiver gets.
 */
namespace HttpJsonTools
{
    /// <summary>
    /// 推送给患者的出院消息（POST 到护士站消息推送地址的 JSON）
    /// </summary>
    public class SendOutHosMsg
    {
        public string hisCardNo { get; set; }
        public string hospitalCode { get; set; }
        public string type { get; set; }
        public string diagnosisType { get; set; }
        public string diagnosis { get; set; }
        public string doctorName { get; set; }
        public string content { get; set; }
        public string title { get; set; }
        public string patientName { get; set; }
    }
}
