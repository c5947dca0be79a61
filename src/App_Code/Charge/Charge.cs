/*
 * Exposes a web service whose public methods each take an XML string, read fields from it with
 * XmlDocument, call data-access and business classes, and return an XML reply built by string
 * concatenation. GetChargePriceByContent lists price items with their child items, while
 * AddOutChargeTemp saves health-exam temporary outpatient charge rows in one transaction and can
 * then call AchieveCardPayFunction to settle them from the patient's card account. The other
 * methods delete temporary rows, map old invoice details to reissued ones, request or cancel
 * refunds, and list invoice details. Several methods fill the shared hisDataObj with the
 * operator's user, department and hospital before any business class reads it, and
 * AchieveCardPayFunction replaces the shared transfer field with a new transaction. The meaning of
 * resultStatus differs between methods, so each reply is read by its own codes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.ServiceModel;
using System.ServiceModel.Web;
using System.Text;
using System.Xml;
using ZYHISDAL.COMM;
using System.Data;
using ZYHISModel.Order;
using ZYHISBLLAdmin.DICT;
using ZYHISModel.OUT;
using ZYHISDAL;
using ZYHISModel.COMM;
using System.Collections;
using ZYUtilTools;
using ZYHISDAL.Charge;
using ZYHISModel.Charge;
using ZYHISModel.InHos;
using ZYHISModel.InHos.ZYInHosVO;
using ZYHISBLLMZSK.REFINV;
using ZYHISModel.DICT;
using ZYHISModel.Diagnose;
using ZYHISBLLZYGL;
using ZYHISBLLZYGL.InHos;
using ZYHISBLLDRUG.OutDrug;
using System.ServiceModel.Activation;
using ZYHISDAL.Order;
using ZYHISBLLComm.CardPayment;
using ZYHISBLLZYGL.Exchange;
using ZYHISBLLZYGL.Nursing;
using ZYHISModel.ZYLogEntity;
using ZYHISBLLMZYSZ.InHos.Card;
using ZYHISBLLZYGL.HealthMedical;
using ZYHISModel;
using ZYHISBLLComm;
using ZYHISDAL.Out;
using ZYHISBLLComm.Order;
using ZYHISBLLMZSK;


namespace HISWebService.Charge
{
    /// <summary>
    /// 计费服务
    /// </summary>
    [System.ComponentModel.DesignerCategory("code")]
    [System.Web.Services.WebServiceBinding(Name = "", Namespace = "")]
    [ServiceBehavior(IncludeExceptionDetailInFaults = true)]
    public class Charge : ZYHISBLLComm.AbstractBLL, ICharge
    {

        public void DoWork()
        {
        }

        /// <summary>
        /// 查询计价项目及其子项目
        /// </summary>
        /// <param name="inValue">
        /// <root>
        ///	<inputCode>项目名称/简拼/编码</inputCode>
        ///	<hospitalId>医院号</hospitalId>
        ///	<isAll>是否启用所有的计价</isAll>
        ///	</root>
        /// </param>
        /// <returns>
        /// <root>
        ///	<IsSuccess>是否成功(0:不成功，1:成功)</IsSuccess>
        ///	<ErrMsg>错误消息</ErrMsg>
        ///	<ChargePrice>
        ///	<ChargePriceInfo>
        ///	<ChargeId></ChargeId>
        ///	<ChargeCode></ChargeCode>
        ///	<ChargeName></ChargeName>
        ///	<InputCode></InputCode>
        ///	<Price></Price>
        ///	<Spec></Spec>
        ///	<FlagInvalid></FlagInvalid>
        ///	<MeasureUnitId></MeasureUnitId>
        ///	<MeasureUnitName></MeasureUnitName>
        ///	<InvoiceItemId></InvoiceItemId>
        ///	<InvoiceItemName></InvoiceItemName>
        ///	<AccountItemId></AccountItemId>
        ///	<AccountItemName></AccountItemName>
        ///	<MedRecItemId></MedRecItemId>
        ///	<MedRecItemName></MedRecItemName>
        ///	<BillItemId></BillItemId>
        ///	<BillItemName></BillItemName>
        ///	<FinanceItemId></FinanceItemId>
        ///	<FinanceItemName></FinanceItemName>
        ///	<FlagModify></FlagModify>
        ///	<FlagOut></FlagOut>
        ///	<FlagClinic></FlagClinic>
        ///	<ChargeType></ChargeType>
        ///	<ExeDeptId></ExeDeptId>
        ///	<ExeDeptName></ExeDeptName>
        ///	<PubType></PubType>
        ///	<ChargePriceChildInfo>
        ///	<ChildPriceId></ChildPriceId>
        ///	<ChildChargeName></ChildChargeName>
        ///	<ChildPrice></ChildPrice>
        ///	<ChildAmount></ChildAmount>
        ///	</ChargePriceChildInfo>
        ///	</ChargePriceInfo>
        ///	</ChargePrice>
        ///	</root>
        /// </returns>
        public string GetChargePriceByContent(string inValue)
        {
            XmlDocument xmlDoc = new XmlDocument();
            // Clearing the resolver keeps LoadXml from resolving DTDs or external entities named
            // in the request; every parser in this class sets it before loading.
            xmlDoc.XmlResolver = null;
            // Nothing in this method is wrapped in try, so malformed XML or a missing required
            // node escapes as an exception to the service layer, where
            // IncludeExceptionDetailInFaults sends its detail back to the caller.
            xmlDoc.LoadXml(inValue);
            // GetXmlNodeValue dereferences the node it finds, so a missing inputCode or hospitalId
            // node throws; both are required.
            string inputCode = GetXmlNodeValue(xmlDoc, "root", "inputCode");
            string hospitalId = GetXmlNodeValue(xmlDoc, "root", "hospitalId");
            string isAll = "0";
            try
            {
                // isAll is optional: a missing node throws inside GetXmlNodeValue and the catch
                // keeps "0", and an empty element also becomes "0". Any other text, such as "1",
                // is passed to the query unchanged.
                isAll = GetXmlNodeValue(xmlDoc, "root", "isAll") == "" ? "0" : GetXmlNodeValue(xmlDoc, "root", "isAll");
            }
            catch (Exception)
            { }
            DataSet chargePriceDS=new DataSet();
            IChargePriceDAL chargePriceDal = GetDALInstance<IChargePriceDAL>();
            // The main query returns one row per matching price item, filtered by the input text,
            // the hospital and the isAll switch; the child query below depends on its CHARGE_ID
            // column.
            chargePriceDS = chargePriceDal.SelectChargPriceDsForWebService(
               inputCode, hospitalId, isAll);
            // Every CHARGE_ID is gathered so that all child rows can be fetched in a single query
            // instead of one query per main item.
            List<string> chargeIdList = new List<string>();
            foreach (DataRow dr in chargePriceDS.Tables[0].Rows)
            {
                chargeIdList.Add(dr["CHARGE_ID"].ToString());
            }
            DataSet chargePriceChildDs = new DataSet(); 
            // The ids are joined with commas, for example rows 12 and 15 give "12,15"; when the
            // main query returns no rows the string is empty.
            string id = string.Join(",",chargeIdList);//拼接主计价的id
            chargePriceChildDs = chargePriceDal.SelectChargeChildPriceDs(id);
            StringBuilder sb = new StringBuilder();
            sb.Append(@"<?xml version=""1.0"" encoding=""utf-8"" standalone=""yes"" ?><root>");
            // The reply distinguishes a null dataset ("数据异常") from an empty result ("无计价数据"); both
            // report IsSuccess 0 and carry no ChargePrice element.
            if (chargePriceDS == null) 
            {
                sb.Append(@"<IsSuccess>0</IsSuccess>");
                sb.Append(@"<ErrMsg>数据异常</ErrMsg>");
            }
            else if (chargePriceDS.Tables[0].Rows.Count == 0)
            {
                sb.Append(@"<IsSuccess>0</IsSuccess>");
                sb.Append(@"<ErrMsg>无计价数据</ErrMsg>");
            }
            else
            {
                sb.Append(@"<IsSuccess>1</IsSuccess>");
                sb.Append(@"<ErrMsg></ErrMsg>");
                sb.Append(@"<ChargePrice>");
                foreach (DataRow dr in chargePriceDS.Tables[0].Rows)
                {
                    sb.Append(@"<ChargePriceInfo>");
                    // Values are written straight into the markup; only the item name and the
                    // executing department name pass through SecurityElement.Escape, which
                    // replaces <, >, &, quotes and apostrophes with entities.
                    sb.Append(@"<ChargeId>" + dr["CHARGE_ID"].ToString());
                    sb.Append(@"</ChargeId><ChargeCode>" + dr["CHARGE_CODE"].ToString());
                    sb.Append(@"</ChargeCode><ChargeName>" + System.Security.SecurityElement.Escape(dr["CHARGE_NAME"].ToString()));
                    sb.Append(@"</ChargeName><InputCode>" + dr["INPUT_CODE"].ToString());
                    sb.Append(@"</InputCode><Price>" + dr["PRICE"].ToString());
                    sb.Append(@"</Price><Spec>" + dr["SPEC"].ToString());
                    sb.Append(@"</Spec><FlagInvalid>" + dr["FLAG_INVALID"].ToString());
                    sb.Append(@"</FlagInvalid><MeasureUnitId>" + dr["MEASURE_UNIT_ID"].ToString());
                    sb.Append(@"</MeasureUnitId><MeasureUnitName>" + dr["MEASURE_UNIT_NAME"].ToString());
                    sb.Append(@"</MeasureUnitName><InvoiceItemId>" + dr["INVOICE_ITEM_ID"].ToString());
                    sb.Append(@"</InvoiceItemId><InvoiceItemName>" + dr["INVOICE_NAME"].ToString());
                    sb.Append(@"</InvoiceItemName><AccountItemId>" + dr["ACCOUNT_ITEM_ID"].ToString());
                    sb.Append(@"</AccountItemId><AccountItemName>" + dr["ACCOUNT_NAME"].ToString());
                    sb.Append(@"</AccountItemName><MedRecItemId>" + dr["MED_REC_ITEM_ID"].ToString());
                    sb.Append(@"</MedRecItemId><MedRecItemName>" + dr["MED_REC_NAME"].ToString());
                    sb.Append(@"</MedRecItemName><BillItemId>" + dr["BILL_ITEM_ID"].ToString());
                    sb.Append(@"</BillItemId><BillItemName>" + dr["BILL_NAME"].ToString());
                    sb.Append(@"</BillItemName><FinanceItemId>" + dr["FINANCE_ITEM_ID"].ToString());
                    sb.Append(@"</FinanceItemId><FinanceItemName>" + dr["FINANCE_NAME"].ToString());
                    sb.Append(@"</FinanceItemName><FlagModify>" + dr["FLAG_MODIFY"].ToString());
                    sb.Append(@"</FlagModify><FlagOut>" + dr["FLAG_OUT"].ToString());
                    sb.Append(@"</FlagOut><FlagClinic>" + dr["FLAG_CLINIC"].ToString());
                    sb.Append(@"</FlagClinic><ChargeType>" + dr["CHARGE_TYPE"].ToString());
                    sb.Append(@"</ChargeType><ExeDeptId>" + dr["EXE_DEPT_ID"].ToString());
                    sb.Append(@"</ExeDeptId><ExeDeptName>" + System.Security.SecurityElement.Escape(dr["DEPT_NAME"].ToString()));
                    sb.Append(@"</ExeDeptName><PubType>" + dr["PUB_TYPE"].ToString());
                    sb.Append(@"</PubType>");
                    sb.Append(@"<ChargePriceChildInfo>");
                    // DataTable.Select filters the prefetched child rows with an expression such
                    // as "CHARGE_PRICE_ID =12", so each main item gets only its own children. A
                    // main item with no children still gets an empty ChargePriceChildInfo element.
                    foreach (DataRow childDr in chargePriceChildDs.Tables[0].Select("CHARGE_PRICE_ID =" + dr["CHARGE_ID"].ToString()))
                    {
                        // All children of one main item are written as repeated groups of four
                        // sibling elements inside a single ChargePriceChildInfo, with no wrapper
                        // element per child, so a reader must take them four at a time.
                        sb.Append(@"<ChildPriceId>" + childDr["CHILD_PRICE_ID"].ToString());
                        sb.Append(@"</ChildPriceId ><ChildChargeName>" + System.Security.SecurityElement.Escape(childDr["CHARGE_NAME"].ToString()));
                        sb.Append(@"</ChildChargeName><ChildPrice>" + childDr["CHILD_PRICE"].ToString());
                        sb.Append(@"</ChildPrice><ChildAmount>" + childDr["CHILD_AMOUNT"].ToString());
                        sb.Append(@"</ChildAmount>");
                    }
                    sb.Append(@"</ChargePriceChildInfo>");
                    sb.Append(@"</ChargePriceInfo>");
                }
                sb.Append(@"</ChargePrice>");
            }
            sb.Append(@"</root>");
            return sb.ToString();
        }

        /// <summary>
        /// 保存体检临时计费项目，并按需进行卡支付结算
        /// </summary>
        /// <param name="inValue">
        /// <root>
        ///	<outPatId>病人id</outPatId>
        ///	<id1>收费类型</id1>
        ///	<chargeClassId>计费费别</chargeClassId>
        ///	<patTypeId>病人费别id，默认给-1</patTypeId>
        ///	<hosCode></hosCode>
        ///	<operatorId></operatorId>
        ///	<operatorDeptId></operatorDeptId>
        ///	<startPay>是否启动计费 1-计费，0-不计费</startPay>
        ///	<charges>
        ///	<charge>
        ///	<chargeId></chargeId>
        ///	<docSysId></docSysId>
        ///	<billDeptId></billDeptId>
        ///	<exeDeptId></exeDeptId>
        ///	<Quantity></Quantity>
        ///	<preferAmount></preferAmount>
        ///	<isUseHisPrefer>是否使用his优惠规则</isUseHisPrefer>
        ///	<payPrice>项目单价</payPrice>
        ///	<chargeType></chargeType>
        ///	<col1></col1>
        ///	</charge>
        ///	</charges>
        ///	</root>
        /// </param>
        /// <returns>
        /// <root>
        ///	<saveChargeTmpStatus>不计费时：0-失败，1-成功</saveChargeTmpStatus>
        ///	<resultStatus>计费时：0-失败，1-成功，2-支付失败，3-收费成功但更新执行状态失败</resultStatus>
        ///	<errorInfo></errorInfo>
        ///	</root>
        /// </returns>
        public string AddOutChargeTemp(string inValue)
        {
            // isSuccess stays false when the request holds no charge nodes, so an empty charges
            // list rolls back and is reported as a failure with an empty error text.
            bool isSuccess = false;
            string errorMsg = "";
            string outPatId = "";
            // getAmount sums each row's GetAmount as computed from payPrice and quantity, before
            // the HIS preferential rules below may replace that row's GetAmount; this sum is the
            // figure AchieveCardPayFunction compares with the card balance.
            decimal getAmount=0;
            int chargeClassId = 1; //计费费别
            int patTypeId = -1; //病人费别
            string startPay = "1";//是否启动计费  1 -是计费; 0 -不计费
            string chargeName = "";//计费项目名称字符串
            IList<OutOrderChargeTmp> outOrderChargeTmpList = new List<OutOrderChargeTmp>(); //临时表对象列表
            IChargePriceDAL chargePriceDal = GetDALInstance<IChargePriceDAL>();          

            try
            {
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.XmlResolver = null;
                xmlDoc.LoadXml(inValue);
                // outPatId, id1, chargeClassId, hosCode and operatorId are required: indexing an
                // empty node list gives null and reading InnerText throws, which the outer catch
                // turns into isSuccess false and the exception message.
                outPatId = xmlDoc.SelectNodes("/root/outPatId")[0].InnerText;
                decimal id1 = Convert.ToDecimal(xmlDoc.SelectNodes("/root/id1")[0].InnerText);
                chargeClassId = Convert.ToInt32(xmlDoc.SelectNodes("/root/chargeClassId")[0].InnerText);
                try
                {
                    // patTypeId is optional; a missing or non-numeric value falls back to -1.
                    patTypeId = (Convert.ToInt32(xmlDoc.SelectNodes("/root/patTypeId")[0].InnerText)); //病人费别
                }
                catch (Exception)
                {
                    patTypeId = -1;
                }
                string hosCode = xmlDoc.SelectNodes("/root/hosCode")[0].InnerText;
                string operatorId = xmlDoc.SelectNodes("/root/operatorId")[0].InnerText;
                // operatorDeptId is read with GetXmlNodeValue, so a missing node also throws into
                // the outer catch.
                string operatorDeptId = GetXmlNodeValue(xmlDoc, "root", "operatorDeptId");//收费员科室
                try
                {
                    // startPay defaults to "1" when the node is missing or empty; any other text
                    // is kept as it is, and a value other than "0" or "1" skips payment and
                    // produces a reply holding only an empty root element.
                    startPay = GetXmlNodeValue(xmlDoc, "root", "startPay")==""?"1":GetXmlNodeValue(xmlDoc, "root", "startPay");
                }
                catch (Exception)
                {
                    startPay = "1";
                }
                XmlNodeList xmlNodeList = xmlDoc.SelectNodes("/root/charges/charge");
                #region 赋值医院和操作人信息
                // The operator, department and hospital are written into the shared hisDataObj
                // before FaceOutFee, FacePrefer and GetSysUserHospitalId use it, because those
                // classes read the caller context from it.
                if (hisDataObj == null)
                {
                    hisDataObj = new ZYHISModel.HISDataObj(LocDataBaseInfo.GetDataBaseNow());
                }
                hisDataObj.UserSysId = operatorId;
                hisDataObj.DeptId = operatorDeptId;
                hisDataObj.HospitalId = GetSysUserHospitalId(operatorId);
                #endregion
                #region 事务、流水号、计费类、优惠类
                //事务
                ITransfer chargeTransfer = new Transfer();
                ICreateSerial createSerialDAL = GetDALInstance<ICreateSerial>(chargeTransfer);
                FaceOutFee faceOutFee = new FaceOutFee(chargeTransfer, hisDataObj);  //计费类
                FacePrefer facePrefer = new FacePrefer(chargeTransfer, hisDataObj);
                #endregion
                #region 1.循环计价方式记录
                foreach (XmlNode xn in xmlNodeList)
                {
                    // The price item is looked up through chargePriceDal, which was created
                    // without chargeTransfer; an unknown chargeId throws and aborts the whole
                    // batch through the outer catch.
                    ChargePrice chargePrice = chargePriceDal.SelectChargePriceById(Convert.ToDecimal(xn.SelectNodes("chargeId")[0].InnerText));
                    if (chargePrice == null)
                    {
                        throw new Exception("未获取到对应计价项目，传入数据不正确");
                    }
                    OutOrderChargeTmp outOrderChargeTmp = new OutOrderChargeTmp();
                    outOrderChargeTmp.PatId = Convert.ToDecimal(outPatId);
                    outOrderChargeTmp.CardId = (-1);
                    outOrderChargeTmp.RegisterId = (-1);
                    outOrderChargeTmp.OrderMainId = (-1);
                    outOrderChargeTmp.IsExec = false;
                    // Each row draws a fresh OUT_ORDER_ID serial inside the transaction, so rows
                    // from one request never share an order id.
                    outOrderChargeTmp.OrderId = createSerialDAL.GetNewSerial("OUT_ORDER_ID");
                    outOrderChargeTmp.OrderNo = -1;
                    outOrderChargeTmp.DocSysId = xn.SelectNodes("docSysId")[0].InnerText;
                    outOrderChargeTmp.BillDeptId = xn.SelectNodes("billDeptId")[0].InnerText;
                    outOrderChargeTmp.ExeDeptId = xn.SelectNodes("exeDeptId")[0].InnerText;
                    //数量
                    try
                    {
                        // Quantity falls back to 1 when the node is missing or not numeric.
                        outOrderChargeTmp.Quantity = Convert.ToDecimal(xn.SelectNodes("Quantity")[0].InnerText);
                    }
                    catch (Exception)
                    {
                        outOrderChargeTmp.Quantity = 1;
                    }
                    outOrderChargeTmp.Unit = "";
                    //优惠
                    try
                    {
                        // preferAmount is read as a per-unit discount and scaled by quantity; for
                        // example a preferAmount of 5 with quantity 3 stores 15 in both
                        // PreferentialAmount and PreferAmount1. The quantity-1 branch gives the
                        // same result without the multiplication.
                        if (outOrderChargeTmp.Quantity == 1)
                        {
                            outOrderChargeTmp.PreferentialAmount = Convert.ToDecimal(xn.SelectNodes("preferAmount")[0].InnerText);//把优惠基数和优惠都放在总优惠里
                            outOrderChargeTmp.PreferAmount1 = Convert.ToDecimal(xn.SelectNodes("preferAmount")[0].InnerText);
                        }
                        else
                        {
                            outOrderChargeTmp.PreferentialAmount = Convert.ToDecimal(xn.SelectNodes("preferAmount")[0].InnerText) * outOrderChargeTmp.Quantity;//把优惠基数和优惠都放在总优惠里
                            outOrderChargeTmp.PreferAmount1 = Convert.ToDecimal(xn.SelectNodes("preferAmount")[0].InnerText) * outOrderChargeTmp.Quantity;
                        }
                        // Only the exact text "0" turns off HIS preferential recalculation. If
                        // preferAmount is missing or invalid, the exception skips this check, both
                        // discount fields become 0 and IsCanReGetPrefer keeps the value the model
                        // gives it.
                        if (xn.SelectNodes("isUseHisPrefer")[0].InnerText == "0")
                        {
                            outOrderChargeTmp.IsCanReGetPrefer = false;
                        }
                    }
                    catch (Exception)
                    {
                        outOrderChargeTmp.PreferentialAmount = 0;
                        outOrderChargeTmp.PreferAmount1 = 0;
                    }
                    // The stored unit price is the paid price plus the per-unit discount. For
                    // example payPrice 80 with a 15 discount over quantity 3 gives 80 + 15/3 = 85.
                    // The quantity-0 test avoids dividing by zero.
                    outOrderChargeTmp.Price = Convert.ToDecimal(xn.SelectNodes("payPrice")[0].InnerText) + (outOrderChargeTmp.Quantity == 0 ? 0 : outOrderChargeTmp.PreferentialAmount / outOrderChargeTmp.Quantity);
                    outOrderChargeTmp.ChargeId = Convert.ToDecimal(xn.SelectNodes("chargeId")[0].InnerText);
                    //实际计费费用=单价*数量
                    if (outOrderChargeTmp.Quantity == 1)
                    {
                        outOrderChargeTmp.Amount = Convert.ToDecimal(xn.SelectNodes("payPrice")[0].InnerText) + outOrderChargeTmp.PreferentialAmount;
                        outOrderChargeTmp.GetAmount = Convert.ToDecimal(xn.SelectNodes("payPrice")[0].InnerText);
                    }
                    else
                    {
                        outOrderChargeTmp.Amount = Convert.ToDecimal(xn.SelectNodes("payPrice")[0].InnerText) * outOrderChargeTmp.Quantity + outOrderChargeTmp.PreferentialAmount;
                        outOrderChargeTmp.GetAmount = Convert.ToDecimal(xn.SelectNodes("payPrice")[0].InnerText) * outOrderChargeTmp.Quantity;
                    }
                    outOrderChargeTmp.MedInsuranceAmount = 0;
                    getAmount = getAmount + outOrderChargeTmp.GetAmount;
                    outOrderChargeTmp.Spec = "";
                    outOrderChargeTmp.Dose = -1;
                    outOrderChargeTmp.DoseUnit = "";//剂量单位
                    outOrderChargeTmp.UsageId = -1;//用法
                    outOrderChargeTmp.FrequencyId = -1;//频次
                    // chargeType and col1 are read without a fallback, so a missing node in any
                    // charge throws and aborts the batch. col1 is later used as the combination
                    // key when invoices are grouped after payment.
                    outOrderChargeTmp.ChargeType = Convert.ToInt32(xn.SelectNodes("chargeType")[0].InnerText);
                    outOrderChargeTmp.IsInvalid = false;
                    outOrderChargeTmp.CreateTime = DateTime.Now;
                    outOrderChargeTmp.HospitalId = hosCode;
                    outOrderChargeTmp.IsGroup = false;
                    outOrderChargeTmp.GroupAmount = 1;
                    outOrderChargeTmp.IsStore = false;  //不扣库存
                    outOrderChargeTmp.IsDoc = false;
                    outOrderChargeTmp.OperatorId = operatorId;
                    outOrderChargeTmp.Col1 = xn.SelectNodes("col1")[0].InnerText;
                    outOrderChargeTmp.Col2 = "";
                    outOrderChargeTmp.Id1 = id1;
                    outOrderChargeTmp.Id2 = -2; //是否是挂号带出项目
                    outOrderChargeTmp.PresCode = "";  //处方编码
                    outOrderChargeTmp.ChargeClassId = chargeClassId;  //计费费别
                    outOrderChargeTmp.HisUseId = "";  //不再用HisUseId存放发药完成状态，直接拿IsExec判断
                    outOrderChargeTmp.SelfBurdenRatio = 100;   //日间手术自付比例 默认为全自付 100
                    //体检超级项目是否自动计价
                    string strIsTjSuperTmp = ZYHISBLLComm.ConfigMZSK.GetConfigValueForValue("CashItemSel", "IsTjSuperTmp");
                    // For rows whose id1 is 11, the super-item flag is copied from the price item
                    // only when the IsTjSuperTmp switch is "1" and is otherwise forced to false;
                    // for any other id1 it is always copied.
                    if (id1 == 11)
                    {
                        if (strIsTjSuperTmp == "1")
                        {//打开不处理超级项目
                            outOrderChargeTmp.IsSuper = chargePrice.IsSuper;//是否是超级项目
                        }
                        else
                        {//关闭不处理超级项目
                            outOrderChargeTmp.IsSuper = false;//是否是超级项目
                        }
                        
                    }
                    else
                    {
                        outOrderChargeTmp.IsSuper = chargePrice.IsSuper;//是否是超级项目
                    }
                    outOrderChargeTmp.ParentChargePriceId = Convert.ToDecimal(xn.SelectNodes("chargeId")[0].InnerText); //关联父皮表
                    outOrderChargeTmp.PreferAmount2 = 0;
                    outOrderChargeTmp.PreferAmount3 = 0;
                    outOrderChargeTmp.IsRegisterCharge = false;
                    outOrderChargeTmp.PatTypeId = -1;
                    outOrderChargeTmp.IsVerify = true;
                    // PatTypeId is first set to -1 and then overwritten, so the row always ends up
                    // with the patTypeId parsed from the request.
                    outOrderChargeTmp.PatTypeId = patTypeId;//病人费别
                    #region 优惠
                    // When recalculation is allowed, the HIS preferential rules recompute the
                    // row's amounts from its price, quantity, patient, departments and charge
                    // class, and these replace the figures derived from the request.
                    if (outOrderChargeTmp.IsCanReGetPrefer) {
                        OutCollectFeeItemBL chargeItemInterface = new OutCollectFeeItemBL(transfer, hisDataObj);
                        chargeItemInterface.BillingDeptId = outOrderChargeTmp.BillDeptId;
                        chargeItemInterface.ChargeClassId = outOrderChargeTmp.ChargeClassId;
                        chargeItemInterface.DocSysId = outOrderChargeTmp.DocSysId;
                        chargeItemInterface.ExeDepId = outOrderChargeTmp.ExeDeptId;
                        // Charge types above 100 are marked as not medicine; 100 and below are
                        // marked as medicine.
                        chargeItemInterface.isMed = (outOrderChargeTmp.ChargeType > 100) ? false : true;
                        chargeItemInterface.ItemId = outOrderChargeTmp.ChargeId;
                        chargeItemInterface.ItemName = "";
                        chargeItemInterface.OperatorId = hisDataObj.UserSysId;
                        chargeItemInterface.PatId = outOrderChargeTmp.PatId;
                        chargeItemInterface.PrescribeId = "-1";
                        chargeItemInterface.Price = outOrderChargeTmp.Price;
                        chargeItemInterface.Quantity = outOrderChargeTmp.Quantity;
                        chargeItemInterface.WorkstationId = hisDataObj.WorkStationId;
                        chargeItemInterface.PatTypeId = outOrderChargeTmp.PatTypeId;
                        chargeItemInterface.AutoId = -1;
                        chargeItemInterface.OrderId = outOrderChargeTmp.OrderId;
                        PreferentialSingleItemModel preferentialSingleItemModel = chargeItemInterface.GetPreferentialSingleItemModel();
                        //计算优惠计价项目
                        PreferentialReturnValue returnValue = facePrefer.GetSinglePreferentialPrice(preferentialSingleItemModel, 1);
                        // Amount, both discount fields and GetAmount are replaced by the rule
                        // result, while getAmount has already taken the earlier GetAmount, so the
                        // balance check uses the request-based figure.
                        outOrderChargeTmp.Amount = returnValue.Amount;
                        outOrderChargeTmp.PreferentialAmount = returnValue.TotalPreferAmount;
                        outOrderChargeTmp.PreferAmount1 = returnValue.TotalPreferAmount;
                        outOrderChargeTmp.GetAmount = returnValue.GetAmount;
                    }
                    #endregion
                    // The row is saved in chargeTransfer and recorded in the list and in the name
                    // string before isSuccess is checked, so a failing row still adds its name.
                    // The first failed save stops the loop.
                    isSuccess = faceOutFee.SaveOutOrderChargeTmp(outOrderChargeTmp);
                    outOrderChargeTmpList.Add(outOrderChargeTmp);
                    // Names are collected as "A,B," with a trailing comma, which is trimmed before
                    // the reminder message is built.
                    chargeName = chargeName + chargePrice.ChargeName + ",";
                    if (isSuccess == false)
                    {
                        break;
                    }
                }
                #endregion
                #region 2.保存或回滚
                // Because the loop stops at the first failed save, isSuccess being true here means
                // every row was saved and the whole batch can be committed.
                if (isSuccess)
                {
                    chargeTransfer.ExecuteAll();
                }
                else
                {
                    chargeTransfer.RollbackTran();
                }
                #endregion
            }
            catch (Exception ex)
            {
                // Any exception during parsing or saving is reported only through errorMsg;
                // isSuccess false then decides both the reply code and whether payment and
                // reminders run.
                isSuccess = false;
                errorMsg = ex.Message;
            }
            #region 体检自动计费 支付方式
            string IsSendChargeInfo = ZYHISBLLComm.ConfigMZSK.GetConfigValueForValue("CybeNixChargeInfo", "IsSendChargeInfo");
            // Payment runs only after the rows have been committed and startPay is "1".
            if (isSuccess && startPay=="1")
            {
                // 调用自动计费功能
                outOrderChargeTmpList.Clear();
                // This FaceOutFee is built on the shared transfer field, not on chargeTransfer,
                // which has already been committed or rolled back.
                FaceOutFee faceOutFee = new FaceOutFee(transfer, hisDataObj);  //计费类
                outOrderChargeTmpList = faceOutFee.GetHealthExamOutOrderChargeTmpByPatId(Convert.ToDecimal(outPatId));
                if (outOrderChargeTmpList.Count > 0)
                {
                    // AchieveCardPayFunction returns "message_combsXml" when it reaches its end
                    // and a bare message on its early returns, which decides how the text is split
                    // below.
                    errorMsg = AchieveCardPayFunction(Convert.ToDecimal(outPatId), getAmount, outOrderChargeTmpList, chargeClassId);
                }
                else
                {
                    errorMsg = "未找到对应的体检临时计价项目，请确认当前患者是否存在有效的体检临时计价项目。";
                }
            }
            #endregion

            // Splitting on '_' separates the message from the combination XML. For example
            // "_<combs>…</combs>" gives an empty first part and the XML second, while
            // "支付时错误：余额不足!" gives a single part.
            string[] errorMsgArray = errorMsg.Split('_');
            // A reminder is pushed when the charges were saved but not paid: either startPay is
            // "0", or a message exists that does not contain "收费成功". It is also sent only when
            // isSuccess is true, the IsSendChargeInfo switch is "1" and the patient record has
            // IsCybeNix set.
            if (startPay == "0" || (!string.IsNullOrEmpty(errorMsgArray[0]) &&!errorMsgArray[0].Contains("收费成功")))
            {
                if (isSuccess && IsSendChargeInfo == "1")
                {
                    IOutPatDAL patDAL = GetDALInstance<IOutPatDAL>();
                    MainOrderBL mainOrderBll = new MainOrderBL(hisDataObj);
                    OutPAT outPat = patDAL.SelectOutPatByOPID(Convert.ToDecimal(outPatId));
                    if (outPat != null && outPat.IsCybeNix == true)
                    {
                        chargeName = chargeName.TrimEnd(',');
                        ZYHISModel.OUT.Data data = new ZYHISModel.OUT.Data();
                        data.title = "待缴费提醒";
                        data.describe = "您有待缴费项目，请及时查看";
                        data.content = "您有待缴费项目:" + chargeName;
                        DepartmentBL deptbll = new DepartmentBL(hisDataObj);
                        // The department comes from the operator's department stored in
                        // hisDataObj; when it is not found, the visiting department and location
                        // are sent as empty strings.
                        Department dept = deptbll.GetDepartmentById(hisDataObj.DeptId);
                        ZYHISModel.OUT.Id1 id = new ZYHISModel.OUT.Id1();  //上下文联系
                        id.outpatcode = outPat.OutPatCode;
                        id.username = outPat.PatName;
                        id.visitingdepartment = dept != null ? dept.DeptName : "";
                        id.checkitem = chargeName;
                        id.departmentlocation = dept != null ? dept.DeptAddress : "";
                        id.visitingtime = hisDataObj.DateTimeNow.ToString();
                        // The push is sent with the patient's outpatient id, the title and text in
                        // data, the context fields in id and the type code "39".
                        mainOrderBll.pushMassage(outPat.OutPatId.ToString(), data, id, "39");
                    }
                }
            }
            StringBuilder sb = new StringBuilder();
            sb.Append(@"<?xml version=""1.0"" encoding=""utf-8"" standalone=""yes"" ?><root>");
            // With startPay "0", only the result of saving is reported through
            // saveChargeTmpStatus, 1 for success and 0 for failure with the first message part.
            if (startPay == "0")
            {
                if (!isSuccess)
                {
                    sb.Append(@"<saveChargeTmpStatus>0</saveChargeTmpStatus>");
                    sb.Append(@"<errorInfo>" + errorMsgArray[0] + "</errorInfo>");
                }
                else
                {
                    sb.Append(@"<saveChargeTmpStatus>1</saveChargeTmpStatus>");
                    sb.Append(@"<errorInfo></errorInfo>");
                }
            }
            else if (startPay == "1")
            {
                // With startPay "1" the codes are 0 when saving failed, 2 when a message without
                // "收费成功" came back (payment refused, failed to commit, or no pending rows), 3 when
                // the charge went through but the execution flag update failed, and 1 for full
                // success.
                if (!isSuccess)
                {
                    sb.Append(@"<resultStatus>0</resultStatus>");
                    sb.Append(@"<errorInfo>" + errorMsgArray[0] + "</errorInfo>");
                }               
                else if (!string.IsNullOrEmpty(errorMsgArray[0]))
                {
                    if (!errorMsgArray[0].Contains("收费成功"))
                    {
                        sb.Append(@"<resultStatus>2</resultStatus>");
                        sb.Append(@"<errorInfo>" + errorMsgArray[0] + "</errorInfo>");
                    }
                    else
                    {
                        sb.Append(@"<resultStatus>3</resultStatus>");
                        sb.Append(@"<errorInfo>" + errorMsgArray[0] + "</errorInfo>");
                    }
                }
                else
                {
                    sb.Append(@"<resultStatus>1</resultStatus>");
                    sb.Append(@"<errorInfo></errorInfo>");
                    // On full success errorMsg began with "_", so the second part holds the combs
                    // XML built from the paid invoice details, and it is appended inside root.
                    sb.Append(errorMsgArray[1]);
                }

            }
            else
            {
                if (startPay == "")
                {
                    sb.Append(@"<saveChargeTmpStatus>0</saveChargeTmpStatus>");
                    sb.Append(@"<errorInfo>请检查参数</errorInfo>");
                }
             
            }
            sb.Append(@"</root>");
            return sb.ToString();
        }

        /// <summary>
        /// 执行自动计费结算的工作流程
        /// </summary>
        /// <param name="outPatId">挂号id</param>
        /// <param name="getAmount">总金额</param>
        /// <returns>错误信息</returns>
        public string AchieveCardPayFunction(decimal outPatId, decimal getAmount, IList<OutOrderChargeTmp> OutOrderChargeTmpList, int ChargeClassId)
        {
            string errorMsg = "";
            string combsXmlStr = "";
            // A new Transfer replaces the shared transfer field, and FaceOutPrepay, the order DAL
            // and PatAccountBL are all built on it, so the card charge either commits at
            // TryCommitTran or is rolled back in the outer catch.
            transfer = new Transfer();
            ParamCardPayResult ParamCardPayResult = null;
            try
            {
                int chargeClassId = ChargeClassId; //费别编码
                ZYHISDAL.DICT.IChargeClassDAL ichargeClassDAL = ZYHISDAL.ClassBuilder.GetInstance().GetClass<ZYHISDAL.DICT.IChargeClassDAL>();
                ZYHISBLLComm.DICT.NetWorkingPatClassBL ibllClass = new ZYHISBLLComm.DICT.NetWorkingPatClassBL(hisDataObj);
                // The charge class must exist; otherwise "无此费别！" is thrown and reported as a
                // payment error.
                ZYHISModel.DICT.ChargeClassFull chargeClassFull = ichargeClassDAL.SelectChargeClassFull(chargeClassId);
                string isLinkToNetwork = "0";
                if (chargeClassFull != null)
                {
                    // A charge class linked to a networking patient class whose IsOut flag is true
                    // marks the patient as network-reimbursed.
                    if (chargeClassFull.NetworkingPatClassId > 0)
                    {
                        ZYHISModel.DICT.NetWorkingPatClass netWorkingPatClass =
                            ibllClass.GetNetWorkingPatClass(chargeClassFull.NetworkingPatClassId);
                        if (netWorkingPatClass != null)
                        {
                            if (netWorkingPatClass.IsOut == true)
                            { //联网报销病人不能进行计费操作
                                isLinkToNetwork = "1";
                            }
                        }
                    }
                }
                else
                {
                    throw new Exception("无此费别！");
                }
                // Network-reimbursed patients are refused card payment only when the NetPatCardPay
                // setting is "0".
                if (isLinkToNetwork == "1" && ZYHISBLLComm.ConfigContent.GetConfigValue("NetPatCardPay") == "0")
                {
                    throw new Exception("此患者为联网报销病人，请到收款处进行收费！");
                }
                FaceOutPrepay faceOutPrepay = new FaceOutPrepay(transfer, hisDataObj);
                IOutOrderDAL orderDAL = GetDALInstance<IOutOrderDAL>(transfer);
                string ISCardPayment = ZYHISBLLComm.ConfigContent.GetConfigValue("HISCardPayment");//获取卡支付开关是否开启
                // Card payment must be switched on: an empty or "0" HISCardPayment setting throws
                // "未开启卡支付功能！".
                if (ISCardPayment == "" || ISCardPayment == "0")
                {
                    ISCardPayment = "0";
                    throw new Exception("未开启卡支付功能！");
                }
                if (ISCardPayment == "1")
                {//0卡支付关闭、1卡支付启用
                    ZYHISModel.COMM.PatAccount patAccount = new PatAccount();
                    PatAccountBL patAccBL = new PatAccountBL(transfer, hisDataObj);
                    patAccount = patAccBL.GetPatAccount(Convert.ToDecimal(outPatId));
                    // The balance is checked before the list. For example a balance of 200 against
                    // a getAmount of 255 throws "余额不足!" and rolls back.
                    if (getAmount > patAccount.Balance)
                    {
                        throw new Exception("余额不足!");
                    }
                    if (OutOrderChargeTmpList == null || OutOrderChargeTmpList.Count == 0)
                    {
                        throw new Exception("计费费用明细为空!");
                    }
                    // The temporary rows are turned into invoices for the patient id taken from
                    // the first row, inside the new transaction.
                    ParamCardPayResult = faceOutPrepay.CashTmpChargeToInvoiceForWebService(OutOrderChargeTmpList, OutOrderChargeTmpList[0].PatId, true);
                    // A failed commit returns "计费失败！" without an underscore, so the caller reports
                    // resultStatus 2 with that text.
                    if (!transfer.TryCommitTran())
                    {
                        errorMsg = "计费失败！";
                        return errorMsg;
                    }
                    if (ParamCardPayResult != null)
                    {//有发票明细
                        // idc groups invoice detail ids by each row's Col1 combination key. For
                        // example rows with Col1 "7" and ids 101 and 102, plus a blank Col1 with
                        // id 103, give {7: "101,102", -1: "103"}.
                        Dictionary<decimal, string> idc = new Dictionary<decimal, string>();
                        try
                        {
                            // 执行项目  更改门诊计费表执行状态
                            IOutChargeCureDAL outChargeCureDAL = ZYHISDAL.ClassBuilder.GetInstance().GetClass<IOutChargeCureDAL>();
                            if (ParamCardPayResult.outChargeMain != null)
                            {//发票
                                string invoicedetailids = "";
                                foreach (var item in ParamCardPayResult.outChargeList)
                                {
                                    invoicedetailids = invoicedetailids + item.InvoiceDetailId + ",";
                                    //开始收费将套餐编码添加到列表
                                    item.Col1 = string.IsNullOrWhiteSpace(item.Col1) ? "-1" : item.Col1;
                                    if (!idc.ContainsKey(Convert.ToDecimal(item.Col1)))
                                    {
                                        idc.Add(Convert.ToDecimal(item.Col1), item.InvoiceDetailId.ToString());
                                    }
                                    else
                                    {
                                        idc[Convert.ToDecimal(item.Col1)] = idc[Convert.ToDecimal(item.Col1)] + "," + item.InvoiceDetailId;
                                    }
                                }

                                // The trailing comma is removed, so "101,102,103," becomes
                                // "101,102,103" before the execution flags are set.
                                if (invoicedetailids != "")
                                {
                                    invoicedetailids = invoicedetailids.Substring(0, invoicedetailids.Length - 1);
                                }
                                bool flag = true;
                                flag = outChargeCureDAL.UpdateFlagExecByInvoiceDetailIds(invoicedetailids, true);
                                if (!flag)
                                {
                                    // A false result is turned into an exception so that it
                                    // reaches the catch below and yields the "收费成功…" message,
                                    // which the caller maps to resultStatus 3.
                                    throw new Exception();
                                }
                            }
                            // When no invoice main record came back, idc stays empty and the
                            // combination XML is just "<combs></combs>".
                            combsXmlStr = DictionaryToXml(idc);//生成组合项目
                        }
                        catch (Exception e)
                        {
                            ZYHISDAL.ErrorLog.AddErrorLog("11", e, "HISWebService\\Charge\\Charge.svc");
                            errorMsg = "收费成功，更新项目执行状态失败 " + e.Message;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors raised before the execution-flag step, such as a missing charge class,
                // insufficient balance or a failed conversion, are prefixed with "支付时错误：", rolled
                // back and returned without an underscore.
                errorMsg = "支付时错误：" + ex.Message;
                transfer.RollbackTran();
                return errorMsg;
            }
            // The underscore lets the caller split the message from the combination XML; on full
            // success the message is empty, so the result starts with "_".
            return errorMsg + "_" + combsXmlStr;
        }

        /// <summary>
        /// 取消体检临时计费项目
        /// </summary>
        /// <param name="inValue">
        /// <root>
        ///	<outPatId></outPatId>
        ///	<hosCode></hosCode>
        ///	<id1></id1>
        ///	</root>
        /// </param>
        /// <returns>
        /// <root>
        ///	<resultStatus></resultStatus>
        ///	</root>
        /// </returns>
        public string DeleteOutChargeTemp(string inValue)
        {
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.XmlResolver = null;
            xmlDoc.LoadXml(inValue);
            // outPatId, hosCode and id1 are all required, and outPatId must parse as a decimal;
            // none of this is caught, so bad input escapes as an exception.
            decimal outPatId = Convert.ToDecimal(GetXmlNodeValue(xmlDoc, "root", "outPatId"));
            string hosCode = GetXmlNodeValue(xmlDoc, "root", "hosCode");
            string id1 = GetXmlNodeValue(xmlDoc, "root", "id1");

            IOutOrderChargeTmpDAL outOrderChargeTmpDal = ZYHISDAL.ClassBuilder.GetInstance().GetClass<IOutOrderChargeTmpDAL>();
            // Temporary rows are deleted by patient, id1 and hospital together, and the DAL's
            // boolean becomes resultStatus 1 for true and 0 for false.
            bool outOrderChargeTmpValue = outOrderChargeTmpDal.DeleteOutOrderChargeTmpsByPatId(outPatId, id1, hosCode);


            StringBuilder sb = new StringBuilder();
            sb.Append(@"<?xml version=""1.0"" encoding=""utf-8"" standalone=""yes"" ?><root>");
            if (outOrderChargeTmpValue)
            {
                sb.Append(@"<resultStatus>1</resultStatus>");
            }
            else
            {
                sb.Append(@"<resultStatus>0</resultStatus>");
            }
            sb.Append(@"</root>");
            return sb.ToString();
        }

        /// <summary>
        /// 删除主计价表项目（根据自动id）
        /// </summary>
        /// <param name="inValue">传入参数XML字符串（outPatId、hosCode、autoId）</param>
        /// <returns>返回值XML字符串</returns>
        public string DeleteOutChargeTemp_ByAutoId(string inValue)
        {
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.XmlResolver = null;
            xmlDoc.LoadXml(inValue);
            decimal outPatId = Convert.ToDecimal(GetXmlNodeValue(xmlDoc, "root", "outPatId"));
            string hosCode = GetXmlNodeValue(xmlDoc, "root", "hosCode");
            string autoId = GetXmlNodeValue(xmlDoc, "root", "autoId");

            IOutOrderChargeTmpDAL outOrderChargeTmpDal = ZYHISDAL.ClassBuilder.GetInstance().GetClass<IOutOrderChargeTmpDAL>();
            // This variant deletes by the row's autoId instead of id1, passing autoId through as
            // the raw string from the request.
            bool outOrderChargeTmpValue = outOrderChargeTmpDal.DeleteOutOrderChargeTmpsByPatId_ByAutoId(outPatId, autoId, hosCode);


            StringBuilder sb = new StringBuilder();
            sb.Append(@"<?xml version=""1.0"" encoding=""utf-8"" standalone=""yes"" ?><root>");
            if (outOrderChargeTmpValue)
            {
                sb.Append(@"<resultStatus>1</resultStatus>");
            }
            else
            {
                sb.Append(@"<resultStatus>0</resultStatus>");
            }
            sb.Append(@"</root>");
            return sb.ToString();
        }


        /// <summary>
        /// 获取新增发票概要数据
        /// </summary>
        /// <param name="inValue"></param>
        /// <returns></returns>
        public string GetNewInvoiceStatus(string inValue)
        {
            StringBuilder sb = new StringBuilder();
            // This reply header takes the encoding name from Encoding.UTF8.BodyName and has no
            // standalone attribute. Here resultStatus 0 means success and 1 means an error.
            sb.Append(@"<?xml version=""1.0"" encoding=""" + Encoding.UTF8.BodyName + @""" ?><root>");

            string invoiceDetailIDLArry = "";
            string invoiceDetailId = "";
            try
            {
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.XmlResolver = null;
                xmlDoc.LoadXml(inValue);
                // A missing invoiceDetailIdList node or unparsable XML falls into the catch and
                // reports "输入参数有误！"; an empty list returns its own message.
                invoiceDetailIDLArry = GetXmlNodeValue(xmlDoc, "root", "invoiceDetailIdList");

                if (invoiceDetailIDLArry == "")
                {
                    sb.Append(@"<resultStatus>1</resultStatus><errorInfo>所检测的费用明细id为空！</errorInfo>");
                    sb.Append(@"</root>");
                    return sb.ToString();
                }
            }
            catch (Exception)
            {
                sb.Append(@"<resultStatus>1</resultStatus><errorInfo>输入参数有误！</errorInfo>");
                sb.Append(@"</root>");
                return sb.ToString();
            }

            try
            {
                IOutChargeMainDAL outChargeMainDAL = ZYHISDAL.ClassBuilder.GetInstance().GetClass<IOutChargeMainDAL>();
                string arrstring = "";
                //诊疗发票
                DataSet dataset = outChargeMainDAL.SelectInvoiceDeaInfoByIdList(invoiceDetailIDLArry);
                if (dataset != null)
                {
                    // Distinct invoice ids are collected with a trailing comma. Putting a comma in
                    // front of the list before searching stops partial matches, so with "112,"
                    // already stored, id 12 is tested as ",12," against ",112," and is still
                    // added.
                    foreach (DataRow dr in dataset.Tables[0].Rows)
                    {
                        if (!("," + arrstring).Contains("," + dr["INVOICE_ID"].ToString() + ","))
                        {
                            arrstring = arrstring + dr["INVOICE_ID"].ToString() + ",";
                        }
                    }
                }
                else
                {
                    throw new Exception("获取相关发票信息异常");
                }
                //随收随退发票
                string invoiceDetailIdStrings = "";
                string arrstring1 = "";
                //发票整合
                string IsConsolidatedInvoice = ZYHISBLLComm.ConfigMZSK.GetConfigValueForValue("CardPayInvoiceDiv", "IsConsolidatedInvoice");
                // When invoice consolidation is switched on, the invoice log is searched for the
                // new detail ids that replaced the requested ones, and these are joined with
                // commas and no trailing comma.
                if (IsConsolidatedInvoice == "1")
                {
                    IInvoiceCodeDAL invoiceCodeDAL = GetDALInstance<IInvoiceCodeDAL>(transfer);
                    //根据诊疗发票日志，查询退费发票
                    DataSet dataset2 = invoiceCodeDAL.SelectInvoiceIdLog(invoiceDetailIDLArry);
                    if (dataset2 != null && dataset2.Tables[0].Rows.Count > 0)
                    {
                        for (int i = 0; i < dataset2.Tables[0].Rows.Count; i++)
                        {
                            if (invoiceDetailIdStrings == "")
                            {
                                invoiceDetailIdStrings = dataset2.Tables[0].Rows[i]["INVOICE_DETAIL_ID_NEW"].ToString();
                            }
                            else
                            {
                                invoiceDetailIdStrings = invoiceDetailIdStrings + "," + dataset2.Tables[0].Rows[i]["INVOICE_DETAIL_ID_NEW"].ToString();
                            }
                        }
                    }
                }

                // The replacement detail ids are resolved to their own distinct invoice ids in
                // arrstring1, using the same comma-prefixed duplicate test.
                if (invoiceDetailIdStrings != "")
                {
                    dataset = outChargeMainDAL.SelectInvoiceDeaInfoByIdList(invoiceDetailIdStrings);
                    if (dataset != null)
                    {
                        foreach (DataRow dr in dataset.Tables[0].Rows)
                        {
                            if (!("," + arrstring1).Contains("," + dr["INVOICE_ID"].ToString() + ","))
                            {
                                arrstring1 = arrstring1 + dr["INVOICE_ID"].ToString() + ",";
                            }
                        }
                    }
                    else
                    {
                        throw new Exception("获取相关发票信息异常");
                    }
                }

                // Without any invoice for the requested details, "未获取到相关发票信息" is returned with
                // resultStatus 1.
                if (arrstring != "")
                {
                    //发票参数组合
                    arrstring = arrstring.Substring(0, arrstring.Length - 1);
                    InvoiceForRefundBL invoiceForRefundBll = new InvoiceForRefundBL(hisDataObj);
                    dataset = null;
                    // With no replacement invoices only the original invoices are queried;
                    // otherwise the merge query receives both lists, each with its trailing comma
                    // removed.
                    if (arrstring1 == "")
                    {
                        dataset = invoiceForRefundBll.SelectNewInvoiceDetailInfoByInvoiceId(arrstring);
                    }
                    else
                    {
                        arrstring1 = arrstring1.Substring(0, arrstring1.Length - 1);
                        //暂时用发票整合方法
                        dataset = invoiceForRefundBll.SelectNewInvoiceDetailInfoByInvoiceIdMerge(arrstring, arrstring1);
                    }

                    // A null dataset falls to the error branch; any non-null one, even with no
                    // rows, goes on to build the success reply.
                    if (dataset != null && dataset.Tables[0].Rows.Count >= 0)
                    {
                        foreach (DataRow dr in dataset.Tables[0].Rows)
                        {
                            // Only rows flagged IS_REFUND_INVOICE "1" contribute pairs of the form
                            // old_new ending in "|", for example "101_205|102_206|".
                            if (dr["IS_REFUND_INVOICE"].ToString() == "1")
                            {
                                invoiceDetailId = invoiceDetailId + dr["INVOICE_DETAIL_ID"].ToString() + "_" + dr["NEW_INVOICE_DETAIL_ID"].ToString() + "|";
                            }
                        }
                        sb.Append(@"<resultStatus>0</resultStatus><oldInvoiceDetailIdVsNewInvoiceDetailId>" + invoiceDetailId + @"</oldInvoiceDetailIdVsNewInvoiceDetailId>");

                        //获取余额发票对应的退费发票
                        dataset = null;
                        // Refund details are read from the replacement invoices when any were
                        // found, otherwise from the original ones, and each is written as "id_0|".
                        if (arrstring1 == "")
                        {
                            dataset = invoiceForRefundBll.selectRefundInvoiceDetailInfoByInvoiceId(arrstring);
                        }
                        else
                        {
                            dataset = invoiceForRefundBll.selectRefundInvoiceDetailInfoByInvoiceId(arrstring1);
                        }
                        sb.Append(@"<refundInvoiceDetailId>");
                        if (dataset != null)
                        {
                            if (dataset.Tables[0].Rows.Count >= 0)
                            {
                                foreach (DataRow dr in dataset.Tables[0].Rows)
                                {
                                    sb.Append(dr["INVOICE_DETAIL_ID"].ToString() + "_0|");
                                }
                            }
                        }
                        sb.Append(@"</refundInvoiceDetailId>");

                        sb.Append(@"</root>");
                        return sb.ToString();
                    }
                    else
                    {
                        throw new Exception("获取相关余额发票信息异常");
                    }
                }
                else
                {
                    throw new Exception("未获取到相关发票信息");
                }

            }
            catch (Exception ex)
            {
                // Every failure after parsing, including the thrown lookup errors, is reported as
                // resultStatus 1 with the exception message.
                sb.Append(@"<resultStatus>1</resultStatus><errorInfo>" + ex.Message + "</errorInfo>");
                sb.Append(@"</root>");
                return sb.ToString();
            }
        }



        /// <summary>
        /// 体检申请退费
        /// </summary>
        /// <param name="inValue">传入XML字符串</param>
        /// <returns>返回值XML字符串</returns>
        public string RefundRequestForCharge(string inValue)
        {
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.XmlResolver = null;
            xmlDoc.LoadXml(inValue);
            // The four fields are read outside the try, so a missing node or a non-numeric
            // outPatId escapes as an exception instead of a reply. In this method resultStatus 0
            // means success and 1 means failure.
            decimal outPatId = Convert.ToDecimal(GetXmlNodeValue(xmlDoc, "root", "outPatId"));
            string invoiceDetailIDLArry = GetXmlNodeValue(xmlDoc, "root", "InvoiceDetailLArry");

            string operatorDeptId = GetXmlNodeValue(xmlDoc, "root", "operatorDeptId");
            string operatorId = GetXmlNodeValue(xmlDoc, "root", "operatorId");

            StringBuilder sb = new StringBuilder();
            sb.Append(@"<?xml version=""1.0"" encoding=""" + Encoding.UTF8.BodyName + @""" ?><root>");

            string errorMsg = "0";
            bool flag = false;
            #region  业务上下文环境赋值
            // The operator context is written into hisDataObj before FaceChargeComm is built on
            // it.
            if (hisDataObj == null)
            {
                hisDataObj = new ZYHISModel.HISDataObj(LocDataBaseInfo.GetDataBaseNow());
            }
            hisDataObj.DeptId = operatorDeptId;
            hisDataObj.UserSysId = operatorId;
            hisDataObj.HospitalId = GetSysUserHospitalId(operatorId);
            #endregion
            #region 注入类
            FaceChargeComm blComm = new FaceChargeComm(hisDataObj);
            ReqBackCostParam reqBackObj = new ReqBackCostParam();
            IChargeDAL chargeDal = ClassBuilder.GetInstance().GetClass<IChargeDAL>();
            #endregion
            try
            {
                string[] invoiceDetailIdArry = invoiceDetailIDLArry.Split(',');
                if (invoiceDetailIdArry == null || invoiceDetailIdArry.Length == 0)
                {
                    sb.Append(@"<resultStatus>1</resultStatus><errorInfo>所申请的费用明细id为空！</errorInfo>");
                    return sb.ToString();
                }
                if (invoiceDetailIdArry != null)
                {
                    for (int i = 0; i < invoiceDetailIdArry.Length; i++)
                    {
                        // Each comma-separated entry has the form detailId_quantity, for example
                        // "101_1,102_2"; entries that do not split into exactly two parts are
                        // skipped.
                        string[] invoiceDetailIdValue = invoiceDetailIdArry[i].Split('_');//invoiceDetailIDArry[0]应取消的子费用ID,invoiceDetailIDArry[1]应该取消数量
                        if (invoiceDetailIdValue != null && invoiceDetailIdValue.Length == 2)
                        {
                            decimal quantity = Convert.ToDecimal(invoiceDetailIdValue[1]);
                            string tjqyxm = ConfigMZSK.GetConfigValueForValue("CashItemSel", "IsTjSuperTmp");
                            // When the IsTjSuperTmp switch is "1" and the stored invoice detail
                            // has ID1 "11", the requested quantity is replaced by the stored
                            // QUANTITY. For example "101_1" against a stored quantity of 3
                            // requests 3.
                            if (tjqyxm == "1")
                            {
                                DataSet datasetTmp = chargeDal.SelectInvoiceDetailInfoByInvoiceDetailId(Convert.ToDecimal(invoiceDetailIdValue[0]));
                                if (datasetTmp != null && datasetTmp.Tables.Count > 0 && datasetTmp.Tables[0].Rows.Count > 0 && datasetTmp.Tables[0].Rows[0]["ID1"].ToString() == "11")
                                {
                                    quantity = Convert.ToDecimal(datasetTmp.Tables[0].Rows[0]["QUANTITY"]);
                                }
                            }
                            reqBackObj.InvoiceAryy.Add(Convert.ToDecimal(invoiceDetailIdValue[0]), quantity);
                        }
                    }
                }
                reqBackObj.PatId = outPatId;
                reqBackObj.CardId = -1;
                // The business call reports its message in reqBackObj.Error and, on success, fills
                // PhysicalArray, which is written as combs XML after the status.
                flag = blComm.RefundRequestForCharge(reqBackObj);
                errorMsg = reqBackObj.Error;
                if (flag)
                {

                    sb.Append(@"<resultStatus>0</resultStatus><errorInfo>" + errorMsg + @"</errorInfo>");
                    sb.Append(DictionaryToXml(reqBackObj.PhysicalArray));
                }
                else
                {
                    sb.Append(@"<resultStatus>1</resultStatus><errorInfo>" + errorMsg + @"</errorInfo>");
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged with the exception object and reported as resultStatus 1.
                ZYHISDAL.ErrorLog.AddErrorLog("体检申请退费", ex, "RefundForCharge");
                sb.Append(@"<resultStatus>1</resultStatus><errorInfo>" + ex.Message + @"</errorInfo>");
            }
            sb.Append(@"</root>");
            return sb.ToString();
        }

        /// <summary>
        /// 取消申请退费
        /// </summary>
        /// <param name="inValue">传入XML字符串</param>
        /// <returns>返回值XML字符串</returns>
        public string CancelRefundRequest(string inValue)
        {
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.XmlResolver = null;
            xmlDoc.LoadXml(inValue);
            decimal outPatId = Convert.ToDecimal(GetXmlNodeValue(xmlDoc, "root", "outPatId"));
            string invoiceDetailIDLArry = GetXmlNodeValue(xmlDoc, "root", "InvoiceDetailLArry");

            string operatorDeptId = GetXmlNodeValue(xmlDoc, "root", "operatorDeptId");
            string operatorId = GetXmlNodeValue(xmlDoc, "root", "operatorId");

            StringBuilder sb = new StringBuilder();
            sb.Append(@"<?xml version=""1.0"" encoding=""" + Encoding.UTF8.BodyName + @""" ?><root>");

            string errorMsg = "0";
            bool flag = false;
            #region  业务上下文环境赋值
            if (hisDataObj == null)
            {
                hisDataObj = new ZYHISModel.HISDataObj(LocDataBaseInfo.GetDataBaseNow());
            }
            hisDataObj.DeptId = operatorDeptId;
            hisDataObj.UserSysId = operatorId;
            hisDataObj.HospitalId = GetSysUserHospitalId(operatorId);
            #endregion
            #region 注入类
            FaceChargeComm blComm = new FaceChargeComm(hisDataObj);
            ReqBackCostParam reqBackObj = new ReqBackCostParam();
            #endregion
            try
            {
                // The reply here uses the opposite convention to RefundRequestForCharge:
                // resultStatus 1 means the cancellation succeeded and 0 means it failed.
                string[] quantityIDArry = null;
                string[] invoiceDetailIdArry = invoiceDetailIDLArry.Split(',');
                if ((quantityIDArry == null || quantityIDArry.Length == 0) && (invoiceDetailIdArry == null || invoiceDetailIdArry.Length == 0))
                {
                    sb.Append(@"<resultStatus>0</resultStatus><errorInfo>所取消的费用明细id为空！</errorInfo>");
                    return sb.ToString();
                }
                if (invoiceDetailIdArry != null)
                {
                    for (int i = 0; i < invoiceDetailIdArry.Length; i++)
                    {
                        // Entries use the same detailId_quantity form as refund requests;
                        // malformed entries are skipped, and the quantity is taken exactly as
                        // sent.
                        string[] invoiceDetailIdValue = invoiceDetailIdArry[i].Split('_');
                        if (invoiceDetailIdValue != null && invoiceDetailIdValue.Length == 2)
                        {
                            //invoiceDetailIdValue[1]可能性收费主项中的原需取消数量
                            reqBackObj.InvoiceAryy.Add(Convert.ToDecimal(invoiceDetailIdValue[0]), Convert.ToDecimal(invoiceDetailIdValue[1]));
                        }
                    }
                }
                reqBackObj.PatId = outPatId;
                reqBackObj.CardId = -1;
                flag = blComm.CancelRefundRequest(reqBackObj);
                errorMsg = reqBackObj.Error;
                sb.Append(flag ? @"<resultStatus>1</resultStatus><errorInfo></errorInfo>" : @"<resultStatus>0</resultStatus><errorInfo>" + errorMsg + @"</errorInfo>");
            }
            catch (Exception ex)
            {
                errorMsg = ex.Message;
                flag = false;
                // Only the message text is logged here, unlike the refund request, which logs the
                // whole exception.
                ZYHISDAL.ErrorLog.AddErrorLog("体检取消退费", ex.Message, "RefundForCharge");
                sb.Append(@"<resultStatus>0</resultStatus><errorInfo>" + errorMsg + @"</errorInfo>");
            }
            sb.Append(@"</root>");
            return sb.ToString();
        }

        #region 工具类 GetXmlNodeValue，GetSysUserHospitalId，GetXmlNode

        /// <summary>
        /// 由字符串转换成xml
        /// </summary>
        /// <param name="xmlDoc">xml格式的字符串</param>
        /// <param name="rootName">xml根节点 例：&lt;root&gt;:root</param>
        /// <param name="nodeName">xml节点 例：&lt;ChargeDetailNo&gt;:ChargeDetailNo</param>
        /// <returns>节点名称</returns>
        private string GetXmlNodeValue(XmlDocument xmlDoc, string rootName, string nodeName)
        {
            string xmlNode = "";
            // SelectSingleNode returns null for a missing node, so reading InnerText throws.
            // Callers rely on this to treat a field as required, or wrap the call in try to give
            // it a default. InnerText also joins the text of any child elements.
            xmlNode = xmlDoc.SelectSingleNode("/" + rootName + "/" + nodeName).InnerText;
            return xmlNode;
        }

        private XmlNode GetXmlNode(XmlDocument xmlDoc, string rootName, string nodeName)
        {
            XmlNode xmlNode = null;
            try
            {
                // Unlike GetXmlNodeValue, this returns null both for a missing node and for a path
                // that SelectSingleNode rejects.
                xmlNode = xmlDoc.SelectSingleNode("/" + rootName + "/" + nodeName);
            }
            catch
            {
                xmlNode = null;
            }
            return xmlNode;
        }

        /// <summary>
        /// 获取操作人医院信息
        /// </summary>
        /// <param name="systemUserId">操作人ID</param>
        /// <returns>医院代码</returns>
        public string GetSysUserHospitalId(string systemUserId)
        {
            // SystemUserBL is built on hisDataObj, so callers assign it before calling; an unknown
            // user id yields an empty hospital id.
            ZYHISBLLComm.SystemUserBL systemUserBLL = new ZYHISBLLComm.SystemUserBL(hisDataObj);
            ZYHISModel.SystemUser systemUser = systemUserBLL.GetSystemUserById(systemUserId);
            if (systemUser == null) return ""; else return systemUser.HospitalId;
        }

        #endregion


        #region 体检计费工具包
        /// <summary>
        /// 参数字典装换为XML字符串
        /// </summary>
        /// <param name="idc"></param>
        /// <returns></returns>
        private string DictionaryToXml(Dictionary<decimal, string> idc)
        {
            // Each key becomes a personCombId and its comma-joined detail ids a payPrimary. For
            // example {7: "101,102"} becomes
            // "<combs><comb><personCombId>7</personCombId><payPrimary>101,102</payPrimary></comb></combs>",
            // and an empty dictionary gives "<combs></combs>".
            StringBuilder sb = new StringBuilder();
            sb.Append(@"<combs>");
            foreach (KeyValuePair<decimal, string> kvp in idc)
            {
                sb.Append(@"<comb><personCombId>" + kvp.Key.ToString());
                sb.Append(@"</personCombId><payPrimary>" + kvp.Value);
                sb.Append(@"</payPrimary></comb>");
            }
            sb.Append(@"</combs>");
            return sb.ToString();
        }

        #endregion

        /// <summary>
        /// 获取患者发票明细信息
        /// </summary>
        /// <param name="inValue"></param>
        /// <returns></returns>
        public string AbnormalChange(string inValue)
        {
            XmlDocument dcmlDoc = new XmlDocument();
            dcmlDoc.XmlResolver = null;
            dcmlDoc.LoadXml(inValue);
            decimal outpatid = Convert.ToDecimal(dcmlDoc.SelectNodes("/" + "root" + "/" + "outPatId")[0].InnerText);
            // outPatId, id1, COL1 and hosCode are all required, and COL1 is read in upper case; an
            // empty id1 defaults to 11.
            decimal id1 = Convert.ToDecimal(dcmlDoc.SelectNodes("/" + "root" + "/" + "id1")[0].InnerText == "" ? "11" : dcmlDoc.SelectNodes("/" + "root" + "/" + "id1")[0].InnerText);
            string col1 = dcmlDoc.SelectNodes("/" + "root" + "/" + "COL1")[0].InnerText;
            string hospitalId = dcmlDoc.SelectNodes("/" + "root" + "/" + "hosCode")[0].InnerText;
            IOutChargeMainDAL outChargeMainDal = ZYHISDAL.ClassBuilder.GetInstance().GetClass<IOutChargeMainDAL>();
            // Invoice rows are looked up by patient, id1, combination key and hospital; a null
            // result and an empty result are reported with different messages, both with IsSuccess
            // 0.
            DataSet retDS = outChargeMainDal.GetInvoiceInfo(outpatid, id1, col1, hospitalId);

            StringBuilder sb = new StringBuilder();
            sb.Append(@"<?xml version=""1.0"" encoding=""utf-8"" standalone=""yes"" ?><root>");
            if (retDS == null)
            {
                sb.Append(@"<IsSuccess>0</IsSuccess>");
                sb.Append(@"<ErrMsg>数据异常</ErrMsg>");
            }
            else if (retDS.Tables[0].Rows.Count == 0)
            {
                sb.Append(@"<IsSuccess>0</IsSuccess>");
                sb.Append(@"<ErrMsg>无发票信息</ErrMsg>");
            }
            else
            {
                sb.Append(@"<IsSuccess>1</IsSuccess>");
                sb.Append(@"<ErrMsg></ErrMsg>");
                sb.Append(@"<Items>");
                // Each invoice row produces one item carrying its patient id, combination key and
                // invoice detail id, written without escaping.
                foreach (DataRow dr in retDS.Tables[0].Rows)
                {
                    sb.Append(@"<item>");
                    sb.Append(@"<outPatId>" + dr["OUT_PAT_ID"].ToString() + @"</outPatId>");
                    sb.Append(@"<COL1>" + dr["COL1"].ToString() + @"</COL1>");
                    sb.Append(@"<INVOICE_DETAIL_ID>" + dr["INVOICE_DETAIL_ID"].ToString() + @"</INVOICE_DETAIL_ID>");
                    sb.Append(@"</item>");
                }
                sb.Append(@"</Items>");
            }
            sb.Append(@"</root>");
            return sb.ToString();
        }


    }
}
