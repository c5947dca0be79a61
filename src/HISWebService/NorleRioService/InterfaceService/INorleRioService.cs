/*
 * WCF contract with DoWork and two operations, each taking one string xmlStr and returning a
 * string.
 */
using System.ServiceModel;

namespace HISWebService.NorleRioService
{
    // 注意: 使用“重构”菜单上的“重命名”命令，可以同时更改代码和配置文件中的接口名“INorleRioService”。
	[ServiceContract]
	public interface INorleRioService
	{
		[OperationContract]
		void DoWork();
		[OperationContract]
		string ExecAddBedInfos(string xmlStr);

		[OperationContract]
		string ExecSetBed(string xmlStr);
	}
}
