/*
 * Links community center drugs to local drugs and keeps the two in step. Auto comparison matches
 * each center drug to a local drug by code or name, then matches each of its specs by spec name.
 * It saves a mapping for every matched spec and splits the rows into matched and unmatched tables.
 * The drug change and stock query methods then find the local side through those saved mappings.
 * The other methods pass parameters to the stock DAL, or save and delete networking item mappings
 * through one transfer.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using ZYHISBLLComm;
using ZYHISDAL.Drug;
using ZYHISDAL.DrugShare;
using ZYHISModel;
using ZYHISModel.DrugShare;
using ZYHISModel.MCU;
using ZYUtilTools;

namespace ZYHISBLLDRUG.DrugShare
{
    /// <summary>
    /// 医疗社区中心药品与本地药品：自动对照、药品信息同步、库存查询、联网目录对照
    /// </summary>
    public class CenterVsLocalDrugBL : AbstractBLL
    {
        public CenterVsLocalDrugBL(HISDataObj hisDataObj)
            : base(hisDataObj)
        {
        }

        public CenterVsLocalDrugBL(ITransfer transfer, HISDataObj hisDataObj)
            : base(transfer, hisDataObj)
        {
        }

        /// <summary>
        /// 中心药品（DRUG_ID、DRUG_CODE、DRUG_NAME）按编码或名称、其规格（DRUG_SPEC_ID、DRUG_ID、DRUG_SPEC）按规格名对本地药品：
        /// 对上的规格记入对照表；各表分出对上的（加 LOCAL_DRUG_ID / LOCAL_DRUG_SPEC_ID 列）与对不上的，errlog 为对不上的说明
        /// </summary>
        public void AutoComparisonDrugInfo(DataTable drugs, DataTable specs, ref DataTable matchData, ref DataTable matchSpecData, ref DataTable notMatchData,
            ref DataTable notMatchSpecData, ref string errlog)
        {
            ICenterVsLocalDrugDAL dal = GetDALInstance<ICenterVsLocalDrugDAL>();
            // Clone copies only the schema, so each output table starts empty with the input's
            // columns. The matched tables also get the added local id column.
            matchData = drugs.Clone();
            matchData.Columns.Add("LOCAL_DRUG_ID");
            notMatchData = drugs.Clone();
            matchSpecData = specs.Clone();
            matchSpecData.Columns.Add("LOCAL_DRUG_SPEC_ID");
            notMatchSpecData = specs.Clone();
            List<string> errors = new List<string>();
            foreach (DataRow drug in drugs.Rows)
            {
                // When several local drugs match, only the first row returned is used.
                DataTable local = dal.SelectLocalDrug(drug["DRUG_CODE"].ToString(), drug["DRUG_NAME"].ToString()).Tables[0];
                if (local.Rows.Count == 0)
                {
                    notMatchData.ImportRow(drug);
                    errors.Add("药品 " + drug["DRUG_NAME"] + " 没有对应的本地药品");
                    continue;
                }
                decimal localDrugId = Convert.ToDecimal(local.Rows[0]["DRUG_ID"]);
                matchData.ImportRow(drug);
                // ImportRow appends at the end, so the last row is the one just imported, and it
                // receives the local id.
                matchData.Rows[matchData.Rows.Count - 1]["LOCAL_DRUG_ID"] = localDrugId;
                // The spec filter is built from the center drug id without quotes, so DRUG_ID must
                // be numeric. For example, drug 12 selects the specs where DRUG_ID = 12.
                foreach (DataRow spec in specs.Select("DRUG_ID = " + drug["DRUG_ID"]))
                {
                    DataTable localSpec = dal.SelectLocalDrugSpec(localDrugId, spec["DRUG_SPEC"].ToString()).Tables[0];
                    if (localSpec.Rows.Count == 0)
                    {
                        notMatchSpecData.ImportRow(spec);
                        errors.Add("药品 " + drug["DRUG_NAME"] + " 的规格 " + spec["DRUG_SPEC"] + " 没有对应的本地规格");
                        continue;
                    }
                    // This mapping stores the center and local ids and names for one spec.
                    // ChangeDrug and the stock query later look up the local side through it.
                    dal.SaveCenterVsLocalDrug(new CenterVsLocalDrugs
                    {
                        CenterDrugSpecId = Convert.ToDecimal(spec["DRUG_SPEC_ID"]), CenterDrugId = Convert.ToDecimal(drug["DRUG_ID"]),
                        CenterDrugName = drug["DRUG_NAME"].ToString(), CenterDrugSpec = spec["DRUG_SPEC"].ToString(), LocalDrugId = localDrugId,
                        LocalDrugSpecId = Convert.ToDecimal(localSpec.Rows[0]["DRUG_SPEC_ID"]), LocalDrugSpec = localSpec.Rows[0]["DRUG_SPEC"].ToString()
                    });
                    matchSpecData.ImportRow(spec);
                    matchSpecData.Rows[matchSpecData.Rows.Count - 1]["LOCAL_DRUG_SPEC_ID"] = localSpec.Rows[0]["DRUG_SPEC_ID"];
                }
            }
            //对不上药品的规格也对不上
            foreach (DataRow spec in specs.Rows)
            {
                // Specs of unmatched drugs are never visited in the loop above, so they are added
                // here. Specs of matched drugs are already in one of the two spec tables.
                if (notMatchData.Select("DRUG_ID = " + spec["DRUG_ID"]).Length > 0)
                {
                    notMatchSpecData.ImportRow(spec);
                }
            }
            if (errors.Count > 0)
            {
                // errlog is assigned only when something failed to match, so otherwise it keeps
                // the caller's value. For example, one missing drug and one missing spec give two
                // messages joined by a full-width semicolon.
                errlog = string.Join("；", errors) + "。当前几个数据无法对照，请联系平台管理员进行对照操作！";
            }
        }

        /// <summary>
        /// 中心推送的药品信息改到对照的本地药品及规格上，返回本地药品ID与规格ID
        /// </summary>
        public object ChangeDrug(MCUDrugChangeParam param)
        {
            ICenterVsLocalDrugDAL dal = GetDALInstance<ICenterVsLocalDrugDAL>();
            CenterVsLocalDrugs vs = dal.QueryCenterDrugInfoByCenterDrugSpecId(param.DrugSpecId);
            if (vs == null)
            {
                throw new Exception("中心药品规格 " + param.DrugSpecId.ToString("G0") + " 没有对照的本地药品！");
            }
            dal.UpdateLocalDrug(vs.LocalDrugId, param.DrugName, param.InputCode, param.IsInvalid);
            dal.UpdateLocalDrugSpec(vs.LocalDrugSpecId, param.DrugSpec, param.RetailPrice, param.IsInvalid);
            // A null name or spec in the push keeps the mapped value, so only the fields that were
            // sent change. The spec text updates both the center and the local spec columns.
            vs.CenterDrugName = param.DrugName ?? vs.CenterDrugName;
            vs.CenterDrugSpec = param.DrugSpec ?? vs.CenterDrugSpec;
            vs.LocalDrugSpec = param.DrugSpec ?? vs.LocalDrugSpec;
            dal.SaveCenterVsLocalDrug(vs);
            return new { localDrugId = vs.LocalDrugId, localDrugSpecId = vs.LocalDrugSpecId };
        }

        /// <summary>
        /// 中心药品对照的本地药品在本院区各规格的库存
        /// </summary>
        public List<DrugStockSpecInfo> QueryDrugStockByCenterDrugId(decimal centerDrugId)
        {
            List<CenterVsLocalDrugs> vs = GetDALInstance<ICenterVsLocalDrugDAL>().QueryLocalDrugInfosByCenterDrugId(centerDrugId);
            if (vs.Count == 0)
            {
                throw new Exception("中心药品 " + centerDrugId.ToString("G0") + " 没有对照的本地药品！");
            }
            IDrugStockDAL stockDAL = GetDALInstance<IDrugStockDAL>();
            // Several mappings can share one local drug, for example two center specs both mapped
            // to local drug 5. The ids are therefore made distinct, each is queried once for its
            // spec stock in the session's hospital, and the results are joined into one list.
            return vs.Select(v => v.LocalDrugId).Distinct().SelectMany(id => stockDAL.SelectDrugStockSpecInfo(id, hisDataObj.HospitalId)).ToList();
        }

        /// <summary>
        /// Searches by input code within one department and returns the DAL's first table as is.
        /// </summary>
        public DataTable QueryDrugSelInfo(DrugSelInfoParam param)
        {
            return GetDALInstance<IDrugStockDAL>().SelectDrugSelInfo(param.InputCode, param.DeptId).Tables[0];
        }

        public DataTable QueryDrugStockWaringInfo(DrugStockWaringParam param)
        {
            return GetDALInstance<IDrugStockDAL>().SelectDrugStockWaringInfo(param.DeptId).Tables[0];
        }

        /// <summary>
        /// 有效期在 param.Days 天内（含已过期）尚有库存的批次
        /// </summary>
        public DataTable QueryDrugExpireDateInfo(DrugExpireDateParam param)
        {
            // The date comes from the database clock, not the client's. With today as D and Days
            // 30, the date passed is D plus 31 days at 00:00, one day past the range, so all of
            // day 30 falls before it.
            return GetDALInstance<IDrugStockDAL>().SelectDrugExpireDateInfo(param.DeptId, DataBaseInfo.GetDataBaseNow().Date.AddDays(param.Days + 1)).Tables[0];
        }

        /// <summary>
        /// 药库实际库存低于下限的药品，采购量补到下限
        /// </summary>
        public DataTable GetPurchasePlan(PurchasePlanParam param)
        {
            if (string.IsNullOrEmpty(param.DeptId))
            {
                throw new Exception("采购计划要指定药库科室！");
            }
            return GetDALInstance<IDrugStockDAL>().SelectPurchasePlan(param.DeptId).Tables[0];
        }

        /// <summary>
        /// 写入（或改写）中心联网目录项目与 HIS 项目的对照
        /// </summary>
        public void NetWorkingItemVsHisLoad(List<McuNetworingItemVsHis> items)
        {
            // The DAL works through a new transfer created here, not the one passed to the
            // constructor. ExecuteAll is called once, after every item has been handed to the DAL.
            ITransfer tran = new Transfer();
            ICenterVsLocalDrugDAL dal = GetDALInstance<ICenterVsLocalDrugDAL>(tran);
            foreach (McuNetworingItemVsHis item in items)
            {
                dal.SaveNetWorkingItemVsHis(item);
            }
            tran.ExecuteAll();
        }

        /// <summary>
        /// 解除中心联网目录项目与 HIS 项目的对照
        /// </summary>
        public void NetWorkingItemVsHisDelete(List<McuNetworingItemVsHis> items)
        {
            // Follows the same pattern as the load: one fresh transfer for the whole list,
            // executed once at the end. An empty list still calls ExecuteAll.
            ITransfer tran = new Transfer();
            ICenterVsLocalDrugDAL dal = GetDALInstance<ICenterVsLocalDrugDAL>(tran);
            foreach (McuNetworingItemVsHis item in items)
            {
                dal.DeleteNetWorkingItemVsHis(item);
            }
            tran.ExecuteAll();
        }
    }
}
