/*
 * Holds database connection settings (server, database name, user and password) as public fields,
 * with no validation.
 */
namespace MakeGensenTyosyuhyoPdf
{
    public class DbConnectionDataModel
    {
        /// <summary>サーバー名</summary>
        public string ServerName;

        /// <summary>DB名</summary>
        public string DbName;

        /// <summary>DBユーザ名</summary>
        public string DbUserName;

        /// <summary>DBパスワード</summary>
        public string DbPassword;
    }
}
