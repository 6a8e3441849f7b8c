/*
 * Records which panel action a user triggers at a reader, along with a ReaderSpecialActionCode,
 * and finds its partition through the reader's parent panel. AffectsChanges always reports
 * AffectsNothing.
 */
using ProtectorNet.PanelChangeTracker;
using ProtectorNet.Controllers.Gen1.Abstract;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading.Tasks;

namespace ProtectorNet.Db
{
    [DataContract]
    public class UserReaderPanelAction:IAffectPanelChanges,IBelongToAPartitionIndirectly
    {
        [Key]
        [DataMember]
        public int Id { get; set; }


        [IgnoreDataMember]
        [JsonIgnore]
        public User User { get; set; }
        [ForeignKey("User")]
        [DataMember]
        public int UserId { get; set; }


        [IgnoreDataMember]
        [JsonIgnore]
        public Reader Reader { get; set; }
        [ForeignKey("Reader")]
        [DataMember]
        public int ReaderId { get; set; }


        /// <summary>
        /// Unlike User and Reader, the PanelAction object itself is serialized along with its id.
        /// </summary>
        [DataMember]
        public PanelAction PanelAction { get; set; }
        [ForeignKey("PanelAction")]
        [DataMember]
        public int PanelActionId { get; set; }

        [DataMember]
        public ReaderSpecialActionCode POEAction { get; set; }

        public PanelChangeAffectsMethod AffectsChanges => PanelChangeAffectsMethod.AffectsNothing;

        /// <summary>
        /// Queries the reader by ReaderId and projects its ParentPanel's PartitionId inside the
        /// database, and returns 0 when no reader has that id.
        /// </summary>
        public async Task<int> GetPartitionId(MainDatabaseContext dbContext)
        {
            return await dbContext.Readers.Where(a => a.Id == ReaderId).Select(a => a.ParentPanel.PartitionId).
                FirstOrDefaultAsync();
        }
    }
}
