/*
 * Reserves blocks of consecutive serial numbers by raising SERIAL_VALUE, then derives the block
 * from the new value.
 */
using System;
using ZYUtilTools;

namespace ZYHISDAL
{
    /// <summary>
    /// 序列号：表 SERIAL 记每个序列名已取到的值，取号即加上所取的个数；为表编号的序列先越过表中已有的最大号（视图 SERIAL_TABLE_MAX）
    /// </summary>
    public class CreateSerial : AbstractDAL, ICreateSerial
    {
        public CreateSerial(ITransfer transfer)
            : base(transfer)
        {
        }

        public decimal GetNewSerial(string serialName)
        {
            return GetNBewSerials(serialName, 1)[0];
        }

        public decimal[] GetNBewSerials(string serialName, int n)
        {
            // The row is created at 0 if missing, and the current value is first lifted to the
            // table's max id; value 10, max id 15 and n 3 store 18.
            Execute("INSERT OR IGNORE INTO SERIAL (SERIAL_NAME, SERIAL_VALUE) VALUES (@p0, 0);"
                + " UPDATE SERIAL SET SERIAL_VALUE = MAX(SERIAL_VALUE, IFNULL((SELECT MAX(MAX_ID) FROM SERIAL_TABLE_MAX WHERE SERIAL_NAME = @p0), 0)) + @p1"
                + " WHERE SERIAL_NAME = @p0", serialName, n);
            decimal last = Convert.ToDecimal(Scalar("SELECT SERIAL_VALUE FROM SERIAL WHERE SERIAL_NAME = @p0", serialName));
            decimal[] serials = new decimal[n];
            for (int i = 0; i < n; i++)
            {
                // Counts back from the stored value: 18 with n 3 gives 16, 17 and 18.
                serials[i] = last - n + 1 + i;
            }
            return serials;
        }
    }
}
