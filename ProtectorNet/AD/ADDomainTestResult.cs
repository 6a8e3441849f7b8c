/*
 * Reports whether a domain test passed, a message, and which server was used.
 */
namespace ProtectorNet.AD
{
    public class ADDomainTestResult
    {
        public bool Success { get; set; }
        public string Message { get; set; }
        public string ServerUsed { get; set; }
    }
}
