/*
 * A read-only id-and-name contract; DictItem implements it with settable properties.
 */
namespace ZYHISModel
{
    /// <summary>
    /// 通用字典项
    /// </summary>
    public interface IDict
    {
        decimal Id { get; }

        string Name { get; }
    }
}
