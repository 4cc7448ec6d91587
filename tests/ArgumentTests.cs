/*
 * Checks that a malformed command line makes the program exit with 1, print "1" and log the
 * argument count. When all eight arguments are given but one is bad, both passwords must stay out
 * of the log.
 */
using Xunit;

namespace MakeGensenTyosyuhyoPdf.Tests
{
    public class ArgumentTests
    {
        [Fact]
        public void FewerThanEightArgumentsPrintOne()
        {
            // Only two of the eight arguments are given, so the count check fails and the log
            // reports args.length=2.
            var run = Harness.Run("-1", "-/tmp/out");

            Assert.Equal(1, run.Code);
            Assert.Equal("1", run.Output);
            Assert.Contains("コマンドライン引数を指定してください。args.length=2", run.Log);
        }

        [Theory]
        [InlineData("-x", "-/tmp/out", "-db", "-sa", "-0")]   // 数値でないID
        [InlineData("-1", "-", "-db", "-sa", "-0")]           // 空の出力先
        [InlineData("-1", "-/tmp/out", "-", "-sa", "-0")]     // 空のDB名
        [InlineData("-1", "-/tmp/out", "-db", "-", "-0")]     // 空のユーザー
        [InlineData("-1", "-/tmp/out", "-db", "-sa", "-a")]   // 数値でないfile_type
        public void InvalidArgumentPrintsOneAndHidesPasswords(string id, string path, string db, string user, string type)
        {
            // Each case keeps seven arguments well formed and spoils one; the third and seventh
            // carry passwords containing "secret", which the last assertion keeps out of the log.
            var run = Harness.Run(id, path, "-pdfsecret", "-127.0.0.1,1", db, user, "-dbsecret", type);

            Assert.Equal(1, run.Code);
            Assert.Equal("1", run.Output);
            Assert.Contains("コマンドライン引数が不正です。args.length=8", run.Log);
            Assert.DoesNotContain("secret", run.Log);
        }
    }
}
