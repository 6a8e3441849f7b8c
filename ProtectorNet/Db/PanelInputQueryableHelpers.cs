using System.Linq;

namespace ProtectorNet.Db
{
    /// <summary>
    /// Panel input queries by the panel model and the input's usage.
    /// </summary>
    public static class PanelInputQueryableHelpers
    {
        /// <summary>
        /// Keeps the inputs of a panel of the first models with the first usage value, or of the second models with the
        /// second: for a monitored door's contact, a door contact (2) on a POE-IO-64 or a monitored door contact (253) on a
        /// PRS-IO-Master.
        /// </summary>
        public static IQueryable<PanelInputConfiguration> WhereInputTypeIs(this IQueryable<PanelInputConfiguration> query,
            string[] models, int inputUsageVal, string[] otherModels, int otherInputUsageVal) =>
            query.Where(a => (models.Contains(a.ParentPanel.PanelModel) && a.InputUsageVal == inputUsageVal)
                          || (otherModels.Contains(a.ParentPanel.PanelModel) && a.InputUsageVal == otherInputUsageVal));
    }
}
