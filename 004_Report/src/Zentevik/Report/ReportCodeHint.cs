using System.Drawing;

namespace Zentevik.Report
{
  public class ReportCodeHint
  {
    public string Name = "";
    public ReportCodeKind Kind;
    public string Detail = "";
    public string Insert = "";

    /// <summary>
    /// ToString yields only Name, so default string conversion shows neither Kind nor Detail.
    /// </summary>
    public override string ToString() => Name;
  } // ReportCodeHint


  /// <summary>
  /// Each table is indexed by (int)ReportCodeKind, so its entries must keep the enum's order and
  /// count.
  /// </summary>
  public static class ReportCodeColors
  {
    #region Private

    private static readonly int[] LIGHT =
    [
      0x1E1E1E,   //-- ckNormal
      0x0000FF,   //-- ckKeyword
      0x098658,   //-- ckComment
      0xA31515,   //-- ckString
      0x008000,   //-- ckNumber
      0x795E26,   //-- ckClass
      0x267F99,   //-- ckMethod
      0x1E71A6,   //-- ckParam
      0x7A3E9D,   //-- ckEnum
      0xB5460F,   //-- ckEnumMember
      0x0A7F86,   //-- ckProperty
      0x1F377F,   //-- ckField
      0x5A6B00,   //-- ckLocal
      0xA31515    //-- ckLiteral
    ];


    private static readonly int[] DARK =
    [
      0xDCDCDC,   //-- ckNormal
      0x569CD6,   //-- ckKeyword
      0xB5CEA8,   //-- ckComment
      0xD69D85,   //-- ckString
      0x6A9955,   //-- ckNumber
      0xDCDCAA,   //-- ckClass
      0x4EC9B0,   //-- ckMethod
      0x6FB7E9,   //-- ckParam
      0xC586C0,   //-- ckEnum
      0xE8A66A,   //-- ckEnumMember
      0x59C7CE,   //-- ckProperty
      0x9CDCFE,   //-- ckField
      0xC5D17A,   //-- ckLocal
      0xD69D85    //-- ckLiteral
    ];


    /// <summary>
    /// An empty string means the kind shows no sign.
    /// </summary>
    private static readonly string[] SIGN =
    [
      "",     //-- ckNormal
      "K",    //-- ckKeyword
      "",     //-- ckComment
      "",     //-- ckString
      "",     //-- ckNumber
      "f",    //-- ckClass
      "E",    //-- ckMethod
      "B",    //-- ckParam
      "Q",    //-- ckEnum
      "F",    //-- ckEnumMember
      "P",    //-- ckProperty
      "x",    //-- ckField
      "e",    //-- ckLocal
      ""      //-- ckLiteral
    ];

    #endregion

    /// <summary>
    /// Backgrounds with brightness under 0.5 use the dark table. Entries hold RGB only, and the
    /// mask adds full alpha, e.g. 0x569CD6 becomes 0xFF569CD6.
    /// </summary>
    public static Color Of(ReportCodeKind AKind, Color ABack) =>
      Color.FromArgb(unchecked((int)0xFF000000) | (ABack.GetBrightness() < 0.5f ? DARK : LIGHT)[(int)AKind]);

    public static string SignOf(ReportCodeKind AKind) =>
      SIGN[(int)AKind];
  } // ReportCodeColors
} // Zentevik.Report
