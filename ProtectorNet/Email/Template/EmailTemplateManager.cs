/*
 * Stores and retrieves per-tenant email templates and their saves, and builds MIME messages from
 * template HTML. Each database method opens its own service scope, gets the tenant's context
 * through the locator, and disposes both before returning, so returned templates are detached and
 * their Saves are loaded eagerly with Include. File reads stay under the email asset path, and
 * IsWithinDirectory checks every path first.
 */
using System.Linq.Expressions;
using System.Collections.Generic;
using System.Threading.Tasks;
using System;
using ProtectorNet.Config.Abstract;
using ProtectorNet.Db;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.EntityFrameworkCore;
using System.Text.RegularExpressions;
using System.IO;
using System.Linq;
using MimeKit;
using ProtectorNet.MultiTenant.Database;

namespace ProtectorNet.Email.Template
{
    public class EmailTemplateManager : IEmailTemplateManager
    {
        private readonly IPathLocator _pathLocator;
        /// <summary>
        /// Used to create one short-lived scope per call instead of holding a tenant context open.
        /// </summary>
        private readonly IServiceScopeFactory _serviceScopeFactory;

        public EmailTemplateManager(IPathLocator pathLocator,
            IServiceScopeFactory serviceScopeFactory)
        {
            _pathLocator = pathLocator;
            _serviceScopeFactory = serviceScopeFactory;
        }

        public async Task<Save> AddSave(Guid tenantId, int templateId, Save save)
        {
            using var scope = _serviceScopeFactory.CreateScope();
            var dbLocator = scope.ServiceProvider.GetRequiredService<ITenantDatabaseLocator>();
            using var db = await dbLocator.LocateDatabase(tenantId);

            // Saves are included so the template's collection is loaded before AddSave changes it;
            // SingleOrDefault throws if more than one template shares the id.
            var template = db.EmailTemplates.Where(x => x.Id == templateId).Include(x => x.Saves).SingleOrDefault();
            if (template == null)
            {
                throw new KeyNotFoundException();
            }
            
            template.AddSave(save);
            await db.SaveChangesAsync();

            return save;
        }

        public async Task<Save> UpdateSave(Guid tenantId, int templateId, Save save)
        {
            using var scope = _serviceScopeFactory.CreateScope();
            var dbLocator = scope.ServiceProvider.GetRequiredService<ITenantDatabaseLocator>();
            using var db = await dbLocator.LocateDatabase(tenantId);

            var template = db.EmailTemplates.Where(x => x.Id == templateId).Include(x => x.Saves).SingleOrDefault();
            if (template == null)
            {
                throw new KeyNotFoundException();
            }
            
            // Only Subject, Body and Name are copied onto the tracked save, so any other fields on
            // the incoming object are ignored.
            var s = template.Saves?.Where(x => x.Id == save.Id).SingleOrDefault() ?? throw new KeyNotFoundException();
            s.Subject = save.Subject;
            s.Body = save.Body;
            s.Name = save.Name;
            // The edited save becomes the template's current one, and both changes are written by
            // the same SaveChangesAsync call.
            template.CurrentSaveId = save.Id;

            await db.SaveChangesAsync();

            return save;
        }

        public async Task<Save> RemoveSave(Guid tenantId, int templateId, int saveId)
        {
            using var scope = _serviceScopeFactory.CreateScope();
            var dbLocator = scope.ServiceProvider.GetRequiredService<ITenantDatabaseLocator>();
            using var db = await dbLocator.LocateDatabase(tenantId);

            var template = db.EmailTemplates.Where(x => x.Id == templateId).Include(x => x.Saves).SingleOrDefault();
            if (template == null)
            {
                throw new KeyNotFoundException();
            }

            var save = template.Saves?.Where(x => x.Id == saveId).SingleOrDefault()!;
            template.RemoveSave(save);

            await db.SaveChangesAsync();

            return save;
        }

        public string LoadHtml(TemplateType type, string fileName)
        {
            string data = "";
            // The folder name is the enum name lower-cased, so a member named Welcome maps to
            // templates/welcome under the asset path.
            var templateDir = Path.Combine(_pathLocator.HcKeyEmailAssetPath, "templates", type.ToString().ToLower());
            var filePath = Path.Combine(templateDir, fileName);
            // Rejects names such as ../x.html and absolute paths, because Path.Combine returns a
            // rooted fileName unchanged and would otherwise leave the folder.
            if (!IsWithinDirectory(templateDir, filePath))
            {
                throw new ArgumentException("The template file must be inside the template folder.", nameof(fileName));
            }

            using (StreamReader sr = File.OpenText(filePath))
            {
                data = sr.ReadToEnd();
            }

            return data;
        }

        public async Task<List<EmailTemplate>> GetTemplates(Guid tenantId, TemplateType type)
        {
            using var scope = _serviceScopeFactory.CreateScope();
            var dbLocator = scope.ServiceProvider.GetRequiredService<ITenantDatabaseLocator>();
            using var db = await dbLocator.LocateDatabase(tenantId);

            return db.EmailTemplates.Where(x => x.Type == type).Include(x => x.Saves).ToList();
        }

        public async Task<EmailTemplate> GetTemplate(Guid tenantId, int id)
        {
            using var scope = _serviceScopeFactory.CreateScope();
            var dbLocator = scope.ServiceProvider.GetRequiredService<ITenantDatabaseLocator>();
            using var db = await dbLocator.LocateDatabase(tenantId);

            // Returns null when no template has this id; Saves are loaded here because the context
            // is disposed on return.
            return db.EmailTemplates.Include(x => x.Saves).SingleOrDefault(x => x.Id == id);

        }

        public async Task<EmailTemplate> GetTemplate(Guid tenantId, string name)
        {
            using var scope = _serviceScopeFactory.CreateScope();
            var dbLocator = scope.ServiceProvider.GetRequiredService<ITenantDatabaseLocator>();
            using var db = await dbLocator.LocateDatabase(tenantId);

            // FirstOrDefault tolerates duplicate names and returns one match with no ordering
            // applied, or null if none match.
            return db.EmailTemplates.Include(x => x.Saves).FirstOrDefault(x => x.Name == name);

        }

        public MimeMessage ConvertToMailMessage(EmailTemplate template, string from, string to)
        {
            // Captures the id after cid: up to the next quote or parenthesis, so src="cid:logo"
            // yields logo and url(cid:banner) yields banner.
            var regEx = new Regex("(?<=[\"(]cid:).+?(?=[\")])");
            var inlines = from Match match in regEx.Matches(template.Html) select match.Value;

            var m = new MimeMessage { Subject = template.Subject };
            
            var body = new BodyBuilder { HtmlBody = template.Html };
           
            var imageDir = Path.Combine(_pathLocator.HcKeyEmailAssetPath, "images");
            foreach (var inline in inlines)
            {
               // Each id maps to a PNG of the same name, so logo is read from images/logo.png.
               var imagePath = Path.Combine(imageDir, inline + ".png");
               if (!IsWithinDirectory(imageDir, imagePath))
               {
                   // Ids that resolve outside the images folder are skipped and get no attachment.
                   continue;
               }

               var imagePart = body.LinkedResources.Add(imagePath);
               // Setting the content id to the matched text lets the HTML's cid: reference point
               // at this part.
               imagePart.ContentId = inline;
            }

            m.From.Add(new MailboxAddress("", from));

            m.To.Add(new MailboxAddress("", to));
            // This comes after the loop because ToMessageBody packages the HTML with the linked
            // resources added so far.
            m.Body = body.ToMessageBody();

            return m;
        }

        private static bool IsWithinDirectory(string baseDir, string path)
        {
            var root = Path.GetFullPath(baseDir);
            // The trailing separator stops a sibling folder such as images2 from passing as inside
            // images.
            if (!root.EndsWith(Path.DirectorySeparatorChar))
            {
                root += Path.DirectorySeparatorChar;
            }

            // Both paths are fully resolved first, so /a/images/../x.png becomes /a/x.png and
            // fails; the ordinal comparison is case-sensitive.
            return Path.GetFullPath(path).StartsWith(root, StringComparison.Ordinal);
        }



    }
}
