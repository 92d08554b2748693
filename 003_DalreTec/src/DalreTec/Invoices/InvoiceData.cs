/*
 * Plain holder for one invoice's header values: status, identifiers, description, date, company
 * name and total value.
 */
#nullable enable
using System;
using DalreTec.Base;

namespace DalreTec.Invoices;

public sealed class InvoiceData
{
    public DataStatus State;
    public string Id = "";
    public string ReferenceNo = "";
    public string Description = "";
    public DateTime InvoiceDate;
    public string CompanyName = "";
    public double TotalValue;
}
