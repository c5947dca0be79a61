using System.ServiceModel;

namespace HISWebService.WebServiceForPelsaDex
{
    /// <summary>
    /// WCF contract. The documented MakeOrderForPelsaDex reply carries its own ApiCode, Succ and
    /// ErrorMsg, so a reply that arrives normally may still report failure, and callers need to
    /// check Succ rather than rely on a WCF fault. Amounts in the sample, such as 5.000 and 0.01,
    /// are text inside a string, so the contract itself does not type them.
    /// </summary>
    [ServiceContract]
    public interface IWebServiceForPelsaDex
    {

        /// <summary>
        /// Takes BusiCode and InValue with a capital I, while MakeOrderForPelsaDex uses inValue.
        /// Parameter names are SOAP element names and XML is case-sensitive, so each operation
        /// needs its own spelling.
        /// </summary>
        [OperationContract]
        string DoReferralForMz(string BusiCode, string InValue);
        //弹出扫码预约业务缴费发起的业务ID加密信息
        /// </remarks>
        /// <para>InValue</para>
        ///<Request ApiParm="1.0" Service="MakeOrderForPelsaDex">
        /// <OrderId></OrderId>
        /// <OrderTime>2019-06-03 11:26:29</OrderTime>
        /// <PatType>2B</PatType>
        /// <HospCode></HospCode>
        /// <HospName></HospName>
        /// <CertNo></CertNo>
        /// <CertName></CertName>
        /// <CertType>01</CertType>
        /// <IdCode></IdCode>
        /// <AppointCode></AppointCode>
        /// <HisOrderId></HisOrderId>
        /// <HisbusinessType>2</HisbusinessType>
        /// <orderItems>
        ///     <orderItem>
        ///         <itemName>洗耳道</itemName>
        ///         <itemCode>洗耳道</itemCode>
        ///         <itemCount>1</itemCount>
        ///         <itemPrice>5.000</itemPrice>
        ///         <itemTotalPrice>7.000</itemTotalPrice>
        ///         <itemClass>处方药</itemClass>
        ///         <itemTimes></itemTimes>
        ///         <d_itemTimes></d_itemTimes>
        ///         <itemDays></itemDays>
        ///         <itemPerDose>每日一次</itemPerDose>
        ///         <itemStandard>处方组别1一付</itemStandard>
        ///         <itemMemo></itemMemo>
        ///     </orderItem>
        /// </orderItems>
        /// <HisAppName></HisAppName>
        /// <HisMersign></HisMersign>
        /// <HisOrderNo></HisOrderNo>
        /// <InDateTime>2019-06-03 11:26:29</InDateTime>
        /// <ExpireDateTime>2019-06-03 13:26:29</ExpireDateTime>
        /// <ReferralId></ReferralId>
        /// <b2pAppName></b2pAppName>
        /// <amount>0.01</amount>
        /// <SURPLUS_NO></SURPLUS_NO>
        /// <HZXM></HZXM>
        /// <YLKH></YLKH>
        /// <ARRIVAL_TIME></ARRIVAL_TIME>
        /// <SERIAL></SERIAL>
        /// <SUB_SERIAL></SUB_SERIAL>
        /// <BILL_NO></BILL_NO>
        /// <TICKET_NO></TICKET_NO>
        /// <PATIENT_ID></PATIENT_ID>
        /// <DOCTORNAME></DOCTORNAME>
        /// <DOCTORCODE></DOCTORCODE>
        /// <DEPTNAME>儿科门诊</DEPTNAME>
        /// <DEPTCODE></DEPTCODE>
        /// <NODECODE>coordination</NODECODE>
        /// <NODENAME></NODENAME>
        /// <AREACODE></AREACODE>
        /// <AREANAME></AREANAME>
        /// <CONIZATION></CONIZATION>
        /// </Request>
        /// </code>
        /// <para>OutValue</para>
        ///<Response>
        ///  <ApiCode>0</ApiCode>
        ///  <Succ>true</Succ>
        ///  <ErrorMsg></ErrorMsg>
        ///  <DataList>
        ///    <priceInfo>
        ///      <totalFee></totalFee>//总费用
        ///      <perType></perType>//个人支付类型A-A0类 B-B1类 空-无对应待遇
        ///      <perFee></perFee>//个人支付费用
        ///      <insFee></insFee>//医保支付费用
        ///      <balanceAcct></balanceAcct>//医保支付账户明细（此处为空）
        ///      <insDetail>
        ///        <HXM></HXM>//医保人员姓名
        ///        <HYLKH></HYLKH>//医保人员编号
        ///        <INSTY></INSTY>//医保类型 0-城镇职工  1-城镇居民
        ///        <INSDENO></INSDENO>//医保证件号码
        ///        <HLEVEL></HLEVEL>//人员级别
        ///        <TOTAL_FEE></TOTAL_FEE>//总金额
        ///        <COY_FEE></COY_FEE>//自费金额
        ///        <EXP_CFEE></EXP_CFEE>//除外支付金额
        ///        <HEMPF></HEMPF>//起付段自付金额
        ///        <HOSPF_1></HOSPF_1>
        ///        <HOSPF_2></HOSPF_2>
        ///        <HOSPF_3></HOSPF_3>
        ///        <SPTLF></SPTLF>//特殊病种超限额费用
        ///        <CCOVF></CCOVF>//超最大支付
        ///        <UCOVF></UCOVF>//超封顶线费用（贫困补助）
        ///        <PUB_FEE></PUB_FEE>//公务员补助
        ///        <CIVIL_FEE></CIVIL_FEE>//公检法补助
        ///        <OCOVF></OCOVF>//其他门诊特殊费用
        ///        <ARMY_FEE></ARMY_FEE>//军残补助
        ///        <ARMY_FEE></ARMY_FEE>//军残补助
        ///        <ARMY_DEAL_FEE></ARMY_DEAL_FEE>//军残补助超标金额
        ///        <URAP></URAP>//政策自负
        ///        <ZFY></ZFY>//政策自负
        ///        <ZFE></ZFE>//自付二
        ///        <ZFE2></ZFE2>//自付二
        ///        <POL_SPECCP></POL_SPECCP>//特定病种标志
        ///        <POL_SPECMED></POL_SPECMED>//门慢门特标志
        ///        <M31></M31>//商保垫付
        ///        <YF1></YF1>//医药费垫付
        ///      </insDetail>
        ///    </priceInfo>
        ///  </DataList>
        ///</Response>
        [OperationContract]
        string MakeOrderForPelsaDex(string inValue);
    }

}
