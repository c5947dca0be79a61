namespace ZYUtilTools
{
    /// <summary>
    /// 缓存的字典类别（DictCache 按此取字典表）
    /// </summary>
    public enum HisDictType
    {
        Country,
        Province,
        City,
        Town,
        Profession,
        Price_计量单位,
        Sex
    }
}
