/*
 * Moves a tenant's configuration in and out as a zip archive that holds one data.yaml entry.
 * Export asks DataExportUtility for the YAML text and zips it. Import and Summarize both unpack
 * the uploaded zip through ReadDataFileFromZip, so they expect the kind of archive Export
 * produces. Import checks the partition mapping and the upload size, hands the decoded text to
 * DataImportUtility, and then loads rules and styles for each partition the import created.
 * Summarize writes nothing: it scans the YAML line by line for customer, version, generation time
 * and partitions, and turns any failure into a validation error.
 */
using Ionic.Crc;
using Ionic.Zip;
using LinqKit;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;
using ProtectorNet.ACE.Server;
using ProtectorNet.AdminActivity;
using ProtectorNet.Assa.Session.Abstract;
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
using ProtectorNet.WebAPI.Common;
using ProtectorNet.WebAPI.Common.DTOs;
using System.ComponentModel.DataAnnotations;
using System.Text;

namespace ProtectorNet.WebServices.DataMigratorService
{
    [Authorize(AuthenticationSchemes = "Cookies,apikey,odysseykey")]
    public class DataMigratorController : SydeRo
    {
        private readonly DataExportUtility _exportUtility;
        private readonly DataImportUtility _importUtility;
        private readonly ITimeProvider _timeProvider;
        /// <summary>
        /// Used only after an import, to load rules and styles for the partitions that import
        /// created.
        /// </summary>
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

        [HttpGet("/api/DataMigrator/Export")]
        [RequiresAccessToAnyPartition(Permissions.Manage_DataMigrator)]
        public async Task<IActionResult> ExportData([FromQuery]ExportData request, [FromQuery] int[] partitionIds)
        {
            HCCustomSession session = await GetAdminSession();
            // A null or empty export counts as a failure and is reported as a validation error
            // instead of producing an empty archive.
            string? result = await _exportUtility.ExportConfig(session.TenantId, request.Options, partitionIds);
            if (string.IsNullOrEmpty(result))
                return await ReturnValidationError(request, new ValidationResult(Validation.DataMigratorExportError));

            using MemoryStream ms = new();
            using (var file = new ZipFile(Encoding.UTF8))
            {
                // The entry name must stay data.yaml, because ReadDataFileFromZip looks up exactly
                // that name when the file comes back for import or summary.
                file.AddEntry("data.yaml", result, Encoding.UTF8);
                file.Save(ms);
                // ToArray runs after Save has written the whole archive into the stream and before
                // the using blocks dispose of it. The download name removes spaces from the
                // product name and adds the current time in the sortable "s" format
                // (yyyy-MM-ddTHH:mm:ss) and a .prData extension.
                return new FileContentResult(ms.ToArray(), "application/zip")
                {
                    FileDownloadName = Vendor.ProductName.Replace(" ", "") + "-Export-" + _timeProvider.Now().ToString("s") + ".prData"
                };
            }
        }

        [HttpPost("/api/DataMigrator/Import")]
        [RequiresAccessToAnyPartition(Permissions.Manage_DataMigrator)]
        public async Task<ActionResult<ImportDataResponse>> ImportData([FromForm]ImportData request, [FromForm] Dictionary<int, string> partitionMapping, [FromForm] Dictionary<string, string> settings)
        {
            HCCustomSession session = await GetAdminSession();
            if (request.File == null)
                return await ReturnValidationError(request, new ValidationResult(Validation.FileMustBeUploaded));

            // Characters a partition name may not contain. The error message lists them joined by
            // spaces.
            char[] notAllowedChars = new char[] { '?', '#', '$', '%', '^', '&', '*', '@', '!', '<', '>', '+', '=', '\\', '/', ';', '"', '~', ',' };

            // Checks run in this order: file present, mapping not empty, each name, then upload
            // size. The first failure is returned.
            if (partitionMapping.Count == 0)
                return await ReturnValidationError(request, new ValidationResult(Validation.DataMigratorPartitionRequired));

            foreach (var part in partitionMapping)
            {
                // Each mapping value is a partition name. It must be non-empty, at most 60
                // characters (so a 61-character name is rejected), and free of every character
                // listed above.
                if (string.IsNullOrEmpty(part.Value))
                    return await ReturnValidationError(request, new ValidationResult(Validation.DataMigratorPartitionNameRequired));

                if (part.Value.Length > 60)
                    return await ReturnValidationError(request, new ValidationResult(string.Format(Validation.DataMigratorPartitionNameMaxLength, part.Value)));

                if (part.Value.Any(e => notAllowedChars.Contains(e)))
                    return await ReturnValidationError(request, new ValidationResult(string.Format(Validation.MayNotContainValidatorAttribute_MayNotContainValidatorAttribute__0__must_not_contain_any_of_the_Characters__1_, part.Value, string.Join(" ", notAllowedChars))));
            }

            //25 MB
            if (request.File.Length > 25000000)
                return await ReturnValidationError(request, new ValidationResult(string.Format(Validation.FileSizeExceeded, 25)));

            // The 25,000,000-byte limit above applies to the uploaded zip. The extracted data.yaml
            // is capped separately at 250,000,000 bytes inside ReadDataFileFromZip.
            byte[] uncompressed = ReadDataFileFromZip(request.File);
            // A leading UTF-8 byte order mark (the three preamble bytes) is removed so that it
            // does not become the first character of the decoded text.
            if (uncompressed.Take(3).SequenceEqual(Encoding.UTF8.GetPreamble()))
                uncompressed = uncompressed.Skip(3).ToArray();

            // A missing settings dictionary is replaced with an empty one.
            IImportContainer container = await _importUtility.ImportConfig(session.TenantId, Encoding.UTF8.GetString(uncompressed), request.Options, partitionMapping, settings ?? new());

            // Rules and styles are loaded only for partitions the import created, one partition at
            // a time, in the order NewPartitions yields them.
            foreach(var partitionId in container.NewPartitions)
            {
                await _ruleLoader.LoadRules(session.TenantId, _ruleManager, partitionId);
                await _ruleLoader.LoadStyles(session.TenantId, _ruleMetadataManager, partitionId);
            }

            // The response is 200 OK whether or not the import succeeded, so callers must read
            // Success and the error list.
            return new OkObjectResult(new ImportDataResponse(container.Success, container.GetErrors()));
        }

        [HttpPost("/api/DataMigrator/Summarize")]
        [RequiresAccessToAnyPartition(Permissions.Manage_DataMigrator)]
        public async Task<ActionResult<SummarizeImportDataResponse>> SummarizeImportData([FromForm]SummarizeImportData request)
        {
            // Unlike Import, this action fetches no admin session and needs no partition mapping,
            // since nothing is written.
            if (request.File == null)
                return await ReturnValidationError(request, new ValidationResult(Validation.FileMustBeUploaded));

            //25 MB
            if (request.File.Length > 25000000)
                return await ReturnValidationError(request, new ValidationResult(string.Format(Validation.FileSizeExceeded, 25)));

            // Any exception from unzipping or scanning comes back as a validation error carrying
            // the exception message. This covers a missing data.yaml, an oversized entry, a
            // non-numeric id or an empty customer name.
            try
            {
                byte[] uncompressed = ReadDataFileFromZip(request.File);
                return new OkObjectResult(GetPartitionList(uncompressed));
            }
            catch (Exception ex)
            {
                return await ReturnValidationError(request, new ValidationResult(ex.Message));
            }
        }

        /// <summary>
        /// Scans the YAML text by line prefixes instead of parsing it. Header keys are read until
        /// the line starting with partitions:, and after that the first line not starting with a
        /// space ends the scan. Inside that section, a name line and an id line form one entry in
        /// whichever order they appear. For example, "  - id: 5" followed by "    name: Lobby" adds
        /// {5, Lobby}. An id of 0 counts as unset, so such an entry is never added.
        /// </summary>
        private SummarizeImportDataResponse GetPartitionList(byte[] data)
        {
            SummarizeImportDataResponse response = new();
            using MemoryStream ms = new(data);
            using var reader = new StreamReader(ms, Encoding.UTF8);
            
            bool foundPartition = false;
            int currentId = 0;
            string? currentName = null;
            bool newCustomer = false;
            while (!reader.EndOfStream)
            {
                string? line = reader.ReadLine();
                // The partitions: line itself only sets the flag and skips the else branch.
                if (!foundPartition && line.StartsWith("partitions:", StringComparison.CurrentCultureIgnoreCase))
                    foundPartition = true;
                else
                {
                    // The customer name is the first two-space-indented nm: or name: line after a
                    // cus: or customer: line. Later such lines are ignored until another customer
                    // key appears.
                    if (!newCustomer && (line.StartsWith("cus:", StringComparison.CurrentCultureIgnoreCase) || line.StartsWith("customer:", StringComparison.CurrentCultureIgnoreCase)))
                        newCustomer = true;
                    if (newCustomer && (line.StartsWith("  nm:", StringComparison.CurrentCultureIgnoreCase) || line.StartsWith("  name:", StringComparison.CurrentCultureIgnoreCase)))
                    {
                        response.CustomerName = line.Split(':', 2).Last().Trim();
                        newCustomer = false;
                    }

                    if (line.StartsWith("sVer:", StringComparison.CurrentCultureIgnoreCase) || line.StartsWith("SoftwareVersion:", StringComparison.CurrentCultureIgnoreCase))
                        response.SoftwareVersion = line.Split(':', 2).Last().Trim();

                    if (line.StartsWith("sVer:", StringComparison.CurrentCultureIgnoreCase) || line.StartsWith("SoftwareVersion:", StringComparison.CurrentCultureIgnoreCase))
                        response.SoftwareVersion = line.Split(':', 2).Last().Trim();

                    // GeneratedOn is set only when the value parses as a DateTime; otherwise it
                    // keeps its default.
                    if (line.StartsWith("gen:", StringComparison.CurrentCultureIgnoreCase) || line.StartsWith("DateGenerated:", StringComparison.CurrentCultureIgnoreCase))
                    {
                        string dateGenerated = line.Split(':', 2).Last().Trim();
                        if (DateTime.TryParse(dateGenerated, out DateTime dt))
                            response.GeneratedOn = dt;
                    }

                    if (foundPartition && !line.StartsWith(" ", StringComparison.CurrentCultureIgnoreCase))
                        break;

                    if (foundPartition && (line.StartsWith("    nm: ", StringComparison.CurrentCultureIgnoreCase) || line.StartsWith("    name: ", StringComparison.CurrentCultureIgnoreCase)))
                        currentName = line.Split(':', 2).Last().Trim();

                    // int.Parse throws on a non-numeric id, and SummarizeImportData turns that
                    // into a validation error.
                    if (foundPartition && (line.StartsWith("  - $i: ", StringComparison.CurrentCultureIgnoreCase) || line.StartsWith("  - id: ", StringComparison.CurrentCultureIgnoreCase) || line.StartsWith("    $i: ", StringComparison.CurrentCultureIgnoreCase) || line.StartsWith("    id: ", StringComparison.CurrentCultureIgnoreCase)))
                        currentId = int.Parse(line.Split(':', 2).Last().Trim());

                    if (currentName != null && currentId != 0)
                    {
                        response.Partitions.Add(new() {  Id = currentId, Name = currentName });
                        currentName = null;
                        currentId = 0;
                    }
                }
            }

            // A file with no customer name is reported as empty, even if partitions were found.
            if (string.IsNullOrWhiteSpace(response.CustomerName))
                throw new ArgumentException(Validation.DataMigratorFileEmpty);

            return response;
        }

        private byte[] ReadDataFileFromZip(IFormFile file)
        {
            using ZipFile zipFile = ZipFile.Read(file.OpenReadStream());
            // Only the entry named data.yaml is read; any other entries in the archive are
            // ignored.
            var dataFile = zipFile.SelectEntries("data.yaml").FirstOrDefault();
            if (dataFile == null)
                throw new Exception(string.Format(Validation.FileNotValid, file.FileName));

            using CrcCalculatorStream? dataReader = dataFile.OpenReader();
            // The entry is copied in 50-byte chunks so that the running total is checked against
            // the 250,000,000-byte cap after each chunk. Reading stops as soon as the total passes
            // the cap.
            byte[] buffer = new byte[50];
            var result = new List<byte>();

            var bytesRead = dataReader.Read(buffer, 0, buffer.Length);
            while (bytesRead > 0)
            {
                result.AddRange(buffer.Take(bytesRead));
                //250 MB
                if (result.Count > 250000000)
                    throw new Exception(string.Format(Validation.FileSizeExceeded, 250));
                bytesRead = dataReader.Read(buffer, 0, buffer.Length);
            }
            return result.ToArray();
        }
    }

    /// <summary>
    /// Bound from the query string for export; Options is required.
    /// </summary>
    public class ExportData
    {
        [Required(ErrorMessageResourceName = nameof(Validation.AttributeRequired), ErrorMessageResourceType = typeof(Validation))]
        public DataMigratorOptions Options { get; set; }
    }

    public class ImportData
    {
        [Required(ErrorMessageResourceName = nameof(Validation.AttributeRequired), ErrorMessageResourceType = typeof(Validation))]
        public DataMigratorOptions Options { get; set; }

        public IFormFile? File { get; set; }
    }

    /// <summary>
    /// Errors is get-only and is set once, by the constructor, to the importer's error list.
    /// </summary>
    public class ImportDataResponse
    {
        public ResponseStatus ResponseStatus { get; set; }
        public bool Success { get; set; }
        public IEnumerable<ImportSaveErrorResult> Errors { get; } = new List<ImportSaveErrorResult>();

        public ImportDataResponse(bool success, IEnumerable<ImportSaveErrorResult> errors)
        {
            Success = success;
            Errors = errors;
        }
    }

    public class SummarizeImportData
    {
        public IFormFile? File { get; set; }
    }


    /// <summary>
    /// Filled by GetPartitionList. Partitions keeps the order in which entries appear in the file.
    /// </summary>
    public class SummarizeImportDataResponse
    {
        public ResponseStatus ResponseStatus { get; set; }
        public string? SoftwareVersion { get; set; }
        public DateTime GeneratedOn { get; set; }
        public string? CustomerName { get; set; }
        public List<PartitionResponse> Partitions { get; } = new();

        public class PartitionResponse
        {
            public int Id { get; set; }
            public string? Name { get; set; }
        }
    }
}
