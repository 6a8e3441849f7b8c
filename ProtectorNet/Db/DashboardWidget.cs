/*
 * One widget placed on a dashboard layout: its kind, its name, where it sits on the grid and how
 * big it is, and its own settings as a JSON string.
 */
using Newtonsoft.Json;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Runtime.Serialization;

namespace ProtectorNet.Db
{
    [DataContract]
    public class DashboardWidget
    {
        [Key]
        [DataMember]
        public int Id { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public DashboardWidgetType Type { get; set; }

        [DataMember]
        public int X { get; set; }

        [DataMember]
        public int Y { get; set; }

        [DataMember]
        public int Width { get; set; }

        [DataMember]
        public int Height { get; set; }

        [DataMember]
        public string Config { get; set; }

        [DataMember]
        public int LayoutId { get; set; }

        [IgnoreDataMember]
        [JsonIgnore]
        [ForeignKey(nameof(LayoutId))]
        [InverseProperty(nameof(DashboardLayout.Widgets))]
        public virtual DashboardLayout Layout { get; set; }
    }
}
