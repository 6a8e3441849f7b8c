/*
 * Holds health history results. Each HealthHistory is one issue, keyed by IssueId, with its type,
 * overall status and a list of HealthRecord readings, each carrying its own status, value and
 * message. The CSV and PDF row types put a type and status beside a message and value on one flat
 * line.
 */
using ProtectorNet.Health.Abstract;
using System;
using System.Collections.Generic;

namespace ProtectorNet.Reports
{
    public class HealthHistory
    {
        public Guid IssueId { get; set; }
        public DateTime Date { get; set; }
        public HealthIssueType Type { get; set; }
        public HealthStatus Status { get; set; }
        /// <summary>
        /// Null unless set; no initializer creates the list.
        /// </summary>
        public List<HealthRecord> Records { get; set; }
    }

    public class HealthRecord
    {
        public int Id { get; set; }
        public DateTime OccurredOn { get; set; }
        public HealthStatus Status { get; set; }
        public string Value { get; set; }
        public string Message { get; set; }
    }

    /// <summary>
    /// Row used to generate csv file for Health History Report
    /// </summary>
    public class HealthHistoryCSV
    {
        public DateTime Date { get; set; }
        public HealthIssueType Type { get; set; }
        public HealthStatus Status { get; set; }
        public string Message { get; set; }
        public string Value { get; set; }
    }

    /// <summary>
    /// Row used to generate PDF file for Health History Report
    /// </summary>
    public class HealthHistoryPDF
    {
        public DateTime Date { get; set; }
        public HealthIssueType Type { get; set; }
        public HealthStatus Status { get; set; }
        public string Message { get; set; }
        public string Value { get; set; }
    }
}
