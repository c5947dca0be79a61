using ZYHISModel;

namespace ZYHISBLLComm
{
    /// <summary>
    /// 修改住院患者的参数
    /// </summary>
    public class ParamInPats
    {
        public InPats InPatsModel { get; set; }
    }
}
