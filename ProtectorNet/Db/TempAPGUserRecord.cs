/*
 * Ties an APGId and a UserId to one Visitor.Visit through VisitId. The visit fields carry
 * Bindable(false), which keeps them out of data binding.
 */
using System.ComponentModel.DataAnnotations.Schema;
using System.Runtime.Serialization;

namespace ProtectorNet.Db
{
    [DataContract]
    public class TempAPGUserRecord
    {
        [DataMember]
        public int APGId { get; set; }
        [DataMember]
        public int UserId { get; set; }

        [ForeignKey(nameof(Visit)), System.ComponentModel.Bindable(false), DataMember]
        public int VisitId { get; set; }
        [System.ComponentModel.Bindable(false), DataMember]
        public Visitor.Visit Visit { get; set; }
    }
}
