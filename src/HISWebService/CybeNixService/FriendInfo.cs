using System.ServiceModel;
using ZYUtilTools;
using ZYHISBLLComm;
using ZYHISBLLMZJH;
using ZYHISBLLZYGL;
using ZYHISModel;
using ZYHISBLLAdmin.COMM;

namespace HISWebService.CybeNixService
{
    #region 查询患者信息
    /// <summary>
    /// 查询患者基本信息请求参数
    /// </summary>
    public class patQueryInfo
    {
        /// <summary>
        /// 门诊号ID
        /// </summary>
        public string cardNo = "";
        /// <summary>
        /// 身份证类别
        /// </summary>
        public string cardType = "";
        /// <summary>
        /// 身份证号
        /// </summary>
        public string idCardNo = "";
    }

    /// <summary>
    /// 查询患者基本信息返回结果
    /// </summary>
    public class patQueryResult
    {
        /// <summary>
        /// 成功标志 0成功1失败
        /// </summary>
        public string isSuccess = "0";
        /// <summary>
        /// HIS门诊号ID
        /// </summary>
        public string outPatId = "";
        /// <summary>
        /// 出错信息
        /// </summary>
        public string errMsg = "";
    }



    #endregion

    #region 创建患者基本信息
    /// <summary>
    /// 创建患者基本信息返回结果
    /// </summary>
    public class patCreateResult
    {
        /// <summary>
        /// 成功标志 0成功1失败
        /// </summary>
        public string isSuccess = "0";
        /// <summary>
        /// HIS门诊号ID
        /// </summary>
        public string outPatId = "";
        /// <summary>
        /// 出错信息
        /// </summary>
        public string errMsg = "";
        /// <summary>
        /// HIS门诊卡号
        /// </summary>
        public string outCardNo = "";
        /// <summary>
        /// HIS卡ID
        /// </summary>
        public string outCardId = "";
    }


    /// <summary>
    /// Request type for creating a patient and for back-filling an existing one. Per the field
    /// notes, userSysId, outPatId, cardNo and cardType stay empty on create and must be sent on
    /// back-fill. Nothing in this type checks either case. Every field starts as an empty string,
    /// so a normally constructed instance has no null strings. sex ("1"/"2") and birthDate
    /// (YYYY-MM-DD) are kept as plain strings and are not parsed here.
    /// </summary>
    public class patCreateInfo
    {
        /// <summary>
        /// 创建操作不填，返填操作必须传
        /// </summary>
        public string userSysId = "";
        /// <summary>
        /// 创建操作不填，返填操作必须传
        /// </summary>
        public string outPatId = "";
        /// <summary>
        /// 创建操作不填，返填操作必须传
        /// </summary>
        public string cardNo = "";
        /// <summary>
        /// 创建操作不填，返填操作必须传
        /// </summary>
        public string cardType = "";
        /// <summary>
        /// 患者分区 创建操作不填
        /// </summary>
        public string town = "";
        /// <summary>
        /// 患者姓名 必填
        /// </summary>
        public string patName = "";
        /// <summary>
        /// 性别 1男2女 必要
        /// </summary>
        public string sex = "";
        /// <summary>
        /// 出生日期 YYYY-MM-DD 必要
        /// </summary>
        public string birthDate = "";
        /// <summary>
        /// 常住地址 不必要
        /// </summary>
        public string address = "";
        /// <summary>
        /// 常住城市 创建操作不填
        /// </summary>
        public string city = "";
        /// <summary>
        /// 身份证号 不必要
        /// </summary>
        public string idCardNo = "";
        /// <summary>
        /// 工作单位 不必要
        /// </summary>
        public string company = "";
        /// <summary>
        /// 联系电话 不必要
        /// </summary>
        public string telphone = "";
        /// <summary>
        /// 邮政编码 不必要
        /// </summary>
        public string postCode = "";
        /// <summary>
        /// 费别代码 不必要
        /// </summary>
        public string chargeClassId = "";
        /// <summary>
        /// 联系人
        /// </summary>
        public string patContacts = "";
        /// <summary>
        /// 民族ID(参照HIS民族字典表)
        /// </summary>
        public string nationId = "";
        /// <summary>
        /// 患者籍贯、省、市
        /// </summary>
        public string nativePlace = "";
        /// <summary>
        /// Like nativePlace above, these are free-text strings defaulting to empty. This type does
        /// not validate them or check that they agree with one another.
        /// </summary>
        public string province = "";
        public string country = "";
    }

    #endregion





    /// <summary>
    /// 住院申请信息
    /// </summary>
    public class ApplyInHosInfo
    {
        /// <summary>
        /// HIS门诊号ID
        /// </summary>
        public string outPatId = "";
        /// <summary>
        /// 患者姓名
        /// </summary>
        public string patientName = "";
        /// <summary>
        /// 性别
        /// </summary>
        public string sex = "";
        /// <summary>
        /// 年龄
        /// </summary>
        public string age = "";
        /// <summary>
        /// 年龄单位
        /// </summary>
        public string ageUnit = "";
        /// <summary>
        /// 腾讯云医生科室代码
        /// </summary>
        public string mz_DEPT_ID = "";
        /// <summary>
        /// 身份证号
        /// </summary>
        public string ic_CARD_NO = "";
        /// <summary>
        /// 电话
        /// </summary>
        public string out_PHONE_NO = "";
        /// <summary>
        /// 住址
        /// </summary>
        public string address = "";
        /// <summary>
        /// 联系人
        /// </summary>
        public string othersContacts = "";
        /// <summary>
        /// 诊断代码
        /// </summary>
        public string diagnoSis_Id = "";
        /// <summary>
        /// 病情
        /// </summary>
        public string condition = "";
        /// <summary>
        /// 住院科室
        /// </summary>
        public string zy_Dept_Id = "";
        /// <summary>
        /// 预缴金额
        /// </summary>
        public string prepay_Amount = "";
        /// <summary>
        /// 申请医生工号
        /// </summary>
        public string apply_Doc_Id = "";
        /// <summary>
        /// 职业
        /// </summary>
        public string profession = "";
        /// <summary>
        /// 职务
        /// </summary>
        public string station = "";
        /// <summary>
        /// 付款方式
        /// </summary>
        public string cashType = "";
        /// <summary>
        /// 备注
        /// </summary>
        public string memo = "";
    }

    /// <summary>
    /// isSuccess starts as an empty string here, while patQueryResult and patCreateResult start it
    /// at "0" (success). A result returned without setting it carries neither "0" nor "1", so
    /// whoever fills it must always set the flag explicitly.
    /// </summary>
    public class ApplyInHosResult
    {
        /// <summary>
        /// 成功标志
        /// </summary>
        public string isSuccess = "";
        public string admissionCardId = "";
        public string errMsg = "";
    }




}
