/*
 * Stores a panel, identified by a MAC address, that belongs to one deployment and can be
 * soft-deleted.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;

namespace ProtectorNet.Cloud.Abstract.ObsidianModels
{
    public class Panel
    {
        public virtual int Id { get; set; }

        public string MacAddress { get; private set; }

        public int DeploymentId { get; private set; }
        public Deployment Deployment { get; set; }

        public DateTime CreatedOn { get; set; }

        public DateTime? DeletedOn { get; set; }

        /// <summary>
        /// True exactly when DeletedOn is set. DeploymentId is a non-nullable int, so every panel
        /// must reference a deployment.
        /// </summary>
        public bool Deleted => DeletedOn.HasValue;

        public string PanelType { get; set; }
    }
}
