using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Collections.Generic;
using System.Web;
using System.ServiceModel.Activation;
using ZYHISBLLComm;
using System.Security.Cryptography.X509Certificates;
using System.Net.Security;
using System.Xml.Serialization;
using ZYHISDAL;
using ZYHISBLLMZSK;
using ZYHISBLLZYGL;
using ZYHISBLLHSZ;
using ZYHISModel;
using ZYHISBLLMZYSZ;
using ZYUtilTools;
namespace HISWebService.MedicalCommunity
{
    //医疗社区 在医疗社区上入的参数类用实体类的名称MCUIJXX
    public class McuInParam<T>
    {
        /// <summary>
        /// 数代码为区分入参类型和方法，WL_XML02_01为MCU提供-物联对接-获取药品XML数据
        /// 3.1.6.1获取药品XML数据
        /// </summary>
        public T FunParam;
        /// <summary>
        /// Defaults to an empty string, so a parameter built without a code carries "" rather than
        /// null. FunParam has no initializer and stays default(T), which is null for reference
        /// types.
        /// </summary>
        public string FunCode = "";

    }
    /// <summary>
    /// Common reply shape: IsSuc tells whether the call worked, ErrMsg explains a failure, and
    /// Result holds the payload.
    /// </summary>
    public class McuOutParam
    {
        /// <summary>
        /// Success is the default, so a result that is never marked as failed reports success even
        /// if nothing was done. Failure paths must set this to false themselves, and ErrMsg alone
        /// does not signal an error.
        /// </summary>
        public Boolean IsSuc = true;
        public string ErrMsg = "";
        /// <summary>
        /// Starts as a plain object rather than null, so Result is non-null unless something
        /// assigns null to it.
        /// </summary>
        public object Result = new object();
    }
    /// <summary>
    /// 从硬件采集系统接收的入库单明细
    /// </summary>
    public class McuInStorageDetails
    {
        public McuInStorageDetails()
        {
            // The custom list starts empty so entries can be added without a null check. Each
            // entry is a string array whose layout is not fixed by this class. Assigning null
            // through the setter, for example during deserialization, undoes this.
            CCL = new List<string[]>();
        }
        /// <summary>
        /// 药品厂家UID
        /// </summary>
        public String DId { get; set; }
        /// <summary>
        /// 通用名ID
        /// </summary>
        public String DSI { get; set; }
        /// <summary>
        /// 批号
        /// </summary>
        public String BN { get; set; }
        /// <summary>
        /// 批次
        /// </summary>
        public String PS { get; set; }
        /// <summary>
        /// 有效期
        /// </summary>
        public String ED { get; set; }
        /// <summary>
        /// 实际采购价
        /// </summary>
        public String PP { get; set; }
        /// <summary>
        /// 采购厂家ID
        /// </summary>
        public String PAI { get; set; }
        /// <summary>
        /// 产地ID
        /// </summary>
        public String FI { get; set; }
        /// <summary>
        /// 采购数量
        /// </summary>
        public String QT { get; set; }
        /// <summary>
        /// 药品UID
        /// </summary>
        public String PUI { get; set; }
        /// <summary>
        /// 批准文号
        /// </summary>
        public String AN { get; set; }
        /// <summary>
        /// 发票单号
        /// </summary>
        public String PD { get; set; }
        /// <summary>
        /// 自定义列表
        /// 你要在这里添加的字段转化成字符串数组，由第三方自己定义。字段有物联WRESTFull2005-2000转递的时候决定
        /// </summary>
        public List<string[]> CCL { get; set; }
        /// <summary>
        /// 累加价格(请求采购价通过，入库单入库的时候，服务端调用obj_GetPrice，获取销售价)
        /// 销售价格/1.17*数量，进行累加，保存到入库单总表中
        /// </summary>
        public decimal CCAPP { get; set; }
    }
    /// <summary>
    /// 从硬件采集系统接收的入库单
    /// </summary>
    public class McuInStorage
    {
        /// <summary>
        /// 入库单总表UID
        /// </summary>
        public String MainId { get; set; }
        /// <summary>
        /// 库存厂家Id
        /// </summary>
        public String FirmId { get; set; }
        /// <summary>
        /// 药品类别
        /// </summary>
        public String DrugClassId { get; set; }
        /// <summary>
        /// 科室Id
        /// </summary>
        public String DeptId { get; set; }
        /// <summary>
        /// 入库发起人
        /// </summary>
        public String ReqOperatorId { get; set; }
        /// <summary>
        /// 入库审核人二者为同一人
        /// </summary>
        public String ConfirmOperatorId { get; set; }
        /// <summary>
        /// 入库单明细列表
        /// </summary>
        public List<McuInStorageDetails> Details { get; set; }
    }
    /// <summary>
    /// 从硬件采集系统接收的入库退回明细
    /// </summary>
    public class McuBackStorageDetails
    {
        public McuBackStorageDetails()
        {
            // Same empty-list start as the inbound detail, with the same rule that a later null
            // assignment overrides it.
            CCL = new List<string[]>();
        }
        /// <summary>
        /// 药品厂家UID
        /// </summary>
        public String DId { get; set; }
        /// <summary>
        /// 通用名ID
        /// </summary>
        public String DSI { get; set; }
        /// <summary>
        /// 库存ID物联
        /// </summary>
        public String StoreId { get; set; }
        /// <summary>
        /// 实际采购价
        /// </summary>
        public String PP { get; set; }
        /// <summary>
        /// 采购数量
        /// </summary>
        public String QT { get; set; }
        /// <summary>
        /// 批准文号
        /// </summary>
        public String AN { get; set; }
        /// <summary>
        /// 自定义列表
        /// 你要在这里添加的字段转化成字符串数组，由第三方自己定义。字段有物联WRESTFull2005-2000转递的时候决定
        /// </summary>
        public List<string[]> CCL { get; set; }
    }
    /// <summary>
    /// 从硬件采集系统接收的入库退回单
    /// </summary>
    public class McuBackStorage
    {
        /// <summary>
        /// 库单总表UID
        /// </summary>
        public String MainId { get; set; }
        /// <summary>
        /// 库存厂家Id
        /// </summary>
        public String FirmId { get; set; }
        /// <summary>
        /// 科室Id
        /// </summary>
        public String DeptId { get; set; }
        /// <summary>
        /// 入库单申请人
        /// </summary>
        public String BackOperatorId { get; set; }
        /// <summary>
        /// 入库单验收人
        /// </summary>
        public String BuyerId { get; set; }
        /// <summary>
        /// 退货单明细列表
        /// </summary>
        public List<McuBackStorageDetails> Details { get; set; }
        /// <summary>
        /// 退货单验收人
        /// </summary>
        public string TallyOperatorId { get; set; }
    }

}
