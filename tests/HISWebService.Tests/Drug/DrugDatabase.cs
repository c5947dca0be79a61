/*
 * Base fixture for the drug tests. Its constructor seeds a user, three departments, two drug
 * prices, two stock batches and two inpatients. Static helpers insert dispense requests, read one
 * batch's quantity or the first cell of any query as a decimal, and run an action with a temporary
 * ConfigDrug.xml that is restored afterwards.
 */
using System;
using System.IO;

namespace HISWebService.Tests.Drug
{
    /// <summary>
    /// 药品用例的公共数据：药房 P01、药库 S01、病区 W01，药剂员 U1；阿莫西林（价格 1，规格 100）在 P01 有两批 3 + 10，布洛芬（价格 2，规格 200）没有库存；
    /// 住院患者 30 预交金 1000，31 预交金 10
    /// </summary>
    public abstract class DrugDatabase : TestDatabase
    {
        protected DrugDatabase()
        {
            // User U1 belongs to P01, and the tests expect operations by U1 to act for that
            // department; for example, an out-storage bill created by U1 has DeptOut P01.
            Exec("INSERT INTO USERS_SYS (USER_SYS_ID, USER_ID, DEPT_ID, HOSPITAL_ID) VALUES ('U1', 'U1', 'P01', 'H1')");
            Exec("INSERT INTO DEPARTMENT (DEPT_ID, DEPT_NAME, DEPT_CLASS_ID, HOSPITAL_ID) VALUES ('P01', '住院药房', 4, 'H1'), ('S01', '西药库', 5, 'H1'), ('W01', '一病区', 3, 'H1')");
            Exec("INSERT INTO DRUG_PRICE (DRUG_PRICE_ID, DRUG_SPEC_ID, CHARGE_NAME, PACKAGE_UNIT_ID, PACKAGE_UNIT_NAME, PRICE) VALUES (1, 100, '阿莫西林胶囊', 1, '盒', 12.5), (2, 200, '布洛芬片', 1, '盒', 3)");
            // Spec 100 has two P01 batches, 11 (B1, 3 boxes) and 12 (B2, 10 boxes), for 13 in all.
            // Batch 11 is the one the send and reduce tests expect to be drawn down first.
            Exec("INSERT INTO PHARMACY_DRUG_STOCK (ID, DEPT_ID, HOSPITAL_ID, DRUG_STOCK_ID_SPEC, PACKAGE_UNIT_ID, BATCH_NO, QUANTITY) VALUES (11, 'P01', 'H1', 100, 1, 'B1', 3), (12, 'P01', 'H1', 100, 1, 'B2', 10)");
            // Patient 30's prepay of 1000 covers anything the tests dispense. Patient 31 has only
            // 10, less than one 12.5 box, which the deposit test depends on.
            Exec("INSERT INTO PAT_IN_HOSPITAL (PAT_IN_HOS_ID, IN_PAT_ID, HOSPITAL_ID, TOTAL_PREPAY, TOTAL_COSTS) VALUES (30, 8, 'H1', 1000, 0), (31, 9, 'H1', 10, 0)");
        }

        /// <summary>
        /// 住院发药请求
        /// </summary>
        protected static void Req(int reqId, int patInHosId, int inOrderId, int drugPriceId, decimal quantity, string pharmacyId = "P01")
        {
            // IN_PAT_ID is computed as PAT_IN_HOS_ID minus 22, so patient 30 maps to 8 and 31 to
            // 9, matching the seeded inpatients. Every request has order type 0, dispense class
            // 101, ward and nurse dept W01, and the same request time.
            Exec("INSERT INTO DISPENSE_REQ (REQ_ID, REQ_MAIN_ID, PAT_IN_HOS_ID, IN_PAT_ID, IN_ORDER_ID, ORDER_TYPE, DISPENSE_CLASS_ID, PHARMACY_ID, WARD_ID, NURSE_DEPT_ID,"
                + " DRUG_CHARGE_ID, QUANTITY, REQ_TIME) VALUES (@p0, 1, @p1, @p1 - 22, @p2, 0, 101, @p3, 'W01', 'W01', @p4, @p5, '2024-05-01 08:00:00')",
                reqId, patInHosId, inOrderId, pharmacyId, drugPriceId, quantity);
        }

        protected static decimal Quantity(int stockId)
        {
            // Reads only the first cell of the first row and converts it to decimal, so results
            // compare directly with decimal literals such as 5m.
            return Convert.ToDecimal(Rows("SELECT QUANTITY FROM PHARMACY_DRUG_STOCK WHERE ID = @p0", stockId)[0][0]);
        }

        protected static decimal Scalar(string sql, params object[] args)
        {
            // Works like Quantity for any query and parameters; only the first cell of the first
            // row is used.
            return Convert.ToDecimal(Rows(sql, args)[0][0]);
        }

        /// <summary>
        /// 临时换 Config/ConfigDrug.xml 的内容执行 action
        /// </summary>
        protected static void WithConfigDrug(string config, Action action)
        {
            // The file is read before it is overwritten, so it must already exist in the Config
            // folder under the test run's base directory.
            string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Config", "ConfigDrug.xml");
            string saved = File.ReadAllText(path);
            // The caller passes only inner elements; they are wrapped in a Config root.
            File.WriteAllText(path, "<Config>" + config + "</Config>");
            try
            {
                action();
            }
            finally
            {
                // Restoring in finally puts the original text back even when an assertion inside
                // the action throws, so later tests read the normal configuration.
                File.WriteAllText(path, saved);
            }
        }
    }
}
