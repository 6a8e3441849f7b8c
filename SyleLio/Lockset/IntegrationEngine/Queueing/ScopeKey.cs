/*
 * Wraps a scope string. From rejects null or blank input and trims it, so " a:b " becomes "a:b".
 * The implicit conversion from string also goes through From.
 */
namespace ProtectorNet.Lockset.IntegrationEngine.Queueing;

public readonly record struct ScopeKey(string Value)
{
    public override string ToString() => Value;

    public static ScopeKey From(string value)
    {
        if (string.IsNullOrWhiteSpace(value))
            throw new ArgumentException("ScopeKey cannot be empty.", nameof(value));

        return new ScopeKey(value.Trim());
    }

    public static implicit operator string(ScopeKey k) => k.Value;
    public static implicit operator ScopeKey(string v) => From(v);
}
