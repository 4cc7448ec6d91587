/*
 * Runs the program on the sample rows for each file type and reads back the text set into the PDF,
 * checking which section holds each field and how values are formatted. File type 0 writes the
 * recipient copy only, 1 adds the tax office copy, and 2 writes the two salary report sections.
 * Record 2 is a 2015 slip that fills four sections. The remaining tests cover failures that exit
 * with 3 or 4: an inactive record, a missing form, a failed number lookup, an uncreatable output
 * folder and a wrong database password.
 */
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace MakeGensenTyosyuhyoPdf.Tests
{
    public class SlipTests
    {
        /// <summary>
        /// Every PDF line reads "section_field: text", so these prefixes tell which copy of the
        /// slip holds a field.
        /// </summary>
        private const string Recipient = "源泉徴収表_受給者交付用_", TaxOffice = "源泉徴収表_税務署提出用_",
            Report1 = "給与支払報告書1_", Report2 = "給与支払報告書2_";

        [Fact]
        public void RecipientCopyHoldsTheRecordInItsOnlySection()
        {
            using (var db = new SqlServer())
            {
                string dir = Harness.NewOutputDir();
                var run = Harness.Run(db.Args(1, dir, 0));

                Assert.Equal(0, run.Code);
                // The path is the output folder, then the year, the employee code, a fixed word
                // and fifteen digits.
                Assert.Matches("^" + Regex.Escape(dir) + @"/2016_A001_源泉徴収票_\d{15}\.pdf$", run.Output);
                var lines = Harness.PdfLines(run.Output);
                Assert.All(lines, l => Assert.StartsWith(Recipient, l));
                // The year is given in the Japanese era count: a 2016 slip shows 28, and the 2015
                // slip below shows 27.
                Assert.Contains(Recipient + "年分: 28", lines);
                Assert.Contains(Recipient + "氏名: 山田 太郎", lines);
                Assert.Contains(Recipient + "支払を受ける者_住所1: 東京都千代田区丸の内1-1-1", lines);
                Assert.Contains(Recipient + "支払金額: 5000000", lines);
                Assert.DoesNotContain(lines, l => l.StartsWith(Recipient + "支払金額内書"));     // 0 は空欄
                Assert.DoesNotContain(lines, l => l.StartsWith(Recipient + "源泉徴収税額内書"));  // NULL は空欄
                Assert.Contains(Recipient + "控除対象配偶者の有無等_有: ○", lines);
                // 老人 is set with empty text while 無 is not set at all, so an unticked box and a
                // missing field look different in the output.
                Assert.Contains(Recipient + "控除対象配偶者の有無等_老人: ", lines);
                Assert.DoesNotContain(lines, l => l.StartsWith(Recipient + "控除対象配偶者の有無等_無"));
                Assert.Contains(Recipient + "中途就・退職_就職: ○", lines);
                // Months are written with two digits, so April is 04.
                Assert.Contains(Recipient + "中途就・退職_月: 04", lines);
                Assert.Contains(Recipient + "受給者生年月日_昭: ○", lines);
                Assert.Contains(Recipient + "受給者生年月日_年: 55", lines);
                // The previous job's leaving date is written with the era name and zero-padded
                // month and day.
                Assert.Contains(Recipient + "前職_退職年月日: 平成28年03月31日", lines);
                Assert.Contains(Recipient + "住宅借入金等特別控除適用数: 1", lines);
                Assert.Contains(Recipient + "居住開始年月日1_年: 26", lines);
                Assert.Contains(Recipient + "控除対象扶養親族4_氏名: 山田 梅", lines);
                // The recipient-only copy has no personal or corporate number and no remarks.
                Assert.DoesNotContain(lines, l => l.Contains("個人番号") || l.Contains("法人番号") || l.Contains("備考"));
            }
        }

        [Fact]
        public void TaxOfficeCopyAloneGetsTheNumbersAndFilingColumns()
        {
            using (var db = new SqlServer())
            {
                var run = Harness.Run(db.Args(1, Harness.NewOutputDir(), 1));

                Assert.Equal(0, run.Code);
                var lines = Harness.PdfLines(run.Output);
                Assert.All(lines, l => Assert.True(l.StartsWith(TaxOffice) || l.StartsWith(Recipient), l));
                Assert.Contains(TaxOffice + "年分: 28", lines);
                Assert.Contains(TaxOffice + "氏名: 山田 太郎", lines);
                Assert.Contains(Recipient + "氏名: 山田 太郎", lines);
                // The corporate number is set with three full-width spaces before its ten digits,
                // in every section that shows it.
                Assert.Contains(TaxOffice + "支払者_法人番号: 　　　1234567890", lines);
                Assert.Contains(TaxOffice + "整理欄1: S1", lines);
                // 登録済みの個人番号(復号)は税務署提出用だけに載る
                Assert.Contains(TaxOffice + "個人番号: 100000000001", lines);
                Assert.Contains(TaxOffice + "控除対象配偶者_個人番号: 100000000002", lines);
                Assert.Contains(TaxOffice + "控除対象扶養親族1_個人番号: 100000000003", lines);
                Assert.Contains(TaxOffice + "控除対象扶養親族4_個人番号: 100000000006", lines);
                // 16歳未満と備考2は税務署提出用に載せない。GYOU_NUM 12 (BIKO2) は登録がないので出ない
                Assert.DoesNotContain(lines, l => l.StartsWith(TaxOffice + "16歳未満の扶養親族1_個人番号") || l.StartsWith(TaxOffice + "備考2"));
                // The remark carries a number after the marker (1); 備考2 uses (2) and shows up only
                // on the salary reports.
                Assert.Contains(TaxOffice + "備考: (1)100000000009", lines);
                // In type 1 the recipient section still gets none of the numbers, filing columns
                // or remarks that the tax office section has.
                Assert.DoesNotContain(lines, l => l.StartsWith(Recipient) && (l.Contains("個人番号") || l.Contains("法人番号") || l.Contains("整理欄") || l.Contains("備考")));
            }
        }

        [Fact]
        public void SalaryReportsFillBothSectionsWithUnder16Numbers()
        {
            using (var db = new SqlServer())
            {
                var run = Harness.Run(db.Args(1, Harness.NewOutputDir(), 2));

                Assert.Equal(0, run.Code);
                var lines = Harness.PdfLines(run.Output);
                // Type 2 writes only the two salary report sections, without the era year or the
                // filing columns.
                Assert.All(lines, l => Assert.True(l.StartsWith(Report1) || l.StartsWith(Report2), l));
                Assert.Contains(Report2 + "支払金額: 5000000", lines);
                Assert.DoesNotContain(lines, l => l.Contains("年分") || l.Contains("整理欄"));
                foreach (string section in new[] { Report1, Report2 })
                {
                    Assert.Contains(section + "氏名: 山田 太郎", lines);
                    Assert.Contains(section + "支払者_法人番号: 　　　1234567890", lines);
                    Assert.Contains(section + "控除対象扶養親族2_個人番号: 100000000004", lines);
                    // Unlike the tax office copy, both salary sections include the under-16
                    // dependants' numbers and 備考2.
                    Assert.Contains(section + "16歳未満の扶養親族2_個人番号: 100000000008", lines);
                    Assert.Contains(section + "備考: (1)100000000009", lines);
                    Assert.Contains(section + "備考2: (2)100000000010", lines);
                }
            }
        }

        [Fact]
        public void Year2015UsesAsteriskMarksFourSectionsAndNoNumbers()
        {
            using (var db = new SqlServer())
            {
                // Record 2 is a 2015 slip; with file type 1 it still fills all four sections.
                var run = Harness.Run(db.Args(2, Harness.NewOutputDir(), 1));

                Assert.Equal(0, run.Code);
                Assert.Contains("/2015_B002_源泉徴収票_", run.Output);
                var lines = Harness.PdfLines(run.Output);
                foreach (string section in new[] { TaxOffice, Recipient, Report1, Report2 })
                {
                    Assert.Contains(section + "氏名: 佐藤 次郎", lines);
                    // For this year a ticked box is an asterisk, and no ○ appears anywhere in the
                    // PDF.
                    Assert.Contains(section + "控除対象配偶者の有無等_無: *", lines);
                    Assert.Contains(section + "控除対象配偶者の有無等_従無: *", lines);
                    Assert.Contains(section + "勤労学生: *", lines);
                }
                Assert.Contains(TaxOffice + "年分: 27", lines);
                Assert.Contains(TaxOffice + "整理欄1: T1", lines);
                // No personal or corporate number and no spouse name field are set for the 2015
                // slip.
                Assert.DoesNotContain(lines, l => l.Contains("○") || l.Contains("個人番号") || l.Contains("法人番号") || l.Contains("控除対象配偶者_氏名"));
            }
        }

        [Fact]
        public void InactiveRecordPrintsThreeAndWritesNothing()
        {
            using (var db = new SqlServer())
            {
                string dir = Harness.NewOutputDir();
                // Record 3 is inactive, so the program exits with 3, prints "3" and creates no
                // file.
                var run = Harness.Run(db.Args(3, dir, 0));

                Assert.Equal(3, run.Code);
                Assert.Equal("3", run.Output);
                Assert.Empty(Directory.GetFiles(dir));
            }
        }

        [Fact]
        public void FailedPdfIsRetriedOnceThenPrintsFourWithNoFile()
        {
            // Renaming the form file to one that does not exist makes rendering throw.
            using (var db = new SqlServer("UPDATE FSKD_GENSEN_FORMAT_FILE SET FILE_NAME = N'missing.form';"))
            {
                string dir = Harness.NewOutputDir();
                var run = Harness.Run(db.Args(1, dir, 0));

                Assert.Equal(4, run.Code);
                // The exception is logged twice: once for the first attempt and once for the
                // single retry.
                Assert.Equal(2, Regex.Matches(run.Log, "FileNotFoundException").Count);
                Assert.Contains("PDF作成時に例外エラーが発生したため、再作成", run.Log);
                Assert.Empty(Directory.GetFiles(dir));
            }
        }

        [Fact]
        public void FailedNumberLookupIsLoggedAndPrintsFourWithNoFile()
        {
            // Dropping the personal number table makes the lookup fail. File type 1 is used
            // because the tax office copy prints those numbers.
            using (var db = new SqlServer("DROP TABLE INDD_KOJIN_NUM;"))
            {
                string dir = Harness.NewOutputDir();
                var run = Harness.Run(db.Args(1, dir, 1));

                Assert.Equal(4, run.Code);
                Assert.Contains("INDD_KOJIN_NUM", run.Log);
                Assert.Empty(Directory.GetFiles(dir));
            }
        }

        [Fact]
        public void OutputFolderThatCannotBeMadeIsLoggedAndPrintsFour()
        {
            using (var db = new SqlServer())
            {
                // A plain file sits where a parent folder is expected, so creating the sub folder
                // fails with an IOException.
                string file = Path.Combine(Harness.NewOutputDir(), "file");
                File.WriteAllText(file, "");
                var run = Harness.Run(db.Args(1, Path.Combine(file, "sub"), 0));

                Assert.Equal(4, run.Code);
                Assert.Contains("IOException", run.Log);
            }
        }

        [Fact]
        public void WrongDatabasePasswordPrintsFour()
        {
            using (var db = new SqlServer())
            {
                // The wrong password goes in as the seventh argument; the database refuses the
                // login, and the program prints only "4".
                var run = Harness.Run(db.Args(1, Harness.NewOutputDir(), 0, "wrong"));

                Assert.Equal(4, run.Code);
                Assert.Equal("4", run.Output);
                Assert.Contains("Login failed for user 'sa'.", run.Log);
            }
        }
    }
}
