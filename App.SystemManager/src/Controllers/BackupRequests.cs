/*
 * Defines the request and response shapes for the backup endpoints and the FluentValidation rules
 * for the two request types that carry user input. The settings validator applies rules only when
 * a condition holds. An encrypted backup needs a passphrase. A daily or weekly schedule needs a
 * time, and a weekly one also needs a day. The file-list response wraps backup file descriptions,
 * which expose their timestamp as a formatted string.
 */
namespace App.SystemManager.Controllers
{
  using System;
  using System.Collections.Generic;
  using System.Linq;
  using FluentValidation;
  using Microsoft.AspNetCore.Mvc;
  using Microsoft.Extensions.Logging;
  using Microsoft.Extensions.Options;
  using ProtectorNet.Utilities;
  using ProtectorNet.Config.Abstract;
  using ProtectorNet.Backups.Backup;
  using App.SystemManager.Helpers;
  using System.Runtime.Serialization;
  using Microsoft.AspNetCore.Authorization;
  using System.IO;
  using Microsoft.AspNetCore.Http;
  using Microsoft.AspNetCore.StaticFiles;

  public class UpdateBackupSettingsValidator : AbstractValidator<UpdateBackupSettings>
  {
    public UpdateBackupSettingsValidator()
    {
      // The passphrase is checked only when EncryptBackup is true. It must then be non-empty and 6
      // to 12 characters long, so a 5- or 13-character passphrase fails.
      When(a => a.EncryptBackup, ()=>
      {
        RuleFor(a => a.EncryptedBackupParaphrase).NotEmpty().Length(6, 12);
      });

      // Each When block adds its rules only for the matching interval, so other interval values
      // skip both checks.
      When(a => a.BackupInterval == BackupIntervalMode.Daily, () =>
       {
         RuleFor(a => a.SelectedTime).NotEmpty();
       });
      When(a => a.BackupInterval == BackupIntervalMode.Weekly, () =>
       {
         RuleFor(a => a.SelectedTime).NotEmpty();
         RuleFor(a => a.WeeklyDayOfWeek).NotEmpty();
       });
    }
  }

  public class UpdateBackupSettingsResponse
  {
    public UpdateBackupSettingsResponse() { }
  }

  public class RunBackupResponse
  {
    public RunBackupResponse() { }
  }

  public class QueryBackupDriveResponse
  {
    public bool Exists { get; set; }
    public string Path { get; set; }

    public QueryBackupDriveResponse() { }

  }

  /// <summary>
  /// Only the members marked [DataMember] take part under data-contract serialization. DateRaw has
  /// no mark, so the formatted Date string is written and the raw DateTime is not.
  /// </summary>
  [DataContract]
  public class BackupFileDesription
  {
    [DataMember]
    public string Name { get; set; }
    
    /// <summary>
    /// hh with tt gives 12-hour time plus an AM/PM marker, so an afternoon backup shows 02 rather
    /// than 14 in the hour position.
    /// </summary>
    [DataMember]
    public string Date { get { return DateRaw.ToString("yyyy-MM-dd hh:mm:ss tt"); } }
    public DateTime DateRaw { get; set; }
    
    [DataMember]
    public string Path { get; set; }
    
    [DataMember]
    public long Size { get; set; }

    public BackupFileDesription() { }
  }

  public class AvailableBackupFiles
  {
    public Guid? TenantId { get; set; }

    public AvailableBackupFiles() { }
  }

  public class AvailableBackupFilesResponse
  {
    public BackupFileDesription[] Files { get; set; }

    /// <summary>
    /// The sequence is copied into an array here, so any ordering in the caller's query is fixed at
    /// construction.
    /// </summary>
    public AvailableBackupFilesResponse(IEnumerable<BackupFileDesription> files)
    {
      Files = files.ToArray();
    }

    public AvailableBackupFilesResponse()
    {
      // The parameterless constructor sets an empty array, so Files is not null when either
      // constructor is used.
      Files = new BackupFileDesription[] { };
    }
    
  }

  public class RestoreDBFromLocalFile
  {
    public string FileName { get; set; }
    public string Password { get; set; }

    public RestoreDBFromLocalFile() { }
  }

  public class RestoreDBFromLocalFileValidator : AbstractValidator<RestoreDBFromLocalFile>
  {
    public RestoreDBFromLocalFileValidator()
    {
      RuleFor(a => a.FileName).NotEmpty();
    }
  }

  public class RestoreDBFromLocalFileResponse
  {
  }

  public class RestoreDBFromRemoteFile
  {
    public string Password { get; set; }
  }

  public class RestoreDBFromRemoteFileResponse
  {
  }
}
