/*
 * Collects device health summaries for a paged response and keeps a tally of Healthy, Warning and
 * Critical counts. AddSummary stamps the name and sorts each summary into a counter and the result
 * list by its status. AddOffline builds a Warning summary for an entity that is not connected and
 * passes it through AddSummary, so both paths tally the same way.
 */
using ProtectorNet.Health.Abstract;
using ProtectorNet.StatusManager.Abstract;
using ProtectorNet.WebAPI.Common.DTOs;

namespace ProtectorNet.WebAPI.Controllers.HealthService
{
    public class DevicesHealthResult : GenericPagedResponse<EntityHealthSummary>
    {
        public int Healthy { get; set; }
        public int Warning { get; set; }
        public int Critical { get; set; }

        public void AddSummary(EntityHealthSummary summary, string name)
        {
            summary.Name = name;
            // Warning and Critical summaries raise their counter and join Results; a status not
            // named in these cases joins Results without changing any counter.
            switch (summary.Health)
            {
                case HealthStatus.Unknown:
                    Healthy++;
                    break;
                case HealthStatus.Warning:
                    Warning++;
                    Results.Add(summary);
                    break;
                case HealthStatus.Critical:
                    Critical++;
                    Results.Add(summary);
                    break;
                default:
                    Results.Add(summary);
                    break;
            }
        }

        /// <summary>
        /// The summary has one Connection issue with value Offline and a message built from the
        /// category name, for example "Camera is offline" if the category value prints as Camera;
        /// FirstReported is the current UTC time.
        /// </summary>
        public void AddOffline(StatusEntityCategory category, int entityId, string statusId, string name)
        {
            var summary = new EntityHealthSummary()
            {
                Category = category,
                EntityId = entityId,
                StatusId = statusId,
                FirstReported = DateTime.UtcNow,
                Health = HealthStatus.Warning,
                Issues = new List<EntityHealthIssue>() {
                    new EntityHealthIssue()
                    {
                        Prop = "Connection",
                        Value = "Offline",
                        Status = HealthStatus.Warning,
                        Message = $"{category} is offline"
                    }
                }
            };
            // Routing through AddSummary sets the name, raises Warning by one and adds the entry
            // to Results.
            AddSummary(summary, name);
        }
    }
}
