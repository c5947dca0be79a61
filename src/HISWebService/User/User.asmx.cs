/*
 * Exposes user login, user and hospital lookups, menu permissions, department transfer,
 * duty-schedule saving, password change and user sync as string-in, string-out service methods on
 * one class. Requests are mostly XML strings loaded into XmlDocument and read through
 * GetXmlNodeValue for required fields and GetXmlNode as a presence probe for optional ones.
 * Replies are built by string concatenation. Some use an IsSuccess/ErrMsg root, some use the
 * FlagSuc/ReturnValue/ErrMsg envelope from getReturnXmlStr, and two return JSON. Data access goes
 * through GetDALInstance, sometimes bound to a Transfer that is executed on success and rolled
 * back in catch blocks, or through BL classes built over a HISDataObj. The inherited transfer and
 * hisDataObj fields are shared across these methods.
 */
using System;
using System.Collections;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Xml;
using System.Web.Services;
using System.Collections.Generic;
using ZYUtilTools;
using ZYHISDAL;
using ZYHISDAL.COMM;
using ZYHISDAL.BrariBex;
using ZYHISBLLComm;
using ZYHISModel;
using System.Text;
using ZYHISModel.BrariBex;
using ZYHISBLLAdmin.COMM;

namespace HISWebService.User
{
    /// <summary>
    /// IUser 的摘要说明
    /// </summary>
    [System.ComponentModel.DesignerCategory("code")]
    [System.Web.Services.WebServiceBinding(Name = "", Namespace = "")]
    [System.ServiceModel.ServiceBehavior(IncludeExceptionDetailInFaults = true)]
    public class User : AbstractBLL, IUser
    {
        public void DoWork() { }

        /// <summary>
        /// 封装节点的属性
        /// </summary>
        /// <param name="xmlDoc"></param>
        /// <param name="rootName"></param>
        /// <param name="nodeName"></param>
        /// <returns></returns>
        private string GetXmlNodeValue(XmlDocument xmlDoc, string rootName, string nodeName)
        {
            string strNodeValue = "";
            // Builds an absolute path under the document root: rootName "root" and nodeName
            // "UserId" give "/root/UserId". When the node is absent, SelectSingleNode returns null
            // and reading InnerText throws NullReferenceException. Callers therefore use this only
            // for required fields, or after checking with GetXmlNode.
            strNodeValue = xmlDoc.SelectSingleNode("/" + rootName + "/" + nodeName).InnerText;
            return strNodeValue;
        }
        /// <summary>
        /// 用户登录验证
        /// </summary>
        /// <param name="strParamLogin">包含用户名和登录密码用于验证的param，UserCode（用户代码）；Password（登录密码）；SystemId（登录系统）；RoleId（登录角色）</param>
        /// <returns>返回ParamXml中Message不为可空时即未登录成功；否则为返回登录成功的用户权限 </returns>
        public string UserLogin(string strParamLogin)
        {
            try
            {
                // A fresh Transfer is stored in the inherited transfer field, so the DAL instances
                // below share it and the catch block rolls back that same object.
                transfer = new ZYUtilTools.Transfer();
                string strReturnXml;//返回值
                XmlDocument loginDoc = new XmlDocument();
                // Clearing XmlResolver stops LoadXml from resolving external DTDs or entities
                // named in the request string. The other XML-reading methods here do the same.
                loginDoc.XmlResolver = null;
                loginDoc.LoadXml(strParamLogin);
                // All four nodes under root must exist, or a NullReferenceException goes to the
                // catch and comes back as Message text. An empty RoleId or SystemId is accepted
                // and widens the filters below.
                string strUserCode = loginDoc.SelectSingleNode("root/UserCode").InnerText;
                string strPassword = loginDoc.SelectSingleNode("root/Password").InnerText;
                string strSysId = loginDoc.SelectSingleNode("root/SystemId").InnerText;
                string strRoleId = loginDoc.SelectSingleNode("root/RoleId").InnerText;

                //获取实例
                IUserDAL userDal = GetDALInstance<IUserDAL>(transfer);
                // Looks the account up by code alone. The password is checked afterwards, so an
                // unknown code and a wrong password produce different messages.
                ZYHISModel.User user = userDal.SelectUserByUserCode(strUserCode, 0);
                ISystemDAL systemDAL = GetDALInstance<ISystemDAL>(transfer);
                IDepartmentDAL departmentDAL = GetDALInstance<IDepartmentDAL>(transfer);
                IHospitalsDAL hospitalsDAL = GetDALInstance<IHospitalsDAL>(transfer);
                IRoleDAL roleDAL = GetDALInstance<IRoleDAL>(transfer);
                if (user == null)//找不到记录，不存在的用户名
                {
                    strReturnXml = "<root><Message>不存在的用户名</Message></root>";
                }
                else
                {
                    string strPowers = "";
                    // The supplied password is hashed with StringHelper.GetMD5String and compared
                    // to the stored Password by exact string equality, so the stored value must
                    // use the same hash text form.
                    if (ZYUtilTools.StringHelper.GetMD5String(strPassword) == user.Password)//用户密码正确
                    {
                        ISystemUserDAL systemUserDAL = GetDALInstance<ISystemUserDAL>(transfer);
                        System.Collections.Generic.IList<SystemUser> listSystemUser = systemUserDAL.SelectSystemUserByUserId(user.UserId);
                        //如果能够查询出用户选择了角色或系统的话需要验证查询出的用户权限中是否有相应的内容，如果未选择请选择
                        for (int i = 0; i < listSystemUser.Count; i++)
                        {
                            // An empty RoleId accepts every assignment row; otherwise only rows
                            // whose RoleId text equals it go on. Example: rows with roles 3 and 5
                            // and RoleId "3" keep only the role-3 row.
                            if (strRoleId != "" && strRoleId != listSystemUser[i].RoleId.ToString())
                            {
                                continue;
                            }
                            // Department, hospital and role are fetched once per surviving
                            // assignment row. These lookups run even when every system of the role
                            // is later filtered out.
                            Department dept = departmentDAL.SelectDepartmentById(listSystemUser[i].DeptId, true);
                            Hospitals hos = hospitalsDAL.SelectHospital(listSystemUser[i].HospitalId);
                            Role role = roleDAL.SelectRoleById(listSystemUser[i].RoleId);
                            System.Collections.Generic.List<SystemModel> listSystems = systemDAL.SelectRoleSysIdAndSystemsByRoleId(listSystemUser[i].RoleId);
                            foreach (ZYHISModel.BrariBex.SystemModel systemInfo in listSystems)
                            {
                                // Same empty-means-all rule for SystemId. Example: role 3 grants
                                // systems 1 and 2; SystemId "2" produces one Power element for
                                // that row, and an empty SystemId produces two.
                                if (systemInfo.SysId.ToString() != strSysId && strSysId != "")
                                {
                                    continue;
                                }
                                // Each surviving pair of assignment row and system appends one
                                // Power element. The same system reached through two assignment
                                // rows therefore appears twice, once per UserSysId.
                                strPowers = strPowers +
                                    "<Power>" +
                                    "<UserSysId>" + listSystemUser[i].UserSysId + "</UserSysId>" +
                                    "<UserId>" + user.UserId + "</UserId>" +
                                    "<UserName>" + user.UserName + "</UserName>" +
                                    "<DeptId>" + listSystemUser[i].DeptId + "</DeptId>" +
                                    "<DeptName>" + dept.DeptName + "</DeptName>" +
                                    "<HospitalId>" + listSystemUser[i].HospitalId + "</HospitalId>" +
                                    "<HospitalName>" + hos.HospitalName + "</HospitalName>" +
                                    "<RoleId>" + listSystemUser[i].RoleId.ToString() + "</RoleId>" +
                                    "<RoleName>" + role.RoleName + "</RoleName>" +
                                    "<SystemId>" + systemInfo.SysId.ToString() + "</SystemId>" +
                                    "<SystemName>" + systemInfo.SysName + "</SystemName>" +
                                    "</Power>";
                            }
                        }
                        // An empty accumulator means the password matched but nothing survived the
                        // role and system filters. This includes a user with no assignment rows at
                        // all.
                        if (strPowers == "")
                        {
                            strReturnXml = "<root><Message>没有对应的权限</Message></root>";
                        }
                        else
                        {
                            // On success Message is still emitted, empty, ahead of Powers, so a
                            // caller reads the same Message path for every outcome.
                            strReturnXml = "<root><Message></Message>" +
                                "<Powers>" +
                                strPowers +
                                "</Powers>" +
                                "</root>";
                        }
                    }
                    else//用户密码错误
                    {
                        strReturnXml = "<root><Message>密码错误</Message></root>";
                    }
                }
                // ExecuteAll runs on every path that reaches here, including the unknown-user,
                // wrong-password and no-permission replies.
                transfer.ExecuteAll();
                return strReturnXml;
            }
            catch (Exception ex)
            {
                // Any exception, such as malformed XML or a missing node, is rolled back on the
                // shared transfer and returned as Message text instead of propagating.
                transfer.RollbackTran();
                return "<root><Message>" + ex.Message + "</Message></root>";
            }

            
        }
        /// <summary>
        /// 对外获取成员名称列表，目前为对外提供门诊医生站获取用户数据
        /// </summary>
        /// <returns></returns>
        public string GetUserInfo(string hosName)
        {
            try
            {
                // Builds JSON-shaped text by hand: each row is an object keyed by column name with
                // every value quoted as a string. Example: columns A,B and two rows give
                // {"A":"x","B":"y"},{"A":"z","B":"w"}. The objects are comma-joined with no
                // enclosing brackets, and an empty table yields an empty string.
                string str = "";
                transfer = new ZYUtilTools.Transfer();
                //获取医生数据
                IUserDAL dalUser = GetDALInstance<IUserDAL>(transfer);
                // Only the first table of the returned DataSet is read; hosName is passed to the
                // query unchanged.
                DataTable dt = dalUser.SelectUserInfoForMzysz(hosName).Tables[0];
                //转换成json字符串
                if (dt.Rows.Count > 0)
                {
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        //传每行数据
                        str = str + "{";
                        for (int j = 0; j < dt.Columns.Count; j++)
                        {
                            //添加一个属性
                            str = str + "\"" + dt.Columns[j].ColumnName + "\":\"" + dt.Rows[i][j].ToString() + "\"";
                            //加逗号
                            if (j < dt.Columns.Count - 1)
                            {
                                //添加一个属性后需要加一个逗号
                                str = str + ",";
                            }
                        }
                        //每行数据结束标记
                        str = str + "}";
                        // The separator is added after every row except the last, and the matching
                        // test on j does the same for properties, so the text never ends with a
                        // comma.
                        if (i < dt.Rows.Count - 1)
                        {
                            str = str + ",";
                        }
                    }
                }
                //返回
                return str;
            }
            catch (Exception ex)
            {
                // On failure the caller receives null rather than error text; the transfer created
                // above is rolled back first.
                transfer.RollbackTran();
                return null;
            }

        }
        /// <summary>
        /// 获取门诊首页URL
        /// </summary>
        /// <param name="userSysId"></param>
        /// <returns></returns>
        public string GetMainUrlForMzysz(string userSysId)
        {
            try
            {
                string strUrl = "";
                transfer = new ZYUtilTools.Transfer();
                ISystemDAL systemDal = GetDALInstance<ISystemDAL>(transfer);
                string Url = systemDal.SelectSystemModelById(decimal.Parse("6")).SysUrl;//系统序列[SYSTEM_ID]=6的表示门诊医生站
                // The check value is computed from the same userSysId that goes into the query
                // string, so both travel together in the URL.
                string tsCheck = CheckSystemUser.CreateTss(userSysId);
                // Example: a SysUrl S and userSysId "12" give
                // S/Default.aspx?workstationId=-1&userSysId=12&tsCheck=T, where T is the CreateTss
                // result.
                strUrl = Url.ToString() + "/Default.aspx?workstationId=-1&userSysId=" + userSysId.ToString() + "&tsCheck=" + tsCheck.ToString();
                return strUrl;

            }
            catch (Exception ex)
            {
                // Failure text always begins with "0-" followed by the exception message.
                transfer.RollbackTran();
                return "0-" + ex.Message;
            }
        }


        /// <summary>
        /// 提供给自助机查询所有有效成员信息
        /// </summary>
        /// <param name="inValue"></param>
        /// <returns></returns>
        public string GetAllUserInfo(string inValue)
        {
            //取出入参各个属性
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.LoadXml(inValue);
            string userSysId = "";
            string deptId = "";
            // inputCode, deptClassIds and hospitalId are required. This method has no try/catch,
            // so a missing node throws out of the service call instead of producing an ErrMsg
            // reply.
            string inputCode = GetXmlNodeValue(doc, "root", "inputCode");
            string deptClassIds = GetXmlNodeValue(doc, "root", "deptClassIds");
            string hospitalId = GetXmlNodeValue(doc, "root", "hospitalId");
            // userSysId and deptId are optional. Probing with GetXmlNode first means their absence
            // leaves them as empty strings rather than throwing.
            if (GetXmlNode(doc, "root", "userSysId") != null)
            {
                userSysId = GetXmlNodeValue(doc, "root", "userSysId");
            }
            if (GetXmlNode(doc, "root", "deptId") != null)
            {
                deptId = GetXmlNodeValue(doc, "root", "deptId");
            }
            // This overload takes no Transfer, and nothing in this method calls ExecuteAll or
            // RollbackTran.
            IUserDAL dalUser = GetDALInstance<IUserDAL>();
            DataSet ds = dalUser.SelectAllUserInfoWebService(inputCode, deptClassIds, hospitalId, userSysId, deptId);
            StringBuilder sb = new StringBuilder();
            // The reply always opens with an XML declaration and root. IsSuccess is 0 for a null
            // DataSet or an empty first table, with a different ErrMsg for each, and 1 otherwise.
            sb.Append("<?xml version=\"1.0\" encoding=\"utf-8\" standalone=\"yes\" ?><root>");
            //判断数据是否读取正确
            if (ds == null)
            {
                sb.Append("<IsSuccess>0</IsSuccess>");
                sb.Append("<ErrMsg>数据异常</ErrMsg>");
            }
            else if (ds.Tables[0].Rows.Count == 0)
            {
                sb.Append("<IsSuccess>0</IsSuccess>");
                sb.Append("<ErrMsg>无用户信息</ErrMsg>");
            }
            else
            {

                sb.Append("<IsSuccess>1</IsSuccess>");
                sb.Append("<ErrMsg></ErrMsg>");
                sb.Append("<Users>");
                // One UserInfo element per row of the first table, with column values copied as
                // text in a fixed order.
                foreach (DataRow dr in ds.Tables[0].Rows)
                {
                    sb.Append("<UserInfo>");

                    // Each Append closes the previous element and opens the next. Lines must move
                    // in pairs with their neighbours, or two elements lose their nesting.
                    sb.Append("<UserSysId>" + dr["USER_SYS_ID"].ToString());
                    sb.Append("</UserSysId><UserId>" + dr["USER_ID"].ToString());
                    sb.Append("</UserId><DeptId>" + dr["DEPT_ID"].ToString());
                    sb.Append("</DeptId><UserSysFlagInvalid>" + dr["USERS_SYS_FLAG_INVALID"].ToString());
                    sb.Append("</UserSysFlagInvalid><FlagPrescribe>" + dr["FLAG_PRESCRIBE"].ToString());
                    sb.Append("</FlagPrescribe><FlagAnesthesia>" + dr["FLAG_ANESTHESIA"].ToString());
                    sb.Append("</FlagAnesthesia><FlagBlood>" + dr["FLAG_BLOOD"].ToString());
                    sb.Append("</FlagBlood><FlagExpensiveMed>" + dr["FLAG_EXPENSIVE_MED"].ToString());
                    sb.Append("</FlagExpensiveMed><FlagPoisonMed>" + dr["FLAG_POISON_MED"].ToString());
                    sb.Append("</FlagPoisonMed><FlagOperation>" + dr["FLAG_OPERATION"].ToString());
                    // Date columns go through Convert.ToDateTime and the fixed pattern yyyy-MM-dd
                    // HH:mm:ss, so a time of 2:05:09 PM prints as 14:05:09. A DBNull in these
                    // columns throws InvalidCastException.
                    sb.Append("</FlagOperation><UsersSysStartTime>" + Convert.ToDateTime(dr["USERS_SYS_START_TIME"]).ToString("yyyy-MM-dd HH:mm:ss"));
                    sb.Append("</UsersSysStartTime><UserSysStopTime>" + Convert.ToDateTime(dr["USERS_SYS_STOP_TIME"]).ToString("yyyy-MM-dd HH:mm:ss"));
                    sb.Append("</UserSysStopTime><RoleId>" + dr["ROLE_ID"].ToString());
                    sb.Append("</RoleId><UserSysFlagRegister>" + dr["USERS_SYS_FLAG_REGISTER"].ToString());
                    sb.Append("</UserSysFlagRegister><HospitalId>" + dr["HOSPITAL_ID"].ToString());
                    // BLACK_PIC is cast straight to a byte array and sent as Base64, so the column
                    // must hold bytes; a DBNull there throws InvalidCastException.
                    sb.Append("</HospitalId><BlackPic>" + Convert.ToBase64String((byte[])dr["BLACK_PIC"]));
                    sb.Append("</BlackPic><AntibioticsGrade>" + dr["ANTIBIOTICS_GRADE"].ToString());
                    sb.Append("</AntibioticsGrade><FlagPsychotropic1>" + dr["FLAG_PSYCHOTROPIC1"].ToString());
                    sb.Append("</FlagPsychotropic1><FlagPsychotropic2>" + dr["FLAG_PSYCHOTROPIC2"].ToString());
                    sb.Append("</FlagPsychotropic2><SelectDrugType>" + dr["SELECT_DRUG_TYPE"].ToString());
                    sb.Append("</SelectDrugType><OperGrade>" + dr["OPER_GRADE"].ToString());
                    sb.Append("</OperGrade><EmrGrade>" + dr["EMR_GRADE"].ToString());
                    sb.Append("</EmrGrade><FlagGreen>" + dr["FLAG_GREEN"].ToString());
                    sb.Append("</FlagGreen><UserCode>" + dr["USER_CODE"].ToString());
                    // The column is read under the name UESR_NAME exactly as spelled, and its
                    // value is written into the UserName element.
                    sb.Append("</UserCode><UserName>" + dr["UESR_NAME"].ToString());
                    sb.Append("</UserName><UserFlagInvalid>" + dr["USERS_FLAG_INVALID"].ToString());
                    sb.Append("</UserFlagInvalid><UserClassId>" + dr["USER_CLASS_ID"].ToString());
                    sb.Append("</UserClassId><PostTitleId>" + dr["POST_TITLE_ID"].ToString());
                    sb.Append("</PostTitleId><UserMemo>" + dr["USER_MEMO"].ToString());
                    sb.Append("</UserMemo><UserLevel>" + dr["USER_LEVEL"].ToString());
                    sb.Append("</UserLevel><AccountsDeptId>" + dr["ACCOUNTS_DEPT_ID"].ToString());
                    sb.Append("</AccountsDeptId><MzyszPresConfig>" + dr["MZYSZ_PRES_CONFIG"].ToString());
                    sb.Append("</MzyszPresConfig><IsRegular>" + dr["IS_REGULAR"].ToString());
                    sb.Append("</IsRegular><UserClassName>" + dr["USER_CLASS_NAME"].ToString());
                    sb.Append("</UserClassName><UserClassFlagInvalid>" + dr["USER_CLASSES_FLAG_INVALID"].ToString());
                    sb.Append("</UserClassFlagInvalid><RoleName>" + dr["ROLE_NAME"].ToString());
                    sb.Append("</RoleName><RoleType>" + dr["ROLE_TYPE"].ToString());
                    sb.Append("</RoleType><RoleGroupId>" + dr["ROLE_GROUP_ID"].ToString());
                    sb.Append("</RoleGroupId><DeptCode>" + dr["DEPT_CODE"].ToString());
                    sb.Append("</DeptCode><DeptName>" + dr["DEPT_NAME"].ToString());
                    sb.Append("</DeptName><DeptAlias>" + dr["DEPT_ALIAS"].ToString());
                    sb.Append("</DeptAlias><ParentDeptId>" + dr["PARENT_DEPT_ID"].ToString());
                    sb.Append("</ParentDeptId><AccountDeptId>" + dr["ACCOUNT_DEPT_ID"].ToString());
                    sb.Append("</AccountDeptId><DeptFlagInvalid>" + dr["DEPT_FLAG_INVALID"].ToString());
                    sb.Append("</DeptFlagInvalid><DeptStartTime>" + Convert.ToDateTime(dr["DEPT_START_TIME"]).ToString("yyyy-MM-dd HH:mm:ss"));
                    // The stop time is written under the element name DeptStopName, and clients
                    // read it from that tag.
                    sb.Append("</DeptStartTime><DeptStopName>" + Convert.ToDateTime(dr["DEPT_STOP_TIME"]).ToString("yyyy-MM-dd HH:mm:ss"));
                    sb.Append("</DeptStopName><DeptClassId>" + dr["DEPT_CLASS_ID"].ToString());
                    sb.Append("</DeptClassId><DeptFlagRegister>" + dr["DEPT_FLAG_REGISTER"].ToString());
                    sb.Append("</DeptFlagRegister>");
                    sb.Append("</UserInfo>");
                }
                sb.Append("</Users>");
            }
            sb.Append("</root>");
            return sb.ToString();
        }
        /// <summary>
        /// 获取有效医院信息
        /// </summary>
        /// <returns></returns>
        public string GetAllHospitalInfo()
        {
            // Reads hospitals through the hospital DAL without a Transfer. Only the first table of
            // the result is used.
            IHospitalsDAL dalUser = GetDALInstance<IHospitalsDAL>();
            DataSet ds = dalUser.SelectHospitalList("");
            StringBuilder sb = new StringBuilder();
            // Same envelope as GetAllUserInfo: IsSuccess 0 with a message for a null DataSet or no
            // rows, otherwise 1 followed by a Hospitals list.
            sb.Append("<?xml version=\"1.0\" encoding=\"utf-8\" standalone=\"yes\" ?><root>");
            //判断数据是否读取正确
            if (ds == null)
            {
                sb.Append("<IsSuccess>0</IsSuccess>");
                sb.Append("<ErrMsg>数据异常</ErrMsg>");
            }
            else if (ds.Tables[0].Rows.Count == 0)
            {
                sb.Append("<IsSuccess>0</IsSuccess>");
                sb.Append("<ErrMsg>无医院信息</ErrMsg>");
            }
            else
            {

                sb.Append("<IsSuccess>1</IsSuccess>");
                sb.Append("<ErrMsg></ErrMsg>");
                sb.Append("<Hospitals>");
                foreach (DataRow dr in ds.Tables[0].Rows)
                {
                    sb.Append("<HospitalInfo><HospitalId>" + dr["HOSPITAL_ID"].ToString());
                    sb.Append("</HospitalId><HospitalCode>" + dr["HOSPITAL_CODE"].ToString());
                    sb.Append("</HospitalCode><HospitalName>" + dr["HOSPITAL_NAME"].ToString());
                    sb.Append("</HospitalName><HospitalAlias>" + dr["HOSPITAL_ALIAS"].ToString());
                    sb.Append("</HospitalAlias><InputCode>" + dr["INPUT_CODE"].ToString());
                    sb.Append("</InputCode><InputAliasCode>" + dr["INPUT_ALIAS_CODE"].ToString());
                    sb.Append("</InputAliasCode><FullCode>" + dr["FULL_CODE"].ToString());
                    sb.Append("</FullCode><FullAliasCode>" + dr["FULL_ALIAS_CODE"].ToString());
                    sb.Append("</FullAliasCode><IsInvalid>" + dr["FLAG_INVALID"].ToString());
                    // Unlike the user lists, START_TIME and STOP_TIME use plain ToString. Their
                    // text follows the server's current culture rather than a fixed pattern, and a
                    // DBNull prints as an empty string.
                    sb.Append("</IsInvalid><StartTime>" + dr["START_TIME"].ToString());
                    sb.Append("</StartTime><StopTime>" + dr["STOP_TIME"].ToString());
                    sb.Append("</StopTime><BefHospitalId>" + dr["BEF_HOSPITAL_ID"].ToString());
                    sb.Append("</BefHospitalId>");
                    sb.Append("</HospitalInfo>");
                }
                sb.Append("</Hospitals>");
            }
            sb.Append("</root>");
            return sb.ToString();
        }
        /// <summary>
        /// 根据用户权限及系统模块查询菜单权限
        /// </summary>
        /// <param name="userSysId">用户权限序列</param>
        /// <param name="systemId">菜单模块序列</param>
        /// <returns></returns>
        public string GetAuthorityPopedom(string userSysId, string systemId)
        {
            // The result variables are declared before the try because success is decided after
            // it: FlagSuc becomes 1 only when ErrMsg is still empty.
            string FlagSuc = "0";// 是否成功 0失败 1成功
            string ErrMsg = "";// 失败原因
            string ReturnValue = "";//返回值
            StringBuilder sbPX = new StringBuilder();//带菜单权限
            StringBuilder sbValus = new StringBuilder();//数据存储

            try
            {
                // Uses the inherited transfer field as it stands; this method creates no Transfer
                // and neither commits nor rolls back.
                IPopedomDAL dalPopedom = GetDALInstance<IPopedomDAL>(transfer);
                // systemId must parse as a decimal. A FormatException is caught below and becomes
                // ErrMsg.
                DataSet ds = dalPopedom.SelectAuthorityPopedomByUserSysIdAndSysId(userSysId, Convert.ToDecimal(systemId));
                if (ds != null && ds.Tables[0].Rows.Count > 0)
                {
                    foreach (DataRow dr in ds.Tables[0].Rows)
                    {
                        sbValus.Append("<Popedom>");
                        sbValus.Append("<PopedomItemId>" + dr["POPEDOM_ITEM_ID"].ToString() + "</PopedomItemId>");
                        sbValus.Append("<PopedomName>" + dr["POPEDOM_NAME"].ToString() + "</PopedomName>");
                        sbValus.Append("<SystemId>" + dr["SYSTEM_ID"].ToString() + "</SystemId>");
                        sbValus.Append("<ParentId>" + dr["PARENT_ID"].ToString() + "</ParentId>");
                        sbValus.Append("<PopedomAction>" + dr["POPEDOM_ACTION"].ToString() + "</PopedomAction>");
                        sbValus.Append("<DhtmlxType>" + dr["DHTMLX_TYPE"].ToString() + "</DhtmlxType>");
                        sbValus.Append("<PopedomUrl>" + dr["POPEDOM_URL"].ToString() + "</PopedomUrl>");
                        // FLAG_FASTMENU and FLAG_BUTTON go through Convert.ToBoolean and are
                        // written as 1 or 0, so a true bit column becomes 1.
                        sbValus.Append("<IsFastMenu>" + (Convert.ToBoolean(dr["FLAG_FASTMENU"]) == true ? "1" : "0") + "</IsFastMenu>");
                        sbValus.Append("<OrderNo>" + dr["ORDER_NO"].ToString() + "</OrderNo>");
                        sbValus.Append("<IsButton>" + (Convert.ToBoolean(dr["FLAG_BUTTON"]) == true ? "1" : "0") + "</IsButton>");
                        sbValus.Append("</Popedom>");
                    }
                }
                else
                {
                    // No rows counts as a failure: ErrMsg is filled so FlagSuc ends up 0 with an
                    // empty ReturnValue.
                    ErrMsg = "未查询到有效的菜单权限！";
                }
            }
            catch (Exception ex)
            {
                ErrMsg = ex.Message;
            }

            // Example: three rows read without error give FlagSuc 1 and three Popedom elements in
            // ReturnValue. A non-numeric systemId gives FlagSuc 0 and the exception message in
            // ErrMsg.
            FlagSuc = ErrMsg == "" ? "1" : "0";
            ReturnValue = sbValus.ToString();

            return getReturnXmlStr(FlagSuc, ReturnValue, ErrMsg);
        }
        /// <summary>
        /// 根据userSysId获取用户权限数据
        /// </summary>
        /// <param name="userSysId"></param>
        /// <returns></returns>
        public string GetUserInfoByUserSysId(string userSysId)
        {
            string FlagSuc = "0";// 是否成功 0失败 1成功
            string ErrMsg = "";// 失败原因
            string ReturnValue = "";//返回值
            StringBuilder sb = new StringBuilder();
            try
            {
                // Also relies on the inherited transfer field without creating one.
                ISystemUserDAL dalUser = GetDALInstance<ISystemUserDAL>(transfer);
                // A null DataSet and an empty first table map to different ErrMsg texts, and both
                // give FlagSuc 0.
                DataSet ds = dalUser.SelectUserInfoByUserSysId(userSysId);
                //判断数据是否读取正确
                if (ds == null)
                {
                    ErrMsg = "数据异常";
                }
                else if (ds.Tables[0].Rows.Count == 0)
                {
                    ErrMsg = "无用户信息";
                }
                else
                {
                    // The element list mirrors GetAllUserInfo except that BlackPic is left out and
                    // InputCode follows UserName. A change to one list does not carry over to the
                    // other.
                    sb.Append("<Users>");
                    foreach (DataRow dr in ds.Tables[0].Rows)
                    {
                        sb.Append("<UserInfo>");
                        sb.Append("<UserSysId>" + dr["USER_SYS_ID"].ToString());
                        sb.Append("</UserSysId><UserId>" + dr["USER_ID"].ToString());
                        sb.Append("</UserId><DeptId>" + dr["DEPT_ID"].ToString());
                        sb.Append("</DeptId><UserSysFlagInvalid>" + dr["USERS_SYS_FLAG_INVALID"].ToString());
                        sb.Append("</UserSysFlagInvalid><FlagPrescribe>" + dr["FLAG_PRESCRIBE"].ToString());
                        sb.Append("</FlagPrescribe><FlagAnesthesia>" + dr["FLAG_ANESTHESIA"].ToString());
                        sb.Append("</FlagAnesthesia><FlagBlood>" + dr["FLAG_BLOOD"].ToString());
                        sb.Append("</FlagBlood><FlagExpensiveMed>" + dr["FLAG_EXPENSIVE_MED"].ToString());
                        sb.Append("</FlagExpensiveMed><FlagPoisonMed>" + dr["FLAG_POISON_MED"].ToString());
                        sb.Append("</FlagPoisonMed><FlagOperation>" + dr["FLAG_OPERATION"].ToString());
                        sb.Append("</FlagOperation><UsersSysStartTime>" + Convert.ToDateTime(dr["USERS_SYS_START_TIME"]).ToString("yyyy-MM-dd HH:mm:ss"));
                        sb.Append("</UsersSysStartTime><UserSysStopTime>" + Convert.ToDateTime(dr["USERS_SYS_STOP_TIME"]).ToString("yyyy-MM-dd HH:mm:ss"));
                        sb.Append("</UserSysStopTime><RoleId>" + dr["ROLE_ID"].ToString());
                        sb.Append("</RoleId><UserSysFlagRegister>" + dr["USERS_SYS_FLAG_REGISTER"].ToString());
                        sb.Append("</UserSysFlagRegister><HospitalId>" + dr["HOSPITAL_ID"].ToString());
                        sb.Append("</HospitalId><AntibioticsGrade>" + dr["ANTIBIOTICS_GRADE"].ToString());
                        sb.Append("</AntibioticsGrade><FlagPsychotropic1>" + dr["FLAG_PSYCHOTROPIC1"].ToString());
                        sb.Append("</FlagPsychotropic1><FlagPsychotropic2>" + dr["FLAG_PSYCHOTROPIC2"].ToString());
                        sb.Append("</FlagPsychotropic2><SelectDrugType>" + dr["SELECT_DRUG_TYPE"].ToString());
                        sb.Append("</SelectDrugType><OperGrade>" + dr["OPER_GRADE"].ToString());
                        sb.Append("</OperGrade><EmrGrade>" + dr["EMR_GRADE"].ToString());
                        sb.Append("</EmrGrade><FlagGreen>" + dr["FLAG_GREEN"].ToString());
                        sb.Append("</FlagGreen><UserCode>" + dr["USER_CODE"].ToString());
                        sb.Append("</UserCode><UserName>" + dr["UESR_NAME"].ToString());
                        sb.Append("</UserName><InputCode>" + dr["INPUT_CODE"].ToString());
                        sb.Append("</InputCode><UserFlagInvalid>" + dr["USERS_FLAG_INVALID"].ToString());
                        sb.Append("</UserFlagInvalid><UserClassId>" + dr["USER_CLASS_ID"].ToString());
                        sb.Append("</UserClassId><PostTitleId>" + dr["POST_TITLE_ID"].ToString());
                        sb.Append("</PostTitleId><UserMemo>" + dr["USER_MEMO"].ToString());
                        sb.Append("</UserMemo><UserLevel>" + dr["USER_LEVEL"].ToString());
                        sb.Append("</UserLevel><AccountsDeptId>" + dr["ACCOUNTS_DEPT_ID"].ToString());
                        sb.Append("</AccountsDeptId><MzyszPresConfig>" + dr["MZYSZ_PRES_CONFIG"].ToString());
                        sb.Append("</MzyszPresConfig><IsRegular>" + dr["IS_REGULAR"].ToString());
                        sb.Append("</IsRegular><UserClassName>" + dr["USER_CLASS_NAME"].ToString());
                        sb.Append("</UserClassName><UserClassFlagInvalid>" + dr["USER_CLASSES_FLAG_INVALID"].ToString());
                        sb.Append("</UserClassFlagInvalid><RoleName>" + dr["ROLE_NAME"].ToString());
                        sb.Append("</RoleName><RoleType>" + dr["ROLE_TYPE"].ToString());
                        sb.Append("</RoleType><RoleGroupId>" + dr["ROLE_GROUP_ID"].ToString());
                        sb.Append("</RoleGroupId><DeptCode>" + dr["DEPT_CODE"].ToString());
                        sb.Append("</DeptCode><DeptName>" + dr["DEPT_NAME"].ToString());
                        sb.Append("</DeptName><DeptAlias>" + dr["DEPT_ALIAS"].ToString());
                        sb.Append("</DeptAlias><ParentDeptId>" + dr["PARENT_DEPT_ID"].ToString());
                        sb.Append("</ParentDeptId><AccountDeptId>" + dr["ACCOUNT_DEPT_ID"].ToString());
                        sb.Append("</AccountDeptId><DeptFlagInvalid>" + dr["DEPT_FLAG_INVALID"].ToString());
                        sb.Append("</DeptFlagInvalid><DeptStartTime>" + Convert.ToDateTime(dr["DEPT_START_TIME"]).ToString("yyyy-MM-dd HH:mm:ss"));
                        sb.Append("</DeptStartTime><DeptStopName>" + Convert.ToDateTime(dr["DEPT_STOP_TIME"]).ToString("yyyy-MM-dd HH:mm:ss"));
                        sb.Append("</DeptStopName><DeptClassId>" + dr["DEPT_CLASS_ID"].ToString());
                        sb.Append("</DeptClassId><DeptFlagRegister>" + dr["DEPT_FLAG_REGISTER"].ToString());
                        sb.Append("</DeptFlagRegister>");
                        sb.Append("</UserInfo>");
                    }
                    sb.Append("</Users>");
                }
            }
            catch (Exception ex)
            {
                ErrMsg = ex.Message;
            }
            // Same rule as the other FlagSuc methods: an empty ErrMsg means 1, and ReturnValue
            // holds the Users fragment or nothing.
            FlagSuc = ErrMsg == "" ? "1" : "0";
            ReturnValue = sb.ToString();
            return getReturnXmlStr(FlagSuc, ReturnValue, ErrMsg);
        }
        /// <summary>
        /// 根据登录信息获取用户数据
        /// </summary>
        /// <param name="inValue"></param>
        /// <returns></returns>
        public string GetUserInfoByInputCode(string inValue)
        {
            string FlagSuc = "0";// 是否成功 0失败 1成功
            string ErrMsg = "";// 失败原因
            string ReturnValue = "";//返回值
            StringBuilder sb = new StringBuilder();
            try
            {
                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                doc.LoadXml(inValue);
                string inputCode = "";
                string deptClassIds = "";
                string userClassId = "";
                string hospitalId = "";
                // Defaults used when a node is absent: topNum 20, both invalid flags -1 and empty
                // strings elsewhere. All of these are passed on as strings without parsing here.
                string topNum = "20";
                string roleIds = "";
                string flagInvalid = "-1";
                string flagSysInvalid = "-1";
                string deptCode = "";
                string deptId = "";
                //取出入参各个属性
                if (GetXmlNode(doc, "data", "inputCode") != null)
                {
                    inputCode = GetXmlNodeValue(doc, "data", "inputCode").ToString();
                }
                if (GetXmlNode(doc, "data", "deptClassIds") != null)
                {
                    deptClassIds = GetXmlNodeValue(doc, "data", "deptClassIds").ToString();
                }
                if (GetXmlNode(doc, "data", "userClassId") != null)
                {
                    userClassId = GetXmlNodeValue(doc, "data", "userClassId").ToString();
                }
                if (GetXmlNode(doc, "data", "hospitalId") != null)
                {
                    hospitalId = GetXmlNodeValue(doc, "data", "hospitalId").ToString();
                }
                if (GetXmlNode(doc, "data", "topNum") != null)
                {
                    topNum = GetXmlNodeValue(doc, "data", "topNum").ToString();
                }
                if (GetXmlNode(doc, "data", "roleIds") != null)
                {
                    roleIds = GetXmlNodeValue(doc, "data", "roleIds").ToString();
                }
                if (GetXmlNode(doc, "data", "flagInvalid") != null)
                {
                    flagInvalid = GetXmlNodeValue(doc, "data", "flagInvalid").ToString();
                }
                if (GetXmlNode(doc, "data", "flagSysInvalid") != null)
                {
                    flagSysInvalid = GetXmlNodeValue(doc, "data", "flagSysInvalid").ToString();
                }
                if (GetXmlNode(doc, "data", "deptId") != null)
                {
                    deptId = GetXmlNodeValue(doc, "data", "deptId").ToString();
                }
                if (GetXmlNode(doc, "data", "deptCode") != null)
                {
                    deptCode = GetXmlNodeValue(doc, "data", "deptCode").ToString();
                }

                // deptId and deptCode arrive as comma-separated lists. When non-empty, each is
                // replaced by the result of GetStrJoinSingleQuotesFromStr on a comma split, while
                // the other list parameters are passed on as received.
                if (deptId != "")
                {
                    deptId = StringHelper.GetStrJoinSingleQuotesFromStr(deptId, ',');
                }

                if (deptCode != "")
                {
                    deptCode = StringHelper.GetStrJoinSingleQuotesFromStr(deptCode, ',');
                }

                // Reads through the inherited transfer field, like the other methods that reply
                // with the FlagSuc envelope.
                ISystemUserDAL systemUserDAL = GetDALInstance<ISystemUserDAL>(transfer);
                DataSet ds = systemUserDAL.SelectUserInfoByInputCode(inputCode
                    , topNum, deptClassIds, userClassId, hospitalId
                    , roleIds, flagInvalid, flagSysInvalid, deptId, deptCode);
                //判断数据是否读取正确
                if (ds == null)
                {
                    ErrMsg = "数据异常";
                }
                else if (ds.Tables[0].Rows.Count == 0)
                {
                    ErrMsg = "无用户信息";
                }
                else
                {
                    sb.Append("<Users>");
                    foreach (DataRow dr in ds.Tables[0].Rows)
                    {
                        sb.Append("<UserInfo>");
                        // Tags here begin in lower case or with Is, unlike the other user lists,
                        // and the flag columns are copied as raw text.
                        sb.Append("<userId>" + dr["USER_ID"].ToString() + "</userId>");
                        sb.Append("<userSysId>" + dr["USER_SYS_ID"].ToString() + "</userSysId>");
                        sb.Append("<userCode>" + dr["USER_CODE"].ToString() + "</userCode>");
                        sb.Append("<userName>" + dr["UESR_NAME"].ToString() + "</userName>");
                        sb.Append("<inputCode>" + dr["INPUT_CODE"].ToString() + "</inputCode>");
                        sb.Append("<fullCode>" + dr["FULL_CODE"].ToString() + "</fullCode>");
                        sb.Append("<operGrade>" + dr["OPER_GRADE"].ToString() + "</operGrade>");
                        sb.Append("<hospitalId>" + dr["HOSPITAL_ID"].ToString() + "</hospitalId>");
                        sb.Append("<deptName>" + dr["DEPT_NAME"].ToString() + "</deptName>");
                        sb.Append("<roleName>" + dr["ROLE_NAME"].ToString() + "</roleName>");
                        sb.Append("<roleId>" + dr["ROLE_ID"].ToString() + "</roleId>");
                        sb.Append("<roleGroupId>" + dr["ROLE_GROUP_ID"].ToString() + "</roleGroupId>");
                        sb.Append("<IsPrescribe>" + dr["FLAG_PRESCRIBE"].ToString() + "</IsPrescribe>");
                        sb.Append("<IsAnesthesia>" + dr["FLAG_ANESTHESIA"].ToString() + "</IsAnesthesia>");
                        sb.Append("<IsOperation>" + dr["FLAG_OPERATION"].ToString() + "</IsOperation>");
                        sb.Append("<IsWestPrescribe>" + dr["FLAG_WEST_PRESCRIBE"].ToString() + "</IsWestPrescribe>");
                        sb.Append("<IsCyPrescribe>" + dr["FLAG_CY_PRESCRIBE"].ToString() + "</IsCyPrescribe>");
                        sb.Append("<IsTradPrescribe>" + dr["FLAG_TRAD_PRESCRIBE"].ToString() + "</IsTradPrescribe>");
                        sb.Append("</UserInfo>");
                    }
                    sb.Append("</Users>");
                }
            }
            catch (Exception ex)
            {
                ErrMsg = ex.Message;
            }
            FlagSuc = ErrMsg == "" ? "1" : "0";
            ReturnValue = sb.ToString();
            return getReturnXmlStr(FlagSuc, ReturnValue, ErrMsg);
        }
        /// <summary>
        /// 返回值封装成xml字符串
        /// </summary>
        /// <param name="FlagSuc"></param>
        /// <param name="ReturnValue"></param>
        /// <param name="ErrMsg"></param>
        /// <returns></returns>
        private string getReturnXmlStr(string FlagSuc, string ReturnValue, string ErrMsg)
        {
            // ReturnValue is inserted as markup, not escaped text, so callers pass prebuilt XML
            // fragments. Example: "1", "<Users>..</Users>" and "" give
            // <root><FlagSuc>1</FlagSuc><ReturnValue><Users>..</Users></ReturnValue><ErrMsg></ErrMsg></root>
            // after the declaration.
            StringBuilder sb = new StringBuilder();
            sb.Append("<?xml version=\"1.0\" encoding=\"utf-8\" standalone=\"yes\" ?>");
            sb.Append("<root>");
            sb.Append("<FlagSuc>" + FlagSuc + "</FlagSuc>");
            sb.Append("<ReturnValue>" + ReturnValue + "</ReturnValue>");
            sb.Append("<ErrMsg>" + ErrMsg + "</ErrMsg>");
            sb.Append("</root>");
            return sb.ToString();
        }

        /// <summary>
        /// 封装节点的属性，返回null表示不存在
        /// </summary>
        /// <param name="xmlDoc"></param>
        /// <param name="rootName"></param>
        /// <param name="nodeName"></param>
        /// <returns></returns>
        private XmlNode GetXmlNode(XmlDocument xmlDoc, string rootName, string nodeName)
        {
            XmlNode strNodeValue = null;
            try
            {
                // Returns null both when the node is absent and when the built path is not valid
                // XPath, because any exception is swallowed. Callers treat null as "not supplied".
                strNodeValue = xmlDoc.SelectSingleNode("/" + rootName + "/" + nodeName);
            }
            catch
            {

                strNodeValue = null;
            }

            return strNodeValue;
        }

        /// <summary>
        /// 人员调科
        /// </summary>
        /// <param name="inValue"></param>
        /// <returns></returns>
        public string UserTransfer(string inValue)
        {
            // A local Transfer, not the inherited field, collects this method's writes, so the
            // catch rolls back exactly this work.
            Transfer trans = new Transfer();
            StringBuilder sbReturnXml = new StringBuilder();
            sbReturnXml.Append("<?xml version=\"1.0\" encoding=\"utf-8\" standalone=\"yes\" ?><root>");
            try
            {
                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                doc.LoadXml(inValue);
                // UserId, OldDeptId and NewDeptId are all required; a missing node throws and is
                // reported through the catch.
                string userId = GetXmlNodeValue(doc, "root", "UserId");
                string oldDeptId = GetXmlNodeValue(doc, "root", "OldDeptId");
                string newDeptId = GetXmlNodeValue(doc, "root", "NewDeptId");
                var systemUserDalNew = GetDALInstance<ISystemUserDAL>(trans);
                // Current assignment rows are read through SystemUserBL over the inherited
                // hisDataObj, while every write goes through systemUserDalNew bound to trans.
                SystemUserBL systemUserBL = new SystemUserBL(hisDataObj);
                DataSet ds = systemUserBL.GetSystemUserDsByUserId(userId);
                if (ds != null && ds.Tables[0].Rows.Count > 0)
                {
                    // drsOld holds only active rows (FLAG_INVALID = 0) of the old department.
                    // drsNew takes every row of the new department whatever its flag, since those
                    // rows are the ones that can be brought back.
                    DataRow[] drsOld = ds.Tables[0].Select(" DEPT_ID = '" + oldDeptId + "' AND FLAG_INVALID = 0 ");
                    DataRow[] drsNew = ds.Tables[0].Select(" DEPT_ID = '" + newDeptId + "' ");
                    List<int> listOldRoleId = new List<int>();
                    List<string> listSystemOldId = new List<string>();
                    HashSet<int> listNewRoleId = new HashSet<int>();
                    foreach (DataRow item in drsOld)
                    {
                        listOldRoleId.Add(Convert.ToInt32(item["ROLE_ID"]));
                        // Old USER_SYS_ID values are captured now, before the copy step rewrites
                        // USER_SYS_ID and DEPT_ID on some of these same DataRow objects in place.
                        // Without this early capture, the final update would receive the new ids.
                        listSystemOldId.Add(item["USER_SYS_ID"].ToString());
                    }
                    foreach (DataRow item in drsNew)
                    {
                        listNewRoleId.Add(Convert.ToInt32(item["ROLE_ID"]));
                    }
                    //对新科室已有角色权限启用
                    HashSet<int> expiredRoleIds = new HashSet<int>(listOldRoleId);
                    // Example: old active roles {1,2} and new-department rows with roles {2,3}
                    // leave {2}. Role 2 already exists in the new department, so its rows there
                    // are updated instead of copied.
                    expiredRoleIds.IntersectWith(listNewRoleId);
                    if (expiredRoleIds.Count > 0)
                    {
                        // Selects every new-department row with a shared role, regardless of
                        // FLAG_INVALID, and passes their ids together to UpdateUserSys with false.
                        DataRow[] drsConfirm = ds.Tables[0].Select(" DEPT_ID = '" + newDeptId + "' AND ROLE_ID IN (" + string.Join(",", expiredRoleIds.ToArray()) + ") ");
                        List<string> listConfirm = new List<string>(expiredRoleIds.Count);
                        foreach (DataRow item in drsConfirm)
                        {
                            listConfirm.Add(item["USER_SYS_ID"].ToString());
                        }
                        if (listConfirm.Count != 0)
                        {
                            // A false result throws, which sends control to the catch and calls
                            // RollbackTran on trans.
                            var flag = systemUserDalNew.UpdateUserSys(string.Join(",", listConfirm.ToArray()), false);
                            if (!flag)
                            {
                                throw new Exception("恢复新科室已有权限失败");
                            }
                        }
                    }

                    //新科室没有的角色权限从原科室复制
                    HashSet<int> oreignalRoleIds = new HashSet<int>(listOldRoleId);
                    // Continuing the example, {1,2} minus {2} leaves {1}, so only the
                    // old-department rows of role 1 are copied to the new department.
                    oreignalRoleIds.ExceptWith(expiredRoleIds);
                    if (oreignalRoleIds.Count > 0)
                    {
                        DataRow[] drsCopy = ds.Tables[0].Select(" DEPT_ID = '" + oldDeptId + "' AND FLAG_INVALID = 0 AND ROLE_ID IN (" + string.Join(",", oreignalRoleIds.ToArray()) + ") ");
                        ICreateSerial createSerial = ClassBuilder.GetInstance().Factory.GetDALInstance<ICreateSerial>(trans);
                        //批量取权限主键
                        decimal[] nBewSystemUserIds = createSerial.GetNBewSerials("USER_SYS_ID", oreignalRoleIds.Count());
                        List<string> listSystemNewUserId = new List<string>(expiredRoleIds.Count);
                        // Clone copies the schema without rows, so dtInsert has the same columns
                        // as the source table for BatchInsert.
                        DataTable dtInsert = ds.Tables[0].Clone();
                        for (int i = 0; i < drsCopy.Count(); i++)
                        {
                            listSystemNewUserId.Add(drsCopy[i]["USER_SYS_ID"].ToString());
                            // The source row is edited in place and then copied into dtInsert by
                            // ImportRow; the edited values also stay in ds.
                            drsCopy[i]["USER_SYS_ID"] = nBewSystemUserIds[0] + i;
                            drsCopy[i]["DEPT_ID"] = newDeptId;
                            dtInsert.ImportRow(drsCopy[i]);
                        }
                        if (dtInsert.Rows.Count != 0)
                        {
                            // A false insert result throws before the old rows are updated, and
                            // the catch rolls back trans.
                            if (!systemUserDalNew.BatchInsert(dtInsert, "COMM.COMM.USERS_SYS"))
                            {
                                throw new Exception("添加权限失败");
                            }
                        }
                    }
                    if (listSystemOldId.Count != 0)
                    {
                        // Every active old-department row, shared role or not, is passed with
                        // true. In the example, the rows for both role 1 and role 2 are included.
                        if (!systemUserDalNew.UpdateUserSys(string.Join(",", listSystemOldId.ToArray()), true))
                        {
                            throw new Exception("作废原科室权限失败");
                        }
                    }
                    // ExecuteAll runs only after all three steps have been queued without error.
                    trans.ExecuteAll();
                    sbReturnXml.Append("<IsSuccess>1</IsSuccess>");
                    sbReturnXml.Append("<ErrMsg></ErrMsg>");
                    sbReturnXml.Append("</root>");
                }
                else
                {
                    // With no rows for the user nothing was queued, but ExecuteAll is still called
                    // before the failure reply.
                    trans.ExecuteAll();
                    sbReturnXml.Append("<IsSuccess>0</IsSuccess>");
                    sbReturnXml.Append("<ErrMsg>未查询到人员信息</ErrMsg>");
                    sbReturnXml.Append("</root>");
                }
            }
            catch (Exception ex)
            {
                trans.RollbackTran();
                sbReturnXml.Append("<IsSuccess>0</IsSuccess>");
                sbReturnXml.Append("<ErrMsg>" + ex.Message + "</ErrMsg>");
                sbReturnXml.Append("</root>");
            }
            return sbReturnXml.ToString();
        }

        /// <summary>
        /// 获取第三方系统资料（名称、职称、头像、简介）
        /// </summary>
        /// <returns></returns>
        public string GetUserInfoForThirdPartSystem() 
        {
            // Builds its own HISDataObj from DataBaseInfo. This local shadows the inherited field
            // for the rest of this method.
            ZYHISModel.HISDataObj hisDataObj = new ZYHISModel.HISDataObj(DataBaseInfo.GetDataBaseNow());
            ZYHISBLLComm.UserBL userBL = new ZYHISBLLComm.UserBL(hisDataObj);
            DataSet ds = userBL.GetUserInfoForThirdPartSystem();
            List<UserInfoForThirdPartSystem> list = new List<UserInfoForThirdPartSystem>();
            UserInfoReturn userInfoReturn = new UserInfoReturn();
            // Success requires a non-null DataSet with at least one row. Otherwise isSuccess is
            // "0" and list is null, which is serialized as null.
            if (ds != null && ds.Tables[0].Rows.Count > 0)
            {
                userInfoReturn.isSuccess = "1";
                userInfoReturn.errMsg = "";
                foreach (DataRow dr in ds.Tables[0].Rows)
                {
                    UserInfoForThirdPartSystem userInfoForThirdPartSystem = new UserInfoForThirdPartSystem();
                    userInfoForThirdPartSystem.userName = dr["UESR_NAME"].ToString();
                    userInfoForThirdPartSystem.postTitleName = dr["POST_TITLE_NAME"].ToString();
                    userInfoForThirdPartSystem.userLevel = dr["LEVEL_NAME"].ToString();
                    userInfoForThirdPartSystem.userImg = dr["USER_IMAGE1"].ToString();
                    userInfoForThirdPartSystem.userIntroduction = dr["USER_INTRODUCTION"].ToString();
                    userInfoForThirdPartSystem.userSpecialty = dr["USER_SPECIALTY"].ToString();
                    userInfoForThirdPartSystem.accountsDeptId = dr["ACCOUNTS_DEPT_ID"].ToString();
                    userInfoForThirdPartSystem.accountsDeptName = dr["ACCOUNTS_DEPT_NAME"].ToString();
                    userInfoForThirdPartSystem.secondaryDeptId = dr["SECONDARY_DEPT_ID"].ToString();
                    userInfoForThirdPartSystem.secondaryDeptName = dr["SECONDARY_DEPT_NAME"].ToString();
                    userInfoForThirdPartSystem.userCode = dr["USER_CODE"].ToString();

                    list.Add(userInfoForThirdPartSystem);
                }
                userInfoReturn.list = list;
            }
            else
            {
                userInfoReturn.isSuccess = "0";
                userInfoReturn.errMsg = "获取用户信息失败！";
                userInfoReturn.list = null;
            }

            // Newtonsoft.Json writes the member names of UserInfoReturn and
            // UserInfoForThirdPartSystem as keys, such as isSuccess, errMsg and list.
            return Newtonsoft.Json.JsonConvert.SerializeObject(userInfoReturn);
        }

        /// <summary>
        /// 保存排班信息
        /// </summary>
        /// <param name="inValue">xml标准　</param>
        /// <returns></returns>
        public string SaveWatchScheduleInfo(string inValue)
        {
            // Parsing and saving are split: the first try only fills dicSystemId2DeptId and
            // listWatch, and the second try passes them to FaceOutWatchSchedule.
            string errMsg = "";
            bool isSuccess = false;
            string operater = "-1";
            DateTime createTime = new DateTime();
            string userSysId = "";
            DateTime dateBegin = new DateTime();
            DateTime dateEnd = new DateTime();
            Dictionary<string, string> dicSystemId2DeptId = new Dictionary<string, string>();
            List<OutWatchScheduleNew> listWatch = new List<OutWatchScheduleNew>();

            //构造返回字符串
            StringBuilder xmlReturn = new StringBuilder();
            xmlReturn.Append("<?xml version=\"1.0\" encoding=\"utf-8\" standalone=\"yes\" ?>");

            try
            {
                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                doc.LoadXml(inValue);
                //区分操作人员
                operater = GetXmlNodeValue(doc, "root", "Operater");
                // Creation time comes from HISDataObj.DateTimeNow, and every schedule built below
                // gets this same value.
                createTime = new ZYHISModel.HISDataObj(LocDataBaseInfo.GetDataBaseNow()).DateTimeNow;   //以后台时间为准
                //操作类型相关
                userSysId = GetXmlNodeValue(doc, "root", "UserSysIdsStr");
                dateBegin = Convert.ToDateTime(GetXmlNodeValue(doc, "root", "BeginDate"));
                dateEnd = Convert.ToDateTime(GetXmlNodeValue(doc, "root", "EndDate"));

                //以上参数数校验已经完成
                hisDataObj = new ZYHISModel.HISDataObj(LocDataBaseInfo.GetDataBaseNow());
                UserBL userBL = new UserBL(hisDataObj);
                List<SystemUser> listSystemUser = userBL.GetSystemUserByUserSysIdsStr(userSysId);
                foreach (SystemUser user in listSystemUser)
                {
                    // Dictionary.Add throws on a repeated UserSysId, which also ends in the
                    // parameter-error reply.
                    dicSystemId2DeptId.Add(user.UserSysId, user.DeptId);
                }
                //开始更新保存
                SystemUserBL systemUserBLL = new SystemUserBL(hisDataObj);

                // Each WatchSchedule node is expanded once per entry in its comma-separated
                // CycleId, and a node with an empty CycleId adds nothing. Example: CycleId "1,3"
                // yields two schedules that differ only in CycleId.
                XmlNodeList osList = doc.SelectNodes("/root/WatchSchedules/WatchSchedule");
                foreach (XmlNode item in osList)
                {
                    string cycleIdStr = "";
                    // CycleId must exist in every WatchSchedule node; a missing one throws and
                    // aborts the whole request.
                    cycleIdStr = item.SelectSingleNode("CycleId").InnerText;
                    if (cycleIdStr != "")
                    {
                        string[] cycleIds = cycleIdStr.Split(',');
                        for (int i = 0; i < cycleIds.Length; i++)
                        {
                            // Every field is re-read from the node for each cycle entry, so each
                            // copy parses the same XML again.
                            OutWatchScheduleNew ws = new OutWatchScheduleNew();
                            ws.OperateType = Convert.ToInt32(item.SelectSingleNode("OperateType").InnerText);
                            ws.UserSysId = item.SelectSingleNode("UserSysId").InnerText;
                            ws.DeptId = item.SelectSingleNode("DeptId").InnerText;
                            // WatchScheduleId is set to -1 for every record built here.
                            ws.WatchScheduleId = -1;
                            ws.RegisterClassId = Convert.ToInt32(item.SelectSingleNode("RegisterClassId").InnerText);
                            // The assignment fetched per record supplies the fallback department,
                            // the post title for the default register class and the HospitalId.
                            SystemUser suTemp = systemUserBLL.GetSystemUserById(ws.UserSysId);
                            // The fallback reads suTemp.DeptId, so this path needs the lookup to
                            // return an object.
                            if (ws.DeptId == "-1")//如果科室ID不正确，则使用默认ID
                            {
                                ws.DeptId = suTemp.DeptId;
                            }
                            if (ws.RegisterClassId == -1)//如果挂号类型不正确，则使用默认挂号类型
                            {
                                ZYHISBLLComm.DICT.PostTitleVsRegisterClassBL pvrBLL = new ZYHISBLLComm.DICT.PostTitleVsRegisterClassBL(hisDataObj);
                                try
                                {
                                    // A null suTemp passes post title 0. A failed lookup leaves
                                    // RegisterClassId at -1 instead of aborting the request.
                                    ws.RegisterClassId = pvrBLL.GetPostTitleVsRegisterClass(suTemp == null ? 0 : suTemp.PostTitleId).RegisterClassId;
                                }
                                catch (Exception)
                                {
                                    ws.RegisterClassId = -1;
                                }
                            }
                            // RoomId is optional: a missing node or non-integer text is swallowed,
                            // and RoomId keeps whatever value the object already held.
                            try
                            {
                                ws.RoomId = Convert.ToInt32(item.SelectSingleNode("RoomId").InnerText);
                            }
                            catch (Exception)
                            {
                            }
                            // RegistrationLimits and AppointmentLimits are required integers; a
                            // failure here aborts the whole request.
                            ws.RegistrationLimits = Convert.ToInt32(item.SelectSingleNode("RegistrationLimits").InnerText);
                            ws.AppointmentLimits = Convert.ToInt32(item.SelectSingleNode("AppointmentLimits").InnerText);
                            ws.AppointmentLimitsStr = "";
                            //如果存在预约限额字段，则填充值，保存后新增或修改带预约限额的排班数据
                            ws.AppointmentLimitsStrForTimeDian = "";
                            // Both limit strings start empty and stay empty when their nodes are
                            // absent, because the resulting exception is swallowed.
                            try
                            {
                                ws.AppointmentLimitsStr = item.SelectSingleNode("AppointmentLimitsStr").InnerText;
                            }
                            catch (Exception)
                            {
                            }
                            try
                            {
                                ws.AppointmentLimitsStrForTimeDian = item.SelectSingleNode("AppointmentLimitsStrForTimeDian").InnerText;
                            }
                            catch (Exception)
                            {
                            }
                            // Each split entry must parse as a decimal, so "1,,3" fails on the
                            // empty middle entry and aborts the request.
                            ws.CycleId = Convert.ToDecimal(cycleIds[i]);
                            ws.WorkDate = Convert.ToDateTime(item.SelectSingleNode("WorkDate").InnerText);
                            // DayOfWeek is the numeric .NET DayOfWeek value as text: Sunday gives
                            // "0", Monday "1" and Saturday "6".
                            ws.DayOfWeek = ((int)ws.WorkDate.DayOfWeek).ToString();
                            // HospitalId comes from the fetched assignment, not from the request.
                            ws.HospitalId = suTemp.HospitalId;
                            ws.CreateTime = createTime;
                            listWatch.Add(ws);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // A parse failure returns immediately with the exception message after a fixed
                // prefix, and nothing is saved.
                xmlReturn.Append("<root>");
                xmlReturn.Append("<isSuccess>0</isSuccess>");
                xmlReturn.Append("<errMsg>参数处理有误" + ex.Message + "</errMsg>");
                xmlReturn.Append("</root>");
                return xmlReturn.ToString();
            }

            //调用统一处理类处理错误信息
            FaceOutWatchSchedule outUserBLL = new FaceOutWatchSchedule(hisDataObj);
            try
            {
                // SaveWatchScheduleNew receives the user-to-department map, the date range and the
                // expanded list. It reports through errMsg by ref as well as through its return
                // value.
                isSuccess = outUserBLL.SaveWatchScheduleNew(dicSystemId2DeptId, dateBegin, dateEnd, listWatch, ref errMsg);
            }
            catch (Exception ex)
            {
                // An exception is appended to any text errMsg already holds, and isSuccess stays
                // false.
                errMsg += ex.Message;
            }
            xmlReturn.Append("<root>");
            if (isSuccess)
            {
                xmlReturn.Append("<isSuccess>1</isSuccess>");
            }
            else
            {
                xmlReturn.Append("<isSuccess>0</isSuccess>");
            }
            // errMsg is written on success too, so a success reply may still carry text set by the
            // save call.
            xmlReturn.Append("<errMsg>" + errMsg + "</errMsg>");
            xmlReturn.Append("</root>");
            return xmlReturn.ToString();
        }
        /// <summary>
        /// 修改用户密码
        /// </summary>
        /// <param name="inValue"></param>
        /// <returns></returns>
        public string UpdateNewPassWord(string inValue)
        {
            bool flag = false;
            StringBuilder sb = new StringBuilder();
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            try
            {
                // All six nodes are required; any missing one throws and is reported through the
                // catch.
                doc.LoadXml(inValue);
                string userid = GetXmlNodeValue(doc, "root", "userid");
                string usercode = GetXmlNodeValue(doc, "root", "usercode");
                string passwordold = GetXmlNodeValue(doc, "root", "passwordold");
                string password = GetXmlNodeValue(doc, "root", "password");
                string usertype = GetXmlNodeValue(doc, "root", "usertype");
                string usersysid = GetXmlNodeValue(doc, "root", "usersysid");

                SystemUserBL systemUserBLL = new SystemUserBL(hisDataObj);
                // Candidate accounts come from GetUserIdByUsercode, which is given usertype,
                // userid, usercode and usersysid together.
                DataSet ms = systemUserBLL.GetUserIdByUsercode(usertype, userid, usercode, usersysid);
                // Both the old and the new password are hashed with GetMD5String. The comparison
                // and the stored value use that hash text.
                string passwordold_new = StringHelper.GetMD5String(passwordold);
                string password_new = StringHelper.GetMD5String(password);
                if (ms != null && ms.Tables[0].Rows.Count > 0)
                {
                    // Every returned row must match the old password. The first mismatch throws,
                    // so later rows are not updated though earlier ones may already be. flag ends
                    // up holding the result of the last UpdatePassWord call.
                    foreach (DataRow dr in ms.Tables[0].Rows)
                    {
                        if (passwordold_new == dr["PASSWORD"].ToString())
                        {
                            flag = systemUserBLL.UpdatePassWord(dr["USER_ID"].ToString(), password_new);
                        }
                        else
                        {
                            throw new Exception("密码错误：与原密码不同");
                        }
                    }
                }
                else
                {
                    throw new Exception("未查到数据");
                }

            }
            catch (Exception ex)
            {
                // Every failure, including a wrong old password or no matching account, is logged
                // through ErrorLog.AddErrorLog before its message is returned.
                ErrorLog.AddErrorLog("GetUserIdByUsercode", ex, "SystemUserDALMSSQL");
                sb.Append("<root>");
                sb.Append("<isSuccess>0</isSuccess>");
                sb.Append("<errMsg>" + ex.Message + "</errMsg>");
                sb.Append("</root>");
                return sb.ToString();
            }

            sb.Append("<root>");
            // flag is false here only when the last UpdatePassWord returned false, which gives the
            // generic update-failed reply.
            if (flag)
            {
                sb.Append("<isSuccess>1</isSuccess>");
                sb.Append("<errMsg></errMsg>");
            }
            else
            {
                sb.Append("<isSuccess>0</isSuccess>");
                sb.Append("<errMsg>更新密码失败</errMsg>");
            }
            sb.Append("</root>");
            return sb.ToString();
        }
        /// <summary>
        /// 写入医生数据的接口
        /// </summary>
        /// <param name="inValue"></param>
        /// <returns></returns>
        public string WriteInUserInfo(string inValue)
        {
            StringBuilder sb = new StringBuilder();
            ZYHISModel.User user = new ZYHISModel.User();
            // A local HISDataObj shadows the inherited field, and UserBL below is built on this
            // instance.
            HISDataObj hisDataObj = new HISDataObj(LocDataBaseInfo.GetDataBaseNow());
            try
            {
                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                doc.LoadXml(inValue);
                user.UserCode = GetXmlNodeValue(doc, "root", "userCode");
                string userName = GetXmlNodeValue(doc, "root", "userName");
                // userFlag is true only for the text "1". The node must exist, since it is read
                // without a presence check.
                bool userFlag = GetXmlNodeValue(doc, "root", "userFlag ") == "1" ? true : false;
                user.UserName = userName;
                ZYHISBLLComm.DICT.PYUtil py = new ZYHISBLLComm.DICT.PYUtil();
                // Each dictionary entry adds its value to InputCode and its key to FullCode, in
                // enumeration order, starting from the model's initial values.
                IDictionary<string, string> dicPY = ZYHISBLLComm.DICT.PYUtil.GetCodeByChar(userName);
                foreach (var item in dicPY)
                {
                    user.InputCode += item.Value;
                    user.FullCode += item.Key;
                }
                user.Password = GetXmlNodeValue(doc, "root", "password");
                user.IsInvalid = false;
                user.UserMemo = "HRP产品同步";
                // userClassId, postTitleId and userLevel must be integer text; Convert.ToInt32
                // throws otherwise and the request fails.
                user.UserClassId = Convert.ToInt32(GetXmlNodeValue(doc, "root", "userClassId"));
                user.PostTitleId = Convert.ToInt32(GetXmlNodeValue(doc, "root", "postTitleId"));
                user.UserLevel = Convert.ToInt32(GetXmlNodeValue(doc, "root", "userLevel"));
                user.UserIdcard = GetXmlNodeValue(doc, "root", "userIdCard");
                user.Accounts_Dept_Id = "";//统计科室id
                user.Secondary_Dept_Id = "";//次要科室id
                // Picture fields get a one-byte array and text fields empty strings, so none of
                // them is null when the user is saved.
                user.BlackPic = new byte[1];//没用黑图
                user.RedPic = new byte[1];//没用红图
                user.UserTelPhone = "";
                user.UserIdcard = user.UserIdcard ?? "";
                user.Speicalty = "";
                user.Introduction = "";//简介
                user.QualificationsCode = "";//执业编码
                user.QualificationCertificate = new byte[1];//没用图

                UserBL userBLL = new UserBL(hisDataObj);
                // Matching is by UserCode only. No match inserts a new user and returns the id
                // from AddNewUserReturnUSER_ID; a match updates that user instead.
                ZYHISModel.User user1 = userBLL.GetUserFromUserCode(user.UserCode, -1);
                string userId = "";
                if (user1 == null)
                {
                    userId = userBLL.AddNewUserReturnUSER_ID(user);
                }
                else
                {
                    user.UserId = user1.UserId;
                    // For an existing user, userFlag selects the action: "1" calls InvalidUser,
                    // and any other value calls ModiUser with the request's fields. For a new user
                    // userFlag is ignored and IsInvalid stays false.
                    user.IsInvalid = userFlag;
                    if (userFlag)
                    {
                        bool flag = userBLL.InvalidUser(user);
                        if (!flag)
                        {
                            throw new Exception("作废用户失败");
                        }
                    }
                    else
                    {
                        bool flag = userBLL.ModiUser(user);
                        if (!flag)
                        {
                            throw new Exception("修改用户失败");
                        }
                    }
                    userId = user.UserId;
                }
                sb.Append("<root>");
                sb.Append("<isSuccess>1</isSuccess>");
                sb.Append("<errMsg></errMsg>");
                sb.Append("<userId>" + userId + "</userId>");
                sb.Append("</root>");
            }
            catch (Exception e)
            {
                // The error reply embeds the exception through string concatenation, so it carries
                // its full ToString text, with type name and stack trace, next to userId -1.
                ErrorLog.AddErrorLog("WriteInUserInfo", e, "User.svc");
                sb.Append("<root>");
                sb.Append("<isSuccess>0</isSuccess>");
                sb.Append("<errMsg>" + e + "</errMsg>");
                sb.Append("<userId>-1</userId>");
                sb.Append("</root>");
            }
            return sb.ToString();
        }
    }
}
