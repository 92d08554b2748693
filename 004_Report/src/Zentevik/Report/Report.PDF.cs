namespace Zentevik.Report
{
	/// <summary>
	/// A scripting engine host. Scripting evaluates names, members and aggregates through this boundary.
	/// </summary>
	public interface IReportScriptHost
	{
		/// <summary>
		/// Out parameters must be assigned even when the method returns false, so read AValue only
		/// after true.
		/// </summary>
		bool GetName(string AName, out object AValue);
		bool GetMember(object AObject, string AName, out object AValue);
		void SetMember(object AObject, string AName, object AValue);
		object CallMethod(object AObject, string AName, object[] AArguments);
		object Aggregate(ReportScript AScript, string AFunction, ScriptNode AArgument);
		int Page { get; }
		bool GetObject(string AName, out object AObject);
	}
	/// <summary>
	/// Selects PDF image compression quality.
	/// </summary>
	public enum PdfQuality
	{
		pqLow = 0,
		pqMedium,
		pqHigh,
	}
}
