using System;

namespace DAction360D.Models.Connection
{
    /// <summary>
    /// WEBAPIの戻り値
    /// </summary>
    public class WebApiResponse
    {
        /// <summary>
        /// 成功したか
        /// </summary>
        public bool IsSuccess;

        /// <summary>
        /// WEBアクセスのステータスコード
        /// </summary>
        public int StatusCode;

        /// <summary>
        /// 戻り値のオブジェクト
        /// </summary>
        public object Data;

        /// <summary>
        /// 例外
        /// </summary>
        public Exception Exception;
    }
}
