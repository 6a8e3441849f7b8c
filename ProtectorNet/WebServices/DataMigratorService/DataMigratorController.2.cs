/*
 * Exports a tenant's configuration as a zip holding one data.yaml entry, imports such a zip into
 * mapped partitions, and previews one before import. Import and preview share ReadDataFileFromZip,
 * which inflates only the data.yaml entry into bytes and caps the uncompressed size. Import checks
 * the partition mapping and the upload size, strips a UTF-8 byte order mark, hands the text to
 * DataImportUtility, then reloads rules and styles for each partition the import created. Preview
 * never calls the importer; GetPartitionList scans the YAML line by line for customer name,
 * software version, generation date and partition id/name pairs.
 */
using System.ComponentModel.DataAnnotations;
using System.Text;
using Ionic.Zip;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using ProtectorNet.ACE.Server;
using ProtectorNet.AdminActivity;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.CommonActors;
using ProtectorNet.DataMigrator;
using ProtectorNet.DataMigrator.Exporter;
using ProtectorNet.DataMigrator.Importer;
using ProtectorNet.Db;
using ProtectorNet.DateHelpers;
using ProtectorNet.Lang;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.Notifications;
using ProtectorNet.NCE;
using ProtectorNet.WebAPI.Common.DTOs;
using ProtectorNet.WebServices.Common;
using WardenResource = ProtectorNet.Lang.WardenResource;

namespace ProtectorNet.WebServices.DataMigratorService
{
    /// <summary>
    /// Callers may authenticate with either the cookie scheme or the apikey scheme; each action
    /// also needs at least one of the listed permissions on some partition.
    /// </summary>
    [Authorize(AuthenticationSchemes = "Cookies,apikey")]
public class DataMigratorController : SydeRo
    {
        /// <summary>
        /// Export and import do their work through these injected services, and the rule services
        /// are used only after an import to load rules and styles into new partitions.
        /// </summary>
        private readonly DataExportUtility _exportUtility;
        private readonly DataImportUtility _importUtility;
        private readonly ITimeProvider _timeProvider;
        private readonly RuleLoader _ruleLoader;
        private readonly IRuleManager _ruleManager;
        private readonly IRuleMetadataManager _ruleMetadataManager;

        public DataMigratorController(
            IMultiTenantConfigurationManager multiTenantConfigurationManager,
            ITenantDatabaseLocator dbLocator,
            ILinkingManager linkingManager,
            DataExportUtility dataExportUtility,
            DataImportUtility dataImportUtility,
            ITimeProvider timeProvider,
            IAdminActivityFactory adminActivityFactory,
            RuleLoader ruleLoader,
            IRuleManager ruleManager,
            IRuleMetadataManager ruleMetadataManager,
            IPrivilegeCache privilegeCache)
            : base(multiTenantConfigurationManager, dbLocator, linkingManager, adminActivityFactory, privilegeCache)
        {
            _exportUtility = dataExportUtility;
            _importUtility = dataImportUtility;
            _timeProvider = timeProvider;
            _ruleLoader = ruleLoader;
            _ruleManager = ruleManager;
            _ruleMetadataManager = ruleMetadataManager;
        }

        /// <summary>
        /// The partition ids and options come from the query string, and the YAML text returned by
        /// the exporter becomes the zip's single data.yaml entry, so what is exported here is what
        /// ReadDataFileFromZip looks for on the way back in.
        /// </summary>
        [HttpGet("/api/DataMigrator/Export")]
        [RequiresAccessToAnyPartition(Permissions.View | Permissions.ViewSecurityActivity | Permissions.Add | Permissions.Change)]
        public async Task<IActionResult> ExportData([FromQuery] ExportData request, [FromQuery] int[] partitionIds)
        {
            var session = await GetAdminSession();

            //Initiate the export
            var result = await _exportUtility.ExportConfig(session.TenantId, request.Options, partitionIds);

            // The exporter reports failure with a null or empty string, and an empty archive is
            // never sent.
            if (string.IsNullOrEmpty(result))
            {
                return await ReturnValidationError(request, new System.ComponentModel.DataAnnotations.ValidationResult(Validation.DataMigratorExportError));
            }

            using var ms = new MemoryStream();
            // The zip must be saved and disposed before ToArray reads the stream, which is why the
            // using block closes ahead of the return.
            using (ZipFile file = new ZipFile(Encoding.UTF8))
            {
                file.AddEntry("data.yaml", result, Encoding.UTF8);
                file.Save(ms);
            }

            // The "s" format gives a sortable local stamp like yyyy-MM-ddTHH:mm:ss, taken from the
            // injected time provider rather than the system clock.
            return new FileContentResult(ms.ToArray(), "application/zip")
            {
                FileDownloadName = "ProtectorNET-Export-" + _timeProvider.Now().ToString("s") + ".prData"
            };
        }

        /// <summary>
        /// Each step returns a validation error at the first failure, in this order: no file, empty
        /// mapping, bad partition name, oversized upload; only then is the archive read and
        /// imported.
        /// </summary>
        [HttpPost("/api/DataMigrator/Import")]
        [RequiresAccessToAnyPartition(Permissions.View | Permissions.ViewSecurityActivity | Permissions.Add | Permissions.Change)]
        public async Task<ActionResult<ImportDataResponse>> ImportData([FromForm] ImportData request, [FromForm] Dictionary<int, string> partitionMapping, [FromForm] Dictionary<string, string> settings)
        {
            var session = await GetAdminSession();

            var zipFile = request.File;

            if (zipFile == null)
            {
                return await ReturnValidationError(request, new System.ComponentModel.DataAnnotations.ValidationResult(Validation.FileMustBeUploaded));
            }

            // Mapped partition names are rejected if they hold any of these characters, and the
            // list is echoed back joined with spaces in the error text.
            var notAllowedChars = new char[] { '?', '#', '$', '%', '^', '&', '*', '@', '!', '<', '>', '+', '=', '\\', '/', ';', '"', '~', ',' };

            //Validate partition names in each partition mapping
            if (partitionMapping.Count == 0)
            {
                // At least one partition mapping entry is required, because the import has nowhere
                // to place partitions without one.
                return await ReturnValidationError(request, new System.ComponentModel.DataAnnotations.ValidationResult(Validation.DataMigratorPartitionRequired));
            }

            foreach (var part in partitionMapping)
            {
                //Validate partition names
                if (string.IsNullOrEmpty(part.Value))
                {
                    return await ReturnValidationError(request, new System.ComponentModel.DataAnnotations.ValidationResult(Validation.DataMigratorPartitionNameRequired));
                }

                // A name of 60 characters passes and one of 61 is rejected, and the name itself is
                // put into the message.
                if (part.Value.Length > 60)
                {
                    return await ReturnValidationError(request, new System.ComponentModel.DataAnnotations.ValidationResult(string.Format(Validation.DataMigratorPartitionNameMaxLength, part.Value)));
                }

                if (part.Value.Any(e => notAllowedChars.Contains(e)))
                {
                    return await ReturnValidationError(request, new System.ComponentModel.DataAnnotations.ValidationResult(string.Format(WardenResource.MayNotContainValidatorAttribute_MayNotContainValidatorAttribute__0__must_not_contain_any_of_the_Characters__1_, part.Value, string.Join(" ", notAllowedChars))));
                }
            }

            // The limit applies to the compressed upload: 25,000,000 bytes, reported to the user
            // as 25 megabytes.
            if (zipFile.Length > 25000000) //25 megabytes
            {
                return await ReturnValidationError(request, new System.ComponentModel.DataAnnotations.ValidationResult(string.Format(Validation.FileSizeExceeded, 25)));
            }

            //Read the zip file contents to get the partitions
            var uncompressed = ReadDataFileFromZip(zipFile);

            //For utf8 files, there is a leading ZERO WIDTH NO-BREAK SPACE char (65,279) we need to remove.
            if (uncompressed.Take(3).SequenceEqual(Encoding.UTF8.GetPreamble()))
            {
                uncompressed = uncompressed.Skip(3).ToArray();
            }

            //Initiate the import
            var container = await _importUtility.ImportConfig(session.TenantId, Encoding.UTF8.GetString(uncompressed), request.Options, partitionMapping, settings ?? new Dictionary<string, string>());

            //reload rules and styles for the new partitions
            foreach (var partitionId in container.NewPartitions)
            {
                // Rules are loaded before styles for each new partition, and partitions that
                // already existed are not reloaded here.
                await _ruleLoader.LoadRules(session.TenantId, _ruleManager, partitionId);
                await _ruleLoader.LoadStyles(session.TenantId, _ruleMetadataManager, partitionId);
            }

            // A failed import still answers 200, and the caller must read Success and the error
            // list.
            return new OkObjectResult(new ImportDataResponse(container.Success, container.GetErrors()));
        }

        /// <summary>
        /// A preview for the import form that reads only header fields and the partition list; it
        /// runs without an admin session and does not touch the database.
        /// </summary>
        [HttpPost("/api/DataMigrator/Summarize")]
        [RequiresAccessToAnyPartition(Permissions.View | Permissions.ViewSecurityActivity | Permissions.Add | Permissions.Change)]
        public async Task<ActionResult<SummarizeImportDataResponse>> SummarizeImportData([FromForm] SummarizeImportData request)
        {
            var zipFile = request.File;

            if (zipFile == null)
            {
                return await ReturnValidationError(request, new System.ComponentModel.DataAnnotations.ValidationResult(Validation.FileMustBeUploaded));
            }

            if (zipFile.Length > 25000000) //25 megabytes
            {
                return await ReturnValidationError(request, new System.ComponentModel.DataAnnotations.ValidationResult(string.Format(Validation.FileSizeExceeded, 25)));
            }

            // Anything thrown while unzipping or parsing, such as a missing data.yaml, an
            // oversized entry, a non-numeric partition id or a missing customer name, is turned
            // into a validation error that carries the exception's message.
            try
            {
                //Read the zip file contents to get the partitions
                var uncompressed = ReadDataFileFromZip(zipFile);
                return new OkObjectResult(GetPartitionList(uncompressed));
            }
            catch (Exception e)
            {
                return await ReturnValidationError(request, new System.ComponentModel.DataAnnotations.ValidationResult(e.Message));
            }
        }

        /// <summary>
        /// Scans the text one line at a time instead of parsing it as YAML, and accepts both short
        /// and long key forms such as nm or name, and $i or id.
        /// </summary>
        private SummarizeImportDataResponse GetPartitionList(byte[] data)
        {
            var result = new SummarizeImportDataResponse();
            using (var stream = new MemoryStream(data))
            using (var sr = new StreamReader(stream, Encoding.UTF8))
            {
                // An id of 0 and a null name both mean "not yet seen", so a pair is emitted once
                // both have been read in either order, and a partition whose id is 0 is never
                // listed.
                bool inPartitions = false;
                int id = 0;
                string? name = null;

                bool inCustomers = false;
                while (!sr.EndOfStream)
                {
                    var line = sr.ReadLine();

                    // The "partitions:" line only switches the scanner into partition mode; every
                    // other line goes through the checks below.
                    if (!inPartitions && line.StartsWith("partitions:", StringComparison.CurrentCultureIgnoreCase))
                    {
                        inPartitions = true;
                    }
                    else //skip the "partitions:" line
                    {
                        //get the customer name
                        if (!inCustomers && (line.StartsWith("cus:", StringComparison.CurrentCultureIgnoreCase) || line.StartsWith("customer:", StringComparison.CurrentCultureIgnoreCase)))
                        {
                            inCustomers = true;
                        }

                        // The customer name is the first two-space-indented name line after a
                        // customer header, after which the flag is cleared so later name lines are
                        // ignored.
                        if (inCustomers && (line.StartsWith("  nm:", StringComparison.CurrentCultureIgnoreCase) || line.StartsWith("  name:", StringComparison.CurrentCultureIgnoreCase)))
                        {
                            // Splitting at the first colon only keeps any later colons, so "
                            // name: A:B" gives "A:B".
                            result.CustomerName = line.Split(new[] { ':' }, 2).Last().Trim();
                            inCustomers = false;
                        }

                        if (line.StartsWith("sVer:", StringComparison.CurrentCultureIgnoreCase) || line.StartsWith("SoftwareVersion:", StringComparison.CurrentCultureIgnoreCase))
                        {
                            result.SoftwareVersion = line.Split(new[] { ':' }, 2).Last().Trim();
                        }

                        if (line.StartsWith("sVer:", StringComparison.CurrentCultureIgnoreCase) || line.StartsWith("SoftwareVersion:", StringComparison.CurrentCultureIgnoreCase))
                        {
                            result.SoftwareVersion = line.Split(new[] { ':' }, 2).Last().Trim();
                        }

                        if (line.StartsWith("gen:", StringComparison.CurrentCultureIgnoreCase) || line.StartsWith("DateGenerated:", StringComparison.CurrentCultureIgnoreCase))
                        {
                            var dt = line.Split(new[] { ':' }, 2).Last().Trim();

                            // A date that does not parse leaves GeneratedOn at its default value.
                            if (DateTime.TryParse(dt, out var parsed))
                            {
                                result.GeneratedOn = parsed;
                            }
                        }

                        //If the next char isn't a space, we've reached another element, stop
                        if (inPartitions && !line.StartsWith(" ", StringComparison.CurrentCultureIgnoreCase))
                        {
                            // A non-indented line inside the partition block ends the whole scan,
                            // so header fields are only picked up from lines read before that
                            // point, including this last line.
                            break;
                        }

                        if (inPartitions && (line.StartsWith("    nm: ", StringComparison.CurrentCultureIgnoreCase) || line.StartsWith("    name: ", StringComparison.CurrentCultureIgnoreCase)))
                        {
                            name = line.Split(new[] { ':' }, 2).Last().Trim();
                        }

                        // An id may start a list item ("  - id: 4") or sit inside one ("    id:
                        // 4"), while the name is always indented four spaces.
                        if (inPartitions && (line.StartsWith("  - $i: ", StringComparison.CurrentCultureIgnoreCase) || line.StartsWith("  - id: ", StringComparison.CurrentCultureIgnoreCase) || line.StartsWith("    $i: ", StringComparison.CurrentCultureIgnoreCase) || line.StartsWith("    id: ", StringComparison.CurrentCultureIgnoreCase)))
                        {
                            // A value that is not an integer makes int.Parse throw, which aborts
                            // the preview.
                            id = int.Parse(line.Split(new[] { ':' }, 2).Last().Trim());
                        }

                        // For "  - id: 4" then "    name: Main", the second line completes the
                        // pair, {4, Main} is added, and both values reset for the next partition.
                        if (name != null && id != 0)
                        {
                            result.Partitions.Add(new SummarizeImportDataResponse.PartitionResponse()
                            {
                                Id = id,
                                Name = name
                            });
                            name = null;
                            id = 0;
                        }

                    }
                }
            }

            // A blank customer name is treated as an empty or unusable file even if partitions
            // were found.
            if (string.IsNullOrWhiteSpace(result.CustomerName))
            {
                throw new ArgumentException(Validation.DataMigratorFileEmpty);
            }

            return result;
        }

        /// <summary>
        /// Only the entry named data.yaml is read; the rest of the archive is ignored, and its
        /// absence throws with the uploaded file's name in the message.
        /// </summary>
        private byte[] ReadDataFileFromZip(IFormFile file)
        {
            using (var zipFile = ZipFile.Read(file.OpenReadStream()))
            {

                // SelectEntries matches by name, and when more than one entry matches, the first
                // is used.
                var zipEntry = zipFile.SelectEntries("data.yaml").FirstOrDefault() ?? throw new Exception(string.Format(Validation.FileNotValid, file.FileName));
                using Ionic.Crc.CrcCalculatorStream unzippedStream = zipEntry.OpenReader();
                byte[] buffer = new byte[50];
                var list = new List<byte>();

                int n = unzippedStream.Read(buffer, 0, buffer.Length);
                while (n > 0)
                {
                    list.AddRange(buffer.Take(n));
                    // The count is checked after every 50-byte chunk, so reading stops as soon as
                    // more than 250,000,000 uncompressed bytes have been collected, guarding
                    // against archives that inflate far past the 25 megabyte upload limit.
                    if (list.Count > 250000000) //250 megabytes
                    {
                        throw new Exception(string.Format(Validation.FileSizeExceeded, 250));
                    }
                    n = unzippedStream.Read(buffer, 0, buffer.Length);
                }

                return list.ToArray();
            }
        }
    }

    /// <summary>
    /// Query model for export; Options is required by data annotation.
    /// </summary>
    public class ExportData
    {
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        public DataMigratorOptions Options { get; set; }
    }

    /// <summary>
    /// Form model for import; Options is required, while the file is checked by hand in ImportData
    /// so a missing file gets its own message.
    /// </summary>
    public class ImportData
    {
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        public DataMigratorOptions Options { get; set; }

        public IFormFile File { get; set; }

    }

    /// <summary>
    /// The constructor replaces the default empty error list with whatever the importer returned.
    /// </summary>
    public class ImportDataResponse
    {
        public ResponseStatus ResponseStatus { get; set; }
        public bool Success { get; set; }
        public IEnumerable<ProtectorNet.DataMigrator.Importer.ImportSaveErrorResult> Errors { get; } = new List<DataMigrator.Importer.ImportSaveErrorResult>();

        public ImportDataResponse(bool success, IEnumerable<ProtectorNet.DataMigrator.Importer.ImportSaveErrorResult> errors)
        {
            Success = success;
            Errors = errors;
        }
    }

    public class SummarizeImportData
    {
        public IFormFile File { get; set; }
    }


    /// <summary>
    /// GeneratedOn stays at its default when no date line parses, and Partitions lists entries in
    /// the order their pairs completed in the file.
    /// </summary>
    public class SummarizeImportDataResponse
    {
        public ResponseStatus ResponseStatus { get; set; }
        public string SoftwareVersion { get; set; }
        public DateTime GeneratedOn { get; set; }
        public string CustomerName { get; set; }
        public List<PartitionResponse> Partitions { get; } = new List<PartitionResponse>();
        public class PartitionResponse
        {
            public int Id { get; set; }
            public string Name { get; set; }
        }
    }
}
