/*
 * Adds one credential to a user after validating it, and returns a validation result together with
 * the new or reused card. The steps run in order: reject bad site code and card combinations,
 * check or generate the PIN, pick a free card number if none was given, then look for an existing
 * card with the same site code and number. A PIN-only credential becomes a card with site code and
 * card number both zero. Cards are only added to or changed in the context and are not saved here.
 * Every path that adds a site code card also writes an admin activity entry.
 */
using MigraDoc.DocumentObjectModel;
using MigraDoc.DocumentObjectModel.Tables;
using DataAnnotations = System.ComponentModel.DataAnnotations;
using Microsoft.AspNetCore.Authorization;
using Microsoft.EntityFrameworkCore;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.CommonActors;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Db;
using ProtectorNet.WebServices;

namespace ProtectorNet.WebAPI.Controllers.UsersService;

[Authorize(AuthenticationSchemes = "Cookies,apikey,odysseykey")]
[ServiceDescription("Users service", "Manage users")]
public partial class UsersController : SydeRo
{
    /// <summary>
    /// Returns an AddCardForUserResult whose card is null whenever the validation result is not
    /// Success. A card with siteCode 0 and cardNumber 0 means a PIN-only credential.
    /// </summary>
    private async Task<AddCardForUserResult> AddCardForUser(
        MainDatabaseContext db,
        IAdminSession session,
        User user,
        string name,
        bool secureManualPin,
        int siteCode,
        uint cardNumber,
        int? pinNumber,
        CredentialType? type,
        bool modifyOnlyCredAction,
        bool isMobileCred = false,
        CardType cardType = CardType.CredentialID_Mobile,
        CredentialAction credentialAction = CredentialAction.NONE)
    {
        DataAnnotations.ValidationResult result;

        if (user == null)
        {
            return new AddCardForUserResult(new DataAnnotations.ValidationResult(ProtectorNet.Lang.Validation.UserNotFound), null);
        }

        if (siteCode < 0)
        {
            return new AddCardForUserResult(new DataAnnotations.ValidationResult(ProtectorNet.Lang.Validation.InvalidSiteCode, new[] { "SiteCode" }), null);
        }

        if (cardNumber < 0)
        {
            return new AddCardForUserResult(new DataAnnotations.ValidationResult(ProtectorNet.Lang.Validation.InvalidCard, new[] { "CardNumber" }), null);
        }

        // A card number needs a site code, so siteCode 0 with cardNumber 1234 is rejected with
        // PINOnlyWithCard.
        if (siteCode == 0 && cardNumber != 0)
        {
            return new AddCardForUserResult(new DataAnnotations.ValidationResult(ProtectorNet.Lang.Validation.PINOnlyWithCard, new[] { "SiteCode", "CardNumber" }), null);
        }

        QRSettings qrsettings = null;

        if (type == CredentialType.QRCode)
        {
            qrsettings = await db.GetQRSettings(session.CustomerId);
        }

        // QR settings are loaded only for QR credentials, so this pattern matches only when a QR
        // credential's settings exist but are not configured.
        if (qrsettings is { IsConfigured: false })
        {
            return new AddCardForUserResult(new DataAnnotations.ValidationResult(ProtectorNet.Lang.Validation.QRSiteCodeNotConfigured, new[] { "SiteCode" }), null);
        }

        // This is computed from the caller's values, before a QR site code replaces siteCode
        // below.
        bool isPinOnly = siteCode == 0 && cardNumber == 0;

        int pin = 0;

        if (pinNumber != null)
        {
            pin = pinNumber.Value;

            if (pin <= 0)
            {
                return new AddCardForUserResult(new DataAnnotations.ValidationResult(ProtectorNet.Lang.Validation.InvalidPIN, new[] { "PinNumber" }), null);
            }

            // A supplied PIN is checked against existing PIN-only records only for PIN-only
            // credentials, and never when modifyOnlyCredAction is set. For card and PIN
            // credentials it only has to be positive.
            if (isPinOnly && secureManualPin && !modifyOnlyCredAction)
            {
                result = await EnsurePinOnlySelectionIsSecure(db, user, session, pin);
            }
            else if (isPinOnly && !modifyOnlyCredAction)
            {
                result = await EnsurePinIsUniqueForPinOnlyRecords(db, user, session, pin);
            }
            else
            {
                result = DataAnnotations.ValidationResult.Success;
            }

            if (result != DataAnnotations.ValidationResult.Success)
            {
                return new AddCardForUserResult(result, null);
            }
        }
        else
        {
            if (isPinOnly)
            {
                pin = await GenerateRandomPinOnlyPinNumber(db, user, session);
            }
            else
            {
                pin = await GenerateRandomCardAndPinPinNumber();
            }

            // Both generators signal that no PIN is free by returning 0, which is never a valid
            // PIN.
            if (pin == 0)
            {
                return new AddCardForUserResult(new DataAnnotations.ValidationResult(ProtectorNet.Lang.Validation.NoPINsAvailable, new[] { "PinNumber" }), null);
            }
        }

        // For QR credentials the configured site code always replaces the one passed in.
        if (type == CredentialType.QRCode)
            siteCode = qrsettings.SiteCode.Value;
        // When a site code is given without a card number, an unused number is drawn from the
        // user's partitions. The range depends on the type: 0 to 49999 for Calipsio, the
        // configured minimum and maximum for QR, and 1 to 9999999 otherwise.
        if (siteCode != 0 && cardNumber == 0)
        {
            if (type == CredentialType.Calipsio)
            {
                cardNumber = await _databaseOperations
                    .QueryUnusedCard(db.Database.GetDbConnection(),
                        user.Partitions.Select(e => e.PartitionId).ToList(),
                        siteCode,
                        0,
                        49999);
            }
            else if (type == CredentialType.QRCode)
                cardNumber = await _databaseOperations
                    .QueryUnusedCard(db.Database.GetDbConnection(),
                        user.Partitions.Select(e => e.PartitionId).ToList(),
                        siteCode,
                        qrsettings.CardNumberMin,
                        qrsettings.CardNumberMax);
            else
            {
                cardNumber = await _databaseOperations
                    .QueryUnusedCard(db.Database.GetDbConnection(),
                        user.Partitions.Select(e => e.PartitionId).ToList(),
                        siteCode,
                        1,
                        9999999);
            }
        }

        if (siteCode == 0 && cardNumber == 0) //Pin only
        {
            // PIN-only cards skip the duplicate-card lookup and get no admin activity entry.
            Card pinCard = new Card(session.CustomerId, pin)
            {
                User = user,
                Name = name,
                CredentialAction = credentialAction
            };

            db.Cards.Add(pinCard);
            return new AddCardForUserResult(DataAnnotations.ValidationResult.Success, pinCard);
        }

        List<int> partitions =
            user.Partitions.Select(e => e.PartitionId).ToList();

        // This looks for a live card with the same site code and number, held by a user who is not
        // soft-deleted and shares any partition with this user. If none is found, it falls back to
        // cards already tracked in this context. Without the fallback, two adds in one unit of
        // work could both claim the same number before saving.
        var card = await db.Users
            .FilterSoftDeleted()
            .SelectMany(e => e.Partitions)
            .Where(e => partitions.Contains(e.PartitionId))
            .Select(e => e.User)
            .SelectMany(e => e.Cards)
            .Include(e => e.User).ThenInclude(e => e.Partitions)
            .Where(a => a.SiteCode == siteCode && a.CardNumber == (int)cardNumber && a.DeletedOn == null && a.CustomerId == session.CustomerId)
            .FirstOrDefaultAsync() ?? db.Cards.Local.Where(a => a.SiteCode == siteCode && a.CardNumber == (int)cardNumber && a.CustomerId == session.CustomerId).FirstOrDefault();

        if (card != null)
        {
            // A card flagged Deleted is never revived. A fresh card is added instead, which keeps
            // the old record as it is.
            if (card.Deleted)
            {
                card = new Card(session.CustomerId, siteCode, cardNumber, pin, type)
                {
                    User = user,
                    Name = name,
                    CardType = cardType,
                    CredentialAction = credentialAction
                };
                db.Cards.Add(card);
                _adminActivityFactory.Create(db, user, ActivityType.Added, card);
                return new AddCardForUserResult(DataAnnotations.ValidationResult.Success, card);
            }
            if (card.User != null)
            {
                // Counts the holder's partitions that remain after FilterActorByPermission for
                // this session. A live holder produces an error either way. When no partitions
                // remain, the message leaves out the holder's name.
                var partitionsUserCard = card.User.Partitions.AsQueryable().FilterActorByPermission(session, e => e.PartitionId, e => e.UserId, Permissions.Manage_Users_Credentials);
                if (partitionsUserCard.Count() == 0 && card.User.DeletedOn == null)
                {
                    return new AddCardForUserResult(new DataAnnotations.ValidationResult(string.Format(ProtectorNet.Lang.Validation.CardAlreadyAssignedNoName, siteCode, cardNumber), new[] { "CardNumber", "SiteCode" }), null);
                }
                else if (partitionsUserCard.Count() > 0 && card.User.DeletedOn == null)
                {
                    return new AddCardForUserResult(new DataAnnotations.ValidationResult(string.Format(ProtectorNet.Lang.Validation.CardAlreadyAssigned, siteCode, cardNumber, card.User.FirstName, card.User.LastName), new[] { "CardNumber", "SiteCode" }), null);
                }

                // The holder here is deleted, so the old card is retired with a timestamp and a
                // new card is created for this user.
                card.DeletedOn = _timeProvider.UtcNow();
                card = new Card(session.CustomerId, siteCode, cardNumber, pin, type)
                {
                    User = user,
                    Name = name,
                    CardType = cardType,
                    CredentialAction = credentialAction,
                    MobileCredential = isMobileCred ? new MobileCredential() : null
                };
                db.Cards.Add(card);
                _adminActivityFactory.Create(db, user, ActivityType.Added, card);
                return new AddCardForUserResult(DataAnnotations.ValidationResult.Success, card);
            } else {
                // The card exists but has no user, so the existing record is reassigned in place.
                // Its PIN and name are overwritten, and no activity entry is written.
                card.User = user;
                card.PinNumber = pin;
                card.Name = name;
                return new AddCardForUserResult(DataAnnotations.ValidationResult.Success, card);
            }
        }

        // No matching card exists, so a new one is created. It gets a MobileCredential only when
        // isMobileCred is true.
        card = new Card(session.CustomerId, siteCode, cardNumber, pin, type)
        {
            User = user,
            Name = name,
            CardType = cardType,
            CredentialAction = credentialAction,
            MobileCredential = isMobileCred ? new MobileCredential() : null
        };
        db.Cards.Add(card);
        _adminActivityFactory.Create(db, user, ActivityType.Added, card);

        return new AddCardForUserResult(DataAnnotations.ValidationResult.Success, card);
    }
}
