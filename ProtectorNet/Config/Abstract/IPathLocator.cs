/*
 * Describes where installed components, settings files, logs, uploads, snapshots and certificates
 * live on disk, as read-only path properties. An implementation supplies the actual locations.
 */
using System;

namespace ProtectorNet.Config.Abstract
{
    /// <summary>
    /// Categories of uploaded files; GetUploadPath takes one of these to choose a folder.
    /// </summary>
    public enum UploadType
    {
        UserProfilePicture,
        Map,
        NotificationSound,
        NotificationImage,
        Snapshot,
        CardTemplate,
        HcKeys,
        ReferenceHcKeys
    }

    public interface IPathLocator
    {
        string InstallPath { get; }
        string WebServerPath { get; }
        string WebServerAppSettingsPath { get; }
        string WebServerLogPath { get; }
        string WWWRootPath { get; }
        string SystemManagerPath { get; }
        string SchlageServerPath { get; }
        string SchlageServerAppSettingsPath { get; }
        string SystemManagerAppSettingsPath { get; }
        string ConfigPath { get; }
        string SysManagerConfigPath { get; }
        string SysManagerLogPath { get; }
        string UploadPath { get; }
        string CertificatePath { get; }
        string CACertificatePath { get; }
        string RENBELIXServicePath { get; }
        string RENBELIXServerAppSettingsPath { get; }
        string SnapshotsPath { get; }
        string HcKeyEmailAssetPath { get; }
        string PDFAssetPath { get; }
        string CameraSnapshotsPath { get; }
        string RecordingServerPath { get; }
        /// <summary>
        /// Tenant is nullable, so a caller can ask for an upload path with no tenant.
        /// </summary>
        string GetUploadPath(Guid? tenant, UploadType type);
    }
}
