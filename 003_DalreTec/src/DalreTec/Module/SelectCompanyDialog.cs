/*
 * A company picker built on FilterDialog. The base query selects number and name from companies,
 * restricted to status below 2, and GetColumnValue maps the two grid columns to those two values
 * in the same order. Once a connector is set, SetConnector registers four filters and opens the
 * result with an empty argument. One filter offers companies with status 1, ordered by name, as
 * key and display pairs. With a null connector, nothing is added or opened.
 */
using Zentevik.Controls;
using Zentevik.Connector;
using DalreTec.Base;
using static DalreTec.Base.Res;

namespace DalreTec.Module
{
    /// <summary>Company picker with filters by number, name, selection and relation.</summary>
    public sealed class SelectCompanyDialog : FilterDialog
    {
        public SelectCompanyDialog()
        {
            BuildControls();
            Sql = "SELECT no, name FROM companies";
            StaticFilter = "(companies.status < 2)";
            WireFilterDialog();
        }

        protected override void Initialize()
        {
            ResultsGrid.AddColumn("Nr.", 160, DX_DisplayFormat.dfText, 0);
            ResultsGrid.AddColumn(Term.Name, 360, DX_DisplayFormat.dfText, 0);
        }

        protected override object? GetColumnValue(int column, FilterResult data) => column switch
        {
            0 => data.Values[0],
            1 => data.Values[1],
            _ => null
        };

        protected override void SetConnector(Connector? connector)
        {
            base.SetConnector(connector);
            if (connector == null) return;

            AddFilter("Nr", "no LIKE :p1", "");
            AddFilter(Term.Name, "name LIKE :p1", "");
            AddFilter(Term.Selection, "no = :p1",
                "SELECT no AS KeyField, name AS ListField FROM companies WHERE " +
                "(status = " + Connector.VarToSql(1) + ") ORDER BY name");
            AddFilter(Term.Relation, "relation = :p1", "", null, DX_DisplayFormat.dfText, true);

            Open("");
        }
    }
}
