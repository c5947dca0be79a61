/*
 * Turns drip speeds into text and back. GetAllSpeedUnit builds a map from unit name to factor out
 * of the DAL's first table. GetUnitBySpeedText matches a text's ending against those names, and
 * GetSpeedText joins a speed, an optional upper bound and a unit.
 */
using System;
using System.Collections.Generic;
using System.Data;
using ZYHISDAL.DICT;
using ZYHISModel;

namespace ZYHISBLLComm.DICT
{
    /// <summary>
    /// 滴速单位
    /// </summary>
    public class SpeedUnitBL : AbstractBLL
    {
        public SpeedUnitBL(HISDataObj hisDataObj)
            : base(hisDataObj)
        {
        }

        /// <summary>
        /// 全部滴速单位：名称 → 换算值
        /// </summary>
        public Dictionary<string, decimal> GetAllSpeedUnit()
        {
            Dictionary<string, decimal> units = new Dictionary<string, decimal>();
            foreach (DataRow row in GetDALInstance<ISpeedUnitDAL>().SelectSpeedUnits().Tables[0].Rows)
            {
                // A unit name that appears twice keeps the value of the later row, because the
                // indexer overwrites.
                units[row["SPEED_UNIT_NAME"].ToString()] = Convert.ToDecimal(row["PARAM_VALUE"]);
            }
            return units;
        }

        /// <summary>
        /// 滴速文本（如 “40滴/分”）所用的单位，没有时为 ""
        /// </summary>
        public string GetUnitBySpeedText(string speedText)
        {
            // The unit table is reloaded on every call. The first name, in the map's enumeration
            // order, that the text ends with is returned, and speedText must not be null.
            foreach (string unit in GetAllSpeedUnit().Keys)
            {
                if (speedText.EndsWith(unit))
                {
                    return unit;
                }
            }
            return "";
        }
    

        /// <summary>
        /// 滴速文本：有上限时为 “下限-上限 单位”，否则为 “下限 单位”
        /// </summary>
        public string GetSpeedText(string speed, string speedMax, string unit)
        {
            // For example, ("40", "60", "滴/分") gives "40-60 滴/分", while a speedMax of "" or "-1"
            // gives "40 滴/分".
            return speed + (string.IsNullOrEmpty(speedMax) || speedMax == "-1" ? "" : "-" + speedMax) + " " + unit;
        }
    }
}
