/*
 * Returns drug already dispensed to inpatients, through two XML-in, XML-out operations. Each one
 * parses its request with an XmlDocument, looks up the operator by UserSysId, rebuilds hisDataObj
 * from that user's department and hospital, and hands the work to FaceSendAndRefund. One operation
 * passes a list of existing refund request ids; the other builds InRefundRecord entries from the
 * request through GetRefundInfoXml. Both reply with a root element holding IsSucce and MessageRes.
 * Only an ExecptionCustom thrown by the refund call becomes a False reply; errors while parsing
 * the request or looking up the user propagate to the caller.
 */
using System;
using System.Xml;
using System.Text;
using System.Collections.Generic;
using ZYHISModel;
using ZYHISBLLComm;
using ZYHISBLLDRUG;
namespace HISWebService.Drug
{
public class InRefundDrug : AbstractBLL, IInRefundDrug
{
    public void DoWork()
    {
       
    }
     
    /// <summary>
    /// Refunds drug for refund requests that already exist. It reads root/UserSysId,
    /// root/PharmacyId and root/RefundIds and puts the string returned by RefendDrugIn, or the
    /// exception message, into MessageRes.
    /// </summary>
    public string  ExecInRefundDrugByRefundReq(string xml)
    {
        XmlDocument doc = new XmlDocument();
        // With no resolver, XmlDocument does not fetch external DTDs or entities while it loads
        // the request text.
        doc.XmlResolver = null;
        doc.LoadXml(xml);

        string userSysId = doc.SelectSingleNode("root/UserSysId").InnerText;
        string pharmacyId = doc.SelectSingleNode("root/PharmacyId").InnerText;
        string refundIds = doc.SelectSingleNode("root/RefundIds").InnerText;

        // The user lookup runs with the inherited hisDataObj, before that object is replaced
        // below, so it uses whatever database context the base class set up.
        SystemUserBL sysbl = new SystemUserBL(hisDataObj);
         SystemUser systemUser = sysbl.GetSystemUserById(userSysId);
        // The context is rebuilt for the operator, and FaceSendAndRefund, created after this,
        // takes its department, hospital and user from it; WorkStationId is fixed at -1 for these
        // service calls.
        hisDataObj = new HISDataObj(LocDataBaseInfo.GetDataBaseNow());
            hisDataObj .DeptId = systemUser.DeptId;
            hisDataObj .UserSysId = systemUser.UserSysId;
            hisDataObj.HospitalId = systemUser.HospitalId;
            hisDataObj.SystemUser = systemUser;
            hisDataObj.WorkStationId = -1;
        FaceSendAndRefund faceSd = new FaceSendAndRefund(hisDataObj);
         ParamRefundDrugIn paramRefundDrugIn=new ParamRefundDrugIn ();
          paramRefundDrugIn.HospitalId =hisDataObj .HospitalId ;
          paramRefundDrugIn.PharmacyId = pharmacyId ;
          paramRefundDrugIn.OperatorId = userSysId ;
          IList<decimal> list = new List<decimal>();
        // RefundIds is a comma list, so "12,15" becomes [12, 15]. An empty value or an empty entry
        // such as "12,,15" makes decimal.Parse throw before the try block, so no reply XML is
        // built.
        string[] Ids = refundIds.Split(',');
         
         for(int i=0;i<  Ids.Length;i++)
             {
              list.Add(decimal.Parse(Ids[i]));
             }
         paramRefundDrugIn.RefundIdList = list;

        StringBuilder sRoot = new StringBuilder();
        sRoot.Append("<root>");
        try
        {
            // The returned id goes unchanged into MessageRes, because this reply has no DispenseId
            // element.
            string returnDisePenseId =  faceSd.RefendDrugIn(paramRefundDrugIn);

              sRoot.Append("<IsSucce>True</IsSucce>");
              sRoot.Append("<MessageRes>" + returnDisePenseId + "</MessageRes>");


        }
        catch (ZYUtilTools.ExecptionCustom ex)
        {
              sRoot.Append("<IsSucce>False</IsSucce>");
              sRoot.Append("<MessageRes>" + ex.Message  + "</MessageRes>");
        }

        sRoot.Append("</root>");

        return sRoot.ToString();
    }

    /// <summary>
    /// Refunds drug without a prior refund request for one hospital stay. It reads root/patInHosId
    /// (lower-case p here), root/UserSysId and root/RefundRecords/RefundRecord, and replies with
    /// IsSucce, DispenseId and MessageRes; MessageRes is left empty on success.
    /// </summary>
    public string ExecInRefundDrugByPatInHosId(string xml)
    {

        IList<InRefundRecord> listInRefundRecord  = new List<InRefundRecord>();


        XmlDocument doc = new XmlDocument();
        doc.XmlResolver = null;
        doc.LoadXml(xml);
        decimal patInHosId = Convert.ToDecimal(doc.SelectSingleNode("root/patInHosId").InnerText);
        string userSysId = doc.SelectSingleNode("root/UserSysId").InnerText;

        SystemUserBL sysbl = new SystemUserBL(hisDataObj);
        SystemUser systemUser = sysbl.GetSystemUserById(userSysId);
            // The context must be rebuilt before GetRefundInfoXml runs, because each record takes
            // ExecDeptId, NurseDeptId, NurseId and HospitalId from this object.
            hisDataObj = new HISDataObj(LocDataBaseInfo.GetDataBaseNow());
            hisDataObj.DeptId = systemUser.DeptId;
            hisDataObj.UserSysId = systemUser.UserSysId;
            hisDataObj.HospitalId = systemUser.HospitalId;
            hisDataObj.SystemUser = systemUser;
            hisDataObj.WorkStationId = -1;
        FaceSendAndRefund faceSd = new FaceSendAndRefund(hisDataObj);
       
     
        

        // The path is absolute; if no RefundRecord node matches, an empty list is passed on to
        // doInRefundForNoReq.
        XmlNodeList xmlNodeList = doc.SelectNodes("/root/RefundRecords/RefundRecord");
        listInRefundRecord=  GetRefundInfoXml(xmlNodeList); 


        StringBuilder sRoot = new StringBuilder();
        sRoot.Append("<root>");
        try
        {
            // The returned id is written into DispenseId, and the empty third argument is passed
            // as it is.
            string returnDisePenseId = faceSd.doInRefundForNoReq(listInRefundRecord, patInHosId, "");

            sRoot.Append("<IsSucce>True</IsSucce>");
            sRoot.Append("<DispenseId>" + returnDisePenseId + "</DispenseId>");
            sRoot.Append("<MessageRes></MessageRes>");


        }
        catch (ZYUtilTools.ExecptionCustom ex)
        {
            sRoot.Append("<IsSucce>False</IsSucce>");
            sRoot.Append("<DispenseId></DispenseId>");
            sRoot.Append("<MessageRes>" + ex.Message + "</MessageRes>");
        }

        sRoot.Append("</root>");

        return sRoot.ToString();
    }

    /// <summary>
    /// Maps each RefundRecord node to an InRefundRecord. Every one of the twelve child elements
    /// read is required: a missing element leaves [0] null, so reading InnerText throws, and a
    /// non-numeric value throws in Convert. The other fields are fixed values or come from
    /// hisDataObj, so the caller must set hisDataObj up first.
    /// </summary>
    protected IList<InRefundRecord> GetRefundInfoXml(XmlNodeList xml)
    {
        IList<InRefundRecord> IList_InRefundRecord = new List<InRefundRecord>();


        foreach (XmlNode one in xml)
        {

            InRefundRecord Entity_InRefundRecord = new InRefundRecord();

            Entity_InRefundRecord.InPatId = Convert.ToDecimal(one.SelectNodes("inPatId")[0].InnerText);
            Entity_InRefundRecord.PatInHosId = Convert.ToDecimal(one.SelectNodes("patInHosId")[0].InnerText);
            Entity_InRefundRecord.WardId = (one.SelectNodes("wardId")[0].InnerText).ToString();
            Entity_InRefundRecord.Quantity = Convert.ToDecimal(one.SelectNodes("quantity")[0].InnerText);
            // 收费项目ID  
            Entity_InRefundRecord.ChargePriceId = Convert.ToDecimal(one.SelectNodes("chargePirceId")[0].InnerText);
            Entity_InRefundRecord.Price = Convert.ToDecimal(one.SelectNodes("price")[0].InnerText);
            // ChargeUnit is an int, so chargeUnitId must be a whole number; "2.0" fails in
            // Convert.ToInt32.
            Entity_InRefundRecord.ChargeUnit = Convert.ToInt32(one.SelectNodes("chargeUnitId")[0].InnerText);
            Entity_InRefundRecord.InBillId = Convert.ToDecimal(one.SelectNodes("inBillId")[0].InnerText);
            Entity_InRefundRecord.DispenseDetailId = Convert.ToDecimal(one.SelectNodes("dispenseDetailId")[0].InnerText);
            Entity_InRefundRecord.ChargePriceName = (one.SelectNodes("chargePriceName")[0].InnerText).ToString();
            Entity_InRefundRecord.ChargeUnitName = (one.SelectNodes("chargeUnitName")[0].InnerText).ToString();
            Entity_InRefundRecord.Spec = (one.SelectNodes("spec")[0].InnerText).ToString();
            #region 
            // 退药方式
            // 1退药
            // 2拒收
            // 3发药拒收
            Entity_InRefundRecord.RefundType = 1;
            // 退药结果类型
            // 1需要药师确认
            // 2需要护士确认
            // 3医生确认
            Entity_InRefundRecord.RefundSureType = 1;
            // 退药状态
            Entity_InRefundRecord.RefundStatus = 7;
            // 执行科室
            Entity_InRefundRecord.ExecDeptId = hisDataObj.DeptId;
            //发药药房类型
            Entity_InRefundRecord.DispenseClassId = -101;
            // 开立医生ID
            Entity_InRefundRecord.DocId = "";
            // 申请时间
            Entity_InRefundRecord.ApplyTime = hisDataObj.DateTimeNow;
            // 退药金额
            Entity_InRefundRecord.Amount = Entity_InRefundRecord.Price * Entity_InRefundRecord.Quantity;
            // 确认金额
            Entity_InRefundRecord.GetAmount = Entity_InRefundRecord.Price * Entity_InRefundRecord.Quantity;
            //已还金额
            Entity_InRefundRecord.PreferAmount = 0;
            //开立护士所在科室
            Entity_InRefundRecord.NurseDeptId = hisDataObj.DeptId;
            //开立护士
            Entity_InRefundRecord.NurseId = hisDataObj.UserSysId;
            //医院编码
            Entity_InRefundRecord.HospitalId = hisDataObj.HospitalId;
            //需要药师确认，药师校对人
            Entity_InRefundRecord.AffirmId = "";
            //需要药师确认，药师校对时间
            Entity_InRefundRecord.AffirmTime = hisDataObj.DateTimeNow;
            //需要护士确认，需要护士确认人
            Entity_InRefundRecord.ExecAffirmId = "";
            //需要护士确认，需要护士确认时间
            Entity_InRefundRecord.ExecAffirmTime = hisDataObj.DateTimeNow;
            //需要护士确认操作1、退药；2、拒绝；3、发药拒收
            Entity_InRefundRecord.RefundExecdeptsure = 3;
            // 退药原因
            Entity_InRefundRecord.RefundReason = "通过接口直接退药!";
            #endregion
            // Amount and GetAmount are both Price times Quantity, so a price of 2.5 and a quantity
            // of 4 give 10. RefundStatus is fixed at 7 and RefundType at 1 for every record built
            // here.
            IList_InRefundRecord.Add(Entity_InRefundRecord);
        }
        // The list keeps the node order of the request, and an empty node list gives an empty
        // list.
        return IList_InRefundRecord;
    }
}
}
