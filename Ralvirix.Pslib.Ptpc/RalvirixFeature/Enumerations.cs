/*
 * Enumerations for print ticket settings. RalvirixFeatureSettings lists the features by position,
 * and most of the other enums give the allowed values of one feature, whose summary number matches
 * that position. Most value enums start with Unknown = 0, so a field of such a type that is never
 * assigned reads as Unknown rather than as a real setting. Members without an explicit value take
 * the previous value plus one, so inserting or reordering members renumbers every later member.
 * Several enums share member names such as On, Off or None with different numbers, so convert
 * between them by name, not by casting the integer.
 */
namespace Ralvirix.Pslib.Ptpc.RalvirixFeature
{
    /// <summary>
    /// 独自機能の設定値
    /// </summary>
    /// <remarks>
    /// [MS-XPS-cs] 2.2 Class Definitions を参照
    /// </remarks>
    public enum RalvirixFeatureSettings
    {
        /// <summary>
        /// Values are implicit and count from 0 in declaration order, so each member's number
        /// equals the index in its trailing comment and in the summaries of the value enums below.
        /// Inserting a member here shifts every later index. Indices 2, 3, 4, 9, 12, 16 and 18 have
        /// no value enum labelled with their number in this file.
        /// </summary>
        JobRicLogJob,                  // (0) ジョブログ印刷指示
        JobUserAuthentication,         // (1) 認証
        PageOrientation,               // (2) 給紙方向
        PageOutputColor,               // (3) 出力色
        JobCopiesAllDocuments,         // (4) 部数
        PageMediaSize,                 // (5) 用紙サイズ
        PagePrintPaperSize,            // (6) 特殊定型用紙サイズ
        PageScaling,                   // (7) 拡大・縮小
        PageMediaType,                 // (8) 用紙種類
        JobNUpAllDocumentsContiguously,// (9) 集約印刷
        JobDuplexAllDocumentsDirection,// (10) 両面印刷方向
        JobBooklet,                    // (11) 中綴じ/製本印刷
        PagePoster,                    // (12) ポスター印刷摘頁
        JobMixedDirectionRotation,     // (13) 長尺紙給紙方向
        JobStapleAllDocuments,         // (14) ステープル
        JobHolePunch,                  // (15) パンチ
        JobDuplexAllDocumentsContiguously,// (16) 両面印刷摘頁
        PageResolution,                // (17) 解像度
        JobTrackID,                    // (18) トラッキングIDプリント
        PagePlaneSelectC,              // (19) 一版印刷：C版
        PagePlaneSelectY,              // (20) 一版印刷：Y版
        PagePlaneSelectM,              // (21) 一版印刷：M版
        PagePlaneSelectK,              // (22) 一版印刷：K版
    }

    /// <summary>
    /// (0) ジョブログ印刷指示の設定値
    /// </summary>
    /// <remarks>
    /// 独自定義XSD 4.7.1 PrintTicket : JobRicLogJob を参照
    /// </remarks>
    public enum JobRicLogJob
    {
        /// <summary>
        /// Implicit values give Unknown = 0, Off = 1 and On = 2; the PagePlaneSelect enums below
        /// number On and Off the other way round.
        /// </summary>
        Unknown,        // 不明
        Off,            // ジョブログを印刷しない
        On,             // ジョブログを印刷する
    }

    /// <summary>
    /// (1) 認証の設定値
    /// </summary>
    /// <remarks>
    /// 独自定義XSD 4.7.2 PrintTicket : JobUserAuthentication を参照
    /// </remarks>
    public enum UserAuthenticationLoginUserNameType
    {
        /// <summary>
        /// There is no Unknown member here, so UserDefined = 0 is the default and an unassigned
        /// field of this type reads as UserDefined; WindowsLoginName is 1.
        /// </summary>
        UserDefined,        // ユーザー指定
        WindowsLoginName,   // windowsログイン中のユーザー
    }

    /// <summary>
    /// (5) 用紙サイズの設定値
    /// </summary>
    /// <remarks>
    /// [MS-XPS-xsd] 4.8.3 PrintTicket：PageMediaSizeNameを参照
    /// </remarks>
    public enum PageMediaSizeName
    {
        /// <summary>
        /// Numbers run without gaps from Unknown = 0 to CustomSize10 = 79. The leading underscore
        /// lets names that start with a digit be valid C# identifiers.
        /// </summary>
        Unknown = 0,
        _12X18 = 1,
        NorthAmerica11x17 = 2,
        NorthAmericaLegal = 3,
        NorthAmericaLetter = 4,
        NorthAmericaExecutive = 5,
        NorthAmericaStatement = 6,
        ISOA0 = 7,
        ISOA1 = 8,
        ISOA2 = 9,
        ISOA3 = 10,
        ISOA4 = 11,
        ISOA5 = 12,
        ISOA6 = 13,
        JISB1 = 14,
        JISB2 = 15,
        JISB3 = 16,
        JISB4 = 17,
        JISB5 = 18,
        JISB6 = 19,
        _8X13 = 20,
        _8_25X13 = 21,
        FOLIO = 22,
        NorthAmericaNumber10Envelope = 23,
        NorthAmericaMonarchEnvelope = 24,
        ISODLEnvelope = 25,
        ISOC6Envelope = 26,
        ISOC5Envelope = 27,
        _8kai = 28,
        _16kai = 29,
        JapanHagakiPostcard = 30,
        JapanDoubleHagakiPostcardRotated = 31,
        JapanDoubleHagakiPostcard = 32,
        JapanChou3Envelope = 33,
        JapanChou4Envelope = 34,
        YouChou3 = 35,
        JapanYou4Envelope = 36,
        JapanYou4EnvelopeRotated = 37,
        JapanKaku1Envelope = 38,
        JapanKaku2Envelope = 39,
        BD = 40,
        LineSlider1 = 41,
        LineSlider2 = 42,
        _8_25X14 = 43,
        _8X10_5 = 44,
        NorthAmerica8x10 = 45,
        _11X14 = 46,
        _13X19_2 = 47,
        _13X19 = 48,
        _12_6X19_2 = 49,
        _12_6X18_5 = 50,
        _13X18 = 51,
        NorthAmerica10x14 = 52,
        _10X15 = 53,
        _11X15 = 54,
        Ansic = 55,
        _320X450 = 56,
        _225X320 = 57,
        _226X310 = 58,
        _310X432 = 59,
        NorthAmericaGermanStandardFanfold = 60,
        _9X12 = 61,
        _18X24 = 62,
        _21X30 = 63,
        _22X34 = 64,
        _24X36 = 65,
        _30X42 = 66,
        _34X44 = 67,
        _36X48  = 68,
        CustomMediaSize = 69,
        CustomSize1 = 70,
        CustomSize2 = 71,
        CustomSize3 = 72,
        CustomSize4 = 73,
        CustomSize5 = 74,
        CustomSize6 = 75,
        CustomSize7 = 76,
        CustomSize8 = 77,
        CustomSize9 = 78,
        CustomSize10 = 79
    }

    /// <summary>
    /// (6) 特殊定型用紙サイズの設定値
    /// </summary>
    /// <remarks>
    /// 独自定義XSD 4.7.7 PagePrintPaperSizeName を参照
    /// </remarks>
    public enum PagePrintPaperSizeName
    {
        Unknown = 0,
        /// <summary>
        /// Adding SameAsPageMediaSize at 1 moves each later member up by one compared with
        /// PageMediaSizeName, which has the same names in the same order. For example, ISOA4 is 11
        /// in PageMediaSizeName but 12 here, and casting that 11 straight into this enum gives
        /// ISOA3. To convert, match by name, or add one for any member other than Unknown.
        /// </summary>
        SameAsPageMediaSize = 1,
        _12X18 = 2,
        NorthAmerica11x17 = 3,
        NorthAmericaLegal = 4,
        NorthAmericaLetter = 5,
        NorthAmericaExecutive = 6,
        NorthAmericaStatement = 7,
        ISOA0 = 8,
        ISOA1 = 9,
        ISOA2 = 10,
        ISOA3 = 11,
        ISOA4 = 12,
        ISOA5 = 13,
        ISOA6 = 14,
        JISB1 = 15,
        JISB2 = 16,
        JISB3 = 17,
        JISB4 = 18,
        JISB5 = 19,
        JISB6 = 20,
        _8X13 = 21,
        _8_25X13 = 22,
        FOLIO = 23,
        NorthAmericaNumber10Envelope = 24,
        NorthAmericaMonarchEnvelope = 25,
        ISODLEnvelope = 26,
        ISOC6Envelope = 27,
        ISOC5Envelope = 28,
        _8kai = 29,
        _16kai = 30,
        JapanHagakiPostcard = 31,
        JapanDoubleHagakiPostcardRotated = 32,
        JapanDoubleHagakiPostcard = 33,
        JapanChou3Envelope = 34,
        JapanChou4Envelope = 35,
        YouChou3 = 36,
        JapanYou4Envelope = 37,
        JapanYou4EnvelopeRotated = 38,
        JapanKaku1Envelope = 39,
        JapanKaku2Envelope = 40,
        BD = 41,
        LineSlider1 = 42,
        LineSlider2 = 43,
        _8_25X14 = 44,
        _8X10_5 = 45,
        NorthAmerica8x10 = 46,
        _11X14 = 47,
        _13X19_2 = 48,
        _13X19 = 49,
        _12_6X19_2 = 50,
        _12_6X18_5 = 51,
        _13X18 = 52,
        NorthAmerica10x14 = 53,
        _10X15 = 54,
        _11X15 = 55,
        Ansic = 56,
        _320X450 = 57,
        _225X320 = 58,
        _226X310 = 59,
        _310X432 = 60,
        NorthAmericaGermanStandardFanfold = 61,
        _9X12 = 62,
        _18X24 = 63,
        _21X30 = 64,
        _22X34 = 65,
        _24X36 = 66,
        _30X42 = 67,
        _34X44 = 68,
        _36X48 = 69,
        CustomMediaSize = 70,
        CustomSize1 = 71,
        CustomSize2 = 72,
        CustomSize3 = 73,
        CustomSize4 = 74,
        CustomSize5 = 75,
        CustomSize6 = 76,
        CustomSize7 = 77,
        CustomSize8 = 78,
        CustomSize9 = 79,
        CustomSize10 = 80

    }

    /// <summary>
    /// (7) 拡大・縮小の設定値
    /// </summary>
    /// <remarks>
    /// 独自定義XSD 4.7.8 PageScaling を参照
    /// </remarks>
    public enum PageScaling
    {
        /// <summary>
        /// None = 1 is separate from Unknown = 0, so default(PageScaling) is not the same as None.
        /// </summary>
        Unknown = 0,
        None = 1,
        FitToPaperSize = 2,
        CustomSquare = 3,
        Custom = 4
    }

    /// <summary>
    /// (8) 用紙種類の設定値
    /// </summary>
    /// <remarks>
    /// [MS-XPS-xsd] 4.8.3 PrintTicket : PageMediaType を参照
    /// </remarks>
    public enum PageMediaType
    {
        /// <summary>
        /// Numbers run without gaps from 0 to 65, and AutoSelect = 57 sits directly before the
        /// Custom1 to Custom8 range at 58 to 65.
        /// </summary>
        Unknown = 0,
        Standard_Recycled = 1,
        Plain = 2,
        Plain2 = 3,
        Recycled = 4,
        InkjetPlain = 5,
        Special = 6,
        Special2 = 7,
        Special3 = 8,
        Thick = 9,
        MiddleThick = 10,
        Thick2 = 11,
        Thick3 = 12,
        Thick4 = 13,
        Thin = 14,
        Transparency = 15,
        Translucent = 16,
        Color = 17,
        Color1 = 18,
        Color2 = 19,
        Letterhead = 20,
        Preprinted = 21,
        Plain_Duplex_Backside = 22,
        Thick_Duplex_Backside = 23,
        Thick_Duplex_Backside2 = 24,
        Thick_Duplex_Backside3 = 25,
        Thick_Duplex_Backside4 = 26,
        Prepunched = 27,
        Label = 28,
        Bond = 29,
        CardStock = 30,
        TabStockPreCut = 31,
        Yellow = 32,
        Green = 33,
        Blue = 34,
        Purple = 35,
        Ivory = 36,
        Orange = 37,
        Pink = 38,
        Red = 39,
        Gray = 40,
        PhotographicGlossy = 41,
        GlossyCoated = 42,
        MatCoated = 43,
        MatFilm = 44,
        ThickMatCoated = 45,
        ThickGlossy = 46,
        HGPlain = 47,
        EnvelopePlain = 48,
        Jpost = 49,
        InkjetJpost = 50,
        Coated = 51,
        CadCoated = 52,
        Jpost_Duplex_Backside = 53,
        ThickGlossyCoated = 54,
        WaterProof = 55,
        Film = 56,
        AutoSelect = 57,    //使用不可
        Custom1 = 58,
        Custom2 = 59,
        Custom3 = 60,
        Custom4 = 61,
        Custom5 = 62,
        Custom6 = 63,
        Custom7 = 64   ,
        Custom8 = 65
    }

    /// <summary>
    /// 集約印刷時の向き混在レイアウトの設定値
    /// </summary>
    public enum NUpMixedDirectionLayout
    {
        /// <summary>
        /// The first three members match BookletMixedDirectionLayout by name and number. Only this
        /// enum has NotMix = 3, so the value 3 has no counterpart there.
        /// </summary>
        Unknown = 0,
        RotateNaturally = 1,
        ReduceWithoutRotation = 2,
        NotMix = 3,
    }

    /// <summary>
    /// 集約印刷時の配置順の設定値
    /// </summary>
    public enum PresentationDirection
    {
        Unknown = 0,
        None = 1,
        RightBottom = 2,
        BottomRight = 3,
        LeftBottom = 4,
        BottomLeft = 5,
        LeftRightOrTopBottom = 6,
        RightLeftOrTopBottom = 7,
    }

    /// <summary>
    /// 境界線の設定値
    /// </summary>
    public enum Border
    {
        /// <summary>
        /// Border and Frame have the same members and numbers but are separate types, so one can be
        /// assigned to the other only with a cast.
        /// </summary>
        Unknown = 0,
        Off = 1,
        On = 2,
    }

    /// <summary>
    /// 枠線の設定値
    /// </summary>
    public enum Frame
    {
        Unknown = 0,
        Off = 1,
        On = 2,
    }

    /// <summary>
    /// (10) 両面印刷の設定値
    /// </summary>
    /// <remarks>
    /// 独自定義XSD 4.7.5 JobDuplexAllDocumentsDirection を参照
    /// </remarks>
    public enum JobDuplexAllDocumentsDirection
    {
        /// <summary>
        /// Off = 1 is an explicit setting distinct from Unknown = 0, and the four direction members
        /// take 2 to 5.
        /// </summary>
        Unknown = 0,
        Off = 1,
        LongEdgeLeftOrTop = 2,
        LongEdgeRightOrTop = 3,
        ShortEdgeTopOrLeft = 4,
        ShortEdgeTopOrRight = 5,
    }

    /// <summary>
    /// (11) 中綴じ/製本印刷の設定値
    /// </summary>
    /// <remarks>
    /// 独自定義XSD 4.7.6 JobBooklet を参照
    /// </remarks>
    public enum JobBooklet
    {
        Unknown = 0,
        Off = 1,
        Booklet = 2,
        MiniBook = 3,
    }

    /// <summary>
    /// 製本印刷時の向き混在レイアウトの設定値
    /// </summary>
    public enum BookletMixedDirectionLayout
    {
        Unknown = 0,
        RotateNaturally = 1,
        ReduceWithoutRotation = 2,
    }

    /// <summary>
    /// 製本印刷時の開き方向の設定値
    /// </summary>
    public enum BookletPageOrder
    {
        /// <summary>
        /// Page orders take 1 to 3 and leave 0 for Unknown, the same as the other value enums here.
        /// </summary>
        Unknown = 0,
        OpenToLeftOrTop = 1,
        OpenToRightOrTop = 2,
        OpenToRightOrBottom = 3,
    }

    /// <summary>
    /// (13) 長尺紙給紙方向の設定値
    /// </summary>
    /// <remarks>
    /// 独自定義XSD 4.7.9 JobMixedDirectionRotation を参照
    /// </remarks>
    public enum JobMixedDirectionRotation
    {
        Unknown = 0,
        Automatic = 1,
        PrinterDefaults = 2,
        /// <summary>
        /// ReversePrinterDefaults has no explicit value, so it takes 3, one more than
        /// PrinterDefaults.
        /// </summary>
        ReversePrinterDefaults
    }

    /// <summary>
    /// (14) ステープルの設定値
    /// </summary>
    /// <remarks>
    /// 独自定義XSD 4.7.12 JobStapleAllDocuments を参照
    /// </remarks>
    public enum JobStapleAllDocuments
    {
        /// <summary>
        /// None = 1, not 0, is the no-staple choice; 0 stays Unknown. Values run without gaps up to
        /// TopRightSlant = 10.
        /// </summary>
        Unknown = 0,
        None = 1,
        StapleTopLeft = 2,
        StapleTopRight = 3,
        StapleDualTop = 4,
        StapleDualLeft = 5,
        StapleDualRight = 6,
        SaddleStitch = 7,
        SaddleStitchReverse  = 8,
        TopLeftSlant = 9,
        TopRightSlant = 10,
    }

    /// <summary>
    /// (15) パンチの設定値
    /// </summary>
    /// <remarks>
    /// 独自定義XSD 4.7.13 JobHolePunch を参照
    /// </remarks>
    public enum JobHolePunch
    {
        Unknown = 0,
        None = 1,
        LeftTop = 2,
        Left2 = 3,
        Top2 = 4,
        Right2 = 5,
        Left3 = 6,
        Top3 = 7,
        Right3 = 8,
        Left4 = 9,
        Top4 = 10,
        Right4 = 11,
        LeftOrTopMulti = 12,
        RightOrTopMulti =13
    }

    /// <summary>
    /// (17) 解像度の設定値
    /// </summary>
    /// <remarks>
    /// [MS-XPS-xsd] 4.8.3 PrintTicket：PageResolution を参照
    /// </remarks>
    public enum PageResolution
    {
        /// <summary>
        /// The numbers are list positions from 0 to 12 and carry no dpi value; the resolution
        /// appears only in the member name.
        /// </summary>
        Unknown = 0,
        _200dpi = 1,
        _300dpi = 2,
        _400dpi = 3,
        _300to600dpi = 4,
        _600dpi = 5,
        _1200x600 = 6,
        _600x1200 = 7,
        _2400x600 = 8,
        _9600x600 = 9,
        _38400x600 = 10,
        _1200dpi = 11,
        _4800x1200 = 12,
    }

    /// <summary>
    /// (19) 一版印刷：C版の設定値
    /// </summary>
    /// <remarks>
    /// 独自定義XSD 4.7.14 PagePlaneSelectC を参照
    /// </remarks>
    public enum PagePlaneSelectC
    {
        /// <summary>
        /// Unlike JobRicLogJob, Border and Frame, this enum has On = 1 and Off = 2, so the number 1
        /// means On here but Off in those enums.
        /// </summary>
        Unknown = 0,
        On = 1,
        Off = 2,
    }

    /// <summary>
    /// (20) 一版印刷：Y版
    /// </summary>
    /// <remarks>
    /// 独自定義XSD 4.7.15 PagePlaneSelectY を参照
    /// </remarks>
    public enum PagePlaneSelectY
    {
        /// <summary>
        /// Same members and numbers as PagePlaneSelectC; there is one such enum for each of C, Y, M
        /// and K, and they are separate types.
        /// </summary>
        Unknown = 0,
        On = 1,
        Off = 2,
    }

    /// <summary>
    /// (21) 一版印刷：M版
    /// </summary>
    /// <remarks>
    /// 独自定義XSD 4.7.16 PagePlaneSelectM を参照
    /// </remarks>
    public enum PagePlaneSelectM
    {
        /// <summary>
        /// Numbered like PagePlaneSelectC, with On = 1 and Off = 2.
        /// </summary>
        Unknown = 0,
        On = 1,
        Off = 2,
    }

    /// <summary>
    /// (22) 一版印刷：K版
    /// </summary>
    /// <remarks>
    /// 独自定義XSD 4.7.17 PagePlaneSelectK を参照
    /// </remarks>
    public enum PagePlaneSelectK
    {
        /// <summary>
        /// Numbered like PagePlaneSelectC, with On = 1 and Off = 2.
        /// </summary>
        Unknown = 0,
        On = 1,
        Off = 2,
    }

}
