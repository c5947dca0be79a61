/*
 * Exposes electronic-medical-record operations as service methods that take string arguments,
 * convert them to decimal IDs and hand the work to business classes such as RegisterBL,
 * FacePatAllergenRecord and EmrServiceBLL. Most methods after the allergy section are thin
 * dispatchers: they switch on a BusiCode string, pass the raw InValue text to one EmrServiceBLL
 * method and return its reply, usually after an XML declaration. The allergy methods read, save
 * and delete records through FacePatAllergenRecord using the hisDataObj context.
 * SavePatAllergenRecord may create that context and fill it from a system user before saving.
 * Replies are plain strings: "SUC" or a message for writes, and a brace-wrapped key list for the
 * allergy lookup.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;

using System.Data;
using System.Text;
using ZYHISBLLComm;
using ZYHISBLLComm.Out;
using ZYHISBLLComm.Registers;
using ZYHISModel;
using ZYUtilTools;

namespace HISWebService.EMR
{
    /// <summary>
    /// EmrService 的摘要说明
    /// </summary>
    [System.Diagnostics.DebuggerStepThrough]
    [System.ComponentModel.DesignerCategory("code")]
    [System.Web.Services.WebServiceBinding(Name = "", Namespace = "")]
    [System.ServiceModel.ServiceBehavior(IncludeExceptionDetailInFaults = true)]
    public class EmrService : AbstractBLL, IEmrService
    {
        /// <summary>
        /// Has an empty body, so calling it has no effect.
        /// </summary>
        public void DoWork()
        {
        }

        /// <summary>
        /// 更新患者已经书写门诊电子病历状态
        /// </summary>
        /// <param name="registerId"></param>
        /// <param name="outPatId"></param>
        /// <returns></returns>
        public string ModifyRegisterForIsWriteEmrById(string registerId, string outPatId, string IsWritedEmr)
        {
            // The method returns "SUC" only when result is still empty at the end, that is, when
            // neither the save step nor the commit step set a message.
            string result = string.Empty;

            // RegisterBL receives this Transfer, and the method later calls RollbackTran or
            // ExecuteAll on the same instance, so the update and its commit or rollback share one
            // Transfer.
            Transfer _tran = new Transfer();
            RegisterBL registerbl = new RegisterBL(_tran, hisDataObj);

            // Convert.ToDecimal throws FormatException for a non-numeric ID and returns 0 for
            // null; neither case is caught here, so the exception reaches the caller. IsWritedEmr
            // is passed on unchanged.
            bool isSaveSucc = registerbl.ModifyRegisterForIsWriteEmrById(Convert.ToDecimal(registerId), Convert.ToDecimal(outPatId), IsWritedEmr);

            if (isSaveSucc == false)
            {
                _tran.RollbackTran();
                result = "更新患者书写门诊电子病历状态出错!";
            }

            // ExecuteAll is called on both paths, including after the rollback above. If it
            // reports false, its message replaces the earlier one, so the caller sees at most one
            // message.
            if (_tran.ExecuteAll() == false)
            {
                _tran.RollbackTran();
                result = "提交事务失败!";
            }

            return string.IsNullOrEmpty(result) ? "SUC" : result;
        }

        /// <summary>
        /// 更新就诊医生挂号记录的病历书写状态
        /// </summary>
        /// <param name="BusiCode"></param>
        /// <param name="InValue"></param>
        /// <returns></returns>
        public string ModifyRegisterForIsWriteEmrByIdNew(string BusiCode, string InValue)
        {
            // Unlike ModifyRegisterForIsWriteEmrById, this variant takes everything as one InValue
            // string and leaves parsing, saving and building the reply to EmrServiceBLL.
            EmrServiceBLL emrServiceBLL = new EmrServiceBLL();
            StringBuilder sb = new StringBuilder();
            sb.Append("<?xml version=\"1.0\" encoding=\"utf-8\" standalone=\"yes\" ?>");
            // Only BusiCode "1" is handled; any other code returns just the XML declaration with
            // no body after it.
            switch (BusiCode)
            {
                case "1"://更新就诊病历状态
                    sb.Append(emrServiceBLL.ModifyRegisterForIsWriteEmrByIdNew(InValue));
                    break;
            }
            return sb.ToString();
        }

        #region 获取过敏史记录
        /// <summary>
        /// 获取患者过敏史信息
        /// </summary>
        /// <param name="OUT_PAT_ID">门诊病人ID</param>
        /// <returns>出参,示例：
        /// {IsExistsAllergen:是否存在过敏史,
        /// AllergenName：过敏源名称,
        /// AllergenReaction：过敏反应,
        /// AllergenMemo：过敏备注信息,
        /// SaveDate:录入时间,
        /// SaveDeptName:录入科室,
        /// SaveUserName:录入人,
        /// PatAllergenRecordId:患者过敏史记录Id,
        /// AllergenId:过敏源Id,
        /// AllergenReactionId:过敏反应Id}
        /// 如果没有录入过敏史,各项为空
        /// </returns>
        public string GetLastAllergenRecord(string OUT_PAT_ID)
        {
            //OUT_PAT_ID门诊病人ID 
            DataSet ds = null;
            // A null OUT_PAT_ID converts to 0 and a non-numeric one throws FormatException, which
            // is not caught.
            decimal out_pat_Id = Convert.ToDecimal(OUT_PAT_ID);
            
            //（判断住，门诊病人）
            OutPatBL outPatBL = new OutPatBL(hisDataObj);
            // If no out-patient matches, ds stays null and the reply falls through to the
            // all-empty variant with IsExistsAllergen:0.
            ZYHISModel.OutPAT outpat = outPatBL.GetOutPat(out_pat_Id);
            if (outpat != null)
            {
                // inPatId stays -1 when GetInPatsByOutPatId returns null; both IDs are passed to
                // the allergen lookup either way.
                decimal inPatId = decimal.MinusOne;
                decimal outPatId = outpat.OutPatId;

                InPatsBL inPatsBL = new InPatsBL(hisDataObj);
                ZYHISModel.InPats inPats = inPatsBL.GetInPatsByOutPatId(outPatId);
                if (inPats != null)
                {
                    inPatId = inPats.InPatId;
                }

                ZYHISBLLComm.PAT.FacePatAllergenRecord facePatAllergenRecord = new ZYHISBLLComm.PAT.FacePatAllergenRecord(hisDataObj);
                ds = facePatAllergenRecord.SelectLastPatAllergenRecordByPatId(outPatId, inPatId);
            }
            StringBuilder sbXml = new StringBuilder();
            sbXml.Append("{");
            // ds.Tables[0] is read whenever ds is non-null, so a returned DataSet must hold at
            // least one table. Only the first row is used, even if several rows come back.
            if (ds != null && ds.Tables[0].Rows.Count > 0)
            {
                DataRow row = ds.Tables[0].Rows[0];
                // The reply is a brace-wrapped list of Key:Value pairs with unquoted values, not
                // JSON. AllergenName, AllergenReaction and AllergenMemo use a full-width colon
                // while the other keys use an ASCII colon, matching the format given in the
                // summary.
                sbXml.Append("IsExistsAllergen:1,");
                sbXml.Append("AllergenName：" + row["ALLERGEN_NAME"].ToString() + ",");
                sbXml.Append("AllergenReaction：" + row["ALLERGEN_REACTION_NAME"].ToString() + ",");
                sbXml.Append("AllergenMemo：" + row["MEMO"].ToString() + ",");
                // A DBNull CREATE_TIME makes Convert.ToDateTime throw InvalidCastException;
                // otherwise only the date part is kept, in yyyy-MM-dd form.
                sbXml.Append("SaveDate:" + Convert.ToDateTime(row["CREATE_TIME"]).ToString("yyyy-MM-dd") + ",");
                sbXml.Append("SaveDeptName:" + row["DEPT_NAME"].ToString() + ",");
                sbXml.Append("SaveUserName:" + row["USER_NAME"].ToString() + ",");
                sbXml.Append("PatAllergenRecordId:" + row["ALLERGEN_RECORD_ID"].ToString() + ",");
                sbXml.Append("AllergenId:" + row["ALLERGEN_ID"].ToString() + ",");
                sbXml.Append("AllergenReactionId:" + row["ALLERGEN_REACTION_ID"].ToString());
            }
            else
            {
                // The empty variant lists the same ten keys, in the same order and with the same
                // separators, with every value left blank.
                sbXml.Append("IsExistsAllergen:0,");
                sbXml.Append("AllergenName：,");
                sbXml.Append("AllergenReaction：,");
                sbXml.Append("AllergenMemo：,");
                sbXml.Append("SaveDate:,");
                sbXml.Append("SaveDeptName:,");
                sbXml.Append("SaveUserName:,");
                sbXml.Append("PatAllergenRecordId:,");
                sbXml.Append("AllergenId:,");
                sbXml.Append("AllergenReactionId:");
            }
            sbXml.Append("}");
            return sbXml.ToString();
        }
        #endregion

        #region 保存过敏史记录
        /// <summary>
        /// 保存过敏史记录
        /// </summary>
        /// <param name="OutPatId">门诊病人ID</param>
        /// <param name="DocRegisterId">挂号ID</param>
        /// <param name="PatAllergenRecordId">患者过敏史记录Id</param>
        /// <param name="AllergenId">过敏源Id</param>
        /// <param name="AllergenReactionId">过敏反应Id</param>
        /// <param name="AllergenMemo">过敏备注信息</param>
        /// <param name="UserSysId">操作员Id</param>
        /// <returns>成功返回SUC,否则返回失败信息</returns>
        public string SavePatAllergenRecord(string OutPatId, string DocRegisterId, string PatAllergenRecordId, string AllergenId, string AllergenReactionId, string AllergenMemo, string UserSysId = "")
        {
            // Returns "SUC" only when the out-patient exists and SavePatAllergenReocrd reports
            // true. A missing patient and a false result both give 保存失败, and an exception from the
            // save gives its own message.
            bool isSaveSuccess = false;

            EmrServiceBLL bll = new EmrServiceBLL();
            decimal outPatId = Convert.ToDecimal(OutPatId);

            //病例系统传过来一个操作员的id,查询数据库，根据数据库查询到的数据结果给hisDataObj赋值
            decimal doctorRegisterId = Convert.ToDecimal(DocRegisterId);
            // OutPatId, DocRegisterId and PatAllergenRecordId are converted before any lookup and
            // outside the try block, so a non-numeric value throws here to the caller.
            decimal patAllergenRecordId = Convert.ToDecimal(PatAllergenRecordId);

            // When hisDataObj is null, a new context is built from
            // LocDataBaseInfo.GetDataBaseNow(). The field itself is replaced, so later use of the
            // same object sees this context.
            if (hisDataObj == null)
            {
                hisDataObj = new HISDataObj(LocDataBaseInfo.GetDataBaseNow());
            }

            // With a UserSysId, the context is filled from that system user: the ID, HospitalId
            // and DeptId overwrite what hisDataObj held. Without one, hisDataObj is used as it is.
            if (!string.IsNullOrEmpty(UserSysId))
            {
                hisDataObj.UserSysId = UserSysId;
                ZYHISModel.SystemUser user = bll.GetSysUser(UserSysId);
                // UserSysId is already stored on hisDataObj before this check. A missing or voided
                // user throws instead of returning a message string, so the context keeps the new
                // ID even when one of these checks fails.
                if (null == user)
                {
                    throw new Exception("获取工作人员系统账号信息模型失败！");
                }

                if (user.IsInvalid)
                {
                    throw new Exception("工作人员系统账号信息已经作废！");
                }

                hisDataObj.HospitalId = user.HospitalId;
                hisDataObj.DeptId = user.DeptId;
            }

            OutPatBL outPatBL = new OutPatBL(hisDataObj);
            ZYHISModel.OutPAT outpat = outPatBL.GetOutPat(outPatId);
            if (outpat != null)
            {
                // AllergenId and AllergenReactionId are converted only after the patient is found,
                // and outside the try block, so a bad value throws only in that case.
                decimal allergenId = Convert.ToDecimal(AllergenId);
                decimal allergenReactionId = Convert.ToDecimal(AllergenReactionId);
                string allerMemo = AllergenMemo;

                ZYHISBLLComm.PAT.FacePatAllergenRecord facePatAllergenRecord = new ZYHISBLLComm.PAT.FacePatAllergenRecord(hisDataObj);
                try
                {
                    // Only this call is inside the try block. Its exception text becomes the
                    // return value, and the constants 1, two empty strings and -1 are passed
                    // unchanged.
                    isSaveSuccess = facePatAllergenRecord.SavePatAllergenReocrd(patAllergenRecordId, 1, outPatId, doctorRegisterId, allergenId, allergenReactionId, allerMemo, "", "", -1);
                }
                catch (Exception ex)
                {
                    return ex.Message;
                }
            }

            if (isSaveSuccess)
            {
                return "SUC";
            }
            else
            {
                return "保存失败";
            }
        } 
        #endregion

        /// <summary>
        /// Converts the ID before the try block, so a non-numeric AllergenRecordId throws to the
        /// caller. Exceptions from DeletePatAllergenRecord come back as their message, a false
        /// result as 作废失败 and success as "SUC". Unlike SavePatAllergenRecord, this method uses
        /// hisDataObj as it is, without creating or filling it.
        /// </summary>
        public string DeleteAllergenRecord(string AllergenRecordId)
        {
            decimal allergenRecordId = Convert.ToDecimal(AllergenRecordId);

            ZYHISBLLComm.PAT.FacePatAllergenRecord facePatAllergenRecord = new ZYHISBLLComm.PAT.FacePatAllergenRecord(hisDataObj);
            bool isDeletSuccess = false;
            try
            {
               isDeletSuccess = facePatAllergenRecord.DeletePatAllergenRecord(allergenRecordId);
            }
            catch (Exception ex)
            {
                return ex.Message;
            }

            if (isDeletSuccess)
            {
                return "SUC";
            }
            else
            {
                return "作废失败";
            }
        }

        /// <summary>
        /// 住院相关业务操作
        /// </summary>
        /// <param name="BusiCode">1:分床,2:转床</param>
        /// <param name="InValue">入参Xml,示例:
        /// "<Tran>
        /// <WardId>病区Id</WardId>
        /// <PatInHosId>住院病人记录Id</PatInHosId>
        /// <NewBedId>新床位Id</NewBedId>
        /// <OldBedId>原床位Id,只有转床时才有的参数</OldBedId>
        /// <UserName>操作员名称</UserName>
        /// </Tran>
        /// "
        /// </param>
        /// <returns>出参Xml,示例：
        ///<Tran>
        /// <ReturnCode>0</ReturnCode>
        /// <ReturnValue>返回消息</ReturnValue>
        /// </Tran>
        /// </returns>
        public string InPatBedOperation(string BusiCode, string WardId, string PatInHosId, string UserSysId, string InValue)
        {
            // BusiCode "1" calls AnnBed and "2" calls ChangeBed, both with the same four
            // arguments; any other code returns only the XML declaration. WardId, PatInHosId and
            // UserSysId travel as separate arguments alongside InValue.
            EmrServiceBLL bll = new EmrServiceBLL();
            StringBuilder sb = new StringBuilder();
            sb.Append("<?xml version=\"1.0\" encoding=\"utf-8\" standalone=\"yes\" ?>");
            switch (BusiCode)
            {
                case "1"://分床
                    sb.Append(bll.AnnBed(WardId, PatInHosId, UserSysId, InValue));
                    break;
                case "2"://转床
                    sb.Append(bll.ChangeBed(WardId, PatInHosId, UserSysId, InValue));
                    break;
            }
            return sb.ToString();
        }

        /// <summary>
        /// 病历所需数据
        /// </summary>
        /// <param name="BusiCode">1:根据InputCode获取诊断信息</param>
        /// <param name="InValue">入参Xml,示例:
        /// "<Tran>
        /// <InputCode>InputCode</InputCode>
        /// </Tran>
        /// </param>
        /// <returns>出参Xml,示例：
        ///<Tran>
        /// <ReturnCode>0</ReturnCode>
        /// <ReturnValue>返回消息</ReturnValue>
        /// <DiagnosisList>
        ///  <List>
        ///   <DiagnosisId>DiagnosisId</DiagnosisId>
        ///   <DiagnosisName>DiagnosisName</DiagnosisName>
        ///   <ICDCode>ICDCode</ICDCode>
        ///   <InputCode>FullCode;InputCode</InputCode>
        ///   <ItemGradeId>ItemGradeId</ItemGradeId>
        ///  <List>
        /// </DiagnosisList>
        /// </Tran>
        /// </returns>
        public string GetDiagnosis(string BusiCode, string InValue)
        {
            //根据拼音获取诊断
            //"<Tran>
            //<OutPatId>门诊病人ID</OutPatId>
            //<DocRegisterId>挂号ID</DocRegisterId>
            //<InputCode>拼音</InputCode>
            //</Tran>
            //"  
            /*
            返回值「
             <Tran>
	              <ReturnCode>问题及未通过原因</ReturnCode>
	              <ReturnValue>返回消息</ReturnValue>
	              <DiagnosisList>
	                <List>
	                  <DiagnosisId></DiagnosisId>
	                    <DiagnosisName></DiagnosisName>
	                    <ICDCode></ICDCode>
	                    <InputCode></InputCode>
	                  </List>
	                </DiagnosisList>
              <Tran>
            */
            EmrServiceBLL bll = new EmrServiceBLL();
            // The reply is the XML declaration followed by whatever GetDiagnosisByInputCode
            // returns for InValue. For codes other than "1", only the declaration is returned.
            StringBuilder sb = new StringBuilder();
            sb.Append("<?xml version=\"1.0\" encoding=\"utf-8\" standalone=\"yes\" ?>");
            switch (BusiCode)
            {
                case "1"://根据输入码查诊断 
                    sb.Append(bll.GetDiagnosisByInputCode(InValue));
                    break;
            }
            return sb.ToString();
        }

        /// <summary>
        /// 获取手术描述
        /// </summary>
        /// <param name="BusiCode">1:根据InputCode获取手术描述信息</param>
        /// <param name="InValue">入参Xml,示例:
        /// "<Tran>
        /// <InputCode>InputCode</InputCode>
        /// </Tran>
        /// </param>
        /// <returns>出参Xml,示例：
        ///<Tran>
        /// <ReturnCode>0</ReturnCode>
        /// <ReturnValue>返回消息</ReturnValue>
        /// <SurgeryList>
        ///  <List>
        ///   <SurgeryId>SurgeryId</SurgeryId>
        ///   <SurgeryName>SurgeryName</SurgeryName>
        ///   <ICDCode>ICDCode</ICDCode>
        ///   <InputCode>FullCode;InputCode</InputCode>
        ///   <ItemGradeId>ItemGradeId</ItemGradeId>
        ///  <List>
        /// </SurgeryList>
        /// </Tran>
        /// </returns>
        public string GetSurgeries(string BusiCode, string InValue)
        {
            //根据拼音获取手术名称
            //"<Tran>
            //<OutPatId>门诊病人ID</OutPatId>
            //<DocRegisterId>挂号ID</DocRegisterId>
            //<InputCode>拼音</InputCode>
            //</Tran>
            //"  
            /*
            返回值「
             <Tran>
	              <ReturnCode>问题及未通过原因</ReturnCode>
	              <ReturnValue>返回消息</ReturnValue>
	              <SurgeryList>
	                <List>
	                  <SurgeryId></SurgeryId>
	                    <SurgeryName></SurgeryName>
	                    <ICDCode></ICDCode>
	                    <InputCode></InputCode>
	                  </List>
	                </SurgeryList>
              <Tran>
            */
            EmrServiceBLL bll = new EmrServiceBLL();
            // Same pattern as GetDiagnosis: the declaration, then GetSurgeriesByInputCode's text
            // for code "1", or the declaration alone for any other code.
            StringBuilder sb = new StringBuilder();
            sb.Append("<?xml version=\"1.0\" encoding=\"utf-8\" standalone=\"yes\" ?>");
            switch (BusiCode)
            {
                case "1"://获取手术描述
                    sb.Append(bll.GetSurgeriesByInputCode(InValue));
                    break;
            }
            return sb.ToString();
        }

        /// <summary>
        /// 获取医嘱备注
        /// </summary>
        /// <param name="BusiCode">1:根据InputCode和DeptId获取医嘱备注信息</param>
        /// <param name="InValue">入参Xml,示例:
        /// "<Tran>
        /// <InputCode>InputCode</InputCode>
        /// <DeptId>DeptId</DeptId>
        /// </Tran>
        /// </param>
        /// <returns>出参Xml,示例：
        ///<Tran>
        /// <ReturnCode>0</ReturnCode>
        /// <ReturnValue>返回消息</ReturnValue>
        /// <OrderList>
        ///  <List>
        ///   <OrderMemoId>OrderMemoId</OrderMemoId>
        ///   <OrderMemoContent>OrderMemoContent</OrderMemoContent>
        ///   <InputCode>InputCode</InputCode>
        ///   <DeptId>DeptId</DeptId>
        ///  <List>
        /// </OrderList>
        /// </Tran>
        /// </returns>
        public string GetPrescriptionsComment(string BusiCode, string InValue)
        {
            //根据拼音获取医嘱备注
            //"<Tran>
            //<InputCode>拼音</InputCode>
            //<DeptId>科室代码</DeptId>
            //</Tran>
            //"  
            /*
            返回值「
             <Tran>
	              <ReturnCode>问题及未通过原因</ReturnCode>
	              <ReturnValue>返回消息</ReturnValue>
	              <OrderList>
	                <List>
	                  <OrderMemoId></OrderMemoId>
	                    <OrderMemoContent></OrderMemoContent>
	                    <InputCode></InputCode>
	                    <DeptId></DeptId>
	                  </List>
	                </OrderList>
              <Tran>
            */
            EmrServiceBLL bll = new EmrServiceBLL();
            // Same pattern again: InValue goes unchanged to GetOrderContent, and an unknown
            // BusiCode yields only the declaration.
            StringBuilder sb = new StringBuilder();
            sb.Append("<?xml version=\"1.0\" encoding=\"utf-8\" standalone=\"yes\" ?>");
            switch (BusiCode)
            {
                case "1"://获取医嘱备注
                    sb.Append(bll.GetOrderContent(InValue));
                    break;
            }
            return sb.ToString();
        }
        /// <summary>
        /// 合理用药反馈
        /// </summary>
        /// <param name="BusiCode">1:保存医嘱信息</param>
        /// <param name="InValue">入参Xml,示例:
        /// "<Tran>
         /// <InPatId>InPatId</InPatId>
        /// <OutPatId>OutPatId</OutPatId>
        /// <TransferOrderId>TransferOrderId</TransferOrderId>
        /// <ReviewIllNessFrom>ReviewIllNessFrom</ReviewIllNessFrom>
        /// <ErrorType>ErrorType</ErrorType>
        /// <HasView>HasView</HasView>
        /// <RecipeContent>RecipeContent</RecipeContent> 
        ///  </Tran>
        /// "
        /// </param>
        /// <returns>出参Xml,示例：
        ///<Tran>
        /// <ReturnCode>0</ReturnCode>
        /// <ReturnValue>返回消息</ReturnValue>
        /// </Tran>
        /// </returns>
        public string SaveCommentFeedBack(string BusiCode, string InValue)
        {
            //反馈医嘱信息
            EmrServiceBLL bll = new EmrServiceBLL();
            // InValue is passed unchanged to EmrServiceBLL.SaveCommentFeedBack, and its reply text
            // follows the declaration; other codes get the declaration alone.
            StringBuilder sb = new StringBuilder();
            sb.Append("<?xml version=\"1.0\" encoding=\"utf-8\" standalone=\"yes\" ?>");
            switch (BusiCode)
            {
                case "1"://反馈医嘱信息
                    sb.Append(bll.SaveCommentFeedBack(InValue));
                    break;
            }
            return sb.ToString();
        }

        /// <summary>
        /// 医嘱错误用药提示模块录入医嘱获取药品录入信息
        /// </summary>
        /// <param name="BusiCode">1:根据InputCode获取医嘱信息,2:根据InputCode获取诊疗收费项目</param>
        /// <param name="InValue">入参Xml,示例:
        /// "<Tran>
        /// <InputCode></InputCode>
        /// </Tran>
        /// </param>
        /// <returns>出参Xml,示例：
        /// <Tran>
        /// <ReturnCode>0</ReturnCode>
        /// <ReturnValue>返回消息</ReturnValue>
        /// <OrderList>
        ///  <List>
        ///   <ItemId>ItemId</ItemId>
        ///   <ItemName>ItemName</ItemName>
        ///   <ItemClass>ItemClass</ItemClass>
        ///   <InputCode>InputCode</InputCode>
        ///   <ItemSpec>ItemSpec</ItemSpec>
        ///   <DrugFormName>DrugFormName</DrugFormName>
        ///   <DrugFormId>DrugFormId</DrugFormId>
        ///   <UnitPrice>UnitPrice</UnitPrice>
        ///   <OfferedUnitId>制剂单位Code@制剂单位名称</OfferedUnitId>
        ///   <MinPackageUnitId>最小单位Code@最小单位名称</MinPackageUnitId>
        ///   <CommonUnitId>常用单位Id，如果存在多个，用|竖线分隔</CommonUnitId>
        ///  </List>
        /// </OrderList>
        /// </Tran>
        /// </returns>
        public string ConsultationOrderSelection(string BusiCode, string InValue)
        {
            // No XML declaration is prepended here. Known codes return exactly what
            // DrugOrderSelectionDrugSpec or ChargeOrderSelection produce, and an unknown BusiCode
            // yields an empty string.
            EmrServiceBLL bll = new EmrServiceBLL();
            StringBuilder sb = new StringBuilder();
            switch (BusiCode)
            {
                case "1": //根据InputCode获取药品录入信息
                    sb.Append(bll.DrugOrderSelectionDrugSpec(InValue));
                    break;
                case "2": //根据InputCode获取诊疗收费项目选择插入到医嘱中
                    sb.Append(bll.ChargeOrderSelection(InValue));
                    break;
            }
            return sb.ToString();
        }

        /// <summary>
        /// 医嘱错误用药提示模块录入医嘱获取药品录入信息
        /// </summary>
        /// <param name="BusiCode">1:获取药品用法列表,2:获取诊疗频次列表</param>
        /// <param name="InValue">入参Xml,示例:
        /// "<Tran>
        /// </Tran>
        /// </param>
        /// <returns>出参Xml,示例：
        /// <Tran>
        /// <ReturnCode>0</ReturnCode>
        /// <ReturnValue>返回消息</ReturnValue>
        /// <DrugUsagesList>
        ///  <List>
        ///   <DrugUsagesCode>DrugUsagesCode</DrugUsagesCode>
        ///   <DrugUsagesName>DrugUsagesName</DrugUsagesName>
        ///  </List>
        /// </DrugUsagesList>
        /// <OrderFrequenciesList>
        ///  <List>
        ///     <OrderCode>OrderCode</OrderCode>
        ///     <FrequencyName>FrequencyName</FrequencyName>
        ///     <ExecuteFrequency>ExecuteFrequency</ExecuteFrequency>
        ///     <TimesPerDay>TimesPerDay</TimesPerDay>
        ///     <ExecuteTime>ExecuteTime</ExecuteTime>
        ///     <IntervalDayCount>IntervalDayCount</IntervalDayCount>
        ///  </List>
        /// <OrderFrequenciesList>
        /// </Tran>
        /// </returns>
        public string ConsultationDrugUsagesAndOrderFrequencies(string BusiCode, string InValue)
        {
            // Like ConsultationOrderSelection, this method adds no declaration, and an unknown
            // code gives an empty string. InValue is still forwarded to DrugUsages or
            // OrderFrequencies even though the documented input is an empty Tran element.
            EmrServiceBLL bll = new EmrServiceBLL();
            StringBuilder sb = new StringBuilder();
            switch (BusiCode)
            {
                case "1": //获取药品用法列表
                    sb.Append(bll.DrugUsages(InValue));
                    break;
                case "2": //获取诊疗频次列表
                    sb.Append(bll.OrderFrequencies(InValue));
                    break;
            }
            return sb.ToString();
        }        
    }
}
