/*
 * Carries the details needed to add a person. These are their names, email, optional start and
 * expiry dates, and partition ids. It also carries role and door-behavior flags, a security level,
 * a source, image strings, alternate ids and notes. There are no validation attributes, so any
 * checks must happen wherever the object is used. Most flags default to false.
 */
using CommonValidators;
using ProtectorNet.Auth;
using ProtectorNet.CommonActors;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Db;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace ProtectorNet.UserManager
{
    public class AddUser
    {
        public string RecordId { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Email { get; set; }

        /// <summary>
        /// Null means no start date was given.
        /// </summary>
        private DateTime? startedOn = null;

        public DateTime? StartedOn
        {
            get => startedOn;
            set => startedOn = value;
        }

        /// <summary>
        /// Null means the person has no expiry date.
        /// </summary>
        private DateTime? expiresOn = null;

        public DateTime? ExpiresOn
        {
            get => expiresOn;
            set => expiresOn = value;
        }

        public List<int> Partitions { get; set; }

        public bool IsMaster { get; set; } = false;

        public bool IsSupervisor { get; set; } = false;

        public bool IsSecurity { get; set; } = false;

        public bool FirstCardInEnabled { get; set; } = false;

        public bool HandicapOpener { get; set; } = false;

        /// <summary>
        /// Defaults to 1 when the caller sends no security level.
        /// </summary>
        public int SecurityLevelId { get; set; } = 1;

        public ObjectSource UserSource { get; set; } = ObjectSource.Local;

        public string CardHolderImage { get; set; }

        public string AccessoryImage1 { get; set; }

        public string AccessoryImage2 { get; set; }

        public string AlternateId1 { get; set; }

        public string AlternateId2 { get; set; }

        public string Notes { get; set; }

        /// <summary>
        /// Unlike the other flags, this one starts as true.
        /// </summary>
        public bool SendDisabled { get; set; } = true;

        public bool CanTripleSwipe { get; set; } = false;

        public bool CanDisengageEmergencyAlarm { get; set; } = false;

        /// <summary>
        /// No initializer, so it starts as false.
        /// </summary>
        public bool IsTemporary { get; set; }
    }
}
