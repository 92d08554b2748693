using Zentevik.Connector;
using Zentevik.Report;
using DalreTec.Base;

namespace DalreTec.Reports;

/// Document window with report preview. The report is loaded in the report designer
/// in preview mode (ViewOnly). The report is loaded from a saved copy so that this window
/// does not work on the passed document itself.
public sealed class ReportViewerForm : BaseForm
{
	private readonly ReportDesigner _designer = new() { Dock = DockStyle.Fill };
	/// <summary>
	/// The Guid in the name gives each window its own file, so open viewers never overwrite each
	/// other's copy.
	/// </summary>
	private readonly string _tempFile = Path.Combine( Path.GetTempPath(), "dalretec_report_" + Guid.NewGuid().ToString( "N" ) + ".json" );

	public ReportViewerForm( Zentevik.Connector.Connector connector, Report document, string title )
	{
		Text = title == "" ? "Bericht" : title;
		WindowState = FormWindowState.Maximized;
		FormBorderStyle = FormBorderStyle.Sizable;
		StartPosition = FormStartPosition.CenterParent;
		Controls.Add( _designer );

		_designer.ViewOnly = true;
		_designer.OnClose += (_, _) => Close();

		// The document is passed to the designer via a temporary file.
		document.SaveToFile( _tempFile );
		// The cast throws if the connector's connection is not a DbConnection.
		_designer.Connection = (System.Data.Common.DbConnection)connector.Connection;
		_designer.LoadFromFile( _tempFile );

		// The preview is switched on once the window is shown; on error the window closes.
		// The temporary file is deleted when the window is closed.
		Shown += (_, _) => BeginInvoke( () =>
		{
			try { _designer.Previewing = true; }
			catch( Exception ex ) { Dialogs.DX_ShowError( ex.Message ); Close(); }
		} );
		// A missing file does not throw; an IOException, such as a lock, just leaves the file
		// behind.
		FormClosed += (_, _) => { try { File.Delete( _tempFile ); } catch( IOException ) { } };
	}
}
