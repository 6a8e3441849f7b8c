using Newtonsoft.Json;

namespace ProtectorNet.Backups.Backup
{
    /// <summary>
    /// this allows Version to be mapped to the system version format since .NET Core changed it
    /// </summary>
    public class VersionConverter : JsonConverter<Version>
    {
        public override void WriteJson(JsonWriter writer, Version? value, JsonSerializer serializer)
        {
            
        }

        public override Version? ReadJson(JsonReader reader, Type objectType, Version? existingValue, bool hasExistingValue, JsonSerializer serializer)
        {            
            if (reader.Value != null && reader.Value.ToString()!.Contains("."))
            {
                return new Version(reader.Value.ToString()!);
            }
            else
            {
                // All four keys must be present; a missing one throws KeyNotFoundException.
                var dic = serializer.Deserialize<Dictionary<string, int>>(reader);
                return new Version(dic["Major"], dic["Minor"], dic["Build"], dic["Revision"]);
            }
            
                    
        }

        /// <summary>
        /// False, so Newtonsoft writes Version its default way and never calls WriteJson.
        /// </summary>
        public override bool CanWrite => false;

    }
}
