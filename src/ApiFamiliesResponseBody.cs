using System.Collections.Generic;

namespace MakeGensenTyosyuhyoPdf
{
    /// <summary>
    /// 属者情報取得API
    /// レスポンスBody
    /// nextcursorと家族情報リストだけを取得するので、個別クラス化しない。
    /// </summary>
    class ApiFamiliesResponseBody
    {
        /// <summary>
        /// 次ページ有りの場合、未返却の先頭のEmployeeNo。次ページ無しの場合”nothavenext”
        /// </summary>
        public string nextcursor { get; set; }
        /// <summary>
        /// 家族情報リスト
        /// </summary>
        public IList<ApiFamilyResponseBody> families { get; set; }
    }
    /// <summary>
    /// 家族情報
    /// </summary>
    class ApiFamilyResponseBody
    {
        /// <summary>
        /// 個人番号者OMSS管理用個人ID
        /// </summary>
        public string employeepersonid { get; set; }
        /// <summary>
        /// 扶養家族OMSS管理用個人ID
        /// </summary>
        public string personid { get; set; }
        /// <summary>
        /// 初回登録時匿名化情報
        /// </summary>
        public string matchingid { get; set; }
        /// <summary>
        /// 氏名
        /// </summary>
        public string name { get; set; }
        /// <summary>
        /// 本人・扶養区分
        /// </summary>
        public string familydivision { get; set; }
    }
}
