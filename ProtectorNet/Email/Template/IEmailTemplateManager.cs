/*
 * Defines the template store's operations: save changes keyed by tenant and template id, template
 * lookup by type, id or name, HTML file loading, and conversion to a MIME message.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using System;
using MimeKit;
using ProtectorNet.Db;

namespace ProtectorNet.Email.Template
{
    public interface IEmailTemplateManager
    {
        Task<Save> AddSave(Guid tenantId, int templateId, Save save);

        Task<Save> UpdateSave(Guid tenantId, int templateId, Save save);

        Task<Save> RemoveSave(Guid tenantId, int templateId, int saveId);

        /// <summary>
        /// The name is a file name resolved inside the type's template folder.
        /// </summary>
        string LoadHtml(TemplateType type, string name);

        Task<List<EmailTemplate>> GetTemplates(Guid tenantId, TemplateType type);

        Task<EmailTemplate> GetTemplate(Guid tenantId, int id);

        Task<EmailTemplate> GetTemplate(Guid tenantId, string name);

        MimeMessage ConvertToMailMessage(EmailTemplate template, string from, string to);
    }
}
