/*
 * Builds one withholding-slip PDF from a single database record, choosing where the personal
 * identification numbers come from. Export reads the main record by ID, then reads the corporate
 * number, the external-service settings, the relation count, the stored encrypted numbers and a
 * relation code over a second connection. For years from 2016 it may fetch the numbers from the
 * external service into ApiIndividualNumbers and set IsOmss. It then builds a timestamped file
 * path and hands the tables to CreatePDF. CreatePDF opens the report form chosen by file_type and
 * calls SetFieldData, which reads syori_year, IsOmss, IsOmssRelation and ApiIndividualNumbers as
 * set by Export. Callers must set ID, file_type, PDF_Path and PDF_Password before calling Export.
 */
using System;
using System.Linq;
using System.Text;
using System.Security;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Reflection;
using System.Globalization;
using CoReportsU;
using CoReportsCoreU;
using System.Resources;
using Itcs.Ktes.PMS.Commons.Utilities;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Paddings;
using Org.BouncyCastle.Crypto.Parameters;
using System.Text.RegularExpressions;
using Microsoft.Practices.EnterpriseLibrary.Logging;


namespace MakeGensenTyosyuhyoPdf
{
    /// <summary>
    /// Holds per-call state in fields: Export writes syori_year, SyainCode, OutputDate, IsOmss and
    /// ApiIndividualNumbers, and the CreatePDF and SetFieldData steps read them later. An instance
    /// is therefore filled by one Export call at a time, and its fields reflect the most recent
    /// call.
    /// </summary>
    public class PdfCreator
    {
        /// <summary>ドキュメント名称に入る文字列</summary>
        private const string DOCUMENT_TITLE = "源泉徴収票";

        /// <summary>ファイル名のフォーマットで使用する</summary>
        private const string FILE_NAME_FORMATTER = "{0}_{1}_源泉徴収票_{2}.pdf";

        //暗号化　BLOWFISH KEY
        private const string BLOWFISH_SECRET_KEY = "v/4jQAtA/I/ZjodNqweEvw==";

        /// <summary>
        /// Key of the FSKD_GENSEN row to print; GetData matches it together with RECORD_STATUS 1,
        /// so an inactive row yields no data and Export returns ERROR.
        /// </summary>
        public int ID;
        /// <summary>
        /// Overwritten by Export from the SYORI_YEAR column; SetFieldData uses it to switch
        /// layouts: after 2011 the split insurance fields, from 2016 the circle mark, the
        /// relatives' rows and the personal numbers.
        /// </summary>
        public Int16 syori_year;
        /// <summary>
        /// Taken from SYAIN_NO and used as the key for the relation, relation-code and
        /// stored-number queries, and as the second part of the output file name.
        /// </summary>
        public string SyainCode;
        /// <summary>
        /// Built once per Export call from the connection model and used by both connections that
        /// Export opens.
        /// </summary>
        private string ConnectionString;
        /// <summary>
        /// Captured at the start of Export, so every use within one call shares the same timestamp;
        /// CreateOutputFileName formats it down to milliseconds to keep file names distinct.
        /// </summary>
        private DateTime OutputDate;
        private string OutputFileName;
        /// <summary>
        /// Absolute path of the report form, resolved in CreatePDF against the entry assembly's
        /// folder.
        /// </summary>
        private string FormFilePath;
        /// <summary>
        /// Folder of the entry assembly with a trailing separator, used as the base URI for
        /// resolving the relative form path.
        /// </summary>
        private Uri Uri_Assembly;

        //処理区分
        public string PDF_Path;
        /// <summary>
        /// Caller-supplied password; SetPdfOptionValue passes it as option 13 only when it is
        /// non-empty.
        /// </summary>
        public string PDF_Password;
        /// <summary>
        /// Assigned at the start of each Export call and passed to CoReports as option 12 by
        /// SetPdfOptionValue.
        /// </summary>
        public string PDF_Password_Security;
        /// <summary>
        /// Selects form and sections: 0 prints only the recipient copy from FILE_NAME, 1 prints the
        /// tax-office and recipient copies from admin_file_name, 2 prints the two
        /// salary-payment-report sections from admin_file_name prefixed with "2"; personal numbers
        /// are written only when this is 1 or more.
        /// </summary>
        public int file_type;
        /// <summary>
        /// Reset to false on every Export call and set true only after both tokens were obtained
        /// and the numbers were fetched; while false, SetFieldData reads the numbers from the
        /// database instead.
        /// </summary>
        private bool IsOmss = false;
        /// <summary>
        /// Set true as soon as the relation check passes, before any token request, so it can be
        /// true while IsOmss is false; SetFieldData consults it only on the IsOmss branch.
        /// </summary>
        private bool IsOmssRelation = false;
        //OMSSから帳票作成用配列
        private string[,] ApiIndividualNumbers;

        /// <summary>
        /// 源泉徴収票ＰＤＦ作成処理
        /// </summary>
        public int Export(DbConnectionDataModel dbConn, ref string Output_FileName)
        {
            //発行日
            OutputDate = DateTime.Now;
            // Assigned on every call, so option 12 in SetPdfOptionValue is set whatever the caller
            // supplied.
            PDF_Password_Security = "PDF_SECURITY_PASSWORD_PLACEHOLDER";

            //接続文字列の作成
            this.ConnectionString = this.GetDbConnectionString(dbConn);
            //OMSSから取得したマイナンバー使用フラグの初期化
            IsOmss = false;

            // dt holds the single slip record; dtKojinNumber and dtHoujin travel unchanged into
            // CreatePDF and SetFieldData, while dtSettingOmss and dtRelation are used only here.
            DataTable dt, dtHoujin, dtSettingOmss,dtRelation,dtKojinNumber;
            string relationCode;

            //データ取得
            using (SqlConnection conn = new SqlConnection(this.ConnectionString))
            {
                // The first connection serves only the main record and is closed before the second
                // block opens its own.
                conn.Open();
                dt = this.GetData(conn);
            }
            //データが取れない場合の処理
            if (dt.Rows.Count == 0)
            {
                // No active record for ID: nothing is queried further, no file is written and
                // Output_FileName stays untouched.
                return (int)ExportReturn.ERROR;
            }

            // An unboxing cast, so the column must come back as a 16-bit integer; any other type,
            // or a NULL, throws here and the exception leaves Export.
            syori_year = (Int16)dt.Rows[0]["SYORI_YEAR"];
            // The employee code from the record drives every later query, so the remaining lookups
            // use the code stored on the slip, not a value from the caller.
            SyainCode = dt.Rows[0]["SYAIN_NO"].ToString();

            #region マイナンバー指定処理(OMSSから取得)
            using (SqlConnection conn = new SqlConnection(this.ConnectionString))
            {
                conn.Open();
                // If any of the five lookups throws, the exception leaves Export, so no PDF is
                // written without the numbers it should hold.
                dtHoujin = GetData_Houjin(conn);
                dtSettingOmss = GetData_SettingOmss(conn);
                dtRelation = GetData_Relation(conn, SyainCode);
                dtKojinNumber = GetData_KojinNumber(conn, SyainCode);
                // Looks up a relation code for the employee; it is sent to the external
                // service unless RELATION_FLG is 0, and it is empty when there is no unique
                // non-empty match.
                relationCode = GetData_SyainCode_From_Relation(conn, SyainCode);
            }
            // Years before 2016 never contact the external service, so IsOmss stays false and
            // SetFieldData, which writes personal numbers only from 2016 anyway, never reads
            // ApiIndividualNumbers for them.
            if (syori_year >= 2016)
            {
                // OMSS使用フラグがON && Relationのチェックフラグがすべて1
                if (dtSettingOmss.Rows.Count == 1 && int.Parse(dtSettingOmss.Rows[0]["RIYOU_FLG"].ToString()) == 1)
                {
                    // Any failure while parsing the flags, decrypting settings or calling the
                    // service is caught and logged below, leaving IsOmss false so the stored
                    // numbers are used instead.
                    try
                    {
                        // Because && binds tighter than ||, this reads: RELATION_FLG is 0, or
                        // exactly one checked relation exists and RELATION_FLG is 1. Example:
                        // RELATION_FLG 1 with CNT 0 or 2 skips the service; RELATION_FLG 0
                        // proceeds whatever CNT is.
                        if (int.Parse(dtRelation.Rows[0]["RELATION_FLG"].ToString()) == 0
                            || int.Parse(dtRelation.Rows[0]["CNT"].ToString()) == 1 && int.Parse(dtRelation.Rows[0]["RELATION_FLG"].ToString()) == 1)
                        {
                            //マイナンバー使用フラグをTrueにする
                            IsOmssRelation = true;
                            //OMSS 通信クラスを生成
                            ApiIndividualNumbers apiIndividualNumbers = new ApiIndividualNumbers(
                                Decrypted(dtSettingOmss.Rows[0]["URL"].ToString()),
                                Decrypted(dtSettingOmss.Rows[0]["CERTIFICATE_PATH"].ToString()),
                                Decrypted(dtSettingOmss.Rows[0]["CERTIFICATE_PASSWORD"].ToString()),
                                Decrypted(dtSettingOmss.Rows[0]["OMSS_ID"].ToString()),
                                Decrypted(dtSettingOmss.Rows[0]["OMSS_PASSWORD"].ToString()),
                                Decrypted(dtSettingOmss.Rows[0]["TENANT_KEY"].ToString()),
                                Decrypted(dtSettingOmss.Rows[0]["ACCESS_KEY"].ToString()));
                            //OMSSトークン取得
                            string omss_certificaton_token = apiIndividualNumbers.FetchOmssCertificatonToken();
                            // Both tokens are requested before either is checked; the service
                            // class reports failure with the text "error" rather than an
                            // exception.
                            string omss_access_token = apiIndividualNumbers.FetchOmssAccessToken();
                            // On token failure the log line names which token failed and nothing
                            // else happens, so IsOmss stays false and the stored numbers are
                            // printed.
                            if (omss_certificaton_token == "error" || omss_access_token == "error")
                            {
                                //エラー処理
                                Logger.Write(string.Format("OMSS トークン取得失敗。:{0}{1}",
                                    omss_certificaton_token == "error" ? "error" : "",
                                    omss_access_token == "error" ? "error" : ""));
                            }
                            else
                            {
                                //OMSSからマイナンバー取得
                                if(int.Parse(dtRelation.Rows[0]["RELATION_FLG"].ToString()) == 0)
                                {
                                    // With RELATION_FLG 0 the employee's own code replaces the
                                    // looked-up relation code as the key sent to the service.
                                    relationCode = SyainCode;
                                }
                                // SetFieldData reads column 0 of this array, with row 0 for the
                                // employee, row 1 for the spouse and row GYOU_NUM - 1 for
                                // dependents and remarks, so the service must return rows in that
                                // order.
                                ApiIndividualNumbers = apiIndividualNumbers.FetchOmssIndividualNumbers(relationCode);
                                //OMSS帳票フラグをtrueに(一回でも行われなければfalseのままなのでNULLにしない)
                                IsOmss = true;
                            }
                        }
                    }
                    catch(Exception ex)
                    {
                        //エラー処理
                        Logger.Write(string.Format("マイナンバー例外。\r\n{1}", SyainCode, ExceptionHelper.ExceptionToString(ex))
                                       , @"Exception"
                                  );
                    }
                }
            }
            #endregion

            // CreateOutputFileName also tries to create the folder, so the check below fails only
            // when the folder is still missing after that attempt.
            OutputFileName = this.CreateOutputFileName(syori_year, SyainCode);
            if (!Directory.Exists(Path.GetDirectoryName(OutputFileName)))
            {
                // Returned before any PDF work starts; the external numbers fetched above are
                // simply discarded.
                return (int)ExportReturn.OUTPUTPATH_NOT_FOUND;
            }

            // The first attempt's exception is logged and swallowed, then the whole PDF is built
            // once more from the same tables and path.
            bool isRetry = false;
            try
            {
                // PDFファイルの作成
                this.CreatePDF(OutputFileName, dt, dtKojinNumber, dtHoujin);
            }
            catch (Exception ex)
            {
                Logger.Write(string.Format("処理中に例外が発生しました。\r\n{0}", ExceptionHelper.ExceptionToString(ex))
                                , @"Exception"
                            );
                // Only the flag is set here; the second attempt runs outside the catch so its
                // result decides the outcome.
                isRetry = true;
            }
            if (isRetry)
            {
                // An exception from this second attempt is not caught in Export and propagates to
                // the caller, so SUCCESS is returned only after one attempt finished.
                Logger.Write("PDF作成時に例外エラーが発生したため、再作成");
                this.CreatePDF(OutputFileName, dt, dtKojinNumber, dtHoujin);
            }
            // The ref argument is assigned only on success, so callers must not rely on it after
            // ERROR or OUTPUTPATH_NOT_FOUND.
            Output_FileName = OutputFileName;
            return (int)ExportReturn.SUCCESS;
        }

        /// <summary>
        /// DBから印刷用データを取得する
        /// </summary>
        /// <returns>印刷用データ</returns>
        private DataTable GetData(SqlConnection conn)
        {
            //クエリ取得
            var query = GetQuery();
            
            //コマンド生成
            SqlCommand cmd = conn.CreateCommand();
            // The SQL is static text and both values are passed as typed parameters rather than
            // being concatenated.
            cmd.CommandText = query;

            //パラメータの追加
            AddInParameter(cmd, "@ID", SqlDbType.Int, this.ID);
            // RECORD_STATUS 1 limits the result to active rows; other statuses give an empty
            // table, which Export turns into ERROR.
            AddInParameter(cmd, "@RECORD_STATUS", SqlDbType.Int, 1);

            //データの取得
            SqlDataAdapter adapter = new SqlDataAdapter(cmd);
            DataSet ds = new DataSet();
            // Fill creates a table even when no row matches, so Tables[0] below is always present
            // and may be empty.
            adapter.Fill(ds);

            // Export reads only row 0 of this table, so if several rows shared the ID the first
            // one returned would be printed.
            return ds.Tables[0];
        }

        /// <summary>
        /// 印刷処理用のクエリを取得する
        /// </summary>
        /// <returns>印刷処理用のクエリ</returns>
        private string GetQuery()
        {
            // The inner join drops any slip whose FORMAT_ID has no FSKD_GENSEN_FORMAT_FILE row,
            // which makes Export return ERROR; FILE_NAME and admin_file_name from that row choose
            // the form file in CreatePDF.
            string query = @"SELECT 
                A.ID
                ,A.APP_CD
                ,A.SYORI_KUBUN
                ,A.SYORI_YEAR
                ,A.PDF_COUNT
                ,A.PDF_FILE_ID
                ,A.PDF_FILE_PASSWORD
                ,A.PDF_ADMIN_COUNT
                ,A.PDF_FILE_ADMIN_ID
                ,A.PDF_FILE_ADMIN_PASSWORD
                ,A.TORIKOMI_ID
                ,A.FORMAT_ID
                ,A.KOUKAI_DATE
                ,A.SYAIN_NO
                ,A.HONNIN_ADDRESS1
                ,A.HONNIN_ADDRESS2
                ,A.HONNIN_ADDRESS3
                ,A.HONNIN_NAME
                ,A.HONNIN_FURIGANA
                ,A.JYUKYUSYA_NO
                ,A.POST_NAME
                ,A.SYUBETU
                ,A.SHIHARAI_KINGAKU
                ,A.SHIHARAI_KINGAKU_UTI
                ,A.KYUYOKOJYOGO_KINGAKU
                ,A.SYUTOKUKOJYO_KINGAKU
                ,A.GENSENTYOSYUZEI_KINGAKU
                ,A.GENSENTYOSYUZEI_KINGAKU_UTI
                ,A.KOJYOHAIGU_ARI
                ,A.KOJYOHAIGU_NASI
                ,A.KOJYOHAIGU_JYUARI
                ,A.KOJYOHAIGU_JYUNASI
                ,A.KOJYOHAIGU_ROJIN
                ,A.HAIGU_TOKUBETUKOJYO_KINGAKU
                ,A.KOJYOFUYO_TOKUTEI_NIN
                ,A.KOJYOFUYO_TOKUTEI_JYU
                ,A.KOJYOFUYO_ROJIN_UTI
                ,A.KOJYOFUYO_ROJIN_NIN
                ,A.KOJYOFUYO_ROJIN_JYU
                ,A.KOJYOFUYO_SONOTA_NIN
                ,A.KOJYOFUYO_SONOTA_JYU
                ,A.SYOGAISYA_TOKUBETU_UTI
                ,A.SYOGAISYA_TOKUBETU_NIN
                ,A.SYOGAISYA_SONOTA_NIN
                ,A.SYAKAIHOKENRYO_KINGAKU
                ,A.SYAKAIHOKENRYO_KINGAKU_UTI
                ,A.SEIMEIHOKENRYO_KOJYO_KINGAKU
                ,A.JISINHOKENRYO_KOJYO_KINGAKU
                ,A.JYUTAKU_KOJYO_KINGAKU
                ,A.HAIGU_GOUKEISYUTOKU_KINGAKU
                ,A.KOJINNENKIN_KINGAKU
                ,A.TYOKISONPO_KINGAKU
                ,A.FUYO_16MIMAN
                ,A.MISEINENSYA
                ,A.GAIKOKUJIN
                ,A.SIBOTAISYOKU
                ,A.SAIGAISYA
                ,A.OTURAN
                ,A.HONNIN_SYOGAISYA_TOKUBETU
                ,A.HONNIN_SYOGAISYA_SONOTA
                ,A.KAFU_IPPAN
                ,A.KAFU_TOKUBETU
                ,A.KAFU
                ,A.KINROUGAKUSEI
                ,A.TYUTO_DISP
                ,A.TYUTO_KUBUN
                ,A.TYUTO_SYUSYOKU_DATE
                ,A.TYUTO_TAISYOKU_DATE
                ,A.JYUKYUSYA_BIRTH_DATE
                ,A.SHIHARAISYA_ADDRESS1
                ,A.SHIHARAISYA_ADDRESS2
                ,A.SHIHARAISYA_ADDRESS3
                ,A.SHIHARAISYA_NAME
                ,A.SHIHARAISYA_PHONE_NO
                ,A.KOKUMINNENKIN_KINGAKU
                ,A.JYUTAKU_KOJYO_KANO_KINGAKU
                ,A.JYUTAKU_KYOJYUKAISI_DATE_1
                ,A.JYUTAKU_ZANDAKA_KINGAKU_1
                ,A.JYUTAKU_ZANDAKA_MOJI_1
                ,A.JYUTAKU_KOJYO_FUKUSU
                ,A.JYUTAKU_KYOJYUKAISI_DATE_2
                ,A.JYUTAKU_ZANDAKA_KINGAKU_2
                ,A.JYUTAKU_ZANDAKA_MOJI_2
                ,A.TYOSYUYUYOZEI_KINGAKU
                ,A.ZENSYOKU_KAISYA_NAME
                ,A.ZENSYOKU_JYUSYO
                ,A.ZENSYOKU_TAISYOKU_DATE
                ,A.ZENSYOKU_SYUNYU_KINGAKU
                ,A.ZENSYOKU_SYAKAIHOKEN_KINGAKU
                ,A.ZENSYOKU_SYUTOKUZEI_KINGAKU
                ,A.FUYOSINZOKU_NAME
                ,A.TEKIYO
                ,A.seiriran_1
                ,A.seiriran_2
                ,A.INSERT_USER
                ,A.UPDATE_USER
                ,A.INSERT_DATE
                ,A.UPDATE_DATE
                ,A.RECORD_STATUS
                ,A.new_seimeihoken_kingaku
                ,A.old_seimeihoken_kingaku
                ,A.kaigoiryouhoken_kingaku
                ,A.new_kojinnenkin_kingaku
                ,A.old_kojinnenkin_kingaku
                ,A.HAIGUSHA_KANA
                ,A.HAIGUSHA_NAME
                ,A.HAIGUSHA_KYOJUSHA_KUBUN
                ,A.FUYOSHINZOKU1_KANA
                ,A.FUYOSHINZOKU1_NAME
                ,A.FUYOSHINZOKU1_KYOJUSHA_KUBUN
                ,A.FUYOSHINZOKU2_KANA
                ,A.FUYOSHINZOKU2_NAME
                ,A.FUYOSHINZOKU2_KYOJUSHA_KUBUN
                ,A.FUYOSHINZOKU3_KANA
                ,A.FUYOSHINZOKU3_NAME
                ,A.FUYOSHINZOKU3_KYOJUSHA_KUBUN
                ,A.FUYOSHINZOKU4_KANA
                ,A.FUYOSHINZOKU4_NAME
                ,A.FUYOSHINZOKU4_KYOJUSHA_KUBUN
                ,A.FUYO_16MIMAN_SINZOKU1_KANA
                ,A.FUYO_16MIMAN_SINZOKU1_NAME
                ,A.FUYO_16MIMAN_SINZOKU1_KYOJUSHA_KUBUN
                ,A.FUYO_16MIMAN_SINZOKU2_KANA
                ,A.FUYO_16MIMAN_SINZOKU2_NAME
                ,A.FUYO_16MIMAN_SINZOKU2_KYOJUSHA_KUBUN
                ,A.FUYO_16MIMAN_SINZOKU3_KANA
                ,A.FUYO_16MIMAN_SINZOKU3_NAME
                ,A.FUYO_16MIMAN_SINZOKU3_KYOJUSHA_KUBUN
                ,A.FUYO_16MIMAN_SINZOKU4_KANA
                ,A.FUYO_16MIMAN_SINZOKU4_NAME
                ,A.FUYO_16MIMAN_SINZOKU4_KYOJUSHA_KUBUN
                ,A.HIKYOJUSHA_SHINZOKU
                ,A.FUYOSHINZOKU1_GYOU_NUM
                ,A.FUYOSHINZOKU2_GYOU_NUM
                ,A.FUYOSHINZOKU3_GYOU_NUM
                ,A.FUYOSHINZOKU4_GYOU_NUM
                ,A.FUYO_16MIMAN_SINZOKU1_GYOU_NUM
                ,A.FUYO_16MIMAN_SINZOKU2_GYOU_NUM
                ,A.FUYO_16MIMAN_SINZOKU3_GYOU_NUM
                ,A.FUYO_16MIMAN_SINZOKU4_GYOU_NUM
                ,A.BIKO1_GYOU_NUM
                ,A.BIKO2_GYOU_NUM
                ,A.BIKO3_GYOU_NUM
                ,A.BIKO4_GYOU_NUM
                ,A.BIKO5_GYOU_NUM
                ,A.BIKO6_GYOU_NUM
                ,A.BIKO7_GYOU_NUM
                ,A.BIKO8_GYOU_NUM
                ,A.BIKO9_GYOU_NUM
                ,A.BIKO10_GYOU_NUM
                ,A.FUYO_16MIMAN_BIKO1_GYOU_NUM
                ,A.FUYO_16MIMAN_BIKO2_GYOU_NUM
                ,A.FUYO_16MIMAN_BIKO3_GYOU_NUM
                ,A.FUYO_16MIMAN_BIKO4_GYOU_NUM
                ,A.FUYO_16MIMAN_BIKO5_GYOU_NUM
                ,A.FUYO_16MIMAN_BIKO6_GYOU_NUM
                ,A.FUYO_16MIMAN_BIKO7_GYOU_NUM
                ,A.FUYO_16MIMAN_BIKO8_GYOU_NUM
                ,A.FUYO_16MIMAN_BIKO9_GYOU_NUM
                ,A.FUYO_16MIMAN_BIKO10_GYOU_NUM
                ,B.FILE_NAME
                ,B.admin_file_name
            FROM FSKD_GENSEN AS A
            INNER JOIN FSKD_GENSEN_FORMAT_FILE B
                ON A.FORMAT_ID = B.ID
            WHERE A.ID = @ID               
                AND A.RECORD_STATUS = @RECORD_STATUS";

            return query;
        }

        /// <summary>
        /// 出力ファイル名を組み上げる.
        /// </summary>
        /// <param name="syori_year"></param>
        /// <param name="syain_code"></param>
        /// <returns></returns>
        private string CreateOutputFileName(int syori_year, string syain_code)
        {
            //保存パスに指定ファイル名を付けて帳票出力用の名前を作る
            string path = this.PDF_Path;                        
            // The timestamp format gives fifteen digits: two-digit year, month, day, hour, minute,
            // second and milliseconds. Example: year 2016 and code "A001" give "2016_A001_源泉徴収票_"
            // followed by those fifteen digits and ".pdf".
            string outputName = string.Format(FILE_NAME_FORMATTER, syori_year, syain_code, OutputDate.ToString("yyMMddHHmmssfff"));
            // Path.Combine throws when PDF_Path is null, so the caller must set it before Export.
            path = Path.Combine(path, outputName);
            //ディレクトリが存在しない場合は作る
            if (!Directory.Exists(path)) Directory.CreateDirectory(Path.GetDirectoryName(path));
            // The full file path is returned; Export both checks its folder and passes it as the
            // output target of CreatePDF.
            return path;
        }

        /// <summary>
        /// PDF出力値設定処理
        /// </summary>
        /// <param name="value"></param>
        /// <param name="retstring"></param>
        /// <returns></returns>
        private string GetPDFOutPutString(string value, string retstring)
        {
            // Turns a stored flag into a mark: only the exact text "1" prints retstring; null,
            // empty, "0" or any other text prints nothing. Example: "1" with mark "○" yields "○".
            if (string.IsNullOrEmpty(value))
                return string.Empty;
            
            // The comparison is on text, so a numeric column whose ToString gives "1" works while
            // "1.0" or "true" would not print.
            switch (value)
            {
                case "1":
                    return retstring;
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// 日付を年号、年月日に分割する.
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private string[] GetDatetimeString(string value)
        {
            // Four slots: era name, year within the era, month, day; callers test slot 0 to know
            // whether a date was parsed.
            string[] ret_str = { string.Empty, string.Empty, string.Empty, string.Empty };

            // Empty input returns four empty strings, which callers treat the same as an
            // unparseable date.
            if (string.IsNullOrEmpty(value))
                return ret_str;

            //和暦
            CultureInfo culture_info = new CultureInfo("ja-JP", true);
            // With the Japanese calendar, "gg" gives the era name and "yy" the year within the era
            // rather than the Gregorian year. Example: 2016 gives year "28".
            culture_info.DateTimeFormat.Calendar = new JapaneseCalendar();
            DateTime date;
            // TryParse uses the thread's current culture, not culture_info, so the input must be
            // readable in that culture; culture_info is used only for formatting.
            if (DateTime.TryParse(value, out date))
            {
                // Formats are applied one by one so each part lands in its own slot and its own
                // form field.
                ret_str[0] = date.ToString("gg", culture_info);      //元号
                ret_str[1] = date.ToString("yy", culture_info);      //年
                ret_str[2] = date.ToString("MM", culture_info);      //月
                ret_str[3] = date.ToString("dd", culture_info);      //日

                // Both paths return the same array; on a failed parse all four slots stay empty.
                return ret_str;
            }
            // Reached only when parsing fails; every slot is still empty.
            return ret_str;
        }

        #region ユーティリティ

        /// <summary>
        /// SqlCommandにパラメータを追加し、値の設定も行う
        /// </summary>
        /// <param name="cmd">クエリ</param>
        /// <param name="name">クエリのパラメータ変数名）</param>
        /// <param name="type">型</param>
        /// <param name="value">クエリのパラメータ値</param>
        private void AddInParameter(SqlCommand cmd, string name, SqlDbType type, object value)
        {
            // The type is fixed explicitly so SQL Server receives the declared type rather than
            // one inferred from the value; the value is assigned by name afterwards.
            cmd.Parameters.Add(name, type);
            cmd.Parameters[name].Value = value;
        }

        /// <summary>
        /// SqlCommandに出力パラメータを追加する.
        /// </summary>
        /// <param name="cmd">クエリ</param>
        /// <param name="name">クエリのパラメータ変数名</param>
        /// <param name="type">型</param>
        /// <param name="size">サイズ</param>
        private void AddOutParameter(SqlCommand cmd, string name, SqlDbType type, int size)
        {
            cmd.Parameters.Add(name, type, size);
            cmd.Parameters[name].Direction = ParameterDirection.Output;
        }

        /// <summary>
        /// SqlCommandにパラメータを追加し値の設定もする
        /// DateTimeに対応
        /// </summary>
        /// <param name="cmd">クエリ</param>
        /// <param name="name">クエリのパラメータ変数名</param>
        /// <param name="value">クエリのパラメータ値</param>
        private void AddInDatetimeParameter(SqlCommand cmd, string name, DateTime value)
        {
            cmd.Parameters.Add(name, System.Data.SqlDbType.DateTime);
            //DateTimeの場合、MinValueのときはDBNull.Valueを登録
            if (value == DateTime.MinValue)
                cmd.Parameters[name].Value = DBNull.Value;
            else
                cmd.Parameters[name].Value = value;
        }

        /// <summary>
        /// DB接続モデルから接続文字列を作成する.
        /// </summary>
        /// <param name="dbConn"></param>
        /// <returns></returns>
        private string GetDbConnectionString(DbConnectionDataModel dbConn)
        {
            // Builds a SQL Server login string; Integrated Security is false, so the uid and pwd
            // values from the model are what authenticate the connection.
            string conStr = string.Format("Database={0};Server={1};uid={2};pwd={3};Integrated Security=false;",
                        dbConn.DbName, dbConn.ServerName, dbConn.DbUserName, dbConn.DbPassword);

            return conStr;
        }

        #endregion ユーティリティ


        #region CoReports操作処理

        /// <summary>
        /// 源泉徴収票書類作成処理
        /// </summary>
        /// <param name="output_path">ＰＤＦ出力先</param>
        /// <param name="dt">データテーブル</param>
        /// <param name="dtKojinNumber">個人番号情報</param>
        /// <param name="dtHoujin">法人番号情報</param>
        private void CreatePDF(string output_path, DataTable dt,DataTable dtKojinNumber,DataTable dtHoujin)
        {            
            // Both COM objects start null so the cleanup blocks below can tell which ones were
            // created.
            CoReportsU.CrDrawClass printer = null;
            CoReportsU.CrForm form = null;
            int iRet = 0;

            //プリンタオブジェクトを作成
            printer = new CoReportsU.CrDrawClass();
            // The drawing object must be initialised before options are set or output is started.
            printer.Initialize();

            //出力オプションの設定
            printer.Flags = 81;

            // Starts PDF output to the final path; a non-success code becomes an exception, which
            // Export's retry logic catches on the first attempt.
            iRet = printer.StartOption((int)CoReportsConstant.CrOutputMediaType.cromediaPDF, output_path);
            if (!iRet.Equals((int)CoReportsConstant.CrErrorCodes.crError_ERROR_SUCCESS))
            {
                if (System.Runtime.InteropServices.Marshal.IsComObject(printer)) System.Runtime.InteropServices.Marshal.ReleaseComObject(printer);
                throw new ApplicationException(string.Format("StartOptionでエラーが発生しました。CoReportsエラーコード{0}", iRet));
            }

            // Default form is FILE_NAME; file_type 1 switches to admin_file_name and 2 to
            // admin_file_name prefixed with "2". Example: admin_file_name "abc" with file_type 2
            // gives "Form\2abc". Any other value keeps FILE_NAME.
            string form_name = @"Form\" + dt.Rows[0]["FILE_NAME"].ToString();
            if (file_type == 1)
                form_name = @"Form\" + dt.Rows[0]["admin_file_name"].ToString();
            else if (file_type == 2)
                form_name = @"Form\2" + dt.Rows[0]["admin_file_name"].ToString();

            // The form is resolved against the entry assembly's folder, not the working directory,
            // so the Form folder must sit next to the executable.
            Assembly assembly = Assembly.GetEntryAssembly();
            // The trailing separator makes the Uri treat the folder as a directory; without it the
            // relative path would replace the last folder name.
            Uri_Assembly = new Uri((Path.GetDirectoryName(assembly.Location) + @"\"));
            Uri uri = new Uri(Uri_Assembly,form_name);
            // LocalPath turns the file URI back into an ordinary path that OpenForm accepts.
            FormFilePath = uri.LocalPath;

            // The outer finally always releases the drawing object; the inner catch aborts the
            // started output on any failure before the exception moves on.
            try
            {
                try
                {
                    //帳票フォームオブジェクトを作成（オープン）
                    form = printer.OpenForm(FormFilePath);
                    // This inner finally closes and releases the form even when filling or
                    // printing fails, before the outer handlers run.
                    try
                    {
                        //印刷オプションの設定
                        this.SetPrinterConfig(printer.Printer);
                        //PDFオプションの設定
                        this.SetPdfOptionValue(printer, DOCUMENT_TITLE);
                        //レイヤの状態を設定
                        this.SetLayerOption(form);
                        //PDFのサイズをフォームのサイズにあわせる
                        printer.Printer.SetFormSize(form);

                        // PDFの作成
                        this.SetFieldData(form, dt.Rows[0],dtKojinNumber,dtHoujin);

                        //印刷
                        iRet = form.PrintOut();

                        // PrintOut returns an error code rather than throwing, so it is checked
                        // and turned into an exception that triggers AbortOption below.
                        if (!iRet.Equals((int)CoReportsConstant.CrErrorCodes.crError_ERROR_SUCCESS))
                            throw new ApplicationException("PrintOutでエラーが発生しました。(" + iRet + ")");
                    }
                    finally
                    {
                        // The form is closed and its COM reference released before EndOption, so
                        // the document is finished only after the form is gone.
                        form.Close();
                        //オブジェクトの解放
                        if (System.Runtime.InteropServices.Marshal.IsComObject(form)) System.Runtime.InteropServices.Marshal.ReleaseComObject(form);
                        // Clearing the reference keeps the released COM object from being used
                        // again.
                        form = null;
                    }

                    // EndOption completes the PDF started by StartOption; it runs only when
                    // filling and printing succeeded.
                    iRet = printer.EndOption();

                    // A failed completion is treated like any other error and leads to AbortOption
                    // in the catch below.
                    if (!iRet.Equals((int)CoReportsConstant.CrErrorCodes.crError_ERROR_SUCCESS))
                    {
                        throw new ApplicationException(string.Format("EndOptionでエラーが発生しました。CoReportsエラーコード{0}", iRet));
                    }
                }
                catch
                {
                    // AbortOption cancels the output started by StartOption; the bare throw then
                    // keeps the original exception and stack trace for Export.
                    printer.AbortOption();
                    throw;
                }
            }
            finally
            {
                // Runs on success and on failure, so the drawing object's COM reference is
                // released exactly once per call.
                if (System.Runtime.InteropServices.Marshal.IsComObject(printer)) System.Runtime.InteropServices.Marshal.ReleaseComObject(printer);
                printer = null;
            }
        }

        /// <summary>
        /// 印刷オプションを設定する
        /// </summary>
        /// <param name="printer"></param>
        public void SetPrinterConfig(CoReportsCoreU.CrPrinter printer)
        {
            //用紙サイズ差し替え後だと比率の最適化が効かないのでここで行う（なにもしないと自動縮小する）
            printer.PrintScale = 100;
        }

        /// <summary>
        /// PDFのオプションを設定する
        /// 標準的なセキュリティーを設定
        /// </summary>
        /// <remarks>
        /// 出力モード
        /// モードごとにオプションのインデックスがちがう
        /// パスワード設定の種類を指定する
        /// PDF
        ///     パスワード設定の種類（1:文書を開くときにパスワードを要求する / 2:印刷や文書の編集時にパスワードを要求する）
        /// </remarks>
        /// <param name="draw"></param>
        public void SetPdfOptionValue(CoReportsU.CrDraw draw, string document_title)
        {
            //文書タイトルの設定
            draw.set_OptionValue(0, document_title);
            //文書題名の設定
            draw.set_OptionValue(1, "");
            //文書作成者の設定
            draw.set_OptionValue(2, "");
            //文書ｷｰﾜｰﾄﾞの設定
            draw.set_OptionValue(3, "");
            //文書作成ﾌﾟﾛｸﾞﾗﾑ名の設定
            draw.set_OptionValue(4, "CoReports FormEditor");
            //文書出力ﾌﾟﾛｸﾞﾗﾑ名の設定
            draw.set_OptionValue(5, "CoReports CrDraw");
            //PDFバージョン：Acrobat5
            draw.set_OptionValue(6, 0);
            //フォント埋め込みオン
            draw.set_OptionValue(7, false);
            //ビットマップ解像度(96dpi)
            draw.set_OptionValue(8, 96);
            //JPEG品質固定
            draw.set_OptionValue(9, 0);
            //画像の圧縮方式:可逆
            draw.set_OptionValue(10, 0);
            //パスワードのセット
            draw.set_OptionValue(12, PDF_Password_Security);

            // Option 13 is left unset when no caller password is given, so then only the option 12
            // value is passed to the PDF output.
            if(!string.IsNullOrEmpty(PDF_Password))
            {
                draw.set_OptionValue(13, PDF_Password);
            }
            //ページ圧縮のONOFF
            draw.set_OptionValue(15, 1);
        }

        /// <summary>
        /// 印刷オプションで使われるレイヤの表示/非表示を設定
        /// </summary>
        /// <param name="form">帳票操作オブジェクト</param>
        private void SetLayerOption(CoReportsU.CrForm form)
        {
            // All three print layers are switched on so the output carries the entered data
            // together with the form's own lines and fixed text.
            form.CrLayers["データ1"].VisibleAtPrint = true;
            form.CrLayers["罫線1"].VisibleAtPrint = true;
            form.CrLayers["固定文字列1"].VisibleAtPrint = true;
        }

        /// <summary>
        /// PDFにデータをセットする
        /// </summary>
        /// <param name="form">帳票操作オブジェクト</param>
        /// <param name="drHeader">源泉徴収データ</param>
        private void SetFieldData(CoReportsU.CrForm form,DataRow drHeader,DataTable dtKojinNumber, DataTable dtHoujin)
        {
            // The default mark is used for years up to 2015; from 2016 it is replaced by a circle.
            string mark = "*";
            string[] datevalue;
            string[] sekininsya;        //出力対象の書類

            // Builds 1 January of the processing year only to get the era year for the "_年分"
            // fields. Example: 2016 yields "28".
            datevalue = GetDatetimeString(syori_year.ToString() + "/" + "01" + "/" + "01");

            if (syori_year > 2015)
                mark = "○";

            // 受給者交付用のみ
            if (file_type == 0)
            {
                // Only the recipient section prefix is filled; no personal numbers are written for
                // it later.
                sekininsya = new string[] { "源泉徴収表_受給者交付用" };
                form.CrObjects[sekininsya[0] + "_年分"].Text = datevalue[1];
            }
            // 税務署提出用・受給者交付用
            else if (file_type == 1)
            {
                // Both slip sections get the era year; the salary-report sections are added only
                // for years before 2016.
                sekininsya = new string[] { "源泉徴収表_税務署提出用" , "源泉徴収表_受給者交付用" };
                form.CrObjects[sekininsya[0] + "_年分"].Text = datevalue[1];
                form.CrObjects[sekininsya[1] + "_年分"].Text = datevalue[1];
                // Before 2016 the tax-office filing columns are written here once; from 2016 they
                // are written inside the loop after the personal numbers.
                if(syori_year < 2016)
                {
                    sekininsya = new string[] { "源泉徴収表_税務署提出用", "源泉徴収表_受給者交付用" , "給与支払報告書1" , "給与支払報告書2"};
                    form.CrObjects[sekininsya[0] + "_整理欄1"].Text = drHeader["seiriran_1"].ToString();
                    form.CrObjects[sekininsya[0] + "_整理欄2"].Text = drHeader["seiriran_2"].ToString();
                }
            }
            else
            {
                // Any file_type other than 0 and 1 fills the two salary-payment-report sections,
                // and no "_年分" field is set for them.
                sekininsya = new string[] { "給与支払報告書1" , "給与支払報告書2"};
            }
            // Every object name is a section prefix plus a fixed suffix, so the form must contain
            // each named object for every section in the list.
            foreach (string seki in sekininsya)
            {
                //支払を受ける者_住所等
                form.CrObjects[seki + "_支払を受ける者_住所1"].Text = drHeader["HONNIN_ADDRESS1"].ToString();
                form.CrObjects[seki + "_支払を受ける者_住所2"].Text = drHeader["HONNIN_ADDRESS2"].ToString();
                form.CrObjects[seki + "_支払を受ける者_住所3"].Text = drHeader["HONNIN_ADDRESS3"].ToString();
                form.CrObjects[seki + "_氏名"].Text = drHeader["HONNIN_NAME"].ToString();
                form.CrObjects[seki + "_フリガナ"].Text = drHeader["HONNIN_FURIGANA"].ToString();

                //源泉徴収票
                form.CrObjects[seki + "_受給者番号"].Text = drHeader["JYUKYUSYA_NO"].ToString();
                form.CrObjects[seki + "_役職名"].Text = drHeader["POST_NAME"].ToString();
                form.CrObjects[seki + "_種別"].Text = drHeader["SYUBETU"].ToString();

                // Amounts are left blank when the column is empty or exactly "0"; only that exact
                // text is suppressed, so "0.00" would still print.
                if (drHeader["SHIHARAI_KINGAKU"].ToString() != string.Empty && drHeader["SHIHARAI_KINGAKU"].ToString() != "0")
                    form.CrObjects[seki + "_支払金額"].Text = drHeader["SHIHARAI_KINGAKU"].ToString();

                if (drHeader["KYUYOKOJYOGO_KINGAKU"].ToString() != string.Empty && drHeader["KYUYOKOJYOGO_KINGAKU"].ToString() != "0")
                    form.CrObjects[seki + "_給与所得控除後の金額"].Text = drHeader["KYUYOKOJYOGO_KINGAKU"].ToString();

                if (drHeader["SYUTOKUKOJYO_KINGAKU"].ToString() != string.Empty && drHeader["SYUTOKUKOJYO_KINGAKU"].ToString() != "0")
                    form.CrObjects[seki + "_所得控除の額の合計額"].Text = drHeader["SYUTOKUKOJYO_KINGAKU"].ToString();

                if (drHeader["GENSENTYOSYUZEI_KINGAKU"].ToString() != string.Empty && drHeader["GENSENTYOSYUZEI_KINGAKU"].ToString() != "0")
                    form.CrObjects[seki + "_源泉徴収税額"].Text = drHeader["GENSENTYOSYUZEI_KINGAKU"].ToString();

                if (drHeader["SHIHARAI_KINGAKU_UTI"].ToString() != string.Empty && drHeader["SHIHARAI_KINGAKU_UTI"].ToString() != "0")
                    form.CrObjects[seki + "_支払金額内書"].Text = drHeader["SHIHARAI_KINGAKU_UTI"].ToString();

                if (drHeader["GENSENTYOSYUZEI_KINGAKU_UTI"].ToString() != string.Empty && drHeader["GENSENTYOSYUZEI_KINGAKU_UTI"].ToString() != "0")
                    form.CrObjects[seki + "_源泉徴収税額内書"].Text = drHeader["GENSENTYOSYUZEI_KINGAKU_UTI"].ToString();

                //控除対象配偶者の有無等
                form.CrObjects[seki + "_控除対象配偶者の有無等_有"].Text = this.GetPDFOutPutString(drHeader["KOJYOHAIGU_ARI"].ToString(),mark);
                form.CrObjects[seki + "_控除対象配偶者の有無等_従有"].Text = this.GetPDFOutPutString(drHeader["KOJYOHAIGU_JYUARI"].ToString(),mark);
                form.CrObjects[seki + "_控除対象配偶者の有無等_老人"].Text = this.GetPDFOutPutString(drHeader["KOJYOHAIGU_ROJIN"].ToString(),mark);

                // The "従無" and "無" spouse boxes are filled only for years before 2016; later years
                // leave them untouched.
                if (syori_year < 2016)
                {
                    form.CrObjects[seki + "_控除対象配偶者の有無等_従無"].Text = this.GetPDFOutPutString(drHeader["KOJYOHAIGU_JYUNASI"].ToString(),mark);
                    form.CrObjects[seki + "_控除対象配偶者の有無等_無"].Text = this.GetPDFOutPutString(drHeader["KOJYOHAIGU_NASI"].ToString(),mark);
                }

                if (drHeader["HAIGU_TOKUBETUKOJYO_KINGAKU"].ToString() != string.Empty && drHeader["HAIGU_TOKUBETUKOJYO_KINGAKU"].ToString() != "0")
                    form.CrObjects[seki + "_配偶者特別控除の額"].Text = drHeader["HAIGU_TOKUBETUKOJYO_KINGAKU"].ToString();

                //扶養親族数
                form.CrObjects[seki + "_扶養親族の数_特定_人"].Text = drHeader["KOJYOFUYO_TOKUTEI_NIN"].ToString();
                // Dependent counts are copied as text without suppression, so "0" prints as 0
                // unlike the amount fields.
                form.CrObjects[seki + "_扶養親族の数_特定_従人"].Text = drHeader["KOJYOFUYO_TOKUTEI_JYU"].ToString();
                form.CrObjects[seki + "_扶養親族の数_老人_内"].Text = drHeader["KOJYOFUYO_ROJIN_UTI"].ToString();
                form.CrObjects[seki + "_扶養親族の数_老人_人"].Text = drHeader["KOJYOFUYO_ROJIN_NIN"].ToString();
                form.CrObjects[seki + "_扶養親族の数_老人_従人"].Text = drHeader["KOJYOFUYO_ROJIN_JYU"].ToString();
                form.CrObjects[seki + "_扶養親族の数_その他_人"].Text = drHeader["KOJYOFUYO_SONOTA_NIN"].ToString();
                form.CrObjects[seki + "_扶養親族の数_その他_従人"].Text = drHeader["KOJYOFUYO_SONOTA_JYU"].ToString();

                //障害者
                form.CrObjects[seki + "_障害者の数_特別_内"].Text = drHeader["SYOGAISYA_TOKUBETU_UTI"].ToString();
                form.CrObjects[seki + "_障害者の数_特別_人"].Text = drHeader["SYOGAISYA_TOKUBETU_NIN"].ToString();
                form.CrObjects[seki + "_障害者の数_その他_人"].Text = drHeader["SYOGAISYA_SONOTA_NIN"].ToString();

                // The amount-within column of the social insurance total feeds the small-business
                // mutual aid field.
                if (drHeader["SYAKAIHOKENRYO_KINGAKU"].ToString() != string.Empty && drHeader["SYAKAIHOKENRYO_KINGAKU"].ToString() != "0")
                    form.CrObjects[seki + "_社会保険料等の金額"].Text = drHeader["SYAKAIHOKENRYO_KINGAKU"].ToString();

                if (drHeader["SYAKAIHOKENRYO_KINGAKU_UTI"].ToString() != string.Empty && drHeader["SYAKAIHOKENRYO_KINGAKU_UTI"].ToString() != "0")
                    form.CrObjects[seki + "_小規模企業共済等額"].Text = drHeader["SYAKAIHOKENRYO_KINGAKU_UTI"].ToString();

                if (drHeader["SEIMEIHOKENRYO_KOJYO_KINGAKU"].ToString() != string.Empty && drHeader["SEIMEIHOKENRYO_KOJYO_KINGAKU"].ToString() != "0")
                    form.CrObjects[seki + "_生命保険料の控除額"].Text = drHeader["SEIMEIHOKENRYO_KOJYO_KINGAKU"].ToString();

                // JISINHOKENRYO_KOJYO_KINGAKU feeds the damage insurance deduction field.
                if (drHeader["JISINHOKENRYO_KOJYO_KINGAKU"].ToString() != string.Empty && drHeader["JISINHOKENRYO_KOJYO_KINGAKU"].ToString() != "0")
                    form.CrObjects[seki + "_損害保険料の控除額"].Text = drHeader["JISINHOKENRYO_KOJYO_KINGAKU"].ToString();

                if (drHeader["JYUTAKU_KOJYO_KINGAKU"].ToString() != string.Empty && drHeader["JYUTAKU_KOJYO_KINGAKU"].ToString() != "0")
                    form.CrObjects[seki + "_住宅取得等特別控除額"].Text = drHeader["JYUTAKU_KOJYO_KINGAKU"].ToString();

                if (drHeader["HAIGU_GOUKEISYUTOKU_KINGAKU"].ToString() != string.Empty && drHeader["HAIGU_GOUKEISYUTOKU_KINGAKU"].ToString() != "0")
                    form.CrObjects[seki + "_配偶者の合計所得"].Text = drHeader["HAIGU_GOUKEISYUTOKU_KINGAKU"].ToString();

                // From 2012 the new and old life and pension amounts plus nursing-medical
                // insurance are printed separately and only when non-zero; up to 2011 a single
                // pension field is printed unconditionally.
                if (syori_year > 2011)
                {
                    if (drHeader["new_seimeihoken_kingaku"].ToString() != string.Empty && drHeader["new_seimeihoken_kingaku"].ToString() != "0")
                        form.CrObjects[seki + "_新生命保険料の金額"].Text = drHeader["new_seimeihoken_kingaku"].ToString();

                    if (drHeader["old_seimeihoken_kingaku"].ToString() != string.Empty && drHeader["old_seimeihoken_kingaku"].ToString() != "0")
                        form.CrObjects[seki + "_旧生命保険料の金額"].Text = drHeader["old_seimeihoken_kingaku"].ToString();

                    if (drHeader["kaigoiryouhoken_kingaku"].ToString() != string.Empty && drHeader["kaigoiryouhoken_kingaku"].ToString() != "0")
                        form.CrObjects[seki + "_介護医療保険料の金額"].Text = drHeader["kaigoiryouhoken_kingaku"].ToString();

                    if (drHeader["new_kojinnenkin_kingaku"].ToString() != string.Empty && drHeader["new_kojinnenkin_kingaku"].ToString() != "0")
                        form.CrObjects[seki + "_新個人年金保険料の金額"].Text = drHeader["new_kojinnenkin_kingaku"].ToString();

                    if (drHeader["old_kojinnenkin_kingaku"].ToString() != string.Empty && drHeader["old_kojinnenkin_kingaku"].ToString() != "0")
                        form.CrObjects[seki + "_旧個人年金保険料の金額"].Text = drHeader["old_kojinnenkin_kingaku"].ToString();
                }
                else
                {
                    form.CrObjects[seki + "_個人年金保険料の金額"].Text = drHeader["KOJINNENKIN_KINGAKU"].ToString();
                }
                if (drHeader["TYOKISONPO_KINGAKU"].ToString() != string.Empty && drHeader["TYOKISONPO_KINGAKU"].ToString() != "0")
                    form.CrObjects[seki + "_長期損害保険料の金額"].Text = drHeader["TYOKISONPO_KINGAKU"].ToString();

                // The under-16 dependent count is copied as text, zero included.
                form.CrObjects[seki + "_16歳未満扶養親族"].Text = drHeader["FUYO_16MIMAN"].ToString();
                form.CrObjects[seki + "_未成年者"].Text = this.GetPDFOutPutString(drHeader["MISEINENSYA"].ToString(),mark);
                form.CrObjects[seki + "_外国人"].Text = this.GetPDFOutPutString(drHeader["GAIKOKUJIN"].ToString(),mark);
                form.CrObjects[seki + "_死亡退職"].Text = this.GetPDFOutPutString(drHeader["SIBOTAISYOKU"].ToString(),mark);
                form.CrObjects[seki + "_災害者"].Text = this.GetPDFOutPutString(drHeader["SAIGAISYA"].ToString(),mark);
                form.CrObjects[seki + "_乙欄"].Text = this.GetPDFOutPutString(drHeader["OTURAN"].ToString(),mark);
                form.CrObjects[seki + "_本人が障害者_特別"].Text = this.GetPDFOutPutString(drHeader["HONNIN_SYOGAISYA_TOKUBETU"].ToString(),mark);
                form.CrObjects[seki + "_本人が障害者_その他"].Text = this.GetPDFOutPutString(drHeader["HONNIN_SYOGAISYA_SONOTA"].ToString(),mark);
                form.CrObjects[seki + "_寡婦_一般"].Text = this.GetPDFOutPutString(drHeader["KAFU_IPPAN"].ToString(),mark);
                form.CrObjects[seki + "_寡婦_特別"].Text = this.GetPDFOutPutString(drHeader["KAFU_TOKUBETU"].ToString(),mark);
                form.CrObjects[seki + "_寡夫"].Text = this.GetPDFOutPutString(drHeader["KAFU"].ToString(),mark);
                form.CrObjects[seki + "_勤労学生"].Text = this.GetPDFOutPutString(drHeader["KINROUGAKUSEI"].ToString(),mark);

                //中途就・退職
                string strDate = string.Empty;
                // TYUTO_KUBUN "1" marks a hire and "2" a departure; strDate holds the column name
                // to read next, and any other value prints neither mark nor date.
                switch (drHeader["TYUTO_KUBUN"].ToString())
                {
                    case "1":
                        //就職
                        strDate = "TYUTO_SYUSYOKU_DATE";
                        form.CrObjects[seki + "_中途就・退職_就職"].Text = mark;
                        break;
                    case "2":
                        //退職
                        strDate = "TYUTO_TAISYOKU_DATE";
                        form.CrObjects[seki + "_中途就・退職_退職"].Text = mark;
                        break;
                    default:
                        strDate = string.Empty;
                        break;
                }
                // The date is printed only when a column was chosen and it parses; the year is the
                // era year.
                if (strDate != string.Empty)
                {
                    datevalue = this.GetDatetimeString(drHeader[strDate].ToString());
                    if (datevalue[0] != string.Empty)
                    {
                        form.CrObjects[seki + "_中途就・退職_年"].Text = datevalue[1];
                        form.CrObjects[seki + "_中途就・退職_月"].Text = datevalue[2];
                        form.CrObjects[seki + "_中途就・退職_日"].Text = datevalue[3];
                    }
                }

                //受給者生年月日
                datevalue = this.GetDatetimeString(drHeader["JYUKYUSYA_BIRTH_DATE"].ToString());
                // Birth date fields are filled only when the date parses.
                if (datevalue[0] != string.Empty)
                {
                    // The first character of the era name selects which era checkbox object gets
                    // the mark. Example: an era name "昭和" selects the object ending in "昭".
                    string strGengou = datevalue[0].Substring(0, 1);
                    form.CrObjects[seki + "_受給者生年月日_" + strGengou].Text = mark;
                    form.CrObjects[seki + "_受給者生年月日_年"].Text = datevalue[1];
                    form.CrObjects[seki + "_受給者生年月日_月"].Text = datevalue[2];
                    form.CrObjects[seki + "_受給者生年月日_日"].Text = datevalue[3];
                }

                //支払者_住所等
                form.CrObjects[seki + "_支払者_住所1"].Text = drHeader["SHIHARAISYA_ADDRESS1"].ToString();
                form.CrObjects[seki + "_支払者_住所2"].Text = drHeader["SHIHARAISYA_ADDRESS2"].ToString();
                form.CrObjects[seki + "_支払者_住所3"].Text = drHeader["SHIHARAISYA_ADDRESS3"].ToString();
                form.CrObjects[seki + "_支払者_氏名"].Text = drHeader["SHIHARAISYA_NAME"].ToString();
                form.CrObjects[seki + "_支払者_電話番号"].Text = drHeader["SHIHARAISYA_PHONE_NO"].ToString();

                //外書き
                if (drHeader["KOKUMINNENKIN_KINGAKU"].ToString() != string.Empty && drHeader["KOKUMINNENKIN_KINGAKU"].ToString() != "0")
                {
                    // Both the value and visibility are set only for non-zero amounts; otherwise
                    // the object keeps its form defaults.
                    form.CrObjects[seki + "_国民年金保険料等の金額"].Text = drHeader["KOKUMINNENKIN_KINGAKU"].ToString();
                    form.CrObjects[seki + "_国民年金保険料等の金額"].Visible = true;
                }


                // The whole housing-loan block depends on a non-zero deduction amount, whatever
                // the loan columns hold.
                if (drHeader["JYUTAKU_KOJYO_KINGAKU"].ToString() != string.Empty && drHeader["JYUTAKU_KOJYO_KINGAKU"].ToString() != "0")
                {
                    // The printed count is the stored value plus one, so "0" prints 1 and "1"
                    // prints 2; an empty value makes int.Parse throw and fails this PDF attempt.
                    form.CrObjects[seki + "_住宅借入金等特別控除適用数"].Text = (int.Parse(drHeader["JYUTAKU_KOJYO_FUKUSU"].ToString()) + 1).ToString();
                    form.CrObjects[seki + "_住宅借入金等特別控除可能額"].Text = drHeader["JYUTAKU_KOJYO_KANO_KINGAKU"].ToString();
                    form.CrObjects[seki + "_住宅借入金等特別控除可能額"].Visible = true;
                    datevalue = this.GetDatetimeString(drHeader["JYUTAKU_KYOJYUKAISI_DATE_1"].ToString());
                    if (datevalue[0] != string.Empty)
                    {
                        // From 2016 year, month and day go into separate objects; up to 2015 one
                        // object gets era, year and the kanji separators, such as the era name
                        // followed by "28年3月1日".
                        if (syori_year > 2015)
                        {
                            form.CrObjects[seki + "_居住開始年月日1_年"].Text = datevalue[1];
                            form.CrObjects[seki + "_居住開始年月日1_月"].Text = datevalue[2];
                            form.CrObjects[seki + "_居住開始年月日1_日"].Text = datevalue[3];
                        }
                        else
                        {
                            form.CrObjects[seki + "_居住開始年月日1"].Text = datevalue[0] + datevalue[1] + "年" + datevalue[2] + "月" + datevalue[3]+ "日";
                            form.CrObjects[seki + "_居住開始年月日1"].Visible = true;
                        }
                    }
                    // The balance text and both objects are made visible on every pass through
                    // this block, while the amount is set only when non-zero.
                    form.CrObjects[seki + "_借入金等年末残高_文字1"].Text = drHeader["JYUTAKU_ZANDAKA_MOJI_1"].ToString();
                    if (drHeader["JYUTAKU_ZANDAKA_KINGAKU_1"].ToString() != string.Empty && drHeader["JYUTAKU_ZANDAKA_KINGAKU_1"].ToString() != "0")
                        form.CrObjects[seki + "_借入金等年末残高1"].Text = drHeader["JYUTAKU_ZANDAKA_KINGAKU_1"].ToString();
                    form.CrObjects[seki + "_借入金等年末残高1"].Visible = true;
                    form.CrObjects[seki + "_借入金等年末残高_文字1"].Visible = true;

                    // Up to 2015 the static label and currency-unit objects for the balance are
                    // shown here; from 2016 they are left as the form defines them.
                    if (syori_year <= 2015)
                    {
                        form.CrObjects[seki + "_借入金等年末残高1_固定文字"].Visible = true;
                        form.CrObjects[seki + "_借入金等年末残高1_円_固定文字"].Visible = true;
                    }

                    // The second loan block is filled only when the count column is exactly "1".
                    if (drHeader["JYUTAKU_KOJYO_FUKUSU"].ToString() == "1")
                    {
                        datevalue = this.GetDatetimeString(drHeader["JYUTAKU_KYOJYUKAISI_DATE_2"].ToString());
                        if (datevalue[0] != string.Empty)
                        {
                            if (syori_year > 2015)
                            {
                                form.CrObjects[seki + "_居住開始年月日2_年"].Text = datevalue[1];
                                form.CrObjects[seki + "_居住開始年月日2_月"].Text = datevalue[2];
                                form.CrObjects[seki + "_居住開始年月日2_日"].Text = datevalue[3];
                            }
                            else
                            {
                                form.CrObjects[seki + "_居住開始年月日2"].Text = datevalue[0] + datevalue[1] + "年" + datevalue[2] + "月" + datevalue[3] +"日";
                                form.CrObjects[seki + "_居住開始年月日2"].Visible = true;
                            }
                        }
                        form.CrObjects[seki + "_借入金等年末残高_文字2"].Text = drHeader["JYUTAKU_ZANDAKA_MOJI_2"].ToString();
                        if (drHeader["JYUTAKU_ZANDAKA_KINGAKU_2"].ToString() != string.Empty && drHeader["JYUTAKU_ZANDAKA_KINGAKU_2"].ToString() != "0")
                            form.CrObjects[seki + "_借入金等年末残高2"].Text = drHeader["JYUTAKU_ZANDAKA_KINGAKU_2"].ToString();
                        form.CrObjects[seki + "_借入金等年末残高2"].Visible = true;
                        form.CrObjects[seki + "_借入金等年末残高_文字2"].Visible = true;

                        if (syori_year <= 2015)
                        {
                            form.CrObjects[seki + "_借入金等年末残高2_固定文字"].Visible = true;
                            form.CrObjects[seki + "_借入金等年末残高2_円_固定文字"].Visible = true;
                        }
                    }
                }

                // The deferred tax and its labels are shown together only when the amount is
                // non-zero.
                if (drHeader["TYOSYUYUYOZEI_KINGAKU"].ToString() != string.Empty && drHeader["TYOSYUYUYOZEI_KINGAKU"].ToString() != "0")
                {
                    form.CrObjects[seki + "_徴収猶予税額"].Text = drHeader["TYOSYUYUYOZEI_KINGAKU"].ToString();
                    form.CrObjects[seki + "_徴収猶予税額_固定文字"].Visible = true;
                    form.CrObjects[seki + "_徴収猶予税額_円_固定文字"].Visible = true;
                    form.CrObjects[seki + "_徴収猶予税額"].Visible = true;
                }
                // Names and remarks are set and shown only when the text is non-empty, so an empty
                // value leaves the form's defaults.
                if (drHeader["FUYOSINZOKU_NAME"].ToString() != string.Empty)
                {
                    form.CrObjects[seki + "_控除対象配偶者および扶養親族の氏名"].Text = drHeader["FUYOSINZOKU_NAME"].ToString();
                    form.CrObjects[seki + "_控除対象配偶者および扶養親族の氏名"].Visible = true;
                }

                if (drHeader["TEKIYO"].ToString() != string.Empty)
                {
                    form.CrObjects[seki + "_摘要"].Text = drHeader["TEKIYO"].ToString();
                    form.CrObjects[seki + "_摘要"].Visible = true;
                }
                // Any non-empty TYUTO_DISP, including "0", reveals the previous-employer block
                // with all its values and labels.
                if (drHeader["TYUTO_DISP"].ToString() != string.Empty)
                {
                    form.CrObjects[seki + "_前職_会社名"].Text = drHeader["ZENSYOKU_KAISYA_NAME"].ToString();
                    form.CrObjects[seki + "_前職_所在地"].Text = drHeader["ZENSYOKU_JYUSYO"].ToString();
                    form.CrObjects[seki + "_前職_収入金額"].Text = drHeader["ZENSYOKU_SYUNYU_KINGAKU"].ToString();
                    form.CrObjects[seki + "_前職_社会保険料"].Text = drHeader["ZENSYOKU_SYAKAIHOKEN_KINGAKU"].ToString();
                    form.CrObjects[seki + "_前職_所得税額"].Text = drHeader["ZENSYOKU_SYUTOKUZEI_KINGAKU"].ToString();
                    datevalue = this.GetDatetimeString(drHeader["ZENSYOKU_TAISYOKU_DATE"].ToString());
                    if (datevalue[0] != string.Empty)
                    {
                        // The previous employer's leaving date is one string of era, year and
                        // kanji separators, printed only when it parses.
                        form.CrObjects[seki + "_前職_退職年月日"].Text = datevalue[0] + datevalue[1] + "年" + datevalue[2] + "月" + datevalue[3] + "日";
                    }

                    // The static labels are shown together with the values so the block appears
                    // complete; without these lines the values would print without headings.
                    form.CrObjects[seki + "_前職_固定文字"].Visible = true;
                    form.CrObjects[seki + "_前職_会社名_固定文字"].Visible = true;
                    form.CrObjects[seki + "_前職_所在地_固定文字"].Visible = true;
                    form.CrObjects[seki + "_前職_収入金額_固定文字"].Visible = true;
                    form.CrObjects[seki + "_前職_退職年月日_固定文字"].Visible = true;
                    form.CrObjects[seki + "_前職_社会保険_固定文字"].Visible = true;
                    form.CrObjects[seki + "_前職_所得税額_固定文字"].Visible = true;
                    form.CrObjects[seki + "_前職_収入金額_円_固定文字"].Visible = true;
                    form.CrObjects[seki + "_前職_社会保険_円_固定文字"].Visible = true;
                    form.CrObjects[seki + "_前職_所得税額_円_固定文字"].Visible = true;
                    form.CrObjects[seki + "_前職_会社名"].Visible = true;
                    form.CrObjects[seki + "_前職_所在地"].Visible = true;
                    form.CrObjects[seki + "_前職_収入金額"].Visible = true;
                    form.CrObjects[seki + "_前職_社会保険料"].Visible = true;
                    form.CrObjects[seki + "_前職_所得税額"].Visible = true;
                    form.CrObjects[seki + "_前職_退職年月日"].Visible = true;
                }

                ///////////////////////////////////////////////////////////////////////////////
                //2016年度より登場
                ///////////////////////////////////////////////////////////////////////////////
                if (syori_year >= 2016)
                {
                    // From 2016 the non-resident count and the names, readings and residence
                    // categories of the spouse, four dependents and four under-16 dependents are
                    // copied as text.
                    form.CrObjects[seki + "_非居住者である親族の数"].Text = drHeader["HIKYOJUSHA_SHINZOKU"].ToString();
                    form.CrObjects[seki + "_控除対象配偶者_フリガナ"].Text = drHeader["HAIGUSHA_KANA"].ToString();
                    form.CrObjects[seki + "_控除対象配偶者_氏名"].Text = drHeader["HAIGUSHA_NAME"].ToString();
                    form.CrObjects[seki + "_控除対象配偶者_区分"].Text = drHeader["HAIGUSHA_KYOJUSHA_KUBUN"].ToString();
                    form.CrObjects[seki + "_控除対象扶養親族1_フリガナ"].Text = drHeader["FUYOSHINZOKU1_KANA"].ToString();
                    form.CrObjects[seki + "_控除対象扶養親族1_氏名"].Text = drHeader["FUYOSHINZOKU1_NAME"].ToString();
                    form.CrObjects[seki + "_控除対象扶養親族1_区分"].Text = drHeader["FUYOSHINZOKU1_KYOJUSHA_KUBUN"].ToString();
                    form.CrObjects[seki + "_控除対象扶養親族2_フリガナ"].Text = drHeader["FUYOSHINZOKU2_KANA"].ToString();
                    form.CrObjects[seki + "_控除対象扶養親族2_氏名"].Text = drHeader["FUYOSHINZOKU2_NAME"].ToString();
                    form.CrObjects[seki + "_控除対象扶養親族2_区分"].Text = drHeader["FUYOSHINZOKU2_KYOJUSHA_KUBUN"].ToString();
                    form.CrObjects[seki + "_控除対象扶養親族3_フリガナ"].Text = drHeader["FUYOSHINZOKU3_KANA"].ToString();
                    form.CrObjects[seki + "_控除対象扶養親族3_氏名"].Text = drHeader["FUYOSHINZOKU3_NAME"].ToString();
                    form.CrObjects[seki + "_控除対象扶養親族3_区分"].Text = drHeader["FUYOSHINZOKU3_KYOJUSHA_KUBUN"].ToString();
                    form.CrObjects[seki + "_控除対象扶養親族4_フリガナ"].Text = drHeader["FUYOSHINZOKU4_KANA"].ToString();
                    form.CrObjects[seki + "_控除対象扶養親族4_氏名"].Text = drHeader["FUYOSHINZOKU4_NAME"].ToString();
                    form.CrObjects[seki + "_控除対象扶養親族4_区分"].Text = drHeader["FUYOSHINZOKU4_KYOJUSHA_KUBUN"].ToString();
                    form.CrObjects[seki + "_16歳未満の扶養親族1_フリガナ"].Text = drHeader["FUYO_16MIMAN_SINZOKU1_KANA"].ToString();
                    form.CrObjects[seki + "_16歳未満の扶養親族1_氏名"].Text = drHeader["FUYO_16MIMAN_SINZOKU1_NAME"].ToString();
                    form.CrObjects[seki + "_16歳未満の扶養親族1_区分"].Text = drHeader["FUYO_16MIMAN_SINZOKU1_KYOJUSHA_KUBUN"].ToString();
                    form.CrObjects[seki + "_16歳未満の扶養親族2_フリガナ"].Text = drHeader["FUYO_16MIMAN_SINZOKU2_KANA"].ToString();
                    form.CrObjects[seki + "_16歳未満の扶養親族2_氏名"].Text = drHeader["FUYO_16MIMAN_SINZOKU2_NAME"].ToString();
                    form.CrObjects[seki + "_16歳未満の扶養親族2_区分"].Text = drHeader["FUYO_16MIMAN_SINZOKU2_KYOJUSHA_KUBUN"].ToString();
                    form.CrObjects[seki + "_16歳未満の扶養親族3_フリガナ"].Text = drHeader["FUYO_16MIMAN_SINZOKU3_KANA"].ToString();
                    form.CrObjects[seki + "_16歳未満の扶養親族3_氏名"].Text = drHeader["FUYO_16MIMAN_SINZOKU3_NAME"].ToString();
                    form.CrObjects[seki + "_16歳未満の扶養親族3_区分"].Text = drHeader["FUYO_16MIMAN_SINZOKU3_KYOJUSHA_KUBUN"].ToString();
                    form.CrObjects[seki + "_16歳未満の扶養親族4_フリガナ"].Text = drHeader["FUYO_16MIMAN_SINZOKU4_KANA"].ToString();
                    form.CrObjects[seki + "_16歳未満の扶養親族4_氏名"].Text = drHeader["FUYO_16MIMAN_SINZOKU4_NAME"].ToString();
                    form.CrObjects[seki + "_16歳未満の扶養親族4_区分"].Text = drHeader["FUYO_16MIMAN_SINZOKU4_KYOJUSHA_KUBUN"].ToString();

                    // Personal numbers are written only for file_type 1 or more, and within that
                    // never on the recipient section.
                    if (file_type >= 1)
                    {
                        //受給者交付用はマイナンバー記載対象外
                        if(seki != "源泉徴収表_受給者交付用")
                        {
                            //OMSS未使用時はDBの個人番号を使用
                            if (IsOmss == false)
                            {
                                // Stored path: dtKojinNumber holds all stored rows for the
                                // employee; GYOU_NUM identifies the person, with 1 the employee, 2
                                // the spouse and other values referenced by the record's GYOU_NUM
                                // columns. Column index 2 is KOJIN_NUM.
                                DataView dvKojinNumber = new DataView(dtKojinNumber);
                                if (dvKojinNumber.Count > 0)
                                {
                                    // Each RowFilter replaces the previous one on the same view,
                                    // so the lookups below are independent; the filter compares
                                    // against quoted text.
                                    dvKojinNumber.RowFilter = "GYOU_NUM = '1'";
                                    if (dvKojinNumber.Count > 0)
                                    {
                                        // Only the first matching row is used; if decryption fails
                                        // the field gets an empty string and processing goes on.
                                        form.CrObjects[seki + "_個人番号"].Text = Decrypted(dvKojinNumber[0][2].ToString());
                                    }
                                    // The spouse number is printed only when a spouse name is
                                    // recorded, and is always looked up under GYOU_NUM 2.
                                    if (drHeader["HAIGUSHA_NAME"].ToString() != string.Empty)
                                    {
                                        dvKojinNumber.RowFilter = "GYOU_NUM = '2'";
                                        if (dvKojinNumber.Count > 0)
                                        {
                                            form.CrObjects[seki + "_控除対象配偶者_個人番号"].Text = Decrypted(dvKojinNumber[0][2].ToString());
                                        }
                                    }
                                    // Each dependent slot stores the GYOU_NUM of its person; an
                                    // empty slot is skipped and a GYOU_NUM with no stored row
                                    // prints nothing.
                                    if (drHeader["FUYOSHINZOKU1_GYOU_NUM"].ToString() != string.Empty)
                                    {
                                        dvKojinNumber.RowFilter = "GYOU_NUM = '" + drHeader["FUYOSHINZOKU1_GYOU_NUM"].ToString() + "'";
                                        if (dvKojinNumber.Count > 0)
                                        {
                                            form.CrObjects[seki + "_控除対象扶養親族1_個人番号"].Text = Decrypted(dvKojinNumber[0][2].ToString());
                                        }
                                    }
                                    if (drHeader["FUYOSHINZOKU2_GYOU_NUM"].ToString() != string.Empty)
                                    {
                                        dvKojinNumber.RowFilter = "GYOU_NUM = '" + drHeader["FUYOSHINZOKU2_GYOU_NUM"].ToString() + "'";
                                        if (dvKojinNumber.Count > 0)
                                        {
                                            form.CrObjects[seki + "_控除対象扶養親族2_個人番号"].Text = Decrypted(dvKojinNumber[0][2].ToString());
                                        }
                                    }
                                    if (drHeader["FUYOSHINZOKU3_GYOU_NUM"].ToString() != string.Empty)
                                    {
                                        dvKojinNumber.RowFilter = "GYOU_NUM = '" + drHeader["FUYOSHINZOKU3_GYOU_NUM"].ToString() + "'";
                                        if (dvKojinNumber.Count > 0)
                                        {
                                            form.CrObjects[seki + "_控除対象扶養親族3_個人番号"].Text = Decrypted(dvKojinNumber[0][2].ToString());
                                        }
                                    }
                                    if (drHeader["FUYOSHINZOKU4_GYOU_NUM"].ToString() != string.Empty)
                                    {
                                        dvKojinNumber.RowFilter = "GYOU_NUM = '" + drHeader["FUYOSHINZOKU4_GYOU_NUM"].ToString() + "'";
                                        if (dvKojinNumber.Count > 0)
                                        {
                                            form.CrObjects[seki + "_控除対象扶養親族4_個人番号"].Text = Decrypted(dvKojinNumber[0][2].ToString());
                                        }
                                    }

                                    //税務署提出用のみ16歳未満扶養親族は対象外
                                    if (seki != "源泉徴収表_税務署提出用")
                                    {
                                        // Under-16 dependent numbers are written on the
                                        // salary-report sections but not on the tax-office
                                        // section.
                                        if (drHeader["FUYO_16MIMAN_SINZOKU1_GYOU_NUM"].ToString() != string.Empty)
                                        {
                                            dvKojinNumber.RowFilter = "GYOU_NUM = '" + drHeader["FUYO_16MIMAN_SINZOKU1_GYOU_NUM"].ToString() + "'";
                                            if (dvKojinNumber.Count > 0)
                                            {
                                                form.CrObjects[seki + "_16歳未満の扶養親族1_個人番号"].Text = Decrypted(dvKojinNumber[0][2].ToString());
                                            }
                                        }
                                        if (drHeader["FUYO_16MIMAN_SINZOKU2_GYOU_NUM"].ToString() != string.Empty)
                                        {
                                            dvKojinNumber.RowFilter = "GYOU_NUM = '" + drHeader["FUYO_16MIMAN_SINZOKU2_GYOU_NUM"].ToString() + "'";
                                            if (dvKojinNumber.Count > 0)
                                            {
                                                form.CrObjects[seki + "_16歳未満の扶養親族2_個人番号"].Text = Decrypted(dvKojinNumber[0][2].ToString());
                                            }
                                        }
                                        if (drHeader["FUYO_16MIMAN_SINZOKU3_GYOU_NUM"].ToString() != string.Empty)
                                        {
                                            dvKojinNumber.RowFilter = "GYOU_NUM = '" + drHeader["FUYO_16MIMAN_SINZOKU3_GYOU_NUM"].ToString() + "'";
                                            if (dvKojinNumber.Count > 0)
                                            {
                                                form.CrObjects[seki + "_16歳未満の扶養親族3_個人番号"].Text = Decrypted(dvKojinNumber[0][2].ToString());
                                            }
                                        }
                                        if (drHeader["FUYO_16MIMAN_SINZOKU4_GYOU_NUM"].ToString() != string.Empty)
                                        {
                                            dvKojinNumber.RowFilter = "GYOU_NUM = '" + drHeader["FUYO_16MIMAN_SINZOKU4_GYOU_NUM"].ToString() + "'";
                                            if (dvKojinNumber.Count > 0)
                                            {
                                                form.CrObjects[seki + "_16歳未満の扶養親族4_個人番号"].Text = Decrypted(dvKojinNumber[0][2].ToString());
                                            }
                                        }
                                    }

                                    // Remarks collect up to ten numbers as lines "(n)number"
                                    // joined by new lines, keeping the original slot number.
                                    // Example: slots 1 and 3 set give "(1)…" and "(3)…" on two
                                    // lines with no "(2)".
                                    string strBiko = string.Empty;
                                    for (int biko_seq = 1; biko_seq <= 10; biko_seq++)
                                    {
                                        // On the tax-office section, slot 1 is left out whenever a
                                        // non-zero spouse special deduction is recorded.
                                        if (biko_seq == 1 && seki == "源泉徴収表_税務署提出用" && drHeader["HAIGU_TOKUBETUKOJYO_KINGAKU"].ToString() != string.Empty && drHeader["HAIGU_TOKUBETUKOJYO_KINGAKU"].ToString() != "0")
                                            continue;
                                        if (drHeader["BIKO" + biko_seq.ToString() + "_GYOU_NUM"].ToString() != string.Empty)
                                        {
                                            dvKojinNumber.RowFilter = "GYOU_NUM = '" + drHeader["BIKO" + biko_seq.ToString() + "_GYOU_NUM"].ToString() + "'";
                                            if (dvKojinNumber.Count > 0)
                                            {
                                                if (strBiko != string.Empty)
                                                    strBiko += Environment.NewLine;

                                                strBiko += "(" + biko_seq + ")" + Decrypted(dvKojinNumber[0][2].ToString());
                                            }
                                        }
                                    }
                                    // The remarks object is always assigned, so an empty result
                                    // clears whatever the form held.
                                    form.CrObjects[seki + "_備考"].Text = strBiko;

                                    // The second remarks list covers under-16 dependents and is
                                    // skipped on the tax-office section only.
                                    if (seki != "源泉徴収表_税務署提出用")
                                    {
                                        string strFuyo16Biko = string.Empty;
                                        for (int biko_seq = 1; biko_seq <= 10; biko_seq++)
                                        {
                                            // Here slot 1 is dropped for any section whenever a
                                            // non-zero spouse special deduction exists, not only
                                            // for the tax-office section.
                                            if (biko_seq == 1 && drHeader["HAIGU_TOKUBETUKOJYO_KINGAKU"].ToString() != string.Empty && drHeader["HAIGU_TOKUBETUKOJYO_KINGAKU"].ToString() != "0")
                                                continue;

                                            if (drHeader["FUYO_16MIMAN_BIKO" + biko_seq.ToString() + "_GYOU_NUM"].ToString() != string.Empty)
                                            {
                                                dvKojinNumber.RowFilter = "GYOU_NUM = '" + drHeader["FUYO_16MIMAN_BIKO" + biko_seq.ToString() + "_GYOU_NUM"].ToString() + "'";
                                                if (dvKojinNumber.Count > 0)
                                                {
                                                    if (strFuyo16Biko != string.Empty)
                                                        strFuyo16Biko += Environment.NewLine;

                                                    strFuyo16Biko += "(" + biko_seq + ")" + Decrypted(dvKojinNumber[0][2].ToString());
                                                }
                                            }
                                        }
                                        form.CrObjects[seki + "_備考2"].Text = strFuyo16Biko;
                                    }
                                }
                            }
                            else if (IsOmssRelation && Regex.IsMatch(ApiIndividualNumbers[0, 0], "[0-9]{12}"))
                            {
                                //本人
                                form.CrObjects[seki + "_個人番号"].Text = ApiIndividualNumbers[0, 0];
                                // This branch runs only when IsOmss is true, IsOmssRelation is
                                // true and row 0 contains twelve consecutive digits; a value is
                                // printed only when it matches that pattern, so error text from
                                // the service prints nothing.
                                if (IsOmssRelation && Regex.IsMatch(ApiIndividualNumbers[1, 0], "[0-9]{12}"))
                                {
                                    //控除対象配偶者
                                    form.CrObjects[seki + "_控除対象配偶者_個人番号"].Text = ApiIndividualNumbers[1, 0];
                                }
                                // The array row is GYOU_NUM - 1, so GYOU_NUM 3 reads row 2; a
                                // non-numeric GYOU_NUM or one beyond the array's rows throws and
                                // fails this PDF attempt.
                                if (IsOmssRelation && !string.IsNullOrEmpty(drHeader["FUYOSHINZOKU1_GYOU_NUM"].ToString()) && Regex.IsMatch(ApiIndividualNumbers[int.Parse(drHeader["FUYOSHINZOKU1_GYOU_NUM"].ToString()) - 1, 0], "[0-9]{12}"))
                                {
                                    //控除対象扶養親族1
                                    form.CrObjects[seki + "_控除対象扶養親族1_個人番号"].Text = ApiIndividualNumbers[int.Parse(drHeader["FUYOSHINZOKU1_GYOU_NUM"].ToString()) - 1, 0];
                                }
                                if (IsOmssRelation && !string.IsNullOrEmpty(drHeader["FUYOSHINZOKU2_GYOU_NUM"].ToString()) && Regex.IsMatch(ApiIndividualNumbers[int.Parse(drHeader["FUYOSHINZOKU2_GYOU_NUM"].ToString()) - 1, 0], "[0-9]{12}"))
                                {
                                    //控除対象扶養親族2
                                    form.CrObjects[seki + "_控除対象扶養親族2_個人番号"].Text = ApiIndividualNumbers[int.Parse(drHeader["FUYOSHINZOKU2_GYOU_NUM"].ToString()) - 1, 0];
                                }
                                if (IsOmssRelation && !string.IsNullOrEmpty(drHeader["FUYOSHINZOKU3_GYOU_NUM"].ToString()) && Regex.IsMatch(ApiIndividualNumbers[int.Parse(drHeader["FUYOSHINZOKU3_GYOU_NUM"].ToString()) - 1, 0], "[0-9]{12}"))
                                {
                                    //控除対象扶養親族3
                                    form.CrObjects[seki + "_控除対象扶養親族3_個人番号"].Text = ApiIndividualNumbers[int.Parse(drHeader["FUYOSHINZOKU3_GYOU_NUM"].ToString()) - 1, 0];
                                }
                                if (IsOmssRelation && !string.IsNullOrEmpty(drHeader["FUYOSHINZOKU4_GYOU_NUM"].ToString()) && Regex.IsMatch(ApiIndividualNumbers[int.Parse(drHeader["FUYOSHINZOKU4_GYOU_NUM"].ToString()) - 1, 0], "[0-9]{12}"))
                                {
                                    //控除対象扶養親族4
                                    form.CrObjects[seki + "_控除対象扶養親族4_個人番号"].Text = ApiIndividualNumbers[int.Parse(drHeader["FUYOSHINZOKU4_GYOU_NUM"].ToString()) - 1, 0];
                                }

                                //税務署提出用のみ16歳未満扶養親族は対象外
                                if (seki != "源泉徴収表_税務署提出用")
                                {
                                    // As on the stored path, under-16 dependents are omitted from
                                    // the tax-office section.
                                    if (IsOmssRelation && !string.IsNullOrEmpty(drHeader["FUYO_16MIMAN_SINZOKU1_GYOU_NUM"].ToString()) && Regex.IsMatch(ApiIndividualNumbers[int.Parse(drHeader["FUYO_16MIMAN_SINZOKU1_GYOU_NUM"].ToString()) - 1, 0], "[0-9]{12}"))
                                    {
                                        //16歳未満扶養親族1
                                        form.CrObjects[seki + "_16歳未満の扶養親族1_個人番号"].Text = ApiIndividualNumbers[int.Parse(drHeader["FUYO_16MIMAN_SINZOKU1_GYOU_NUM"].ToString()) - 1, 0];
                                    }
                                    if (IsOmssRelation && !string.IsNullOrEmpty(drHeader["FUYO_16MIMAN_SINZOKU2_GYOU_NUM"].ToString()) && Regex.IsMatch(ApiIndividualNumbers[int.Parse(drHeader["FUYO_16MIMAN_SINZOKU2_GYOU_NUM"].ToString()) - 1, 0], "[0-9]{12}"))
                                    {
                                        //16歳未満扶養親族2
                                        form.CrObjects[seki + "_16歳未満の扶養親族2_個人番号"].Text = ApiIndividualNumbers[int.Parse(drHeader["FUYO_16MIMAN_SINZOKU2_GYOU_NUM"].ToString()) - 1, 0];
                                    }
                                    if (IsOmssRelation && !string.IsNullOrEmpty(drHeader["FUYO_16MIMAN_SINZOKU3_GYOU_NUM"].ToString()) && Regex.IsMatch(ApiIndividualNumbers[int.Parse(drHeader["FUYO_16MIMAN_SINZOKU3_GYOU_NUM"].ToString()) - 1, 0], "[0-9]{12}"))
                                    {
                                        //16歳未満扶養親族3
                                        form.CrObjects[seki + "_16歳未満の扶養親族3_個人番号"].Text = ApiIndividualNumbers[int.Parse(drHeader["FUYO_16MIMAN_SINZOKU3_GYOU_NUM"].ToString()) - 1, 0];
                                    }
                                    if (IsOmssRelation && !string.IsNullOrEmpty(drHeader["FUYO_16MIMAN_SINZOKU4_GYOU_NUM"].ToString()) && Regex.IsMatch(ApiIndividualNumbers[int.Parse(drHeader["FUYO_16MIMAN_SINZOKU4_GYOU_NUM"].ToString()) - 1, 0], "[0-9]{12}"))
                                    {
                                        //16歳未満扶養親族4
                                        form.CrObjects[seki + "_16歳未満の扶養親族4_個人番号"].Text = ApiIndividualNumbers[int.Parse(drHeader["FUYO_16MIMAN_SINZOKU4_GYOU_NUM"].ToString()) - 1, 0];
                                    }
                                }
                                // Same "(n)number" joining as the stored path, but values come
                                // from the array by GYOU_NUM - 1 and need the twelve-digit match.
                                string strBiko = string.Empty;
                                for (int biko_seq = 1; biko_seq <= 10; biko_seq++)
                                {
                                    if (biko_seq == 1 && seki == "源泉徴収表_税務署提出用" && drHeader["HAIGU_TOKUBETUKOJYO_KINGAKU"].ToString() != string.Empty && drHeader["HAIGU_TOKUBETUKOJYO_KINGAKU"].ToString() != "0")
                                        continue;
                                    // The empty test comes first so int.Parse is never called on
                                    // an empty GYOU_NUM.
                                    if (!string.IsNullOrEmpty(drHeader["BIKO" + biko_seq.ToString() + "_GYOU_NUM"].ToString()) && IsOmssRelation && Regex.IsMatch(ApiIndividualNumbers[int.Parse(drHeader["BIKO" + biko_seq.ToString() + "_GYOU_NUM"].ToString()) - 1, 0], "[0-9]{12}"))
                                    {
                                        //備考　(摘要)1欄～10欄
                                        if (strBiko != string.Empty)
                                            strBiko += Environment.NewLine;

                                        strBiko += "(" + biko_seq + ")" + ApiIndividualNumbers[int.Parse(drHeader["BIKO" + biko_seq.ToString() + "_GYOU_NUM"].ToString()) - 1, 0];
                                    }
                                }
                                // Always assigned, so sections with no matching remarks get an
                                // empty object.
                                form.CrObjects[seki + "_備考"].Text = strBiko;

                                if (seki != "源泉徴収表_税務署提出用")
                                {
                                    string strFuyo16Biko = string.Empty;
                                    for (int biko_seq = 1; biko_seq <= 10; biko_seq++)
                                    {
                                        // As on the stored path, slot 1 of the under-16 remarks is
                                        // dropped whenever a non-zero spouse special deduction
                                        // exists.
                                        if (biko_seq == 1 && !string.IsNullOrEmpty(drHeader["HAIGU_TOKUBETUKOJYO_KINGAKU"].ToString()) && drHeader["HAIGU_TOKUBETUKOJYO_KINGAKU"].ToString() != "0")
                                            continue;
                                        if (!string.IsNullOrEmpty(drHeader["FUYO_16MIMAN_BIKO" + biko_seq.ToString() + "_GYOU_NUM"].ToString()) && IsOmssRelation && Regex.IsMatch(ApiIndividualNumbers[int.Parse(drHeader["FUYO_16MIMAN_BIKO" + biko_seq.ToString() + "_GYOU_NUM"].ToString()) - 1, 0], "[0-9]{12}"))
                                        {
                                            //備考2 16歳未満扶養親族のみの(摘要)1欄～10欄
                                            if (strFuyo16Biko != string.Empty)
                                                strFuyo16Biko += Environment.NewLine;

                                            strFuyo16Biko += "(" + biko_seq + ")" + ApiIndividualNumbers[int.Parse(drHeader["FUYO_16MIMAN_BIKO" + biko_seq.ToString() + "_GYOU_NUM"].ToString()) - 1, 0];
                                        }
                                    }
                                    form.CrObjects[seki + "_備考2"].Text = strFuyo16Biko;
                                }
                            }
                            // The corporate number is printed on every numbered section on either
                            // path, using only the first row of the table.
                            if (dtHoujin.Rows.Count > 0)
                            {
                                string houjin_num = dtHoujin.Rows[0]["HOUJIN_NUM"].ToString();
                                // Pads on the left with full-width spaces up to 13 characters so
                                // shorter numbers align to the right. Example: "12345" gets eight
                                // leading spaces; a value of 13 or more characters is left as it
                                // is.
                                for (int len = houjin_num.Length; len < 13; len++)
                                {
                                    houjin_num = "　" + houjin_num;
                                }
                                form.CrObjects[seki + "_支払者_法人番号"].Text = houjin_num;
                            }

                            // From 2016 the tax-office filing columns are written here;
                            // sekininsya[0] is the tax-office section whenever this section name
                            // occurs.
                            if (seki == "源泉徴収表_税務署提出用")
                            {
                                form.CrObjects[sekininsya[0] + "_整理欄1"].Text = drHeader["seiriran_1"].ToString();
                                form.CrObjects[sekininsya[0] + "_整理欄2"].Text = drHeader["seiriran_2"].ToString();
                            }
                        }
                    }
                }
            }
        }

        private DataTable GetData_Kanri(SqlConnection conn)
        {
            //クエリ取得
            string query = GetQuery_Kanri();

            //コマンド生成
            SqlCommand cmd = conn.CreateCommand();
            cmd.CommandText = query;

            //データの取得
            SqlDataAdapter adapter = new SqlDataAdapter(cmd);
            DataSet ds = new DataSet();
            adapter.Fill(ds);

            return ds.Tables[0];
        }

        private string GetQuery_Kanri()
        {
            string query = @"SELECT
	            entry
                ,value				
            FROM NMCM_MANAGEMENT_SETTING
            WHERE entry LIKE 'KYUUYO%'";

            return query;
        }


        /// <summary>
        /// Reads every row of the corporate number table; SetFieldData uses only the first.
        /// </summary>
        private DataTable GetData_Houjin(SqlConnection conn)
        {
            //クエリ取得
            string query = GetQuery_Houjin();

            //コマンド生成
            SqlCommand cmd = conn.CreateCommand();
            cmd.CommandText = query;
            
            //データの取得
            SqlDataAdapter adapter = new SqlDataAdapter(cmd);
            DataSet ds = new DataSet();
            adapter.Fill(ds);

            return ds.Tables[0];
        }

        private string GetQuery_Houjin()
        {
            // No filter or ordering is applied, so with several rows the first one returned wins.
            string query = @"SELECT
                                    HOUJIN_NUM
                               FROM INDM_HOUJIN_NUM_SETTING";

            return query;
        }


        #region システム管理設定 OMSSパラメータ取得
        /// <summary>
        /// システム管理設定 OMSSパラメータ取得(SYAIN_CD取得)
        /// </summary>
        /// <param name="conn"></param>
        /// <returns></returns>
        private string GetData_SyainCode_From_Relation(SqlConnection conn, string userId)
        {
            // userId is the employee code; the returned code is what Export sends to the external
            // service when RELATION_FLG is not 0.
            string query = GetQuery_SyainCode_From_Relation(userId);

            //コマンド生成
            SqlCommand cmd = conn.CreateCommand();
            cmd.CommandText = query;

            //パラメータの追加
            AddInParameter(cmd, "@USERID", SqlDbType.NVarChar, (object)userId ?? DBNull.Value);

            //データの取得
            SqlDataAdapter adapter = new SqlDataAdapter(cmd);
            DataSet ds = new DataSet();
            adapter.Fill(ds);
            // A code is returned only for exactly one row with a non-empty SYAIN_CD; no user,
            // several relation rows or a user without a relation all give "".
            if (ds.Tables[0].Rows.Count == 1 && ds.Tables[0].Rows[0]["SYAIN_CD"].ToString() != "")
            {
                return ds.Tables[0].Rows[0]["SYAIN_CD"].ToString();
            }
            else
            {
                return "";
            }
        }
        private string GetQuery_SyainCode_From_Relation(string userId)
        {
            // The left join plus ISNULL turns a user with no relation into one row with an empty
            // code rather than no row.
            string query = @"SELECT

                    mu.userid AS USER_ID
		            ,mu.name AS USER_NAME
			        ,ISNULL(IR.JYUGYOUIN_CD,'') AS SYAIN_CD
			        ,ISNULL(IR.JYUGYOUIN_NAME,'') AS SYAIN_NAME
                FROM m_user mu
		        LEFT JOIN INDD_RELATION IR ON mu.userid = IR.SYAIN_CD
		        WHERE
		        mu.userid=@USERID";
            return query;
        }

        /// <summary>
        /// システム管理設定 OMSSパラメータ取得
        /// </summary>
        /// <param name="conn"></param>
        /// <returns></returns>
        private DataTable GetData_SettingOmss(SqlConnection conn)
        {
            // Export uses these settings only when exactly one active row exists and its RIYOU_FLG
            // is 1.
            string query = GetQuery_SettingOmss();

            //コマンド生成
            SqlCommand cmd = conn.CreateCommand();
            cmd.CommandText = query;

            //データの取得
            SqlDataAdapter adapter = new SqlDataAdapter(cmd);
            DataSet ds = new DataSet();
            adapter.Fill(ds);
            return ds.Tables[0];
        }
        private string GetQuery_SettingOmss()
        {
            // The encrypted values are cast to varchar(MAX) so they arrive as strings that
            // Decrypted can Base64-decode.
            string query = @"SELECT
				RIYOU_FLG
                ,CAST(URL As varchar(MAX)) AS URL
                ,CAST(CERTIFICATE_PATH As varchar(MAX)) AS CERTIFICATE_PATH
                ,CAST(CERTIFICATE_PASSWORD As varchar(MAX)) AS CERTIFICATE_PASSWORD
                ,CAST(OMSS_ID As varchar(MAX)) AS OMSS_ID
                ,CAST(OMSS_PASSWORD As varchar(MAX)) AS OMSS_PASSWORD
                ,CAST(TENANT_KEY As varchar(MAX)) AS TENANT_KEY
                ,CAST(ACCESS_KEY As varchar(MAX)) AS ACCESS_KEY
		        FROM INDM_OMSS_SETTING
		        WHERE RECORD_STATUS =1 ";
            return query;
        }
        /// <summary>
        /// 関係者登録 チェック数取得
        /// </summary>
        /// <param name="conn"></param>
        /// <returns></returns>
        private DataTable GetData_Relation(SqlConnection conn, string syainCode)
        {
            // An aggregate query, so it yields one row even when nothing matches: CNT is then 0.
            string query = GetQuery_Relation(syainCode);

            //コマンド生成
            SqlCommand cmd = conn.CreateCommand();
            cmd.CommandText = query;

            //パラメータの追加
            AddInParameter(cmd, "@SYAIN_CD", SqlDbType.NVarChar, (object)syainCode ?? DBNull.Value);

            //データの取得
            SqlDataAdapter adapter = new SqlDataAdapter(cmd);
            DataSet ds = new DataSet();
            adapter.Fill(ds);
            return ds.Tables[0];
        }
        private string GetQuery_Relation(string syainCode)
        {
            // CNT counts the employee's relation rows with CHECK_FLG '1'; RELATION_FLG is pulled
            // from the settings table into the same row so Export can read both from Rows[0].
            string query = @"SELECT
			    COUNT(SYAIN_CD) AS CNT
                ,(select TOP 1 RELATION_FLG from INDM_OMSS_SETTING) as RELATION_FLG
				    FROM INDD_RELATION
			    WHERE SYAIN_CD = @SYAIN_CD and CHECK_FLG='1'";
            return query;
        }
        #endregion

        /// <summary>
        /// マイナンバー復号化
        /// </summary>
        /// <param name="sourceString"></param>
        /// <returns></returns>
        private static string Decrypted(string sourceString) 
        {
            // An empty input returns "" without touching the cipher, so blank settings or numbers
            // decrypt to blank.
            if (sourceString == "")
            {
                return "";
            }
            else
            {
                // Every failure in decoding or decryption lands in the catch below, so callers
                // never see an exception from this method.
                try
                {
                    //共有キーの作成
                    byte[] bfKey = Convert.FromBase64String(BLOWFISH_SECRET_KEY);

                    // The Blowfish engine is used directly on each eight-byte block with no
                    // chaining mode, and the wrapper's default PKCS7 padding is removed by
                    // DoFinal.
                    PaddedBufferedBlockCipher bfCipher =
                              new PaddedBufferedBlockCipher(new BlowfishEngine());

                    // The key bytes come from the Base64 constant; the same key decrypts both the
                    // service settings and the stored personal numbers.
                    KeyParameter key = new KeyParameter(bfKey);

                    //復号化
                    bfCipher.Reset();
                    // Passing false sets the cipher to decrypt; Reset first clears any leftover
                    // state.
                    bfCipher.Init(false, key);

                    //暗号文をbyte配列にする
                    byte[] encBytes = Convert.FromBase64String(sourceString);

                    //暗号文の復号化
                    byte[] decBytes = bfCipher.DoFinal(encBytes);

                    //暗号文を文字列にする
                    string decStr = System.Text.Encoding.ASCII.GetString(decBytes);

                    // Bytes are read as ASCII, which fits digits and plain settings text; any
                    // non-ASCII byte would come out as '?'.
                    return decStr;
                }
                catch(Exception ex)
                {
                    //エラー処理
                    Logger.Write(string.Format("マイナンバー復号化できませんでした。処理は続けます。\r\n{0}", ExceptionHelper.ExceptionToString(ex)));
                    // Failures are logged and answered with "", so a bad value leaves its PDF
                    // field blank while the rest of the slip is still produced.
                    return "";

                }
            }
        }

        #region 個人番号情報取得
        /// <summary>
        /// Returns every stored number row for the employee; SetFieldData picks rows by GYOU_NUM.
        /// </summary>
        private DataTable GetData_KojinNumber(SqlConnection conn,string syainCode)
        {
            //クエリ取得
            string query = GetQuery_KojinNumber(syainCode);

            //コマンド生成
            SqlCommand cmd = conn.CreateCommand();
            cmd.CommandText = query;

            //パラメータの追加
            AddInParameter(cmd, "@SYAIN_CD", SqlDbType.NVarChar, (object)syainCode ?? DBNull.Value);

            //データの取得
            SqlDataAdapter adapter = new SqlDataAdapter(cmd);
            DataSet ds = new DataSet();
            adapter.Fill(ds);

            return ds.Tables[0];
        }

        private string GetQuery_KojinNumber(string syainCode)
        {
            // Column order matters: SetFieldData reads KOJIN_NUM by position 2, so adding or
            // reordering columns here would feed the wrong value to Decrypted.
            string query = @"SELECT SIMEI, GYOU_NUM, CAST(KOJIN_NUM AS VARCHAR(MAX)) AS KOJIN_NUM FROM INDD_KOJIN_NUM WHERE SYAIN_CD = @SYAIN_CD";

            return query;
        }
        #endregion

        private static void WriteTraceLog(string msg)
        {
            WriteTraceLog(msg, null);
        }
        private static void WriteTraceLog(string msg, Exception ex)
        {
            try
            {
                DateTime now = DateTime.Now;
                string dir = AppDomain.CurrentDomain.BaseDirectory + "Log";
                Directory.CreateDirectory(dir);
                string logFilePath = dir + "\\TraceLog" + now.ToString("dd") + ".log";
                string logFilePathAfterOneDay = dir + "\\TraceLog" + now.AddDays(1).ToString("dd") + ".log";
                File.Delete(logFilePathAfterOneDay);
                string logMsg = now.ToString("yyyy/MM/dd HH:mm:ss") + "\t" + msg;
                if (ex != null)
                {
                    logMsg += "\n" + ex.ToString();
                }
                StreamWriter sw = null;

                try
                {
                    sw = new StreamWriter(logFilePath, true, System.Text.Encoding.GetEncoding("Shift-JIS"));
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
        #endregion
    }
}
