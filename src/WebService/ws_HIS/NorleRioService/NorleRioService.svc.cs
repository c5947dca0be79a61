/*
 * Two XML-in, XML-out operations link an external care system's beds and residents to HIS records.
 * Each method reads fields under /root. It then makes sure hisDataObj holds the operating user's
 * department and hospital. All of its writes go through one Transfer object, which is rolled back
 * on any exception and executed only once the try block finishes. ExecAddBedInfos creates or
 * re-enables a HIS bed mapped to an external bed id and returns that HIS bed id. ExecSetBed puts a
 * patient's latest inpatient registration into a bed. Each response is a root element carrying
 * IsSuccess (1 or 0) and ErrMsg.
 */
using System;
using System.Data;
using System.Text;
using System.Xml;
using ZYHISBLLComm;
using ZYHISDAL;
using ZYHISDAL.Bed;
using ZYHISDAL.In;
using ZYHISModel;
using ZYHISModel.Bed;
using ZYHISModel.Event;
using System.Linq;
using ZYUtilTools;

namespace HISWebService.NorleRioService
{
    public class NorleRioService : AbstractBLL, INorleRioService
    {
        public void DoWork()
        {
        }

        /// <summary>
        /// 单 医院床位映射新增
        /// </summary>
        /// <param name="xmlStr">xml入参字符串 键：BedNum床位号,BedId医养床位Id,BedClassId床位级别,WardId病区Id,UserSysId操作用户Id</param>
        /// <returns>Xml 出参 键：IsSuccess是否成功 床位映射新增成功返回1 失败返回0 ，HISBedId his床位Id， ErrMsg错误信息 </returns>
        public string ExecAddBedInfos(string xmlStr)
        {
            // tf is passed to every DAL and helper below. RollbackTran runs in the catch.
            // ExecuteAll runs only when the try finishes without throwing, which includes the
            // duplicate-number branch.
            Transfer tf = new Transfer();
            ISystemUserBL iSysUserBLL = new SystemUserBL(tf, this.hisDataObj);
            StringBuilder xmlstr = new StringBuilder();
            Bed bed = new Bed();
            HisBedVsYyBed hybBed = new HisBedVsYyBed();
            // The declaration and opening root are written first. Every branch below then appends
            // IsSuccess, HISBedId, ErrMsg and the closing tag.
            xmlstr.Append("<?xml version=\"1.0\" encoding=\"utf-8\" standalone=\"yes\" ?><root>");

            try
            {
                bool flag = false;
                //转义入参数
                XmlDocument doc = new System.Xml.XmlDocument();
                // Malformed XML goes to the catch and is reported as IsSuccess 0. So does a
                // missing element, because SelectSingleNode returns null and reading InnerText
                // then throws.
                doc.LoadXml(xmlStr);
                string bedNO = doc.SelectSingleNode("/root/BedNum").InnerText; //床位号
                string yyBedID = doc.SelectSingleNode("/root/BedId").InnerText;//医院床位号
                // The display number is simply the same string as the bed number.
                string bedShowNo = bedNO;
                // The value must parse as an integer. Text such as "A" throws FormatException,
                // which the catch reports.
                int bedclassid = Convert.ToInt32(doc.SelectSingleNode("/root/BedClassId").InnerText);//床位级别id    
                string wardId = doc.SelectSingleNode("/root/WardId").InnerText;//病区
                string userId = doc.SelectSingleNode("/root/UserSysId").InnerText;//操作人

                SystemUser sysUser = new SystemUser();

                // This block runs only when no context exists yet on the instance. The user is
                // looked up, their department and hospital are copied in, and WorkStationId is set
                // to -1. An unknown UserSysId throws. Once set, hisDataObj is kept, so later calls
                // skip this lookup.
                if (this.hisDataObj == null)
                {
                    this.hisDataObj = new HISDataObj(LocDataBaseInfo.GetDataBaseNow());
                    this.hisDataObj.UserSysId = userId;
                    sysUser = iSysUserBLL.GetSystemUserById(userId);
                    if (sysUser != null)
                    {
                        this.hisDataObj.DeptId = sysUser.DeptId;
                        this.hisDataObj.HospitalId = sysUser.HospitalId;
                        this.hisDataObj.WorkStationId = -1;
                    }
                    else
                    {
                        throw new Exception("UserSysId输入不正确");
                    }
                }
                IBedDAL bedDal = this.GetDALInstance<IBedDAL>(tf);
                FaceWardsComm wardsComm = new FaceWardsComm(tf, this.hisDataObj);

                //生产键值对象
                ICreateSerial im = this.GetDALInstance<ICreateSerial>(tf);

                //获取床位信息
                DataSet ds = new DataSet();

                // Any row for this bed number in this ward counts as a duplicate. The else branch
                // then reports 床位号重复 without writing anything.
                ds = bedDal.SelectBedInfosByBedNumInvlid(bedNO, wardId);
                if (ds.Tables[0].Rows.Count <= 0)
                {
                    // The mapping is looked up by the external bed id. A null result means this
                    // external bed was never mapped, so a new HIS bed is built.
                    hybBed = wardsComm.SelectHisVsYyBed(yyBedID);
                    if (hybBed == null)
                    {
                        hybBed = new HisBedVsYyBed();
                        // One BED_ID serial becomes both the mapping's BedId and the new bed's
                        // BedId, which keeps the mapping row and the bed row joined.
                        hybBed.BedId = int.Parse(im.GetNewSerial("BED_ID").ToString());
                        hybBed.YyBedId = yyBedID;
                        hybBed.CreateTime = DateTime.Now;
                        flag = wardsComm.InsertHisVsYyBed(hybBed);
                        if (!flag)
                            throw new Exception("写入HIS床位与医养床位对应表失败！");

                        bed.HospitalId = hisDataObj.HospitalId;
                        bed.BedClassId = bedclassid;
                        bed.BedId = hybBed.BedId;
                        bed.BedNo = bedNO;
                        bed.BedShowNo = bedShowNo;
                        // BedStatus 0 is the value ExecSetBed requires for a free bed, so a newly
                        // added bed can be assigned straight away.
                        bed.BedPatInId = -1;
                        bed.BedStatus = 0;
                        bed.BedType = 0;
                        bed.IsAddbed = true;
                        bed.IsInvalid = false;
                        // The sort order is the bed number as an integer, so "12" gives 12.
                        // Non-numeric text throws here, after the mapping insert has already been
                        // queued, and the catch rolls tf back.
                        bed.OrderNo = Convert.ToInt32(bedNO);
                        bed.Price = 0;
                        bed.RoomNo = "";
                        bed.WardId = wardId;
                        bed.BedClassType = 0;
                        bed.ChargePriceId = -1;
                        bed.BedSexType = -1;

                        flag = bedDal.InsertBedInfo(bed);
                        if (!flag)
                        {
                            throw new Exception("写入床位表失败！");
                        }
                        // Adds a special-configuration row for the new bed id, with an empty
                        // second argument.
                        flag = bedDal.InsertBedSpecialInfo(bed.BedId, "");

                        if (!flag)
                            throw new Exception("写入床位特殊配置表失败！");

                        // The log copies each field of the inserted bed, so the maintenance record
                        // mirrors exactly what was written.
                        BedMaintenanceLog bmLog = new BedMaintenanceLog();

                        bmLog.OperateTypeId = 1; //新增操作
                        bmLog.OperatorId = userId;
                        bmLog.OperatorDeptId = sysUser.DeptId;
                        bmLog.CreateTime = DateTime.Now;
                        bmLog.Memo = "新增床位信息";

                        bmLog.HospitalId = bed.HospitalId;
                        bmLog.BedId = bed.BedId;
                        bmLog.BedNo = bed.BedNo;
                        bmLog.BedShowNo = bed.BedShowNo;
                        bmLog.RoomNo = bed.RoomNo;
                        bmLog.BedClassId = bed.BedClassId;
                        bmLog.IsAddbed = bed.IsAddbed;
                        bmLog.IsInvalid = bed.IsInvalid;
                        bmLog.WardId = bed.WardId;
                        bmLog.BedType = bed.BedType;
                        bmLog.OrderNo = bed.OrderNo;
                        bmLog.Price = bed.Price;
                        bmLog.BedClassType = bed.BedClassType;
                        bmLog.ChargePriceId = bed.ChargePriceId;
                        bmLog.BedSexType = bed.BedSexType;
                        bmLog.FloorId = -1;

                        bool isSuccess = bedDal.InsretBedMaintenanceLog(bmLog);
                        if (!isSuccess)
                        {
                            throw new Exception("写入床位维护日志表失败！");
                        }
                    }
                    else
                    {
                        //启用床位信息
                        flag = bedDal.InvalidBedInfo(hybBed.BedId, 0);
                        if (!flag)
                            throw new Exception("启用床位信息失败！");
                    }

                    // Every failed write above throws, so reaching here with flag true means each
                    // step succeeded.
                    if (flag)
                    {
                        xmlstr.Append("<IsSuccess>1</IsSuccess>");
                        // The caller receives the HIS bed id, either newly created or reused from
                        // the existing mapping.
                        xmlstr.Append("<HISBedId>" + hybBed.BedId.ToString() + "</HISBedId>");
                        xmlstr.Append("<ErrMsg></ErrMsg>");
                        xmlstr.Append("</root>");
                    }
                }
                else
                {
                    xmlstr.Append("<IsSuccess>0</IsSuccess>");
                    xmlstr.Append("<HISBedId></HISBedId>");
                    xmlstr.Append("<ErrMsg>床位号重复！</ErrMsg>");
                    xmlstr.Append("</root>");
                }
            }
            catch (Exception ex)
            {
                // The exception message is appended as-is. The method returns here, so ExecuteAll
                // is never reached after a failure.
                tf.RollbackTran();
                xmlstr.Append("<IsSuccess>0</IsSuccess>");
                xmlstr.Append("<HISBedId></HISBedId>");
                xmlstr.Append("<ErrMsg>" + ex.Message + "</ErrMsg>");
                xmlstr.Append("</root>");
                return xmlstr.ToString();
            }
            tf.ExecuteAll();

            return xmlstr.ToString();
        }

        /// <summary>
        /// HIS床位与老人关联（设置床位）
        /// </summary>
        /// <param name="xmlStr">xml入参字符串 键：BedId Xml入住床位，WardId 病区ID，OutPatId 老人Id，UserSysId用户Id</param>
        /// <returns></returns>
        public string ExecSetBed(string xmlStr)
        {
            // This follows the same pattern as ExecAddBedInfos: writes go through tf, are rolled
            // back in the catch and are executed at the end.
            Transfer tf = new Transfer();
            ISystemUserBL iSysUserBLL = new SystemUserBL(tf, this.hisDataObj);
            HisBedVsYyBed hybBed = new HisBedVsYyBed();
            StringBuilder xmlstr = new StringBuilder();
            xmlstr.Append("<?xml version=\"1.0\" encoding=\"utf-8\" standalone=\"yes\" ?><root>");
            bool flag = false;
            try
            {
                //转义入参数
                XmlDocument doc = new System.Xml.XmlDocument();
                doc.LoadXml(xmlStr);
                // UserSysId is read before the other fields because the context setup below needs
                // it.
                string userId = doc.SelectSingleNode("/root/UserSysId").InnerText;//操作人

                SystemUser sysUser = new SystemUser();

                if (this.hisDataObj == null)
                {
                    this.hisDataObj = new HISDataObj(LocDataBaseInfo.GetDataBaseNow());
                    this.hisDataObj.UserSysId = userId;
                    sysUser = iSysUserBLL.GetSystemUserById(userId);
                    if (sysUser != null)
                    {
                        this.hisDataObj.DeptId = sysUser.DeptId;
                        this.hisDataObj.HospitalId = sysUser.HospitalId;
                        this.hisDataObj.WorkStationId = -1;
                    }
                    else
                    {
                        throw new Exception("UserSysId输入不正确");
                    }
                }
                FacePatComm facePatComm = new FacePatComm(tf, this.hisDataObj);
                FaceWardsComm wardsComm = new FaceWardsComm(tf, this.hisDataObj);
                IBedDAL bedDal = this.GetDALInstance<IBedDAL>(tf);
                IInPatsDAL iInPatsDal = this.GetDALInstance<IInPatsDAL>(tf);
                // This is the id looked up in the bed table, the same id ExecAddBedInfos returns
                // as HISBedId. Non-numeric text throws.
                int bedID = Convert.ToInt32(doc.SelectSingleNode("/root/BedId").InnerText);
                string wardID = doc.SelectSingleNode("/root/WardId").InnerText;
                decimal outpatId = Convert.ToDecimal(doc.SelectSingleNode("/root/OutPatId").InnerText);
                // Only the first row of the patient's inpatient query is used. With no rows,
                // Rows[0] throws and the catch returns IsSuccess 0.
                DataSet tmpInpats = iInPatsDal.SelectTopInPatInfoByOutPatId(outpatId);
                decimal patInID = Convert.ToDecimal(tmpInpats.Tables[0].Rows[0]["PAT_IN_HOS_ID"]);
                //获得入院登记信息
                PatInHospital pih = facePatComm.GetPatInHospital(patInID);
                // The registration's ward must equal WardId exactly, because C# compares strings
                // with != ordinally. For example, "W01" and "w01" do not match.
                if (pih == null || pih.PatWardId != wardID)
                {
                    throw new Exception("未找到入院登记信息或不是该病区的患者！");
                }
                // If no bed is found and null comes back, reading BedStatus throws and the catch
                // reports it.
                Bed bd = bedDal.SelectBedById(bedID);
                //床位是否已经被使用
                if (bd.BedStatus != 0)
                {
                    throw new Exception("目标床位不是空床！");
                }
                if (pih != null)
                {
                    //构造床位使用记录
                    BedUseRecord bedRoomObj = new BedUseRecord();
                    bedRoomObj.BedId = bedID;
                    bedRoomObj.BedIdSource = -1;
                    bedRoomObj.BedPatInId = patInID;
                    bedRoomObj.DeptId = wardID;
                    bedRoomObj.CreateTime = DateTime.Now;
                    bedRoomObj.EventTypeId = 1;
                    bedRoomObj.OperateTypeId = 1;
                    bedRoomObj.OperatorId = userId;
                    bedRoomObj.Memo = "医养入院";

                    //更改入院登记信息表
                    flag = bedDal.UpdateInPatBedNo(patInID, bedRoomObj.BedId, 1);
                    if (!flag)
                        throw new Exception("更新入院登记信息表床位编号失败！");

                    //插入床位使用记录
                    flag = bedDal.InsertBedUseRecord(bedRoomObj);
                    if (!flag)
                        throw new Exception("写入床位使用记录失败！");

                    flag = bedDal.UpdateBedStatus(bedID, 1, patInID);
                    if (!flag)
                        throw new Exception("更新床位使用状态失败！");
                }
                // flag is true here because each write above throws on false.
                if (flag)
                {

                    xmlstr.Append("<IsSuccess>1</IsSuccess>");
                    xmlstr.Append("<ErrMsg></ErrMsg>");
                    xmlstr.Append("</root>");
                }
            }
            catch (Exception ex)
            {
                // Nothing was appended for success before the failure, so the catch completes the
                // root element itself.
                tf.RollbackTran();
                xmlstr.Append("<IsSuccess>0</IsSuccess>");
                xmlstr.Append("<ErrMsg>" + ex.Message + "</ErrMsg>");
                xmlstr.Append("</root>");
                return xmlstr.ToString();
            }
            tf.ExecuteAll();

            return xmlstr.ToString();
        }
    }
}
