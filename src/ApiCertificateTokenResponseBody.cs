namespace MakeGensenTyosyuhyoPdf
{
    /// <summary>
    /// クライアント証明書トークン発行API
    /// レスポンスBody
    /// </summary>
    class ApiCertificateTokenResponseBody
    {
        /// <summary>
        /// クライアント証明書トークン
        /// </summary>
        public string certificate_token { get; set; }
    }
}
