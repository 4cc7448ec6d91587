using System.Collections.Generic;

namespace MakeGensenTyosyuhyoPdf
{
    /// <summary>
    /// 特定個人情報取得API
    /// レスポンスBody
    /// </summary>
    class ApiIndividualNumbersResponseBody
    {
        /// <summary>
        /// 特定個人情報リスト
        /// </summary>
        public IList<ApiIndividualNumberResponseBody> individualNumbers { get; set; }
    }
    /// <summary>
    /// 特定個人情報
    /// </summary>
    class ApiIndividualNumberResponseBody
    {
        /// <summary>
        /// 個人番号
        /// </summary>
        public string personid { get; set; }
        /// <summary>
        /// 初回登録時匿名化情報
        /// </summary>
        public string matchingid { get; set; }
        /// <summary>
        /// 特定個人番号
        /// </summary>
        public string individualnumber { get; set; }
    }
}
