/*
 * WCF contract of four string-returning operations, with no DoWork.
 */
using System.ServiceModel;

namespace HISWebService.OAS
{
	// 注意: 使用“重构”菜单上的“重命名”命令，可以同时更改代码和配置文件中的接口名“IOASService”。
	[ServiceContract]
	public interface IOASService
	{
		[OperationContract]
		string CreateSurgeryInform(string inValue);
		/// <summary>
		/// The status travels as a string beside the id. ChangeSurgeryStatusWithOperator instead
		/// takes everything in one inValue.
		/// </summary>
		[OperationContract]
		string ChangeSurgeryStatus(string SurgeryInformId, string Status);
		[OperationContract]
		string GetInBillRecordsByInOrderId(string InOrderIds);
        [OperationContract]
        string ChangeSurgeryStatusWithOperator(string inValue);
    }
}
