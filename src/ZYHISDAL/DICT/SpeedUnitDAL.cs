/*
 * Lists drip-speed unit names and their parameter values, with the longest names first.
 */
using System.Data;
using ZYUtilTools;

namespace ZYHISDAL.DICT
{
    public class SpeedUnitDAL : AbstractDAL, ISpeedUnitDAL
    {
        public SpeedUnitDAL(ITransfer transfer)
            : base(transfer)
        {
        }

        public DataSet SelectSpeedUnits()
        {
            return Query("SELECT SPEED_UNIT_NAME, PARAM_VALUE FROM SPEED_UNIT ORDER BY length(SPEED_UNIT_NAME) DESC");
        }
    }
}
