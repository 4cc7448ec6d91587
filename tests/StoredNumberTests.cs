/*
 * Tests that run the program against a SQL Server database altered by one UPDATE statement, then
 * check the PDF field lines and the log it produces. The third argument to Args picks the output:
 * 1 gives the tax-office lines, 2 gives the report lines.
 */
using System.Linq;
using Xunit;

namespace MakeGensenTyosyuhyoPdf.Tests
{
    public class StoredNumberTests
    {
        /// <summary>
        /// Prefix of every tax-office field line.
        /// </summary>
        private const string TaxOffice = "源泉徴収表_税務署提出用_";

        [Fact]
        public void SpouseSpecialDeductionDropsTheFirstRemark()
        {
            using (var db = new SqlServer("UPDATE FSKD_GENSEN SET HAIGU_TOKUBETUKOJYO_KINGAKU = 10000, FUYO_16MIMAN_BIKO1_GYOU_NUM = 7 WHERE ID = 1;"))
            {
                var tax = Harness.PdfLines(Harness.Run(db.Args(1, Harness.NewOutputDir(), 1)).Output);
                var report = Harness.PdfLines(Harness.Run(db.Args(1, Harness.NewOutputDir(), 2)).Output);

                // Expects the remark field to be present but empty.
                Assert.Contains(TaxOffice + "備考: ", tax);
                // 報告書の備考1は残り、16歳未満の備考1は落ちる
                Assert.Contains("給与支払報告書1_備考: (1)100000000009", report);
                Assert.Contains("給与支払報告書1_備考2: (2)100000000010", report);
            }
        }

        [Fact]
        public void ValueThatDoesNotDecryptLeavesItsFieldBlank()
        {
            using (var db = new SqlServer("UPDATE INDD_KOJIN_NUM SET KOJIN_NUM = N'not-a-number' WHERE GYOU_NUM = 2;"))
            {
                var run = Harness.Run(db.Args(1, Harness.NewOutputDir(), 1));

                // A value that cannot be decrypted must not fail the run.
                Assert.Equal(0, run.Code);
                var lines = Harness.PdfLines(run.Output);
                // The spouse number is blank, but the person's own number still prints.
                Assert.Contains(TaxOffice + "控除対象配偶者_個人番号: ", lines);
                Assert.Contains(TaxOffice + "個人番号: 100000000001", lines);
                Assert.Contains("マイナンバー復号化できませんでした。処理は続けます。", run.Log);
            }
        }
    }
}
