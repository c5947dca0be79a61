/*
 * Dispenses drug to inpatients from a pharmacy in answer to one XML request and reports the result
 * as XML. ExecInSendDrug parses the request, looks up the operator and rebuilds hisDataObj, so the
 * operator's department acts as the pharmacy. IsSingle then chooses one of two paths: the
 * single-patient path collects request ids and calls SendDrugInSingle, and the multi-patient path
 * fills a ParamDispenseQuery and calls SendDrugIn. The '|'-separated string that either call
 * returns is decoded into IsSucce, DispenseId and a message; if that string is empty, nothing is
 * written between the root tags.
 */
using System;
using System.Linq;
using System.Text;
using System.Xml;
using ZYHISModel;
using ZYHISBLLComm;
using ZYHISBLLComm.Order;
using ZYHISBLLDRUG;
namespace HISWebService.Drug
{
    public class InSendDrug : AbstractBLL, IInSendDrug
    {

        public void DoWork()
        {

        }

        /// <summary>
        /// Every element read before the try block must be present even when the chosen path
        /// doesn't use it: PatInHosId is used only by the single path, and InPatIds and
        /// ClinicDeptId only by the multi path. ReqIds and ReqMainId are read only on the path that
        /// needs them.
        /// </summary>
        public string ExecInSendDrug(string xml)
        {


            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.LoadXml(xml);
            



            decimal patInHosId = Convert.ToDecimal(doc.SelectSingleNode("root/PatInHosId").InnerText );
            string userSysId = doc.SelectSingleNode("root/UserSysId").InnerText;

            SystemUserBL sysbl = new SystemUserBL(hisDataObj);
            SystemUser systemUser = sysbl.GetSystemUserById(userSysId);
            // The context is replaced after the user lookup, and from here hisDataObj.DeptId is
            // the operator's department. It serves as PHARMACY_ID in the row filters and as
            // PharmacyId for both send calls.
            hisDataObj = new HISDataObj(LocDataBaseInfo.GetDataBaseNow());
            hisDataObj.DeptId = systemUser.DeptId;
            hisDataObj.UserSysId = systemUser.UserSysId;
            hisDataObj.HospitalId = systemUser.HospitalId;
            hisDataObj.SystemUser = systemUser;
            hisDataObj.WorkStationId = -1;
            FaceInOrderManage faceOrder = new FaceInOrderManage(hisDataObj);
            FaceSendAndRefund faceSd = new FaceSendAndRefund(hisDataObj);
            string InPatIds = doc.SelectSingleNode("root/InPatIds").InnerText;
            string OrderClass = doc.SelectSingleNode("root/OrderClass").InnerText;
            // TakenType is not read from the request; both paths use "0".
            string TakenType = "0";
            string StartTime = doc.SelectSingleNode("root/StartTime").InnerText;
            string EndTime = doc.SelectSingleNode("root/EndTime").InnerText;
            string RgulatorId = doc.SelectSingleNode("root/RgulatorId").InnerText;
            // DispenseClassId is a comma list, so "1,3" gives [1, 3]; an empty entry throws
            // FormatException before the try block.
            string[] Ids = doc.SelectSingleNode("root/DispenseClassId").InnerText.Split(',');
            decimal[] DispenseClassId = new decimal[Ids.Length];
            for (int i = 0; i < Ids.Length; i++)
            {
                DispenseClassId[i] = decimal.Parse(Ids[i]);
            }

            string NurseDeptId = doc.SelectSingleNode("root/NurseDeptId").InnerText;
            string WardId = doc.SelectSingleNode("root/WardId").InnerText;
            string ClinicDeptId = doc.SelectSingleNode("root/ClinicDeptId").InnerText;

            bool IsDetail = Convert.ToBoolean(doc.SelectSingleNode("root/IsDetail").InnerText);

            string FlagSingleCard = doc.SelectSingleNode("root/FlagSingleCard").InnerText;
            string IsSingle = doc.SelectSingleNode("root/IsSingle").InnerText;

            StringBuilder sRoot = new StringBuilder();
            string strReqId = "";

            sRoot.Append("<root>");
            try
            {
                // The comparison is exact and case-sensitive, so "True" matches neither branch:
                // strReqId stays empty and the reply is just <root></root>.
                if (IsSingle == "true")
                {
                    #region  单病人发药
                    ParamSendDrugInSingle paramSendDrugInSingle = new ParamSendDrugInSingle();
                    decimal[] reqId = new decimal[0];

                    #region  单病人发药按钮 
                    // Without detail, the request ids are looked up rather than supplied: all
                    // dispense requests found for the patient in the time window are loaded and
                    // then narrowed to this pharmacy.
                    if (!IsDetail)
                    {
                        System.Data.DataSet ds = faceOrder.GetDispenseReqForSwipingCard(patInHosId, OrderClass, DispenseClassId, TakenType, StartTime, EndTime, false, "", "");
                        System.Data.DataRow[] dr = null;
                        // When FlagSingleCard is "0", the rows are narrowed further by ward if
                        // WardId is given, or else by nurse department if NurseDeptId is given;
                        // any other flag filters on pharmacy alone.
                        if (FlagSingleCard == "0")
                        {
                            if (WardId != "")
                            {
                                // Single quotes are doubled so the value stays inside the quoted
                                // literal of the DataTable filter expression.
                                dr = ds.Tables[0].Select("PHARMACY_ID='" + hisDataObj.DeptId + "' AND WARD_ID='" + WardId.Replace("'", "''") + "'");

                            }
                            else if (NurseDeptId != "")
                            {
                                dr = ds.Tables[0].Select("PHARMACY_ID='" + hisDataObj.DeptId + "' AND NURSE_DEPT_ID='" + NurseDeptId.Replace("'", "''") + "'");

                            }
                            else
                            {
                                dr = ds.Tables[0].Select("PHARMACY_ID='" + hisDataObj.DeptId + "'");
                            }
                            
                        }
                        else
                        {
                            dr = ds.Tables[0].Select("PHARMACY_ID='" + hisDataObj.DeptId + "'");
                        }
                        // When no rows match, the id array is empty, and it is still passed to
                        // SendDrugInSingle.
                        reqId = new decimal[dr.Length];
                        for (int drIndex = 0; drIndex < dr.Length; drIndex++)
                        {
                            reqId[drIndex] = decimal.Parse(dr[drIndex]["REQ_ID"].ToString());
                        }
                    }
                    else
                    {
                        // With detail, the caller lists the request ids directly in ReqIds, for
                        // example "501,502".
                        string[] Req = doc.SelectSingleNode("root/ReqIds").InnerText.Split(',');
                        reqId = new decimal[Req.Length];
                        for (int i = 0; i < Req.Length; i++)
                        {
                            reqId[i] = decimal.Parse(Req[i]);
                        }
                    }
                    #endregion

                    #region  单病人发药执行代码
                    paramSendDrugInSingle.SenderId = hisDataObj.UserSysId;
                    paramSendDrugInSingle.PharmacyId = hisDataObj.DeptId;

                    paramSendDrugInSingle.ReqIdList = reqId;
                    // RgulatorId is read from the document again and holds the same value as the
                    // RgulatorId local.
                    paramSendDrugInSingle.RrgulatorId = doc.SelectSingleNode("root/RgulatorId").InnerText;
                    strReqId = faceSd.SendDrugInSingle(paramSendDrugInSingle);
                    #endregion
                    #endregion
                }
                else if (IsSingle == "false")
                {
                    // ReqMainId is required only on this path.
                    string ReqMainId = doc.SelectSingleNode("root/ReqMainId").InnerText;

                    #region 多病人发药
                    ParamSendDrugIn paramSendDrugIn = new ParamSendDrugIn();
                    ParamDispenseQuery paramDispenseQuery = new ParamDispenseQuery();


                    // Each comma-separated value becomes one patient entry. An empty entry makes
                    // Convert.ToDecimal throw a FormatException, which is not ExecptionCustom, so
                    // it leaves the method uncaught.
                    string[] strPatInHosId = InPatIds.Split(',');



                    //病人住院流水号列表
                    foreach (string one in strPatInHosId)
                    {
                        //病人住院流水号
                        paramDispenseQuery.InPatIds.Add(Convert.ToDecimal(one));
                    }
                    //医嘱大类
                    paramDispenseQuery.OrderType = int.Parse(OrderClass);
                    //发药药房类型列表
                    paramDispenseQuery.DispenseTypeIds = DispenseClassId;
                    //发药药房ID
                    paramDispenseQuery.PharmacyId = hisDataObj.DeptId;
                    //是否是明细
                    paramDispenseQuery.IsDetail = IsDetail;
                    //所选申请单据
                    paramDispenseQuery.ReqMainId = ReqMainId;
                    //发药开始时间
                    paramDispenseQuery.StartTime = StartTime;
                    //发药结束时间
                    paramDispenseQuery.EndTime = EndTime;
                    //是否为单病人发药        Boolean IsSingle
                    paramDispenseQuery.isSingle = Convert.ToBoolean(IsSingle);


                    //病人住院号    InPatId
                    paramDispenseQuery.InPatId = 0;
                    //单病人发药增加病人类型标志 
                    paramDispenseQuery.flagSingleCard = FlagSingleCard;
                    // 开立护士所在科室
                    paramDispenseQuery.NurseDeptId = NurseDeptId;
                    // 病区
                    paramDispenseQuery.WardId = WardId;
                    // 科室
                    paramDispenseQuery.ClinicDeptId = ClinicDeptId;
                    // 药物性质 
                    paramDispenseQuery.DrugProduceId = "";


                    paramSendDrugIn.SendQuery = paramDispenseQuery;
                    paramSendDrugIn.SenderId = hisDataObj.UserSysId;//发药人

                    paramSendDrugIn.RrgulatorId = RgulatorId;
                    //药品用药方式
                    paramDispenseQuery.TakenType = TakenType;

                    strReqId = faceSd.SendDrugIn(paramSendDrugIn);
                    #endregion

                }
                // The result is read as three '|' fields: the dispense id, a count, and a comma
                // list of drug price ids.
                if (strReqId != "")
                {
                    string MessageRes = "";
                    string disPenseId = strReqId.Split('|')[0];
                    string IsSucce = "False";
                    // A non-empty first field alone means success; the other fields are then
                    // ignored and MessageRes stays empty.
                    if (disPenseId != "")
                    {

                        IsSucce = "True";
                    }
                    if (IsSucce != "True")
                    {
                        // The checks run in order: a positive second field gives the
                        // deposit-shortage message, a non-empty third field names the out-of-stock
                        // drugs, and otherwise a general nothing-dispensed message is used. For
                        // example, "|0|101,102" fails the first test and goes on to look up price
                        // ids 101 and 102.
                        if ((Convert.ToInt32(strReqId.Split('|')[1])) > 0)
                        {
                            MessageRes = "该患者押金不足，未能发出任何药品材料！";
                        }
                        else if (strReqId.Split('|')[2] != "")
                        {
                            string[] drugPriceId = (strReqId.Split('|')[2]).Split(',');
                            string drugPriceMessage = "";
                            // Each price id is fetched one at a time through the DAL, and its
                            // ChargeName is appended with a trailing comma.
                            ZYHISDAL.Drug.IDrugPriceDAL drugPriceDAL = this.GetDALInstance<ZYHISDAL.Drug.IDrugPriceDAL>();
                            DrugPrice drugPrice = new DrugPrice();

                           

                            for (int i = 0; i < drugPriceId.Length; i++)
                            {
                                drugPrice = drugPriceDAL.GetDrugPriceById(Convert.ToDecimal(drugPriceId[i]));
                                drugPriceMessage = drugPriceMessage + drugPrice.ChargeName + ",";
                            }
                            // Substring drops the final comma, so names A and B give "A,B"
                            // followed by the stock-shortage text.
                            MessageRes = drugPriceMessage.Substring(0, drugPriceMessage.Length - 1) + " 库存不足！";

                        }
                        else
                        {
                            MessageRes = "未能发出任何药品材料！";
                        }
                    }
                    sRoot.AppendFormat("<IsSucce>{0}</IsSucce>", IsSucce);
                    sRoot.AppendFormat("<DispenseId>{0}</DispenseId>", disPenseId);
                    sRoot.AppendFormat("<MessageRes>{0}</MessageRes>", MessageRes);
                }

            }
            catch (ZYUtilTools.ExecptionCustom ex)
            {

                // Only ExecptionCustom becomes a False reply carrying its message; any other
                // exception propagates to the caller.
                sRoot.Append("<IsSucce>False</IsSucce>");
                sRoot.Append("<DispenseId></DispenseId>");
                sRoot.Append("<MessageRes>" + ex.Message + "</MessageRes>");
            }

            sRoot.Append("</root>");


            return sRoot.ToString();

        }
    }
}
