  /*
   * Sends inpatient doctor orders back or cancels them, records lab order execution, and lists
   * usage and frequency dictionaries for a lab-facing web service. BackDocOrderService splits
   * orders by current status into send-back and cancel updates. Only when both updates report
   * nothing does it create send-back messages for the doctors, remove bubble messages for orders
   * that no longer exist, and optionally call a mobile doctor web service. LABOrderExecRecord
   * reads an XML request into one execution record and inserts it inside a transaction. Every
   * entry point except the two query methods creates the shared hisDataObj on first use, and those
   * two entry points report failures as XML reply strings instead of throwing.
   */
  using System;
  using System.Collections.Generic;
  using System.Data;
  using System.Linq;
  using System.Text;
  using System.Xml;
  using ZYHISBLLComm;
  using ZYHISBLLComm.Order;
  using ZYHISDAL;
  using ZYHISDAL.EMR;
  using ZYHISDAL.Interface;
  using ZYHISDAL.Order;
  using ZYHISModel.COMM;
  using ZYHISModel;
  using ZYHISModel.COMM;
  using ZYHISModel.Interface;
  using ZYHISModel.Interface.FinFactory;
  using ZYHISModel.Order;
  using ZYUtilTools;
  using ZYHISBLLComm.DICT;
  using System.Xml.Linq;

namespace HISWebService.LabInterface
{
  /// <summary>
  /// 对外业务逻辑处理类
  /// </summary>
  public partial class LabBll : AbstractBLL
  {
      /// <summary>
      /// 退回或撤销医生医嘱
      /// </summary>
      /// <param name="orderMainIds">医嘱主表id</param>
      /// <param name="trackMemo">打回原因</param>
      /// <param name="userSysId">工作人员系统账号</param>
      /// <returns></returns>
      public string BackDocOrderService(string orderMainIds, string trackMemo,string userSysId) {
          // Both the success path and the outer catch append the reply to this builder, and only
          // one of them runs, so the caller always gets exactly one root element.
          StringBuilder sb = new StringBuilder();

          try
          {
              #region 校验
              // Validation failures are thrown on purpose: the outer catch turns the message into
              // a result 0 reply instead of letting it escape to the caller.
              if (string.IsNullOrEmpty(orderMainIds))
              {
                  throw new Exception("医嘱参数不能为空！");
              }
              if (string.IsNullOrEmpty(userSysId))
              {
                  throw new Exception("操作员编号不能为空！");
              }
              // Every BLL helper created below takes this object in its constructor, so it has to
              // exist before any of them are built.
              if (hisDataObj == null)
              {
                  this.hisDataObj = new HISDataObj(LocDataBaseInfo.GetDataBaseNow());
              }

              #endregion

              // Set before the helpers run because the send-back message later reads
              // hisDataObj.UserSysId as its SourceUser.
              hisDataObj.UserSysId = userSysId;
              //获取系统账号信息模型
              SystemUser sysUserMod = GetSysUser(userSysId);
              // The user model is only checked for existence here and is not used further in this
              // method.
              if (sysUserMod == null)
              {
                  throw new Exception("获取工作人员系统账号信息模型失败！");
              }
              DocOrderBLL docOrderBll = new DocOrderBLL(hisDataObj);
              // An empty or null result aborts the whole call before any status is changed.
              List<DocOrder>  lstDocOrderMod = docOrderBll.GetOrderForTempalteParam(orderMainIds, -1);
              if(lstDocOrderMod==null||lstDocOrderMod.Count==0)
              {
                  throw new Exception("获取医生医嘱信息失败！");
              }
              string strOrders="";
              // Each order becomes a five-field record "mainId|status|docId|deptId|patInHosId",
              // and records are joined with commas; two orders give, for example,
              // "101|18|D1|W3|5001,102|2|D1|W3|5001,". The same record array is later passed to
              // the mobile doctor service.
              foreach (DocOrder dorderMod in lstDocOrderMod)
              {
                  strOrders = strOrders + dorderMod.OrderMainId.ToString() + "|" + dorderMod.OrderStatus.ToString() + "|"+dorderMod.OrderDocId+"|"+dorderMod.OrderDeptId+"|"+dorderMod.PatInHosId.ToString()+ ",";
              
              }
              if (strOrders != "")
              {
                  // Dropping the trailing comma stops Split from producing an empty last element;
                  // the empty check inside the loop still guards against any that remain.
                  strOrders = strOrders.Substring(0, strOrders.Length - 1);
              }
              string[] strOrderAry = strOrders.Split(',');
              
              //退回或者撤销
              string strUpdate = "";//退回或撤销的结果
              // Two lists are kept because send-back and cancellation go through different update
              // calls.
              List<decimal> lstBackOrder = new List<decimal>();//退回的医嘱
              List<decimal> lstCancelOrder = new List<decimal>();//撤销的医嘱

             //消息需要用到的参数
              List<decimal> lstPatInIds = new List<decimal>();
              // lstPatInIds, lstDocId and lstDeptId are parallel lists with one entry per order,
              // not per patient, so a patient with three orders is processed three times in the
              // message loop below.
              List<string> lstDocId = new List<string>();
              List<string> lstDeptId = new List<string>();

              //打回医生处使用数据并更新
              FaceInOrderManage faceInOrderMag = new FaceInOrderManage(hisDataObj);
              
              for (int i = 0; i < strOrderAry.Length; i++)
              {
                  if (string.IsNullOrEmpty(strOrderAry[i]))
                  {
                      continue;
                  }
                  string[] strOneOrderAry = strOrderAry[i].Split('|');
                  // A record that does not split into exactly five fields is skipped completely
                  // and adds nothing to any list.
                  if (strOneOrderAry != null && strOneOrderAry.Length == 5)
                  {
                      lstPatInIds.Add(Convert.ToDecimal(strOneOrderAry[4]));
                      lstDocId.Add(strOneOrderAry[2]);
                      lstDeptId.Add(strOneOrderAry[3]);
                      string strOrderMainId = strOneOrderAry[0];
                      string strOrderStatus = strOneOrderAry[1];
                      // An order with status "18" is cancelled through
                      // ModiDocOrderStatusForStopBack; any other status is sent back. For example,
                      // "101|18|…" goes to lstCancelOrder and "102|2|…" goes to lstBackOrder.
                      if (strOrderStatus == "18")
                      {
                          lstCancelOrder.Add(Convert.ToDecimal(strOrderMainId));
                      }
                      else
                      {
                          lstBackOrder.Add(Convert.ToDecimal(strOrderMainId));
                      }
                  }
              }
              if (lstBackOrder.Count != 0)
              {
                  // The returned string is treated as an error text: an empty string counts as
                  // success, and any other value ends up in ErrMsg with result 0.
                  strUpdate = faceInOrderMag.ModiDocOrderStatusForBack(lstBackOrder, trackMemo);
              }

              //撤消
              if (lstCancelOrder.Count != 0)
              {
                  // The cancel update still runs when the send-back update reported text, and the
                  // two texts are joined with a full-width semicolon.
                  if (strUpdate != "")
                  { strUpdate = strUpdate + "；" + faceInOrderMag.ModiDocOrderStatusForStopBack(lstCancelOrder, trackMemo); }
                  else
                  { strUpdate = faceInOrderMag.ModiDocOrderStatusForStopBack(lstCancelOrder, trackMemo); }
              }
              //更新后，生成消息，发给医生信息接收机
              if (strUpdate == "")
              {
                  // Messaging runs only when both updates reported nothing. Any exception inside
                  // the try below is caught and dropped, so the reply reflects only the status
                  // updates.
                  FaceDocOrders faceDocOds = new FaceDocOrders(hisDataObj);
                  FaceMessage faceMsg = new FaceMessage(hisDataObj);
                  InPatsBL faceInpat = new InPatsBL(hisDataObj);
                  FaceWardsComm faceWardComm = new FaceWardsComm(hisDataObj);
                  try
                  {
                      //是否补充打回原因
                      string strRejectMemo = ConfigHsz.GetConfigValueForValue("DocOrderToInOrderOperSetting", "IsSupplementRejectMemo");

                      //紧急医嘱配置设置:0:不开启 1:开启
                      string strIsOpenUrgencyMsg = ConfigZYYSZ.GetConfigValueForValue("DocOrdersExtend", "IsOpenUrgencyOrderUrgencyMessage");
                      //是否区分长短期医嘱配置：0：不区分 1：区分
                      string strIstinguish = ConfigZYYSZ.GetConfigValueForValue("DocOrdersExtend", "DistinguishLongAndShortOrders");

                      // Runs once per order entry, using index i to read the same order's patient,
                      // doctor and department from the parallel lists.
                      for (int i = 0; i < lstPatInIds.Count; i++)
                      {
                          // Looks up class 3 messages with status '1' or '2' whose content id
                          // matches the "doctorId_patInHosId_%" pattern. A new send-back message
                          // is added only when this lookup returns no rows.
                          DataSet dsRejectMsg = faceMsg.GetMessageRecordByMessgeClassID(3,
                                  "'1','2'", string.Empty,
                                  string.Empty,
                                  lstDocId[i] + "_" + lstPatInIds[i].ToString() + "_%", "0", "0");
                          if (!(dsRejectMsg != null && dsRejectMsg.Tables[0] != null && dsRejectMsg.Tables[0].Rows.Count > 0))
                          {
                              ZYHISModel.PatInHospital patInObj = faceInpat.GetPatInHospital(Convert.ToDecimal(lstPatInIds[i]));
                              // The bed is resolved from the patient's BedId; when no bed is
                              // found, the message shows "无" in place of a bed number.
                              ZYHISModel.Bed.Bed bedObj = faceWardComm.GetBedInfoById(patInObj.BedId);
                              string strBed = "";
                              if (bedObj != null)
                              {
                                  strBed = bedObj.BedNo.ToString();
                              }
                              else
                              {
                                  strBed = "无";
                              }
                              //生成消息
                              MessageRecord mrReal = new MessageRecord();
                              mrReal.CreateTime = hisDataObj.DateTimeNow;
                              mrReal.DeptId = lstDeptId[i];
                              mrReal.MessageClassId = 3;
                              // For bed 12 the content reads "[12]床病人[…]有医嘱被打回!", where the
                              // bracketed name comes from GetInPatNameByHosId.
                              mrReal.MessageContent = "[" + strBed + "]床病人[" + faceInpat.GetInPatNameByHosId(Convert.ToDecimal(lstPatInIds[i])) + "]有医嘱被打回!";
                              // The send-back reason is appended only when config
                              // IsSupplementRejectMemo is "1" and trackMemo is not the empty
                              // string.
                              if (strRejectMemo == "1" && trackMemo != string.Empty)
                              {
                                  mrReal.MessageContent = mrReal.MessageContent + "打回原因:" + trackMemo;
                              }
                              // This "doctorId_patInHosId" key ties the message to one doctor and
                              // one patient, and it is the value the pattern lookup above searches
                              // against.
                              mrReal.MessageContentIdVarchar = lstDocId[i] + "_" + lstPatInIds[i].ToString();
                              mrReal.MessageStatus = "1";
                              mrReal.MessageTitle = "医嘱打回提示";
                              mrReal.MessageToType = 1;
                              mrReal.Reader = "";
                              mrReal.ReadTime = hisDataObj.DateTimeNow;
                              mrReal.SourceDept = hisDataObj.DeptId;
                              mrReal.SourceUser = hisDataObj.UserSysId;
                              // The recipient is the order's doctor (MessageToType 1). The
                              // sender's department and user come from hisDataObj.
                              mrReal.UserSysId = lstDocId[i];
                              faceMsg.AddMessageRecord(mrReal);
                          }
                          //将医生已经作废的医嘱气泡消息移除
                          DataSet dsDocOdsDs = faceDocOds.GetAmountByOrderStatusDs(1, Convert.ToDecimal(lstPatInIds[i]), "0", 1);
                          // The patient's order dataset drives removal of bubble messages: a
                          // message class is removed only when no matching order rows remain.
                          if (dsDocOdsDs != null && dsDocOdsDs.Tables[0] != null)
                          {
                              //区分长短期配置为区分的情况
                              if (strIstinguish == "1")
                              {
                                  // ORDER_TYPE 1 rows are long-term orders and ORDER_TYPE 2 rows
                                  // are short-term orders. When a type has no rows, messages of
                                  // class 417 or 416 for the patient are removed, respectively.
                                  DataRow[] drLongOrder = dsDocOdsDs.Tables[0].Select(" ORDER_TYPE=1 ");
                                  DataRow[] drShortOrder = dsDocOdsDs.Tables[0].Select(" ORDER_TYPE=2 ");
                                  if (drLongOrder.Length == 0)//长期
                                  {
                                      DataSet msgDs = new DataSet();
                                      msgDs = faceMsg.GetMessageRecordByMessgeClassID(417,
                                                "'1','2'", string.Empty,
                                                string.Empty,
                                                lstPatInIds[i].ToString(), "0", strIstinguish
                                                );
                                      // Messages are removed one at a time by their AUTO_ID.
                                      foreach (DataRow dr in msgDs.Tables[0].Rows)
                                      {
                                          faceMsg.RemoveMessageRecordById(Convert.ToDecimal(dr["AUTO_ID"]));
                                      }
                                  }
                                  if (drShortOrder.Length == 0)//短期
                                  {
                                      DataSet msgNoEmFinish = new DataSet();
                                      msgNoEmFinish = faceMsg.GetMessageRecordByMessgeClassID(416,
                                                "'1','2'", string.Empty,
                                                string.Empty,
                                                lstPatInIds[i].ToString(), "0", strIstinguish
                                                );
                                      foreach (DataRow dr in msgNoEmFinish.Tables[0].Rows)
                                      {
                                          faceMsg.RemoveMessageRecordById(Convert.ToDecimal(dr["AUTO_ID"]));
                                      }
                                  }
                              }
                              else
                              {
                                  // When long and short orders are not distinguished, class 1
                                  // messages are removed only when the dataset has no rows at all.
                                  if (!(dsDocOdsDs.Tables[0].Rows.Count > 0))
                                  {
                                      DataSet msgDs = new DataSet();
                                      msgDs = faceMsg.GetMessageRecordByMessgeClassID(1,
                                                "'1','2'", string.Empty,
                                                string.Empty,
                                                lstPatInIds[i].ToString(), "0", "0"
                                                );
                                      foreach (DataRow dr in msgDs.Tables[0].Rows)
                                      {
                                          faceMsg.RemoveMessageRecordById(Convert.ToDecimal(dr["AUTO_ID"]));
                                      }
                                  }
                              }
                              //紧急医嘱消息
                              if (strIsOpenUrgencyMsg == "1")
                              {
                                  // With urgent messages enabled, class 12 messages are removed
                                  // once no row has FLAG_STATUS2=1.
                                  DataRow[] draUrgencyOrder = dsDocOdsDs.Tables[0].Select(" FLAG_STATUS2=1 ");
                                  if (draUrgencyOrder.Length == 0)
                                  {
                                      DataSet msgDs = new DataSet();
                                      msgDs = faceMsg.GetMessageRecordByMessgeClassID(12,
                                                "'1','2'", string.Empty,
                                                string.Empty,
                                                lstPatInIds[i].ToString(), "0", "0"
                                                );
                                      foreach (DataRow dr in msgDs.Tables[0].Rows)
                                      {
                                          faceMsg.RemoveMessageRecordById(Convert.ToDecimal(dr["AUTO_ID"]));
                                      }
                                  }
                              }
                          }

                          //获取医嘱状态为已提交医嘱数量
                          int iReSubmitCount = faceDocOds.GetAmountByOrderStatus(18, Convert.ToDecimal(lstPatInIds[i]), 1);
                          //判断是否开启长短期医嘱功能
                          if (strIstinguish == "1")
                          {
                              //获取医嘱状态为已提交长期医嘱数量
                              int iLongCount = faceDocOds.GetAmountByOrderStatus(18, Convert.ToDecimal(lstPatInIds[i]), 417);
                              //获取医嘱状态为已提交短期医嘱数量
                              int iShortCount = faceDocOds.GetAmountByOrderStatus(18, Convert.ToDecimal(lstPatInIds[i]), 416);
                              //如果已提交短期医嘱数量小于1，则需要移除气泡消息
                              if (iShortCount <= 0)
                              {
                                  // The content-id filter is the patient id followed by "_18". For
                                  // example, patient 5001 gives "5001_18".
                                  DataSet dsS = new DataSet();
                                  dsS = faceMsg.GetMessageRecordByMessgeClassID(416,
                                              "'1','2'", string.Empty,
                                              string.Empty,
                                              lstPatInIds[i] + "_18", "0", "0"
                                              );
                                  foreach (DataRow dr in dsS.Tables[0].Rows)
                                  {
                                      faceMsg.RemoveMessageRecordById(Convert.ToDecimal(dr["AUTO_ID"]));
                                  }
                              }
                              //如果已提交长期医嘱数量小于1，则需要移除气泡消息
                              if (iLongCount <= 0)
                              {
                                  DataSet dsC = new DataSet();
                                  dsC = faceMsg.GetMessageRecordByMessgeClassID(417,
                                              "'1','2'", string.Empty,
                                              string.Empty,
                                              lstPatInIds[i] + "_18", "0", "0"
                                              );
                                  foreach (DataRow dr in dsC.Tables[0].Rows)
                                  {
                                      faceMsg.RemoveMessageRecordById(Convert.ToDecimal(dr["AUTO_ID"]));
                                  }
                              }
                              // The overall status-18 count is also checked in distinguishing
                              // mode, so class 1 messages are cleared in both branches when that
                              // count is zero or less.
                              if (iReSubmitCount <= 0)
                              {
                                  DataSet dsSo = new DataSet();
                                  dsSo = faceMsg.GetMessageRecordByMessgeClassID(1,
                                                  "'1','2'", string.Empty,
                                                  string.Empty,
                                                  lstPatInIds[i] + "_18", "0", "0"
                                                  );
                                  foreach (DataRow dr in dsSo.Tables[0].Rows)
                                  {
                                      faceMsg.RemoveMessageRecordById(Convert.ToDecimal(dr["AUTO_ID"]));
                                  }
                              }
                          }
                          else//不开启长短期医嘱功能的情况
                          {
                              //如果已提交医嘱数量小于1，则需要移除气泡消息
                              if (iReSubmitCount <= 0)
                              {
                                  DataSet dsSo = new DataSet();
                                  dsSo = faceMsg.GetMessageRecordByMessgeClassID(1,
                                                  "'1','2'", string.Empty,
                                                  string.Empty,
                                                  lstPatInIds[i] + "_18", "0", "0"
                                                  );
                                  foreach (DataRow dr in dsSo.Tables[0].Rows)
                                  {
                                      faceMsg.RemoveMessageRecordById(Convert.ToDecimal(dr["AUTO_ID"]));
                                  }
                              }
                          }
                      }
                      //获取接口URL
                      string invokeUrlStr = ConfigHsz.GetConfigValueForValue("MobileDoctorWebService", "WebServiceUrl");
                      // The mobile doctor service is called only when a URL is configured, and it
                      // receives the five-field records built earlier.
                      if (invokeUrlStr != "")
                      {
                          WebServiceForMobileDoctor wsMD = new WebServiceForMobileDoctor(hisDataObj);
                          wsMD.AsyncMobileDoctor("BackDocOrderMessage", strOrderAry);
                      }

                  }
                  catch (Exception)
                  {

                  }
              }
              #region 返回结果
              // On success the reply is <root><result>1</result><ErrMsg></ErrMsg></root>.
              // Otherwise result is 0 and ErrMsg holds the joined update texts.
              sb.Append("<root>");
              sb.Append("<result>").Append(strUpdate == "" ? "1" : "0").Append("</result>");
              sb.Append("<ErrMsg>").Append(strUpdate).Append("</ErrMsg>");
              sb.Append("</root>");
              #endregion

          }
          catch (Exception ex)
          {
              #region 返回结果
              // Validation, lookup and update exceptions end here with result 0 and the exception
              // message.
              sb.Append("<root>");
              sb.Append("<result>").Append("0").Append("</result>");
              sb.Append("<ErrMsg>").Append(ex.Message).Append("</ErrMsg>");
              sb.Append("</root>");

              #endregion

          }

          return sb.ToString();
      }
      /// <summary>
      /// 检验医嘱执行记录
      /// </summary>
      /// <param name="UserSysId">登录人</param>
      /// <param name="InValue">xml字符串</param>
      /// <returns></returns>
      public string LABOrderExecRecord(string UserSysId, string InValue)
      {
          // resultCode is recomputed from resultMsg at the end; an empty resultMsg is what marks
          // success.
          string resultCode = "0";//操作是否成功 1-成功 0-失败
          string resultMsg = "";//成功或者失败的原因
          string resultXML = "";
          bool b = false;

          // -1 marks a numeric id that was not supplied, and it is stored as-is when the XML
          // element is absent.
          decimal OutPatId = decimal.MinusOne;//外部病人标示
          decimal MainOrderId = decimal.MinusOne;//主医嘱编号
          decimal OutOrderId = decimal.MinusOne;//外部医嘱编号
          string OutPatCode = "";//外部病人编号
          decimal RegisterId = decimal.MinusOne;//外部单据编号
          decimal OrderMainId = decimal.MinusOne;//HIS单据编号
          string ExecNurseId = "";//执行人
          string ExecDeptId = "";//执行部门
          string ExecRecordStatusName = "";//住院文诊状态名称
          int SourceType = 0;//医嘱来源：1医生站2REST医嘱3护士站4急诊站5其他
          string FlagFinish = "";//执行状态：是否执行 0 undo 1 done 2 canceled
          string FlagFinishId = "";//操作人标识
          string ExecTimes = "";//所填正常次数
          // Assigned from hisDataObj.DateTimeNow before parsing, so when ExecTime is missing the
          // current database time is used.
          DateTime ExecTime;//执行时间


          try
          {
              if (hisDataObj == null)
              {
                  this.hisDataObj = new HISDataObj(LocDataBaseInfo.GetDataBaseNow());
              }
              ExecTime = hisDataObj.DateTimeNow;
              XmlDocument xmlDoc = new XmlDocument();
              // With no resolver, LoadXml does not fetch external resources referenced by the
              // caller's XML. Malformed XML throws into the outer catch.
              xmlDoc.XmlResolver = null;
              xmlDoc.LoadXml(InValue);

              if (GetXmlNode(xmlDoc, "data", "OutPatId") != null && GetXmlNode(xmlDoc, "data", "OutPatId").ToString() != "")
              {
                  // decimal.Parse throws on non-numeric text, and the outer catch reports that
                  // error message.
                  OutPatId = decimal.Parse(GetXmlNodeValue(xmlDoc, "data", "OutPatId"));
              }

              // MainOrderId is mandatory: a missing or empty value aborts with the "select a main
              // order" message.
              if (GetXmlNode(xmlDoc, "data", "MainOrderId") == null || GetXmlNodeValue(xmlDoc, "data", "MainOrderId") == "")
              {
                  throw new Exception("请选择对应主医嘱！");
              }
              MainOrderId = decimal.Parse(GetXmlNodeValue(xmlDoc, "data", "MainOrderId"));

              if (GetXmlNode(xmlDoc, "data", "OutOrderId") != null && (GetXmlNode(xmlDoc, "data", "OutOrderId").ToString() != ""))
              {
                  OutOrderId = decimal.Parse(GetXmlNodeValue(xmlDoc, "data", "OutOrderId"));
              }

              if (GetXmlNode(xmlDoc, "data", "OutPatCode") != null && (GetXmlNode(xmlDoc, "data", "OutPatCode").ToString() != ""))
              {
                  OutPatCode = GetXmlNodeValue(xmlDoc, "data", "OutPatCode");
              }

              // Unlike the other ids, a RegisterId or OrderMainId that fails to parse falls back
              // to -1 without failing the request.
              try
              {
                  if (GetXmlNode(xmlDoc, "data", "RegisterId") != null && (GetXmlNode(xmlDoc, "data", "RegisterId").ToString() != ""))
                  {
                      RegisterId = decimal.Parse(GetXmlNodeValue(xmlDoc, "data", "RegisterId"));
                  }
              }
              catch (Exception)
              {
                  RegisterId = decimal.MinusOne;
              }

              try
              {
                  if (GetXmlNode(xmlDoc, "data", "OrderMainId") != null && (GetXmlNode(xmlDoc, "data", "OrderMainId").ToString() != ""))
                  {
                      OrderMainId = decimal.Parse(GetXmlNodeValue(xmlDoc, "data", "OrderMainId"));
                  }
              }
              catch (Exception)
              {
                  OrderMainId = decimal.MinusOne;
              }

              if (UserSysId != null)
              {
                  // Both the executing nurse and the finish operator come from the UserSysId
                  // argument, not from the XML.
                  ExecNurseId = UserSysId;
              }

              if (GetXmlNode(xmlDoc, "data", "ExecDeptId") != null && GetXmlNode(xmlDoc, "data", "ExecDeptId").ToString() != "")
              {
                  ExecDeptId = GetXmlNodeValue(xmlDoc, "data", "ExecDeptId").ToString();
              }

              if (GetXmlNode(xmlDoc, "data", "ExecRecordStatusName") != null && GetXmlNode(xmlDoc, "data", "ExecRecordStatusName").ToString() != "")
              {
                  ExecRecordStatusName = GetXmlNodeValue(xmlDoc, "data", "ExecRecordStatusName").ToString();
                  // Four incoming status names are rewritten to infusion status names before
                  // storage. For example, "穿刺" is stored as "正在输液"; any other name is stored
                  // unchanged.
                  if (ExecRecordStatusName == "接单")
                  {
                      ExecRecordStatusName = "等待输液";
                  }
                  if (ExecRecordStatusName == "穿刺")
                  {
                      ExecRecordStatusName = "正在输液";
                  }
                  if (ExecRecordStatusName == "暂停")
                  {
                      ExecRecordStatusName = "暂停输液";
                  }
                  if (ExecRecordStatusName == "拔针")
                  {
                      ExecRecordStatusName = "结束输液";
                  }
              }
              if (GetXmlNode(xmlDoc, "data", "SourceType") != null && GetXmlNode(xmlDoc, "data", "SourceType").ToString() != "")
              {
                  // int.Parse throws on non-integer text; SourceType stays 0 when the element is
                  // absent.
                  SourceType = int.Parse(GetXmlNodeValue(xmlDoc, "data", "SourceType"));
              }

              if (GetXmlNode(xmlDoc, "data", "FlagFinish") != null && GetXmlNode(xmlDoc, "data", "FlagFinish").ToString() != "")
              {
                  FlagFinish = GetXmlNodeValue(xmlDoc, "data", "FlagFinish").ToString();
              }
              if (UserSysId != null)
              {
                  FlagFinishId = UserSysId;
              }

              // The element read is named "ExeTimes", and it is required.
              if (GetXmlNode(xmlDoc, "data", "ExeTimes") == null || GetXmlNodeValue(xmlDoc, "data", "ExeTimes").ToString() == "")
              {
                  throw new Exception("请填写正常次数！");
              }
              ExecTimes = GetXmlNodeValue(xmlDoc, "data", "ExeTimes").ToString();
              // ExecTime is optional; text that cannot be parsed falls back to the current
              // database time instead of failing.
              if (GetXmlNode(xmlDoc, "data", "ExecTime") != null && GetXmlNodeValue(xmlDoc, "data", "ExecTime").ToString() != "")
              {
                  try
                  {
                      ExecTime = Convert.ToDateTime(GetXmlNodeValue(xmlDoc, "data", "ExecTime"));
                  }
                  catch (Exception)
                  {
                      ExecTime = hisDataObj.DateTimeNow;
                  }
              }

              // The transfer is stored on the instance field, so the DAL created from it and the
              // commit or rollback below all use this transaction.
              transfer = new Transfer();

              try
              {

                  IMainOrderDAL dalObj = base.GetDALInstance<IMainOrderDAL>(transfer);

                  OrderExecRecord oderExecRecord = new OrderExecRecord();
                  oderExecRecord.OutPatId = OutPatId;
                  oderExecRecord.MainOrderId = MainOrderId;
                  oderExecRecord.OutOrderId = OutOrderId;
                  oderExecRecord.OutPatCode = OutPatCode;
                  oderExecRecord.RegisterId = RegisterId;
                  oderExecRecord.OrderMainId = OrderMainId;
                  oderExecRecord.ExecNurseId = ExecNurseId;
                  oderExecRecord.ExecDeptId = ExecDeptId;
                  oderExecRecord.ExecTime = ExecTime;
                  oderExecRecord.ExecTimes = ExecTimes;
                  oderExecRecord.ExecRecordStatusName = ExecRecordStatusName;
                  oderExecRecord.SourceType = SourceType;
                  oderExecRecord.FlagFinish = FlagFinish;
                  oderExecRecord.FlagFinishId = FlagFinishId;
                  // FinishTime is the same instant as ExecTime, formatted as "yyyy-MM-dd
                  // HH:mm:ss".
                  oderExecRecord.FinishTime = ExecTime.ToString("yyyy-MM-dd HH:mm:ss");
                  b = dalObj.InsertOrderExecRecord(oderExecRecord);

                  // When the insert reports false, the transaction is rolled back and the method
                  // returns at once through getReturnXmlStr. The outer catch and the error log are
                  // not reached on this path.
                  if (!b)
                  {
                      transfer.LastOperationSuccess = false;
                      transfer.RollbackTran();

                      resultMsg = "写入医嘱执行记录表失败！";
                      return getReturnXmlStr("0", "-1", resultMsg, "");
                  }

                  transfer.TryCommitTran();
              }
              catch (Exception ex)
              {
                  // Any exception during the insert rolls back first and is then rethrown to the
                  // outer catch, which records the message and logs it.
                  transfer.LastOperationSuccess = false;
                  transfer.RollbackTran();
                  throw ex;
              }

          }
          catch (Exception ex)
          {
              resultMsg = ex.Message;
              // Errors are logged under LABService.svc with the method tag, and execution
              // continues to build a failure reply.
              ErrorLog.AddErrorLog("LABService.svc", ex.Message, "LabBll.cs>LABOrderExecRecord");
          }

          resultCode = resultMsg == "" ? "1" : "0";

          // On success the reply carries OrderMainId, which is -1 when the request had none; on
          // failure it carries "-1".
          string strdxh = resultMsg == "" ? OrderMainId.ToString() : "-1";
          return getReturnXmlStr(resultCode, strdxh, resultMsg, "");

      }

      

     /// <summary>
      /// 查询用法
      /// </summary>
      /// <param name="userSysId">用户ID</param>
      /// <returns></returns>
      internal XElement[] QueryUsages(string userSysId)
      {
          // Unlike the two methods above, an empty user id throws an ArgumentException to the
          // caller.
          if (string.IsNullOrEmpty(userSysId))
          {
              throw new ArgumentException("userSysId不能为空", "userSysId");
          }

          // Fixed at 1 here, so the custom usage query is always scoped by this value.
          int queryType = 1; //查询范围（1-门诊,2-住院）

          DataSet dsResult = null;
          // The per-user custom usage dictionary is queried only when config IsStartCustomUsage is
          // "1"; the "2" and -1, -1 arguments are passed as-is.
          string isStartCustomUsage = ConfigContent.GetConfigValue("IsStartCustomUsage");
          if (isStartCustomUsage == "1")
          {
              CustomDictBL customDictBll = new CustomDictBL(hisDataObj);
              dsResult = customDictBll.GetUsageByUserIdUseRange(userSysId, "2", queryType, -1, -1);
          }

          // The general dictionary is used when custom usages are disabled or when the custom
          // query returns null. An empty but non-null custom result is returned as an empty array.
          if (dsResult == null)
          {
              DictBL dictBLL = new DictBL(HisDictType.INJONE_DOSE_UNIT, null, hisDataObj);
              dsResult = dictBLL.GetDictsByInput("");
          }

          List<XElement> tableData = new List<XElement>();

          // Each row becomes a Data element with UsageId, UsageName and FlagSpeedMemoMz. Whichever
          // dataset was used must have USAGE_ID, USAGE_NAME and FLAG_SPEED_MEMO_MZ columns, or the
          // indexer throws.
          foreach (DataRow row in dsResult.Tables[0].Rows)
          {
              XElement dataRoot = new XElement("Data");
              dataRoot.Add(new XElement("UsageId", row["USAGE_ID"].ToString()));
              dataRoot.Add(new XElement("UsageName", row["USAGE_NAME"].ToString()));
              dataRoot.Add(new XElement("FlagSpeedMemoMz", row["FLAG_SPEED_MEMO_MZ"].ToString()));

              tableData.Add(dataRoot);
          }

          // Elements come back in the dataset's row order; no sorting or deduplication is done.
          return tableData.ToArray();
      }

      /// <summary>
      /// 查询频率
      /// </summary>
      /// <param name="userSysId">用户ID</param>
      /// <returns></returns>
      internal XElement[] QueryFrequencys(string userSysId)
      {
          // An empty user id throws ArgumentException and is not turned into an XML error reply.
          if (string.IsNullOrEmpty(userSysId))
          {
              throw new ArgumentException("userSysId不能为空", "userSysId");
          }

          // Fixed at 1 and passed to the custom frequency query unchanged.
          int queryType = 1; //查询范围（1-门诊,2-住院）

          DataSet dsResult = null;
          // The custom frequency dictionary is used only when config IsStartCustomFreqMZ is "1";
          // that query receives "2" and queryType.
          string isStartCustomFreq = ConfigContent.GetConfigValue("IsStartCustomFreqMZ");
          if (isStartCustomFreq == "1")
          {
              CustomDictBL customDictBLL = new CustomDictBL(this.hisDataObj);
              dsResult = customDictBLL.GetFrequencyByUserIdUseRange(userSysId, "2", queryType);
          }

          // Falls back to the general frequency dictionary only when dsResult is still null; an
          // empty custom dataset gives an empty array.
          if (dsResult == null)
          {
              DictBL dictBLL = new DictBL(HisDictType.INJONE_FREQUENCY, null, this.hisDataObj);
              dsResult = dictBLL.GetDictsByInput("");
          }

          List<XElement> tableData = new List<XElement>();

          // Each row becomes a Data element with FrequencyId, FrequencyName, ExecDays and
          // CountEveryTime, read from FREQUENCY_ID, FREQUENCY_NAME, EXEC_DAYS and COUNT_EVERYTIME
          // as strings.
          foreach (DataRow row in dsResult.Tables[0].Rows)
          {
              XElement dataRoot = new XElement("Data");
              dataRoot.Add(new XElement("FrequencyId", row["FREQUENCY_ID"].ToString()));
              dataRoot.Add(new XElement("FrequencyName", row["FREQUENCY_NAME"].ToString()));
              dataRoot.Add(new XElement("ExecDays", row["EXEC_DAYS"].ToString()));
              dataRoot.Add(new XElement("CountEveryTime", row["COUNT_EVERYTIME"].ToString()));

              tableData.Add(dataRoot);
          }

          // One element per row, in dataset order.
          return tableData.ToArray();
      }
  }
}
