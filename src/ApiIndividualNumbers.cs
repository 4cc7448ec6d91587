/*
 * Retrieves individual numbers and names for an employee and their dependants from the OMSS HTTP
 * API. Each public method runs its private worker through TimedOperation.Invoke with a
 * TimeOut-second limit. It tries again only when Invoke returns null, sleeping SleepTimeToRetry
 * seconds between attempts, and finally falls back to "error" or an error table. Two fields carry
 * state between calls: FetchOmssCertificatonToken stores the certificate token that the
 * access-token request sends, and the access-token worker stores the token later sent as the
 * Authorization header. So these two must run, in that order, before FetchOmssIndividualNumbers,
 * which pages through employees, assigns a matching ID where none exists, and then fetches the
 * employee's and dependants' numbers.
 */
using System;
using System.Linq;
using System.Text;
using System.Net;
using Newtonsoft.Json;
using System.Collections;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography;
using System.Security.Cryptography.Xml;
using Microsoft.Practices.EnterpriseLibrary.Logging;
using NetMatters;

namespace MakeGensenTyosyuhyoPdf
{
    class ApiIndividualNumbers
    {
        // OMSS API
        private String OmssUrl = "";
        private String OmssCertificatePath = "";
        private String OmssCertificatePassword = "";
        private String OmssId = "";
        private String OmssPassword = "";
        private String OmssTenantKey = "";
        private String OmssAccessKey = "";
        /// <summary>
        /// Set by FetchOmssCertificatonToken and empty until then; the access-token request body
        /// sends whatever it holds at that moment.
        /// </summary>
        private String OmssCertificateToken = "";
        /// <summary>
        /// Set by the access-token worker and sent as the bare Authorization header value, with no
        /// scheme prefix, by the individual-number, matching-ID, family and employee requests.
        /// </summary>
        private String OmssAccessToken = "";
        /// <summary>
        /// With 10-second attempts, 5 tries and a 2-second pause after each failed try, a public
        /// method can block for about 5 × (10 + 2) = 60 seconds before returning its error value.
        /// </summary>
        int TimeOut = 10;
        int RetryCount = 5;
        int SleepTimeToRetry = 2;

        //
        // コンストラクタ
        //
        public ApiIndividualNumbers(string omssUrl, string omssCertificatePath, string omssCertificatePassword, string omssId, string omssPassword, string omssTenantKey, string omssAccessKey)
        {
            // Only stores the settings; no request is made until one of the Fetch methods is
            // called.
            OmssUrl = omssUrl;
            OmssCertificatePath = omssCertificatePath;
            OmssCertificatePassword = omssCertificatePassword;

            OmssId = omssId;
            OmssPassword = omssPassword;
            OmssTenantKey = omssTenantKey;
            OmssAccessKey = omssAccessKey;
        }

        //
        // 認証トークンの発行
        //
        public string FetchOmssCertificatonToken()
        {
            bool aborted;
            object result;
            // Only a null from Invoke (a timeout, or a worker that returned null) leads to another
            // try. The worker's own "error" string is non-null and is returned at once, and an
            // exception from the worker is rethrown by Invoke and leaves this method.
            for (int k = 0; k < RetryCount; k++)
            {
                result = NetMatters.TimedOperation.Invoke(System.TimeSpan.FromSeconds(TimeOut), out aborted, new FetchOmssCertificatonTokenHandler(_FetchOmssCertificatonToken), new object[] { });
                if (result != null)
                {
                    // Stored for the access-token request body; when the worker failed, the stored
                    // and returned value is the string "error".
                    OmssCertificateToken = result.ToString();
                    return result.ToString();
                }
                System.Threading.Thread.Sleep(SleepTimeToRetry * 1000);
            }
            return "error";
        }
        //// デリゲート
        private delegate String FetchOmssCertificatonTokenHandler();
        //
        // FetchOmssCertificatonToken
        //
        private string _FetchOmssCertificatonToken()
        {
            // GETs the certificate-token endpoint with tenant_key in the query and the client
            // certificate attached to the request.
            string api = "/api/authentication/certificatetoken";
            string postdata = "";

            Hashtable ht = new Hashtable();
            ht["tenant_key"] = OmssTenantKey;

            // パラメータ付加
            foreach (string key in ht.Keys)
            {
                // Each pair is appended as key=value& without URL encoding, so the URL ends in a
                // trailing & (for example ?tenant_key=abc&). With several keys their order follows
                // Hashtable enumeration, which is not insertion order.
                postdata += String.Format("{0}={1}&", key, ht[key]);
            }

            try
            {
                // Looked up by tenant key as subject name; the result is null when no matching
                // certificate is installed, and several matches need a choice in a dialog.
                X509Certificate Omsscertificate = GetUseCertificate(OmssTenantKey);


                HttpWebRequest req = (HttpWebRequest)HttpWebRequest.Create(OmssUrl + api + "?" + postdata);

                req.ContentType = "application/json";
                req.Method = "GET";
                req.ClientCertificates.Add(Omsscertificate);

                HttpWebResponse response = (HttpWebResponse)req.GetResponse();

                Stream st = response.GetResponseStream();
                StreamReader sr = new StreamReader(st, Encoding.UTF8);
                String res = sr.ReadToEnd();
                sr.Close();
                st.Close();
                // A body without the text certificate_token is logged and turned into "error"
                // before any deserialization is attempted.
                if (res.IndexOf("certificate_token") < 0)
                {
                    Logger.Write(string.Format("OMSS APIエラー(can't certification)。FetchOmssCertificatonToken:{0}", res));
                    return "error";
                }
                ApiCertificateTokenResponseBody body = JsonConvert.DeserializeObject<ApiCertificateTokenResponseBody>(res);

                return body.certificate_token;
            }
            catch (WebException we)
            {
                Logger.Write(string.Format("OMSS APIエラー(WebException)。FetchOmssCertificatonToken:{0}", we.ToString()));
            }
            catch (Exception ex)
            {
                Logger.Write(string.Format("OMSS APIエラー(Exception)。FetchOmssCertificatonToken:{0}", ex.ToString()));
            }

            return "error";
        }
        /// <summary>
        /// Searches the current user's personal ("MY") store for certificates whose subject name
        /// contains Tenant_Key, keeping only those that pass validation because validOnly is true.
        /// Zero matches give null, one match is used directly, and several open a selection dialog.
        /// </summary>
        private static X509Certificate GetUseCertificate(String Tenant_Key)
        {

            X509Store xStore = new X509Store("MY", StoreLocation.CurrentUser);
            // OpenExistingOnly makes the open fail when the store is absent instead of creating
            // it.
            xStore.Open(OpenFlags.OpenExistingOnly);


            X509Certificate2Collection xCertificats = xStore.Certificates;
            X509Certificate2Collection foundCollection = xCertificats.Find(X509FindType.FindBySubjectName, Tenant_Key, true);

            X509Certificate  certificate = null;

            if (foundCollection.Count == 0)
            {
                return null;
            }
            else if (foundCollection.Count == 1)
            {
                certificate = foundCollection[0];
            }
            else
            {
                // The dialog blocks this thread until the user chooses. Since this runs inside
                // TimedOperation, a choice not made within TimeOut seconds aborts the attempt, and
                // the retry loop then opens the dialog again.
                X509Certificate2Collection selected = X509Certificate2UI.SelectFromCollection(
                              foundCollection,
                              "証明書の選択",
                              string.Empty,
                              X509SelectionFlag.SingleSelection);
                if (0 < selected.Count)
                {
                    certificate = selected[0];
                }
                else
                {
                    certificate = selected[0];
                }
            }
            return certificate;
        }
        //
        // アクセス認証の取得
        //
        public string FetchOmssAccessToken()
        {
            bool aborted;
            object result;
            // Same retry pattern as FetchOmssCertificatonToken; call that method first so
            // OmssCertificateToken holds a real token.
            for (int k = 0; k < RetryCount; k++)
            {
                result = NetMatters.TimedOperation.Invoke(System.TimeSpan.FromSeconds(TimeOut), out aborted, new FetchOmssAccessTokenHandler(_FetchOmssAccessToken), new object[] { });
                if (result != null)
                {
                    return result.ToString();
                }
                System.Threading.Thread.Sleep(SleepTimeToRetry * 1000);
            }
            return "error";
        }
        //// デリゲート
        private delegate String FetchOmssAccessTokenHandler();
        //
        // _FetchOmssAccessToken
        //
        private string _FetchOmssAccessToken()
        {
            // POSTs to the access-token endpoint with tenant_key in the query and the credentials
            // as a JSON body.
            string api = "/api/authentication/accesstoken";
            string postdata = "";

            Hashtable ht = new Hashtable();
            ht["tenant_key"] = OmssTenantKey;

            // パラメータ付加
            foreach (string key in ht.Keys)
            {
                postdata += String.Format("{0}={1}&", key, ht[key]);
            }

            // HTTPリクエスト作成
            HttpWebRequest req = (HttpWebRequest)HttpWebRequest.Create(OmssUrl + api + "?" + postdata);
            req.ContentType = "application/json";
            req.Method = "POST";

            // Values are inserted without JSON escaping, so the certificate token, access key,
            // user account and password must not contain a double quote or backslash.
            string requestBody = "{" +
               "\"certificate_token\":" + "\"" + OmssCertificateToken + "\"" + "," +
               "\"access_key\":" + "\"" + OmssAccessKey + "\"" + "," +
               "\"useraccount\":" + "\"" + OmssId + "\"" + "," +
               "\"password\":" + "\"" + OmssPassword + "\"" +
               "}";

            // 文字列をUTF-8にエンコード
            UTF8Encoding utf8 = new UTF8Encoding();
            // ContentLength must be the UTF-8 byte count, not the character count, and must be set
            // before GetRequestStream; for example, a password of two Japanese characters counts
            // as 6 bytes.
            req.ContentLength = utf8.GetByteCount(requestBody);
            req.Accept = "application/json";

            // jsonで書かれた内容を流し込む
            using (Stream reqStream = req.GetRequestStream())
            {
                reqStream.Write(utf8.GetBytes(requestBody), 0, utf8.GetByteCount(requestBody));
            }

            try
            {
                HttpWebResponse response = (HttpWebResponse)req.GetResponse();
                string responseText = "";
                using (Stream resStream = response.GetResponseStream())
                {
                    using (StreamReader reader = new StreamReader(resStream))
                    {
                        responseText = reader.ReadToEnd();
                    }
                }
                ApiAccessTokenResponseBody body = JsonConvert.DeserializeObject<ApiAccessTokenResponseBody>(responseText);
                // Stored for the Authorization header of later requests. A response without
                // access_token deserializes to null, and that null return makes
                // FetchOmssAccessToken try again.
                OmssAccessToken = body.access_token;
                return body.access_token;
            }
            catch (WebException we)
            {
                Logger.Write(string.Format("OMSS APIエラー。FetchOmssAccessToken:{0}", we.ToString()));
                if (we.Response != null)
                {
                    StreamReader sr = new System.IO.StreamReader(we.Response.GetResponseStream());
                    string res = sr.ReadToEnd();
                }

            }
            return "error";
        }
        //
        // 特定個人情報の取得
        //
        public string FetchOmssIndividualNumberPerson(string personId, string matchingId)
        {
            bool aborted;
            object result;

            // The worker has no try block, so an HTTP error or parse failure comes back as an
            // exception that Invoke rethrows to the caller, rather than as "error".
            for (int k = 0; k < RetryCount; k++)
            {
                result = NetMatters.TimedOperation.Invoke(System.TimeSpan.FromSeconds(TimeOut), out aborted, new FetchOmssIndividualNumberPersonHandler(_FetchOmssIndividualNumberPerson), new object[] { personId, matchingId });
                if (result != null)
                {
                    return result.ToString();
                }
                System.Threading.Thread.Sleep(SleepTimeToRetry * 1000);
            }
            return "error";
        }
        //// デリゲート
        private delegate String FetchOmssIndividualNumberPersonHandler(string personId, string matchingId);
        //
        // FetchOmssIndividualNumbersのOMSSからの特定個人情報取得処理
        //
        private string _FetchOmssIndividualNumberPerson(string personId, string matchingId)
        {
            // GETs /IndividualNumbers/{personId} with tenant_key and matchingid in the query,
            // authorized by the token saved by the access-token worker.
            string api = "/api/HumanResource/IndividualNumbers";
            string postdata = "";

            Hashtable ht = new Hashtable();
            ht["tenant_key"] = OmssTenantKey;
            ht["matchingid"] = matchingId;

            // パラメータ付加
            foreach (string key in ht.Keys)
            {
                postdata += String.Format("{0}={1}&", key, ht[key]);
            }

            HttpWebRequest req = (HttpWebRequest)HttpWebRequest.Create(OmssUrl + api + "/" + personId + "?" + postdata);

            req.ContentType = "application/json";
            req.Headers.Set("Authorization", OmssAccessToken);
            req.Method = "GET";

            HttpWebResponse response = (HttpWebResponse)req.GetResponse();

            Stream st = response.GetResponseStream();
            StreamReader sr = new StreamReader(st, Encoding.UTF8);
            String res = sr.ReadToEnd();
            sr.Close();
            st.Close();

            ApiIndividualNumbersResponseBody body = JsonConvert.DeserializeObject<ApiIndividualNumbersResponseBody>(res);
            // Only the first entry of the list is read. An empty or null number becomes "none", so
            // a person without a registered number yields "none" rather than an empty cell.
            string individualnumber = body.individualNumbers[0].individualnumber;
            if (individualnumber == "" || individualnumber == null) individualnumber = "none";


            return individualnumber;
        }
        #region ChangeOmssMatchingID 【特定個人番号登録・変更API】
        /// <summary>
        /// OmssからmatchingIdを取得
        /// </summary>
        /// <param name="familyFlg"></param>
        /// 0:社員
        /// 1:家族
        /// <returns></returns>
        public string ChangeOmssMatchingId(string personId, string employeeNo, int familyFlg)
        {
            bool aborted;
            object result;
            // familyFlg travels boxed in the object array and must stay an int to match the
            // delegate signature that DynamicInvoke checks.
            for (int k = 0; k < RetryCount; k++)
            {
                result = NetMatters.TimedOperation.Invoke(System.TimeSpan.FromSeconds(TimeOut), out aborted, new ChangeOmssMatchingIdHandler(_ChangeOmssMatchingId), new object[] { personId, employeeNo, familyFlg });
                if (result != null)
                {
                    return result.ToString();
                }
                System.Threading.Thread.Sleep(SleepTimeToRetry * 1000);
            }
            return "error";
        }
        //// デリゲート
        private delegate String ChangeOmssMatchingIdHandler(string personId, string employeeNo, int familyFlg);
        /// <summary>
        /// PUTs a new matching ID for personId to
        /// /api/HumanResource/Employees/MatchingID/{personId}, or to the Families path when
        /// familyFlg is 1; any other flag value counts as an employee. The body always carries an
        /// empty oldmatchingid, the first-registration form. With employeeNo "1234" the new ID, and
        /// the return value on success, is "ozo1234".
        /// </summary>
        private string _ChangeOmssMatchingId(string personId, string employeeNo, int familyFlg)
        {
            string matchingid = "";
            string postdata = "";
            string url = "";
            string diviStr = "";
            string diviLowerStr = "";
            if (familyFlg == 1)
            {
                diviStr = "Families";
                diviLowerStr = "families";
            }
            else
            {
                diviStr = "Employees";
                diviLowerStr = "employees";
            }
            url = "/api/HumanResource/" + diviStr + "/MatchingID/";


            Hashtable ht = new Hashtable();
            ht["tenant_key"] = OmssTenantKey;
            // 事業所の指定はない。


            //パラメータ付加
            foreach (string key in ht.Keys)
            {
                postdata += String.Format("{0}={1}&", key, ht[key]);
            }
            // 投げるデータをbyte型配列に格納
            byte[] postDataBytes = System.Text.Encoding.ASCII.GetBytes(postdata);

            HttpWebRequest req = (HttpWebRequest)HttpWebRequest.Create(OmssUrl + url + personId + "?" + postdata);
            //Content-Type 必須
            req.Accept = "application/json";
            req.ContentType = "application/json";
            req.Headers.Set("Authorization", OmssAccessToken);
            //Method 必須
            req.Method = "PUT";
            req.ContentLength = postDataBytes.Length;

            // With chunking off, the request goes out with the fixed Content-Length set below.
            req.SendChunked = false;

            //初回登録時は「oldmatchingid」を空にしておく
            string requestBody = "{" +
              "\"" + diviLowerStr + "\": " +
                  "[{" +
                    "\"oldmatchingid\": " + "\"\"" + "," +
                    "\"newmatchingid\": " + "\"" + "ozo" + employeeNo + "\"" + "" +
                  "}]" +
              "}";

            // 文字列をUTF-8にエンコード
            UTF8Encoding utf8 = new UTF8Encoding();
            // ContentLength is the UTF-8 byte count of the JSON body written below, and it must be
            // set before GetRequestStream.
            req.ContentLength = utf8.GetByteCount(requestBody);

            // jsonで書かれた内容を流し込む
            using (Stream reqStream = req.GetRequestStream())
            {
                reqStream.Write(utf8.GetBytes(requestBody), 0, utf8.GetByteCount(requestBody));
            }

            try
            {
                HttpWebResponse response = (HttpWebResponse)req.GetResponse();

                //レスポンスから該当して情報を取得する
                string responseText = "";
                using (Stream resStream = response.GetResponseStream())
                {
                    using (StreamReader reader = new StreamReader(resStream))
                    {
                        responseText = reader.ReadToEnd();
                    }
                }

                // The response body is read but not parsed. Success rests only on GetResponse not
                // throwing, since error statuses raise WebException, and the returned ID is
                // rebuilt from employeeNo.
                matchingid = "ozo" + employeeNo;
                return matchingid;
            }
            catch (WebException we)
            {
                Logger.Write(string.Format("OMSS APIエラー。ChangeOmssMatchingId:{0}", we.ToString()));
                if (we.Response != null)
                {
                    StreamReader sr = new System.IO.StreamReader(we.Response.GetResponseStream());
                    String res = sr.ReadToEnd();
                }

            }

            return "error";
        }
        #endregion
        #region FetchOmssIndividualNumberFamily 【扶養親族特定番号取得】
        public string[,] FetchOmssIndividualNumberFamily(string personId, string matchingId, string employeeNo)
        {
            bool aborted;
            object result;
            string[,] individualnumberFamily;
            try
            {
                // Unlike the other wrappers, a worker exception rethrown by Invoke is caught here.
                // It is logged to the trace file as "扶養親族なし" and the error table is returned, the
                // same result as after five timeouts.
                for (int k = 0; k < RetryCount; k++)
                {
                    result = NetMatters.TimedOperation.Invoke(System.TimeSpan.FromSeconds(TimeOut), out aborted, new FetchOmssIndividualNumberFamilyHandler(_FetchOmssIndividualNumberFamily), new object[] { personId, matchingId, employeeNo });
                    if (result != null)
                    {
                        return (string[,])result;
                    }
                    System.Threading.Thread.Sleep(SleepTimeToRetry * 1000);
                }
            }
            catch
            {
                WriteTraceLog("扶養親族なし");
            }


            // Eleven rows like the worker's table, with "error" in row 0 as the marker that
            // _FetchOmssIndividualNumbers checks.
            individualnumberFamily = new string[,] { { "error", "error" }, { "", "" }, { "", "" }, { "", "" }, { "", "" }, { "", "" }, { "", "" }, { "", "" }, { "", "" }, { "", "" }, { "", "" } };
            return individualnumberFamily;
        }
        //// デリゲート
        private delegate String[,] FetchOmssIndividualNumberFamilyHandler(string personId, string matchingId, string employeeNo);
        /// <summary>
        /// Reads one page (count 100, cursor 0) of families for the employee's personid and fills
        /// an 11-row table of {number, name}. Row 0 holds the entry with familydivision "0", rows
        /// 1–10 hold the others in response order, and any further entries are dropped. The nested
        /// ChangeOmssMatchingId and FetchOmssIndividualNumberPerson calls each have their own
        /// timeout but all run inside this attempt's TimeOut limit.
        /// </summary>
        private string[,] _FetchOmssIndividualNumberFamily(string personId, string matchingId, string employeeNo)
        {
            string api = "/api/HumanResource/Families";
            string postdata = "";
            string[,] individualnumberFamily = new string[,] { { "", "" }, { "", "" }, { "", "" }, { "", "" }, { "", "" }, { "", "" }, { "", "" }, { "", "" }, { "", "" }, { "", "" }, { "", "" } };

            Hashtable ht = new Hashtable();
            ht["tenant_key"] = OmssTenantKey;


            ht["count"] = 100;
            ht["cursor"] = 0;
            ht["employeepersonid"] = personId;


            // パラメータ付加
            foreach (string key in ht.Keys)
            {
                postdata += String.Format("{0}={1}&", key, ht[key]);
            }

            HttpWebRequest req = (HttpWebRequest)HttpWebRequest.Create(OmssUrl + api + "?" + postdata);

            req.ContentType = "application/json";
            req.Headers.Set("Authorization", OmssAccessToken);
            req.Method = "GET";

            HttpWebResponse response = (HttpWebResponse)req.GetResponse();

            Stream st = response.GetResponseStream();
            StreamReader sr = new StreamReader(st, Encoding.UTF8);
            String res = sr.ReadToEnd();
            sr.Close();
            st.Close();

            ApiFamiliesResponseBody body = JsonConvert.DeserializeObject<ApiFamiliesResponseBody>(res);
            int divnum = 1;
            for (int i = 0; i < body.families.Count; i++)
            {
                // Only an empty string triggers assignment. A dependant's ID is built from
                // employeeNo + "fam" + familydivision, so "1234" with division "2" becomes
                // "ozo1234fam2", or "error" if that call failed.
                if (body.families[i].matchingid == "")
                {
                    body.families[i].matchingid = ChangeOmssMatchingId(body.families[i].personid, employeeNo + "fam" + body.families[i].familydivision, 1);
                }

                string individualnumberTxt = FetchOmssIndividualNumberPerson(body.families[i].personid, body.families[i].matchingid);
                //↓主人が「0」で設定していた
                if (body.families[i].familydivision == "0")
                {
                    individualnumberFamily[0, 0] = individualnumberTxt;
                    individualnumberFamily[0, 1] = body.families[i].name;
                }
                else if (divnum < individualnumberFamily.GetLength(0))
                {
                    individualnumberFamily[divnum, 0] = individualnumberTxt;
                    individualnumberFamily[divnum, 1] = body.families[i].name;
                    divnum++;
                }
            }
            return individualnumberFamily;
        }
        #endregion
        #region FetchOmssIndividualNumber 【社員特定番号取得】
        public string[,] FetchOmssIndividualNumbers(string userId)
        {
            bool aborted;
            object result;
            string[,] individualnumber;
            // Worker exceptions are not caught here and reach the caller. After five timeouts the
            // 12-row table holds "error" in row 0.
            for (int k = 0; k < RetryCount; k++)
            {
                result = NetMatters.TimedOperation.Invoke(System.TimeSpan.FromSeconds(TimeOut), out aborted, new FetchOmssIndividualNumbersHandler(_FetchOmssIndividualNumbers), new object[] { userId });
                if (result != null)
                {
                    return (string[,])result;
                }
                System.Threading.Thread.Sleep(SleepTimeToRetry * 1000);
            }

            individualnumber = new string[,] { { "error", "error" }, { "", "" }, { "", "" }, { "", "" }, { "", "" }, { "", "" }, { "", "" }, { "", "" }, { "", "" }, { "", "" }, { "", "" }, { "", "" } };
            return individualnumber;
        }
        //// デリゲート
        private delegate String[,] FetchOmssIndividualNumbersHandler(string userId);
        private string[,] _FetchOmssIndividualNumbers(string userId)
        {
            string api = "/api/HumanResource/Employees";
            string postdata = "";
            string[,] individualnumber = new string[,] { { "", "" }, { "", "" }, { "", "" }, { "", "" }, { "", "" }, { "", "" }, { "", "" }, { "", "" }, { "", "" }, { "", "" }, { "", "" }, { "", "" } };

            // An empty userId or a stored token of "error" returns the error marker without making
            // any request.
            if (userId == "" || OmssAccessToken == "error")
            {
                individualnumber[0, 0] = "error";
                individualnumber[0, 1] = "error";
                return individualnumber;
            }

            // The cursor sent is 0, 100, …, 4900. nextcursor from the response is not read, so
            // pages keep being requested until a match returns or all 50 are done. The whole scan,
            // nested calls included, runs within one TimeOut-second attempt of the wrapper.
            int EmpCnt = 100;
            int EmpNoFrom = 0;
            int EmpLoopCnt = 50;
            for (int i = 0; i < EmpLoopCnt; i++)
            {
                Hashtable ht = new Hashtable();
                ht["tenant_key"] = OmssTenantKey;
                ht["count"] = EmpCnt;
                ht["cursor"] = EmpNoFrom + (i * EmpCnt);
                // Reset for each page; otherwise every page's parameters would pile up in one
                // query string.
                postdata = "";

                // パラメータ付加
                foreach (string key in ht.Keys)
                {
                    postdata += String.Format("{0}={1}&", key, ht[key]);
                }

                HttpWebRequest req = (HttpWebRequest)HttpWebRequest.Create(OmssUrl + api + "?" + postdata);

                req.ContentType = "application/json";
                req.Headers.Set("Authorization", OmssAccessToken);
                req.Method = "GET";

                HttpWebResponse response = (HttpWebResponse)req.GetResponse();

                Stream st = response.GetResponseStream();
                StreamReader sr = new StreamReader(st, Encoding.UTF8);
                String res = sr.ReadToEnd();
                sr.Close();
                st.Close();

                ApiEmployeesResponseBody body = JsonConvert.DeserializeObject<ApiEmployeesResponseBody>(res);
                for (int k = 0; k < body.employees.Count; k++)
                {
                    // Exact string comparison; the first match returns and ends the scan.
                    if (body.employees[k].employeeno == userId)
                    {
                        // An employee gets "ozo" + employeeno as the new ID, for example
                        // "ozo1234".
                        if (body.employees[k].matchingid == "")
                        {
                            //matchingidを与える。
                            body.employees[k].matchingid = ChangeOmssMatchingId(body.employees[k].personid, body.employees[k].employeeno, 0);

                        }

                        string individualnumberTxt = FetchOmssIndividualNumberPerson(body.employees[k].personid, body.employees[k].matchingid);
                        string[,] individualnumberFamilyTxt = FetchOmssIndividualNumberFamily(body.employees[k].personid, body.employees[k].matchingid, body.employees[k].employeeno);
                        individualnumber[0, 0] = individualnumberTxt;
                        individualnumber[0, 1] = body.employees[k].name;
                        // Family rows 0–10 land in rows 1–11 of this 12-row table. On a family
                        // error those rows are blanked, so row 0 still holds the employee and no
                        // "error" marker reaches the caller.
                        if (individualnumberFamilyTxt[0, 0] != "error")
                        {
                            for (int j = 0; j < individualnumberFamilyTxt.GetLength(0); j++)
                            {
                                individualnumber[j + 1, 0] = individualnumberFamilyTxt[j, 0];
                                individualnumber[j + 1, 1] = individualnumberFamilyTxt[j, 1];

                            }

                        }
                        else
                        {
                            for (int j = 0; j < individualnumberFamilyTxt.GetLength(0); j++)
                            {
                                individualnumber[j + 1, 0] = "";
                                individualnumber[j + 1, 1] = "";
                            }

                        }
                        return individualnumber;
                    }
                }
            }

            // When no page matches, the all-empty table is returned, with no "error" marker in row
            // 0.
            return individualnumber;
        }
        private static void WriteTraceLog(string msg)
        {
            WriteTraceLog(msg, null);
        }


        /// <summary>
        /// Appends "yyyy/MM/dd HH:mm:ss", a tab and msg, plus the exception text when given, to
        /// Log\TraceLogDD.log under the application base directory in Shift-JIS. Any failure is
        /// swallowed so that logging never interrupts the caller.
        /// </summary>
        private static void WriteTraceLog(string msg, Exception ex)
        {
            const string delimiter = "\t";   // 区切り文字はタブ

            try
            {
                StreamWriter sw = null;
                try
                {

                    DateTime curTime = DateTime.Now;        // 現在時刻

                    // ログ出力パス取得
                    string logPath = System.AppDomain.CurrentDomain.BaseDirectory + "Log";    // ログ格納先パス
                    Directory.CreateDirectory(logPath);             // 格納先のディレクトリがなければ生成
                    // Files are keyed by day of month and reused every month; deleting tomorrow's
                    // file first means the next day starts a fresh file. On the 15th it writes
                    // TraceLog15.log and deletes TraceLog16.log, and on the 31st it deletes
                    // TraceLog01.log.
                    string logFileName = logPath + @"\TraceLog" +
                        curTime.ToString("dd") + ".log";    // 日ごとにログを取る。翌日の日付のログは削除する
                    string delFileName = logPath + @"\TraceLog" +
                        curTime.AddDays(1).ToString("dd") + ".log";
                    File.Delete(delFileName);


                    string logMessage =
                        curTime.ToString("yyyy/MM/dd HH:mm:ss") + delimiter +    // 現在時刻
                        msg; // メッセージ

                    // 例外が指定されていたら出力
                    if (ex != null)
                    {
                        logMessage += "\n" + ex.ToString();
                    }

                    // ログ出力
                    sw = new StreamWriter(logFileName, true, Encoding.GetEncoding("Shift-JIS"));
                    sw.WriteLine(logMessage);



                }
                catch
                {
                    // ログ失敗しても処理はそのまま進める
                }
                finally
                {
                    if (sw != null) sw.Close();
                }
            }
            catch
            {
                // ログ失敗しても処理はそのまま進める
            }
        }

        #endregion
    }
}
