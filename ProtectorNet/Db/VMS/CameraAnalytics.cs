/*
 * Holds a camera's analytics configuration, including a cell-motion detector with grid geometry
 * and ONVIF cell-motion rules, and links it to its camera and profiles. Update merges a freshly
 * read configuration into this stored entity in place instead of replacing it, so existing child
 * objects and rules keep their identities and keys while their values are overwritten. Scalar
 * settings are data-contract members, while the camera and profile navigations are left out of
 * serialization.
 */
namespace ProtectorNet.Db.VMS
{
    using ProtectorNet.CommonActors;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.Serialization;

    [DataContract]
    public class CameraAnalytics : IActor
    {
        [DataMember]
        public int Id { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string Token { get; set; }

        [DataMember]
        public DateTime CreatedOn { get; set; }

        [DataMember]
        public DateTime LastUpdated { get; set; }

        [DataMember]
        public CameraCellMotionDetector CellMotion { get; set; }

        [DataMember]
        public string SupportedModules { get; set; }

        [DataMember]
        public int CameraId { get; set; }

        [IgnoreDataMember]
        public virtual LocalCamera Camera { get; set; }

        [IgnoreDataMember]
        public virtual List<CameraProfile> Profiles { get; set; }

        /// <summary>
        /// Copies Name, SupportedModules and LastUpdated unconditionally, while Id, Token,
        /// CreatedOn and CameraId keep their stored values. A null CellMotion, Info or Rules in the
        /// input leaves the stored part untouched rather than clearing it.
        /// </summary>
        public void Update(CameraAnalytics analyticCfg)
        {
            this.Name = analyticCfg.Name;
            this.SupportedModules = analyticCfg.SupportedModules;
            this.LastUpdated = analyticCfg.LastUpdated;

            if (analyticCfg.CellMotion != null)
            {
                if (this.CellMotion == null)
                    this.CellMotion = new CameraCellMotionDetector();

                this.CellMotion.Sensitivity = analyticCfg.CellMotion.Sensitivity;

                if (analyticCfg.CellMotion.Info != null)
                {
                    if (this.CellMotion.Info == null)
                        this.CellMotion.Info = new CameraCellMotionDetectorInfo();

                    this.CellMotion.Info.Columns = analyticCfg.CellMotion.Info.Columns;
                    this.CellMotion.Info.Rows = analyticCfg.CellMotion.Info.Rows;
                    this.CellMotion.Info.XScale = analyticCfg.CellMotion.Info.XScale;
                    this.CellMotion.Info.YScale = analyticCfg.CellMotion.Info.YScale;
                    this.CellMotion.Info.XTranslate = analyticCfg.CellMotion.Info.XTranslate;
                    this.CellMotion.Info.YTranslate = analyticCfg.CellMotion.Info.YTranslate;
                }

                if (analyticCfg.CellMotion.Rules != null)
                {
                    if (this.CellMotion.Rules == null)
                        this.CellMotion.Rules = new List<ONVIFCellMotionRule>();

                    foreach (var ruleCfg in analyticCfg.CellMotion.Rules)
                    {
                        // Rules are matched by Name only, so two incoming rules with the same name
                        // both update the same stored rule, and stored rules absent from the input
                        // are kept.
                        var rule = this.CellMotion.Rules.FirstOrDefault(e => e.Name == ruleCfg.Name);

                        if (rule != null)
                        {
                            rule.MinCount = ruleCfg.MinCount;
                            rule.ActiveCells = ruleCfg.ActiveCells;

                            rule.AlarmOnDelay = ruleCfg.AlarmOnDelay;
                            rule.AlarmOffDelay = ruleCfg.AlarmOffDelay;
                            rule.ActiveCells = ruleCfg.ActiveCells;
                        }
                        else
                        {
                            // An unmatched rule is adopted as-is: the incoming object itself is
                            // added, with its back-reference pointed at this entity so it links to
                            // the stored analytics.
                            ruleCfg.Analytics = this;

                            this.CellMotion.Rules.Add(ruleCfg);
                        }
                    }
                }
            }
        }
    }
}
