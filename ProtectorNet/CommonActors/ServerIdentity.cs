namespace ProtectorNet.CommonActors
{
    /// <summary>
    /// One identifier of this server (CPU, disk or MAC) and which kind it is; licence keys are bound to it.
    /// </summary>
    public class ServerIdentity
    {
        public ServerIdentityType Type { get; set; }
        public string Identifier { get; set; }
    }
}
