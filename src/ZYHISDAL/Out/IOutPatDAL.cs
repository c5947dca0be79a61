using System.Data;
using ZYHISModel;

namespace ZYHISDAL.Out
{
    /// <summary>
    /// 门诊患者
    /// </summary>
    public interface IOutPatDAL
    {
        HISDataObj HisDataObj { get; set; }

        /// <summary>
        /// 按ID取患者（flagInvalid：0 只取有效），没有时为 null
        /// </summary>
        OutPAT SelectOutPat(decimal outPatId, int flagInvalid);

        /// <summary>
        /// 按ID取患者（含已作废的），没有时为 null
        /// </summary>
        OutPAT SelectOutPatByOPID(decimal outPatId);

        /// <summary>
        /// 按身份证号取最近建档的有效患者ID，没有时为 -1
        /// </summary>
        decimal SelectOutPatIdByIDCard(string idCardNo);

        /// <summary>
        /// 按卡号、卡类型取有效卡的患者，没有时为 null
        /// </summary>
        OutPAT SelectOutPatByOPCode(string outPatCode, int cardType);

        bool InsertOutPat(OutPAT outPat);

        bool UpdateOutPat(OutPAT outPat);

        /// <summary>
        /// 查患者及其卡、账户：卡号、姓名、电话、费别、身份证、只要正常卡("1")、只要有效患者("1")、院区、卡类型、输入码、页号、每页行数、卡号姓名是否精确匹配；空值或不大于 0 的条件不用
        /// </summary>
        DataSet SelectOutPatDs(string outPatCode, string patName, string telphone, int chargeClassId, string idCardNo, string onlyNormalCard,
            string onlyValidPat, string hospitalId, int cardType, string inputCode, int pageIndex, int pageSize, bool exactMatch);

        /// <summary>
        /// 贫困人口登记（DEFAULT_PAT_TYPE …）
        /// </summary>
        DataSet SelectPoorPeopleInfo(string idCardNo);

        bool InsertOutPatRelation(OutPatRelation relation);

        /// <summary>
        /// 就诊类别 medicalTypeId 的个数
        /// </summary>
        int IsHaveMedicalTyid(string medicalTypeId);

        /// <summary>
        /// 患者当前的就诊类别
        /// </summary>
        string GetpatofMedicalTypeId(decimal outPatId);

        bool UpdateMedicalTypeId(decimal outPatId, string medicalTypeId);

        /// <summary>
        /// 记患者修改日志：修改后的患者、操作员、修改类型（2 就诊类别）
        /// </summary>
        bool InsertOutPatChangeLogForUpdateMedicaltypeid(OutPAT outPat, string userSysId, int changeType);

        /// <summary>
        /// 记自助接口调用日志：入参、出参、操作员、方法名、说明
        /// </summary>
        bool InsertSelfServicelog(string inValue, string outValue, string userSysId, string methodName, string memo);

        /// <summary>
        /// 有效门诊患者的入院所需信息（列名同属性名：OutPatName、Sex、SexName、Birthdate 为 yyyy-MM-dd HH:mm:ss …），0 或 1 行
        /// </summary>
        DataTable SelectOutPatByOutPatIdNew(decimal outPatId);

        /// <summary>
        /// 身份证号对应的有效患者（带卡、账户与各字典名称），按建档时间倒序
        /// </summary>
        DataSet SelectOutPatInfoByCardId(string idCardNo);

        /// <summary>
        /// 写入急诊绿色通道患者
        /// </summary>
        bool InsertEmergencyCentral(ZYHISModel.OUT.GreenChannelCenter greenChannelCenter);

        /// <summary>
        /// 改患者的急诊绿色通道记录（挂号、状态、时间、备用与扩展字段、结算标志，记修改人与修改时间）；没有该患者的记录时为 false
        /// </summary>
        bool UpdateEmergencyCentral(ZYHISModel.OUT.GreenChannelCenter greenChannelCenter);
    

        /// <summary>
        /// 门诊患者连同其费别的级别（LEVEL）
        /// </summary>
        DataSet SelectOutPatWithChargeClassLevel(decimal outPatId);
    }
}
