/*
 * Formats in which a report can be produced.
 */
namespace DalreTec.Reports
{
	public enum ReportFormat { FastReport, Json, Excel }
}
