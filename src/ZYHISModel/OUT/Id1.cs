/*
 * Carries the context of a pushed message as plain strings, including the visiting time, which is
 * text rather than a parsed DateTime.
 */
namespace ZYHISModel.OUT
{
    /// <summary>
    /// 推送消息的上下文：患者、科室、项目、时间
    /// </summary>
    public class Id1
    {
        public string outpatcode { get; set; }

        public string username { get; set; }

        public string visitingdepartment { get; set; }

        public string checkitem { get; set; }

        public string departmentlocation { get; set; }

        public string visitingtime { get; set; }
    }
}
