/*
 * Lists where a report's output can go: on screen, as PDF, or as CSV.
 */
namespace ProtectorNet
{
    public enum ReportOutputTo {
        Screen,
        PDF,
        CSV
    }
}
