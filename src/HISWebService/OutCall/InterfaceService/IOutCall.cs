/*
 * WCF contract whose operations, apart from DoWork, return strings. The queue operations take a
 * single InValue, while OutCallPlay and CheckOutPatIsVip pass their ids as separate string
 * arguments.
 */
using System.ServiceModel;

namespace HISWebService.OutCall
{
    [ServiceContract]
    public interface IOutCall
    {
        [OperationContract]
        void DoWork();
        [OperationContract]
        string PatCutInQueueForMz(string InValue);

        [OperationContract]
        string ModifyMzQueueForInvalid(string InValue);

        [OperationContract]
        string OutCallPlay(string RoomId, string OutPatId, string RegisterId, string UserSysId, string InValue);

        [OperationContract]
        string CheckOutPatIsVip(string BusiCode, string OutPatId, string InvoiceDetailId, string InValue);
    }
}
