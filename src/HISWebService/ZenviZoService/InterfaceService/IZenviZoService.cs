/*
 * WCF contract of two parameterless operations; only MedicationSync returns a value.
 */
using System.ServiceModel;

namespace HISWebService.ZenviZoService
{
    [ServiceContract]
    public interface IZenviZoService
    {
        [OperationContract]
        void DoWork();
        [OperationContract]
        string MedicationSync();
    }
}
