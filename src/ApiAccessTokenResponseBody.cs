namespace MakeGensenTyosyuhyoPdf
{
    /// <summary>
    /// アクセストークン発行API
    /// レスポンスBody
    /// </summary>
    class ApiAccessTokenResponseBody
    {
        /// <summary>
        /// アクセストークン
        /// </summary>
        public string access_token { get; set; }
    }
}
