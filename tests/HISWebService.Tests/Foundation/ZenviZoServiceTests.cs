/*
 * Checks that the medication sync returns only the drug that is kind 1, flagged antibiotic and not
 * invalid. It also checks that the drug carries its producer name looked up through PRODUC_AREA.
 */
using System.Xml.Linq;
using Xunit;

namespace HISWebService.Tests.Foundation
{
    public class ZenviZoServiceTests : TestDatabase
    {
        [Fact]
        public void MedicationSyncSendsTheValidWesternAntibacterialDrugsWithTheirProducer()
        {
            Exec("INSERT INTO PRODUC_AREA (PRODUC_AREA_ID, PRODUC_AREA_NAME) VALUES (3, '白云山制药')");
            Exec("INSERT INTO DRUG (DRUG_CODE, DRUG_NAME, DRUG_KIND, FLAG_ANTIBIOTIC, PRODUC_AREA_ID, AMOUNT_PER_PACKAGE) VALUES ('X1', '阿莫西林', 1, 1, 3, 24.0)");
            Exec("INSERT INTO DRUG (DRUG_CODE, DRUG_NAME, DRUG_KIND, FLAG_ANTIBIOTIC) VALUES ('X2', '布洛芬', 1, 0)");
            Exec("INSERT INTO DRUG (DRUG_CODE, DRUG_NAME, DRUG_KIND, FLAG_ANTIBIOTIC) VALUES ('Z1', '板蓝根', 2, 1)");
            Exec("INSERT INTO DRUG (DRUG_CODE, DRUG_NAME, DRUG_KIND, FLAG_ANTIBIOTIC, FLAG_INVALID) VALUES ('X3', '停用药', 1, 1, 1)");

            // The service answers with an XML string. Three rows are inserted to be left out: X2
            // is not an antibiotic, Z1 is kind 2 and X3 is flagged invalid. Assert.Single then
            // proves that each of these filters applies.
            XElement medications = XElement.Parse(new ZenviZoService.ZenviZoService().MedicationSync());

            XElement drug = Assert.Single(medications.Elements("DrugInfoForWebService"));
            Assert.Equal("阿莫西林", (string)drug.Element("DrugName"));
            Assert.Equal("白云山制药", (string)drug.Element("ProducAreaName"));
            // The stored 24.0 is expected back as "24", without the trailing decimal part.
            Assert.Equal("24", (string)drug.Element("AmountPerPackage"));
        }
    }
}
