/*
 * Emits the same staff message as PRPM_IN301010UV01, but the overridden Interaction renames the
 * root, schema, interactionId and trigger code.
 */
namespace HISWebService.ServiceforHLHT.DTO
{
    /// <summary>
    /// 医护人员信息更新消息（PRPM_IN303010UV01），内容同新增消息
    /// </summary>
    public class PRPM_IN303010UV01 : PRPM_IN301010UV01
    {
        protected override string Interaction
        {
            get { return "PRPM_IN303010UV01"; }
        }
    }
}
