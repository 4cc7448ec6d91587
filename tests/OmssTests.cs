/*
 * Runs the program with the OMSS service switched on in the database and checks when personal
 * numbers from the service replace the stored ones. Each test starts the service first, because
 * TurnOnSql needs its URL. It then starts SQL Server with that setting row. Some tests also read
 * the service's listings back to see which matching IDs the program wrote there.
 */
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

namespace MakeGensenTyosyuhyoPdf.Tests
{
    public class OmssTests
    {
        private const string Recipient = "源泉徴収表_受給者交付用_", TaxOffice = "源泉徴収表_税務署提出用_";

        /// <summary>
        /// Single throws when no person, or more than one, has that ID, so the test fails instead
        /// of picking a row.
        /// </summary>
        private static string MatchingId(JArray people, string personId)
        {
            return (string)people.Single(p => (string)p["personid"] == personId)["matchingid"];
        }

        [Fact]
        public void ServiceNumbersReplaceStoredOnesAndMatchingIdsAreAssigned()
        {
            // The using blocks dispose in reverse order: the database process is killed first,
            // then the service.
            using (var omss = new Omss())
            using (var db = new SqlServer(omss.TurnOnSql))
            {
                var run = Harness.Run(db.Args(1, Harness.NewOutputDir(), 1));

                Assert.Equal(0, run.Code);
                Assert.DoesNotContain("OMSS APIエラー", run.Log);   // GET は本文なしで送る
                var lines = Harness.PdfLines(run.Output);
                Assert.Contains(TaxOffice + "個人番号: 200000000001", lines);
                Assert.Contains(TaxOffice + "控除対象配偶者_個人番号: 200000000002", lines);
                Assert.Contains(TaxOffice + "控除対象扶養親族1_個人番号: 200000000003", lines);
                Assert.Contains(TaxOffice + "控除対象扶養親族4_個人番号: 200000000006", lines);
                Assert.Contains(TaxOffice + "備考: (1)200000000009", lines);
                Assert.Contains(TaxOffice + "支払者_法人番号: 　　　1234567890", lines);
                // Stored numbers start with 1000000000 and service numbers with 2000000000, so no
                // stored number may survive. The recipient copy carries no personal number at all.
                Assert.DoesNotContain(lines, l => l.Contains("1000000000") || l.StartsWith(Recipient) && l.Contains("個人番号"));
                Assert.Equal("ozoE0001", MatchingId(omss.List("Employees", "employees"), "P0001"));
                // The family member F0002 gets the employee's matching ID followed by fam0.
                Assert.Equal("ozoE0001fam0", MatchingId(omss.List("Families?employeepersonid=P0001", "families"), "F0002"));
            }
        }

        [Fact]
        public void RelationFlagZeroSearchesTheServiceByEmployeeCode()
        {
            // With RELATION_FLG 0 and no relation rows, the employee is looked up by code, so the
            // service's first employee is given the code A001.
            using (var omss = new Omss(data => data["employees"][0]["employeeno"] = "A001"))
            using (var db = new SqlServer(omss.TurnOnSql, "UPDATE INDM_OMSS_SETTING SET RELATION_FLG = 0; DELETE FROM INDD_RELATION;"))
            {
                var run = Harness.Run(db.Args(1, Harness.NewOutputDir(), 2));

                Assert.Equal(0, run.Code);
                var lines = Harness.PdfLines(run.Output);
                Assert.Contains("給与支払報告書2_個人番号: 200000000001", lines);
                Assert.Contains("給与支払報告書2_16歳未満の扶養親族1_個人番号: 200000000007", lines);
                Assert.Contains("給与支払報告書2_備考2: (2)200000000010", lines);
            }
        }

        [Fact]
        public void RefusedAccessTokenIsLoggedAndStoredNumbersArePrinted()
        {
            // The service refuses the changed access key, so no token is issued. The run still
            // exits 0 and prints the decrypted stored number.
            using (var omss = new Omss(data => data["access_key"] = "another-key"))
            using (var db = new SqlServer(omss.TurnOnSql))
            {
                var run = Harness.Run(db.Args(1, Harness.NewOutputDir(), 1));

                Assert.Equal(0, run.Code);
                Assert.Contains("OMSS トークン取得失敗。:error", run.Log);
                Assert.Contains(TaxOffice + "個人番号: 100000000001", Harness.PdfLines(run.Output));
            }
        }

        [Fact]
        public void RelationFlagOneWithoutCheckedRelationSkipsTheService()
        {
            // With every relation row unchecked, the program never calls the service: stored
            // numbers print and the matching ID stays empty.
            using (var omss = new Omss())
            using (var db = new SqlServer(omss.TurnOnSql, "UPDATE INDD_RELATION SET CHECK_FLG = N'0';"))
            {
                var run = Harness.Run(db.Args(1, Harness.NewOutputDir(), 1));

                Assert.Equal(0, run.Code);
                Assert.Contains(TaxOffice + "個人番号: 100000000001", Harness.PdfLines(run.Output));
                Assert.Equal("", MatchingId(omss.List("Employees", "employees"), "P0001"));
            }
        }
    }
}
