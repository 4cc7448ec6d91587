using System.Collections.Generic;

namespace MakeGensenTyosyuhyoPdf
{
    /// <summary>
    /// 社員情報取得API
    /// レスポンスBody
    /// nextcursorと社員情報リストだけを取得するので、個別クラス化しない。
    /// </summary>
    class ApiEmployeesResponseBody
    {
        /// <summary>
        /// 次ページ有りの場合、未返却データの先頭のEmployeeNo。次ページ無しの場合”nothavenext”
        /// </summary>
        public string nextcursor { get; set; }
        /// <summary>
        /// 社員情報リスト
        /// </summary>
        public IList<ApiEmployeeResponseBody> employees { get; set; }
    }
    /// <summary>
    /// 社員情報
    /// </summary>
    class ApiEmployeeResponseBody
    {
        /// <summary>
        /// OMSS管理用個人ID
        /// </summary>
        public string personid { get; set; }
        /// <summary>
        /// 初回登録時匿名化情報
        /// </summary>
        public string matchingid { get; set; }
        /// <summary>
        /// ユーザ種別
        /// </summary>
        public string usertype { get; set; }
        /// <summary>
        /// 特定個人番号登録方法
        /// 0：ＷＥＢ登録
        /// 1：本人確認書類　登録
        /// </summary>
        public string individualnumbersubmitmethod { get; set; }
        /// <summary>
        /// ユーザアカウント
        /// </summary>
        public string useraccount { get; set; }
        /// <summary>
        /// 社員番号
        /// </summary>
        public string employeeno { get; set; }
        /// <summary>
        /// 氏名
        /// </summary>
        public string name { get; set; }
        /// <summary>
        /// 氏名（かな）
        /// </summary>
        public string namekana { get; set; }
        /// <summary>
        /// メールアドレス
        /// </summary>
        public string mailaddress { get; set; }
        /// <summary>
        /// 所属名
        /// </summary>
        public string belongname { get; set; }
        /// <summary>
        /// ロックアウト状態フラグ
        /// </summary>
        public string islockout { get; set; }
        /// <summary>
        /// アカウント有効期限設定有無
        /// </summary>
        public string isaccountvalidlimit { get; set; }
        /// <summary>
        /// アカウント有効期限
        /// </summary>
        public string accountvalidlimit { get; set; }
        /// <summary>
        /// 情報制限区分
        /// </summary>
        public string targettype { get; set; }
        /// <summary>
        /// 社員所属グループ区分
        /// </summary>
        public string employeetargetgrouptype { get; set; }
        /// <summary>
        /// 社員所属グループ名
        /// </summary>
        public string employeetargetgroupname { get; set; }
        /// <summary>
        /// 社員担当給与支払対象者グループ区分
        /// </summary>
        public string individualpersonpayeetargetgrouptype { get; set; }
        /// <summary>
        /// 社員担当給与支払対象者グループ名
        /// </summary>
        public string individualpersonpayeetargetgroupname { get; set; }
    }
}
