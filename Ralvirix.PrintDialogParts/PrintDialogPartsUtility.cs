/*
 * Turns printing settings into text for the print dialog: the path of a help file for the current
 * UI language, and a display name for a paper size. GetHelpFilePath picks a ja or en folder from
 * the current culture and builds the path under the process working directory. GetPageSizeName
 * reads a size name from one of two settings objects. It maps that name to localized text, and
 * falls back to a "CustomSize" prefix check that can add a millimetre size. Both methods are
 * static and keep no state between calls.
 */
using Ralvirix.PrintDialogParts.Strings;
using Ralvirix.Pslib.PrintUtil;
using Ralvirix.Pslib.Util;
using Ralvirix.Pslib.Ptpc.RalvirixFeature;
using System.IO;
using Ralvirix.Pslib.Util.WebClient;
using System.Globalization;


namespace Ralvirix.ClientPortal.PrintDialogParts
{
    /// <summary>
    /// 印刷ダイアログ部品の、共通関数が定義されているクラス
    /// </summary>
    class PrintDialogPartsUtility
    {
        #region publicメソッド

        /// <summary>
        /// ヘルプファイルのパスを取得する。
        /// ヘルプファイルは以下のパスに存在している必要があります。
        /// カレントディレクトリ/help/適用カルチャ/operation/int/印刷ダイアログ部品で指定されたヘルプファイル名
        /// </summary>
        /// <param name="helpFile">ヘルプファイル名</param>
        /// <returns>ヘルプファイルのパス</returns>
        public static string GetHelpFilePath(string helpFile)
        {
            // Folder names used to build the help path; only the ja and en language folders are
            // ever chosen.
            const string DirHelp = "help";
            const string DirOperation = "operation";
            const string DirInt = "int";
            const string DirJapanese = "ja";
            const string DirEnglish = "en";

            //適用カルチャ
            string cultureName = CultureInfo.CurrentCulture.Parent.Name;
            string dir;
            // The parent of a specific culture such as ja-JP is ja, so every Japanese region
            // selects ja. en-US, fr-FR, or a neutral culture, whose parent is the invariant
            // culture, all fall to en.
            switch (cultureName)
            {
                //日本語なら ja
                case DirJapanese:
                    dir = DirJapanese;
                    break;
                //日本語以外なら en
                default:
                    dir = DirEnglish;
                    break;
            }

            // The path is built from the working directory at call time, not from the executable's
            // folder, with backslash separators, and helpFile is inserted as given. For example,
            // under ja with helpFile "x.htm" it gives <working dir>\help\ja\operation\int\x.htm.
            // No check is made that the file exists.
            string helpFilePath = string.Format("{0}\\{1}\\{2}\\{3}\\{4}\\{5}", Directory.GetCurrentDirectory(), DirHelp, dir, DirOperation, DirInt, helpFile);
            // The resolved path is logged so a wrong culture folder or working directory can be
            // spotted.
            Logger.Debug(string.Format("GetHelpFilePath() : helpFilePath={0}", helpFilePath));

            return helpFilePath;
        }

        /// <summary>
        /// 用紙サイズ名を取得する。
        /// </summary>
        /// <param name="pageMediaSize">ページ用紙指定オブジェクト</param>
        /// <param name="pagePrintPaperSize">ページ出力用紙利用可否設定オブジェクト</param>
        /// <returns>用紙サイズ名</returns>
        public static string GetPageSizeName(PageMediaSizeSettings pageMediaSize, PagePrintPaperSizeSettings pagePrintPaperSize)
        {
            // pageMediaSize takes precedence, and pagePrintPaperSize is read only when
            // pageMediaSize is null. If both are null, dereferencing pagePrintPaperSize throws
            // NullReferenceException. The string form of the name is what the cases below are
            // matched against, so renaming a value breaks its match.
            string name = pageMediaSize != null ?
                pageMediaSize.PageMediaSizeName.ToString() :
                pagePrintPaperSize.PagePrintPaperSizeName.ToString();

            string displayName = null;
            // Maps each known size name to its localized resource text. A name not listed here
            // falls to default and reaches the prefix check below.
            switch (name)
            {
                case "SameAsPageMediaSize":
                    displayName = StrResources.StrPrintOnSameOriSize;
                    break;
                case "_12X18":
                    displayName = StrResources.StrDocument12X18;
                    break;
                case "NorthAmerica11x17":
                    displayName = StrResources.StrDocument11X17;
                    break;
                case "NorthAmericaLegal":
                    displayName = StrResources.StrDocumentLegal;
                    break;
                case "NorthAmericaLetter":
                    displayName = StrResources.StrDocumentLetter;
                    break;
                case "NorthAmericaExecutive":
                    displayName = StrResources.StrDocumentNorthAmericaExecutive;
                    break;
                case "NorthAmericaStatement":
                    displayName = StrResources.StrDocumentHalfLetter;
                    break;
                case "ISOA0":
                    displayName = StrResources.StrDocumentA0;
                    break;
                case "ISOA1":
                    displayName = StrResources.StrDocumentA1;
                    break;
                case "ISOA2":
                    displayName = StrResources.StrDocumentA2;
                    break;
                case "ISOA3":
                    displayName = StrResources.StrDocumentA3;
                    break;
                case "ISOA4":
                    displayName = StrResources.StrDocumentA4;
                    break;
                case "ISOA5":
                    displayName = StrResources.StrDocumentA5;
                    break;
                case "ISOA6":
                    displayName = StrResources.StrDocumentA6;
                    break;
                case "JISB1":
                    displayName = StrResources.StrDocumentB1;
                    break;
                case "JISB2":
                    displayName = StrResources.StrDocumentB2;
                    break;
                case "JISB3":
                    displayName = StrResources.StrDocumentB3;
                    break;
                case "JISB4":
                    displayName = StrResources.StrDocumentB4;
                    break;
                case "JISB5":
                    displayName = StrResources.StrDocumentB5;
                    break;
                case "JISB6":
                    displayName = StrResources.StrDocumentB6;
                    break;
                case "_8X13":
                    displayName = StrResources.StrDocument8X13;
                    break;
                case "_8_25X13":
                    displayName = StrResources.StrDocument_8_25X13;
                    break;
                case "FOLIO":
                    displayName = StrResources.StrDocumentFOLIO;
                    break;
                case "NorthAmericaNumber10Envelope":
                    displayName = StrResources.StrDocumentNorthAmericaNumber10Envelope;
                    break;
                case "NorthAmericaMonarchEnvelope":
                    displayName = StrResources.StrDocumentNorthAmericaMonarchEnvelope;
                    break;
                case "ISODLEnvelope":
                    displayName = StrResources.StrDocumentISODLEnvelope;
                    break;
                case "ISOC6Envelope":
                    displayName = StrResources.StrDocumentISOC6Envelope;
                    break;
                case "ISOC5Envelope":
                    displayName = StrResources.StrDocumentISOC5Envelope;
                    break;
                case "_8kai":
                    displayName = StrResources.StrDocument8kai;
                    break;
                case "_16kai":
                    displayName = StrResources.StrDocument16kai;
                    break;
                case "JapanHagakiPostcard":
                    displayName = StrResources.StrDocumentPostcard;
                    break;
                // The rotated double postcard shares the text of the unrotated one, so the two
                // cannot be told apart by display name.
                case "JapanDoubleHagakiPostcardRotated":
                    displayName = StrResources.StrDocumentDblPostcard;
                    break;
                case "JapanDoubleHagakiPostcard":
                    displayName = StrResources.StrDocumentDblPostcard;
                    break;
                case "JapanChou3Envelope":
                    displayName = StrResources.StrDocumentJapanChou3Envelope;
                    break;
                case "JapanChou4Envelope":
                    displayName = StrResources.StrDocumentJapanChou4Envelope;
                    break;
                case "YouChou3":
                    displayName = StrResources.StrDocumentYouChou3;
                    break;
                case "JapanYou4Envelope":
                    displayName = StrResources.StrDocumentJapanYou4Envelope;
                    break;
                // The rotated You4 envelope likewise reuses the unrotated text.
                case "JapanYou4EnvelopeRotated":
                    displayName = StrResources.StrDocumentJapanYou4Envelope;
                    break;
                case "JapanKaku1Envelope":
                    displayName = StrResources.StrDocumentJapanKaku1Envelope;
                    break;
                case "JapanKaku2Envelope":
                    displayName = StrResources.StrDocumentJapanKaku2Envelope;
                    break;
                case "BD":
                    displayName = StrResources.StrDocumentBD;
                    break;
                case "LineSlider1":
                    displayName = StrResources.StrDocumentLineSlider1;
                    break;
                case "LineSlider2":
                    displayName = StrResources.StrDocumentLineSlider2;
                    break;
                case "_8_25X14":
                    displayName = StrResources.StrDocument8_25X14;
                    break;
                case "_8X10_5":
                    displayName = StrResources.StrDocument8X10_5;
                    break;
                case "NorthAmerica8x10":
                    displayName = StrResources.StrDocumentNorthAmerica8x10;
                    break;
                case "_11X14":
                    displayName = StrResources.StrDocument_11X14;
                    break;
                case "_13X19_2":
                    displayName = StrResources.StrDocument13X19_2;
                    break;
                case "_13X19":
                    displayName = StrResources.StrDocument13X19;
                    break;
                case "_12_6X19_2":
                    displayName = StrResources.StrDocument12_6X19_2;
                    break;
                case "_12_6X18_5":
                    displayName = StrResources.StrDocument12_6X18_5;
                    break;
                case "_13X18":
                    displayName = StrResources.StrDocument13X18;
                    break;
                case "NorthAmerica10x14":
                    displayName = StrResources.StrDocumentNorthAmerica10x14;
                    break;
                case "_10X15":
                    displayName = StrResources.StrDocument10X15;
                    break;
                case "_11X15":
                    displayName = StrResources.StrDocument_11X15;
                    break;
                case "Ansic":
                    displayName = StrResources.StrDocumentAnsic;
                    break;
                case "_320X450":
                    displayName = StrResources.StrDocument320X450;
                    break;
                case "_225X320":
                    displayName = StrResources.StrDocument225X320;
                    break;
                case "_226X310":
                    displayName = StrResources.StrDocument226X310;
                    break;
                case "_310X432":
                    displayName = StrResources.StrDocument310X432;
                    break;
                case "NorthAmericaGermanStandardFanfold":
                    displayName = StrResources.StrDocumentNorthAmericaGermanStandardFanfold;
                    break;
                case "_9X12":
                    displayName = StrResources.StrDocument9X12;
                    break;
                case "_18X24":
                    displayName = StrResources.StrDocument18X24;
                    break;
                case "_21X30":
                    displayName = StrResources.StrDocument21X30;
                    break;
                case "_22X34":
                    displayName = StrResources.StrDocument22X34;
                    break;
                case "_24X36":
                    displayName = StrResources.StrDocument24X36;
                    break;
                case "_30X42":
                    displayName = StrResources.StrDocument30X42;
                    break;
                case "_34X44":
                    displayName = StrResources.StrDocument34X44;
                    break;
                case "_36X48":
                    displayName = StrResources.StrDocument36X48;
                    break;
                // CustomMediaSize is matched exactly here, so it gets the plain custom-size text
                // and never the millimetre suffix added below.
                case "CustomMediaSize":
                    displayName = StrResources.StrDocumentCustomSize;
                    break;
                // A null displayName marks the name as unknown and is the only trigger for the
                // prefix check that follows.
                default:
                    displayName = null;
                    break;
            }
            //名前定義済みの用紙サイズでなかったら、名前が供託している文字列で判別する
            if (displayName == null)
            {
                //="CustomSize"の切り取り
                const string CustomSize = "CustomSize";
                int lenCustomSize = CustomSize.Length;
                // Compares only the first ten characters, with a current-culture, case-sensitive
                // comparison, so any name starting with CustomSize matches. The rest of the name
                // is appended to the custom-size text; for example, "CustomSize2" gives the
                // custom-size text followed by "2".
                if (string.Compare(CustomSize, 0, name, 0, lenCustomSize) == 0)
                {
                    //用紙サイズ名表示
                    displayName = string.Format("{0}{1}", StrResources.StrDocumentCustomSize, name.Substring(lenCustomSize, name.Length - lenCustomSize));

                    // Width and Height are read from the same object that supplied the name, so a
                    // name taken from pagePrintPaperSize never shows pageMediaSize dimensions.
                    if (pageMediaSize != null)
                    {
                        if (pageMediaSize.Width.HasValue && pageMediaSize.Height.HasValue)
                        {
                            // Both values must be present, or no suffix is added. Each is divided
                            // by 1000 for display in mm; for example, Width 210000 and Height
                            // 297000 give "(210 x 297 mm)".
                            displayName += string.Format("({0} x {1} mm)", pageMediaSize.Width / 1000, pageMediaSize.Height / 1000);
                        }
                    }
                    else
                    {
                        if (pagePrintPaperSize.Width.HasValue && pagePrintPaperSize.Height.HasValue)
                        {
                            // Same rule as above, for the paper-size object, used when
                            // pageMediaSize was null.
                            displayName += string.Format("({0} x {1} mm)", pagePrintPaperSize.Width / 1000, pagePrintPaperSize.Height / 1000);
                        }
                    }
                }
            }

            // Returns null when the name matched no case and does not start with CustomSize, so
            // callers must handle a null display name.
            return displayName;
        }

        #endregion

    }
}
