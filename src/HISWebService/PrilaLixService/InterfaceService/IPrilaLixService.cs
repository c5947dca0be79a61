/*
 * WCF contract with no DoWork; each operation returns a string. Many of them repeat usageClassId,
 * isLis and isPacs as strings, while patInHosId is a decimal wherever it appears. A client must
 * convert that id to decimal but send the flags as text.
 */
using System.ServiceModel;

namespace HISWebService.PrilaLixService
{
    // 注意: 使用“重构”菜单上的“重命名”命令，可以同时更改代码和配置文件中的接口名“IPrilaLixService”。
    [ServiceContract]
    public interface IPrilaLixService
    {
        /// <summary>
        /// Takes nine strings; lists such as usageIds, frequencyIds and bedIds are each packed into
        /// a single string.
        /// </summary>
        [OperationContract]
        string GetPatAndOrderInfo(string userSysId, string wardId, string usageClassId, string isLis, string isPacs, string dateTime, string usageIds, string frequencyIds, string bedIds);

        /// <summary>
        /// The inValue = "" default does not appear in WCF metadata, so generated clients still
        /// have to pass a value.
        /// </summary>
        [OperationContract]
        string GetOrderRecordInfoByPat(decimal patInHosId, string usageClassId, string isLis, string isPacs, string dateTime, string usageIds, string frequencyIds, string inValue = "");

        //新增药品停药功能
        [OperationContract]
        string ModifyOrderRecordStatus(string userSysId, string inValue);

        //优化医护处理医嘱处置的速度
        [OperationContract]
        string GetNotExecFrequencyTimes(string wardId, decimal patInHosId, string usageClassId, string isLis, string isPacs);

        [OperationContract]
        string GetNotExecOrderInfoByPatAndTime(decimal patInHosId, string usageClassId, string isLis, string isPacs, string frequencyTime);

        [OperationContract]
        string GetPatAndOrderExecRecordAllInfo(string wardId, decimal patInHosId, string dateTime, string usageClassId, string isLis, string isPacs, int orderType);

        [OperationContract]
        string CheckOrderRecordInfoByOrder(decimal orderMainId, string usageClassId, string isLis, string isPacs, string frequencyTime);

        /// <summary>
        /// Has the same parameter list as GetOrderRecordForNurseExecRate below; only the operation
        /// name tells them apart.
        /// </summary>
        [OperationContract]
        string GetOrderRecordForUnitExecRate(string wardId, string usageClassId, string isLis, string isPacs, string startDate, string endDate);

        [OperationContract]
        string GetOrderRecordForNurseExecRate(string wardId, string usageClassId, string isLis, string isPacs, string startDate, string endDate);

        [OperationContract]
        string DoReqOutHospital(string userSysId, decimal patInHosId, string wardId, string inValue);

        [OperationContract]
        string GetBedChargeInfo(string bedId);

        [OperationContract]
        string SaveOrModifyOrDelBedChargeInfo(string busiCode, string inValue);

        [OperationContract]
        string GetPatAndCaregiversLogById(string inValue);
        //更新或新增家属的接口
        [OperationContract]
        string SaveOrModifyCaregiversInfo(string inValue);


        /// <summary>
        /// The attribute applies to the method below the comment line. A comment between an
        /// attribute and its target does not change what it decorates.
        /// </summary>
        [OperationContract]
        // 根据家属ID查询家属信息
        string GetCaregiversInfoByPat(string inValue);

        [OperationContract]
        string GetCaregiversInfoByOutPat(string inValue);

    }
}
