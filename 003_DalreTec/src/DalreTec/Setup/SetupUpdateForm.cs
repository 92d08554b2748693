/*
 * Stores where a newer program file comes from (a file, a folder or an http(s) address) in
 * SettingsFile, and on request compares product versions and swaps the running executable. The
 * form reloads the stored values each time it becomes visible and writes every edit straight back.
 * A _loading flag keeps that reload from being written back as if it were an edit. CheckForUpdates
 * resolves the source to a local file, downloading to a temporary file for web addresses. It
 * compares that file with the running one through GetProductVersion and
 * ProductVersionInfo.CompareTo, and only after the user confirms does it hand both paths to
 * ReplaceProgram.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Net;
using System.Windows.Forms;
using Zentevik.Controls;
using DalreTec.Base;
using static DalreTec.Base.Res;
using Message = DalreTec.Base.Res.Message;

namespace DalreTec.Setup;

/// <summary>
///     Produktversion einer Programmdatei (Major.Minor.Release.Build)
/// </summary>
public readonly struct ProductVersionInfo : IComparable<ProductVersionInfo>
{
    public readonly int Major;
    public readonly int Minor;
    public readonly int Release;
    public readonly int Build;

    public ProductVersionInfo(int major, int minor, int release, int build)
    {
        Major = major;
        Minor = minor;
        Release = release;
        Build = build;
    }

    public int CompareTo(ProductVersionInfo other)
    {
        if (Major != other.Major) return Major.CompareTo(other.Major);
        if (Minor != other.Minor) return Minor.CompareTo(other.Minor);
        if (Release != other.Release) return Release.CompareTo(other.Release);
        return Build.CompareTo(other.Build);
    }

    public override string ToString()
    {
        return $"{Major}.{Minor}.{Release}.{Build}";
    }
}

/// <summary>
///     Aktualisierung des Programms: Quelle (Datei/Ordner oder URL) der neuen Programmdatei,
///     Prüfung der Version und Austausch der Programmdatei
/// </summary>
public class SetupUpdateForm : SetupForm
{
    /// <summary>
    /// The controls are created in BuildControls, which the constructor calls before wiring any
    /// events; the null! initialisers only satisfy nullable checks until then.
    /// </summary>
    internal AcCheckBox AutomaticUpdateBox = null!;
    internal AcLabel UrlLabel = null!;
    internal AcEdit UrlBox = null!;
    internal AcLabel VersionLabel = null!;
    internal DPanel Panel1 = null!;
    internal AcButton CheckButton = null!;

    /// <summary>
    /// True while LoadSettings fills the controls, so that their change events, which call
    /// StoreSettings, do not write the values just read back into SettingsFile.
    /// </summary>
    private bool _loading;

    public SetupUpdateForm()
    {
        BuildControls();

        // Settings are reloaded on every show rather than once in the constructor, so the page
        // reflects SettingsFile as it is when displayed.
        VisibleChanged += (_, _) => { if (Visible) LoadSettings(); };
        AutomaticUpdateBox.CheckedChanged += (_, _) => StoreSettings();
        UrlBox.TextChanged += (_, _) => StoreSettings();
        CheckButton.Click += (_, _) => CheckForUpdates();
    }

    public override string GetTitle()
    {
        return Term.Update;
    }

    /// <summary>
    ///     Produktversion der Programmdatei
    /// </summary>
    public static ProductVersionInfo GetProductVersion(string exe)
    {
        var info = FileVersionInfo.GetVersionInfo(exe);
        return new ProductVersionInfo(info.ProductMajorPart, info.ProductMinorPart, info.ProductBuildPart, info.ProductPrivatePart);
    }

    // http(s)-Adressen kommen aus dem Internet, alles andere ist ein Datei- oder Ordnerpfad
    private static UpdateSource SourceOf(string url)
    {
        return url.StartsWith("http://", StringComparison.OrdinalIgnoreCase) ||
               url.StartsWith("https://", StringComparison.OrdinalIgnoreCase)
            ? UpdateSource.ulInternet
            : UpdateSource.ulFile;
    }

    private void LoadSettings()
    {
        // Without a settings object there is nothing to show, and the controls keep whatever they
        // held.
        if (SettingsFile == null)
            return;

        _loading = true;
        try
        {
            // The box is checked whenever any source other than ulNone is stored.
            AutomaticUpdateBox.Checked = SettingsFile.UpdateSource != UpdateSource.ulNone;
            UrlBox.Text = SettingsFile.UpdateUrl;
            VersionLabel.Text = Term.Version + ": " + GetProductVersion(Application.ExecutablePath);
        }
        finally
        {
            _loading = false;
        }
        // Enables the check button only for a non-blank address, whether or not the change events
        // fired while loading.
        CheckButton.Enabled = UrlBox.Text.Trim() != "";
    }

    // Gespeichert wird mit den übrigen Einstellungen (SettingsDialog)
    private void StoreSettings()
    {
        // The button state is updated before the early return, so it follows the text box even
        // while loading or without settings.
        CheckButton.Enabled = UrlBox.Text.Trim() != "";
        if (_loading || SettingsFile == null)
            return;

        string url = UrlBox.Text.Trim();
        SettingsFile.UpdateUrl = url;
        // An empty address stores ulNone even with the box checked, so this method never stores a
        // source without an address; otherwise the address prefix picks internet or file.
        SettingsFile.UpdateSource = !AutomaticUpdateBox.Checked || url == "" ? UpdateSource.ulNone : SourceOf(url);
    }

    /// <summary>
    ///     Version der Programmdatei an der eingestellten Quelle mit der laufenden vergleichen
    ///     und bei einer neueren Version die Programmdatei austauschen
    /// </summary>
    private void CheckForUpdates()
    {
        string url = UrlBox.Text.Trim();
        if (url == "")
            return;

        string exe = Application.ExecutablePath;
        // Stays empty for file sources, so the finally block deletes a temporary file only when
        // one was downloaded here.
        string download = "";
        Cursor = Cursors.WaitCursor;
        try
        {
            string source;
            if (SourceOf(url) == UpdateSource.ulInternet)
            {
                // A fresh GUID of 32 hex digits plus the executable's extension, so repeated
                // checks never write to the same temporary file.
                download = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + Path.GetExtension(exe));
                using (var client = new WebClient())
                    client.DownloadFile(url, download);
                source = download;
            }
            else
            {
                // Ordner: dort liegt die Programmdatei unter gleichem Namen
                source = Directory.Exists(url) ? Path.Combine(url, Path.GetFileName(exe)) : url;
            }

            // A missing source file makes the version lookup throw, which ends in the catch with
            // an error message.
            var current = GetProductVersion(exe);
            var available = GetProductVersion(source);
            // The wait cursor ends before any message box is shown; the catch resets it as well,
            // for failures that happen before this point.
            Cursor = Cursors.Default;

            // Equal versions count as not newer, so a file with the same version is never copied.
            if (available.CompareTo(current) <= 0)
            {
                Dialogs.DX_ShowInfo(Message.NoNewerVersionIsAvailable);
                return;
            }

            if (Dialogs.DX_ShowExclamation(Message.WarningANewerVersionOf + "\n\n" + current + " → " + available,
                    MessageBoxButtons.OKCancel) != DialogResult.OK)
                return;

            // Runs only after OK; the restart message follows because the running process still
            // executes the old code.
            ReplaceProgram(source, exe);
            Dialogs.ShowDialog(Message.Restart);
        }
        catch (Exception ex)
        {
            Cursor = Cursors.Default;
            Dialogs.DX_ShowError(Message.SeriousErrorWhileUpdatingThe + "\n\n" + ex.Message);
        }
        finally
        {
            // Runs on every exit path, including the early returns and errors, so the downloaded
            // copy is removed after each check.
            if (download != "" && File.Exists(download))
                File.Delete(download);
        }
    }

    // Die laufende Programmdatei wird umbenannt (.bak) und durch die neue ersetzt
    private static void ReplaceProgram(string source, string exe)
    {
        // An older backup is deleted first because File.Move fails when the target already exists.
        string backup = exe + ".bak";
        if (File.Exists(backup))
            File.Delete(backup);

        // The current file is moved aside rather than overwritten; if copying fails, the catch
        // removes any partial copy, moves the backup back and rethrows so CheckForUpdates shows
        // the error.
        File.Move(exe, backup);
        try
        {
            File.Copy(source, exe);
        }
        catch
        {
            if (File.Exists(exe))
                File.Delete(exe);
            File.Move(backup, exe);
            throw;
        }
    }

    /// <summary>
    /// Places every control at fixed 96-dpi coordinates; AutoScaleMode.Dpi then scales them on
    /// screens with other settings.
    /// </summary>
    private void BuildControls()
    {
        AutoScaleDimensions = new SizeF(96f, 96f);
        AutoScaleMode = AutoScaleMode.Dpi;
        SuspendLayout();
        ClientSize = new Size(506, 359);
        Text = Term.Update;

        AutomaticUpdateBox = new AcCheckBox { Name = "AutomaticUpdateBox" };
        AutomaticUpdateBox.SetBounds(16, 16, 300, 23);
        AutomaticUpdateBox.Text = Term.AutomaticUpdate;
        AutomaticUpdateBox.TabIndex = 0;

        UrlLabel = new AcLabel { Name = "UrlLabel" };
        UrlLabel.SetBounds(16, 58, 30, 15);
        UrlLabel.AutoSize = true;
        UrlLabel.Text = Term.Url;

        UrlBox = new AcEdit { Name = "UrlBox" };
        UrlBox.SetBounds(107, 55, 377, 23);
        UrlBox.TabIndex = 1;

        VersionLabel = new AcLabel { Name = "VersionLabel" };
        VersionLabel.SetBounds(16, 100, 300, 15);
        VersionLabel.AutoSize = true;

        Panel1 = new DPanel { Name = "Panel1" };
        Panel1.SetBounds(0, 318, 506, 41);
        Panel1.Dock = DockStyle.Bottom;
        Panel1.Bordered = false;
        Panel1.Text = "Panel1";
        Panel1.ShowCaption = false;
        Panel1.TabIndex = 2;

        CheckButton = new AcButton { Name = "CheckButton" };
        CheckButton.SetBounds(3, 3, 220, 35);
        CheckButton.Text = Command.CheckForUpdatesNow;
        CheckButton.TabIndex = 0;

        // The button fills a left-docked margin panel with 3 px padding on each side, so it gets
        // 226 − 6 = 220 px of width and 41 − 6 = 35 px of height.
        var checkButtonMargin = new DPanel { Name = "CheckButton_Margin", Dock = DockStyle.Left, Padding = new Padding(3), Bordered = false };
        checkButtonMargin.Width = 226;
        checkButtonMargin.Height = 41;
        CheckButton.Dock = DockStyle.Fill;
        checkButtonMargin.Controls.Add(CheckButton);
        Panel1.Controls.Add(checkButtonMargin);

        Controls.Add(AutomaticUpdateBox);
        Controls.Add(UrlLabel);
        Controls.Add(UrlBox);
        Controls.Add(VersionLabel);
        Controls.Add(Panel1);
        ResumeLayout(false);
    }
}
