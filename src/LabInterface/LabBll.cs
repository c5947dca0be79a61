/*
 * Reverses a lab order's charging for an inpatient, exposed as a web-service operation that
 * returns an XML result string instead of throwing. The method checks the staff account, loads the
 * patient, and then takes one of two paths chosen by a configuration value. One path marks orders
 * as failed and removes their bill records; the other only flags the inpatient order so that it
 * produces no further charge details. All data work is queued on one Transfer, which is rolled
 * back on any failure and committed only at the end.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using ZYHISBLLComm;
using ZYHISModel;
using ZYUtilTools;
using ZYHISModel.Reg;
using ZYHISDAL.Order;
using ZYHISBLLComm.Order;
using ZYHISBLLComm.Report;
namespace HISWebService.LabInterface
{
    /// <summary>
    /// 检验接口
    /// </summary>
    public partial class LabBll : AbstractBLL
    {

        /// <summary>
        /// 医嘱状态执行失败
        /// </summary>
        /// <param name="PatInHosId"></param>
        /// <param name="InOrderIdStr"></param>
        /// <param name="UserSysId"></param>
        /// <returns></returns>
        public string LabRevocationOutCharge(decimal PatInHosId, String InOrderIdStr, string UserSysId)
        {
            // The result code stays "0" unless the method reaches its end with an empty message.
            // The code and date parts of the reply are always sent empty.
            string resultCode = "0";
            string codeStr = "";
            string nameStr = "";
            string outDate = "";
            try
            {
                bool boolean = false;


                // The shared data object is created only on first use, and its user, department
                // and hospital fields are then overwritten on every call.
                if (hisDataObj == null)
                {
                    hisDataObj = new HISDataObj(LocDataBaseInfo.GetDataBaseNow());
                }
                hisDataObj.UserSysId = UserSysId;

                ZYHISModel.SystemUser sysUser = GetSysUser(UserSysId);
                if (sysUser == null)
                {
                    throw new Exception("获取工作人员系统账号信息模型失败！");
                }
                if (sysUser.IsInvalid)
                {
                    throw new Exception("工作人员系统账号信息已经作废！");
                }

                // Department and hospital come from the account that was looked up, not from the
                // caller. The account must exist and must not be voided; otherwise the outer catch
                // turns the exception text into the reply.
                hisDataObj.DeptId = sysUser.DeptId;
                hisDataObj.HospitalId = sysUser.HospitalId;


                // Every DAL and business object built below receives this Transfer. A failure at
                // any step therefore rolls back all queued changes together.
                transfer = new Transfer();

                try
                {
                    //药品异常追踪dal层接口
                    IOrderTrackDAL orderTrackDAL = GetDALInstance<IOrderTrackDAL>(transfer);
                    //执行过程接口
                    AbstractOrderExecBL abstractOrderExecBL = OrderClassFactoryBL.GetInstanceOfAbstractOrderExecBL(transfer, hisDataObj);
                    //收费接口
                    FaceChargeComm faceCharge = new FaceChargeComm(transfer, hisDataObj);
                    //部门接口
                    FaceDept faceDept = new FaceDept(transfer, hisDataObj);
                    //住院费用明细表dal层接口
                    IInOrderDAL inOrderDAL = GetDALInstance<IInOrderDAL>(transfer);
                    //费用限制接口
                    FaceLimitCharge faceLimitCharge = new FaceLimitCharge(transfer, hisDataObj);
                    //住院病人接口
                    InPatsBL patinHos = new InPatsBL(hisDataObj);
                    //病人病历的公用接口
                    FacePatComm facePatComm = new FacePatComm(transfer, hisDataObj);
                    //住院病人信息
                    PatInHospital patInHosp = null;
                    // An empty setting counts as "0". Any value other than "1" loads the patient
                    // through GetPatInHospital, so "1" alone uses GetAllHosPatByHosId.
                    string isAddInBillRecordValue = ZYHISBLLComm.ConfigHsz.GetConfigValueForValue("ExecDrugOrderSetting", "IsAddInBillRecord") == "" ? "0" : ZYHISBLLComm.ConfigHsz.GetConfigValueForValue("ExecDrugOrderSetting", "IsAddInBillRecord");
                    if (isAddInBillRecordValue == "1")
                    {
                        patInHosp = patinHos.GetAllHosPatByHosId(PatInHosId);
                    }
                    else
                    {
                        patInHosp = patinHos.GetPatInHospital(PatInHosId);
                    }
                    if (patInHosp == null)
                    {
                        throw new Exception("获取病人信息失败！");
                    }

                    //判断正式医嘱id
                    string inOrderId =InOrderIdStr;
                    // The caller's order id is used unchanged as a single id string. Null or empty
                    // input is rejected before anything is written.
                    if (String.IsNullOrEmpty(inOrderId))
                    {
                        throw new Exception("正式医嘱表编号不能为空！");
                    }

                    //正式医嘱类
                    AbstractInOrderBL abstractInOrderBL = OrderClassFactoryBL.GetInstanceOfAbstractInOrderBL(transfer, hisDataObj);
                    //医疗费用vo类
                    IList<InBillRecord> inBillRecordList = new List<InBillRecord>();
                    // Only "0" takes the bill-record path. For example, a setting of "2" loads the
                    // patient through GetPatInHospital and then falls through to the flag update
                    // in the else branch.
                    if (isAddInBillRecordValue == "0")
                    {
                        // Order and doctor-order statuses change only when PatInStatus is 1. For
                        // other statuses, the code skips straight to bill-record cleanup.
                        if (patInHosp.PatInStatus == 1)
                        {
                            //更新来源： 医嘱表编号 为inOrderID的病人医嘱信息， 更新医嘱状态为 执行失败。
                            boolean = abstractInOrderBL.ModiInOrderStatusByIdRevocation(PatInHosId, inOrderId, 5);
                            if (!boolean)
                            {
                                transfer.LastOperationSuccess = false;
                                transfer.RollbackTran();
                                nameStr = "更新医嘱状态失败！";
                                return getReturnXmlStr(("0"), "", nameStr, "");
                            }
                            //根据正式医嘱编号查询正式医嘱查询文档对象

                            IList<InOrder> inOrdersListTemp = abstractInOrderBL.SelecInOrdersDocOrderId(inOrderId);
                            // Each inpatient order found for the id has its doctor order updated,
                            // except rows whose DocOrderId is -1. The first failed update rolls
                            // back and returns at once.
                            foreach (InOrder inOrder in inOrdersListTemp)
                            {
                                if (inOrder.DocOrderId != -1)//如果不是草药
                                {
                                    //根据医生医嘱编号更新医生医嘱表状态
                                    boolean = abstractInOrderBL.ModiDocOrderStatusById(inOrder.DocOrderId);
                                    if (!boolean)
                                    {
                                        transfer.LastOperationSuccess = false;
                                        transfer.RollbackTran();
                                        nameStr = "更新医生医嘱表状态失败！";
                                        return getReturnXmlStr(("0"), "", nameStr, "");
                                    }
                                }

                            }

                        }
                        //删除医疗费用信息
                        //更新医疗费用记录表状态
                        //根据id和vcInOrderID更新医疗费用记录表状态

                        bool isUpdatedRecordStatus = false;
                        isUpdatedRecordStatus = abstractInOrderBL.ModiBillRecordByIdInorder(inOrderId, UserSysId);
                        // Deletion is attempted only after the status update succeeds. If that
                        // update returns false, nothing is deleted, no error is set, and the call
                        // still reports success.
                        if (isUpdatedRecordStatus)
                        {
                            //更新成功时，删除医疗费用记录表信息
                           bool isDelete = abstractInOrderBL.DeleteBillRecordById(inOrderId);
                            if (!isDelete)
                            {

                                transfer.LastOperationSuccess = false;
                                transfer.RollbackTran();
                                nameStr = "删除医疗费用失败！";
                                return getReturnXmlStr(("0"), "", nameStr, "");
                            }
                        }
                    }
                    else
                    {

                        //更新住院医嘱费用的flgExec为1-不再产生明细
                        boolean = abstractInOrderBL.UpdateInOrderStatusFlagExec(inOrderId);
                        if (!boolean)
                        {
                            transfer.LastOperationSuccess = false;
                            transfer.RollbackTran();
                            nameStr = "更新住院费用执行状态失败！";
                            return getReturnXmlStr(("0"), "", nameStr, "");
                        }
                    }

                }
                catch (Exception exc)
                {
                    // The rollback happens here, before the exception travels on. The outer catch
                    // then only needs to record the message.
                    transfer.LastOperationSuccess = false;
                    transfer.RollbackTran();
                    throw exc;
                }
                // This line is reached only when no step returned early or threw, so only a fully
                // successful run is committed.
                transfer.ExecuteAll();
            }
            catch (Exception ex)
            {
                // Every exception, including failures to find the account or patient, ends up as
                // the reply message rather than leaving the service.
                nameStr = ex.Message;

            }
            // For example, a run with no exception leaves nameStr empty and gives "1". Any
            // captured message gives "0".
            resultCode = (nameStr == "" ? "1" : "0");
            return getReturnXmlStrDetail(
                resultCode, codeStr, nameStr, outDate);
        }

    }
}
