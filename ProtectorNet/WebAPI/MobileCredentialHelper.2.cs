/*
 * Creates and edits mobile credentials for a user and emails the enrollment link.
 * EnrollMobileCredential builds a Card with an attached MobileCredential and saves it with an
 * admin activity record. It then looks up the email configuration for the session's tenant and
 * customer, and sends the message built by CreateEnrollMailMessage. UpdateMobileCredential applies
 * the name and visitor-pass properties from a generic update request, clears the panel and message
 * cache entries for the card, and saves. Both methods work on the caller's database context and
 * rely on it to track the entities they change.
 */
using System.Net.Mail;
using System.Security.Cryptography;
using Microsoft.AspNetCore.Http.Headers;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using ProtectorNet.ACE.Server;
using ProtectorNet.AdminActivity;
using ProtectorNet.CommonActors;
using ProtectorNet.Config.Abstract;
using ProtectorNet.Controllers;
using ProtectorNet.Database;
using ProtectorNet.Database.SQL;
using ProtectorNet.Db;
using ProtectorNet.EmailConfig;
using ProtectorNet.Lang;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.Notifications;
using ProtectorNet.WebAPI.Controllers.MobileCredentialService;
using ProtectorNet.WebAPI.Controllers.UserService;
using ProtectorNet.WebServices;

namespace ProtectorNet.WebAPI;

public class MobileCredentialHelper : IMobileCredentialHelper
{
    private readonly IDatabaseOperations _dbOperations;
    private readonly IEmailConfigManager _emailConfigManager;
    private readonly AuthOptions _authOptions;
    protected readonly IMultiTenantConfigurationManager _multiTenantConfigurationManager;
    protected readonly ITenantDatabaseLocator _dbLocator;
    protected readonly ILinkingManager _linkingManager;
    private readonly MessageGenerator _messageGenerator;
    private readonly IPanelDataManager _panelDataManager;
    protected readonly IAdminActivityFactory _adminActivityFactory;

    public MobileCredentialHelper(IMultiTenantConfigurationManager multiTenantConfigurationManager,
        ITenantDatabaseLocator dbLocator,
        ILinkingManager linkingManager,
        IPanelDataManager panelDataManager,
        MessageGenerator messageGenerator,
        IAdminActivityFactory adminActivityFactory, IDatabaseOperations databaseOperations, AuthOptions authOptions, IEmailConfigManager emailConfigManager)
    {
        _linkingManager = linkingManager;
        _multiTenantConfigurationManager = multiTenantConfigurationManager;
        _dbLocator = dbLocator;
        _panelDataManager = panelDataManager;
        _messageGenerator = messageGenerator;
        _adminActivityFactory = adminActivityFactory;
        _authOptions = authOptions;
        _dbOperations = databaseOperations;
        _emailConfigManager = emailConfigManager;
    }

    /// <summary>
    /// Returns null when no email configuration exists, but the card has been saved by then. A null
    /// result therefore does not mean nothing was stored.
    /// </summary>
    public async Task<Card?> EnrollMobileCredential(MainDatabaseContext db, HCCustomSession session, HttpRequest Request, User user, string name, bool hasVisitorAccessLink, int? pinNumber)
    {

        var card = new Card()
        {
            Name = name,
            CredentialType = CredentialType.MOBILE,
            SiteCode = _authOptions.MobileCredentialSiteCode,
            CardNumber = (int)await _dbOperations.QueryUnusedCard(db.Database.GetDbConnection(), _authOptions.MobileCredentialSiteCode, 1, 999999999),
            PinNumber = pinNumber ?? RandomNumberGenerator.GetInt32(1, 999999999),
            User = user,
            AssignedOn = DateTime.UtcNow,
            CustomerId = session.CustomerId,
            MobileCredential = new MobileCredential
            {
                RegistrationKey = Guid.NewGuid().ToString("N"),
                RegistrationExpiry = DateTime.UtcNow.AddDays(7),
                CreatedOn = DateTime.UtcNow,
                HasVisitorAccessLink = hasVisitorAccessLink
            }

        };

        // FirstAsync throws if the session's customer row is missing, and at this point nothing
        // has been saved yet.
        var customer = await db.Customers.Where(e => e.Id == session.CustomerId).FirstAsync();

        user.Cards.Add(card);

        _adminActivityFactory.Create(db, user, ActivityType.Added, card);

        // The card and its activity record are stored before any email work. Later failures while
        // sending therefore leave the card in place.
        await db.SaveChangesAsync();

        var emailConfig = await _emailConfigManager.GetEmailConfiguration(session.TenantId, session.CustomerId);

        if (emailConfig == null)
            return null;

        var client = emailConfig.GetClient();

        int hasVisitorAccess = card.MobileCredential!.HasVisitorAccessLink ? 0 : 1;

        var header = Request.GetTypedHeaders();

        // The customer's WebAddress is preferred as the server address in the link. When it is
        // empty, the request's Referer is used, and with no Referer the address is empty.
        string webAddress = customer.WebAddress;

        if (string.IsNullOrEmpty(webAddress))
            webAddress = header.Referer?.ToString() ?? string.Empty;

        client.Send(CreateEnrollMailMessage(user, card, emailConfig.ReplyAddress, hasVisitorAccess, webAddress));
        await db.SaveChangesAsync();

        return card;
    }


    public async Task<EditMobileCredentialResponse> UpdateMobileCredential(MainDatabaseContext db, HCCustomSession session, HttpRequest Request, User user, Card card, MobileCredential mobileCred, [FromBody] ProtectorNet.WebAPI.Common.DTOs.GenericUpdateRequest request)
    {

        // Property names are matched case-insensitively by lowering them. bool.Parse accepts only
        // "true" or "false" in any letter case and throws FormatException on other text.
        if (request.Properties.Where(e => e.Name.ToLower() == "visitorpass").Any())
        {
            mobileCred.HasVisitorAccessLink = bool.Parse(request.Properties.Where(e => e.Name.ToLower() == "visitorpass" && e.Value != null).Select(e => e.Value).FirstOrDefault().ToString());
        }
        if (request.Properties.Where(e => e.Name.ToLower() == "name").Any())
        {
            card!.Name = request.Properties.Where(e => e.Name.ToLower() == "name" && e.Value != null).Select(e => e.Value).FirstOrDefault().ToString();
        }
        // Every update forces the credential type to MOBILE and attaches the given
        // MobileCredential, whatever the request held.
        card!.CredentialType = CredentialType.MOBILE;
        card.MobileCredential = mobileCred;

        //marks the users dirty, so they can be reloaded.
        foreach (var cachePartition in user.Partitions)
            _panelDataManager.ClearCacheEntry(session.TenantId, session.TenantId.ToString() + "::Comm::Card::" + cachePartition.PartitionId.ToString() + "::" + card.SiteCode.ToString() + "::" + card.UnsignedCardNumber.ToString());

        //clear dirty card too.
        _messageGenerator.ClearCacheEntry(session.TenantId, "Card::" + card.Id.ToString());

        await db.SaveChangesAsync();

        // The response is read from the card after saving, so Id reflects the stored row. A null
        // UserId is reported as 0.
        EditMobileCredentialResponse editMobileCredsResponse = new()
        {
            Id = card.Id,
            UserId = card.UserId.GetValueOrDefault(),
            Name = card.Name,
            PinNumber = card.PinNumber,
            SiteCode = card.SiteCode,
            Type = CredentialType.MOBILE,
            VisitorPass = card.MobileCredential.HasVisitorAccessLink,
            CardNumber = card.UnsignedCardNumber,
            Disabled = card.Disabled
        };

        return editMobileCredsResponse;
    }

    public MailMessage CreateEnrollMailMessage(User user, Card card, string from, int hasVisitorAccessPermission,string uri)
    {
       
        // The registration key is used unless it equals the empty string, in which case
        // AccessTokenId is used instead.
        string enrollKey = (card.MobileCredential!.RegistrationKey != string.Empty ? card.MobileCredential.RegistrationKey : card.MobileCredential.AccessTokenId)!;

        // The link carries the key, the visitorAccess flag and the server address as query
        // parameters on the vendor's mobile credential link.
        string link = $"{Vendor.MobileCredentialLink}?key={enrollKey}&visitorAccess={hasVisitorAccessPermission}&serverAddress={uri}";

        MailMessage mail = new()
        {
            To = { user.Email! },
            Subject = string.Format(Emails.MobileEnrollment_Subject, Vendor.ProductName),
            IsBodyHtml = true,
            From = new MailAddress(from),
            Body = string.Format(Emails.MobileEnrollment_Body, user.DisplayName, link, Vendor.PlayStoreLink, Vendor.AppStoreLink)
        };
        return mail;
    }
}
