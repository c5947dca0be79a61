using System.Data;
using ZYHISModel;
using ZYHISModel.DICT;

namespace ZYHISDAL.DICT
{
    /// <summary>
    /// 药品字典
    /// </summary>
    public interface IDrugDAL
    {
        /// <summary>
        /// 西药基本信息：useType =1 一般用药（全部），=2 抗菌药品；inputCode 不为空时按输入码或名称过滤
        /// </summary>
        DataSet SelectDrugInfo(string useType, string inputCode);

        /// <summary>
        /// 药品的自定义分类ID，没有时为 ""
        /// </summary>
        string SelectCustomClassificationId(decimal drugId);
    

        /// <summary>
        /// 药品价格（药品医嘱的计价ID），含规格所属药品，没有时为 null
        /// </summary>
        DrugPrice SelectDrugPriceById(decimal drugPriceId);

        /// <summary>
        /// 药品字典信息，没有时为 null
        /// </summary>
        DrugInfo SelectDrugById(decimal drugId);

        /// <summary>
        /// 规格的当前价格：chargeType 1 取药品价格，其他取规格零售价；只取与科室共享的规格，没有时为 -1
        /// </summary>
        decimal SelectNewDrugPrice(int chargeType, decimal drugSpecId, string deptId);

        /// <summary>
        /// 有效的生产厂家，code 为输入码或名称（空为全部）
        /// </summary>
        DataSet SelectFirms(string code);

        /// <summary>
        /// 产地，code 为输入码或名称（空为全部）
        /// </summary>
        DataSet SelectProducAreas(string code);

        /// <summary>
        /// 有效的药品规格（带药品编码、名称），code 为药品输入码或名称（空为全部）
        /// </summary>
        DataSet SelectDrugSpecs(string code);

        /// <summary>
        /// 药品字典类表（DRUG、DRUG_SPEC、FIRM、PRODUC_AREA）按 XML 子节点（属性名，如 DrugName）写一行，返回新行ID
        /// </summary>
        decimal InsertRecord(string table, System.Xml.XmlNode fields);

        /// <summary>
        /// 同 InsertRecord，按主键列改子节点给出的列；没有这一行时为 false
        /// </summary>
        bool UpdateRecord(string table, string keyColumn, System.Xml.XmlNode fields);
    }
}
