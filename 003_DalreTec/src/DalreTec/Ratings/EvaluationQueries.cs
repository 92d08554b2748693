/*
 * Builds and runs one aggregate SQL query per evaluation criterion, returning one row per supplier
 * with the aggregate in column X. The local function Q supplies the shared part: rating_details
 * joined to ratings, filtered by supplier pattern, rating start date and customer, and grouped by
 * supplier. Each switch case supplies only the aggregate, any extra joins and its own filters.
 * Every issue-based case also requires the issue to be linked to at least one program of the given
 * customer. An unrecognised criterion returns an empty table without querying.
 */
using System;
using System.Data;

namespace DalreTec.Ratings
{
    /// <summary>
    ///     Defines helper methods to retrieve aggregated supplier evaluation data.
    /// </summary>
    public static class EvaluationQueries
    {
        // Constants

        private const int IssueTypeSupplier = 0;
        /// <summary>
        /// Compared with issues.type; the cases that use "type &lt; 2" cover both kinds.
        /// </summary>
        private const int IssueTypeLogistics = 1;

        // Helper Methods: Queries

        /// <summary>
        ///     Obtains the dataset containing data grouped by vendor number from the DalreTec database.
        /// </summary>
        /// <param name="connector">The <see cref="Zentevik.Connector.Connector"/> object referencing the database.</param>
        /// <param name="criteria">The <see cref="EvaluationField"/> value specifying what to evaluate the vendors on.</param>
        /// <param name="vendorNo">The <see cref="string"/> value specifying what vendor to filter for.</param>
        /// <param name="dateFrom">The <see cref="DateTime"/> value specifying the start date.</param>
        /// <param name="dateTo">The <see cref="DateTime"/> value specifying the end date.</param>
        /// <param name="customerId">The <see cref="uint"/> value specifying the customer company synchronizing the calculation.</param>
        /// <returns>The <see cref="DataTable"/> object containing the aggregated data.</returns>
        public static DataTable GetEvaluationSet(Zentevik.Connector.Connector connector, EvaluationField criteria, string vendorNo, DateTime dateFrom, DateTime dateTo, uint customerId)
        {
            // An empty vendor number becomes "%", so the LIKE filter in Q matches every supplier.
            string Vendor = vendorNo == "" ? "%" : vendorNo;
            // BETWEEN is inclusive at both ends, so issues dated exactly dateFrom or dateTo are
            // counted.
            string DateInterval = "BETWEEN " + Zentevik.Connector.Connector.VarToSql(dateFrom) + " AND " + Zentevik.Connector.Connector.VarToSql(dateTo);
            string IssueDateWhere = "issues.date " + DateInterval;
            // Correlated subquery: an issue qualifies only if at least one of its linked programs
            // belongs to customerId.
            string DetailCustomerWhere =
                "((SELECT COUNT(*) FROM issue_programs " +
                    "INNER JOIN programs ON issue_programs.program_no = programs.no " +
                    "WHERE (issue_programs.issue_no = issues.no) AND (programs.corporation_id = " + Zentevik.Connector.Connector.VarToSql(customerId) + ")) > 0)";

            string sql;

            switch (criteria)
            {
                case EvaluationField.ecDetected:
                case EvaluationField.ecRejected:
                    // Detected and rejected use the same query and differ only in which
                    // issue_parts column is summed.
                    string DetectColumn = criteria == EvaluationField.ecDetected ? "detected" : "rejected";
                    sql = Q("SUM(issue_parts." + DetectColumn + ") AS X", "LEFT JOIN issues ON rating_details.supplier_no = issues.company_no LEFT JOIN issue_parts ON issues.no = issue_parts.issue_no ", "(issues.status BETWEEN 1 AND 2) AND (issues.type < 2) AND (" + IssueDateWhere + ") AND " + DetailCustomerWhere);
                    break;
                case EvaluationField.ecReported:
                    sql = Q("SUM(issues.reported) AS X", "LEFT JOIN issues ON rating_details.supplier_no = issues.company_no ", "(issues.status BETWEEN 1 AND 2) AND (issues.type = " + Zentevik.Connector.Connector.VarToSql(IssueTypeSupplier) + ") AND (" + IssueDateWhere + ") AND " + DetailCustomerWhere);
                    break;
                case EvaluationField.ecSMRs:
                    // COUNT(DISTINCT) counts each qualifying issue once per supplier.
                    sql = Q("COUNT(DISTINCT issues.no) AS X", "LEFT JOIN issues ON rating_details.supplier_no = issues.company_no ", "(issues.status BETWEEN 1 AND 2) AND (issues.type = " + Zentevik.Connector.Connector.VarToSql(IssueTypeSupplier) + ") AND (" + IssueDateWhere + ") AND " + DetailCustomerWhere);
                    break;
                case EvaluationField.ecDMRs:
                    sql = Q("COUNT(DISTINCT issues.no) AS X", "LEFT JOIN issues ON rating_details.supplier_no = issues.company_no ", "(issues.status BETWEEN 1 AND 2) AND (issues.type = " + Zentevik.Connector.Connector.VarToSql(IssueTypeLogistics) + ") AND (" + IssueDateWhere + ") AND " + DetailCustomerWhere);
                    break;
                case EvaluationField.ecMiss8Ds:
                    // Counts a miss when a step was due by dateTo but was not completed by then.
                    // For example, with D4 expected Mar 1, completed Apr 2, and dateTo Mar 31, the
                    // issue counts. The "%s" markers are turned into "{0}", so both take dateTo.
                    // This case has no issue-date filter.
                    string D4Miss = String.Format("(disciplines.D4_expected <= %s) AND ((disciplines.D4_completed IS NULL) OR (disciplines.D4_completed > %s))".Replace("%s", "{0}"), Zentevik.Connector.Connector.VarToSql(dateTo), Zentevik.Connector.Connector.VarToSql(dateTo));
                    string D8Miss = String.Format("(disciplines.D8_expected <= %s) AND ((disciplines.D8_completed IS NULL) OR (disciplines.D8_completed > %s))".Replace("%s", "{0}"), Zentevik.Connector.Connector.VarToSql(dateTo), Zentevik.Connector.Connector.VarToSql(dateTo));
                    // DISTINCT keeps an issue that misses both D4 and D8, or that has several
                    // disciplines rows, from being counted more than once.
                    sql = Q("COUNT(DISTINCT issues.no) AS X", "LEFT JOIN issues ON rating_details.supplier_no = issues.company_no LEFT JOIN disciplines ON issues.no = disciplines.issue_no ", "(issues.status BETWEEN 1 AND 2) AND (issues.type < 2) AND ((" + D4Miss + ") OR (" + D8Miss + ")) AND " + DetailCustomerWhere);
                    break;
                case EvaluationField.ecDel8Ds:
                    // Late delivery means the due date falls in the interval and completion came
                    // after it or has not happened; for example, expected Mar 10 and completed Mar
                    // 12 counts.
                    string D4Del = String.Format("(disciplines.D4_expected BETWEEN {0} AND {1}) AND ((disciplines.D4_completed IS NULL) OR (disciplines.D4_completed > disciplines.D4_expected))", Zentevik.Connector.Connector.VarToSql(dateFrom), Zentevik.Connector.Connector.VarToSql(dateTo));
                    string D8Del = String.Format("(disciplines.D8_expected BETWEEN {0} AND {1}) AND ((disciplines.D8_completed IS NULL) OR (disciplines.D8_completed > disciplines.D8_expected))", Zentevik.Connector.Connector.VarToSql(dateFrom), Zentevik.Connector.Connector.VarToSql(dateTo));
                    sql = Q("COUNT(DISTINCT issues.no) AS X", "LEFT JOIN issues ON rating_details.supplier_no = issues.company_no LEFT JOIN disciplines ON issues.no = disciplines.issue_no ", "(issues.status BETWEEN 1 AND 2) AND (issues.type < 2) AND ((" + D4Del + ") OR (" + D8Del + ")) AND " + DetailCustomerWhere);
                    break;
                case EvaluationField.ec8Dperf:
                    // Averages over disciplines whose D8 was completed in the interval; a
                    // performance of 0 is excluded so unrated rows don't pull the average down.
                    sql = Q("AVG(disciplines.performance) AS X", "LEFT JOIN issues ON rating_details.supplier_no = issues.company_no LEFT JOIN disciplines ON issues.no = disciplines.issue_no ", "(issues.status BETWEEN 1 AND 2) AND (issues.type < 2) AND (disciplines.D8_completed BETWEEN " + Zentevik.Connector.Connector.VarToSql(dateFrom) + " AND " + Zentevik.Connector.Connector.VarToSql(dateTo) + ") AND (disciplines.performance > 0) AND " + DetailCustomerWhere);
                    break;
                case EvaluationField.ecHours:
                    // The discipline condition sits in a subquery rather than a join, so each
                    // issue's hours enter the average once even when it has several matching
                    // disciplines rows.
                    sql = Q("AVG(issues.hours_sorted) AS X", "LEFT JOIN issues ON rating_details.supplier_no = issues.company_no ", "(issues.status BETWEEN 1 AND 2) AND (issues.type < 2) AND ((SELECT COUNT(*) FROM disciplines WHERE (disciplines.issue_no = issues.no) AND (disciplines.D8_completed BETWEEN " + Zentevik.Connector.Connector.VarToSql(dateFrom) + " AND " + Zentevik.Connector.Connector.VarToSql(dateTo) + ") AND (disciplines.performance > 0)) > 0) AND " + DetailCustomerWhere);
                    break;
                default:
                    return new DataTable();
            }

            return connector.OpenQuery(sql);

            // Helper Methods

            string Q(string select, string joins, string extraWhere, string groupBy = "")
            {
                // ratings.date_from must equal dateFrom exactly, so only a rating whose period
                // starts on that date contributes. The groupBy argument is appended after
                // supplier_no and is empty by default.
                return "SELECT rating_details.supplier_no, " + select + " FROM rating_details " +
                    "INNER JOIN ratings ON rating_details.rating_id = ratings.id " + joins +
                    "WHERE (rating_details.supplier_no LIKE " + Zentevik.Connector.Connector.VarToSql(Vendor)
                    + ") AND (ratings.date_from = " + Zentevik.Connector.Connector.VarToSql(dateFrom)
                    + ") AND (ratings.corporation_id = " + Zentevik.Connector.Connector.VarToSql(customerId)
                    + ") AND " + extraWhere + " GROUP BY rating_details.supplier_no" + groupBy + ";";
            }
        }
    }
}
