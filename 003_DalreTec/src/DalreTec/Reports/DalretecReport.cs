using System.Data;
using Zentevik.Connector;
using Zentevik.Report;

namespace DalreTec.Reports;

/// Orchestrates a Report load, parameter/variable assignment, execution and printing/export/sending.
/// Reports are stored as blobs, either as JSON text or as FRX files that are imported on load;
/// the data source is the DalreTec <see cref="Zentevik.Connector.Connector"/> directly.
public sealed class DalretecReport
{
	public const int ParamCount = 2;

	private Report _document;
	private readonly string[] _paramText = new string[ParamCount];
	private readonly DateTime[] _paramDate = new DateTime[ParamCount];
	private readonly object[] _variables = new object[4]; // Var1..Var4

	public string PasswordSend { get; private set; } = "";
	public string BodyText { get; private set; } = "";
	public string MailList { get; private set; } = "";
	public string SubjectText { get; private set; } = "";
	public string FileName { get; private set; } = "";
	public string UserName { get; set; } = "";
	public string ExportPath { get; private set; } = "";

	/// Last error message; is empty if everything went fine.
	public string LastError { get; private set; } = "";

	public DalretecReport(Zentevik.Connector.Connector connector, uint reportId)
	{
		Connector = connector;
		ReportId = reportId;
		for (int i = 0; i < ParamCount; i++) _paramText[i] = "";
		Load();
	}

	public Zentevik.Connector.Connector Connector { get; }

	public uint ReportId { get; }
	public int ModuleId { get; private set; }
	public int SendCompany { get; private set; }
	public bool RequireModuleId { get; private set; }
	public bool RequireCompanyId => false;

	/// The loaded report definition for the preview.
	public Report Document => _document;

	private bool Load()
	{
		DataTable tb = Connector.OpenQuery( $"SELECT * FROM reports WHERE (id = {Connector.VarToSql( ReportId )});" );
		if( tb.Rows.Count == 0 ) return false;
		DataRow r = tb.Rows[0];
		string S( string f ) => r[f] is System.DBNull ? "" : Convert.ToString( r[f] ) ?? "";
		int I( string f ) => r[f] is System.DBNull ? 0 : Convert.ToInt32( r[f] );

		ModuleId = I( "module_id" );
		PasswordSend = S( "password" );
		BodyText = S( "mail_body" );
		SendCompany = I( "send_to_company" );
		MailList = S( "mail_list" );
		SubjectText = S( "mail_subject" );
		FileName = Path.GetFileNameWithoutExtension( S( "name" ) );
		RequireModuleId = I( "module_required" ) > 0;
		return true;
	}

	/// Sets the n-th text parameter.
	public void SetTextParam( int index, string text )
	{
		if( index >= 0 && index < ParamCount ) _paramText[index] = text;
	}

	/// Sets the n-th date parameter.
	public void SetDateParam( int index, DateTime date )
	{
		if( index >= 0 && index < ParamCount ) _paramDate[index] = date;
	}

	/// Sets the report variables (Var1, Var2 ...) in the given order.
	/// DateTime values are later passed to the report as text with date and time.
	public void SetVariables( params object[] variables )
	{
		for( int i = 0; i < Math.Min( variables.Length, _variables.Length ); i++ )
			_variables[i] = variables[i];
	}

	/// Loads the report definition from its blob: JSON text is loaded directly, anything else is imported as FRX.
	public static Report LoadDocument( Zentevik.Connector.Connector connector, uint reportId )
	{
		byte[] data = ReportBlob.Load( connector, reportId );
		Report document = new();
		if( data is null || data.Length == 0 ) return document;
		string text = System.Text.Encoding.UTF8.GetString( data ).TrimStart( '\uFEFF', ' ', '\t', '\r', '\n' );
		if( text.StartsWith( "{" ) )
			document.LoadFromText( text );
		else
		{
			FrxImporter importer = new();
			FrxImportPlan plan = importer.Analyze( LoadFrx.FromStream( new MemoryStream( data ) ) );
			importer.Import( plan, document );
		}
		return document;
	}

	/// Loads a report from the database, sets the parameters, executes it and stores the result.
	/// <returns>True on success; otherwise false and <see cref="LastError"/> contains the message.</returns>
	public bool Run()
	{
		try
		{
			Report document = LoadDocument( Connector, ReportId );

			// Executed with the DalreTec connector.
			document.Data.Connection = (System.Data.Common.DbConnection)Connector.Connection;

			// Only fill the parameters and variables that exist in the report; others stay empty.
			SetParameter( document, "ModuleID", ModuleId.ToString() );
			SetParameter( document, "UserName", UserName );
			for( int i = 0; i < ParamCount; i++ )
			{
				SetParameter( document, "Text" + ( i + 1 ).ToString(), _paramText[i] );
				SetParameter( document, "Date" + ( i + 1 ).ToString(), _paramDate[i], _paramDate[i] == default );
			}
			for( int i = 0; i < _variables.Length; i++ )
				SetParameter( document, "Var" + ( i + 1 ).ToString(), VariableText( _variables[i] ) );

			// The report is only prepared when no required parameter is missing.
			if( document.MissingRequired().Count == 0 ) ReportEngine.Prepare( document );
			_document = document;
			LastError = "";
			return true;
		}
		catch( Exception ex )
		{
			LastError = ex.Message;
			return false;
		}
	}

	/// Text image of a report variable: dates with date and time, anything else as its text, null as empty.
	private static string VariableText( object value )
	{
		return value is DateTime d ? d.ToString( "dd.MM.yyyy HH:mm:ss" ) : Convert.ToString( value ) ?? "";
	}

	private static void SetParameter( Report document, string name, string text )
	{
		for( int i = 0; i < document.ParameterCount; i++ )
			if( string.Equals( document.Parameters( i ).Name, name, StringComparison.OrdinalIgnoreCase ) )
				document.Parameters( i ).Value = text;
	}

	/// A date parameter is filled with the internal (language-independent) date format –
	/// yyyy-MM-dd – other parameter kinds get dd.MM.yyyy; an empty date clears the value.
	private static void SetParameter( Report document, string name, DateTime date, bool empty )
	{
		for( int i = 0; i < document.ParameterCount; i++ )
		{
			ReportParameter p = document.Parameters( i );
			if( !string.Equals( p.Name, name, StringComparison.OrdinalIgnoreCase ) ) continue;
			p.Value = empty ? "" : p.Kind == ParameterKind.pkDate
				? date.ToString( "yyyy-MM-dd" )
				: date.ToString( "dd.MM.yyyy" );
		}
	}

	/// Shows the report in the DalreTec document window (preview).
	/// On error a message is displayed and the preview is not opened.
	public void Show()
	{
		if( !Run() )
		{
			DalreTec.Base.Dialogs.DX_ShowError( string.Format( DalreTec.Base.Res.Message.TheReportCouldNotBe, LastError != "" ? "\n" + LastError : "" ) );
			return;
		}
		using( ReportViewerForm frm = new ReportViewerForm( Connector, _document, FileName ) )
			frm.ShowDialog();
	}

	/// Prints the report on the given printer (without dialog).
	public bool Print( string printerName )
	{
		if( _document is null && !Run() ) return false;
		try
		{
			new ReportPrinter { PrinterName = printerName, Copies = 1 }.Print( _document );
			return true;
		}
		catch( Exception ex )
		{
			LastError = ex.Message;
			return false;
		}
	}

	/// Exports the report to a PDF file.
	public bool Export()
	{
		if( _document is null && !Run() ) return false;
		ExportPath = Path.Combine( Path.GetTempPath(), "Report.pdf" );
		try
		{
			return new ReportPrinter { AskFileName = false, OpenAfterExport = false, FileName = ExportPath }
				.ExportPdf( _document, ExportPath );
		}
		catch( Exception ex )
		{
			LastError = ex.Message;
			return false;
		}
	}

	/// Reads the e-mail addresses of active contacts who want to receive messages for a company.
	private List<string> GetCompanyContacts( string companyNo )
	{
		return Connector.OpenQuery(
			$"SELECT DISTINCT contacts.mail FROM contacts INNER JOIN contact_companies ON contacts.id = contact_companies.contact_id " +
			$"WHERE (contact_companies.company_no = {Connector.VarToSql( companyNo )}) AND (contacts.status = {Connector.VarToSql( 1 )}) AND (contact_companies.do_messaging > 0);" )
			.Rows.Cast<System.Data.DataRow>().Select( r => Convert.ToString( r["mail"] ) ?? "" ).Where( m => m != "" ).ToList();
	}

	/// Creates the PDF and opens a send window with recipients, subject and body in Outlook.
	/// The PDF is first copied to a temporary file named after the report, so that the
	/// attachment carries the report's name.
	public bool Send( string vendorId, bool requestPassword, bool editBeforeSend )
	{
		if( !Run() ) return false;

		if( !editBeforeSend )
		{
			// The mail is not shown before sending, so the body can be edited here.
			string? body = MemoDialog.Execute( "Sie können den Inhalt der Nachricht bearbeiten oder etwas hinzufügen.", BodyText );
			if( body is null ) return false;	// Canceled – nothing is sent
			BodyText = body;
		}

		// Recipients: the company's contacts with the report's mail_list in Cc, otherwise the mail_list itself.
		List<string> to = new(), cc = new();
		if( SendCompany != 0 ) to = GetCompanyContacts( vendorId );
		List<string> fallBack = MailList.Split( new[]{ ',', ';' } ).Select( s => s.Trim() ).Where( s => s != "" ).ToList();
		if( to.Count == 0 ) to = fallBack; else cc = fallBack;
		if( to.Count == 0 )
		{
			MessageBox.Show( DalreTec.Base.Res.Message.NoRecipientFoundTheMail, "DalreTec", MessageBoxButtons.OK, MessageBoxIcon.Error );
			return false;
		}

		if( !Export() )
		{
			DalreTec.Base.Dialogs.DX_ShowError( DalreTec.Base.Res.Message.ErrorCouldNotGenerateThe );
			return false;
		}
		// First let the message loop run so that the file is fully saved before copying.
		for( int i = 0; i < 20; i++ ) { System.Windows.Forms.Application.DoEvents(); Thread.Sleep( 50 ); }

		string attachment = Path.Combine( Path.GetTempPath(), FileName + ".pdf" );
		File.Copy( ExportPath, attachment, true );
		// When asked for, the report's send password protects the attached PDF.
		if( requestPassword && PasswordSend != "" )
			using( PdfSharp.Pdf.PdfDocument pdf = PdfSharp.Pdf.IO.PdfReader.Open( ExportPath, PdfSharp.Pdf.IO.PdfDocumentOpenMode.Modify ) )
			{
				pdf.SecuritySettings.UserPassword = PasswordSend;
				pdf.Save( attachment );
			}

		// "%no" in the subject is replaced by the first text parameter.
		string subject = SubjectText.Replace( "%no", _paramText[0], StringComparison.OrdinalIgnoreCase );
		return SendMailOutlook( subject, to, cc, BodyText, new[]{ attachment }, editBeforeSend );
	}

	/// Opens a mail window with To, Cc, subject, body and attachments in Outlook via OLE automation,
	/// or sends it directly when it is not to be shown.
	/// If Outlook COM is not available/denied, the fallback writes the message to a temp .eml file and opens it via the file
	/// association – the default e-mail client can import, review, and send it directly.
	internal static bool SendMailOutlook( string subject, List<string> to, List<string> cc, string body, string[] attachments, bool show )
	{
		try
		{
			Type? type = Type.GetTypeFromProgID( "Outlook.Application" );
			if( type is null ) return SendMailDraft( subject, to, cc, body, attachments );

			dynamic outlook = Activator.CreateInstance( type )!;
			dynamic mail = outlook.CreateItem( 0 );	// 0=olMailItem
			mail.Subject = subject;
			mail.To = string.Join( ";", to );
			mail.CC = string.Join( ";", cc );
			mail.Body = body;
			foreach( string file in attachments )
				mail.Attachments.Add( file );
			if( show ) mail.Display(); else mail.Send();
			return true;
		}
		catch( Exception )
		{
			return SendMailDraft( subject, to, cc, body, attachments );
		}
	}

	/// Writes the message (To, Cc, Subject, body with attachments) as a temp .eml file and opens it via the
	/// default association – the user can review and send it directly (fallback when Outlook COM is not available).
	private static bool SendMailDraft( string subject, List<string> to, List<string> cc, string body, string[] attachments )
	{
		static string Encode( string s ) => "=?utf-8?B?" + Convert.ToBase64String( System.Text.Encoding.UTF8.GetBytes( s ) ) + "?=";
		try
		{
			string boundary = "----=_DalreTec_" + Guid.NewGuid().ToString( "N" );
			System.Text.StringBuilder sb = new();
			sb.Append( "X-Unsent: 1\r\n" );
			sb.Append( "To: " ).Append( string.Join( ", ", to ) ).Append( "\r\n" );
			if( cc.Count > 0 ) sb.Append( "Cc: " ).Append( string.Join( ", ", cc ) ).Append( "\r\n" );
			sb.Append( "Subject: " ).Append( Encode( subject ) ).Append( "\r\n" );
			sb.Append( "MIME-Version: 1.0\r\n" );
			sb.Append( "Content-Type: multipart/mixed; boundary=\"" ).Append( boundary ).Append( "\"\r\n\r\n" );
			sb.Append( "--" ).Append( boundary ).Append( "\r\n" );
			sb.Append( "Content-Type: text/plain; charset=utf-8\r\nContent-Transfer-Encoding: base64\r\n\r\n" );
			sb.Append( Convert.ToBase64String( System.Text.Encoding.UTF8.GetBytes( body ?? "" ), Base64FormattingOptions.InsertLineBreaks ) ).Append( "\r\n" );
			foreach( string file in attachments )
			{
				sb.Append( "--" ).Append( boundary ).Append( "\r\n" );
				sb.Append( "Content-Type: application/octet-stream; name=\"" ).Append( Encode( Path.GetFileName( file ) ) ).Append( "\"\r\n" );
				sb.Append( "Content-Disposition: attachment; filename=\"" ).Append( Encode( Path.GetFileName( file ) ) ).Append( "\"\r\n" );
				sb.Append( "Content-Transfer-Encoding: base64\r\n\r\n" );
				sb.Append( Convert.ToBase64String( File.ReadAllBytes( file ), Base64FormattingOptions.InsertLineBreaks ) ).Append( "\r\n" );
			}
			sb.Append( "--" ).Append( boundary ).Append( "--\r\n" );

			string path = Path.Combine( Path.GetTempPath(), "DalreTec_Mail_" + Guid.NewGuid().ToString( "N" ) + ".eml" );
			File.WriteAllText( path, sb.ToString(), new System.Text.UTF8Encoding( false ) );		// UTF-8 without BOM
			DalreTec.Base.Shell.Open( path );
			return true;
		}
		catch( Exception ex )
		{
			DalreTec.Base.Dialogs.DX_ShowError( string.Format( DalreTec.Base.Res.Message.TheEMailCouldNot, ex.Message ) );
			return false;
		}
	}
}
