/*
 * Command-line entry point that reads eight prefixed arguments (record ID, PDF path and password,
 * database connection settings and a file type), passes them to PdfCreator.Export, and reports the
 * outcome both as the process exit code and as one console line. CheckCommandArgument fills Main's
 * locals through ref parameters before a PdfCreator is configured and run. Exceptions caught in
 * Main are logged through Application_ThreadException, and any that escape are logged by the
 * domain-wide handler.
 */
using System;
using System.Text;
using System.IO;
using System.Threading;
using System.Reflection;
using Microsoft.Practices.EnterpriseLibrary.Logging;
using Itcs.Ktes.PMS.Commons.Utilities;

namespace MakeGensenTyosyuhyoPdf
{
    class Program
    {
        /// <summary>
        /// Set from the executing assembly's name at the start of Main.
        /// </summary>
        internal static string ProductName;

        /// <summary>
        /// アプリケーションのメインエントリ ポイントです。
        /// </summary>
        [STAThread]
        static int Main(string[] args)
        {
            // ハンドルされていない例外に処理の割り当て
            Thread.GetDomain().UnhandledException += new UnhandledExceptionEventHandler(Application_UnhandledException);
            // コンソール出力用の戻り値
            int nResult = (int)ErrorCode.EXCEPTION;
            // Filled by Export and printed instead of the numeric code only when the result is
            // NONE.
            string rstString = string.Empty;

            PdfCreator pdfCreator = null;

            try
            {
                Assembly asm = Assembly.GetExecutingAssembly();
                ProductName = asm.GetName().Name;

                // Placeholders; CheckCommandArgument assigns each of these (dbConn through its
                // properties) only when it returns true.
                int ID = -1;
                string PDF_Path = string.Empty;
                string PDF_Password = string.Empty;
                DbConnectionDataModel dbConn = new DbConnectionDataModel();
                int nfile_type = -1;

                // コマンドライン引数(簡易な解析のみ)
                bool commandRet = CheckCommandArgument(args, ref ID, ref PDF_Path, ref PDF_Password, ref dbConn, ref nfile_type);
                // Invalid arguments print code 1 and return at once, so the shared output at the
                // end is skipped and nothing is printed twice.
                if (commandRet == false)
                {
                    nResult = (int)ErrorCode.INVALID_ARGUMENTS;
                    Console.WriteLine(nResult);
                    return nResult;
                }


                pdfCreator = new PdfCreator();
                pdfCreator.ID = ID;
                pdfCreator.PDF_Path = PDF_Path;
                pdfCreator.PDF_Password = PDF_Password;
                pdfCreator.file_type = nfile_type;
                rstString = string.Empty;
                // Export's return value becomes the exit code; rstString is passed by ref so
                // Export can supply the text printed on success.
                nResult = pdfCreator.Export(dbConn, ref rstString);
                
            }
            catch (Exception ex)
            {
                // Any exception from parsing or export, including Substring on an empty argument,
                // leaves code 4 and is logged.
                nResult = (int)ErrorCode.EXCEPTION;
                Application_ThreadException(null, new ThreadExceptionEventArgs(ex));
            }
            finally
            {
                pdfCreator = null;
            }
            // Exactly one line is written: the numeric code on failure, e.g. 3 for NOT_EXIST_DATA,
            // or Export's text when the result is 0.
            if (nResult != (int)ErrorCode.NONE)
            {
                Console.WriteLine(nResult);
            }
            else
            {
                Console.WriteLine(rstString);
            }
            return nResult;
        }

        /// <summary>
        /// Returns false and logs the reason when fewer than eight arguments are given; arguments
        /// after the eighth are ignored.
        /// </summary>
        private static bool CheckCommandArgument(
            string[] args,
            ref int ID,
            ref string PDF_Path,
            ref string PDF_Password,
            ref DbConnectionDataModel dbConn,
            ref int file_type)
        {
            if (args.Length < 8)
            {
                Logger.Write(
                        string.Format("コマンドライン引数を指定してください。args.length={0}", args.Length)
                    );
                return false;
            }

            // The first character of each argument is dropped whatever it is, so "a42" gives the
            // ID 42; position alone decides which value an argument holds.
            string id = args[0].Substring(1);
            string pdfpath = args[1].Substring(1);
            string pdfpassword = args[2].Substring(1);
            string server_name = args[3].Substring(1);
            string database = args[4].Substring(1);
            string username = args[5].Substring(1);
            string password = args[6].Substring(1);
            string type = args[7].Substring(1);

            // ID and type must parse as integers, and path, server, database and user name must be
            // non-empty; both passwords may be empty.
            if ((int.TryParse(id, out int _)
                && string.IsNullOrEmpty(pdfpath) == false
                && string.IsNullOrEmpty(server_name) == false
                && string.IsNullOrEmpty(database) == false
                && string.IsNullOrEmpty(username) == false) == false
                || int.TryParse(type, out int _) == false )
            {
                // Both passwords are logged as **** so the credentials are not written to the log.
                Logger.Write(
                        string.Format("コマンドライン引数が不正です。args.length={0},args[0]={1},{2},{3},{4},{5},{6},{7},{8}",
                        args.Length,
                        id,
                        pdfpath,
                        "****",
                        server_name,
                        database,
                        username,
                        "****",
                        type)
                    );
                return false;
            }

            // Parse cannot fail here because TryParse already accepted the same strings.
            ID = int.Parse(id);
            PDF_Path = pdfpath;
            PDF_Password = pdfpassword;
            dbConn.ServerName = server_name;
            dbConn.DbName = database;
            dbConn.DbUserName = username;
            dbConn.DbPassword = password;
            file_type = int.Parse(type);

            return true;
        }

        // スレッド例外の処理
        private static void Application_ThreadException(object sender, ThreadExceptionEventArgs e)
        {
            // A null exception writes nothing.
            if (e.Exception != null)
            {
                Logger.Write(
                        string.Format("処理中に例外が発生しました。\r\n{0}", ExceptionHelper.ExceptionToString(e.Exception)),
                        "Exception"
                    );
            }
        }

        private static void Application_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // Same logging as Application_ThreadException, for exceptions no catch block handled.
            System.Exception exception = (System.Exception)(e.ExceptionObject);

            if (exception != null)
            {
                Logger.Write(
                        string.Format("処理中に例外が発生しました。\r\n{0}", ExceptionHelper.ExceptionToString(exception)),
                        "Exception"
                    );
            }
        }
        /// <summary>トレースログ書き込み</summary>
        /// <param name="msg">メッセージ</param>
        private static void WriteTraceLog(string msg)
        {
            WriteTraceLog(msg, null);
        }

        /// <summary>トレースログ書き込み</summary>
        /// <param name="msg">メッセージ</param>
        /// <param name="ex">例外</param>
        private static void WriteTraceLog(string msg, Exception ex)
        {
            try
            {
                DateTime now = DateTime.Now;
                string logDir = AppDomain.CurrentDomain.BaseDirectory + @"Log";
                Directory.CreateDirectory(logDir);

                // One file per day of the month, e.g. TraceLog05.log on the 5th; deleting
                // tomorrow's file (TraceLog06.log) removes last month's entries so that file
                // usually starts empty.
                string logFilePath = logDir + @"\TraceLog" + now.ToString("dd") + ".log";
                string logFilePathAfterOneDay = logDir + @"\TraceLog" + now.AddDays(1).ToString("dd") + ".log";
                File.Delete(logFilePathAfterOneDay);

                string logMsg = now.ToString("yyyy/MM/dd HH:mm:ss") + "\t" + msg;
                if (ex != null)
                {
                    logMsg += "\n" + ex.ToString();
                }

                StreamWriter sw = null;
                try
                {
                    // Appends in Shift-JIS; failures here are swallowed so logging does not
                    // disturb the caller.
                    sw = new StreamWriter(logFilePath, true, Encoding.GetEncoding("Shift-JIS"));
                    sw.WriteLine(logMsg);
                }
                catch
                {
                }
                finally
                {
                    if (sw != null) sw.Close();
                }
            }
            catch
            {
            }
        }
    }
}
