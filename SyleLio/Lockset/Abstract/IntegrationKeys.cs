/*
 * Holds the provider key constants used as integration names.
 */
namespace ProtectorNet.Lockset.Abstract;

/// <summary>
/// Sabit IntegrationKey/provider kimliklerini barındıran yardımcı sabitler (constants).
/// </summary>
public static class IntegrationKeys
{
    public const string Dorma = "Dorma";
}
