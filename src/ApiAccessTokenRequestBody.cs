namespace MakeGensenTyosyuhyoPdf
{
    /// <summary>
    /// アクセストークン発行API
    /// リクエストBody
    /// </summary>
    class ApiAccessTokenRequestBody
    {
        /// <summary>
        /// クライアント証明書トークン
        /// </summary>
        public string certificate_token { get; set; }
        /// <summary>
        /// アクセスキー
        /// </summary>
        public string access_key { get; set; }
        /// <summary>
        /// ユーザアカウント
        /// </summary>
        public string useraccount { get; set; }
        /// <summary>
        /// パスワード
        /// </summary>
        public string password { get; set; }
    }
}
