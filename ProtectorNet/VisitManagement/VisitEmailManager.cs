/*
 * Builds and sends visit emails: invitations, cancellations, check-in confirmations, status
 * changes, approval requests and plain admin messages. Most public methods put name/value pairs in
 * a list and pass them, with an HTML file name and a template name, to BaseOperation.
 * BaseOperation turns the template into a MimeMessage. Every path ends in SendEmail, which checks
 * the addresses and sends through the email configuration of the session's tenant and customer.
 * The session and a web-address format string are captured once in the constructor from the HTTP
 * request current at that moment.
 */
using ProtectorNet.WebServices;
using Microsoft.Extensions.DependencyInjection;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.CommonActors;
using ProtectorNet.Config.Abstract;
using ProtectorNet.Db;
using ProtectorNet.Db.Visitor;
using ProtectorNet.Email.Template;
using ProtectorNet.EmailConfig;
using ProtectorNet.MultiTenant.Database;

using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Headers;
using Microsoft.EntityFrameworkCore;

using MimeKit;

using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Threading.Tasks;
using ProtectorNet.Lang;

namespace ProtectorNet.VisitManagement;

public class VisitEmailManager : IEmailManager
{
	/// <summary>
	/// Sender for every templated email except the approval request, which uses the session user's
	/// email.
	/// </summary>
	private const string NO_REPLY = "noreply@notifications.example";

	private readonly HCCustomSession _session;
	private readonly IServiceScopeFactory _serviceScopeFactory;
	private readonly IEmailConfigManager _emailConfigManager;
	private readonly IEmailTemplateManager _emailTemplateManager;
	private readonly string _webAddress;

	public VisitEmailManager(IPrivilegeCache privilegeCache, IEmailConfigManager emailConfigManager, IEmailTemplateManager emailTemplateManager,
		IServiceScopeFactory serviceScopeFactory, IHttpContextAccessor httpContextAccessor, WebServerOptions webServerOptions)
	{
		_emailConfigManager = emailConfigManager;
		_serviceScopeFactory = serviceScopeFactory;
		_emailTemplateManager = emailTemplateManager;
		HttpContext context = httpContextAccessor.HttpContext;
		_webAddress = context is null ? "" : $"{context.Request.Scheme}://{{0}}:{webServerOptions.Port}{context.Request.PathBase}/";
		// A claims-based session is built only for an authenticated Cookies or apikey identity;
		// any other caller gets a not-authenticated session, whose TenantId and CustomerId still
		// drive the configuration lookup in SendEmail.
		if (context?.User?.Identity != null
				&& context.User.Identity.IsAuthenticated
				&& (context?.User.Identity.AuthenticationType == "Cookies"
				|| context?.User.Identity.AuthenticationType == "apikey"))
			_session = HCCustomSession.FromClaims(context.User, context.Request, privilegeCache);
		else
			_session = HCCustomSession.NotAuthenticated();
	}

	/// <summary>
	/// Collects both address errors before throwing, so a caller sees every missing field at once.
	/// Only null or empty strings are rejected. The configuration comes from the session's tenant,
	/// not from the tenantId the other methods receive, and a missing configuration throws.
	/// </summary>
	public async Task SendEmail(string from, string to, MimeMessage message)
	{
		List<ValidationResult> errors = [];
		if (string.IsNullOrEmpty(from))
			errors.Add(new ValidationResult("Invalid sender email", ["Sender"]));
		if (string.IsNullOrEmpty(to))
			errors.Add(new ValidationResult("Invalid receiver email", ["Receiver"]));
		if (errors.Count > 0)
			throw new ValidationErrorException(errors.ToArray());

		EmailConfig.EmailConfig emailConfig = await _emailConfigManager.GetEmailConfiguration(_session.TenantId, _session.CustomerId) ?? throw new Exception("No Email Settings Configured");
		await emailConfig.SendEmail(message);
	}

	public async Task SendInvitationEmailToHost(Guid tenantId, string to, Visit visit)
	{
		// Attendee and host names are joined with ", "; a null collection yields an empty string
		// rather than an exception.
		List<Tuple<string, string>> variables =
		[
			new("date", visit.Date.ToString()),
			new("time", visit.StartTime.ToString()),
			new("senderName", visit.Creator.Name),
			new("attendees", string.Join(", ", visit.Attendees?.Select(a => a.User.Name) ?? Enumerable.Empty<string>())),
			new("hosts", string.Join(", ", visit.Hosts?.Select(a => a.User.Name) ?? Enumerable.Empty<string>())),
		];

		await BaseOperation(tenantId, "Invitation-host.html", "Invitation-host",
			NO_REPLY, to, variables);
	}

	public async Task SendInvitationEmailToAttendee(Guid tenantId, VisitAttendee attendee, Db.Card card, string roomName,
		bool isNewCredential)
	{
		Customer customer;
		using (IServiceScope scope = _serviceScopeFactory.CreateScope())
		{
			ITenantDatabaseLocator dbLocator = scope.ServiceProvider.GetRequiredService<ITenantDatabaseLocator>();
			using MainDatabaseContext db = await dbLocator.LocateDatabase(tenantId);
			// No filter is applied, so this throws if the tenant database holds more than one
			// customer and gives null if it holds none.
			customer = await db.Customers.SingleOrDefaultAsync();
		}
		// A stored WebAddress wins; otherwise the customer's ServerAddress fills {0}. A null
		// customer formats {0} as an empty string.
		string webAddress = customer?.WebAddress ?? string.Format(_webAddress, customer?.ServerAddress);
		string link;
		// Only PIN-only and mobile-credential visits get a link; any other credential type throws
		// before anything is sent.
		switch (attendee.Visit.CredentialType)
		{
			case CredentialType.PinOnly:
				link = webAddress + "#visitorAccess/checkin/" + attendee.CheckInKey;
				break;
			case CredentialType.MobileCredential:
				// A new credential gets a registration-key link; an existing one gets a
				// check-in-key link. The null-forgiving operator means a new mobile credential
				// must already have card.MobileCredential set.
				link = isNewCredential
					? $"{Vendor.MobileCredentialLink}?key={card.MobileCredential!.RegistrationKey}&visitorAccess={card.MobileCredential.HasVisitorAccessLink}&serverAddress={webAddress}"
					: $"{Vendor.MobileCredentialLink}?checkInKey={attendee.CheckInKey}&serverAddress={webAddress}";
				break;
			default: throw new NotImplementedException();
		}

		// PIN is null unless the visit is PIN-only, and ROOM is null unless a room was selected.
		List<Tuple<string, string>> variables =
		[
			new("product", Vendor.ProductName),
			new("NAME", attendee.User.DisplayName),
			new("DATE", attendee.Visit.Date.ToString()),
			new("TIME", attendee.Visit.StartTime.ToString()),
			new("SENDER", attendee.Visit.Creator.Name),
			new("PIN", attendee.Visit.CredentialType == CredentialType.PinOnly
				? $"PIN number: <strong style=\"color:#1898c2;\">{card.PinNumber}</strong>"
				: null),
			new("ROOM", attendee.Visit.IsRoomSelected
				? $"Room: <strong style=\"color:#1898c2;\">{roomName}</strong>"
				: null),
			new("LINK", link),
		];

		await BaseOperation(tenantId, "Invitation-attendee.html", "Invitation-attendee",
			NO_REPLY, attendee.User.Email, variables);
	}

	public async Task SnedVisitCancellationEmailToAttendee(Guid tenantId, VisitAttendee attendee)
	{
		// The same attendee, date, time and sender values are supplied under both the uppercase
		// keys and the lowercase keys.
		List<Tuple<string, string>> variables =
		[
			new("product", Vendor.ProductName),
			new("NAME", attendee.User.DisplayName),
			new("DATE", attendee.Visit.Date.ToString()),
			new("TIME", attendee.Visit.StartTime.ToString()),
			new("SENDER", attendee.Visit.Creator.Name),
			new("attendeeName", attendee.User.DisplayName),
			new("date", attendee.Visit.Date.ToString()),
			new("time", attendee.Visit.StartTime.ToString()),
			new("senderName", attendee.Visit.Creator.Name),
		];

		await BaseOperation(tenantId, "CancelNotification-attendee.html", "CancelNotification-attendee",
			NO_REPLY, attendee.User.Email, variables);
	}

	public async Task SendCheckInSuccessEmailToAttendee(Guid tenantId, VisitAttendee attendee)
	{
		// The cast throws if CheckInTime is null, and an unknown TimeZone id also throws; the UTC
		// check-in time is shown in the visit's own zone.
		System.DateTime localTime = System.TimeZoneInfo.ConvertTimeFromUtc((System.DateTime)attendee.CheckInTime, System.TimeZoneInfo.FindSystemTimeZoneById(attendee.Visit.TimeZone));
		System.DateOnly date = System.DateOnly.FromDateTime(localTime);
		System.TimeOnly time = System.TimeOnly.FromDateTime(localTime);
		List<Tuple<string, string>> variables =
		[
			new("product", Vendor.ProductName),
			new("NAME", attendee.User.DisplayName),
			new("DATE", date.ToString()),
			new("TIME", time.ToString()),
			new("VISITNAME", attendee.Visit.Name),
		];

		await BaseOperation(tenantId, "CheckinSuccess-attendee.html", "CheckinSuccess-attendee",
			NO_REPLY, attendee.User.Email, variables);
	}

	public async Task SendCheckInSuccessEmailToHost(Guid tenantId, VisitAttendee attendee, VisitHost host)
	{
		List<Tuple<string, string>> variables =
		[
			new("userName", attendee.User.DisplayName),
		];

		await BaseOperation(tenantId, "CheckinSuccess-host.html", "CheckinSuccess-host",
			NO_REPLY, host.User.Email, variables);
	}

	public async Task SendVisitCancellationEmailToHost(Guid tenantId, string to, Visit visit)
	{
		// senderName is the current session user, not the visit creator as in the invitation.
		List<Tuple<string, string>> variables =
		[
			new("visitName", visit.Name),
			new("time", visit.StartTime.ToString()),
			new("date", visit.Date.ToString()),
			new("senderName", _session.FullName),
		];

		await BaseOperation(tenantId, "CancelNotification-host.html", "CancelNotification-host", NO_REPLY, to, variables);
	}

	public async Task VisitStatusChangedNotification(Guid tenantId, string to, string name, string status)
	{
		List<Tuple<string, string>> variables =
		[
			new("visitName", name),
			new("status", status),
		];
		await BaseOperation(tenantId, "VisitStatus.html", "VisitStatus", NO_REPLY, to, variables);
	}

	public async Task SendApproveRequest(Guid tenantId, string to, Visit visit)
	{
		Customer customer;
		using (IServiceScope scope = _serviceScopeFactory.CreateScope())
		{
			ITenantDatabaseLocator dbLocator = scope.ServiceProvider.GetRequiredService<ITenantDatabaseLocator>();
			using MainDatabaseContext db = await dbLocator.LocateDatabase(tenantId);
			// Unlike the invitation lookup, this one picks the customer by the session's
			// CustomerId.
			customer = await db.Customers.Where(e => e.Id == _session.CustomerId).SingleOrDefaultAsync();
		}
		string webAddress = customer?.WebAddress ?? string.Format(_webAddress, customer?.ServerAddress);
		string link = webAddress + "#visitManagement/edit/" + visit.Id.ToString();

		List<Tuple<string, string>> variables =
		[
			new("link", link),
			new("visitCreator", visit.Creator.Name),
		];

		// The sender is the session user's email; an empty one makes SendEmail reject the request.
		await BaseOperation(tenantId, "ApproveRequest.html", "ApproveRequest", _session.Email, to, variables);
	}

	public async Task SendMessageToAdmin(Guid tenantId, string from, string to, string message)
	{
		// Skips templates: the message string becomes the raw HTML body, and both mailboxes are
		// given empty display names.
		MimeMessage mailMessage = new()
		{
			Subject = "system notification",
		};

		BodyBuilder builder = new()
		{
			HtmlBody = message
		};
		mailMessage.Body = builder.ToMessageBody();

		mailMessage.Sender = new MailboxAddress("", from);
		mailMessage.To.Add(new MailboxAddress("", to));
		await SendEmail(from, to, mailMessage);
	}

	/// <summary>
	/// The HTML loaded from the file replaces the template's HTML before Fill applies the
	/// variables, and the filled template is then converted and sent through SendEmail.
	/// </summary>
	private async Task BaseOperation(Guid tenantId, string fileName, string templateName, string from, string to,
		List<Tuple<string, string>> variables)
	{
		string html = _emailTemplateManager.LoadHtml(TemplateType.Visit, fileName);
		EmailTemplate template = await _emailTemplateManager.GetTemplate(tenantId, templateName);
		template.SetHTML(html);
		template.Fill(variables);

		MimeMessage mailMessage = _emailTemplateManager.ConvertToMailMessage(template, from, to);
		await SendEmail(from, to, mailMessage);
	}
}
