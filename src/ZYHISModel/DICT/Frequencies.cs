/*
 * One medication frequency: id and name.
 */
namespace ZYHISModel.DICT
{
    /// <summary>
    /// 用药频次字典：表 FREQUENCIES
    /// </summary>
    public class Frequencies
    {
        public decimal FrequencyId { get; set; }

        public string FrequencyName { get; set; }
    }
}
