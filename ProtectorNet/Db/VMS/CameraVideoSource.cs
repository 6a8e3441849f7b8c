/*
 * Stores a camera video source: its capture properties (frame rate, resolution, options string)
 * and its imaging settings. These include brightness, contrast, backlight compensation, IR-cut
 * filter, wide dynamic range, white balance, and nested exposure and focus groups. The source
 * links to its camera and the profiles that use it, and those navigations are kept out of JSON and
 * data-contract output. Update merges a newly read source into this stored one, overwriting scalar
 * settings and filling the nested groups field by field.
 */
namespace ProtectorNet.Db.VMS
{
    using ProtectorNet.CommonActors;
    using ProtectorNet.ModelBinder;
    using Newtonsoft.Json;
    using System;
    using System.Collections.Generic;
    using System.Runtime.Serialization;

    [DataContract]
    public class CameraVideoSource : IActor
    {
        [DataMember]
        public int Id { get; set; }

        [DataMember]
        [SupportsModelBinding]
        public string Name { get; set; }

        [DataMember]
        public string Token { get; set; }

        [DataMember]
        public float Framerate { get; set; }

        [DataMember]
        public int ResolutionWidth { get; set; }

        [DataMember]
        public int ResolutionHeight { get; set; }

        [DataMember]
        public string VideoSourceOptions { get; set; }

        [DataMember]
        public DateTime CreatedOn { get; set; }

        [DataMember]
        public DateTime LastUpdated { get; set; }

        [DataMember]
        [JsonIgnore]
        public int CameraId { get; set; }

        [IgnoreDataMember]
        [JsonIgnore]
        public virtual LocalCamera Camera { get; set; }

        [IgnoreDataMember]
        [JsonIgnore]
        public virtual List<CameraProfile> Profiles { get; set; }

        /// <summary>
        /// Exposure and Focus are plain nested objects without keys. Each is a data-contract member
        /// and is marked for model binding both as a whole group and field by field.
        /// </summary>
        [DataMember]
        [SupportsModelBinding]
        public CameraVideoExposureOptions Exposure { get; set; }

        [DataMember]
        [SupportsModelBinding]
        public CameraVideoFocusOptions Focus { get; set; }

        [DataMember]
        [SupportsModelBinding]
        public float Brightness { get; set; }

        [DataMember]
        [SupportsModelBinding]
        public float Sharpness { get; set; }

        [DataMember]
        [SupportsModelBinding]
        public float Contrast { get; set; }

        [DataMember]
        [SupportsModelBinding]
        public float ColorSaturation { get; set; }

        /// <summary>
        /// Each mode flag and its level are independent fields. Update copies both, so a level is
        /// retained while its mode is off.
        /// </summary>
        [DataMember]
        [SupportsModelBinding]
        public bool BacklightCompensationMode { get; set; }

        [DataMember]
        [SupportsModelBinding]
        public float BacklightCompensationLevel { get; set; }

        /// <summary>
        /// IrCutFilter and WhiteBalanceMode are free strings copied verbatim, and no set of allowed
        /// values is checked here.
        /// </summary>
        [DataMember]
        [SupportsModelBinding]
        public string IrCutFilter { get; set; }

        [DataMember]
        [SupportsModelBinding]
        public bool WideDynamicRangeMode { get; set; }

        [DataMember]
        [SupportsModelBinding]
        public float WideDynamicRangeLevel { get; set; }

        [DataMember]
        [SupportsModelBinding]
        public string WhiteBalanceMode { get; set; }

        [DataMember]
        [SupportsModelBinding]
        public float WhiteBalanceCrGain { get; set; }

        [DataMember]
        [SupportsModelBinding]
        public float WhiteBalanceCbGain { get; set; }

        /// <summary>
        /// All scalar capture and imaging values are copied unconditionally, so a zero or null in
        /// videoSource overwrites the stored value. Name, Token, CreatedOn, LastUpdated and
        /// CameraId are not touched.
        /// </summary>
        public void Update(CameraVideoSource videoSource)
        {
            this.Framerate = videoSource.Framerate;
            this.ResolutionWidth = videoSource.ResolutionWidth;
            this.ResolutionHeight = videoSource.ResolutionHeight;
            this.VideoSourceOptions = videoSource.VideoSourceOptions;

            this.Brightness = videoSource.Brightness;
            this.Sharpness = videoSource.Sharpness;
            this.Contrast = videoSource.Contrast;
            this.ColorSaturation = videoSource.ColorSaturation;
            this.BacklightCompensationMode = videoSource.BacklightCompensationMode;
            this.BacklightCompensationLevel = videoSource.BacklightCompensationLevel;

            this.IrCutFilter = videoSource.IrCutFilter;

            this.WideDynamicRangeMode = videoSource.WideDynamicRangeMode;
            this.WideDynamicRangeLevel = videoSource.WideDynamicRangeLevel;

            this.WhiteBalanceMode = videoSource.WhiteBalanceMode;
            this.WhiteBalanceCbGain = videoSource.WhiteBalanceCbGain;
            this.WhiteBalanceCrGain = videoSource.WhiteBalanceCrGain;

            // A null Exposure in the input keeps the stored exposure group. A non-null one
            // overwrites all eleven fields, creating the group first if this source had none.
            if (videoSource.Exposure != null)
            {
                if (this.Exposure == null)
                    this.Exposure = new CameraVideoExposureOptions();

                // Fields are copied into the existing object instead of assigning
                // videoSource.Exposure, so the stored group is not shared with the input.
                this.Exposure.Mode = videoSource.Exposure.Mode;
                this.Exposure.Priority = videoSource.Exposure.Priority;

                this.Exposure.MinExposureTime = videoSource.Exposure.MinExposureTime;
                this.Exposure.MaxExposureTime = videoSource.Exposure.MaxExposureTime;

                this.Exposure.MinGain = videoSource.Exposure.MinGain;
                this.Exposure.MaxGain = videoSource.Exposure.MaxGain;

                this.Exposure.MinIris = videoSource.Exposure.MinIris;
                this.Exposure.MaxIris = videoSource.Exposure.MaxIris;

                this.Exposure.ExposureTime = videoSource.Exposure.ExposureTime;
                this.Exposure.Gain = videoSource.Exposure.Gain;
                this.Exposure.Iris = videoSource.Exposure.Iris;
            }

            // Focus follows the same rule: it is skipped when null in the input, and otherwise
            // created if missing and its four fields overwritten.
            if (videoSource.Focus != null)
            {
                if (this.Focus == null)
                    this.Focus = new CameraVideoFocusOptions();

                this.Focus.AutoFocusMode = videoSource.Focus.AutoFocusMode;
                this.Focus.DefaultSpeed = videoSource.Focus.DefaultSpeed;
                this.Focus.NearLimit = videoSource.Focus.NearLimit;
                this.Focus.FarLimit = videoSource.Focus.FarLimit;
            }
        }
    }

    /// <summary>
    /// The Min/Max pairs and the single values are independent floats. Nothing here keeps a minimum
    /// below its maximum or a single value within its range.
    /// </summary>
    public class CameraVideoExposureOptions
    {
        [SupportsModelBinding]
        public string Mode { get; set; }

        [SupportsModelBinding]
        public string Priority { get; set; }

        [SupportsModelBinding]
        public float MinExposureTime { get; set; }

        [SupportsModelBinding]
        public float MaxExposureTime { get; set; }

        [SupportsModelBinding]
        public float MinGain { get; set; }

        [SupportsModelBinding]
        public float MaxGain { get; set; }

        [SupportsModelBinding]
        public float MinIris { get; set; }

        [SupportsModelBinding]
        public float MaxIris { get; set; }

        [SupportsModelBinding]
        public float ExposureTime { get; set; }

        [SupportsModelBinding]
        public float Gain { get; set; }

        [SupportsModelBinding]
        public float Iris { get; set; }
    }

    /// <summary>
    /// Focus mode, speed and near/far limits are independent fields, and the mode is a free string.
    /// </summary>
    public class CameraVideoFocusOptions
    {
        [SupportsModelBinding]
        public string AutoFocusMode { get; set; }

        [SupportsModelBinding]
        public float DefaultSpeed { get; set; }

        [SupportsModelBinding]
        public float NearLimit { get; set; }

        [SupportsModelBinding]
        public float FarLimit { get; set; }
    }
}
