/*
 * Holds one issue's summary fields; each string field defaults to empty and each numeric field to
 * zero.
 */
using System;
using DalreTec.Base;

namespace DalreTec.Issues
{
    public sealed class IssueData
    {
        public string Id = "";

        public string ReferenceNo = "";

        public string Action = "";

        public string Title = "";

        public string Champion = "";

        public int ActionStatus = 0;

        public string CompanyName = "";

        public uint ImageId = 0;

        public DataStatus State;

        public DateTime IssueDate;
    }
}
