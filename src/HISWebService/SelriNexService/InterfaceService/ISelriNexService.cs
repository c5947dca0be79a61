using System.ServiceModel;

namespace HISWebService.SelriNexService
{
    /// <summary>
    /// Operations here take many positional string parameters whose names become the request
    /// element names. Renaming, reordering or removing any of them changes the message.
    /// AddScheduling returns void but is not one-way, so the caller still waits for a reply and
    /// receives faults. GetAppointment and GetAppointmentNotOwer have identical parameter lists and
    /// are told apart only by operation name. Their stat parameter is an int, so a non-numeric
    /// value faults during deserialization. AppointmentNotOwer takes sixteen parameters, all
    /// strings, so none of their values are checked by the contract.
    /// </summary>
    [ServiceContract]
    public interface ISelriNexService
    {
        ///<summary>
        /// A sample service operation
        ///</summary>
        [OperationContract]
        void DoWork();
      
        /// <summary>
        ///预约挂号
        /// </summary>
        /// <param name="department">挂号科室</param>
        /// <param name="regtype">挂号类别</param>
        /// <param name="bespDate">预约日期</param>
        /// <param name="paiBieL">挂号排班</param>
        /// <param name="patName">患者的姓名</param>
        /// <param name="patMobile">患者的电话</param>
        /// <param name="patIdType">患者身份的类型</param>
        /// <param name="patIdNO">患者身份证号</param>
        /// <param name="patIdCard">就诊卡号</param>
        /// <returns>code：预约情况 errmag 预约错误的信息</returns>
        [OperationContract]
        void AddScheduling(string jgdm, string zhlx, string zhm, string mm, string param, string yydm, string zkdm, string ysxm, string sfyy, string paramSched);

         /// <summary>
        ///非初次预约挂号
        /// </summary>
        /// <param name="department">挂号科室</param>
        /// <param name="regtype">挂号类别</param>
        /// <param name="bespDate">预约日期</param>
        /// <param name="paiBieL">挂号排班</param>
        /// <param name="patName">患者的姓名</param>
        /// <param name="patMobile">患者的电话</param>
        /// <param name="patId">患者身份的类型</param>
        /// <param name="patNo">患者身份证号</param>
        /// <param name="patCard">就诊卡号</param>
        /// <returns>Appointment 预约情况 code：预约情况 errmag 预约错误的信息</returns>
        [OperationContract]
         bool Appointment(string jgdm, string zhlx, string zhm, string mm, string param, string pbid, string paramSched);

         /// <summary>
         ///非初次预约挂号
         /// </summary>
         /// <param name="department">挂号科室</param>
         /// <param name="regtype">挂号类别</param>
         /// <param name="bespDate">预约日期</param>
         /// <param name="paiBieL">挂号排班</param>
         /// <param name="patName">患者的姓名</param>
         /// <param name="patMobile">患者的电话</param>
         /// <param name="patId">患者身份的类型</param>
         /// <param name="patNo">患者身份证号</param>
         /// <param name="patCard">就诊卡号</param>
         /// <returns>Appointment 预约情况 code：预约情况 errmag 预约错误的信息</returns>
         [OperationContract]
         bool AppointmentNotOwer(string jgdm, string zhlx, string zhm, string mm, string param, string pbid, string xm, string xb, string csrq, string klx, string kh, string zjlx, string zjhm, string lxdh, string sjhm, string paramSched);

        /// <summary>
        /// 预约挂号查询
        /// </summary>
        /// <param name="department">挂号科室</param>
        /// <param name="prodocName">预约医师</param>
        /// <param name="queryBeginDate">预约起始日期</param>
        /// <param name="queryEndDate">预约截止日期</param>
        /// <param name="queryStatus">挂号状态(0:未挂号;1:已挂号;2:全部状态)</param>
        /// <returns>预约查询记录（schid: 预约挂号id regdate: 挂号有效日期 timerage: 时段ID sessionstr regstatus: 挂号状态(0:预约未挂号,1和2:已挂号))</returns>
        [OperationContract]
        bool GetAppointment(string jgdm, string zhlx, string zhm, string mm, string param, string yydm, string bespsdt, string bespedt, int stat, string paramSched);

        /// <summary>
        /// 预约挂号查询(初次预约挂号)
        /// </summary>
        /// <param name="department">挂号科室</param>
        /// <param name="prodocName">预约医师</param>
        /// <param name="queryBeginDate">预约起始日期</param>
        /// <param name="queryEndDate">预约截止日期</param>
        /// <param name="queryStatus">挂号状态(0:未挂号;1:已挂号;2:全部状态)</param>
        /// <returns>预约查询记录（schid: 预约挂号id regdate: 挂号有效日期 timerage: 时段ID sessionstr regstatus: 挂号状态(0:预约未挂号,1和2:已挂号))</returns>
        [OperationContract]
        bool GetAppointmentNotOwer(string jgdm, string zhlx, string zhm, string mm, string param, string yydm, string bespsdt, string bespedt, int stat, string paramSched);
        }
}
