/*
 * Contact picker built on FilterDialog. It lists the id, joined name, mail and phone of contacts
 * with status 1, and it filters by name or mail once a connector is set.
 */
using Zentevik.Controls;
using DalreTec.Base;
using static DalreTec.Base.Res;

namespace DalreTec.Module;

public sealed class SelectContactDialog : FilterDialog
{
    public SelectContactDialog()
    {
        BuildControls();
        // Column 0 is id and column 1 is name, which Execute returns as Id and Name.
        Sql = "SELECT id, CONCAT_WS(' ', forename, surname) AS name, mail, phone FROM contacts";
        StaticFilter = "(contacts.status = " + 1 + ")";
        WireFilterDialog();
    }

    protected override void Initialize()
    {
        ResultsGrid.AddColumn(Term.Name2, 220);
        ResultsGrid.AddColumn(Term.Mail, 260);
        ResultsGrid.AddColumn(Term.Phone, 140);
    }

    /// <summary>
    /// Values[0] holds the id, so grid columns 0 to 2 read Values 1 to 3.
    /// </summary>
    protected override object? GetColumnValue(int column, FilterResult data)
    {
        return column switch
        {
            0 => data.Values[1],
            1 => data.Values[2],
            2 => data.Values[3],
            _ => null
        };
    }

    private const string NameSql = "CONCAT_WS(' ', forename, surname)";

    protected override void SetConnector(Zentevik.Connector.Connector? connector)
    {
        base.SetConnector(connector);
        if (connector == null) {
            return;
        }
        // Filters are added only when a connector exists, and Open("") then lists all contacts
        // that pass the static filter.
        AddFilter(Term.Name2, NameSql + " LIKE :p1", "", null, default);
        AddFilter(Term.Mail, "mail LIKE :p1", "", null, default);
        Open("");
    }
}
