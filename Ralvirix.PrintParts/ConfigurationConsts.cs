using System;

namespace Ralvirix.ClientPortal.PrintParts
{
    /// <summary>
    /// 設定値取得に使用するキー値クラスです
    /// </summary>
    static class ConfigurationConsts
    {
        /// <summary>
        /// UserDataパスキー
        /// </summary>
        internal static readonly String USER_DATA_PATH = "UserDataPath";
    }
}
