using System.ServiceModel;

namespace HISWebService.ReadCard
{
    /// <summary>
    /// GetLengthVsCardType takes no arguments, so every call sends an identical request. GetCardNo
    /// receives all patient fields inside one string whose layout the contract does not check.
    /// </summary>
    [ServiceContract]
    public interface IReadCard
    {
        [OperationContract]
        void DoWork();
        //获取各类卡号类型和固定长度
        //<Request>
        //  <DataList>
        //   <Data>
        //     <CardType></CardType> //卡类型 0：输入门诊号挂号；1：输入ID挂号；2：输入IC卡号挂号；3：输入磁卡号挂号；
        //     <CardInputLength></CardInputLength>//卡号要求输入的固定长度
        //     <Description></Description>//描述
        //  </Data>
        //</DataList>
        //</Request>
        [OperationContract]
        string GetLengthVsCardType();
        /// <summary>
        ///  通过病人信息获取相应卡号
        /// </summary>
        /// <param name="inValue"><PatInfo> 
        /// <SocialNo>社保</SocialNo> 
        /// <IDNo>证件</IDNo>
        /// <OpCardNo>门诊卡</OpCardNo> 
        /// <Name>姓名</Name> 
        /// <Addr>地址</Addr> 
        /// <Sex>性别</Sex> 
        /// <Phone>电话</Phone>
        /// <MAC>Mac地址</MAC>
        /// <Nation></Nation>//民族
        /// </PatInfo></param>
        [OperationContract]
        string GetCardNo(string inValue);
    }
}
