namespace ProtectorNet.WebAPI.Common
{
    /// <summary>
    /// Has no members.
    /// </summary>
    internal class ValidationExtensions
    {
    }
}
