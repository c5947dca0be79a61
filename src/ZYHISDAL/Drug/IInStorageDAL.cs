/*
 * Data access contract for stock-in orders, made of a main row and detail rows that are both keyed
 * by IN_STORAGE_ID. Inserts return a decimal, and reads return the main row or its details. Tally
 * and audit are separate updates on the main row, each with its own operator and time. A detail
 * can also be found by the ID of its outside source.
 */
using System;
using System.Collections.Generic;
using ZYHISModel;

namespace ZYHISDAL.Drug
{
    /// <summary>
    /// 入库单（IN_STORAGE_MAIN、IN_STORAGE_DETAIL）
    /// </summary>
    public interface IInStorageDAL
    {
        decimal InsertInStorageMain(InStorageMain main);

        decimal InsertInStorageDetail(InStorageDetail detail);

        /// <summary>
        /// 没有时为 null
        /// </summary>
        InStorageMain SelectInStorageMain(decimal inStorageId);

        IList<InStorageDetail> SelectInStorageDetail(decimal inStorageId);

        bool UpdateInStorageTally(decimal inStorageId, string tallyOperatorId, DateTime tallyTime);

        bool UpdateInStorageAudit(decimal inStorageId, int auditStatus, string auditorId, DateTime auditTime);

        /// <summary>
        /// 外来明细ID对应的入库明细（带药品规格的每包装数量），没有时为 null
        /// </summary>
        InStorageDetail GetInStorageDeatilByDataSourceId(string dataSourceId);
    }
}
