using ZYHISModel;

namespace ZYHISBLLComm.DICT
{
    /// <summary>
    /// 通用字典（按类别取字典用基类的 GetDict）
    /// </summary>
    public class CustomDictBL : AbstractBLL
    {
        public CustomDictBL(HISDataObj hisDataObj)
            : base(hisDataObj)
        {
        }
    }
}
