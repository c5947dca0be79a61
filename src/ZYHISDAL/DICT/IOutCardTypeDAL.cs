using System.Data;

namespace ZYHISDAL.DICT
{
    /// <summary>
    /// 卡类型（表 OUT_CARD_TYPE）
    /// </summary>
    public interface IOutCardTypeDAL
    {
        DataSet SelectAllCardType();
    }
}
