/*
 * Request and response bodies for the Valerus PTZ preset commands Create, GoToPreset, SetPreset
 * and RemovePreset, with PTZSetPresetRequest serving both SetPreset and RemovePreset; the caller
 * names a preset on creation, and after that the preset is addressed by the token Valerus returns.
 */
namespace ProtectorNet.Cameras.Valerus.DTOs
{
    public class PTZCreatePresetRequest
    {
        public string PresetName { get; set; }
    }

    public class PTZCreatePresetResponse
    {
        public string PresetToken { get; set; }
    }

    public class PTZGoToPreset
    {
        public string PresetToken { get; set; }
        public ValerusPTZPriority Priority { get; set; }
    }
    
    public class ValerusPTZPriority
    {
        public int PriorityLevel { get; set; }
        public string UserName { get; set; }
    }

    public class PTZSetPresetRequest
    {
        public string PresetName { get; set; }
        public string PresetToken { get; set; }
    }

    public class PTZSetPresetResponse
    {
        public string PresetToken { get; set; }
    }
}
