/*
 * Serves a ward drug cabinet by confirming dispensing and refunds for inpatient orders, and by
 * moving stock from storages or pharmacies into wards. It also reports ward inventory and tallies
 * or deletes the transfer bills it creates. Every method parses request XML and builds its own
 * HISDataObj from HospitalId and OperatorID, so no state is kept between calls. Each method groups
 * the items, calls the Face* business objects once per pharmacy or bill, and returns per-item XML.
 * WardChestApplyAddDrug and QueryWardDrugInventory both read the WardChestSet/OutStockDeptID
 * setting. The bill id, department ids and BillType returned by WardChestApplyAddDrug are the
 * fields FinishWardChestAddDrug and StorageToPharmacyBillDelete read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using ZYHISBLLDRUG;
using System.Xml;
using ZYHISDAL;
using ZYHISDAL.Order;
using System.Data;
using ZYHISModel;
using ZYHISBLLComm;
using ZYUtilTools;
using ZYHISDAL.Drug;
using ZYHISModel.DRUG;

namespace HISWebService.Drug
{
    public class WardChestHisWeb : IWardChestHisWeb
    {
        public void DoWork()
        {
        }

        /// <summary>
        /// 配药确认发药
        /// </summary>
        /// <param name="strXML"></param>
        /// <returns></returns>
        public string FinishSendDrug(string strXML)
        {
            // The request has HospitalId, OperatorID and item elements carrying IN_ORDER_ID,
            // PAT_IN_HOS_ID and PHARMACY_ID. The response has one item per input item, in input
            // order.
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(strXML);
            string hospitalId = doc.SelectSingleNode("/root/HospitalId").InnerText;
            string OperatorID = doc.SelectSingleNode("/root/OperatorID").InnerText;

            // Three collections are built. Order ids are grouped per inpatient stay for the
            // request query. Each order id is mapped to the pharmacy given in its item, and the
            // first one wins. A flat list of order ids drives the response.
            Dictionary<decimal, List<string>> dicIdAndInOrderId = new Dictionary<decimal, List<string>>();
            Dictionary<string, string> dicInidAndPharmacyId = new Dictionary<string, string>();
            List<decimal> lsInIds = new List<decimal>();
            XmlNodeList nodeList = doc.SelectNodes("/root/item");
            for (int i = 0; i < nodeList.Count; i++)
            {
                XmlNode node = nodeList[i];  //每一个IN_ORDER节点
                string inOrderId = "";   //住院医嘱Id
                string pharmacyId = ""; //药房Id
                // An item without PAT_IN_HOS_ID is grouped under stay -1.
                decimal patInHosId = -1;    //住院流水号
                for (int j = 0; j < node.ChildNodes.Count; j++)//每一个子节点
                {
                    string nodeName = node.ChildNodes[j].Name;
                    string nodeValue = node.ChildNodes[j].InnerText;
                    switch (nodeName)
                    {
                        case "IN_ORDER_ID":
                            inOrderId = nodeValue;
                            break;
                        case "PAT_IN_HOS_ID":
                            patInHosId = Convert.ToDecimal(nodeValue);
                            break;
                        case "PHARMACY_ID":
                            pharmacyId = nodeValue;
                            break;
                        default:        //其他参数不用处理
                            break;
                    }
                }
                if (!dicIdAndInOrderId.ContainsKey(patInHosId))
                    dicIdAndInOrderId.Add(patInHosId, new List<string>());
                dicIdAndInOrderId[patInHosId].Add(inOrderId);
                // A repeated order id keeps its first pharmacy. lsInIds still receives every copy,
                // so the response repeats that order.
                if (!dicInidAndPharmacyId.ContainsKey(inOrderId))
                    dicInidAndPharmacyId.Add(inOrderId, pharmacyId);
                // An item without IN_ORDER_ID leaves inOrderId as "", and Convert.ToDecimal("")
                // throws, failing the whole call.
                lsInIds.Add(Convert.ToDecimal(inOrderId));
            }

            // DeptId starts empty and is set to each pharmacy in turn before that pharmacy's
            // business objects are constructed.
            HISDataObj hisDataObj = new HISDataObj(System.DateTime.Now);
            hisDataObj.HospitalId = hospitalId;
            hisDataObj.UserSysId = OperatorID;
            hisDataObj.WardId = "";
            hisDataObj.DeptId = "";

            ///根据患者流水号+药房找相应请求ID
            Dictionary<string, List<decimal>> dicPharmacyIdAndRedId = new Dictionary<string, List<decimal>>();

            ///出库失败原因
            Dictionary<decimal, string> dicInStorgeFailMes = new Dictionary<decimal, string>();

            ///单独执行失败原因
            Dictionary<string, string> dicPharmacyIdexeFailMes = new Dictionary<string, string>();

            ///查到发药请求的医嘱ID
            List<string> lsReqInOrderIds = new List<string>();

            // For each stay, one query fetches the dispense requests for its comma-joined order
            // ids. The requests are then grouped by the request's own PharmacyId, not by the
            // PHARMACY_ID sent in the input.
            IDispenseDAL dispenseDAL = ClassBuilder.GetInstance().GetClass<IDispenseDAL>();
            foreach (decimal key in dicIdAndInOrderId.Keys)
            {
                string inids = string.Join(",", dicIdAndInOrderId[key]);
                string outPharmacyId = "";

                ///查询HIS请求
                IList<DispenseReq> lsDispenseReq = dispenseDAL.SelectDispenseReqList(key, inids);
                if (lsDispenseReq != null)
                {
                    for (int i = 0; i < lsDispenseReq.Count; i++)
                    {
                        outPharmacyId = lsDispenseReq[i].PharmacyId;
                        // Order ids that have a request are kept as text, so the response loop can
                        // tell which inputs had no request.
                        lsReqInOrderIds.Add(lsDispenseReq[i].InOrderId.ToString("G0"));

                        if (!dicPharmacyIdAndRedId.ContainsKey(outPharmacyId))
                            dicPharmacyIdAndRedId.Add(outPharmacyId, new List<decimal>());

                        dicPharmacyIdAndRedId[outPharmacyId].Add(lsDispenseReq[i].ReqId);
                    }
                }
            }

            // Each pharmacy gets one SendDrugInSingle2 call carrying all of its request ids.
            foreach (string key in dicPharmacyIdAndRedId.Keys)
            {
                ParamSendDrugInSingle paramSendDrugInSingle = new ParamSendDrugInSingle();
                paramSendDrugInSingle.SenderId = hisDataObj.UserSysId;
                paramSendDrugInSingle.PharmacyId = key;
                paramSendDrugInSingle.ReqIdList = dicPharmacyIdAndRedId[key];
                paramSendDrugInSingle.RrgulatorId = "";
                hisDataObj.DeptId = key;
                FaceInOrderManage faceInOrderManage = new FaceInOrderManage(hisDataObj);
                FaceSendAndRefund faceSendAndRefund = new FaceSendAndRefund(hisDataObj);

                string res = "";
                bool flag = false;
                // An exception is recorded as that pharmacy's failure message and the loop moves
                // on. One pharmacy failing does not stop the others.
                try
                {
                    res = faceSendAndRefund.SendDrugInSingle2(paramSendDrugInSingle, ref flag);
                }
                catch (Exception e)
                {
                    dicPharmacyIdexeFailMes.Add(key, e.Message);
                    continue;
                }

                // If flag is true and the first '|'-separated part of res is non-empty, per-order
                // stock-out reasons are fetched. If flag is true and res is empty, a
                // pharmacy-level "nothing dispensed" message is recorded. If flag is false, res is
                // embedded in a failure message. A true flag with an empty first part records
                // nothing, so every order of that pharmacy reports success.
                if (flag)
                {
                    if (!string.IsNullOrEmpty(res))
                    {
                        string[] mes = res.Split('|');
                        if (!string.IsNullOrEmpty(mes[0]))
                        {
                            ///查出库失败的医嘱ID及原因
                            DataTable tb = faceInOrderManage.GetInOrderSendDrugFailInfo(new List<decimal>(dicPharmacyIdAndRedId[key]));
                            // Only the first reason per order id is kept.
                            for (int j = 0; tb != null && j < tb.Rows.Count; j++)
                            {
                                decimal inOrderId = Convert.ToDecimal(tb.Rows[j]["IN_ORDER_ID"]);
                                string reason = tb.Rows[j]["REASON"].ToString();
                                if (!dicInStorgeFailMes.ContainsKey(inOrderId))
                                    dicInStorgeFailMes.Add(inOrderId, reason);
                            }
                        }
                    }
                    else
                    {
                        dicPharmacyIdexeFailMes.Add(key, "未能发出任何药品材料！");
                    }
                }
                else
                {
                    dicPharmacyIdexeFailMes.Add(key, "发药失败，错误信息：" + res);
                }
            }
            string returnxml = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><root>";
            returnxml += "<SendDrugResult>";
            for (int i = 0; i < lsInIds.Count; i++)
            {
                decimal ininid = lsInIds[i];
                // isSucce becomes true when a stock-out reason exists for this order, and that
                // reason becomes the message.
                bool isSucce = dicInStorgeFailMes.ContainsKey(ininid);
                string message = isSucce ? dicInStorgeFailMes[ininid] : ""; //成功则为空
                // The order's input pharmacy is found through its decimal id formatted back to
                // text. This must match the IN_ORDER_ID string that was used as the key.
                string key = dicInidAndPharmacyId[ininid.ToString("G0")];

                // A pharmacy-level failure sets isSucce for every order of that pharmacy. It
                // supplies the message only when no order-level reason is present.
                if (dicPharmacyIdexeFailMes.ContainsKey(key))
                {
                    isSucce = true;
                    message = string.IsNullOrEmpty(message) ? dicPharmacyIdexeFailMes[key] : message;
                }
                // If no dispense request was found for the order, its message is replaced
                // outright, whatever was set above.
                if (!lsReqInOrderIds.Contains(ininid.ToString("G0")))
                {
                    isSucce = true;
                    message = "HIS里没有查到对应的发药请求！";
                }
                // When isSucce is false, the item gets IsSuccess "0" and SendDrugStatus "2". When
                // it is true, the item gets "-1" and "1".
                string strIsSuccess = !isSucce ? "0" : "-1";
                string sendDrugStatus = strIsSuccess == "0" ? "2" : "1";
                returnxml += "<item>";
                returnxml += "<IsSuccess>" + strIsSuccess + "</IsSuccess>"; //成功与否
                returnxml += "<SendDrugStatus>" + sendDrugStatus + "</SendDrugStatus>"; //发药状态
                // Format "0" writes the id with no decimal places.
                returnxml += "<IN_ORDER_ID>" + ininid.ToString("0") + "</IN_ORDER_ID>";
                returnxml += "<MESSAGE>" + message + "</MESSAGE>";  //失败信息 
                returnxml += "</item>";
            }
            returnxml += "</SendDrugResult>";
            returnxml += "</root>";
            return returnxml;
        }

        /// <summary>
        /// 退药确认退药
        /// </summary>
        /// <param name="strXML"></param>
        /// <returns></returns>
        public string FinishReturnDrug(string strXML)
        {
            // The input is parsed like FinishSendDrug but without PHARMACY_ID. Here the pharmacy
            // comes from the refund request rows instead.
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(strXML);
            string hospitalId = doc.SelectSingleNode("/root/HospitalId").InnerText;
            string OperatorID = doc.SelectSingleNode("/root/OperatorID").InnerText;

            Dictionary<decimal, List<string>> dicIdAndInOrderId = new Dictionary<decimal, List<string>>();
            List<decimal> lsInIds = new List<decimal>();
            XmlNodeList nodeList = doc.SelectNodes("/root/item");
            for (int i = 0; i < nodeList.Count; i++)
            {
                XmlNode node = nodeList[i];  //每一个IN_ORDER节点
                string inOrderId = "";   //住院医嘱Id
                decimal patInHosId = -1;    //住院流水号
                for (int j = 0; j < node.ChildNodes.Count; j++)//每一个子节点
                {
                    string nodeName = node.ChildNodes[j].Name;
                    string nodeValue = node.ChildNodes[j].InnerText;
                    switch (nodeName)
                    {
                        case "IN_ORDER_ID":
                            inOrderId = nodeValue;
                            break;
                        case "PAT_IN_HOS_ID":
                            patInHosId = Convert.ToDecimal(nodeValue);
                            break;
                        default:        //其他参数不用处理
                            break;
                    }
                }
                if (!dicIdAndInOrderId.ContainsKey(patInHosId))
                    dicIdAndInOrderId.Add(patInHosId, new List<string>());
                dicIdAndInOrderId[patInHosId].Add(inOrderId);
                lsInIds.Add(Convert.ToDecimal(inOrderId));
            }

            HISDataObj hisDataObj = new HISDataObj(System.DateTime.Now);
            hisDataObj.HospitalId = hospitalId;
            hisDataObj.UserSysId = OperatorID;
            hisDataObj.WardId = "";
            hisDataObj.DeptId = "";

            ///药房对应的退药申请ID
            Dictionary<string, List<decimal>> dicPharmacyIdAndRefundId = new Dictionary<string, List<decimal>>();

            ///查到退药申请的医嘱ID对应的药房
            Dictionary<decimal, string> dicInidAndPharmacyId = new Dictionary<decimal, string>();

            ///单独执行失败原因
            Dictionary<string, string> dicPharmacyIdexeFailMes = new Dictionary<string, string>();

            // For each stay, the refund requests for its order ids are read from the first table.
            // EXEC_DEPT_ID is used as the pharmacy, and an order is mapped to a pharmacy only if
            // it has a request.
            ZYHISDAL.Charge.IBackChargeDAL backChargeDAL = ClassBuilder.GetInstance().GetClass<ZYHISDAL.Charge.IBackChargeDAL>();
            foreach (decimal key in dicIdAndInOrderId.Keys)
            {
                ///查询HIS退药申请
                DataTable tb = backChargeDAL.SelectInRefundReqByInOrder(key, string.Join(",", dicIdAndInOrderId[key])).Tables[0];
                for (int i = 0; i < tb.Rows.Count; i++)
                {
                    string pharmacyId = tb.Rows[i]["EXEC_DEPT_ID"].ToString();
                    decimal inOrderId = Convert.ToDecimal(tb.Rows[i]["IN_ORDER_ID"]);
                    if (!dicInidAndPharmacyId.ContainsKey(inOrderId))
                        dicInidAndPharmacyId.Add(inOrderId, pharmacyId);

                    if (!dicPharmacyIdAndRefundId.ContainsKey(pharmacyId))
                        dicPharmacyIdAndRefundId.Add(pharmacyId, new List<decimal>());
                    dicPharmacyIdAndRefundId[pharmacyId].Add(Convert.ToDecimal(tb.Rows[i]["REFUND_ID"]));
                }
            }

            // Each pharmacy gets one RefendDrugIn call with all of its refund ids. Success means
            // no exception was thrown, since no return value is checked.
            foreach (string key in dicPharmacyIdAndRefundId.Keys)
            {
                ParamRefundDrugIn paramRefundDrugIn = new ParamRefundDrugIn();
                paramRefundDrugIn.HospitalId = hisDataObj.HospitalId;
                paramRefundDrugIn.OperatorId = hisDataObj.UserSysId;
                paramRefundDrugIn.PharmacyId = key;
                paramRefundDrugIn.RefundIdList = dicPharmacyIdAndRefundId[key];
                hisDataObj.DeptId = key;
                FaceSendAndRefund faceSendAndRefund = new FaceSendAndRefund(hisDataObj);
                try
                {
                    faceSendAndRefund.RefendDrugIn(paramRefundDrugIn);
                }
                catch (Exception e)
                {
                    dicPharmacyIdexeFailMes.Add(key, "退药失败，错误信息：" + e.Message);
                }
            }

            string returnxml = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><root>";
            returnxml += "<ReturnDrugResult>";
            for (int i = 0; i < lsInIds.Count; i++)
            {
                decimal ininid = lsInIds[i];
                string message = "";    //成功则为空
                // An order with no refund request gets the "not found" message. An order whose
                // pharmacy threw gets that pharmacy's message. Otherwise the message stays empty
                // and IsSuccess is "0".
                if (!dicInidAndPharmacyId.ContainsKey(ininid))
                    message = "HIS里没有查到对应的退药申请！";
                else if (dicPharmacyIdexeFailMes.ContainsKey(dicInidAndPharmacyId[ininid]))
                    message = dicPharmacyIdexeFailMes[dicInidAndPharmacyId[ininid]];
                returnxml += "<item>";
                returnxml += "<IsSuccess>" + (message == "" ? "0" : "-1") + "</IsSuccess>"; //成功与否
                returnxml += "<IN_ORDER_ID>" + ininid.ToString("0") + "</IN_ORDER_ID>";
                returnxml += "<MESSAGE>" + message + "</MESSAGE>";  //失败信息 
                returnxml += "</item>";
            }
            returnxml += "</ReturnDrugResult>";
            returnxml += "</root>";

            ///没有要退药的医嘱
            if (lsInIds.Count > 0)
                return returnxml;
            // This is reached only when the request had no item elements. An empty request
            // therefore returns an empty string rather than an empty result document.
            return "";
        }

        /// <summary>
        /// 病区柜请领药品
        /// </summary>
        /// <param name="strXML"></param>
        /// <returns></returns>
        public string WardChestApplyAddDrug(string strXML)
        {
            ///配置发药科室=>请领药房
            Dictionary<string, List<string>> dicConfig = new Dictionary<string, List<string>>();
            // The setting is split on ';'. Each entry has the form "requestingDept|dept1,dept2",
            // and the source list is tried in that order. For example, "W1|S1,P2;W2|P3" maps W1 to
            // [S1, P2]. For a repeated requesting department, the first entry wins.
            string configvalue = ConfigDrug.GetConfigValueForValue("WardChestSet", "OutStockDeptID");
            List<string> lsConfig = new List<string>(configvalue.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries));
            // An empty setting throws before the request is even parsed.
            if (lsConfig.Count == 0) throw new Exception("病区柜加药时出库科室ID配置出错，请检查！");

            for (int i = 0; i < lsConfig.Count; i++)
            {
                string[] detailValue = lsConfig[i].Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
                if (detailValue == null || detailValue.Length == 0) throw new Exception("病区柜加药时出库科室ID配置出错，请检查！");
                string keydate = detailValue[0];
                List<string> lsPharmacy = new List<string>(detailValue[1].Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries));
                if (!dicConfig.ContainsKey(keydate))
                    dicConfig.Add(keydate, lsPharmacy);
            }

            // The request has HospitalId, OperatorID and drug elements carrying DRUG_ID, QUANTITY,
            // PACKAGE_UNIT_ID and ADD_DRUG_DEPT_ID.
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(strXML);

            ///记录综合数量信息
            Dictionary<string, decimal> dicDrugDetails = new Dictionary<string, decimal>();

            string hospitalId = doc.SelectSingleNode("/root/HospitalId").InnerText;
            string OperatorID = doc.SelectSingleNode("/root/OperatorID").InnerText;
            XmlNodeList nodeList = doc.SelectNodes("/root/drug");
            for (int i = 0; i < nodeList.Count; i++)
            {
                XmlNode node = nodeList[i];
                string drugId = "";   //药品ID
                string packgeUnitId = "";//包装ID
                string addDrugdeptId = "";//请领科室
                decimal num = 0;        //数量
                for (int j = 0; j < node.ChildNodes.Count; j++)//每一个子节点
                {
                    string nodeName = node.ChildNodes[j].Name;
                    string nodeValue = node.ChildNodes[j].InnerText;
                    switch (nodeName)
                    {
                        case "DRUG_ID":
                            drugId = nodeValue;
                            break;
                        case "QUANTITY":
                            num = Convert.ToDecimal(nodeValue);
                            break;
                        case "PACKAGE_UNIT_ID":
                            packgeUnitId = nodeValue;
                            break;
                        case "ADD_DRUG_DEPT_ID":
                            addDrugdeptId = nodeValue;
                            break;
                        default:        //其他参数不用处理
                            break;
                    }
                }
                // Lines are merged on the key "drug,package,dept". Two lines for the same drug,
                // package and requesting department with quantities 5 and 3 become one requirement
                // of 8.
                string sdrugPackageDept = drugId + "," + packgeUnitId + "," + addDrugdeptId;
                if (!dicDrugDetails.ContainsKey(sdrugPackageDept))
                    dicDrugDetails.Add(sdrugPackageDept, num);
                else
                    dicDrugDetails[sdrugPackageDept] += num;
            }

            ///医院信息
            ZYHISModel.HISDataObj hisDataObj = new ZYHISModel.HISDataObj(System.DateTime.Now);
            hisDataObj.DeptId = "";
            hisDataObj.HospitalId = hospitalId;
            hisDataObj.UserSysId = OperatorID;
            hisDataObj.WardId = "";


            FaceStockRemoval SRBL = new FaceStockRemoval(hisDataObj);
            FaceStorage faceStorage = new FaceStorage(hisDataObj);

            // The collections are keyed as follows. Error lists are keyed by the merge key and
            // gather messages across every source tried. Bills are keyed
            // "sourceDept_requestingDept". The map from "billKey_stockId" back to the merge key
            // lets bill results be reported per drug line. The department-type cache avoids
            // repeated type queries.
            Dictionary<string, List<string>> dicDrugNotEnough = new Dictionary<string, List<string>>();
            Dictionary<string, List<string>> dicDrugSendOK = new Dictionary<string, List<string>>();
            Dictionary<string, ParamStockRemvoalBillSave> dicStockBill = new Dictionary<string, ParamStockRemvoalBillSave>(); ///药品科室_出库单据
            Dictionary<string, string> dicStockIdAndSDrugPackageDept = new Dictionary<string, string>();    //出库记录ID对应DRUG_ID,PACK,DEPT_ID

            Dictionary<string, DepartmentType> dicDeptType = new Dictionary<string, DepartmentType>();

            foreach (string key in dicDrugDetails.Keys)
            {
                // The key parts are drug spec id, package unit id and requesting department. The
                // variable drugId receives the third part, which is why it is used to look up the
                // setting.
                string[] keys = key.Split(',');
                string drugId = keys[2];
                decimal drugSpeid = Convert.ToDecimal(keys[0]);
                decimal num = dicDrugDetails[key];
                int packageID = Convert.ToInt32(keys[1]);
                // Every merge key gets an error list here. This guarantees each key lands in
                // either the success or the error branch of the response.
                if (!dicDrugNotEnough.ContainsKey(key))
                    dicDrugNotEnough.Add(key, new List<string>());
                if (!dicConfig.ContainsKey(drugId) || dicConfig[drugId].Count == 0)
                {
                    dicDrugNotEnough[key].Add("科室ID:" + drugId + "，没有配置请领或调拨的药库或药房科室，请检查！");
                    continue;
                }
                List<string> lsDept = dicConfig[drugId];
                // Sources are tried in configured order. The first source with a single stock row
                // covering the whole quantity wins, and the break at the end of the success branch
                // stops further sources.
                for (int j = 0; j < lsDept.Count; j++)
                {
                    string outDeptId = lsDept[j];
                    string druginfo = "";
                    string stockId = "";
                    bool isDrugNum = false;
                    DepartmentType deptType = DepartmentType.Storage;
                    // A valid department type is cached. An invalid one is not, so it is queried
                    // and reported again for each later key.
                    if (!dicDeptType.ContainsKey(outDeptId))
                    {
                        deptType = faceStorage.QueryOutStorageDept(outDeptId);  ///出库科室类型
                        if (deptType != DepartmentType.Storage && deptType != DepartmentType.Pharmacy)
                        {
                            dicDrugNotEnough[key].Add("出库科室ID:" + outDeptId + "，既不是药库，也不是药房，配置有问题，请检查！");
                            continue;
                        }
                        dicDeptType.Add(outDeptId, deptType);
                    }
                    deptType = dicDeptType[outDeptId];

                    IDrugStockDAL drugdal = ClassBuilder.GetInstance().GetClass<IDrugStockDAL>();
                    // A storage row qualifies when its package unit matches, its quantity is
                    // positive and its hospital matches. One row must hold the whole quantity,
                    // since rows are never combined. For example, needing 10 with rows of 6 and
                    // 12, the 6 sets isDrugNum and the 12 is chosen.
                    if (deptType == DepartmentType.Storage)
                    {
                        IList<PharmacyDrugStock> lsStock = drugdal.SelectPharmacyDrugStock(outDeptId, drugSpeid);
                        for (int k = 0; lsStock != null && k < lsStock.Count; k++)
                        {
                            if (lsStock[k].PackageUnitId == packageID && lsStock[k].Quantity > 0 && hospitalId == lsStock[k].HospitalId) //库存是否足够
                            {
                                if (lsStock[k].Quantity >= num)
                                {
                                    druginfo = lsStock[k].DrugStockIdSpec.ToString("G0");
                                    stockId = lsStock[k].Id.ToString("G0");
                                    break;
                                }
                                else
                                {
                                    isDrugNum = true;
                                    continue;
                                }
                            }
                        }
                    }
                    else if (deptType == DepartmentType.Pharmacy)
                    {
                        // A pharmacy source applies the same matching rule to the columns of the
                        // first DataSet table.
                        DataSet ds = drugdal.SelectDrugStockByDrugIdAndDepId(drugSpeid, outDeptId);
                        for (int k = 0; ds != null && k < ds.Tables[0].Rows.Count; k++)
                        {
                            DataRow dr = ds.Tables[0].Rows[k];
                            int currPacuk = Convert.ToInt32(dr["PACKAGE_UNIT_ID"]); //包装ID
                            decimal stockNum = Convert.ToDecimal(dr["QUANTITY"]);   //库存数量
                            string hospitalIdStock = dr["HOSPITAL_ID"].ToString();//库存医院
                            if (currPacuk == packageID && stockNum > 0 && hospitalId == hospitalIdStock)//包装及库存是否足够
                            {
                                if (stockNum >= num)
                                {
                                    druginfo = dr["DRUG_STOCK_ID_SPEC"].ToString();
                                    stockId = dr["ID"].ToString();
                                    break;
                                }
                                else
                                {
                                    isDrugNum = true;
                                    continue;
                                }
                            }
                        }
                    }
                    // The message tells "stock insufficient" apart from "no valid stock". The
                    // first applies when at least one matching row was too small.
                    if (String.IsNullOrEmpty(druginfo))
                    {
                        dicDrugNotEnough[key].Add("出库科室ID:" + outDeptId + "，药品ID为 " + drugSpeid + "，包装单位ID为 " + packageID + (isDrugNum ? " 的库存不足！" : " 查不到有效库存信息！"));
                        continue;
                    }
                    else
                    {
                        // All drugs sent from the same source to the same requesting department
                        // share one bill, and each drug becomes one detail line.
                        string billKey = outDeptId + "_" + drugId;
                        if (!dicStockBill.ContainsKey(billKey))
                        {
                            ParamStockRemvoalBillSave ParamStockBill = new ParamStockRemvoalBillSave();
                            ParamStockBill.DeptIn = drugId;
                            ParamStockBill.DeptOut = outDeptId;
                            // The bill's OutClassId is taken from the source department type.
                            ParamStockBill.OutClassId = deptType == DepartmentType.Storage ? 10 : 1;
                            ParamStockBill.Mark = "病区柜接口自动生成";
                            ParamStockBill.IsRefund = false;

                            dicStockBill.Add(billKey, ParamStockBill);
                        }
                        ParamStockRemvoalDetail newModel = new ParamStockRemvoalDetail();
                        newModel.DetailMemo = "";
                        newModel.DrugSpecId = Convert.ToDecimal(druginfo);
                        newModel.Quantity = num;
                        newModel.StockId = Convert.ToDecimal(stockId);
                        if (dicStockBill[billKey].Details == null)
                            dicStockBill[billKey].Details = new List<ParamStockRemvoalDetail>();
                        dicStockBill[billKey].Details.Add(newModel);

                        // Only the first merge key per bill and stock row is recorded. Results for
                        // that detail are reported under that key.
                        if (!dicStockIdAndSDrugPackageDept.ContainsKey(billKey + "_" + stockId))
                            dicStockIdAndSDrugPackageDept.Add(billKey + "_" + stockId, key);
                        break;
                    }
                }
            }

            foreach (string key in dicStockBill.Keys)
            {
                decimal id = -1;
                ParamStockRemvoalBillSave parStockBill = dicStockBill[key];
                DepartmentType deptType = dicDeptType[parStockBill.DeptOut];
                // The class passed to SaveOutStorgeBill2 is 10 for a storage source and 0 for a
                // pharmacy source.
                int outClassId = deptType == DepartmentType.Storage ? 10 : (deptType == DepartmentType.Pharmacy ? 0 : -1);
                string failMes = SRBL.SaveOutStorgeBill2(parStockBill, deptType, outClassId, ref id);
                for (int j = 0; j < parStockBill.Details.Count; j++) 
                {
                    ParamStockRemvoalDetail stockRem = parStockBill.Details[j];
                    string sIndex = dicStockIdAndSDrugPackageDept[key + "_" + stockRem.StockId.ToString("G0")];
                    // An id above 0 means the bill was saved. Each of its details then records the
                    // bill id, DeptOut, DeptIn, and "1" for a storage bill or "0" for a pharmacy
                    // bill. Otherwise the returned failure text is added to each detail's error
                    // list.
                    if (id > 0)
                    {
                        dicDrugSendOK.Add(sIndex, new List<string>());
                        dicDrugSendOK[sIndex].Add(id + "");
                        dicDrugSendOK[sIndex].Add(parStockBill.DeptOut);
                        dicDrugSendOK[sIndex].Add(parStockBill.DeptIn);
                        dicDrugSendOK[sIndex].Add(outClassId == 10 ? "1" : "0");
                        
                    }
                    else
                    {
                        dicDrugNotEnough[sIndex].Add(failMes);
                    }
                }
            }

            StringBuilder sb = new StringBuilder();
            sb.Append("<?xml version=\"1.0\" encoding=\"UTF-8\"?><root>");
            // The response lists one item per merge key, in first-seen order. QUANTITY is written
            // with three decimals, so 8 becomes "8.000".
            foreach (string key in dicDrugDetails.Keys)
            {
                string[] keys = key.Split(',');
                string drugId = keys[2];
                decimal drugSpeid = Convert.ToDecimal(keys[0]);
                decimal num = dicDrugDetails[key];
                int packageID = Convert.ToInt32(keys[1]);

                bool isScu = false;
                sb.Append("<item>");
                sb.Append("<DRUG_ID>" + drugSpeid.ToString("G0") + "</DRUG_ID>");
                sb.Append("<PACKAGE_UNIT_ID>" + packageID + "</PACKAGE_UNIT_ID>");
                sb.Append("<QUANTITY>" + num.ToString("0.000") + "</QUANTITY>");

                foreach (string index in dicDrugSendOK.Keys)
                {
                    if (key.Equals(index))
                    {
                        sb.Append("<SUCCESS_FLAG>0</SUCCESS_FLAG>");
                        sb.Append("<ERROR_MESSAGE></ERROR_MESSAGE>");
                        sb.Append("<BILL_MAIN_ID>" + dicDrugSendOK[index][0] + "</BILL_MAIN_ID>");
                        sb.Append("<StorageDeptId>" + dicDrugSendOK[index][1] + "</StorageDeptId>");
                        sb.Append("<PharmacyDeptId>" + dicDrugSendOK[index][2] + "</PharmacyDeptId>");
                        sb.Append("<BillType>" + dicDrugSendOK[index][3] + "</BillType>");
                        isScu = true;
                        break;
                    }
                }
                if (!isScu)
                {
                    foreach (string index in dicDrugNotEnough.Keys)
                    {
                        if (key.Equals(index))
                        {
                            // Each collected error becomes its own errlog element. Two messages a
                            // and b give "<errlog>a</errlog><errlog>b</errlog>".
                            string message = "<errlog>" + string.Join("</errlog><errlog>", dicDrugNotEnough[index].ToArray()) + "</errlog>";
                            sb.Append("<SUCCESS_FLAG>-1</SUCCESS_FLAG>");
                            sb.Append("<ERROR_MESSAGE>" + message + "</ERROR_MESSAGE>");
                            sb.Append("<BILL_MAIN_ID></BILL_MAIN_ID>");
                            sb.Append("<StorageDeptId></StorageDeptId>");
                            sb.Append("<PharmacyDeptId></PharmacyDeptId>");
                            sb.Append("<BillType></BillType>");
                            break;
                        }
                    }
                }
                sb.Append("</item>");
            }
            sb.Append("</root>");

            return sb.ToString();
        }

        /// <summary>
        /// Returns the total stock per drug spec and package for one ward, but only if that ward is
        /// a requesting department in the WardChestSet setting.
        /// </summary>
        public string QueryWardDrugInventory(string strXML)
        {
            StringBuilder result = new StringBuilder();
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(strXML);
            string hospitalId = doc.SelectSingleNode("/root/HospitalId").InnerText;
            string wardId = doc.SelectSingleNode("/root/WardId").InnerText;

            ///配置了药柜的病区（请领科室）
            List<string> lsWard = new List<string>();
            // Only the part before '|' in each setting entry is used, which is the list of
            // requesting departments.
            string configvalue = ConfigDrug.GetConfigValueForValue("WardChestSet", "OutStockDeptID");
            foreach (string config in configvalue.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
                lsWard.Add(config.Split('|')[0]);

            result.Append("<?xml version=\"1.0\" encoding=\"UTF-8\"?><root>");
            if (!lsWard.Contains(wardId))
            {
                // For an unconfigured ward, only SUCCESS_FLAG -1 and an error message are
                // returned, with no items.
                result.Append("<SUCCESS_FLAG>-1</SUCCESS_FLAG>");
                result.Append("<ERROR_MESSAGE>病区ID:" + wardId + "，没有配置病区药柜，请检查！</ERROR_MESSAGE>");
            }
            else
            {
                ///药品ID,包装ID=>存量
                Dictionary<string, decimal> dicDrugNum = new Dictionary<string, decimal>();
                IDrugStockDAL drugdal = ClassBuilder.GetInstance().GetClass<IDrugStockDAL>();
                // Rows belonging to another hospital are skipped. The remaining quantities are
                // summed per drug spec and package across rows, so rows of 2.5 and 4 give "6.500".
                DataSet ds = drugdal.SelectInventory("", wardId);
                for (int k = 0; k < ds.Tables[0].Rows.Count; k++)
                {
                    DataRow dr = ds.Tables[0].Rows[k];
                    if (hospitalId != dr["HOSPITAL_ID"].ToString()) //库存医院
                        continue;
                    string key = dr["DRUG_STOCK_ID_SPEC"] + "," + dr["PACKAGE_UNIT_ID"];
                    if (!dicDrugNum.ContainsKey(key))
                        dicDrugNum.Add(key, 0);
                    dicDrugNum[key] += Convert.ToDecimal(dr["QUANTITY"]);
                }

                result.Append("<SUCCESS_FLAG>0</SUCCESS_FLAG>");
                result.Append("<ERROR_MESSAGE></ERROR_MESSAGE>");
                foreach (string key in dicDrugNum.Keys)
                {
                    string[] keys = key.Split(',');
                    result.Append("<item>");
                    result.Append("<DRUG_ID>" + keys[0] + "</DRUG_ID>");
                    result.Append("<PACKAGE_UNIT_ID>" + keys[1] + "</PACKAGE_UNIT_ID>");
                    result.Append("<QUANTITY>" + dicDrugNum[key].ToString("0.000") + "</QUANTITY>");
                    result.Append("</item>");
                }
            }
            result.Append("</root>");

            return result.ToString();
        }

        /// <summary>
        /// 完成病区柜请领药品
        /// </summary>
        /// <param name="strXML"></param>
        /// <returns></returns>
        public string FinishWardChestAddDrug(string strXML)
        {
            // Items carry OUT_STORAGE_MAIN_ID, PharmacyDeptId, StorageDeptId and BillType. For a
            // repeated bill id, only its first item is used.
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(strXML);
            string hospitalId = doc.SelectSingleNode("/root/HospitalId").InnerText;
            string OperatorID = doc.SelectSingleNode("/root/OperatorID").InnerText;

            Dictionary<string, string> outStogeAndType = new Dictionary<string, string>();
            Dictionary<string, List<string>> outMainIdAndStPhInDept = new Dictionary<string, List<string>>();
            XmlNodeList nodeList = doc.SelectNodes("/root/item");
            for (int i = 0; i < nodeList.Count; i++)
            {
                XmlNode node = nodeList[i];
                string outMainId = "";   //出库单据Id
                string phid = ""; //药房Id
                string stoid = "";//药库
                string ftype = "";//加药类型
                for (int j = 0; j < node.ChildNodes.Count; j++)//每一个子节点
                {
                    string nodeName = node.ChildNodes[j].Name;
                    string nodeValue = node.ChildNodes[j].InnerText;
                    switch (nodeName)
                    {
                        case "OUT_STORAGE_MAIN_ID":
                            outMainId = nodeValue;
                            break;
                        case "PharmacyDeptId":
                            phid = nodeValue;
                            break;
                        case "StorageDeptId":
                            stoid = nodeValue;
                            break;
                        case "BillType":
                            ftype = nodeValue;
                            break;
                        default:        //其他参数不用处理
                            break;
                    }
                }
                if (!outMainIdAndStPhInDept.ContainsKey(outMainId))
                {
                    outMainIdAndStPhInDept.Add(outMainId, new List<string>());
                    outMainIdAndStPhInDept[outMainId].Add(stoid);
                    outMainIdAndStPhInDept[outMainId].Add(phid); 
                    outMainIdAndStPhInDept[outMainId].Add(ftype);
                }
                
            }

            ///医院信息
            ZYHISModel.HISDataObj hisDataObj = new ZYHISModel.HISDataObj(System.DateTime.Now);
            // There are two separate contexts so that one FaceStockRemoval acts as the storage
            // (outgoing) department and the other as the pharmacy (receiving) department, each
            // with its own DeptId.
            hisDataObj.HospitalId = hospitalId;
            hisDataObj.UserSysId = OperatorID;
            hisDataObj.WardId = "";

            ZYHISModel.HISDataObj hisDataObj1 = new ZYHISModel.HISDataObj(System.DateTime.Now);
            hisDataObj1.HospitalId = hospitalId;
            hisDataObj1.UserSysId = OperatorID;
            hisDataObj1.WardId = ""; 
            
            StringBuilder sb = new StringBuilder();
            sb.Append("<?xml version=\"1.0\" encoding=\"UTF-8\"?><root>");
            foreach (string outStogeMain in outMainIdAndStPhInDept.Keys)
            {
                // An item without OUT_STORAGE_MAIN_ID is keyed by "", which makes
                // Convert.ToDecimal throw here.
                decimal outId = Convert.ToDecimal(outStogeMain);


                string stoId = outMainIdAndStPhInDept[outStogeMain][0];
                string phid = outMainIdAndStPhInDept[outStogeMain][1];
                string fType = outMainIdAndStPhInDept[outStogeMain][2];
                string failMes = "";
                // BillType "0" selects Pharmacy with type 0. Any other value, including empty,
                // selects Storage with type 10.
                DepartmentType d = fType == "0" ? DepartmentType.Pharmacy : DepartmentType.Storage;
                int type = fType == "0" ? 0 : 10;
                hisDataObj.DeptId = stoId;
                FaceStockRemoval SRBL = new FaceStockRemoval(hisDataObj);
                hisDataObj1.DeptId = phid;
                FaceStockRemoval SRBL1 = new FaceStockRemoval(hisDataObj1);
                sb.Append("<item>");
                sb.Append("<OUT_STORAGE_MAIN_ID>" + outStogeMain + "</OUT_STORAGE_MAIN_ID>");
                if (type == 10)
                {
                    // For a storage bill, the outgoing department tallies first. The receiving
                    // department tallies too only if that succeeded and the InStorageTallyMakeSure
                    // setting is "1". The outcome is judged from the last tally text.
                    string tallyMakeSure = ConfigDrug.GetConfigValueForValue("StorageTracOut", "InStorageTallyMakeSure");
                    //单据记账
                    string tallyMes = SRBL.TallyBill(outId, d, type, null, null);
                    if (tallyMes.Contains("记账成功") && tallyMakeSure == "1")
                    {
                        tallyMes = SRBL1.TallyBill(outId, d, type, null, null);
                    }
                    failMes = tallyMes.Contains("记账成功") ? "" : tallyMes;
                }
                else if (type == 0)
                {
                    //单据记账
                    string tallyMes = SRBL.TallyBill(outId, d, type, null, null);
                    if (tallyMes.Contains("记账成功"))
                    {
                        string inPharmacyBL = ConfigDrug.GetConfigValueForValue("InPharmacyConfig", "IInPharmacyBL");
                        if (inPharmacyBL.Equals("InPharmacyTallyMakeSureChangeBL"))
                        {
                            string makeSureMes = SRBL1.MakeSureBill(outId, DepartmentType.Storage, type, "", null);
                            if (!makeSureMes.Contains("执行成功") && !makeSureMes.Contains("未实现"))
                            {
                                failMes = "单据确认失败：" + makeSureMes;
                            }
                        }
                    }
                    // A failed tally message takes precedence over any confirmation failure.
                    failMes = tallyMes.Contains("记账成功") ? failMes : tallyMes;
                }

                if (string.IsNullOrEmpty(failMes))
                {
                    sb.Append("<SUCCESS_FLAG>0</SUCCESS_FLAG>");
                    sb.Append("<ERROR_MESSAGE></ERROR_MESSAGE>");
                }
                else
                {
                    sb.Append("<SUCCESS_FLAG>-1</SUCCESS_FLAG>");
                    sb.Append("<ERROR_MESSAGE>" + failMes + "</ERROR_MESSAGE>");
                }

                sb.Append("</item>");
            }

            sb.Append("</root>");
            return sb.ToString();
        }

        /// <summary>
        /// 删除进药出药单据
        /// </summary>
        /// <param name="strXML"></param>
        /// <returns></returns>
        public string StorageToPharmacyBillDelete(string strXML)
        {
            // All bills are deleted under the InDeptId context. A repeated BILL_MAIN_ID keeps its
            // first BillType, and an item without a BILL_MAIN_ID is treated as bill 0.
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(strXML);
            string hospitalId = doc.SelectSingleNode("/root/HospitalId").InnerText;
            string inDeptId = doc.SelectSingleNode("/root/InDeptId").InnerText;
            string OperatorID = doc.SelectSingleNode("/root/OperatorID").InnerText;
            ZYHISModel.HISDataObj hisDataObj = new ZYHISModel.HISDataObj(System.DateTime.Now);
            hisDataObj.DeptId = inDeptId;
            hisDataObj.HospitalId = hospitalId;
            hisDataObj.UserSysId = OperatorID;
            hisDataObj.WardId = "";

            Dictionary<decimal, string> dicIdAndBillType = new Dictionary<decimal, string>();
            FaceStockRemoval SRBL = new FaceStockRemoval(hisDataObj);

            XmlNodeList nodeList = doc.SelectNodes("/root/item");

            for (int i = 0; i < nodeList.Count; i++)
            {
                XmlNode node = nodeList[i];
                decimal outMainId = 0;
                string billType = "";
                for (int j = 0; j < node.ChildNodes.Count; j++)//每一个子节点
                {
                    string nodeName = node.ChildNodes[j].Name;
                    string nodeValue = node.ChildNodes[j].InnerText;
                    switch (nodeName)
                    {
                        case "BILL_MAIN_ID":
                            outMainId = Convert.ToDecimal(nodeValue);
                            break;
                        case "BillType":
                            billType = nodeValue;
                            break;
                        default:        //其他参数不用处理
                            break;
                    }
                }
                if (!dicIdAndBillType.ContainsKey(outMainId))
                    dicIdAndBillType.Add(outMainId, billType);
            }

            string failMessages = "";
            foreach (decimal key in dicIdAndBillType.Keys)
            {
                string billType = dicIdAndBillType[key];
                // BillType maps exactly as in FinishWardChestAddDrug: "0" selects Pharmacy with
                // type 0, and anything else selects Storage with type 10.
                DepartmentType d = billType == "0" ? DepartmentType.Pharmacy : DepartmentType.Storage;
                int type = billType == "0" ? 0 : 10;
                string failMes = SRBL.DeleteOutBill(key, d, type);
                // Any text other than the exact deletion-success message is appended with no
                // separator. An empty return means every bill was deleted.
                if (failMes != "删除成功")
                {
                    failMessages += failMes;
                }
            }

            return failMessages;
        }
    }
}
