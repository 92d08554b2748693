/*
 * Lists the log entries of one calendar day and lets the user add entries or remove their own.
 * Each reload runs through BrowserClear, then AddText and AddLink per row, then BrowserDisplay.
 * Those methods build HTML and, when the embedded browser cannot render, also build labels in
 * _plainView. Links from either view reach LinkClicked, which deletes the row and reloads.
 * _plainView is null exactly when the browser is used, and every rendering method branches on
 * that.
 */
using System.Data;
using System.Reflection;
using System.Text;
using System.Web;
using Zentevik.Connector;
using DalreTec.Base;

namespace DalreTec.Main;
//======================================================================
// Logbook — shared logbook dialog (browser host + calendar filter)
//======================================================================
/// <summary>
/// Shared logbook dialog. Renders the log list as HTML into an embedded
/// <see cref="WebBrowser"/> control: browser-based content view on the right,
/// calendar filter on the left, [+] add button in the header.
/// Where the browser has no engine (Mono without gluezilla, e.g. Debian) the same
/// entries are shown as labels and links in a plain panel instead.
/// </summary>
public partial class Logbook : BaseDialog
{
    /// <summary>
    /// Created on the first add click and reused afterwards, so later clicks reopen the same dialog
    /// instance.
    /// </summary>
    private LogDialog? _logDialog;
    private readonly WebBrowser _browser = new WebBrowser();
    private readonly StringBuilder _html = new StringBuilder();
    /// <summary>
    /// Set only in the constructor when BrowserCanRender fails; otherwise null and the browser is
    /// hosted instead.
    /// </summary>
    private readonly FlowLayoutPanel? _plainView;
    /// <summary>
    /// Cache keyed by size and bold, so reloads reuse Font objects instead of creating one per
    /// label.
    /// </summary>
    private readonly Dictionary<(int, bool), Font> _plainFonts = new();
    /// <summary>
    /// Links are given this prefix so BrowserNavigating can recognise them, cancel the navigation
    /// and take the remainder as the query part.
    /// </summary>
    private const string LinkPrefix = "about:LinkTo=";

    public Logbook()
    {
        BuildControls();
        // Builds a 2x2 grid: a fixed 260 px left column with a 240 px calendar row above the area
        // tree, and the content panel spanning both rows on the right.
        GridPanel1.ColumnStyles.Clear();
        GridPanel1.RowStyles.Clear();
        GridPanel1.ColumnCount = 2;
        GridPanel1.RowCount = 2;
        GridPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 260));
        GridPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
        GridPanel1.RowStyles.Add(new RowStyle(SizeType.Absolute, 240));
        GridPanel1.RowStyles.Add(new RowStyle(SizeType.Percent, 100));

        PlaceInGrid("bxDate_Margin", 0, 0);
        PlaceInGrid("bxArea_Margin", 0, 1);
        PlaceInGrid("pnBrowser_Margin", 1, 0, 2);

        // The choice made here is fixed for the dialog's lifetime; BrowserClear, AddText, AddLink
        // and BrowserDisplay all test _plainView to follow it.
        if (BrowserCanRender(_browser))
        {
            _browser.Dock = DockStyle.Fill;
            _browser.IsWebBrowserContextMenuEnabled = false;
            _browser.ScriptErrorsSuppressed = true;
            _browser.Navigating += BrowserNavigating;
            pnBrowser.Controls.Add(_browser);
        }
        else
        {
            _plainView = new FlowLayoutPanel { Dock = DockStyle.Fill, AutoScroll = true, WrapContents = true, BackColor = Color.White };
            // Re-caps label widths when the panel resizes, so long comments wrap to the new width.
            _plainView.Resize += (_, _) => FitPlainLabels();
            pnBrowser.Controls.Add(_plainView);
        }

        bxAddLog.Click += BxAddLogClick;
        bxDate.DateSelected += (_, _) => Load();
        YesButton.Click += (_, _) => Close();
        Shown += FormShow;
    }

    public DateTime DateFrom => bxDate.Date.Date;
    /// <summary>
    /// DateTo is the next midnight, so Load's query (date &gt;= DateFrom and date &lt; DateTo)
    /// covers exactly the selected day.
    /// </summary>
    public DateTime DateTo => bxDate.Date.Date.AddDays(1);

    //------------------------------------------------------------------
    // Events
    //------------------------------------------------------------------
    private void FormShow(object? sender, EventArgs e)
    {
        bxDate.Date = DateTime.Today;
        Load();
    }

    private void BxAddLogClick(object? sender, EventArgs e)
    {
        if (Connector is null) return;
        _logDialog ??= new LogDialog { Connector = Connector };
        if (!_logDialog.Execute()) return;
        // A StationId that is null, zero or negative is stored as a null process_id; the entry is
        // stamped with the current time and the connector's user.
        Connector.DoInsert("logs",
            new[] { "date", "user_name", "process_id", "comment" },
            new object?[] { DateTime.Now, Connector.UserName, (_logDialog.StationId is { } s && s > 0) ? s : null, _logDialog.MemoBox.Text });
        Load();
    }

    //------------------------------------------------------------------
    // Data load — Browser HTML (DB-based, no XML)
    //------------------------------------------------------------------
    private void Load()
    {
        if (Connector is null) return;
        // The subquery supplies each row's process name; rows without a matching process get a
        // null name.
        using var t = Connector.OpenQuery(
            "SELECT logs.*, (SELECT processes.name FROM processes WHERE (processes.id = logs.process_id) ) AS process_name" +
            " FROM logs WHERE (logs.date >= " + Connector.VarToSql(DateFrom) +
            ") AND (logs.date < " + Connector.VarToSql(DateTo) + ");");

        BrowserClear();
        foreach (DataRow row in t.Rows)
        {
            var date = Convert.ToDateTime(row["date"]);
            var user = Convert.ToString(row["user_name"]) ?? "";
            AddText(date.ToString("d") + ", ", Color.Black, size: 10, bold: true, lineBreak: false);
            AddText(date.ToString("HH:mm:ss") + " Uhr, ", Color.Black, 10, bold: true, lineBreak: false);
            AddText(user, Color.Black, 10, bold: false, lineBreak: true);
            AddText(Convert.ToString(row["process_name"]) ?? "", Color.Maroon, 10, bold: false, lineBreak: true);
            AddText(Convert.ToString(row["comment"]) ?? "", Color.Black, 9, bold: false, lineBreak: true);
            // The link carries the exact timestamp and user name, which LinkClicked uses as the
            // key of the DELETE.
            AddLink("Entfernen", "date=" + date.ToString("yyyy-MM-dd HH:mm:ss") + "&user_name=" + user);
            AddText("", Color.Black, 9, bold: false, lineBreak: true);
        }
        BrowserDisplay();
    }

    // Monos WebBrowser ohne Engine (Mono.NullBrowser) zeigt nichts an und meldet keinen Fehler
    private static bool BrowserCanRender(WebBrowser browser)
    {
        // Reads the private webHost field by reflection; if the field does not exist, host is null
        // and the browser is assumed to render.
        var host = typeof(WebBrowserBase).GetField("webHost", BindingFlags.Instance | BindingFlags.NonPublic)?.GetValue(browser);
        return host == null || host.GetType().FullName != "Mono.NullBrowser.WebBrowser";
    }

    private void BrowserClear()
    {
        if (_plainView != null)
        {
            // Layout stays suspended until BrowserDisplay resumes it, so the many labels added
            // meanwhile are laid out once.
            _plainView.SuspendLayout();
            var old = _plainView.Controls.Cast<Control>().ToList();
            _plainView.Controls.Clear();
            // Removed controls are disposed only after Clear; their fonts come from _plainFonts
            // and stay cached.
            old.ForEach(c => c.Dispose());
        }
        _html.Clear();
        _html.AppendLine("<html>");
        _html.AppendLine("<head>");
        _html.AppendLine("<meta http-equiv=\"X-UA-Compatible\" content=\"IE=edge\">");
        _html.AppendLine("</head>");
        _html.AppendLine("<body bgcolor=\"FFFFFF\" style=\"font-family:Arial; font-size:12\">");
    }

    private void BrowserDisplay()
    {
        _html.AppendLine("</body>");
        _html.AppendLine("</html>");
        if (_plainView != null)
        {
            _plainView.ResumeLayout(true);
            return;
        }
        // Assigning DocumentText replaces the whole page with the HTML built since BrowserClear.
        _browser.DocumentText = _html.ToString();
    }

    private void AddText(string text, Color color, int size, bool bold, bool lineBreak)
    {
        // The text is HTML-encoded for the page, while the label below receives the raw text.
        var str = HttpUtility.HtmlEncode(text);
        if (bold) str = "<b>" + str + "</b>";
        if (lineBreak) str += "</br>";
        // The HTML size is size+3, so 10 gives font-size:13; Maroon (128,0,0) becomes #800000.
        _html.AppendLine("<span style=\"color:#" + color.R.ToString("X2") + color.G.ToString("X2") + color.B.ToString("X2") +
                         "; font-size:" + (size + 3).ToString() + "\">" + str + "</span>");
        if (_plainView == null) return;
        var label = new Label
        {
            Text = text,
            ForeColor = color,
            Font = PlainFont(size, bold),
            AutoSize = true,
            UseMnemonic = false,
            Margin = new Padding(2, 1, 0, 1),
            MaximumSize = new Size(PlainWidth(), 0)
        };
        _plainView.Controls.Add(label);
        // A flow break after a label starts a new line, mirroring the </br> in the HTML.
        _plainView.SetFlowBreak(label, lineBreak);
    }

    private void AddLink(string caption, string link)
    {
        _html.AppendLine("<a href=\"" + LinkPrefix + HttpUtility.HtmlAttributeEncode(link) + "\">" + caption + "</a></br>");
        if (_plainView == null) return;
        var linkLabel = new LinkLabel { Text = caption, AutoSize = true, Margin = new Padding(2, 1, 0, 1), Font = PlainFont(9, false) };
        linkLabel.LinkClicked += (_, _) => BeginInvoke(new Action(() => LinkClicked(link)));
        _plainView.Controls.Add(linkLabel);
        _plainView.SetFlowBreak(linkLabel, true);
    }

    private Font PlainFont(int size, bool bold)
    {
        if (!_plainFonts.TryGetValue((size, bold), out var font))
            _plainFonts[(size, bold)] = font = new Font("Arial", size, bold ? FontStyle.Bold : FontStyle.Regular);
        return font;
    }

    /// <summary>
    /// The panel width less the scrollbar and 8 px, never below 100: a 400 px client with a 17 px
    /// scrollbar gives 375.
    /// </summary>
    private int PlainWidth() => Math.Max(100, (_plainView?.ClientSize.Width ?? 0) - SystemInformation.VerticalScrollBarWidth - 8);

    // Lange Kommentare umbrechen in der Breite der Anzeige
    private void FitPlainLabels()
    {
        if (_plainView == null) return;
        foreach (Control c in _plainView.Controls)
            c.MaximumSize = new Size(PlainWidth(), 0);
    }

    private void BrowserNavigating(object? sender, WebBrowserNavigatingEventArgs e)
    {
        // Unescaping undoes the browser's percent-encoding, such as the space between date and
        // time, before the prefix is tested and the query is extracted.
        var url = Uri.UnescapeDataString(e.Url?.OriginalString ?? "");
        if (!url.StartsWith(LinkPrefix, StringComparison.OrdinalIgnoreCase)) return;
        e.Cancel = true;
        var link = url[LinkPrefix.Length..];
        // BeginInvoke runs LinkClicked after this handler returns, so the confirmation dialog and
        // Load's document replacement happen outside the navigation event.
        BeginInvoke(new Action(() => LinkClicked(link)));
    }

    // The "Entfernen" link only ever removes the current user's own entry.
    private void LinkClicked(string link)
    {
        var userName = ReadUrlTag("user_name", link);
        var date = ReadUrlTag("date", link);
        // Nothing is deleted unless the link's user_name equals the connector's user and a date is
        // present.
        if (Connector is null || userName != Connector.UserName || date == "") return;
        if (Dialogs.DX_ShowExclamation(Res.Message.RemoveThisLogEntry) != DialogResult.Yes) return;
        Connector.DoSql("DELETE FROM logs WHERE (date = " + Connector.VarToSql(date) + ") AND (user_name = " + Connector.VarToSql(userName) + ");");
        Load();
    }

    private static string ReadUrlTag(string tag, string url)
    {
        // Takes the text after "tag=" up to the next '&' or the end. For "a=xy&b=z", tag "b" gives
        // start 5, no '&', value start 7, length 1, so "z". Tag "a" stops at the '&' at index 4
        // and gives "xy".
        var tagStart = url.IndexOf(tag, StringComparison.Ordinal);
        if (tagStart < 0) return "";
        var tagEnd = url.IndexOf('&', tagStart + 1);
        var valueStart = tagStart + tag.Length + 1;
        var valueLen = tagEnd < 0 ? url.Length - valueStart : tagEnd - valueStart;
        // Returns "" when the computed range does not fit inside the string.
        if (valueStart + valueLen > url.Length || valueLen < 0) return "";
        return url.Substring(valueStart, valueLen);
    }
}
