/*
 * A plain result holder with a success flag and an error message that defaults to empty.
 */
namespace HISWebService.MedicalCommunity
{
    /// <summary>
    /// 医疗社区平台的应答：是否成功、失败原因
    /// </summary>
    public class McuOutParam2
    {
        public bool success;
        public string errMsg = "";
    }
}
