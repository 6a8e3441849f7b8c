/*
 * Declares the contract for finding the install, config, log, certificate and upload folders of
 * the servers, and an upload folder chosen by tenant and upload kind.
 */
using System;

namespace ProtectorNet.Config.Abstract
{
    /// <summary>
    /// Kinds of uploaded file; GetUploadPath takes one to pick its folder.
    /// </summary>
    public enum UploadType
    {
        UserProfilePicture = 0,
        Map = 1,
        NotificationSound = 2,
        NotificationImage = 3,
        Snapshot = 4,
        CardTemplate = 5
    }

    public interface IPathLocator
    {
        string InstallPath { get; }
        string WebServerPath { get; }
        string WebServerAppSettingsPath { get; }
        string WebServerLogPath { get; }
        string SystemManagerPath { get; }
        string SchlageServerPath { get; }
        string SystemManagerAppSettingsPath { get; }
        string ConfigPath { get; }
        string SysManagerConfigPath { get; }
        string SysManagerLogPath { get; }
        string UploadPath { get; }
        string CertificatePath { get; }
        string CACertificatePath { get; }
        string RENBELIXServicePath { get; }
        /// <summary>
        /// The tenant is nullable, so a path can be requested with no tenant.
        /// </summary>
        string GetUploadPath(Guid? tenant, UploadType type);
    }
}
