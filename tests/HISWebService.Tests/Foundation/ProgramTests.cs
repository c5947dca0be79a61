/*
 * Starts every service host that Program.Open builds and checks that each one serves a WSDL and
 * answers SOAP calls. Separately, it shows that a transaction whose commit failed is rolled back
 * by Transfer.RollbackAbandoned, so later writes commit normally. The hosting test runs on its own
 * thread and rethrows any failure on the test thread. Soap builds an envelope whose action and
 * path are derived from the service and operation names, on the same port 8790 that Open listens
 * on.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.ServiceModel;
using System.Threading;
using Mono.Data.Sqlite;
using Xunit;
using ZYUtilTools;

namespace HISWebService.Tests.Foundation
{
    public class ProgramTests : TestDatabase
    {
        /// <summary>
        /// Mono 的 ServiceHost 在开它的线程上留下已完成的 TransactionScope，故在另一线程上开关宿主
        /// </summary>
        [Fact]
        public void EveryServiceOfAppConfigAnswersItsWsdlAndASoapCall()
        {
            // Seeds account U1 so that the first JiZhenService call gets past the operator check.
            Exec("INSERT INTO USERS_SYS (USER_SYS_ID, USER_ID, DEPT_ID, HOSPITAL_ID) VALUES ('U1', 'U1', 'E1', 'H1')");
            // Assertions that fail on the worker thread would not fail the test, so the exception
            // is captured here and rethrown after Join.
            System.Exception failure = null;
            Thread thread = new Thread(() =>
            {
                try
                {
                    OpenAndCall();
                }
                catch (System.Exception ex)
                {
                    failure = ex;
                }
            });
            thread.Start();
            thread.Join();
            if (failure != null)
            {
                throw failure;
            }
        }

        /// <summary>
        /// 提交失败（此处为延迟检查的外键）的事务仍开在连接上：调用结束时回滚，此后的写入照常提交
        /// </summary>
        [Fact]
        public void ACommitThatFailsIsRolledBackAtTheEndOfTheCall()
        {
            Exec("CREATE TABLE P (ID INTEGER PRIMARY KEY)");
            // A deferred foreign key lets the orphan insert succeed and makes the commit itself
            // fail.
            Exec("CREATE TABLE C (P_ID INTEGER REFERENCES P (ID) DEFERRABLE INITIALLY DEFERRED)");
            Exec("PRAGMA foreign_keys = ON");
            Transfer tran = new Transfer();
            tran.ExecuteNonQuery("INSERT INTO C (P_ID) VALUES (1)");
            Assert.False(tran.TryCommitTran());
            // The failed transaction is still open on the connection. Rolling it back here
            // discards the C row, so the insert into P that follows commits on its own.
            Transfer.RollbackAbandoned();
            Exec("INSERT INTO P (ID) VALUES (2)");
            // A separate connection sees only committed data: one row in P and none in C.
            using (SqliteConnection other = new SqliteConnection(Transfer.ConnectionString))
            {
                other.Open();
                Assert.Equal(1L, new SqliteCommand("SELECT COUNT(*) FROM P", other).ExecuteScalar());
                Assert.Equal(0L, new SqliteCommand("SELECT COUNT(*) FROM C", other).ExecuteScalar());
            }
        }

        private static void OpenAndCall()
        {
            List<ServiceHost> hosts = Program.Open("8790");
            try
            {
                WebClient client = new WebClient { Encoding = System.Text.Encoding.UTF8 };
                foreach (ServiceHost host in hosts)
                {
                    // Each host serves its WSDL at its first base address with ?wsdl.
                    Assert.Contains("wsdl:definitions", client.DownloadString(host.BaseAddresses[0] + "?wsdl"));
                }
                // No limit with id 1 exists, so the answer carries IsSuccess 0, escaped inside the
                // SOAP body.
                Assert.Contains("&lt;IsSuccess&gt;0&lt;/IsSuccess&gt;", Soap(client, "BigDataService", "ModifyOrderLimitInvalid", "<autoIds>1</autoIds>"));
                //每次调用一个新的服务对象：前一调用的操作员不留给下一调用
                string save = "<xmlStr>&lt;root&gt;&lt;UserSysId&gt;{0}&lt;/UserSysId&gt;&lt;OutPatId&gt;99&lt;/OutPatId&gt;&lt;DeptId&gt;K1&lt;/DeptId&gt;&lt;/root&gt;</xmlStr>";
                // U1 exists but patient 99 does not, so the call fails on the patient. U9 then
                // fails on the operator, which shows that U1 was not kept from the previous call.
                Assert.Contains("未获取到患者信息", Soap(client, "JiZhenService", "ExecInPatsSaveJz", string.Format(save, "U1")));
                Assert.Contains("未获取到操作人员信息", Soap(client, "JiZhenService", "ExecInPatsSaveJz", string.Format(save, "U9")));
            }
            finally
            {
                hosts.ForEach(h => h.Close());
            }
        }

        private static string Soap(WebClient client, string service, string operation, string body)
        {
            client.Headers["Content-Type"] = "text/xml; charset=utf-8";
            // The action is built from the tempuri.org namespace, "I" plus the service name, and
            // the operation.
            client.Headers["SOAPAction"] = "\"http://tempuri.org/I" + service + "/" + operation + "\"";
            return client.UploadString("http://127.0.0.1:8790/" + service + ".svc", "<s:Envelope xmlns:s=\"http://schemas.xmlsoap.org/soap/envelope/\"><s:Body><"
                + operation + " xmlns=\"http://tempuri.org/\">" + body + "</" + operation + "></s:Body></s:Envelope>");
        }
    }
}
