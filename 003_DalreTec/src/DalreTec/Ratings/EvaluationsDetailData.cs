/*
 * Plain holder for one complaint's number, title, reference and date, plus four integer quantity
 * fields.
 */
namespace DalreTec.Ratings;

using System;
using System.Windows.Forms;
using DalreTec.Base;

public sealed class EvaluationsDetailData
{
	public string ComplaintNo = "";
	public string ComplaintTitle = "";
	public string ComplaintReference = "";
	public DateTime ComplaintDate;
	public int QuantityReturned;
	public int QuantityRejected;
	public int QuantityReported;
	public int QuantityReportedOld;
}
