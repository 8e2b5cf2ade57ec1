/*
 * Builds a WPF FixedDocument that previews one printed sheet of a job, using per-page fixed-page
 * XML files and the job's print ticket. AddPageXml records each page's file, size name,
 * orientation and pixel size in _pageXmlList and its position in _pageXmlIndexList.
 * ChangeFixedDocIndexList then groups those positions into sheets in _fixedDocIndexList, padding
 * with WHITE_PAGE entries. GetPreviewFixedDoc rewrites the sheet's page XML, composes it onto a
 * blank page through MakePaperNavStd, MakePaperNavLayout or MakePaperNavBooklet, adds shadows,
 * booklet shapes and staple, punch and duplex marks, then writes and parses a temporary XAML file.
 * AddPageXml, EndPageXml and GetPreviewFixedDoc wait on _semaphore around the shared lists, and
 * WholePt has to be set before sheets are grouped or composed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Documents;
using System.Windows.Controls;
using System.Windows.Media;
using System.Xml;
using System.Xml.XPath;
using Ralvirix.Pslib.Ptpc.RalvirixFeature;
using Ralvirix.Pslib.Util;
using Ralvirix.Pslib.Data.HeaderFooter;
using PageOrientation = System.Printing.PageOrientation;
using OutputColor = System.Printing.OutputColor;

namespace Ralvirix.Pslib.Data
{
    /// <summary>
    /// ページXAMLデータ生成クラスです。
    /// ジョブ出力特性情報から、プレビュー表示するXAMLデータを生成するクラスです。
    /// </summary>
    public class PreviewFixedDoc : IDisposable
    {
        /// <summary>
        /// 背景色の定義
        /// </summary>
        private const string BACKGROUND_COLOR = "#ff808080";

        /// <summary>
        /// 用紙外枠色の定義
        /// </summary>
        private const string PAPER_EDGE_COLOR = "#ff000000";

        /// <summary>
        /// 面付け割付枠色の定義
        /// </summary>
        private const string LAYOUT_BORDER_COLOR = "#ff000000";

        /// <summary>
        /// ステイプル線色の定義
        /// </summary>
        private const string STAPLE_LINE_COLOR = "#ffff0000";

        /// <summary>
        /// ステイプル線フォーマットの定義
        /// </summary>
        private const string STAPLE_FORMAT = "<Path Data=\"M {0},{1} L {2},{3}\" Stroke=\"#ffff0000\" StrokeThickness=\"2\" />";

        /// <summary>
        /// 原稿両面フォーマットの定義
        /// </summary>
        private const string DOUBLE_FORMAT = "";

        /// <summary>
        /// クリップフォーマットの定義
        /// </summary>
        private const string CLIP_FORMAT = " Clip=\"M {0},{1} L {2},{3} L {4},{5} L {6},{7}\" >";

        /// <summary>
        /// アフィン変換行列のフォーマットの定義
        /// </summary>
        private const string TRANSFORM_FORMAT = "{0},{1},{2},{3},{4},{5}";

        /// <summary>
        /// ページ影フォーマットの定義
        /// </summary>
        private const string SHADOW_FORMAT = "<Path Data=\"M {0},{1} L {2},{3} {4},{5}\" Opacity=\"{6:F1}\" Stroke=\"{7}\" StrokeThickness=\"{8}\" StrokeLineJoin=\"Miter\" StrokeStartLineCap=\"Flat\" StrokeEndLineCap=\"Flat\" />";

        /// <summary>
        /// ページ背景フォーマットの定義
        /// </summary>
        private const string BACKGROUND_FORMAT = "<Path Data=\"F1 M {0},{1} L {2},{3} {4},{5} {6},{7} z\" Fill=\"#ffffffff\" />";

        /// <summary>
        /// アウトラインフォーマットの定義
        /// </summary>
        private const string FRAME_FORMAT = "<Path Data=\"F1 M {0},{1} L {2},{3} {4},{5} {6},{7} z\" Stroke=\"{8}\" StrokeThickness=\"{9}\" StrokeLineJoin=\"Round\" StrokeStartLineCap=\"Round\" StrokeEndLineCap=\"Round\" />";

        /// <summary>
        /// ブックレット中綴じカバーなし向けのためのパス形
        /// </summary>
        private const string HIDEPAPER_FORMAT = "M {0},{1} L {2},{3} {4},{5}";

        /// <summary>
        /// ブックレット中綴じ向けのページ形フォーマットの定義
        /// </summary>
        private const string BOOKLETFRAME_FORMAT = "<Path Data=\"F1 M {0},{1} {2},{3} {4},{5} {6},{7} {8},{9} {10},{11} {12},{13}\" Stroke=\"{14}\" StrokeThickness=\"1\" StrokeLineJoin=\"Round\" StrokeStartLineCap=\"Round\" StrokeEndLineCap=\"Round\" />";

        /// <summary>
        /// オブジェクト配置枠フォーマットの定義
        /// </summary>
        private const string OBJECTTRANSFORM_FORMAT = "<Canvas RenderTransform=\"{0},0,0,{1},{2},{3}\"";

        /// <summary>
        /// 綴じしろ向けのページ形色の定義（ブックレット中綴じかバインディングしろ）
        /// </summary>
        private const string BOOKLET_HIDEPAPER1_COLOR = "#ffcccccc";

        /// <summary>
        /// ブックレット中綴じ向けのページ形色の定義
        /// </summary>
        private const string BOOKLET_HIDEPAPER2_COLOR = "#ffffffff";

        /// <summary>
        /// バインディングしろ幅の定義
        /// </summary>
        private const double BIND_SPACE_WIDTH = 0.015;

        /// <summary>
        /// ブックレット中綴じで綴じしろを非表示にする大きさ（短辺に対する比率）
        /// (できあがり、綴じあがり)
        /// </summary>
        private const double BOOKLET_HIDEPAPER1_HIGHT = 0.1;
        /// <summary>
        /// Passed as lengthRatio to AppendBookletHidePaper for the gray binding-margin wedge, so
        /// the wedge runs from the fold out to the page size times (1 + 0.9) or (1 − 0.9) along the
        /// opening axis, depending on which half it belongs to.
        /// </summary>
        private const double BOOKLET_HIDEPAPER1_LENGTH = 0.9;

        /// <summary>
        /// ブックレット中綴じカバーなしで非表示にする大きさ
        /// （1ページ中綴じカバー 2ページほんぶんの紙なしエリア）
        /// </summary>
        private const double BOOKLET_HIDEPAPER2_HIGHT = 0.2;
        /// <summary>
        /// Length ratio of the white no-paper wedge drawn on inner booklet sheets; with 0.7 the
        /// wedge ends at 1.7 or 0.3 times the page size along the opening axis. The HIGHT value of
        /// the same group sets frameH, the extra band MakePaperNavBooklet adds to the preview
        /// beyond the paper.
        /// </summary>
        private const double BOOKLET_HIDEPAPER2_LENGTH = 0.7;
        /// <summary>
        /// Moves the start of the white wedge, and of the outline drawn by AppendBookletFrame, off
        /// the fold by this fraction of the page size; on a 561.26-pixel page half that is about
        /// 42.1 pixels. A nonzero shift also makes AppendBookletHidePaper run the wedge tip out to
        /// the paper edge instead of halfway across backLength.
        /// </summary>
        private const double BOOKLET_HIDEPAPER2_SHIFT = 0.075;


        /// <summary>
        /// ステイプル線の位置と長さの定義
        /// </summary>
        private const double STAPLE_SIZE = 41.574803;               // ステイプル線の長さ
        /// <summary>
        /// Used as the X distance of the corner staple mark from the left edge, or from the right
        /// edge as paperSize.Width minus this value; the slanted top-right mark spans
        /// STAPLE_DIAGONAL to either side of that same point.
        /// </summary>
        private const double STAPLE_MERGIN_DIAGONAL = 37.795276;    // 斜めステイプルの用紙エッジからの距離
        private const double STAPLE_DIAGONAL = 10.39370075;         // 斜めステイプルの幅
        private const double STAPLE_MERGIN_PARALLEL = 22.677165;    // 平行ステイプルの用紙エッジからの距離
        /// <summary>
        /// Spacing of paired staples; AppendObject centers the pair on the paper at (size − 540.47)
        /// / 2 and (size + 540.47) / 2, so on a 1122.5-pixel side the two marks are centered at
        /// about 291.0 and 831.5.
        /// </summary>
        private const double STAPLE_DISTANCE = 540.47244;           // 2箇所ステイプルの間隔

        /// <summary>
        /// パンチホールのφ、用紙エッジからしろ、2way間隔、4wayの間隔の定義
        /// </summary>
        private const double PUNCH_DIAMETER_JP1 = 15.11811;         // 穴の直径
        /// <summary>
        /// The LeftTop hole uses this same margin for both its X and Y, placing a single hole at an
        /// equal distance from the left and top edges.
        /// </summary>
        private const double PUNCH_MERGIN_JP1 = 45.35433;           // 用紙エッジからの距離
        private const double PUNCH_DIAMETER_JP2 = 22.677165;        // 穴の直径
        /// <summary>
        /// Two-hole punching places the holes at (size − 302.36) / 2 and (size + 302.36) / 2, so
        /// they are symmetric about the middle of the punched side and exactly this far apart.
        /// </summary>
        private const double PUNCH_DISTANCE_JP2 = 302.362204;       // 穴の間隔
        private const double PUNCH_MERGIN_JP2 = 45.35433;           // 用紙エッジからの距離
        private const double PUNCH_DIAMETER_US3 = 30.23622;         // 穴の直径
        /// <summary>
        /// Three-hole punching puts the middle hole at the center of the side and the others this
        /// distance to either side, so the outer two holes are twice this value apart.
        /// </summary>
        private const double PUNCH_DISTANCE_US3 = 408.188976;       // 穴の間隔
        private const double PUNCH_MERGIN_US3 = 34.015748;          // 用紙エッジからの距離

        /// <summary>
        /// 余白のサイズ
        /// </summary>
        private const double FIXEDPAGE_ADJUST_SIZE = 10d;

        private readonly string _tmpFileBaseName;                                               // ワークファイルディレクトリ
        /// <summary>
        /// Known media sizes in micrometres with width never greater than height. AddPageInfoList
        /// takes the first entry within PERMISSIBLE_SIZE of the measured size, so equal sizes
        /// resolve to whichever comes first: 148000 × 200000 matches
        /// JapanDoubleHagakiPostcardRotated before JapanDoubleHagakiPostcard, and 120000 × 235000
        /// matches JapanChou3Envelope before YouChou3. Reordering entries changes the names pages
        /// receive.
        /// </summary>
        private readonly PageSize[] PAGESIZE = new PageSize[]                                   // 用紙サイズ
        {
            new PageSize(PageMediaSizeName._12X18                    , 304800 ,457200 ),
            new PageSize(PageMediaSizeName.NorthAmerica11x17         , 279400 ,431800 ),
            new PageSize(PageMediaSizeName.NorthAmericaLegal         , 215900 ,355600 ),
            new PageSize(PageMediaSizeName.NorthAmericaLetter        , 215900 ,279400 ),
            new PageSize(PageMediaSizeName.NorthAmericaExecutive     , 184150 ,266700 ),
            new PageSize(PageMediaSizeName.NorthAmericaStatement     , 139700 ,215900 ),
            new PageSize(PageMediaSizeName.ISOA0                     , 841000 ,1189000),
            new PageSize(PageMediaSizeName.ISOA1                     , 594000 ,841000 ),
            new PageSize(PageMediaSizeName.ISOA2                     , 420000 ,594000 ),
            new PageSize(PageMediaSizeName.ISOA3                     , 297000 ,420000 ),
            new PageSize(PageMediaSizeName.ISOA4                     , 210000 ,297000 ),
            new PageSize(PageMediaSizeName.ISOA5                     , 148000 ,210000 ),
            new PageSize(PageMediaSizeName.ISOA6                     , 105000 ,148000 ),
            new PageSize(PageMediaSizeName.JISB1                     , 728000 ,1030000),
            new PageSize(PageMediaSizeName.JISB2                     , 515000 ,728000 ),
            new PageSize(PageMediaSizeName.JISB3                     , 364000 ,515000 ),
            new PageSize(PageMediaSizeName.JISB4                     , 257000 ,364000 ),
            new PageSize(PageMediaSizeName.JISB5                     , 182000 ,257000 ),
            new PageSize(PageMediaSizeName.JISB6                     , 128000 ,182000 ),
            new PageSize(PageMediaSizeName._8X13                     , 203200 ,330200 ),
            new PageSize(PageMediaSizeName._8_25X13                  , 209550 ,330200 ),
            new PageSize(PageMediaSizeName.FOLIO                     , 215900 ,330200 ),
            new PageSize(PageMediaSizeName.NorthAmericaNumber10Envelope, 104775 ,241300 ),
            new PageSize(PageMediaSizeName.NorthAmericaMonarchEnvelope, 98425  ,190500 ),
            new PageSize(PageMediaSizeName.ISODLEnvelope             , 110000 ,220000 ),
            new PageSize(PageMediaSizeName.ISOC6Envelope             , 114000 ,162000 ),
            new PageSize(PageMediaSizeName.ISOC5Envelope             , 162000 ,229000 ),
            new PageSize(PageMediaSizeName._8kai                     , 267000 ,390000 ),
            new PageSize(PageMediaSizeName._16kai                    , 195000 ,267000 ),
            new PageSize(PageMediaSizeName.JapanHagakiPostcard       , 100000 ,148000 ),
            new PageSize(PageMediaSizeName.JapanDoubleHagakiPostcardRotated, 148000 ,200000 ),
            new PageSize(PageMediaSizeName.JapanDoubleHagakiPostcard , 148000 ,200000 ),
            new PageSize(PageMediaSizeName.JapanChou3Envelope        , 120000 ,235000 ),
            new PageSize(PageMediaSizeName.JapanChou4Envelope        , 90000  ,205000 ),
            new PageSize(PageMediaSizeName.YouChou3                  , 120000 ,235000 ),
            new PageSize(PageMediaSizeName.JapanYou4Envelope         , 105000 ,235000 ),
            new PageSize(PageMediaSizeName.JapanYou4EnvelopeRotated  , 105000 ,235000 ),
            new PageSize(PageMediaSizeName.JapanKaku1Envelope        , 270000 ,382000 ),
            new PageSize(PageMediaSizeName.JapanKaku2Envelope        , 240000 ,332000 ),
            new PageSize(PageMediaSizeName.BD                        , 182000 ,210000 ),
            new PageSize(PageMediaSizeName.LineSlider1               , 170000 ,210000 ),
            new PageSize(PageMediaSizeName.LineSlider2               , 210000 ,340000 ),
            new PageSize(PageMediaSizeName._8_25X14                  , 209550 ,355600 ),
            new PageSize(PageMediaSizeName._8X10_5                   , 203200 ,266700 ),
            new PageSize(PageMediaSizeName.NorthAmerica8x10          , 203200 ,254000 ),
            new PageSize(PageMediaSizeName._11X14                    , 279400 ,355600 ),
            new PageSize(PageMediaSizeName._13X19_2                  , 330200 ,487680 ),
            new PageSize(PageMediaSizeName._13X19                    , 330200 ,482600 ),
            new PageSize(PageMediaSizeName._12_6X19_2                , 320040 ,487680 ),
            new PageSize(PageMediaSizeName._12_6X18_5                , 320040 ,469900 ),
            new PageSize(PageMediaSizeName._13X18                    , 330200 ,457200 ),
            new PageSize(PageMediaSizeName.NorthAmerica10x14         , 254000 ,355600 ),
            new PageSize(PageMediaSizeName._10X15                    , 254000 ,381000 ),
            new PageSize(PageMediaSizeName._11X15                    , 279400 ,381000 ),
            new PageSize(PageMediaSizeName.Ansic                     , 431800 ,558800 ),
            new PageSize(PageMediaSizeName._320X450                  , 320000 ,450000 ),
            new PageSize(PageMediaSizeName._225X320                  , 225000 ,320000 ),
            new PageSize(PageMediaSizeName._226X310                  , 226000 ,310000 ),
            new PageSize(PageMediaSizeName._310X432                  , 310000 ,432000 ),
            new PageSize(PageMediaSizeName.NorthAmericaGermanStandardFanfold, 215900 ,304800 ),
            new PageSize(PageMediaSizeName._9X12                     , 228600 ,304800 ),
            new PageSize(PageMediaSizeName._18X24                    , 457200 ,609600 ),
            new PageSize(PageMediaSizeName._21X30                    , 533400 ,762000 ),
            new PageSize(PageMediaSizeName._22X34                    , 558800 ,863600 ),
            new PageSize(PageMediaSizeName._24X36                    , 609600 ,914400 ),
            new PageSize(PageMediaSizeName._30X42                    , 762000 ,1066800),
            new PageSize(PageMediaSizeName._34X44                    , 863600 ,1117600),
            new PageSize(PageMediaSizeName._36X48                    , 914400 ,1219200),
        };

        /// <summary>
        /// XamlReader.Loadはスレッドセーフでないので、
        /// 複数スレッドが非スレッドセーフ状態にならないよう排他制御を行う
        /// </summary>
        private static readonly object _xamlReader = new object();

        /// <summary>
        /// Attempts made by AddPageXml; with a 100 ms sleep after each failed attempt except the
        /// last, a page that keeps failing is retried for roughly 900 ms before the exception is
        /// rethrown to the caller.
        /// </summary>
        private const int FILEOPEN_MAXCOUNT = 10;
        /// <summary>
        /// Tolerance in micrometres on width and on height when matching a measured page against
        /// PAGESIZE; the pixel-to-micrometre conversion truncates, so exact equality would rarely
        /// occur.
        /// </summary>
        private const int PERMISSIBLE_SIZE = 500;

        /// <summary>
        /// Sentinel stored in _fixedDocIndexList for a blank page. Readers test for it before using
        /// an entry as an index into _pageXmlList, and ChangePageXml replaces it with a generated
        /// blank FixedPage file.
        /// </summary>
        private const int WHITE_PAGE = -1;
        /// <summary>
        /// Serves both as the stroke thickness of the page shadow and as the amount
        /// ChangeFixedPageSize adds to the FixedPage width and height, so the shadow drawn past the
        /// paper's right and bottom edges stays inside the page bounds.
        /// </summary>
        private const int SHADOW_WIDTH = 6;    // 影の幅は6(XPSで指定しているのでポイント換算です)
        private const int SHADOW_POSITION = 5; // 影の張り出し幅

        /// <summary>
        /// Written through the "{6:F1}" format of SHADOW_FORMAT, giving the text 0.5 as the shadow
        /// Path's Opacity attribute.
        /// </summary>
        private const double SHADOW_OPACITY = 0.5; // 影部分の不透明度

        /// <summary>
        /// Set by EndPageXml; until then FixedDocNum reports only completed sheets, afterwards
        /// every group including blank padding. It is written before EndPageXml waits on the
        /// semaphore, and volatile makes that write visible to a regroup running on another thread.
        /// </summary>
        private volatile bool _endPage;                                                         // 動的ページ追加時のページ削除防止用フラグ
        /// <summary>
        /// Initial and maximum count of 1, so it acts as a mutual-exclusion lock around the shared
        /// lists; Dispose closes it, after which any WaitOne throws ObjectDisposedException.
        /// </summary>
        private System.Threading.Semaphore _semaphore = new System.Threading.Semaphore(1, 1);
        /// <summary>
        /// Every page ever added, in arrival order. Entries are never removed: DeletePageXml only
        /// leaves indices out of _pageXmlIndexList, so an index into this list stays valid for the
        /// object's lifetime.
        /// </summary>
        private List<PageXml> _pageXmlList = new List<PageXml>();
        /// <summary>
        /// Pages currently shown, as indices into _pageXmlList in display order; AddPageInfoList
        /// appends to it, while DeletePageXml and UpdatePageXml rebuild it entirely.
        /// </summary>
        private List<int> _pageXmlIndexList = new List<int>();
        /// <summary>
        /// One inner list per preview sheet, in sheet order, each holding indices into _pageXmlList
        /// or WHITE_PAGE; the index argument of GetPreviewFixedDoc selects an entry here.
        /// </summary>
        private List<List<int>> _fixedDocIndexList = new List<List<int>>();
        private Ptpc.RalvirixFeature.WholePrintTicket _wholePt;
        private bool _disposed;                                                                 // オブジェクトの破棄フラグ

        /// <summary>
        /// Side on which the booklet opens; MakePaperNavBooklet picks Left or Right for a spread
        /// wider than high and Top otherwise, and the value then decides page offsets, rotation
        /// direction and where binding shapes are drawn.
        /// </summary>
        private enum eBookletOpen { Left, Right, Top };
        /// <summary>
        /// GetRenderTransform has separate branches for _90 and _270; None and any other value,
        /// including _180, take its unrotated default branch.
        /// </summary>
        private enum eRotate { None, _90, _180, _270 };

        /// <summary>
        /// 収録対象ファイル数の取得、設定を行います。
        /// </summary>
        public int FixedDocNum { get; internal set; }

        /// <summary>
        /// 用紙サイズの取得、設定を行います。
        /// </summary>
        public PageMediaSizeSettings PageMediaSize { get; internal set; }

        /// <summary>
        /// ジョブ出力特性情報の取得、設定を行います。
        /// </summary>
        public WholePrintTicket WholePt
        {
            get
            {
                return _wholePt;
            }
            set
            {
                // Storing the ticket does not regroup the sheets; ChangeFixedDocIndexList reads it
                // on the next add, end, delete or update, or in GetPreviewFixedDoc when
                // previewRefresh is true.
                _wholePt = value;
                ConvertNullable2Off();
            }
        }

        /// <summary>
        /// 基本ドライバー利用の取得、設定を行います。
        /// </summary>
        public bool IsBasicDriver { get; set; }

        /// <summary>
        /// RalvirixPtPcドライバー利用の取得、設定を行います。
        /// </summary>
        public bool IsRalvirixPTPC { get; set; }

        /// <summary>
        /// 混在サイズの有無の取得、設定を行います。
        /// </summary>
        public bool IsMixedSize { get; internal set; }

        /// <summary>
        /// コンストラクタです。
        /// ワークディレクトリを指定して、インスタンスを生成します。
        /// </summary>
        /// <param name="tmpFileBaseName">(I)ワークディレクトリ</param>
        public PreviewFixedDoc(string tmpFileBaseName)
        {
            Logger.Debug(string.Format("PreviewFixedDoc():Directory of FileBaseName={0}",Path.GetDirectoryName(tmpFileBaseName)));
            // ワークディレクトリ名を保持
            _tmpFileBaseName = tmpFileBaseName;

            // 基本ドライバとして設定
            IsBasicDriver = true;
            // Starts false; AddPageInfoList can only switch it on, while DeletePageXml and
            // UpdatePageXml recompute it from the pages that remain shown.
            IsMixedSize = false;
        }

        /// <summary>
        /// Disposeメソッドです。
        /// </summary>
        public void Dispose()
        {
            // A second Dispose returns here, so the semaphore is closed only once.
            if (_disposed)
            {
                return;
            }

            _disposed = true;

            //利用ページ保持リストのクリア
            _semaphore.Close();
            // The lists are emptied but the instance cannot be used again, because methods that
            // wait on the closed semaphore throw.
            _pageXmlIndexList.Clear();

            // 収録対象ファイルリストのクリア
            for (int i = 0; i < _fixedDocIndexList.Count; i++)
            {
                _fixedDocIndexList[i].Clear();
            }
            _fixedDocIndexList.Clear();

            // ページ情報リストのクリア
            _pageXmlList.Clear();
        }

        /// <summary>
        /// ページXmlファイル情報を追加するメソッドです。
        /// </summary>
        /// <param name="pageXml">(I)ページXmlファイル名</param>
        /// <param name="pagePt">(I)該当Pageのジョブ出力特性情報</param>
        public void AddPageXml(string pageXml, WholePrintTicket pagePt)
        {
            Logger.Debug(string.Format("AddPageXml():pageXml={0}",Path.GetFileName(pageXml)));
            // Each attempt waits for the semaphore, parses the page, appends it and regroups the
            // sheets; the finally block releases the semaphore after every attempt, including the
            // successful one that leaves through break. The 100 ms sleep runs in the catch block,
            // before finally, so the semaphore stays held while sleeping. The last failed attempt
            // rethrows the original exception.
            for (int i = 0; i < FILEOPEN_MAXCOUNT; i++)
            {
                try
                {
                    _semaphore.WaitOne();
                    AddPageInfoList(pageXml, pagePt);
                    ChangeFixedDocIndexList();
                    break;
                }
                catch(Exception e)
                {
                    Logger.Debug(e.Message);
                    if (i == FILEOPEN_MAXCOUNT - 1)
                    {
                        throw;
                    }
                    else
                    {
                        System.Threading.Thread.Sleep(100);
                    }
                }
                finally
                {
                    _semaphore.Release();
                }
            }
        }

        /// <summary>
        /// ページ情報を追加するメソッドです。
        /// </summary>
        /// <param name="pageXml">(I)ページXmlファイル名</param>
        /// <param name="pagePt">(I)該当Pageのジョブ出力特性情報</param>
        private void AddPageInfoList(string pageXml, WholePrintTicket pagePt)
        {
            // With no resolver, DTDs and external entities referenced by the page file are not
            // fetched while it loads.
            XmlDocument rootNode = new XmlDocument();
            rootNode.XmlResolver = null;
            using (FileStream stream = new FileStream(pageXml, FileMode.Open, FileAccess.Read))
            {
                rootNode.Load(stream);
            }

            Size pageSize;
            PageOrientation pageOrientation;
            XPathNavigator mediaNav = rootNode.CreateNavigator();
            // GetMediaSize returns the FixedPage Width and Height in 1/96-inch units and an
            // orientation derived only from their ratio; when the page ticket names an
            // orientation, it replaces that derived value right after.
            GetMediaSize(mediaNav, out pageSize, out pageOrientation);

            // 用紙方向が設定されている場合はその値を適用する。
            pageOrientation = pagePt.PageOrientation != null ? pagePt.PageOrientation.Value : pageOrientation;

            PageMediaSizeName pageMediaSizeName;
            // Without a size name in the ticket, the size is matched against PAGESIZE. The cast
            // truncates the pixel value before the integer multiply and divide: a 793.7 × 1122.5
            // page gives 793 × 25400 / 96 = 209814 and 1122 × 25400 / 96 = 296862 micrometres,
            // both within 500 of ISOA4's 210000 × 297000.
            if (pagePt.PageMediaSize.PageMediaSizeName == null)
            {
                // μmに変換( 96dpi -> μm　) 
                int width = (int)pageSize.Width * 25400 / 96;
                int height = (int)pageSize.Height * 25400 / 96;
                // PAGESIZE is stored short side first, so landscape measurements are swapped
                // before comparing; because the ticket orientation may have replaced the measured
                // one, the swap follows the ticket when it is set.
                if (pageOrientation == PageOrientation.Landscape)
                {
                    Swap(ref width, ref height);
                }

                // 用紙サイズ判定
                pageMediaSizeName = PageMediaSizeName.Unknown;
                // Stops at the first entry whose width and height both fall within
                // ±PERMISSIBLE_SIZE; when none fits, the name stays Unknown.
                foreach (PageSize size in PAGESIZE)
                {
                    if ((size.WidthUm - PERMISSIBLE_SIZE <= width) && (size.WidthUm + PERMISSIBLE_SIZE >= width) &&
                        (size.HeightUm - PERMISSIBLE_SIZE <= height) && (size.HeightUm + PERMISSIBLE_SIZE >= height))
                    {
                        pageMediaSizeName = size.PageMediaSizeName;
                        break;
                    }
                }
            }
            else
            {
                pageMediaSizeName = pagePt.PageMediaSize.PageMediaSizeName.Value;
            }

            // 0ページ目から追加
            _pageXmlIndexList.Add(_pageXmlList.Count);
            // _pageXmlIndexList received the list's Count before this Add, which equals the new
            // page's index, so a freshly added page is shown in arrival order.
            _pageXmlList.Add(new PageXml(pageXml, pagePt.PageMediaSize, pageMediaSizeName, pageOrientation, pageSize));
            // The comparison is with the first page ever added, not the first shown page, and once
            // true the flag is not cleared here.
            IsMixedSize = ((_pageXmlList[0].PageMediaSizeName != pageMediaSizeName) || IsMixedSize);
        }

        /// <summary>
        /// PageNavigatorからサイズを取得します。
        /// </summary>
        /// <param name="mediaNav">(I)PageNavigator</param>
        /// <param name="mediaSize">(O)取得サイズ</param>
        /// <param name="pageOrientation">(O)ページ向き</param>
        private void GetMediaSize(XPathNavigator mediaNav, out Size mediaSize, out PageOrientation pageOrientation)
        {
            // These moves reposition the navigator object passed in, so the caller's navigator
            // ends on the document element; MakePaperNavStd relies on that when it next copies
            // mediaNav.InnerXml.
            mediaNav.MoveToRoot();
            mediaNav.MoveToFirstChild();

            XmlNamespaceManager manager = new XmlNamespaceManager(mediaNav.NameTable);
            // The document element's own namespace is registered as prefixXps, so the same query
            // finds FixedPage both in page files and in the blank page, which is written with no
            // namespace.
            manager.AddNamespace("prefixXps", mediaNav.NamespaceURI);

            XPathNodeIterator it = mediaNav.Select("//prefixXps:FixedPage", manager);
            mediaNav = it.Current;
            mediaSize = new Size();
            mediaSize.Width = Convert.ToDouble(mediaNav.GetAttribute("Width", string.Empty));
            mediaSize.Height = Convert.ToDouble(mediaNav.GetAttribute("Height", string.Empty));
            // Equal width and height count as Landscape, since only a strictly smaller width
            // yields Portrait.
            pageOrientation = mediaSize.Width < mediaSize.Height ? PageOrientation.Portrait : PageOrientation.Landscape;
        }

        /// <summary>
        /// 値を入れ替えるメソッドです。
        /// </summary>
        /// <typeparam name="T">型</typeparam>
        /// <param name="lhs">(I/O)値</param>
        /// <param name="rhs">(I/O)値</param>
        private static void Swap<T>(ref T lhs, ref T rhs)
        {
            T temp = lhs;
            lhs = rhs;
            rhs = temp;
        }

        /// <summary>
        /// サイズを入れ替えるメソッドです。
        /// </summary>
        /// <param name="size">(I/O)サイズ</param>
        private static void SwapSize(ref Size size)
        {
            double temp = size.Width;
            size.Width = size.Height;
            size.Height = temp;
        }

        /// <summary>
        /// ページXML情報を終了するメソッドです。
        /// </summary>
        /// <param name="pageXmlList">(I)全ページXML</param>
        public void EndPageXml(List<string> pageXmlList)
        {
            // The flag is raised before waiting, so the regroup done under the semaphore already
            // reports the final sheet count with padding included.
            _endPage = true;

            _semaphore.WaitOne();
            ChangeFixedDocIndexList();
            _semaphore.Release();
        }

        /// <summary>
        /// ページXml情報を削除するメソッドです。
        /// </summary>
        /// <param name="deletePageIndexList">(I)削除するページインデックスリスト</param>
        public void DeletePageXml(List<int> deletePageIndexList)
        {
            // ページインデックスリストの作り直し
            _pageXmlIndexList.Clear();
            // Rebuilt from all recorded pages in arrival order minus the given indices, which
            // refer to positions in _pageXmlList; an order set earlier by UpdatePageXml is
            // therefore not kept.
            for (int i = 0; i < _pageXmlList.Count; i++)
            {
                if (!deletePageIndexList.Contains(i))
                {
                    // ページそのものを削除するのではなく除外
                    _pageXmlIndexList.Add(i);
                }
            }

            // 混在サイズの判定
            if (IsMixedSize)
            {
                // Recomputed only when pages were mixed before, comparing each remaining page's
                // size name with the first remaining one; removing pages can clear the flag but
                // never set it.
                IsMixedSize = false;

                for (int i = 0; i < _pageXmlIndexList.Count; i++)
                {
                    if (_pageXmlList[_pageXmlIndexList[0]].PageMediaSizeName !=
                        _pageXmlList[_pageXmlIndexList[i]].PageMediaSizeName)
                    {
                        IsMixedSize = true;
                        break;
                    }
                }
            }

            // 収録対象ファイルリストを変更
            ChangeFixedDocIndexList();
        }

        /// <summary>
        /// ページXml情報を移動するメソッドです。
        /// </summary>
        /// <param name="newPageIndexList">(I)新規ページリスト</param>
        public void UpdatePageXml(List<int> newPageIndexList)
        {
            // ページインデックスリストの作り直し
            _pageXmlIndexList.Clear();
            // The new order is copied exactly as given; each value must be a valid index into
            // _pageXmlList, and values may repeat or be left out.
            foreach (int pageIndex in newPageIndexList)
            {
                // ページそのものを削除するのではなく除外
                _pageXmlIndexList.Add(pageIndex);
            }

            // 混在サイズの判定
            if (IsMixedSize)
            {
                IsMixedSize = false;

                for (int i = 0; i < _pageXmlIndexList.Count; i++)
                {
                    if (_pageXmlList[_pageXmlIndexList[0]].PageMediaSizeName !=
                        _pageXmlList[_pageXmlIndexList[i]].PageMediaSizeName)
                    {
                        IsMixedSize = true;
                        break;
                    }
                }
            }

            // 収録対象ファイルリストを変更
            ChangeFixedDocIndexList();
        }

        /// <summary>
        /// ジョブ出力特性情報からNullableの値を変換
        /// </summary>
        private void ConvertNullable2Off()
        {
            // 設定無しから従来の設定無にしてもらう必要がなくなったため、不要になった。
        }

        /// <summary>
        /// 収録対象ファイルリストを変更します。
        /// </summary>
        private void ChangeFixedDocIndexList()
        {
            // Every regroup starts from an empty list. When WholePt is null or the flag tested
            // beside it is false, the list stays empty and FixedDocNum keeps its previous value.
            for (int i = 0; i < _fixedDocIndexList.Count; i++)
            {
                _fixedDocIndexList[i].Clear();
            }
            _fixedDocIndexList.Clear();

            if ((WholePt == null) || (!IsRalvirixPTPC))
            {
                // ジョブ出力特性情報がない場合は戻る
                return;
            }

            // Defaults to 1 when the ticket leaves it unset; the booklet branch doubles this local
            // copy after the first sheet.
            int pagesPerSheet = WholePt.JobNUpAllDocumentsContiguously.PagesPerSheet != null	
                              ? WholePt.JobNUpAllDocumentsContiguously.PagesPerSheet.Value : 1;
            bool isDuplex = WholePt.JobDuplexAllDocumentsDirection != null &&
                            WholePt.JobDuplexAllDocumentsDirection != JobDuplexAllDocumentsDirection.Off;
            // True when no separate output paper size is chosen; only then do the N-up and
            // one-per-sheet branches keep differently sized pages on separate sheets or sides.
            bool isJobCoverDefault = (WholePt.PagePrintPaperSize.PagePrintPaperSizeName == null || WholePt.PagePrintPaperSize.PagePrintPaperSizeName.Value == PagePrintPaperSizeName.SameAsPageMediaSize) ? true : false;

            // 小冊子印刷の有無
            bool isBooklet = (WholePt.JobBooklet.Booklet != null && 
                              (WholePt.JobBooklet.Booklet.Value == JobBooklet.Booklet || WholePt.JobBooklet.Booklet.Value == JobBooklet.MiniBook)) ? true : false;

            // 小冊子印刷のじょぶ中とじの有無
            bool isJobBooklet = (WholePt.JobBooklet.Booklet != null && (WholePt.JobBooklet.Booklet.Value == JobBooklet.Booklet)) ? true : false;

            // Number of completely filled sheets; it becomes FixedDocNum while pages are still
            // arriving, so a partly filled last sheet is not reported before EndPageXml.
            int setPage = 0;                // 枚数
            // Booklet grouping: the first sheet takes pagesPerSheet pages and every later one
            // twice as many. With pagesPerSheet 1 and six pages the groups are [0], [1,2], [3,4],
            // [5].
            if (isBooklet)
            {
                // 小冊子印刷
                int index = 0;
                int count = 0;
                while (index < _pageXmlIndexList.Count)
                {
                    // The group count equals 1 only on the second pass of this loop, so the
                    // doubling happens once per regroup.
                    if (_fixedDocIndexList.Count == 1)
                    {
                        // 片面綴じしない場合でも、最低4ページは必要
                        pagesPerSheet *= 2;
                    }
                    List<int> fixedDocIndex = new List<int>();
                    count = 0;
                    // Fills the group until it reaches the current pagesPerSheet or the shown
                    // pages run out; count keeps the size of the last group for the padding rule
                    // below.
                    while ((count < pagesPerSheet) && (index < _pageXmlIndexList.Count))
                    {
                        fixedDocIndex.Add(_pageXmlIndexList[index]);
                        index++;
                        count++;
                    }
                    _fixedDocIndexList.Add(fixedDocIndex);
                }
                setPage = _fixedDocIndexList.Count;
                // A trailing group shorter than pagesPerSheet is not counted; in the six-page
                // example setPage is 4 − 1 = 3, and saddle stitching then halves it with integer
                // division to 1.
                setPage = (_fixedDocIndexList[_fixedDocIndexList.Count - 1].Count != pagesPerSheet) ? setPage - 1 : setPage;

                // 中綴じでは、両面印刷では4になるが、プレビュー表示としては2になるので、調整。
                setPage = isJobBooklet ? setPage/2 : setPage;

                // 最後のページが表ページの場合は裏ページを追加
                int fillsheet = _fixedDocIndexList.Count % 2 == 0 ? 1 : 0;
                // Pads with blank sheets: one when the group count is even; two when there is a
                // single group, or the count is odd and the last group holds more than half of
                // pagesPerSheet; none otherwise. Six pages give four groups and one blank; five
                // pages give [0], [1,2], [3,4], last size 2 > 1, so two blanks.
                fillsheet = ((_fixedDocIndexList.Count == 1) || ((_fixedDocIndexList.Count % 2 == 1) && (count > (pagesPerSheet / 2)))) ? 2 : fillsheet;
                for (int i = 0; i < fillsheet; i++)
                {
                    List<int> fixedDocIndex = new List<int>();
                    fixedDocIndex.Add(WHITE_PAGE);
                    _fixedDocIndexList.Add(fixedDocIndex);
                }
            }
            else if (pagesPerSheet > 1)
            {
                // 面付けする
                int index = 0;
                // N-up grouping: each group takes up to pagesPerSheet pages. With the default
                // paper, a group also ends before a page whose size name differs from the group's
                // first page, and that page starts the next group.
                while (index < _pageXmlIndexList.Count)
                {
                    // 面付け単位中の配列インデックスリスト
                    List<int> groupIndex = new List<int>();

                    int count = 0;
                    while (count < pagesPerSheet && index < _pageXmlIndexList.Count)
                    {
                        // 用紙指定がない場合、サイズの異なるページは面付けしない
                        if (isJobCoverDefault)
                        {
                            if (count == 0)
                            {
                                if (isDuplex)
                                {
                                    // An odd group number is a back side in duplex; a size change
                                    // from the previous page there yields a group holding only
                                    // WHITE_PAGE, so the new size starts on a front side. index −
                                    // 1 is valid because an odd count means at least one page was
                                    // already placed.
                                    if (_fixedDocIndexList.Count % 2 == 1)
                                    {
                                        // 再配置したPageXmlIndexのPageMediaSizeNameが一つ前（片面の裏ページ）と一致しない場合は白ページを挿入
                                        if (_pageXmlList[_pageXmlIndexList[index - 1]].PageMediaSizeName != _pageXmlList[_pageXmlIndexList[index]].PageMediaSizeName)
                                        {
                                            groupIndex.Add(WHITE_PAGE);
                                            // index is not advanced, so the page that caused the
                                            // blank begins the following group.
                                            break;
                                        }
                                    }
                                 }

                            }

                            // groupIndex[0] is a real page here, because the blank case leaves the
                            // loop before count grows.
                            if (count > 0)
                            {
                                // 先頭のページ要素と同一でなければ面付けをしない。
                                if (_pageXmlList[groupIndex[0]].PageMediaSizeName != _pageXmlList[_pageXmlIndexList[index]].PageMediaSizeName)
                                {
                                    break;
                                }
                            }
                        }

                        // 面付けをする
                        groupIndex.Add(_pageXmlIndexList[index]);
                        index++;
                        count++;
                    }

                    _fixedDocIndexList.Add(groupIndex);
                }
                setPage = _fixedDocIndexList.Count;
                // As in the booklet case, a last group shorter than pagesPerSheet is not counted
                // as a complete sheet.
                setPage = ( _fixedDocIndexList[_fixedDocIndexList.Count -1].Count != pagesPerSheet) ? setPage-1 : setPage;
                // Duplex needs an even number of sides, so an odd total gets one blank back side
                // appended.
                if (isDuplex && _fixedDocIndexList.Count % 2 == 1)
                {
                    // 片面の場合は白ページを挿入
                    List<int> groupIndex = new List<int>();
                    groupIndex.Add(WHITE_PAGE);
                    _fixedDocIndexList.Add(groupIndex);
                }
            }
            else
            {
                // 面付け無し
                int index = 0;
                // One-page-per-sheet grouping. In duplex with the default paper, a back side whose
                // page differs in size from the previous page becomes WHITE_PAGE without advancing
                // index. Example: sizes A4, A3 give [0], [WHITE], [1], and the odd total then gets
                // another blank, four groups in all.
                while (index < _pageXmlIndexList.Count)
                {
                    // 面付け単位中の配列インデックスリスト
                    List<int> groupIndex = new List<int>();

                    for (int count = 0; count < pagesPerSheet; count++)
                    {
                        if (isDuplex && isJobCoverDefault &&
                            _fixedDocIndexList.Count % 2 == 1 &&
                            _pageXmlList[_pageXmlIndexList[index - 1]].PageMediaSizeName != _pageXmlList[_pageXmlIndexList[index]].PageMediaSizeName)
                        {
                            groupIndex.Add(WHITE_PAGE);
                        }
                        else
                        {
                            groupIndex.Add(_pageXmlIndexList[index]);
                            index++;
                        }
                    }

                    _fixedDocIndexList.Add(groupIndex);
                }
                // Counts the inserted blank back sides but not the final even-padding page added
                // below.
                setPage = _fixedDocIndexList.Count;

                if (isDuplex && _fixedDocIndexList.Count % 2 == 1)
                {
                    // 片面の場合は白ページを挿入
                    List<int> groupIndex = new List<int>();
                    groupIndex.Add(WHITE_PAGE);
                    _fixedDocIndexList.Add(groupIndex);
                }
            }
            // After EndPageXml every group counts, padding included; before it, only setPage.
            FixedDocNum = _endPage ? _fixedDocIndexList.Count : setPage;
        }

        /// <summary>
        /// XAMLの取得メソッドです。
        /// プレビュー表示ページのFixedDocumentを作成します。
        /// </summary>
        /// <param name="index">(I)プレビュー表示ページ</param>
        /// <param name="previewRefresh">(I)プレビューページ組み換えフラグ(falseの場合組み換え無し)</param>
        /// <returns>プレビュー表示XAMLデータ</returns>
        public FixedDocument GetPreviewFixedDoc(int index, bool previewRefresh, HeaderFooterProperties hfProperties = null)
        {
            // The whole build holds the semaphore, so pages cannot be added or regrouped during
            // it; the finally at the end releases it on every exit, including a null return or an
            // exception.
            _semaphore.WaitOne();
            try
            {

            Logger.Debug("GetPreviewFixedDoc -Start");
            // With previewRefresh false the existing grouping is reused, and index must already be
            // within it.
            if (previewRefresh)
            {
                // 収録対象ファイルリストを変更
                ChangeFixedDocIndexList();
            }

            // ページデータを面付け変換
            Logger.Debug("ChangePageXml -Start");
            List<XPathNavigator> mediaNavList;
            List<string> fixedPageResourceList;
            // Produces one navigator per entry of the sheet's group, in group order, plus the
            // FixedPage.Resources contents taken out of those pages.
            ChangePageXml(index, out mediaNavList, out fixedPageResourceList);
            Logger.Debug("ChangePageXml -End");

            List<int> pageIndexList = _fixedDocIndexList[index];
            int fixedDocPage = 0;
            // Sums the entries of all earlier sheets, blank ones included. Example: groups [0],
            // [WHITE], [1] give 2 for index 2, so page 1 is numbered 3 before
            // ApplyHFPropetiesToPageNums adjusts it.
            for (int i = 0; i < index; i++)
            {
                fixedDocPage += _fixedDocIndexList[i].Count;
            }

            // Add header and footer to xml
            int mediaNavListCount = mediaNavList.Count;
            // Headers and footers go into each page's own XML before composition, so they are
            // scaled and rotated with the page; blank entries are skipped.
            for (int i = 0; i < mediaNavListCount; i++)
            {
                if (pageIndexList[i] != WHITE_PAGE)
                {
                    if (hfProperties != null && hfProperties.IsEnable)
                    {
                        // The total is the number of shown pages, not the number of sheets.
                        int totalPageNum = _pageXmlIndexList.Count;
                        int pageNum = fixedDocPage + 1 + i;

                        if (ApplyHFPropetiesToPageNums(hfProperties, ref pageNum, ref totalPageNum))
                        {
                            int mediaIndex = pageIndexList[i];
                            Logger.Debug(string.Format("AppendHeaderFooter => mediaIndex = {0}, WidthPixel = {1}, HieghtPixel = {2}",
                                                       mediaIndex, _pageXmlList[mediaIndex].WidthPixel, _pageXmlList[mediaIndex].HeightPixel));

                            // Passes the page's recorded pixel size, so header and footer
                            // positions are computed in the page's own coordinates.
                            AppendHeaderFooter(mediaNavList[i], hfProperties, pageNum, totalPageNum,
                                               _pageXmlList[mediaIndex].WidthPixel, _pageXmlList[mediaIndex].HeightPixel);
                        }
                    }
                }
            }

            // ペーパーナビゲータ作成
            Logger.Debug("MakePaperNavXXX -Start");
            XPathNavigator paperNav;
            // Booklet and MiniBook use the booklet composer, N-up above one the layout composer,
            // and anything else the standard composer, which reads only the first navigator of the
            // group.
            if (WholePt.JobBooklet.Booklet != null &&
                (WholePt.JobBooklet.Booklet.Value == JobBooklet.Booklet ||
                 WholePt.JobBooklet.Booklet.Value == JobBooklet.MiniBook))
            {
                // プレビュー表示を綴じあがりとイメージであわせる必要があるので、Booklet指定でも処理をLayoutに統合しました。
                paperNav = MakePaperNavBooklet(index, mediaNavList);
            }
            else if(WholePt.JobNUpAllDocumentsContiguously.PagesPerSheet != null && WholePt.JobNUpAllDocumentsContiguously.PagesPerSheet.Value > 1)
            {
                paperNav = MakePaperNavLayout(index, mediaNavList, _fixedDocIndexList[index], null, null);

            }
            else
            {
                paperNav = MakePaperNavStd(index, mediaNavList[0]);
            }
            // The composed page already holds copies of the page markup, so the source navigators
            // are no longer needed.
            mediaNavList.Clear();
            Logger.Debug("MakePaperNavXXX -End");

            // <FixedPage.Resources> </FixedPage.Resources>の挿入
            if (fixedPageResourceList.Count != 0)
            {
                // Each collected FixedPage.Resources body becomes one merged dictionary inside a
                // single FixedPage.Resources block on the composed page.
                string fixedPageResources = "<FixedPage.Resources>\n" +
                                                "<ResourceDictionary>\n" +
                                                    "<ResourceDictionary.MergedDictionaries>\n";
                int count = fixedPageResourceList.Count;
                for (int i = 0; i < count; i++)
                {
                    fixedPageResources += fixedPageResourceList[i];
                    fixedPageResources += "\n";
                }
                fixedPageResources += "</ResourceDictionary.MergedDictionaries>\n" +
                                      "</ResourceDictionary>\n" +
                                      "</FixedPage.Resources>";
                // paperNav is on the composed FixedPage element, so the resources are inserted as
                // its first child, ahead of all drawn content, and the navigator then returns to
                // the page.
                paperNav.MoveToFirstChild();
                paperNav.InsertBefore(fixedPageResources);
                paperNav.MoveToParent();
            }

            // FixedDocument情報挿入
            string fileName = _tmpFileBaseName + "_0_@fdoc.xaml";
            // The file holds a FixedDocument with one PageContent whose inline FixedPage is the
            // composed page; UTF8Encoding from Encoding.UTF8 writes a byte-order mark first.
            StreamWriter writer = new StreamWriter(fileName, false, System.Text.Encoding.UTF8);
            writer.Write("<FixedDocument\n" +
                         " xmlns=\"http://schemas.microsoft.com/winfx/2006/xaml/presentation\"\n" +
                         " xmlns:x=\"http://schemas.microsoft.com/winfx/2006/xaml\" >\n" +
                         "<PageContent>\n");
            writer.Write(paperNav.OuterXml);
            writer.Write("\n" +
                        "</PageContent>\n" +
                        "</FixedDocument>\n");
            writer.Close();

            try
            {
                FixedDocument fDoc;
                // The lock object is static, so parses from every instance run one at a time.
                lock (_xamlReader)
                {
                    Logger.Debug("XamlReader.Load -Start");
                    // プレビュー時メモリ使用リークについて調査をしたところ、
                    // File.OpenReadだとメモリがすべて開放されるが、
                    // StreamだとWeak側のメモリが悪さをしていることが判明しました。
                    using (FileStream reader = new FileStream(fileName, FileMode.Open, FileAccess.Read))
                    {
                        // The cast matches the FixedDocument root written above. A
                        // XamlParseException returns null below; any other exception propagates
                        // after the semaphore is released.
                        fDoc = (FixedDocument)XamlReader.Load(reader);
                    }
                    Logger.Debug("XamlReader.Load -End");
                }
                Logger.Debug("GetPreviewFixedDoc -End");
                return fDoc;
            }
            catch (XamlParseException xpe)
            {
                Logger.Debug(string.Format("XamlParseException : {0}", xpe.Message));
                // Callers receive null when the generated markup fails to parse and must handle
                // it.
                return null;
            }
            }
            finally
            {
                _semaphore.Release();
            }
       }

        /// <summary>
        /// HeaderFotterのPropertiesをページ番号と合計ページ枚数へ反映させるメソッドです。
        /// 印刷(RollUpDocument)もこのページ番号を使います。
        /// </summary>
        /// <param name="hfProperties">(I)Properties</param>
        /// <param name="pageNum">(I/O)ページ番号 (1～)</param>
        /// <param name="totalPageNum">(I/O)合計ページ枚数</param>
        /// <returns>ページ番号の範囲内のとき、TRUE</returns>
        internal static bool ApplyHFPropetiesToPageNums(HeaderFooterProperties hfProperties, ref int pageNum, ref int totalPageNum)
        {
            // Maps a physical page number to the printed one. Without a range every page
            // qualifies, with range 1 to totalPageNum; with a range, pages outside it get no
            // header or footer. Example: range 3 to 10, start number 1, page 5 becomes 5 + 1 − 3 =
            // 3 and the total becomes 10 − 3 + 1 = 8.
            int pageRangeStart = 1;
            int pageRangeEnd = totalPageNum;
            if (hfProperties.PageNumber.IsSpecifyPageNumberRange)
            {
                pageRangeStart = GetPageRangeStart(hfProperties);
                // A missing range start counts as 1 and a missing end as the job's shown-page
                // total.
                pageRangeEnd = GetPageRangeEnd(hfProperties, totalPageNum);

                if (pageNum < pageRangeStart || pageNum > pageRangeEnd)
                {
                    return false;
                }
            }

            int startPageNum = hfProperties.PageNumber.StartPageNumber;
            pageNum = ApplyHFPropetiesToPageNum(pageNum, startPageNum, pageRangeStart);
            totalPageNum = ApplyHFPropetiesToTotalPageNum(hfProperties, startPageNum, pageRangeStart, pageRangeEnd);
            return true;
        }

        /// <summary>
        /// HeaderFotterのPropertiesをページ番号へ反映させるメソッドです。
        /// </summary>
        /// <param name="pageNum">(I)現在のページ番号</param>
        /// <param name="startPageNum">(I)startPageNum</param>
        /// <param name="pageRangeStart">(I)pageRangeStart</param>
        /// <returns>現在のページ番号</returns>
        private static int ApplyHFPropetiesToPageNum(int pageNum, int startPageNum, int pageRangeStart)
        {
            // Shifts numbers so the first page of the range shows startPageNum; page 3 of a range
            // starting at 3, with start number 5, shows 5.
            return pageNum + startPageNum - pageRangeStart;
        }

        /// <summary>
        /// HeaderFotterのPropertiesを合計ページ枚数に反映させるメソッドです。
        /// </summary>
        /// <param name="hfProperties">(I)Properties</param>
        /// <param name="startPageNum">(I)startPageNum</param>
        /// <param name="pageRangeStart">(I)pageRangeStart</param>
        /// <param name="pageRangeEnd">(I)pageRangeEnd</param>
        /// <returns>合計ページ枚数</returns>
        private static int ApplyHFPropetiesToTotalPageNum(HeaderFooterProperties hfProperties, int startPageNum, int pageRangeStart, int pageRangeEnd)
        {
            int totalPageNum = 0;
            // An explicit total replaces the computed one; when the flag is set without a value,
            // the total stays 0 and an error is logged.
            if (hfProperties.PageNumber.IsSpecifyTotalPageNumber)
            {
                if (hfProperties.PageNumber.TotalPageNumber != null)
                {
                    totalPageNum = hfProperties.PageNumber.TotalPageNumber.Value;
                }
                else
                {
                    Logger.Error("Not specified page range.");
                }
            }
            else
            {
                // The last number the range will show after the shift, e.g. 10 − 3 + 5 = 12 for
                // range 3 to 10 starting at 5.
                totalPageNum = pageRangeEnd - pageRangeStart + startPageNum;
            }

            return totalPageNum;
        }

        /// <summary>
        /// ジョブ出力特性情報取得ができないときに表示するXAMLの取得メソッドです。
        /// </summary>
        /// <param name="message">(I)メッセージ</param>
        /// <returns>プレビュー表示XAMLデータ</returns>
        public FixedDocument GetMessageFixedDoc(string message)
        {
            // Built in code, without temp files or the semaphore, so it can be shown when no print
            // ticket is available; the page is 794 × 200 pixels.
            FixedDocument fDoc = new FixedDocument();
            fDoc.DocumentPaginator.PageSize = new Size( 794, 200);
            PageContent pageContent = new PageContent();
            FixedPage fixedPage = new FixedPage();

            // 背景色
            System.Windows.Media.Color color = new System.Windows.Media.Color();
            // Alpha 0 makes this brush fully transparent, so the RGB value of 192 has no visible
            // effect.
            color.A = 0;
            color.R = color.G = color.B = 192;
            fixedPage.Background = new SolidColorBrush( color );
            fixedPage.Width = 794;
            fixedPage.Height = 200;

            // センタリング用
            Grid grid = new Grid();
            grid.Width = 794;
            grid.Height = 200;
            FixedPage.SetLeft( grid, 0 );
            FixedPage.SetTop( grid, 0 );

            // テキスト
            TextBlock textBox = new TextBlock();
            // The text wraps within the 794-pixel width and is centered in the grid, which has the
            // same size as the page.
            textBox.FontSize = 32;
            textBox.Width = 794;
            textBox.Foreground = System.Windows.Media.Brushes.Black;
            textBox.TextWrapping = TextWrapping.Wrap;
            textBox.Text = message;
            textBox.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
            textBox.VerticalAlignment = System.Windows.VerticalAlignment.Center;
            Grid.SetRow( textBox, 0 );
            Grid.SetColumn( textBox, 0 );

            // 作った順に加算している模様
            grid.Children.Add(textBox);
            fixedPage.Children.Add(grid);
            ((IAddChild)pageContent).AddChild(fixedPage);
            // PageContent receives the FixedPage through IAddChild before it is added to the
            // document's pages.
            fDoc.Pages.Add(pageContent);

            return fDoc;
        }

        /// <summary>
        /// ページXml情報を変換します。
        /// </summary>
        /// <param name="index">(I)収録対象ファイルリストにあるインデックス</param>
        /// <param name="navigatorList">(O)印刷するページXML情報リスト</param>
        /// <param name="fixedPageResourceList">(O)印刷するページ用リソース辞書リスト</param>
        private void ChangePageXml(int index, out List<XPathNavigator> navigatorList, out List<string> fixedPageResourceList)
        {
            List<int> pageXmlIndex = _fixedDocIndexList[index];
            navigatorList = new List<XPathNavigator>();
            fixedPageResourceList = new List<string>();

            // Walks back from the requested sheet to the nearest one starting with a real page and
            // publishes that page's media size through PageMediaSize; if every earlier sheet
            // starts blank, the property keeps its previous value.
            for (int i = index; i >= 0 ; i--)
            {
                if (_fixedDocIndexList[i][0]  != WHITE_PAGE) 
                {
                    PageMediaSize = _pageXmlList[_fixedDocIndexList[i][0]].PageMediaSize;
                    break;
                }
            }
            // Blank entries are replaced by a freshly written blank page sized from the ticket's
            // media size and orientation.
            for (int i = 0; i < pageXmlIndex.Count; i++)
            {
                // 白マスク作成
                string pageXml = (pageXmlIndex[i] == WHITE_PAGE) ? MakeBlankXmlFile(null) :
                                   _pageXmlList[pageXmlIndex[i]].PageXmlFile;

                // Resource references are rewritten relative to the page file: for a page
                // C:\w\p3.xml and an image "/Resources/img1.png" the new path is C:\w\p3_img1.png,
                // so resources are expected next to the page file under that prefix.
                string pathPrefix = string.Format("{0}\\{1}_", Path.GetDirectoryName(pageXml),
                    Path.GetFileNameWithoutExtension(pageXml));

                XmlDocument pageNode = new XmlDocument();
                // With no resolver, DTDs and external entities in the page are not fetched.
                pageNode.XmlResolver = null;
                using (FileStream stream = new FileStream(pageXml, FileMode.Open, FileAccess.Read))
                {
                    pageNode.Load(stream);
                }
                XPathNavigator nav = pageNode.CreateNavigator();
                // The navigator stays on the page's document element; the composers copy its
                // InnerXml later.
                nav.MoveToFirstChild();

                string fixedPageNamespace = string.Format("xmlns=\"{0}\"",nav.NamespaceURI);
                XmlNamespaceManager manager = new XmlNamespaceManager(nav.NameTable);
                manager.AddNamespace("prefixXps", nav.NamespaceURI);

                // 画像名変更
                foreach (XPathNavigator brushNav in nav.Select("//prefixXps:ImageBrush", manager))
                {
                    // Only the file name of the original source is kept; its folder part is
                    // replaced by pathPrefix.
                    string imageSource = brushNav.GetAttribute("ImageSource", string.Empty);
                    string imageFile = pathPrefix + Path.GetFileName(imageSource);
                    brushNav.MoveToAttribute("ImageSource", string.Empty);
                    brushNav.SetValue(imageFile);
                }

                // フォント名変更
                foreach (XPathNavigator glyphsNav in nav.Select("//prefixXps:Glyphs", manager))
                {
                    string fontSource = glyphsNav.GetAttribute("FontUri", string.Empty);
                    string fontFile = pathPrefix + Path.GetFileName(fontSource);
                    glyphsNav.MoveToAttribute("FontUri", string.Empty);
                    glyphsNav.SetValue(fontFile);
                }

                // ResourceDictionaryの参照を変更
                foreach (XPathNavigator resourceNav in nav.Select("//prefixXps:ResourceDictionary", manager))
                {
                    // A non-empty Source is pointed at a copy named with "@.xaml"; File.Exists
                    // means the copy is made once and reused by later previews, and File.Copy
                    // throws if the original file is missing.
                    string dictionaryName = resourceNav.GetAttribute("Source", string.Empty);
                    if (!string.IsNullOrEmpty(dictionaryName))
                    {
                        string originalDictionarySource = pathPrefix + Path.GetFileName(dictionaryName);
                        string convertedDictionarySource = pathPrefix + Path.GetFileNameWithoutExtension(dictionaryName) + "@.xaml";

                        if (!File.Exists(convertedDictionarySource))
                        {
                            File.Copy(originalDictionarySource, convertedDictionarySource);
                        }
                        resourceNav.MoveToAttribute("Source", string.Empty);
                        resourceNav.SetValue(convertedDictionarySource);
                    }
                }

                // <FixedPage.Resources>要素を保持
                foreach (XPathNavigator fixedPageResource in nav.Select("//prefixXps:FixedPage.Resources", manager))
                {
                    // The page-namespace declaration is stripped from the collected text and the
                    // element is removed from the page, so it is not copied into a canvas;
                    // GetPreviewFixedDoc re-inserts it at page level.
                    fixedPageResourceList.Add(fixedPageResource.InnerXml.Replace(fixedPageNamespace, ""));
                    fixedPageResource.DeleteSelf();
                }

                // 出力色がモノクロの場合はグレーデータに変換する
                if (WholePt.OutputColor != null && WholePt.OutputColor == OutputColor.Monochrome)
                {
                    // Runs after the paths were rewritten, so gray images are produced from the
                    // rewritten image files.
                    ConvertGrayPageXml(nav, manager);
                }

                // The navigators match the group's entries by position, which the header and
                // footer loop and the composers rely on.
                navigatorList.Add(nav);
            }
        }

        /// <summary>
        /// 白パス用Xmlファイルを作成
        /// </summary>
        /// <param name="fixedPageSize">(I)ページのサイズ</param>
        /// <returns>Xmlファイル</returns>
        private string MakeBlankXmlFile(System.Nullable<Size> fixedPageSize)
        {
            // The same file name on every call, overwritten each time, so the returned path is
            // valid only until the next call.
            string blankFileName = _tmpFileBaseName + "_0_@blank";

            XmlWriterSettings settings = new XmlWriterSettings();
            settings.Indent = true;
            settings.IndentChars = "  ";
            settings.Encoding = System.Text.Encoding.UTF8;
            // The FixedPage element is written with no namespace, which is why readers register
            // the document element's own namespace instead of a fixed URI.
            XmlWriter writer = XmlWriter.Create(blankFileName, settings);

            writer.WriteStartElement("FixedPage");
            Size size = new Size();
            if (fixedPageSize == null)
            {
                // Micrometres to 96-per-inch pixels: an A4 width of 210000 gives 210000 / 25400 ×
                // 96 ≈ 793.70; a landscape ticket then swaps the two values.
                size.Width = WholePt.PageMediaSize.Width.Value / 25400.0 * 96;
                size.Height = WholePt.PageMediaSize.Height.Value / 25400.0 * 96;
                if (WholePt.PageOrientation != null && WholePt.PageOrientation == PageOrientation.Landscape)
                {
                    SwapSize(ref size);
                }
            }
            else
            {
                size.Width = fixedPageSize.Value.Width;
                size.Height = fixedPageSize.Value.Height;
            }

            // ToString("") uses the general numeric format of the current culture.
            writer.WriteAttributeString("Width", size.Width.ToString(""));
            writer.WriteAttributeString("Height", size.Height.ToString(""));
            writer.WriteAttributeString("Background", "#00808080");
            writer.WriteStartElement("Path");
            // Zero-size white Path that gives the page a first child: InsertShadowWhite inserts
            // before the first child, and MakePaperNavStd deletes this placeholder before adding
            // its canvas.
            writer.WriteAttributeString("Data", "F1 M 0,0 L 0,0 0,0 0,0 z");
            writer.WriteAttributeString("Fill", BOOKLET_HIDEPAPER2_COLOR);
            writer.WriteEndElement();
            writer.WriteEndElement();

            writer.Flush();
            writer.Close();
            return blankFileName;
        }

        /// <summary>
        /// 白ページのナビゲータ作成
        /// </summary>
        /// <param name="fixedPageSize">(I)ページサイズ</param>
        /// <returns>XPathNavigator</returns>
        private XPathNavigator MakeBlankPageNav(Size fixedPageSize)
        {
            // Writes a blank page of the given size, loads it, and returns a navigator on its
            // FixedPage element for the composers to append to.
            string blankFileName = MakeBlankXmlFile(fixedPageSize);
            XmlDocument blankNode = new XmlDocument();
            using (FileStream stream = new FileStream(blankFileName, FileMode.Open, FileAccess.Read))
            {
                blankNode.Load(stream);
            }

            XPathNavigator paperNav = blankNode.CreateNavigator();
            paperNav.MoveToFirstChild();
            XmlNamespaceManager manager = new XmlNamespaceManager(paperNav.NameTable);
            manager.AddNamespace("prefixXps", paperNav.NamespaceURI);
            XPathNodeIterator it = paperNav.Select("//prefixXps:FixedPage", manager);
            paperNav = it.Current;
            return paperNav;
        }

        /// <summary>
        /// モノクロのページXml情報を変換します。
        /// </summary>
        /// <param name="navigator">(O)ページXml情報</param>
        /// <param name="manager">(I)XmlNamespaceManager</param>
        private void ConvertGrayPageXml(XPathNavigator navigator, XmlNamespaceManager manager)
        {
            // Rewrites colors in place for a monochrome ticket: images through a gray copy made by
            // ImageData, and Fill, Stroke and Color values through MakeGrayValue.
            foreach (XPathNavigator brushNav in navigator.Select("//prefixXps:ImageBrush", manager))
            {
                string imageSource = brushNav.GetAttribute("ImageSource", string.Empty);
                if (imageSource != string.Empty)
                {
                    // Image brushes with an empty ImageSource are skipped; others point at the
                    // gray file returned here.
                    string imageFile = ImageData.MakeGrayImageFile(imageSource);
                    brushNav.MoveToAttribute("ImageSource", string.Empty);
                    brushNav.SetValue(imageFile);
                }
            }

            foreach (XPathNavigator glyphsNav in navigator.Select("//prefixXps:Glyphs", manager))
            {
                string colorFill = glyphsNav.GetAttribute("Fill", string.Empty);
                if (colorFill != string.Empty)
                {
                    // MakeGrayValue returns null for values other than "#" followed by six or
                    // eight hex digits, such as resource references, and the attribute then keeps
                    // its original value.
                    string grayFill = MakeGrayValue(colorFill);
                    if (grayFill != null)
                    {
                        glyphsNav.MoveToAttribute("Fill", string.Empty);
                        glyphsNav.SetValue(grayFill);
                    }
                }
            }

            foreach (XPathNavigator pathNav in navigator.Select("//prefixXps:Path", manager))
            {
                string colorFill = pathNav.GetAttribute("Fill", string.Empty);
                if (colorFill != string.Empty)
                {
                    string grayFill = MakeGrayValue(colorFill);
                    if (grayFill != null)
                    {
                        pathNav.MoveToAttribute("Fill", string.Empty);
                        pathNav.SetValue(grayFill);
                    }
                }

                string colorStroke = pathNav.GetAttribute("Stroke", string.Empty);
                if (colorStroke != string.Empty)
                {
                    string grayStroke = MakeGrayValue(colorStroke);
                    if (grayStroke != null)
                    {
                        pathNav.MoveToAttribute("Stroke", string.Empty);
                        pathNav.SetValue(grayStroke);
                    }
                }
            }

            foreach (XPathNavigator gradientStopNav in navigator.Select("//prefixXps:GradientStop", manager))
            {
                string colorValue = gradientStopNav.GetAttribute("Color", string.Empty);
                if (colorValue != string.Empty)
                {
                    string grayValue = MakeGrayValue(colorValue);
                    if (grayValue != null)
                    {
                        gradientStopNav.MoveToAttribute("Color", string.Empty);
                        gradientStopNav.SetValue(grayValue);
                    }
                }
            }

            foreach (XPathNavigator solidColorBrushNav in navigator.Select("//prefixXps:SolidColorBrush", manager))
            {
                string colorValue = solidColorBrushNav.GetAttribute("Color", string.Empty);
                if (colorValue != string.Empty)
                {
                    string grayValue = MakeGrayValue(colorValue);
                    if (grayValue != null )
                    {
                        solidColorBrushNav.MoveToAttribute("Color", string.Empty);
                        solidColorBrushNav.SetValue(grayValue);
                    }
                }
            }
        }

        /// <summary>
        /// モノクロに変換します。
        /// </summary>
        /// <param name="colorValue">(I)色</param>
        /// <returns>モノクロの色</returns>
        private string MakeGrayValue(string colorValue)
        {
            string grayColor = null;
            // Accepts "#RRGGBB" or "#AARRGGBB". Example: "#ff336699" gives A 0xff, R 51, G 102, B
            // 153; the truncated products 15 + 59 + 17 sum to 91, so the result is "#ff5b5b5b",
            // and "#336699" gives "#5b5b5b".
            if (string.Compare(colorValue, 0, "#", 0, 1) == 0 && colorValue.Length <= 9)
            {
                string rgbValue = colorValue.Substring(1, colorValue.Length - 1);
                // Text that is not hex throws FormatException; eight digits starting above 7f
                // become a negative int, which FromArgb still splits into the intended bytes.
                int rgb = Convert.ToInt32(rgbValue, 16);
                System.Drawing.Color color = System.Drawing.Color.FromArgb(rgb);
                int gray = (int)(color.R * 0.298912) + (int)(color.G * 0.586611) + (int)(color.B * 0.114478);
                gray = gray > 0xff ? 0xff : gray;

                // Other lengths, such as "#fff", match neither branch, so null is returned.
                if (colorValue.Length == 9)
                {
                    grayColor = string.Format("#{0:x2}{1:x2}{2:x2}{3:x2}", color.A, gray, gray, gray);
                }
                else if(colorValue.Length == 7)
                {
                    grayColor = string.Format("#{0:x2}{1:x2}{2:x2}", gray, gray, gray);
                }

            }
            return grayColor;
        }

        /// <summary>
        /// 標準設定のペーパーナビゲータ作成
        /// </summary>
        /// <param name="index">(I)収録対象ファイルリストにあるインデックス</param>
        /// <param name="mediaNav">(I)印刷するページのナビゲータ</param>
        /// <returns>ペーパーナビゲータ</returns>
        private XPathNavigator MakePaperNavStd(int index, XPathNavigator mediaNav)
        {
            Size mediaSize;
            PageOrientation mediaOrientation;
            // Also leaves mediaNav on the page's document element, whose InnerXml is copied
            // further down.
            GetMediaSize(mediaNav, out mediaSize, out mediaOrientation);

            // 用紙サイズを決める
            Size paperSize = new Size(mediaSize.Width, mediaSize.Height);
            // A separate output paper replaces the page size, converted from micrometres and
            // swapped for a landscape page.
            if (WholePt.PagePrintPaperSize.PagePrintPaperSizeName != null &&
                WholePt.PagePrintPaperSize.PagePrintPaperSizeName != PagePrintPaperSizeName.SameAsPageMediaSize)
            {
                // 通常でしか利用しないのでここで用紙データを変更する
                paperSize.Width = WholePt.PagePrintPaperSize.Width.Value / 25400.0 * 96;
                paperSize.Height = WholePt.PagePrintPaperSize.Height.Value / 25400.0 * 96;
                if (mediaOrientation == PageOrientation.Landscape)
                {
                    SwapSize(ref paperSize);
                }
            }

            PageOrientation paperOrientation = paperSize.Height > paperSize.Width ? PageOrientation.Portrait : PageOrientation.Landscape;
            if (WholePt.JobDuplexAllDocumentsDirection != null &&
                (WholePt.JobDuplexAllDocumentsDirection != JobDuplexAllDocumentsDirection.Off ||
                 WholePt.JobDuplexAllDocumentsDirection == null))
            {
                // In duplex the paper is turned to the orientation of the job's first page, so all
                // sheets share one shape; this block runs for any direction other than Off.
                if (_pageXmlList[_fixedDocIndexList[0][0]].PageOrientation != paperOrientation)
                {
                    SwapSize(ref paperSize);
                }
            }

            XPathNavigator paperNav = MakeBlankPageNav(paperSize);   // 新規生成

            // 回転方向を取得
            eRotate rotate = eRotate.None;
            // In plain duplex without booklet or N-up, a page whose orientation differs from the
            // job's first page is rotated: 270 degrees when ConvertDuplex reports
            // LongEdgeLeftOrTop, otherwise 90.
            if (WholePt.JobDuplexAllDocumentsDirection != null &&
                WholePt.JobDuplexAllDocumentsDirection != JobDuplexAllDocumentsDirection.Off &&
                (WholePt.JobBooklet.Booklet == null || WholePt.JobBooklet.Booklet == JobBooklet.Off) &&
                (WholePt.JobNUpAllDocumentsContiguously.PagesPerSheet == null ||
                 WholePt.JobNUpAllDocumentsContiguously.PagesPerSheet == 1) &&
                (_fixedDocIndexList[index][0] != WHITE_PAGE) &&
                (_pageXmlList[_fixedDocIndexList[0][0]].PageOrientation != _pageXmlList[_fixedDocIndexList[index][0]].PageOrientation))
            {
                rotate = ConvertDuplex() == JobDuplexAllDocumentsDirection.LongEdgeLeftOrTop ? eRotate._270 : eRotate._90;
            }

            // ここではじめて、prefixXpsが変換される。
            // Canvasの表記規則 行列(m11,m12,m21,m22,offsetX,offsetY)
            string areaMagnification = string.Format("<Canvas RenderTransform=\"{0}\"",
                GetRenderTransform(rotate, paperSize, mediaSize, new Point(0, 0)));
            // The clip is in the page's own coordinates, before the canvas transform, so anything
            // outside the media rectangle is cut off.
            areaMagnification += string.Format(CLIP_FORMAT, 0, 0, mediaSize.Width, 0, mediaSize.Width, mediaSize.Height, 0, mediaSize.Height);
            string fixedPageNamespace = string.Format("xmlns=\"{0}\"", mediaNav.NamespaceURI);
            // InnerXml writes the page namespace on each copied child; removing it puts those
            // elements under the presentation namespace declared at the top of the generated XAML.
            areaMagnification += mediaNav.InnerXml.Replace(fixedPageNamespace, "");
            areaMagnification += "</Canvas>";
            paperNav.MoveToFirstChild();
            // DeleteSelf removes the placeholder Path and leaves the navigator on the FixedPage,
            // so the canvas is appended to the page.
            paperNav.DeleteSelf();

            paperNav.AppendChild(areaMagnification);

            // Marks are placed in paper coordinates with no offset.
            AppendObject(index, paperNav, paperSize, 0, 0);

            // ページ影と白地を付ける
            InsertShadowWhite(paperNav, eBookletOpen.Top, true, paperSize, 0, 0, paperSize, true);

            // ページ区切りのサイズ取得用FixedPage 
            ChangeFixedPageSize(paperNav, paperSize);

            return paperNav;
        }

        /// <summary>
        /// 両面印刷の綴じ方向を用紙の向きに合わせて変換します。
        /// </summary>
        /// <returns>綴じ方向</returns>
        private JobDuplexAllDocumentsDirection ConvertDuplex()
        {
            // Translates the ticket's binding edge into paper terms. 2-up flips the orientation,
            // and a null orientation also becomes Landscape there because the test compares with
            // Landscape. In landscape, short-edge settings become long-edge ones and both
            // long-edge settings become ShortEdgeTopOrLeft; in portrait, ShortEdgeTopOrRight
            // becomes ShortEdgeTopOrLeft. A null direction ends as Off.
            JobDuplexAllDocumentsDirection? duplex = WholePt.JobDuplexAllDocumentsDirection;
            PageOrientation? pageOrientation = WholePt.PageOrientation;
            JobNUpAllDocumentsContiguouslySettings nup = WholePt.JobNUpAllDocumentsContiguously;

            // 2面付けの場合は用紙の向きが入れ替わる
            if (nup.PagesPerSheet != null && nup.PagesPerSheet == 2)
            {
                pageOrientation = (pageOrientation == PageOrientation.Landscape) ? PageOrientation.Portrait : PageOrientation.Landscape;
            }

            if (pageOrientation != null && pageOrientation == PageOrientation.Landscape)
            {
                switch (duplex)
                {
                    case JobDuplexAllDocumentsDirection.ShortEdgeTopOrLeft:
                        duplex = JobDuplexAllDocumentsDirection.LongEdgeLeftOrTop;
                        break;
                    case JobDuplexAllDocumentsDirection.ShortEdgeTopOrRight:
                        duplex = JobDuplexAllDocumentsDirection.LongEdgeRightOrTop;
                        break;
                    case JobDuplexAllDocumentsDirection.LongEdgeLeftOrTop:
                        duplex = JobDuplexAllDocumentsDirection.ShortEdgeTopOrLeft;
                        break;
                    case JobDuplexAllDocumentsDirection.LongEdgeRightOrTop:
                        duplex = JobDuplexAllDocumentsDirection.ShortEdgeTopOrLeft;
                        break;
                }
            }
            else if((pageOrientation != null)&& (pageOrientation == PageOrientation.Portrait))
            {
                if(duplex == JobDuplexAllDocumentsDirection.ShortEdgeTopOrRight)
                    duplex = JobDuplexAllDocumentsDirection.ShortEdgeTopOrLeft;
            }
            duplex = (duplex == null) ? JobDuplexAllDocumentsDirection.Off : duplex;

            return duplex.Value;
        }

        /// <summary>
        /// 面付けのペーパーナビゲータ作成
        /// </summary>
        /// <param name="index">(I)収録対象ファイルリストにあるインデックス</param>
        /// <param name="mediaNavList">(I)印刷するページのナビゲータリスト</param>
        /// <param name="pageIndexList">(I)ページインデックスリスト</param>
        /// <param name="bookletPageSize">(I)ページサイズ</param>
        /// <param name="bookletOpen">(I)開く方向</param>
        /// <returns>印刷ページ情報</returns>
        private XPathNavigator MakePaperNavLayout(int index, List<XPathNavigator> mediaNavList,
            List<int> pageIndexList, System.Nullable<Size> bookletPageSize,
            System.Nullable<eBookletOpen> bookletOpen)
        {
            int pagesPerSheet = WholePt.JobNUpAllDocumentsContiguously.PagesPerSheet != null
                              ? WholePt.JobNUpAllDocumentsContiguously.PagesPerSheet.Value : 1;

            // 冊子印刷した部分面付け部分でも呼ばれるのでどちらでも対応
            Size mediaSize = new Size();
            Size paperSize = new Size();
            if (bookletPageSize == null)
            {
                // For a sheet that starts blank, the size comes from the first entry of the sheet
                // before it, which requires index to be at least 1.
                int pageIndex = (pageIndexList[0] != WHITE_PAGE) ? pageIndexList[0] : _fixedDocIndexList[index - 1][0];
                mediaSize.Width = _pageXmlList[pageIndex].WidthPixel;
                mediaSize.Height = _pageXmlList[pageIndex].HeightPixel;
                paperSize.Width = mediaSize.Width;
                paperSize.Height = mediaSize.Height;

                // ここで用紙セット
                if (WholePt.PagePrintPaperSize.PagePrintPaperSizeName != null &&
                    WholePt.PagePrintPaperSize.PagePrintPaperSizeName != PagePrintPaperSizeName.SameAsPageMediaSize)
                {
                    // 通常でしか利用しないのでここで用紙データを変更する
                    paperSize.Width = WholePt.PagePrintPaperSize.Width.Value / 25400.0 * 96;
                    paperSize.Height = WholePt.PagePrintPaperSize.Height.Value / 25400.0 * 96;
                    // A separate output paper is swapped to landscape when the page is wider than
                    // high.
                    if (mediaSize.Width > mediaSize.Height)
                    {
                        SwapSize(ref paperSize);
                    }
                }

                PageOrientation paperOrientation = paperSize.Height > paperSize.Width ? PageOrientation.Portrait : PageOrientation.Landscape;
                // Fractional part of the square root: 0 for 1, 4, 9 or 16 pages per sheet, nonzero
                // for 2, 6 or 8. Non-square counts turn the paper when it has the first page's
                // orientation, square counts when it does not. Example: 2-up on A4 portrait pages
                // turns the paper to 1122.5 × 793.7 so two portrait pages sit side by side.
                double rootPage = Math.Sqrt(pagesPerSheet) % 1.0;

                // 面付け数が平方数でない場合は同じ向き、平方数の場合は異なる向きのときに用紙を回転する
                if ((rootPage != 0.0) && (_pageXmlList[_fixedDocIndexList[0][0]].PageOrientation == paperOrientation) ||
                    ((rootPage == 0.0) && (_pageXmlList[_fixedDocIndexList[0][0]].PageOrientation != paperOrientation)))
                {
                    // プレビューと出力結果を一致させる処理
                    SwapSize(ref paperSize);
                }
            }
            else
            {
                // 冊子印刷の面付け部分
                paperSize = bookletPageSize.Value;
            }

            // 白パス用PaperNavigator取得
            XPathNavigator paperNav = MakeBlankPageNav(paperSize);

            // A blank sheet gets no cells or borders, only its background, shadow and marks.
            if (pageIndexList[0] != WHITE_PAGE)
            {
                // 面付け用のサイズ計算
                int column = (int)(Math.Sqrt(pagesPerSheet));
                // column starts as the truncated square root and, on paper not wider than high,
                // becomes pagesPerSheet divided by it; row is the remaining factor. Cells are
                // width / row by height / column, so row counts across and column counts down:
                // 6-up on portrait paper gives column 3, row 2 and cells W/2 × H/3.
                column = paperSize.Width > paperSize.Height ? column : pagesPerSheet / column;
                int row = pagesPerSheet / column;

                // 縦方向優先の配置か
                bool vertical = ((WholePt.JobNUpAllDocumentsContiguously.Direction != null)&&((WholePt.JobNUpAllDocumentsContiguously.Direction == PresentationDirection.BottomRight) || (WholePt.JobNUpAllDocumentsContiguously.Direction == PresentationDirection.BottomLeft))) ? true : false;
                // With a top-to-bottom direction the outer loop walks across and the inner loop
                // down, so pages fill columns before rows.
                int columnPage = vertical ? row : column;
                int rowPage = vertical ? column : row;

                Size areaSize = new Size(paperSize.Width / row, paperSize.Height / column);

                // 右から左への配置か
                bool rightToLeft = ((WholePt.JobNUpAllDocumentsContiguously.Direction != null) &&
                                    ((WholePt.JobNUpAllDocumentsContiguously.Direction == PresentationDirection.LeftBottom) ||
                                     (WholePt.JobNUpAllDocumentsContiguously.Direction == PresentationDirection.BottomLeft) ||
                                     (WholePt.JobNUpAllDocumentsContiguously.Direction == PresentationDirection.RightLeftOrTopBottom))) ? true : false;
                // 縦横混載対策
                bool mixedDir = ((WholePt.JobNUpAllDocumentsContiguously.NUpMixedDirectionLayout != null)&&(WholePt.JobNUpAllDocumentsContiguously.NUpMixedDirectionLayout == NUpMixedDirectionLayout.ReduceWithoutRotation)) ? true : false;

                // 2面の場合の片面縦長は、タンブルすると酷くなる
                bool bookletOpenFix = false;
                // For 2-up on paper higher than wide, the rotation direction follows the binding:
                // ConvertDuplex outside a booklet, the booklet's opening side inside one.
                if (pagesPerSheet == 2 && paperSize.Width < paperSize.Height)
                {
                    if (bookletOpen == null)
                    {
                        JobDuplexAllDocumentsDirection duplex = ConvertDuplex();
                        bookletOpenFix = (duplex == JobDuplexAllDocumentsDirection.LongEdgeRightOrTop ||
                                          duplex == JobDuplexAllDocumentsDirection.ShortEdgeTopOrLeft) ? true : false;
                    }
                    else
                    {
                        bookletOpenFix = (bookletOpen == eBookletOpen.Right) ? true : false;
                    }
                }

                // 面付け配置に従ったインデックス順に並び変える
                int pageXmlIndex = 0;
                for (int c = 0; c < columnPage; c++)
                {
                    // Stops early when the sheet holds fewer pages than cells, leaving the
                    // remaining cells empty.
                    for (int r = 0; r < rowPage && pageXmlIndex < pageIndexList.Count; r++, pageXmlIndex++)
                    {
                        mediaSize.Width = _pageXmlList[pageIndexList[pageXmlIndex]].WidthPixel;
                        mediaSize.Height = _pageXmlList[pageIndexList[pageXmlIndex]].HeightPixel;
                        int areaX = vertical ? c : r;
                        int areaY = vertical ? r : c;
                        // Right-to-left directions mirror the horizontal cell: with row 2, the
                        // first page goes into cell 1.
                        areaX = rightToLeft ? row - 1 - areaX : areaX;

                        // 回転方向を取得
                        eRotate rotate = eRotate.None;
                        // Pages whose orientation differs from the job's first page are turned, 90
                        // degrees for right-to-left or a fixed binding and 270 otherwise, unless
                        // the ticket asks to reduce without rotation.
                        if (_pageXmlList[_fixedDocIndexList[0][0]].PageOrientation != _pageXmlList[pageIndexList[pageXmlIndex]].PageOrientation &&
                            !mixedDir)
                        {
                            rotate = (rightToLeft || bookletOpenFix) ? eRotate._90 : eRotate._270;
                        }

                        // ここではじめて、prefixXpsが変換される。
                        // Canvasの表記規則 行列(m11,m12,m21,m22,offsetX,offsetY)
                        string areaMagnification = string.Format("<Canvas RenderTransform=\"{0}\"",
                             GetRenderTransform(rotate,areaSize, mediaSize, new Point(areaSize.Width * areaX, areaSize.Height * areaY)));
                        // GetRenderTransform received the cell size and the cell's top-left
                        // corner, so each page is scaled into its own cell.
                        areaMagnification += string.Format(CLIP_FORMAT, 0, 0, mediaSize.Width, 0, mediaSize.Width, mediaSize.Height, 0, mediaSize.Height);
                        string fixedPageNamespace = string.Format("xmlns=\"{0}\"", mediaNavList[pageXmlIndex].NamespaceURI);
                        areaMagnification += mediaNavList[pageXmlIndex].InnerXml.Replace(fixedPageNamespace, "");
                        areaMagnification += "</Canvas>";
                        paperNav.AppendChild(areaMagnification);
                    }
                }

                // 外枠
                if (WholePt.JobNUpAllDocumentsContiguously.Border != null &&
                    WholePt.JobNUpAllDocumentsContiguously.Border == Ptpc.RalvirixFeature.Border.On)
                {
                    // Dashed lines between cells: column − 1 horizontal and row − 1 vertical
                    // lines, each spanning the whole paper.
                    for (int y = 1; y < column; y++)
                    {
                        string nupAreaFrame = string.Format("<Path Data=\"M 0,{0} L {1},{2}\" Stroke=\"{3}\" StrokeThickness=\"2\" StrokeDashArray=\"5 5\"/>",
                                                             areaSize.Height * y, paperSize.Width, areaSize.Height * y, LAYOUT_BORDER_COLOR);
                        paperNav.AppendChild(nupAreaFrame);
                    }
                    for (int x = 1; x < row; x++)
                    {
                        string nupAreaFrame = string.Format("<Path Data=\"M {0},0 L {1},{2}\" Stroke=\"{3}\" StrokeThickness=\"2\" StrokeDashArray=\"5 5\"/>",
                                                             areaSize.Width * x, areaSize.Width * x, paperSize.Height, LAYOUT_BORDER_COLOR);
                        paperNav.AppendChild(nupAreaFrame);
                    }
                }
            }

            // When called for part of a booklet, shadow, marks and page size are left to
            // MakePaperNavBooklet, which applies them to the whole spread.
            if (bookletPageSize == null)
            {
                // 影と、白マスク処理
                InsertShadowWhite(paperNav, eBookletOpen.Top, true, paperSize, 0, 0, paperSize, true);
                AppendObject(index, paperNav, paperSize, 0, 0);

                // ページ区切りのサイズ取得用FixedPage 
                ChangeFixedPageSize(paperNav, paperSize);
            }
            return paperNav;
        }

        /// <summary>
        /// 小冊子のペーパーナビゲータ作成
        /// </summary>
        /// <param name="index">(I)収録対象ファイルリストにあるインデックス</param>
        /// <param name="mediaNavList">(I)印刷するページのナビゲータリスト</param>
        /// <returns>印刷ページ情報</returns>
        private XPathNavigator MakePaperNavBooklet(int index, List<XPathNavigator> mediaNavList)
        {
            // The base size comes from the first shown page of the job, whichever pages this sheet
            // holds.
            Size mediaSize = new Size(_pageXmlList[_pageXmlIndexList[0]].WidthPixel, _pageXmlList[_pageXmlIndexList[0]].HeightPixel);
            Size paperSize = new Size(mediaSize.Width, mediaSize.Height);

            // ここで用紙セット
            if (WholePt.PagePrintPaperSize.PagePrintPaperSizeName != null &&
                WholePt.PagePrintPaperSize.PagePrintPaperSizeName != PagePrintPaperSizeName.SameAsPageMediaSize)
            {
                // 通常でしか利用しないのでここで用紙データを変更する
                paperSize.Width = WholePt.PagePrintPaperSize.Width.Value / 25400.0 * 96;
                paperSize.Height = WholePt.PagePrintPaperSize.Height.Value / 25400.0 * 96;
                if (mediaSize.Width > mediaSize.Height)
                {
                    SwapSize(ref paperSize);
                }
            }

            int pagesPerSheet = WholePt.JobNUpAllDocumentsContiguously.PagesPerSheet != null ? WholePt.JobNUpAllDocumentsContiguously.PagesPerSheet.Value : 1;
            double rootPage = Math.Sqrt(pagesPerSheet) % 1.0;
            if (rootPage == 0.0)
            {
                // For 1, 4, 9 or 16 pages per sheet the paper is turned: a 793.7 × 1122.5 portrait
                // page gives a 1122.5 × 793.7 spread holding two portrait halves.
                SwapSize(ref paperSize);
            }
            Size pageSize = new Size();
            Size bookletSize = new Size(paperSize.Width, paperSize.Height);
            eBookletOpen bookletOpen;
            PageOrientation bookletOreintation;

            // 幅>高さ
            double frameH;
            double spaceW;
            // For a spread wider than high, each page is half the width and the preview grows by
            // frameH above the paper. Example: 1122.5 × 793.7 gives page halves of 561.26 × 793.7
            // and frameH 0.2 × 793.7 ≈ 158.7.
            if (paperSize.Width > paperSize.Height)
            {
                // 冊子は左右開き
                bookletOpen = (WholePt.JobBooklet.PageOrder != null && WholePt.JobBooklet.PageOrder == BookletPageOrder.OpenToRightOrTop)
                          ? eBookletOpen.Right : eBookletOpen.Left;
                bookletOreintation = PageOrientation.Portrait;
                pageSize.Width = paperSize.Width / 2;
                pageSize.Height = paperSize.Height;

                frameH = paperSize.Height * BOOKLET_HIDEPAPER2_HIGHT;

                bookletSize.Height += frameH;

                // Saddle stitching gets no gap; MiniBook adds two 1.5 % margins, e.g. 561.26 ×
                // 0.015 × 2 ≈ 16.8 pixels, which widens both the paper and the preview.
                spaceW = ((WholePt.JobBooklet.Booklet != null) && WholePt.JobBooklet.Booklet == JobBooklet.Booklet) ?
                         0 : pageSize.Width * BIND_SPACE_WIDTH * 2;
                paperSize.Width += spaceW;
                bookletSize.Width += spaceW;
            }
            else
            {
                // 冊子は上下開き
                bookletOpen = eBookletOpen.Top;
                // Top opening mirrors the other branch on the other axis: page halves split the
                // height, and frameH is taken from the paper width and added to the width.
                bookletOreintation = PageOrientation.Landscape;
                pageSize.Width = paperSize.Width;
                pageSize.Height = paperSize.Height / 2;

                frameH = paperSize.Width * BOOKLET_HIDEPAPER2_HIGHT;

                bookletSize.Width += frameH;

                spaceW = ((WholePt.JobBooklet.Booklet != null) && WholePt.JobBooklet.Booklet == JobBooklet.Booklet) ?
                         0 : pageSize.Height * BIND_SPACE_WIDTH * 2;
                paperSize.Height += spaceW;
                bookletSize.Height += spaceW;
            }

            // 小冊子の場合は面付けを別途計算
            if (pagesPerSheet > 1)
            {
                // With N-up inside a booklet, each page half is itself composed by
                // MakePaperNavLayout at pageSize, and those composed halves replace mediaNavList.
                List<XPathNavigator> groupNavList = new List<XPathNavigator>();
                List<int> groupIndexList = new List<int>();
                List<XPathNavigator> bookMediaNavList = new List<XPathNavigator>();

                // 最初と最後以外は2面分のパスを作る
                int startCount = (index == 0 || index == _fixedDocIndexList.Count - 1) ? 1 : 2;
                // The first and last sheets fill one half and all others two, taking pagesPerSheet
                // navigators per half in order.
                int mediaIndex = 0;
                for (int start = 0; start < startCount; start++)
                {
                    for (int group = 0; group < pagesPerSheet && mediaIndex < mediaNavList.Count; group++, mediaIndex++)
                    {
                        groupIndexList.Add(_fixedDocIndexList[index][mediaIndex]);
                        bookMediaNavList.Add(mediaNavList[mediaIndex]);
                    }

                    // 小冊子中綴じが2ページしかない場合のコーナー対策
                    if (groupIndexList.Count == 0)
                    {
                        // A half with no pages gets a WHITE_PAGE entry, which MakePaperNavLayout
                        // turns into an empty page.
                        groupIndexList.Add(WHITE_PAGE);
                    }
                    groupNavList.Add(MakePaperNavLayout(index, bookMediaNavList, groupIndexList, pageSize, bookletOpen));

                    // MakePaperNavLayout has already copied the pages' markup into its own page,
                    // so these lists can be emptied for the next half.
                    bookMediaNavList.Clear();       // メモリリーク防止
                    groupIndexList.Clear();         // メモリリーク防止
                }

                mediaNavList.Clear();           // メモリリーク防止
                mediaNavList = groupNavList;    // 各小冊子に対しての面付け情報にして、あとは冊子印刷処理
            }

            // 冊子印刷を行う
            XPathNavigator paperNav = MakeBlankPageNav(bookletSize);

            // 小冊子印刷
            bool IsBack = (index == 0 ? false : true);
            // IsBack is false on the first sheet and true on others, inverted for right opening,
            // and alternates per placed page; false places the page in the far half (X = page
            // width + gap, or Y = page height + gap for top opening), true at 0. On the first
            // sheet of a left-opening booklet the single page therefore lands on the right.
            IsBack = ((bookletOpen == eBookletOpen.Right) ? !IsBack : IsBack);
            for (int i = 0; i < mediaNavList.Count; i++)
            {
                // サイズの回転を考慮
                PageOrientation mediaOrientation;
                // Each navigator's size is read again, because with nested N-up it is a composed
                // page of pageSize rather than an original page.
                GetMediaSize(mediaNavList[i], out mediaSize, out mediaOrientation);
                eRotate rotate = (bookletOreintation != mediaOrientation)
                               ? ((bookletOpen == eBookletOpen.Left) ? eRotate._270 : eRotate._90) : eRotate.None;
                // ReduceWithoutRotation turns rotation off, leaving the page upright and scaled
                // into its half.
                rotate = (WholePt.JobBooklet.MixedDirectionLayout != null && 
                          WholePt.JobBooklet.MixedDirectionLayout == BookletMixedDirectionLayout.ReduceWithoutRotation) ? eRotate.None : rotate;

                Point offset = new Point();
                if (bookletOpen == eBookletOpen.Top)
                {
                    // 冊子は上下開き
                    offset.X = frameH;
                    offset.Y = IsBack ? 0 : pageSize.Height + spaceW;
                }
                else
                {
                    // 冊子は左右開き
                    offset.X = IsBack ? 0 : pageSize.Width + spaceW;
                    offset.Y = frameH;
                }
                IsBack = (IsBack ? false : true);

                string areaMagnification = string.Format("<Canvas RenderTransform=\"{0}\"",
                     GetRenderTransform(rotate, pageSize, mediaSize, offset));
                areaMagnification += string.Format(CLIP_FORMAT, 0, 0, mediaSize.Width, 0, mediaSize.Width, mediaSize.Height, 0, mediaSize.Height);
                string fixedPageNamespace = string.Format("xmlns=\"{0}\"", mediaNavList[i].NamespaceURI);
                areaMagnification += mediaNavList[i].InnerXml.Replace(fixedPageNamespace, "");
                areaMagnification += "</Canvas>";
                paperNav.AppendChild(areaMagnification);
            }

            // 中綴じなら小冊子配置にする
            if((WholePt.JobBooklet.Booklet != null) && 
               (WholePt.JobBooklet.Booklet == JobBooklet.Booklet))
                AppendChildBooklet(paperNav, bookletOpen, index, paperSize, pageSize, frameH);
            else
            {
                // 最後の部分はバインディングしろの調整のみやるのでここを調整
                spaceW = ((index == 0) || (index == _fixedDocIndexList.Count - 1)) ? spaceW / 2 : spaceW;
                // MiniBook keeps half the gap on the first and last sheets, which carry a single
                // page.
                AppendChildMiniBook(paperNav, bookletOpen, index, paperSize, pageSize, frameH, spaceW);
            }

            // プレビュー表示画面と許容最小印刷範囲の調整
            // 枠の関係でここでずらします。
            Point position = bookletOpen == eBookletOpen.Top ? new Point(frameH, 0) : new Point(0, frameH);
            // Marks are shifted by frameH along the axis where the preview band was added, so they
            // line up with the paper rather than the band.
            AppendObject(index, paperNav, paperSize , position.X, position.Y);

            // The page size covers paper, band and gap, and ChangeFixedPageSize adds the shadow
            // width on top.
            ChangeFixedPageSize(paperNav, bookletSize);
            return paperNav;
        }

        /// <summary>
        /// ページ配置用のアフィン変換行列の取得メソッド
        /// </summary>
        /// <param name="rotate">(I)回転</param>
        /// <param name="pageSize">(I)ページサイズ</param>
        /// <param name="mediaSize">(I)用紙サイズ</param>
        /// <param name="offset">(I)間隔サイズ</param>
        /// <returns>変換行列</returns>
        private string GetRenderTransform(eRotate rotate, Size pageSize, Size mediaSize, Point offset)
        {
            // Builds the matrix text "m11,m12,m21,m22,offsetX,offsetY" that fits mediaSize into
            // pageSize with one uniform scale placed at offset.
            double scale;
            double m11;
            double m12;
            double m21;
            double m22;

            // 回転方向、長さの相対比較で倍率を算出
            switch (rotate)
            {
                case eRotate._90:
                    // For a quarter turn, media width is fitted to area height and vice versa.
                    // With M12 = s and M21 = −s a point maps to (−s·y + ox, s·x + oy), so content
                    // extends left of offsetX and the offset gains pageSize.Width; when the width
                    // limits the scale, s × mediaSize.Height equals pageSize.Width and the content
                    // spans exactly offset to offset + pageSize.Width.
                    scale = Math.Min(pageSize.Height / mediaSize.Width, pageSize.Width / mediaSize.Height);
                    m11 = m22 = 0.0;
                    m12 = scale;
                    m21 = -scale;
                    offset.X += (pageSize.Width - (scale * mediaSize.Height)) / 2.0 + pageSize.Width;
                    offset.Y += (pageSize.Height - (scale * mediaSize.Width)) / 2.0;
                    break;
                case eRotate._270:
                    // Here a point maps to (s·y + ox, −s·x + oy), so content extends upward from
                    // offsetY and the offset gains pageSize.Height.
                    scale = Math.Min(pageSize.Height / mediaSize.Width, pageSize.Width / mediaSize.Height);
                    m11 = m22 = 0.0;
                    m12 = -scale;
                    m21 = scale;
                    offset.X += (pageSize.Width - (scale * mediaSize.Height)) / 2.0;
                    offset.Y += (pageSize.Height - (scale * mediaSize.Width)) / 2.0 + pageSize.Height;
                    break;
                default:
                    // Unrotated, centered on the axis with room to spare. Example: media 793.7 ×
                    // 1122.5 in a 561.26 × 793.7 area gives scale 0.7071 and offsets near 0.
                    scale = Math.Min(pageSize.Width / mediaSize.Width, pageSize.Height / mediaSize.Height);
                    m11 = m22 = scale;
                    m12 = m21 = 0.0;
                    offset.X += (pageSize.Width - (scale * mediaSize.Width)) / 2.0;
                    offset.Y += (pageSize.Height - (scale * mediaSize.Height)) / 2.0;
                    break;
            }
            // The numbers are formatted with the current culture.
            return string.Format(TRANSFORM_FORMAT, m11, m12, m21, m22, offset.X, offset.Y);
        }

        /// <summary>
        /// 影、白ページ作成メソッド（別名：SplitInfo）
        /// </summary>
        /// <param name="paperNav">(I)paper情報</param>
        /// <param name="bookletOpen">(I)ブックレット開き方向</param>
        /// <param name="bLeftOrTop">(I)左上に表示か？</param>
        /// <param name="pageSize">(I)page情報</param>
        /// <param name="backLength">(I)片面冊子構成の背表紙側距離</param>
        /// <param name="spaceLength">(I)面付け間の距離</param>
        /// <param name="frameSize">(I)白枠情報</param>
        /// <param name="addFrame">(I)枠有無</param>
        private void InsertShadowWhite(XPathNavigator paperNav, 
                                       eBookletOpen bookletOpen, bool bLeftOrTop,
                                       Size pageSize, double backLength, double spaceLength, 
                                       Size frameSize, bool addFrame)
        {
            // The navigator moves to the page's first child, so shadow and white background are
            // inserted before existing content and paint beneath it; the frame is appended after
            // returning to the page and paints on top.
            paperNav.MoveToFirstChild();

            Point[] pt = new Point[4];

            // pt holds the corners top-left, top-right, bottom-right, bottom-left. For top opening
            // bLeftOrTop picks the upper half or the lower one, pushed down by page height plus
            // spaceLength; otherwise the left or right half. backLength moves the rectangle across
            // the opening axis.
            if (bookletOpen == eBookletOpen.Top)
            {
                pt[0].X = pt[3].X = backLength;
                pt[0].Y = pt[1].Y = bLeftOrTop ? 0 : (pageSize.Height + spaceLength);
            }
            else
            {
                pt[0].X = pt[3].X = bLeftOrTop ? 0 : (pageSize.Width + spaceLength);
                pt[0].Y = pt[1].Y = backLength;
            }
            pt[1].X = pt[2].X = pt[0].X + frameSize.Width;
            pt[2].Y = pt[3].Y = pt[0].Y + frameSize.Height;

            // An L-shaped shadow along the right and bottom edges, offset 3 to 5 pixels outward
            // from the corners.
            string shadow = string.Format(SHADOW_FORMAT,
                            pt[1].X + 3, pt[1].Y + 5,
                            pt[2].X + 3, pt[2].Y + 3,
                            pt[3].X + 5, pt[3].Y + 3,
                            SHADOW_OPACITY,
                            PAPER_EDGE_COLOR,
                            SHADOW_WIDTH);
            paperNav.InsertBefore(shadow);

            string background = string.Format(BACKGROUND_FORMAT,
                                pt[0].X, pt[0].Y, pt[1].X, pt[1].Y, pt[2].X, pt[2].Y, pt[3].X, pt[3].Y);
            paperNav.InsertBefore(background);

            paperNav.MoveToParent();
            // addFrame false gives a zero stroke thickness, so no outline shows.
            string frame = string.Format(FRAME_FORMAT,
                            pt[0].X, pt[0].Y, pt[1].X, pt[1].Y, pt[2].X, pt[2].Y, pt[3].X, pt[3].Y,
                            PAPER_EDGE_COLOR,       //"#ff000000"
                            addFrame ? 1 : 0);
            paperNav.AppendChild(frame);
        }

        /// <summary>
        /// 小冊子のページを構成する機能
        /// </summary>
        /// <param name="paperNav">(I)paper情報</param>
        /// <param name="bookletOpen">(I)ブックレット開き方向</param>
        /// <param name="index">(I)ページ番号</param>
        /// <param name="paperSize">(I)用紙</param>
        /// <param name="pageSize">(I)page情報</param>
        /// <param name="backLength">(I)片面冊子構成の背表紙側距離</param>
        private void AppendChildBooklet(XPathNavigator paperNav, eBookletOpen bookletOpen,
                                        int index, Size paperSize, Size pageSize, double backLength)
        {
            // 余白部分の対応
            bool IsBack = (_fixedDocIndexList.Count / 2 > index ? true : false);
            // IsBack is true for sheets in the first half, inverted for right opening. With six
            // sheets and left opening, indices 0 to 2 are true, 3 is the middle sheet and 4 to 5
            // are false.
            IsBack = ((bookletOpen == eBookletOpen.Right) ? !IsBack : IsBack);
            // The middle sheet gets no binding shapes.
            if ((_fixedDocIndexList.Count / 2) != index)
            {
                // 最終と最初は、合わせて綴じしろが必要になるので、無しにしておく
                if (index != 0 && index != _fixedDocIndexList.Count - 1)
                {
                    // Sheets other than first and last also show the white no-paper wedge, drawn
                    // before the gray binding wedge.
                    AppendBookletHidePaper(paperNav, bookletOpen, IsBack, pageSize, backLength, 0, false,
                                           BOOKLET_HIDEPAPER2_SHIFT,        // 0.075,
                                           BOOKLET_HIDEPAPER2_LENGTH,       // 0.7, 
                                           BOOKLET_HIDEPAPER2_HIGHT,        // 0.2,
                                           BOOKLET_HIDEPAPER2_COLOR);       // "#ffffffff"
                }

                // 綴じしろの作成
                AppendBookletHidePaper(paperNav, bookletOpen, IsBack, pageSize, backLength, 0, true,
                                       0,                               // 0,
                                       BOOKLET_HIDEPAPER1_LENGTH,       // 0.9,
                                       BOOKLET_HIDEPAPER1_HIGHT,        // 0.1,
                                       BOOKLET_HIDEPAPER1_COLOR);       // "#ffcccccc"
            }

            // 影とか、枠線の処理
            if ((index == 0) || (index == _fixedDocIndexList.Count - 1))
            {
                // 綴じしろと、背表紙の構成
                IsBack = (index == 0) ? false : true;
                // First and last sheets show one page, on the half chosen by the sheet's position
                // and the opening side.
                IsBack = ((bookletOpen == eBookletOpen.Right) ? !IsBack : IsBack);
                InsertShadowWhite(paperNav, bookletOpen, IsBack, pageSize, backLength, 0, pageSize, true);
            }
            else
            {
                // On the middle sheet InsertShadowWhite draws the rectangular frame; on other
                // inner sheets its stroke is 0 and AppendBookletFrame draws an outline that starts
                // at the shifted fold point.
                bool IsNoFrame = (_fixedDocIndexList.Count / 2 == index ? true : false);

                // 真ん中の背表紙
                InsertShadowWhite(paperNav, bookletOpen, true, paperSize, backLength, 0, paperSize, IsNoFrame);

                // 綴じ目の白字を加工
                if (!IsNoFrame)
                {
                    AppendBookletFrame(paperNav, bookletOpen, IsBack, paperSize, pageSize, backLength,
                                       BOOKLET_HIDEPAPER2_SHIFT);         // 0.075
                }
            }
        }

        /// <summary>
        /// 小冊子ではない綴じしろとか付けたりする機能
        /// </summary>
        /// <param name="paperNav">(I)paper情報</param>
        /// <param name="bookletOpen">(I)ブックレット開き方向</param>
        /// <param name="index">(I)ページ番号</param>
        /// <param name="paperSize">(I)用紙</param>
        /// <param name="pageSize">(I)page情報</param>
        /// <param name="backLength">(I)片面冊子構成の背表紙側距離</param>
        /// <param name="spaceLength">(I)面付け間の距離</param>
        private void AppendChildMiniBook(XPathNavigator paperNav, eBookletOpen bookletOpen,
                                         int index, Size paperSize, Size pageSize, double backLength, double spaceLength)
        {
            // Odd sheets only get the full paper background and shadow; in this method binding
            // shapes are drawn on even sheets.
            if (index % 2 == 1)
            {
                // 前ページをつけるので、奇数ページをつける必要はない
                InsertShadowWhite(paperNav, bookletOpen, true, paperSize, backLength, 0, paperSize, true);
                return;
            }

            // ブックレットの綴じしろ付けたり、ブックレットの背表紙つくったり
            int count = 2;
            // First and last sheets draw one page, extended by the gap along the opening axis; the
            // other sheets draw two.
            Size nextPageSize = new Size(pageSize.Width, pageSize.Height);
            if ((index == 0) || (index == _fixedDocIndexList.Count - 1))
            {                    // 最後の部分は綴じしろのみ作るのでcount=1
                count = 1;

                // sizeサイズを綴じしろ分延長
                nextPageSize.Width += bookletOpen == eBookletOpen.Top ? 0 : spaceLength;
                nextPageSize.Height += bookletOpen == eBookletOpen.Top ? spaceLength : 0;
            }

            // 小冊子の片面を構成する白抜きの形作成（綴じしろ向け）
            bool IsBack = (index != 0) ? false : true;
            IsBack = ((bookletOpen == eBookletOpen.Right) ? !IsBack : IsBack);

            // One gray binding wedge per page, alternating between the two sides.
            for (int i = 0; i < count; i++)
            {
                AppendBookletHidePaper(paperNav, bookletOpen, IsBack, pageSize, backLength, spaceLength, true,
                                       0,                               // 0,
                                       BOOKLET_HIDEPAPER1_LENGTH,       // 0.9,
                                       BOOKLET_HIDEPAPER1_HIGHT,        // 0.1,
                                       BOOKLET_HIDEPAPER1_COLOR);       // "#ffcccccc",
                IsBack = (IsBack ? false : true);
            }

            // 小冊子の裏表紙用の土台を作成
            IsBack = (index == 0) ? false : true;
            IsBack = ((bookletOpen == eBookletOpen.Right) ? !IsBack : IsBack);
            for (int i = 0; i < count; i++)
            {
                // Background and shadow per page, alternating halves from the same starting side
                // as the wedges.
                InsertShadowWhite(paperNav, bookletOpen, IsBack, pageSize, backLength, spaceLength, nextPageSize, true);
                IsBack = (IsBack ? false : true);
            }
        }

        /// <summary>
        /// 小冊子の綴じあがり、綴じしろ、紙無しエリアを構成する
        /// </summary>
        /// <param name="paperNav">(I)paper情報</param>
        /// <param name="bookletOpen">(I)ページの開き方向</param>
        /// <param name="bLeftOrTop">(I)綴じあがり情報</param>
        /// <param name="pageSize">(I)ページサイズ</param>
        /// <param name="backLength">(I)背幅</param>
        /// <param name="spaceLength">(I)綴じしろ</param>
        /// <param name="isFrame">(I)枠の有無</param>
        /// <param name="shift">(I)分割座標</param>
        /// <param name="lengthRatio">(I)面の長さの比率</param>
        /// <param name="hightRatio">(I)背幅の比率</param>
        /// <param name="color">(I)面の色</param>
        private void AppendBookletHidePaper(XPathNavigator paperNav, eBookletOpen bookletOpen, bool bLeftOrTop,
                                            Size pageSize, double backLength, double spaceLength, bool isFrame,
                                            double shift, double lengthRatio, double hightRatio, string color)
        {
            // 位置を取得したら、あとはフォーマットに代入して出力
            string location;
            // Builds a three-point path: a point at the fold, a point out at lengthRatio at a
            // shift-dependent depth, and a point out at lengthRatio back at backLength. Example,
            // left or right opening, bLeftOrTop, page width 561.26, backLength 158.74, shift 0,
            // ratio 0.9, no gap: (561.26, 158.74), (1066.4, 79.37), (1066.4, 158.74).
            if (bookletOpen == eBookletOpen.Top)
            {
                if (bLeftOrTop)
                {
                    location = string.Format(HIDEPAPER_FORMAT,
                                             // 左1辺、2辺、3辺
                                             backLength, pageSize.Height * (1 - shift) + spaceLength,
                                             shift != 0.0 ? 0 : backLength / 2.0, pageSize.Height * (1 + lengthRatio),
                                             backLength, pageSize.Height * (1 + lengthRatio));
                }
                else
                {
                    location = string.Format(HIDEPAPER_FORMAT,
                                             // 右1辺、2辺、3辺
                                             backLength, pageSize.Height * (1 + shift),
                                             shift != 0.0 ? 0 : backLength / 2.0, pageSize.Height * (1 - lengthRatio),
                                             backLength, pageSize.Height * (1 - lengthRatio));
                }
            }
            else
            {
                if (bLeftOrTop)
                {
                    location = string.Format(HIDEPAPER_FORMAT,
                                             // 上1辺、2辺、3辺
                                             pageSize.Width * (1 - shift) + spaceLength, backLength,
                                             pageSize.Width * (1 + lengthRatio), shift != 0.0 ? 0 : backLength / 2.0,
                                             pageSize.Width * (1 + lengthRatio), backLength);
                }
                else
                {
                    location = string.Format(HIDEPAPER_FORMAT,
                                                // 下1辺、2辺、3辺
                                                pageSize.Width * (1 + shift), backLength,
                                                pageSize.Width * (1 - lengthRatio), shift != 0.0 ? 0 : backLength / 2.0,
                                                pageSize.Width * (1 - lengthRatio), backLength);
                }
            }

            // The shape is filled closed with the even-odd rule, then stroked separately; the
            // stroke is closed only when isFrame is true.
            string background = string.Format("<Path Data=\"F0 {0} z\" Fill=\"{1}\" />", location, color);
            paperNav.AppendChild(background);
            
            background = string.Format("<Path Data=\"F1 {0}{1}\" Stroke=\"{2}\" StrokeThickness=\"1\" StrokeLineJoin=\"Round\" StrokeStartLineCap=\"Round\" StrokeEndLineCap=\"Round\" />",
                                                location, isFrame ? " z" : null, PAPER_EDGE_COLOR);  // "#ff000000"
            paperNav.AppendChild(background);
        }

        /// <summary>
        /// ブックレットの綴じあがり・枠線を作る
        /// </summary>
        /// <param name="paperNav">(I)paper情報</param>
        /// <param name="bookletOpen">(I)ページの開き方向</param>
        /// <param name="bLeftOrTop">(I)綴じあがり情報</param>
        /// <param name="paperSize">(I)用紙サイズ</param>
        /// <param name="pageSize">(I)ページサイズ</param>
        /// <param name="backLength">(I)背幅</param>
        /// <param name="shift">(I)分割座標</param>
        private void AppendBookletFrame(XPathNavigator paperNav, eBookletOpen bookletOpen, bool bLeftOrTop, Size paperSize,
                                        Size pageSize, double backLength, double shift)
        {
            // 位置を取得したら、あとはフォーマットに代入して出力
            string background;
            // Seven points in one Path: after the first M point the remaining pairs are implicit
            // line segments. The outline starts at the shifted fold point, runs around the paper
            // edges and finishes across the fold line, leaving the path open.
            if (bookletOpen == eBookletOpen.Top)
            {
                if (bLeftOrTop)
                {
                    // 上側
                    background = string.Format(BOOKLETFRAME_FORMAT,
                                                   // 左1辺、2辺、3辺、4辺
                                                   backLength, pageSize.Height * (1 - shift),
                                                   backLength, 0,
                                                   paperSize.Width + backLength, 0,
                                                   paperSize.Width + backLength, paperSize.Height,
                                                   backLength, paperSize.Height,
                                                   backLength, pageSize.Height,
                                                   paperSize.Width + backLength, pageSize.Height,
                                                   PAPER_EDGE_COLOR);       // "#ff000000"
                }
                else
                {
                    // 下側
                    background = string.Format(BOOKLETFRAME_FORMAT,
                                                    // 右1辺、2辺、3辺、4辺
                                                    backLength, pageSize.Height * (1 + shift),
                                                    backLength, paperSize.Height,
                                                    paperSize.Width + backLength, paperSize.Height,
                                                    paperSize.Width + backLength, 0,
                                                    backLength, 0,
                                                    backLength, pageSize.Height,
                                                    paperSize.Width + backLength, pageSize.Height,
                                                    PAPER_EDGE_COLOR);      // "#ff000000"
                }
            }
            else
            {
                if (bLeftOrTop)
                {
                    // 左側
                    background = string.Format(BOOKLETFRAME_FORMAT,
                                                   // 上1辺、2辺、3辺、4辺
                                                   pageSize.Width * (1 - shift), backLength,
                                                   0, backLength,
                                                   0, paperSize.Height + backLength,
                                                   paperSize.Width, paperSize.Height + backLength,
                                                   paperSize.Width, backLength,
                                                   pageSize.Width, backLength,
                                                   pageSize.Width, paperSize.Height + backLength,
                                                   PAPER_EDGE_COLOR);       // "#ff000000"
                }
                else
                {
                    // 右側
                    background = string.Format(BOOKLETFRAME_FORMAT,
                                                    // 下1辺、2辺、3辺、4辺
                                                   pageSize.Width * (1 + shift), backLength,
                                                   paperSize.Width, backLength,
                                                   paperSize.Width, paperSize.Height + backLength,
                                                   0, paperSize.Height + backLength,
                                                   0, backLength,
                                                   pageSize.Width, backLength,
                                                   pageSize.Width, paperSize.Height + backLength,
                                                   PAPER_EDGE_COLOR);       // "#ff000000"
                }
            }
            paperNav.AppendChild(background);
        }

        /// <summary>
        /// ページ区切りのサイズ取得用FixedPage を変更するメソッド
        /// </summary>
        /// <param name="navigator">(I)paper情報</param>
        /// <param name="fixedPageSize">(I)ページのサイズ</param>
        private void ChangeFixedPageSize(XPathNavigator navigator, Size fixedPageSize)
        {
            // Finds the composed FixedPage and enlarges Width and Height by SHADOW_WIDTH, so 793.7
            // becomes 799.7.
            XmlNamespaceManager manager = new XmlNamespaceManager(navigator.NameTable);
            manager.AddNamespace("prefixXps", navigator.NamespaceURI);
            XPathNodeIterator it = navigator.Select("//prefixXps:FixedPage", manager);

            XPathNavigator pageNav = it.Current;
            // 影の幅を追加
            double SizeW = fixedPageSize.Width + SHADOW_WIDTH;
            pageNav.MoveToAttribute("Width", string.Empty);
            pageNav.SetValue(SizeW.ToString(""));
            // MoveToAttribute works from the element, so the navigator goes back there before
            // moving to Height.
            pageNav.MoveToParent();

            // 影の幅を追加
            double SizeH = fixedPageSize.Height + SHADOW_WIDTH;
            pageNav.MoveToAttribute("Height", string.Empty);
            pageNav.SetValue(SizeH.ToString(""));
        }

        /// <summary>
        /// アノテーション(ステイプル、パンチ穴、両面の綴じ位置)を作成する機能
        /// </summary>
        /// <param name="index">(I)収録対象ファイルリストにあるインデックス</param>
        /// <param name="paperNav">(I)Fixedpage情報</param>
        /// <param name="paperSize">(I)用紙サイズ</param>
        /// <param name="offsetX">(I)前回の枚数までの長さX</param>
        /// <param name="offsetY">(I)前回の枚数までの長さY</param>
        private void AppendObject(int index, XPathNavigator paperNav, Size paperSize, double offsetX, double offsetY)
        {
            // objectXml stays null until a mark is added, and the overlay canvas is written only
            // when it is non-null; concatenating onto null treats it as empty.
            string objectXml = null;

            // ステイプル線作成
            if (WholePt.JobStapleAllDocuments != null &&
                (WholePt.JobStapleAllDocuments == JobStapleAllDocuments.StapleTopRight || 
                 WholePt.JobStapleAllDocuments == JobStapleAllDocuments.StapleTopLeft))
            {
                // Corner staples: a vertical line plus two diagonals crossing it, STAPLE_SIZE
                // wide, at STAPLE_MERGIN_DIAGONAL from the chosen side.
                double posX = WholePt.JobStapleAllDocuments == JobStapleAllDocuments.StapleTopLeft ? 
                                STAPLE_MERGIN_DIAGONAL : paperSize.Width - STAPLE_MERGIN_DIAGONAL;
                objectXml += string.Format(STAPLE_FORMAT, posX, 17.0078745, posX, 58.5826775);
                objectXml += string.Format(STAPLE_FORMAT, posX - STAPLE_SIZE / 2, 27.40157525, posX + STAPLE_SIZE / 2, 48.18897675);
                objectXml += string.Format(STAPLE_FORMAT, posX - STAPLE_SIZE / 2, 48.18897675, posX + STAPLE_SIZE / 2, 27.40157525);
            }
            else if (WholePt.JobStapleAllDocuments != null && WholePt.JobStapleAllDocuments == JobStapleAllDocuments.TopLeftSlant)
            {
                objectXml += string.Format(STAPLE_FORMAT, 48.18897675, 27.40157525, 27.40157525, 48.18897675);
            }
            else if (WholePt.JobStapleAllDocuments != null && WholePt.JobStapleAllDocuments == JobStapleAllDocuments.TopRightSlant)
            {
                objectXml += string.Format(STAPLE_FORMAT, paperSize.Width - STAPLE_MERGIN_DIAGONAL - STAPLE_DIAGONAL, 27.40157525,
                                                     paperSize.Width - STAPLE_MERGIN_DIAGONAL + STAPLE_DIAGONAL, 48.18897675);
            }
            else if (WholePt.JobStapleAllDocuments != null && 
                    (WholePt.JobStapleAllDocuments == JobStapleAllDocuments.StapleDualLeft ||
                     WholePt.JobStapleAllDocuments == JobStapleAllDocuments.StapleDualRight))
            {
                // Dual staples: two lines at STAPLE_MERGIN_PARALLEL from the stapled side,
                // centered about the middle of that side and STAPLE_DISTANCE apart.
                double posX = WholePt.JobStapleAllDocuments == JobStapleAllDocuments.StapleDualLeft ? 
                                STAPLE_MERGIN_PARALLEL : paperSize.Width - STAPLE_MERGIN_PARALLEL;
                // 中心から上下に配置
                double distance = (paperSize.Height - STAPLE_DISTANCE) / 2;
                objectXml += string.Format(STAPLE_FORMAT, posX, distance - STAPLE_SIZE / 2, posX, distance + STAPLE_SIZE / 2);
                distance = (paperSize.Height + STAPLE_DISTANCE) / 2;
                objectXml += string.Format(STAPLE_FORMAT, posX, distance - STAPLE_SIZE / 2, posX, distance + STAPLE_SIZE / 2);
            }
            else if (WholePt.JobStapleAllDocuments != null && WholePt.JobStapleAllDocuments == JobStapleAllDocuments.StapleDualTop)
            {
                // 中心から左右に配置
                double distance = (paperSize.Width - STAPLE_DISTANCE) / 2;
                objectXml += string.Format(STAPLE_FORMAT, distance - STAPLE_SIZE / 2, 22.677165, distance + STAPLE_SIZE / 2, 22.677165);
                distance = (paperSize.Width + STAPLE_DISTANCE) / 2;
                objectXml += string.Format(STAPLE_FORMAT, distance - STAPLE_SIZE / 2, 22.677165, distance + STAPLE_SIZE / 2, 22.677165);
            }
            else if (WholePt.JobStapleAllDocuments != null &&
                    (WholePt.JobStapleAllDocuments == JobStapleAllDocuments.SaddleStitch ||
                     WholePt.JobStapleAllDocuments == JobStapleAllDocuments.SaddleStitchReverse))
            {
                // 向きによって配置を立ててするのと横にするの変換する
                if (paperSize.Width < paperSize.Height)
                {
                    // Saddle staples sit on the fold, at half the height for paper higher than
                    // wide, or at half the width otherwise.
                    double distance = (paperSize.Width - STAPLE_DISTANCE) / 2;
                    objectXml += string.Format(STAPLE_FORMAT, distance - STAPLE_SIZE / 2, paperSize.Height / 2, distance + STAPLE_SIZE / 2, paperSize.Height / 2);
                    distance = (paperSize.Width + STAPLE_DISTANCE) / 2;
                    objectXml += string.Format(STAPLE_FORMAT, distance - STAPLE_SIZE / 2, paperSize.Height / 2, distance + STAPLE_SIZE / 2, paperSize.Height / 2);
                }
                else
                {
                    double distance = (paperSize.Height - STAPLE_DISTANCE) / 2;
                    objectXml += string.Format(STAPLE_FORMAT, paperSize.Width / 2, distance - STAPLE_SIZE / 2, paperSize.Width / 2, distance + STAPLE_SIZE / 2);
                    distance = (paperSize.Height + STAPLE_DISTANCE) / 2;
                    objectXml += string.Format(STAPLE_FORMAT, paperSize.Width / 2, distance - STAPLE_SIZE / 2, paperSize.Width / 2, distance + STAPLE_SIZE / 2);
                }
            }

            // パンチ穴開け作成
            if (WholePt.JobHolePunch != null && WholePt.JobHolePunch == JobHolePunch.LeftTop)
            {
                // A single hole at the same distance from the left and top edges.
                objectXml += GetPunchHole(PUNCH_DIAMETER_JP1,                //15.11811,
                                     PUNCH_MERGIN_JP1,                  //45.35433,
                                     PUNCH_MERGIN_JP1);                 //45.35433
            }
            if (WholePt.JobHolePunch != null && (WholePt.JobHolePunch == JobHolePunch.Left2 ||
                                                 WholePt.JobHolePunch == JobHolePunch.Right2 ||
                                                 WholePt.JobHolePunch == JobHolePunch.Top2))
            {
                double holeDiameter = PUNCH_DIAMETER_JP2;               // 22.677165;
                double holePosition = PUNCH_DISTANCE_JP2;               // 302.362204
                double holeHeigt = PUNCH_MERGIN_JP2;                    // 45.35433;
                if (WholePt.JobHolePunch == JobHolePunch.Left2 ||
                    WholePt.JobHolePunch == JobHolePunch.Right2)
                {
                    double holeX = WholePt.JobHolePunch == JobHolePunch.Left2 ? holeHeigt : paperSize.Width - holeHeigt;
                    objectXml += GetPunchHole(holeDiameter,
                                         holeX, (paperSize.Height - holePosition) / 2);
                    objectXml += GetPunchHole(holeDiameter,
                                         holeX, (paperSize.Height + holePosition) / 2);
                }
                else
                {
                    objectXml += GetPunchHole(holeDiameter,
                                         (paperSize.Width - holePosition) / 2, holeHeigt);
                    objectXml += GetPunchHole(holeDiameter,
                                         (paperSize.Width + holePosition) / 2, holeHeigt);
                }
            }
            if (WholePt.JobHolePunch != null && (WholePt.JobHolePunch == JobHolePunch.Left3 ||
                                                 WholePt.JobHolePunch == JobHolePunch.Right3))
            {
                // Three holes on the left or right side: one at mid-height and one
                // PUNCH_DISTANCE_US3 above and below it.
                double holeX = WholePt.JobHolePunch == JobHolePunch.Left3 ? PUNCH_MERGIN_US3 : paperSize.Width - PUNCH_MERGIN_US3;
                objectXml += GetPunchHole(PUNCH_DIAMETER_US3,            // 30.23622,
                                     holeX, paperSize.Height / 2 - PUNCH_DISTANCE_US3);
                objectXml += GetPunchHole(PUNCH_DIAMETER_US3,
                                     holeX, paperSize.Height / 2);
                objectXml += GetPunchHole(PUNCH_DIAMETER_US3,
                                     holeX, paperSize.Height / 2 + PUNCH_DISTANCE_US3);
            }
            else if (WholePt.JobHolePunch != null && WholePt.JobHolePunch == JobHolePunch.Top3)
            {
                objectXml += GetPunchHole(PUNCH_DIAMETER_US3,
                                     paperSize.Width / 2 - PUNCH_DISTANCE_US3, PUNCH_MERGIN_US3);
                objectXml += GetPunchHole(PUNCH_DIAMETER_US3,
                                     paperSize.Width / 2, PUNCH_MERGIN_US3);
                objectXml += GetPunchHole(PUNCH_DIAMETER_US3,
                                     paperSize.Width / 2 + PUNCH_DISTANCE_US3, PUNCH_MERGIN_US3);
            }

            // 両面印刷の綴じ位置と裏面の反転
            double multiplyXsub = 1;
            double multiplyYsub = 1;
            // Binding marks: a 10-wide magenta line and a white dashed line near the bound edge.
            // Directions other than the three handled cases get zero-length lines at the origin.
            JobDuplexAllDocumentsDirection direction = ConvertDuplex();
            if (direction != JobDuplexAllDocumentsDirection.Off)
            {
                Point[] lPt = new Point[2];          // 綴じ位置の線の座標
                Point[] dPt = new Point[2];          // 点線の座標

                switch (direction)
                {
                    case JobDuplexAllDocumentsDirection.LongEdgeLeftOrTop:
                        lPt[0].X = lPt[1].X = 7;
                        lPt[0].Y = dPt[0].Y = 5;
                        lPt[1].Y = dPt[1].Y = paperSize.Height - 5;
                        dPt[0].X = dPt[1].X = 1;
                        // Odd sheets are back sides; the overlay canvas's X scale becomes −1.
                        if (index % 2 == 1)
                        {
                            multiplyXsub = -1;          // 座標を裏返す
                        }
                        break;

                    case JobDuplexAllDocumentsDirection.LongEdgeRightOrTop:
                        lPt[0].X = lPt[1].X = paperSize.Width - 7;
                        lPt[0].Y = dPt[0].Y = 5;
                        lPt[1].Y = dPt[1].Y = paperSize.Height - 5;
                        dPt[0].X = dPt[1].X = paperSize.Width - 1;
                        if (index % 2 == 1)
                        {
                            multiplyXsub = -1;          // 座標を裏返す
                        }
                        break;

                    case JobDuplexAllDocumentsDirection.ShortEdgeTopOrLeft:
                        lPt[0].X = dPt[0].X = 5;
                        lPt[1].X = dPt[1].X = paperSize.Width - 5;
                        lPt[0].Y = lPt[1].Y = 7;
                        dPt[0].Y = dPt[1].Y = 1;
                        if (index % 2 == 1)
                        {
                            multiplyYsub = -1;          // 座標を裏返す
                        }
                        break;

                    default:
                        lPt[0].X = lPt[1].X = dPt[0].X = dPt[0].Y = lPt[0].Y = lPt[1].Y = dPt[1].X = dPt[1].Y = 0;
                        break;
                }

                // 綴じ位置の線
                string nupAreaFrame = string.Format("<Path Data=\"M {0},{1} L {2},{3}\" Stroke=\"#ffff00ff\" StrokeThickness=\"10\" />",
                                            lPt[0].X, lPt[0].Y, lPt[1].X, lPt[1].Y);

                // 綴じ位置の点線
                nupAreaFrame += string.Format("<Path Data=\"M {0},{1} L {2},{3}\" Stroke=\"#ffffffff\" StrokeThickness=\"2\" StrokeDashArray=\"5 5\"/>",
                                            dPt[0].X, dPt[0].Y, dPt[1].X, dPt[1].Y);
                objectXml += nupAreaFrame;
            }

            if (objectXml != null)
            {
                // A negative scale uses the paper width or height as the offset, so x maps to W −
                // x: on a back side the LongEdgeLeftOrTop line at x = 7 appears at W − 7, and
                // staples and holes mirror as well. On a mirrored axis offsetX or offsetY is not
                // applied.
                string areaMagnification = string.Format(OBJECTTRANSFORM_FORMAT,
                    multiplyXsub, multiplyYsub, multiplyXsub == 1 ? offsetX : paperSize.Width, multiplyYsub == 1 ? offsetY : paperSize.Height);
                // Marks are clipped to the paper rectangle.
                areaMagnification += string.Format(CLIP_FORMAT, 0, 0, paperSize.Width, 0, paperSize.Width, paperSize.Height, 0, paperSize.Height);
                areaMagnification += objectXml;
                areaMagnification += "</Canvas>";
                paperNav.AppendChild(areaMagnification);
            }
        }

        /// <summary>
        /// パンチ穴開け機能
        /// </summary>
        /// <param name="diameter">(I)穴の直径</param>
        /// <param name="x">(I)パンチイメージ座標x</param>
        /// <param name="y">(I)パンチイメージ座標y</param>
        /// <returns>パンチイメージ</returns>
        private string GetPunchHole(double diameter, double x, double y)
        {
            // A circle drawn as two half arcs, from the left point to the right one and back.
            // Example: diameter 30.24 at (34.0, 561.3) starts at (18.88, 561.3).
            double radius = diameter / 2.0;         // 円は2つの半円の弧で描く

            string punchHole = "<Path Stroke=\"#ff0000ff\" StrokeThickness=\"1\" Fill=\"#ffcccccc\"><Path.Data><PathGeometry>";
            punchHole += string.Format("<PathFigure StartPoint=\"{0},{1}\">",
                x - radius, y);
            punchHole += string.Format("<ArcSegment Point=\"{0},{1}\" Size=\"{2},{3}\" RotationAngle=\"0\" IsLargeArc=\"true\" SweepDirection=\"Clockwise\" />",
                x + radius, y, radius, radius);
            punchHole += string.Format("<ArcSegment Point=\"{0},{1}\" Size=\"{2},{3}\" RotationAngle=\"0\" IsLargeArc=\"true\" SweepDirection=\"Clockwise\" />",
                x - radius, y, radius, radius);
            punchHole += "</PathFigure></PathGeometry></Path.Data></Path>";
            return punchHole;
        }

        /// <summary>
        /// Append HeaderFooter to FIXEDPAGE.
        /// </summary>
        /// <param name="nav">(I)ページ情報</param>
        /// <param name="hfProperties">(I)Properties of HeaderFooter.</param>
        /// <param name="page">(I)page number</param>
        /// <param name="totalPage">(I)total page number</param>
        /// <param name="pageWidth">(I)page width(pixel)</param>
        /// <param name="pageHeight">(I)page height(pixel)</param>
        private void AppendHeaderFooter(XPathNavigator nav, HeaderFooterProperties hfProperties, int page, int totalPage, double pageWidth, double pageHeight)
        {
            // Asks the builder for each of the six header and footer positions; a null or empty
            // string skips that position. Each text is appended as the page's last child, so it
            // paints above the page content.
            HeaderFooterStringBuilder hfBuilder = new HeaderFooterStringBuilder(hfProperties);

            string tlString = hfBuilder.GetTopLeftString(page, totalPage);
            if (!string.IsNullOrEmpty(tlString))
            {
                Thickness thick = hfBuilder.GetThickness(pageWidth, pageHeight, Position.TopLeft, tlString);
                AppendHeaderFooterToXml(nav, tlString, thick, hfBuilder.FontName, hfBuilder.FontSize);
            }

            string tcString = hfBuilder.GetTopCenterString(page, totalPage);
            if (!string.IsNullOrEmpty(tcString))
            {
                Thickness thick = hfBuilder.GetThickness(pageWidth, pageHeight, Position.TopCenter, tcString);
                AppendHeaderFooterToXml(nav, tcString, thick, hfBuilder.FontName, hfBuilder.FontSize);
            }

            string trString = hfBuilder.GetTopRightString(page, totalPage);
            if (!string.IsNullOrEmpty(trString))
            {
                Thickness thick = hfBuilder.GetThickness(pageWidth, pageHeight, Position.TopRight, trString);
                AppendHeaderFooterToXml(nav, trString, thick, hfBuilder.FontName, hfBuilder.FontSize);
            }

            string blString = hfBuilder.GetBottomLeftString(page, totalPage);
            if (!string.IsNullOrEmpty(blString))
            {
                Thickness thick = hfBuilder.GetThickness(pageWidth, pageHeight, Position.BottomLeft, blString);
                AppendHeaderFooterToXml(nav, blString, thick, hfBuilder.FontName, hfBuilder.FontSize);
            }

            string bcString = hfBuilder.GetBottomCenterString(page, totalPage);
            if (!string.IsNullOrEmpty(bcString))
            {
                Thickness thick = hfBuilder.GetThickness(pageWidth, pageHeight, Position.BottomCenter, bcString);
                AppendHeaderFooterToXml(nav, bcString, thick, hfBuilder.FontName, hfBuilder.FontSize);
            }

            string brString = hfBuilder.GetBottomRightString(page, totalPage);
            if (!string.IsNullOrEmpty(brString))
            {
                Thickness thick = hfBuilder.GetThickness(pageWidth, pageHeight, Position.BottomRight, brString);
                AppendHeaderFooterToXml(nav, brString, thick, hfBuilder.FontName, hfBuilder.FontSize);
            }
        }

        /// <summary>
        /// Append text to XML.
        /// </summary>
        /// <param name="nav">(I)page navigator</param>
        /// <param name="text">(I)text</param>
        /// <param name="margin">(I)margin</param>
        /// <param name="fontFamily">(I)font family</param>
        /// <param name="fontSize">(I)font size</param>
        private void AppendHeaderFooterToXml(XPathNavigator nav, string text, Thickness margin, string fontFamily, double fontSize)
        {
            string format = "<TextBlock Text=\"{0}\" Padding=\"{1}\" FontFamily=\"{2}\" FontSize=\"{3}\"  />";
            // Escapes XML special characters so the text cannot break the attribute markup it is
            // inserted into.
            string escapedText = System.Security.SecurityElement.Escape(text);
            // The Thickness's string form becomes the Padding attribute, offsetting the text from
            // the page's top-left corner.
            string innerElem = string.Format(format, escapedText, margin, fontFamily, fontSize);
            nav.AppendChild(innerElem);
        }

        /// <summary>
        /// Get page range start
        /// </summary>
        /// <param name="hfProperties">(I)hfProperties</param>
        /// <returns>page range start</returns>
        private static int GetPageRangeStart(Data.HeaderFooter.HeaderFooterProperties hfProperties)
        {
            int? pageRangeStart = hfProperties.PageNumber.PageNumberRangeStartNumber;
            if (pageRangeStart == null)
            {
                pageRangeStart = 1;
            }

            return pageRangeStart.Value;
        }

        /// <summary>
        /// Get page range end
        /// </summary>
        /// <param name="hfProperties">(I)hfProperties</param>
        /// <param name="totalPageNum">(I)number of pages of the job</param>
        /// <returns>page range end</returns>
        private static int GetPageRangeEnd(Data.HeaderFooter.HeaderFooterProperties hfProperties, int totalPageNum)
        {
            int? pageRangeEnd = hfProperties.PageNumber.PageNumberRangeEndNumber;
            if (pageRangeEnd == null)
            {   // If don't specify page range end, use last page number.
                pageRangeEnd = totalPageNum;
            }
            return pageRangeEnd.Value;
        }
    }
}
