// 别处 using 行所指、却不含任何类型的命名空间
namespace ZYHISBLL
{
}

namespace ZYCommon
{
}

namespace ZYHISBLLComm.A_V4_HISService
{
}

namespace ZYHISBLLComm.In
{
}

namespace ZYHISBLLZYGL
{
}

namespace ZYHISBLLDRUG
{
}

namespace ZYHISBLLHSZ
{
}

namespace ZYHISBLLZYGL.Out
{
}

namespace ZYHISBLLHSZ.Dict
{
}

namespace ZYHISBLLComm.Order
{
}

namespace ZYHISBLLComm.INTERFACE
{
}

namespace ZYHISBLLComm.Registers
{
}

namespace ZYHISBLLComm.InPatManage
{
}

namespace ZYHISBLLComm.FaceNetWorking.ServiceBLL
{
}

namespace ZYHISBLLComm.Patient
{
}

namespace ZYHISDAL.Lis
{
}

namespace ZYHISDAL.MZYS
{
}

namespace ZYHISDAL.OUTPatients
{
}

namespace ZYHISModel.Dict
{
}

namespace ZYHISModel.InPatient
{
}

namespace ZYHISModel.Lab
{
}

namespace ZYHISModel.Oper
{
}

namespace ZYHISModel.Pharmacy
{
}

namespace ZYHISModel.Pla
{
}

namespace ZYHISModel.Order
{
}

namespace ZYHISModel.InHos.ZYInHosVO
{
}

namespace ZYHISModel.Diagnose
{
}

namespace ZYHISModel.ZYLogEntity
{
}

namespace ZYHISBLLComm.Ris
{
}

namespace ZYHISBLLComm.Reg
{
}

namespace ZYHISBLLComm.Lis
{
}

namespace ZYHISBLLComm.OP
{
}

namespace ZYHISBLLComm.Card
{
}

namespace ZYHISBLLZYGL.REP
{
}

namespace ZYHISBLLZYGL.DAL
{
}

namespace ZYHISBLLAdmin.Ent
{
}

namespace ZYHISBLLAdmin.DICT
{
}

namespace ZYHISBLLMZSK.REFINV
{
}

namespace ZYHISBLLZYGL.InHos
{
}

namespace ZYHISBLLZYGL.Exchange
{
}

namespace ZYHISBLLZYGL.Nursing
{
}

namespace ZYHISBLLZYGL.HealthMedical
{
}

namespace ZYHISBLLDRUG.OutDrug
{
}

namespace ZYHISBLLMZYSZ.InHos.Card
{
}

namespace ZYHISBLLMZYSZ.DICT
{
}

namespace ZYHISBLLMZYSZ.DCT
{
}

namespace RestSharp.Extensions.MonoHttp
{
}

namespace ZYHISBLLComm.Message
{
}

namespace ZYHISBLLComm.OUT
{
}

namespace ZYHISBLLComm.OUT.QMSBLL
{
}

namespace ZYHISBLLComm.ZYSketch.ZYSketchBLL
{
}

namespace ZYHISModel.OUT.QMS
{
}

namespace HISWebService.Common
{
}

namespace ZYHISBLLComm.Admin
{
}

namespace ZYHISBLLComm.Common
{
}

namespace ZYHISBLLComm.COMM
{
}

namespace ZYHISBLLComm.Delegate
{
}

namespace ZYHISBLLComm.GOVAPPROVED
{
}

namespace ZYHISBLLComm.Hcsq
{
}

namespace ZYHISBLLComm.MainPatient
{
}

namespace ZYHISBLLComm.MakeSerial
{
}

namespace ZYHISBLLComm.OptManage
{
}

namespace ZYHISBLLComm.Pa
{
}

namespace ZYHISBLLComm.Re
{
}

namespace ZYHISBLLComm.SignOrder
{
}

namespace ZYHISBLLComm.SystemConfig
{
}

namespace ZYHISBLLComm.Triage
{
}

namespace ZYHISDAL.Admin
{
}

namespace ZYHISDAL.ADMIN
{
}

namespace ZYHISDAL.Common
{
}

namespace ZYHISDAL.DAL.COMM.BASE
{
}

namespace ZYHISDAL.DAL.Rkm
{
}

namespace ZYHISDAL.DAL.TSJ
{
}

namespace ZYHISDAL.Diagnose
{
}

namespace ZYHISDAL.Hcsq
{
}

namespace ZYHISDAL.IO
{
}

namespace ZYHISDAL.Inpatient.ChargeInfo
{
}

namespace ZYHISDAL.Insurance
{
}

namespace ZYHISDAL.Login.Comm
{
}

namespace ZYHISDAL.MakeSerial
{
}

namespace ZYHISDAL.Triage
{
}

namespace ZYHISModel.Admin
{
}

namespace ZYHISModel.Context
{
}

namespace ZYHISModel.Hospitalization
{
}

namespace ZYHISModel.IO
{
}

namespace ZYHISModel.Portal
{
}

namespace ZYHISModel.SignOrder
{
}

namespace ZYHISModel.ViewModel
{
}

namespace ZYUtilTools.Encrypt
{
}

namespace ZYHISModel.ColdChain
{
}

namespace ZYHISBLLComm.DICT.ChargeType
{
}

namespace ZYHISRemote
{
}

namespace ZYHISModel.ZyCharge
{
}

namespace ZYHISBLLComm.ZYQFGL
{
}

namespace HISWebService.ServerNewOrder.ServerNewOrder
{
}

namespace ZYHISBLLComm.Report
{
}

namespace ZYHISModel.Reg
{
}

namespace ZYHISModel.Mzsk
{
}

namespace ZYHISDAL.MZBL
{
}

namespace ZYHISModel.InsuranceApply
{
}

namespace HISWebService.IHISWebService
{
}

namespace HISWebService.IDataRegulation
{
}

namespace HISWebService.DataRegulation
{
}

namespace ZYHISDAL.GHJZGL
{
}

namespace ZYHISBLLDRUG.BillDispenseDrug
{
}

namespace ZYHISModel.AdviceRecord
{
}

namespace ZYUtilTools.Srl
{
}

namespace ZYHISModel.Base
{
}

namespace ZYHISBLLMZSK.Charge.Drug
{
}

namespace ZYHISModel.InPat
{
}

namespace ZYHISModel.InPat.Basic.InPatTransfer
{
}

namespace ZYHISBLLComm.UploadCharge
{
}

namespace ZYHISDAL.RIS
{
}

namespace ZYHISModel.Pivas
{
}

namespace ZYHISDAL.Pivas
{
}


namespace ZYHISDAL.ODI
{
}

namespace ZYHISModel.MZForPrint
{
}

namespace ZYHISDAL.InPat
{
}

namespace ZYHISModel.Charge.HisRechargeForJKReport
{
}

namespace ZYHISModel.HDM.Charge
{
}

namespace ZYHISDAL.HDM.Charge
{
}

namespace ZYHISModel.Order.Drug
{
}

namespace ZYHISBLLComm.Bill
{
}

namespace ZYHISModel.MainPage
{
}

namespace OBLALINMisFactory
{
}

namespace ZYHISBLLComm.HisUtitlity
{
}

namespace ZYHISBLLComm.HisBaseBusinessInterface
{
}

namespace ZYHISBAINTERFACE
{
}

namespace ZYHISBLLComm.PACSWebServiceSoapClient
{
}

namespace ZYHISModel.CardPayment
{
}

namespace ZYHISDAL.HSZ
{
}

namespace ZYHISDAL.EMR
{
}

namespace ZYHISDAL.Interface
{
}

namespace ZYHISModel.Interface
{
}

namespace ZYHISBLLComm.Interface
{
}

namespace ZYHISBLLZYGL.OutHosFeeConfirm
{
}

namespace ZYHISModel.OutHosFeeConfirm
{
}

namespace ZYHISModel.OutHosRemind
{
}

namespace ZYHISModel.PatXTForLab
{
}

namespace ZYUtilTools.FTP
{
}

namespace HISWebService.MZKS
{
}

namespace ZYHISBLLBilling
{
}

namespace ZYHISBLLBilling.Inpatient
{
}

namespace ZYHISOutDTO
{
}

namespace ZYHISWebUtilTools
{
}

namespace ZYBLLSSFW
{
}

namespace ZYBLLSSFW.ZYHISBLLComm
{
}

namespace ZYBLLSSFWDALMZYS
{
}

namespace ZYHISModel.Interface.FinFactory
{
}
