/*
 * Holds version details fetched from the web as a data contract and turns them into display text.
 * The packed version number becomes dotted text, and markup line breaks in the release notes
 * become platform newlines. Validate tells whether a fetched record can be used.
 */
using System.Runtime.Serialization;

namespace DAction360D.Models.Connection
{
    /// <summary>
    /// WEBから取得したバージョン情報
    /// </summary>
    [DataContract]
    class VersionInfo
    {
        /// <summary>
        /// 改行を表す文字列
        /// </summary>
        static string NewlineString = "<br>";

        /// <summary>
        /// バージョン番号 m.n.oの場合は(m*10000 + n*100 + o)で表します。
        /// </summary>
        [DataMember]
        public int version;

        /// <summary>
        /// リリース概要
        /// </summary>
        [DataMember]
        public string detail;

        /// <summary>
        /// 対象バージョンのダウンロードURL
        /// </summary>
        [DataMember]
        public string url;

        /// <summary>
        /// バージョンを分解して返します
        /// </summary>
        /// <returns>バージョン</returns>
        public string GetParsedVersion()
        {
            int basis = version;
            // The number is split by powers of 100. For example, 10203 gives major 1 and leaves
            // 203, which gives middle 2 and minor 3, so the result is "1.2.3".
            int major = (int)System.Math.Floor(basis / (double)10000);
            basis = basis - major * 10000;
            int middle = (int)System.Math.Floor(basis / (double)100);
            int minor = basis - middle * 100;

            return major + "." + middle + "." + minor;
        }

        /// <summary>
        /// 改行を表す文字列を改行文字に変換して返します
        /// </summary>
        /// <returns>詳細</returns>
        public string GetParsedDetail()
        {
            // A null detail yields null through the null-conditional operator.
            return detail?.Replace(NewlineString, System.Environment.NewLine);
        }

        /// <summary>
        /// この情報が有効かどうかを判定します
        /// </summary>
        /// <returns>true:有効、false:無効</returns>
        public bool Validate()
        {
            // Three rules apply: the version must be positive, detail may be empty but not null,
            // and url must be non-null and non-empty.
            if (version <= 0)
            {
                return false;
            }
            if (detail == null)
            {
                return false;
            }
            if (url == null || url.Length == 0)
            {
                return false;
            }

            return true;
        }
    }
}
