/*
 * Holds the request and result fields used for outpatient registration, payment, prepayment,
 * settlement and trade records. The constructor gives most fields non-null starting values: empty
 * strings, -1 for ids and UserSysId, fresh model objects and lists, fundPropId 1 and
 * PublicParaIsTrue true. CardType 1 comes from the base constructor, which runs first. Reset does
 * nothing and Validate always returns an empty string, so this class performs no checks of its
 * own.
 */
using ZYHISBLLMZSK;
using System.Collections.Generic;

namespace HISWebService
{
    public class WebServiceXmlFormEntity : WebServiceXmlForm
    {
        /// <summary>
        /// Members not set here keep C# defaults. patInHosId, chargeClassId and IsDrugOrCharge are
        /// 0, and DoCashByRegisterId is false. beginDate, endDate, InputCode, IsMzOrZy,
        /// invoiceMainIds, TradeOrder, TradePayList and both network settle objects are null.
        /// </summary>
        public WebServiceXmlFormEntity()
        {
            ResultFlag = "";
            ErrMsg = "";
            OutPatCode = "";
            // UserSysId is a string, so "-1" replaces the null default it would otherwise have.
            UserSysId = "-1";
            // These are fresh empty objects and lists, so callers can add to payModelList and
            // outPayMentModel without checking for null.
            outPat = new ZYHISModel.OutPAT();
            outPatId = -1;
            payModelList = new List<ZYHISModel.OutPrepayPaymentRecord>();
            outPayMentModel = new List<ZYHISModel.OutPayment>();
            PrepayPara = new ZYHISBLLComm.ParamPrepay();
            prePayId = -1;
            passward = "";
            PatInHosCode = "";
            flageExe = 0;
            InvoiceCode = "";
            NetBillNo = "";
            idCardNo = "";
            PublicParaIsTrue = true;
            fundPropId = 1;
            patAccount = new ZYHISModel.COMM.PatAccount();
            // The AUTO_ID set is held as a string and starts as "-1" rather than empty.
            OutOrderChargeTmpAutoIds = "-1";
            from_PrintOwnOrMzsk = "";
        }

        /// <summary>
        /// 挂号对象
        /// </summary>
        public ZYHISBLLMZSK.ParamRegisterCreate Regmodel = new ParamRegisterCreate()
        {
            OutPatInfo = new ZYHISModel.OutPAT(),
            RegisterInfo = new ZYHISModel.RegisterInfo(),
            PayList = new List<ZYHISModel.OutPayment>(),
            WorkStationInfo = new ZYHISModel.WorkStation()
        };

        /// <summary>
        /// 门诊患者身份证号
        /// </summary>
        public string idCardNo { get; set; }

        /// <summary>
        /// 门诊患者信息
        /// </summary>
        public ZYHISModel.OutPAT outPat { get; set; }

        /// <summary>
        /// 医疗卡信息
        /// </summary>
        public ZYHISModel.COMM.PatAccount patAccount { get; set; }

        /// <summary>
        /// 医疗卡使用类别
        /// </summary>
        public int fundPropId { get; set; }

        /// <summary>
        /// 预存费用列表
        /// </summary>
        public List<ZYHISModel.OutPrepayPaymentRecord> payModelList { get; set; }

        /// <summary>
        /// 密码
        /// </summary>
        public string passward { get; set; }

        /// <summary>
        /// 住院流水
        /// </summary>
        public decimal patInHosId { get; set; }
        /// <summary>
        /// 发票或结算类型ID
        /// </summary>
        public int chargeClassId { get; set; }

        /// <summary>
        /// 开始时间
        /// </summary>
        public string beginDate { get; set; }
        /// <summary>
        /// 结束时间
        /// </summary>
        public string endDate { get; set; }
        /// <summary>
        /// 结算方式及其金额实体
        /// </summary>
        public List<ZYHISModel.OutPayment> outPayMentModel { get; set; }
        /// <summary>
        /// 门诊病人Id
        /// </summary>
        public decimal outPatId { get; set; }
        /// <summary>
        /// 事物键
        /// </summary>
        public decimal[] invoiceMainIds { get; set; }
        /// <summary>
        /// 门诊预交金组合对象
        /// </summary>
        public ZYHISBLLComm.ParamPrepay PrepayPara { get; set; }
        /// <summary>
        /// 住院号
        /// </summary>
        public string PatInHosCode { get; set; }
        /// <summary>
        /// 预存金ID
        /// </summary>
        public decimal prePayId { get; set; }
        /// <summary>
        /// 是否执行退费
        /// </summary>
        public decimal flageExe { get; set; }
        /// <summary>
        /// 门诊结算医保信息
        /// </summary>
        public ZYHISModel.ReimInterface.OutNetworkSettleMain OutNetworkSettleMain { get; set; }
        /// <summary>
        /// 住院结算医保信息
        /// </summary>
        public ZYHISModel.ReimInterface.InNetworkSettleMain InNetworkSettleMain { get; set; }
        /// <summary>
        /// 门诊次数
        /// </summary>
        public string NetBillNo { get; set; }
        /// <summary>
        /// 电子发票号
        /// </summary>
        public string InvoiceCode { get; set; }
        /// <summary>
        /// 医疗卡效验密码
        /// </summary>
        public string InputCode { get; set; }
        /// <summary>
        /// 药品还是费用
        /// </summary>
        public int IsDrugOrCharge { get; set; }
        /// <summary>
        /// 判断是否经过公共参数校验
        /// </summary>
        public bool PublicParaIsTrue { get; set; }
        /// <summary>
        /// 住院还是门诊
        /// </summary>
        public string IsMzOrZy { get; set; }
        /// <summary>
        /// 交易记录实体信息
        /// </summary>
        public ZYHISModel.OUT.TradeOrder TradeOrder { get; set; }
        /// <summary>
        /// 交易记录支付实体列表
        /// </summary>
        public List<ZYHISModel.OUT.TradePayRecord> TradePayList { get; set; }
        /// <summary>
        /// 退费根据挂号ID进行退费退款
        /// </summary>
        public bool DoCashByRegisterId { get; set; }

        /// <summary>
        /// 处方临时表AUTO_ID集
        /// </summary>
        public string OutOrderChargeTmpAutoIds { get; set; }

        /// <summary>
        /// 打印界面调用传入标识（1:表示门诊缴费、2:病人缴费门诊补录、3:医疗卡查询进入）
        /// </summary>
        public string from_PrintOwnOrMzsk { get; set; }

        #region 私有方法

        /// <summary>
        /// This is empty: calling Reset leaves every field unchanged.
        /// </summary>
        protected override void Reset()
        {
        }

        /// <summary>
        /// Returns an empty string whatever the field values are.
        /// </summary>
        protected override string Validate()
        {
            return "";
        }


        #endregion
    }
}
