using System;
using ZYHISBLLComm.DICT;
using ZYHISDAL.DICT;
using ZYHISModel;
using ZYUtilTools;

namespace ZYHISBLLComm
{
    /// <summary>
    /// 字典业务：按名称取字典ID，没有时新加
    /// </summary>
    public class DictBL : AbstractBLL
    {
        public DictBL(HISDataObj hisDataObj)
            : base(hisDataObj)
        {
        }

        public DictBL(ITransfer transfer, HISDataObj hisDataObj)
            : base(transfer, hisDataObj)
        {
        }

        /// <summary>
        /// dictType 为调用方要用的字典类别，各方法自有其字典表
        /// </summary>
        public DictBL(HisDictType dictType, ITransfer transfer, HISDataObj hisDataObj)
            : base(transfer, hisDataObj)
        {
        }

        /// <summary>
        /// 地址ID（没有此地址时新加）
        /// </summary>
        public decimal AddAddress(string addressName)
        {
            return AddDictName("ADDRESS", addressName);
        }

        /// <summary>
        /// 籍贯ID（没有时新加）
        /// </summary>
        public decimal AddNativePlace(string nativePlaceName)
        {
            return AddDictName("NATIVE_PLACE", nativePlaceName);
        }

        /// <summary>
        /// 单位ID（没有时新加，类别 0）
        /// </summary>
        public decimal AddCompany(string companyName)
        {
            return AddCompany(companyName, 0);
        }

        /// <summary>
        /// 单位ID（没有时按类别 companyType 新加，输入码取拼音首字母）
        /// </summary>
        public decimal AddCompany(string companyName, int companyType)
        {
            ICompanyDAL dal = GetDALInstance<ICompanyDAL>();
            decimal id = dal.SelectCompanyIdByName(companyName);
            return id != decimal.MinusOne ? id : dal.InsertCompany(companyName, PYUtil.GetCodeByString(companyName)[1], companyType);
        }

        /// <summary>
        /// 民族ID，没有此民族时为 -1
        /// </summary>
        public int GetNationIdByName(string nationName)
        {
            return Convert.ToInt32(GetDALInstance<IDictListDAL>().SelectDictIdByName("NATION", nationName));
        }

        private decimal AddDictName(string table, string name)
        {
            IDictListDAL dal = GetDALInstance<IDictListDAL>();
            decimal id = dal.SelectDictIdByName(table, name);
            return id != decimal.MinusOne ? id : dal.InsertDictName(table, name);
        }
    }
}
