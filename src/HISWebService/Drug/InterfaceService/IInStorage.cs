using System.ServiceModel;
using ZYHISBLLComm;
using System.Data;

namespace HISWebService.Drug
{
    /// <summary>
    /// Several operations return DataTable. WCF can serialize a DataTable only when its TableName
    /// is set, and the reply then carries an embedded schema plus data. This is why non-.NET
    /// clients see these results as generic XML rather than typed records. Other operations use
    /// typed values: outClassId and status are int, and GetStockRemovalBillMainInfo takes a decimal
    /// id. A value that does not parse for these types produces a fault before the method runs. Id
    /// lists such as inStorageIds travel as one '|'-separated string; for example, two ids are sent
    /// as "a|b". AddDrugDictionary, AddDrugDictionaryReSpec, AddDrugDictionaryReCIS and
    /// UpdateDrugDictionary share the same parameter list and are told apart only by operation
    /// name. ReduceParamInPharmacyInventoryForLis takes paramXml alone, with no user or department
    /// parameter on the wire.
    /// </summary>
    [ServiceContract]
    public interface IInStorage
    {
        ///<summary>
        /// A sample service operation
        ///</summary>
        [OperationContract]
        void DoWork();
        /// <summary>
        /// 创建单据
        /// </summary>
        /// <param name="strXml"></param>
        /// <returns></returns>
        [OperationContract]
        string AddNewDrug(string strMain, string strDetail, string UserSysId);
        /// <summary>
        /// 获取生产厂家列表
        /// </summary>
        /// <param name="code"></param>
        /// <returns></returns>
        [OperationContract]
        DataTable getFirmsByCode(string code);
        /// <summary>
        /// 获取产地列表
        /// </summary>
        /// <param name="code"></param>
        /// <returns></returns>
    [OperationContract]
    DataTable getProducAreasByCode(string code);
        /// <summary>
        /// 获取药品列表
        /// </summary>
        /// <param name="code"></param>
        /// <returns></returns>
        [OperationContract]
        DataTable getDrugsInStoragByCode(string code);
        /// <summary>
        /// 获取函膳员列表
        /// </summary>
        /// <param name="code"></param>
        /// <returns></returns>
        [OperationContract]
        DataTable getUsersCode(string code, string HospitalId);

        /// <summary>
        /// 根据药品及保存人列表进行查询库存数据
        /// </summary>
        /// <param name="paramXml"></param>
        /// <returns></returns>
        [OperationContract]
        string getInventory(string paramXml);
       /// <summary>
       /// 根据保存的入库单进行记账和汇总
       /// </summary>
       /// <param name="inStorageIds">退药Id列表（|相隔）</param>
       /// <param name="userSysId">操作员</param>
       /// <param name="outClassId">医嘱分类</param>
       /// <param name="deptId">执行科室</param>
       /// <returns></returns>
        [OperationContract]
        string TallyInStorageToDrugStore(string inStorageIds, string userSysId, int outClassId, string deptId);
        /// <summary>
        /// 新建药品字典
        /// </summary>
        /// <param name="paramXml"></param>
        /// <returns></returns>
        [OperationContract]
        string AddDrugDictionary(string paramXml, string userSysId);

        /// <summary>
        /// 新建药品规格字典
        /// </summary>
        /// <param name="paramXml"></param>
        /// <returns></returns>
        [OperationContract]
        string AddDrugDictionaryReSpec(string paramXml, string userSysId);

         /// <summary>
        /// 新建药品字典
        /// </summary>
        /// <param name="paramXml"></param>
        /// <returns></returns>
        [OperationContract]
        string AddDrugDictionaryReCIS(string paramXml, string userSysId);

        /// <summary>
        /// 更新药品字典
        /// </summary>
        /// <param name="paramXml"></param>
        /// <returns></returns>
        [OperationContract]
        string UpdateDrugDictionary(string paramXml, string userSysId);
        /// <summary>
        /// 新增或修改生产厂家记录
        /// </summary>
        /// <param name="paramXml"></param>
        /// <returns></returns>
        [OperationContract]
        string AddNewFirms(string paramXml,string pagetype,string userSysId);

        /// <summary>
        /// 新增或修改产地记录
        /// </summary>
        /// <param name="paramXml"></param>
        /// <returns></returns>
        [OperationContract]
        string AddNewProducts(string paramXml,string pagetype, string userSysId);

        /// <summary>
        /// 模拟入库自用药房库存
        /// </summary>
        /// <param name="paramXml"></param>
        /// <returns></returns>
        [OperationContract]
        string AddParamInPharmacyInventory(string paramXml, string userSysId, string deptId);
        /// <summary>
        /// 模拟出库自用药房库存
        /// </summary>
        /// <param name="paramXml"></param>
        /// <returns></returns>
        [OperationContract]
        string ReduceParamInPharmacyInventory(string paramXml, string userSysId, string deptId);
        /// <summary>
        /// 模拟出库自用药房库存(该方法是不减药剂部库存，和不获取deptId，给Lis项目使用的)
        /// </summary>
        /// <param name="paramXml"></param>
        /// <returns></returns>
        [OperationContract]
        string ReduceParamInPharmacyInventoryForLis(string paramXml);
        /// <summary>
        /// 保存一张新的出库单
        /// </summary>
        /// <param name="strMain">生成出库单主表字符串</param>
        /// <param name="strDetail">生成出库单明细表字符串</param>
        /// <param name="userSysId"></param>
        /// <returnsint32型id号></returns>
        [OperationContract]
        string AddOutStorgeBill(string strMain, string strDetail, string userSysId);
        /// <summary>
        /// 记账单据出库
        /// </summary>
        /// <param name="strOutMainIds"></param>
        /// <param name="userSysId"></param>
        /// <returns></returns>
        /// 
        [OperationContract]
        string BillTally(string strOutMainIds, string userSysId);

        /// <summary>
        /// 2.查询用户科室字典
        /// </summary>
        /// <param name="drugspecidsquantys"></param>
        /// <returns></returns>
        [OperationContract]
        string GetCloundPharmacyDepts(string drugspecidsquantys);

        /// <summary>
        /// 新建存量药品字典
        /// </summary>
        /// <param name="paramXml"></param>
        /// <returns></returns>
        [OperationContract]
        string AddDrugDictionaryBatch(string userSysId);
        /// <summary>
        /// 调价
        /// </summary>
        /// <param name="paramXml"></param>
        /// <param name="userSysId"></param>
        /// <returns></returns>
        [OperationContract]
        string AdjustPharmacyDrugPrice(string paramXml, string userSysId, string deptId);

        /// <summary>
        /// 审核单据
        /// </summary>
        /// <param name="id">单据id</param>
        /// <param name="status">2:审核通过1:拒绝</param>
        /// <param name="userSysId"></param>
        /// <returns></returns>
        [OperationContract]
        string BillAudit(string id, int status, string userSysId);

        /// <summary>
        ///  取代：出库单主表信息(库存移出)
        /// </summary>
        /// <param name="id">出库单Id</param>
        /// <returns></returns>
        [OperationContract]
        string GetStockRemovalBillMainInfo(decimal id);

        /// <summary>
        ///  执行院外药品退库及退费操作
        /// </summary>
        /// <param name="xml">入参</param>
        /// <param name="flag">药剂科标记(为0时为药剂科，为1时为药库科时使用库存退库 利用xml传入标记亦可 不过需要自己修改DrugStockinfoOutside)</param>
        /// <param name="userSysId">操作员id</param>
        /// <returns></returns>
        [OperationContract]
        string DrugStockinfoOutside(string xml,string flag,string userSysId);
    }
}
