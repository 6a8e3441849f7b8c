using ProtectorNet.CommonActors;
using ProtectorNet.DataMigrator.Exporter;
using ProtectorNet.DataMigrator.Importer;
using ProtectorNet.Db;
using ProtectorNet.MultiTenant.Database;
using Microsoft.Extensions.Logging;
using System;
using System.ComponentModel;
using System.Linq;
using ProtectorNet.CommonActors;
using SharpYaml.Serialization;

namespace ProtectorNet.DataMigrator.ObjectTree
{
    /// <summary>
    /// Represents a <see cref="Customer"/> object that can be exported
    /// </summary>
    public class DealerExportModel
        : IExportableObject<Customer, DealerExportModel>,
          IImportableObject<Customer, DealerExportModel>
        , ISupportDefaultValues
    {
        /// <summary>
        /// Constructs an instance of <see cref="DealerExportModel"/>
        /// </summary>
        public DealerExportModel()
        {
            // Every dealer property defaults to null, so a missing "dlr" sub-key clears that value
            // on import instead of keeping the existing one.
            this.SetDefaults();
        }
        /// <summary>
        /// Gets/Sets the name of the dealer
        /// </summary>
        [YamlMember("nm")]
        [DefaultValue(null)]
        public string Name { get; set; }
        /// <summary>
        /// Gets/Sets the phone number of the dealer
        /// </summary>
        [YamlMember("ph")]
        [DefaultValue(null)]
        public string PhoneNumber { get; set; }
        /// <summary>
        /// Gets/Sets the email address of the dealer
        /// </summary>
        [YamlMember("email")]
        [DefaultValue(null)]
        public string Email { get; set; }
        /// <summary>
        /// Gets/Sets the website of the dealer
        /// </summary>
        [YamlMember("web")]
        [DefaultValue(null)]
        public string Website { get; set; }
        /// <inheritDoc />
        /// <param name="_log"></param>
        public DealerExportModel PopulateFromModel(ContainerExportModel container, Customer model, ILogger<DataExportUtility> _log, IServiceProvider serviceProvider)
        {
            // The dealer values are read straight from the matching dealer columns of the customer
            // row; no separate dealer record is involved.
            this.Name = model.DealerName;
            this.Email = model.DealerEmail;
            this.Website = model.DealerWebsite;
            this.PhoneNumber = model.DealerPhoneNumber;
            return this;
        }


        /// <inheritDoc />
        public IImportableAssignmentResult<Customer, DealerExportModel> PopulateFromExportModel(Customer customer, IImportContainer container, Customer model)
        {
            // This overwrites all four dealer columns on the target customer, including with null
            // when the file left them out.
            var assignResult = new ImportableAssignmentResult<Customer, DealerExportModel>(model);
            model.DealerName = Name;
            model.DealerEmail = Email;
            model.DealerWebsite = Website;
            model.DealerPhoneNumber = PhoneNumber;
            return assignResult;
        }
        /// <inheritDoc />
        public ReplacementResult<Customer> HasConflict(IQueryable<Customer> models, Customer model)
        {
            // Like the customer model, the dealer block never reports a conflict.
            return ReplacementResult<Customer>.None();
        }
        /// <inheritDoc/>
        public void SetDefaults()
        {
            DefaultsModelManager.SetToDefaults(this);
        }
    }
}
