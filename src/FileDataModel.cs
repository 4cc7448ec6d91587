/*
 * Holds the columns of one file record as public fields and builds the file's name and full path
 * from them. GetFullName joins volume and path by plain concatenation and passes the result,
 * together with GetFileName's output, to Path.Combine.
 */
using System;
using System.IO;

namespace MakeGensenTyosyuhyoPdf
{
    [Serializable()]
    public class FileDataModel
    {
        /// <summary>
        /// Starts at -1, and neither constructor assigns it.
        /// </summary>
        public int file_id = -1;

        /// <summary>NO</summary>
        public int no;

        /// <summary>ファイル名</summary>
        public string file_name;

        /// <summary>論理ファイル名</summary>
        public string logic_file_name;

        /// <summary>拡張子</summary>
        public string extension;

        /// <summary>ボリューム</summary>
        public string volume;

        /// <summary>パス</summary>
        public string path;

        /// <summary>ファイル作成日時</summary>
        public DateTime file_create_date;

        /// <summary>ファイル更新日時</summary>
        public DateTime file_update_date;

        /// <summary>ファイルサイズ</summary>
        public long size;

        /// <summary>TAB01</summary>
        public string tab01;

        /// <summary>TAB02</summary>
        public string tab02;

        /// <summary>TAB03</summary>
        public string tab03;

        /// <summary>TAB04</summary>
        public string tab04;

        /// <summary>TAB05</summary>
        public string tab05;

        /// <summary>工種コード</summary>
        public string construction_code;

        /// <summary>受理システム種別</summary>
        public int reg_system;

        /// <summary>登録日時</summary>
        public DateTime insert_date;

        /// <summary>更新日時</summary>
        public DateTime update_date;

        /// <summary>レコードステータス</summary>
        public int record_status;

        /// <summary>アップロードフラグ</summary>
        public int upload_flg;

        /// <summary>PDF作成フラグ</summary>
        public int pdf_flg;

        /// <summary>
        /// Chains to the other constructor with no set to 0.
        /// </summary>
        public FileDataModel() : this(0) { }
        public FileDataModel(int no)
        {
            this.no = no;
        }

        /// <summary>
        /// ファイル名を取得する
        /// </summary>
        /// <returns></returns>
        public string GetFileName()
        {
            // Returns "" for an empty or null name, the bare name when extension is empty, and
            // otherwise name.ext, so "report" and "pdf" give "report.pdf". The extension is
            // expected without a leading dot, because ".pdf" would give "report..pdf".
            if (string.IsNullOrEmpty(this.file_name)) return string.Empty;
            else if (string.IsNullOrEmpty(this.extension)) return this.file_name;
            else return string.Format("{0}.{1}", this.file_name, this.extension);
        }

        /// <summary>
        /// フルパスの名前を取得する
        /// </summary>
        /// <returns></returns>
        public string GetFullName()
        {
            // volume and path are joined with no separator, so "C:" and "\data" give "C:\data" and
            // the result is "C:\data\report.pdf"; an empty file name returns the directory alone.
            string dirname = this.volume + this.path;
            string filename = this.GetFileName();
            return Path.Combine(dirname, filename);
        }
    }
}
