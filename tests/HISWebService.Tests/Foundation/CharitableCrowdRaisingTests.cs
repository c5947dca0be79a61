/*
 * Calls CharitableCrowdRaising against a local crowdfunding stub server and checks that the
 * platform's JSON reply is passed through, both for a patient lookup by ID card number and for an
 * unparsable request.
 */
using Newtonsoft.Json.Linq;
using Xunit;

namespace HISWebService.Tests.Foundation
{
    public class CharitableCrowdRaisingTests
    {
        /// <summary>
        /// Static so the stub server is started once, even though xUnit constructs the class for
        /// every test.
        /// </summary>
        private static bool platformStarted;

        public CharitableCrowdRaisingTests()
        {
            if (!platformStarted)
            {
                Stubs.CrowdFunding.CrowdFundingServer.Start();
                platformStarted = true;
            }
        }

        [Fact]
        public void GGCharitableCrowdRaisingAnswersWithThePlatformsProjectsOfThePatient()
        {
            string answer = new CrowdFunding.CharitableCrowdRaising().GGCharitableCrowdRaising("{\"idCardNo\":\"440101199001011234\"}");

            JObject result = JObject.Parse(answer);
            Assert.Equal(1, (int)result["count"]);
            // The stub answers this card number with one project, CF2026001.
            Assert.Equal("CF2026001", (string)result["data"][0]["projectId"]);
        }

        [Fact]
        public void GGCharitableCrowdRaisingPassesOnThePlatformsErrorForABadRequest()
        {
            JObject result = JObject.Parse(new CrowdFunding.CharitableCrowdRaising().GGCharitableCrowdRaising("not json"));

            // A request that is not JSON comes back with the platform's error code 1.
            Assert.Equal(1, (int)result["code"]);
        }
    }
}
