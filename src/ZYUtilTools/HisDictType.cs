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
        /// <summary>
        /// 国家、省、市、县区的另一写法（同一字典）
        /// </summary>
        COUNTRY = Country,
        PROVINCE = Province,
        CITY = City,
        TOWN = Town,
        Profession,
        Price_计量单位,
        Sex,

        /// <summary>
        /// 诊断字典（以下四类均为表 DIAGNOSIS）
        /// </summary>
        PublicDiseaseDictionary,
        DictDiag,
        ZPBH_CNMED_XIE_XML,
        MZ_ZD_CODE,

        /// <summary>
        /// 处方笺（表 RECIPE）
        /// </summary>
        RECIPE,

        /// <summary>
        /// 卡类型（表 OUT_CARD_TYPE）
        /// </summary>
        HIS_DICT_OUT_CARD_TYPE,

        /// <summary>
        /// 地址（表 ADDRESS）
        /// </summary>
        地址信息 = 13,
        Address = 地址信息,
        GetAddress = 地址信息,

        /// <summary>
        /// 民族（表 NATION）；CategoryNation 为另一写法
        /// </summary>
        Nations,
        CategoryNation = Nations,

        /// <summary>
        /// 性别的另一写法
        /// </summary>
        CategorySex = Sex,

        /// <summary>
        /// 全部支付方式（表 PAY_TYPE）
        /// </summary>
        AllPayType = Nations + 1,

        /// <summary>
        /// 门诊支付方式：同 AllPayType
        /// </summary>
        OUT_PAYMENTMETHOD = AllPayType,

        /// <summary>
        /// 费别（表 CHARGE_CLASS）
        /// </summary>
        HisAreaDict = 100,
        /// <summary>
        /// 用法（表 USAGES）
        /// </summary>
        INJONE_DOSE_UNIT = 101,
        /// <summary>
        /// 频次（表 FREQUENCIES）
        /// </summary>
        INJONE_FREQUENCY = 102
    }
}
