/*
 * Groups one dispensing bill header with its detail rows.
 */
using System.Collections.Generic;
using ZYHISModel;

namespace ZYHISBLLComm
{
    /// <summary>
    /// 一张发药单：主表与明细
    /// </summary>
    public class ParamDispenseBill
    {
        public DispenseMain main;

        public IList<DispenseDetail> detailList;
    }
}
