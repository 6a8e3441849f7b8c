/*
 * One firmware file as FirmwareStore read it: its full path, its bytes, the file's write time and
 * the SHA-256 of the bytes. IsCurrent tells whether the file on disk is still the one read.
 */
using System;
using System.IO;
using System.Security.Cryptography;

namespace ProtectorNet.Controllers.Gen1.Firmware;

/// <summary>
/// An immutable firmware image held in the FirmwareStore cache.
/// </summary>
public sealed class FirmwareImage
{
    public string FullPath { get; }
    public byte[] Data { get; }
    public DateTime LastWriteTimeUtc { get; }
    public string Sha256 { get; }

    public FirmwareImage(string fullPath, byte[] data, DateTime lastWriteTimeUtc)
    {
        FullPath = fullPath;
        Data = data;
        LastWriteTimeUtc = lastWriteTimeUtc;
        Sha256 = Convert.ToHexString(SHA256.HashData(data));
    }

    /// <summary>
    /// The file still exists with the same length and write time as when it was read.
    /// </summary>
    public bool IsCurrent(FileInfo file) => file.Exists && file.Length == Data.Length && file.LastWriteTimeUtc == LastWriteTimeUtc;
}
