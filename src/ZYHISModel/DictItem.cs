namespace ZYHISModel
{
    /// <summary>
    /// 通用字典项：ID 与名称
    /// </summary>
    public class DictItem : IDict
    {
        public decimal Id { get; set; }

        public string Name { get; set; }
    }
}
