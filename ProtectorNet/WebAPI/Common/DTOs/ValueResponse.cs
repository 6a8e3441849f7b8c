namespace ProtectorNet.WebAPI.Common.DTOs
{
    /// <summary>
    /// Wraps one value under Value (a new TOTP secret, ...).
    /// </summary>
    public class ValueResponse<T>
    {
        public T Value { get; set; }

        public ValueResponse(T value)
        {
            Value = value;
        }
    }
}
