/*
 * Carries the fields for creating a notification style, with PartitionId and NotificationTypesCSV
 * marked required for model validation.
 */
using System;
using System.ComponentModel.DataAnnotations;
using Microsoft.AspNetCore.Mvc.ModelBinding;
using ProtectorNet.WebAPI.Common.DTOs;

namespace ProtectorNet.WebServices.NotificationService
{
    public class AddNotificationStyle
    {
        /// <summary>
        /// Nullable, so either end of the time window may be left unset.
        /// </summary>
        public DateTime? StartTime { get; set; }
        public DateTime? EndTime { get; set; }
        [Required]
        public int PartitionId { get; set; }
        public int? AdministratorId { get; set; }
        public int DayOfWeek { get; set; }
        public string Expression { get; set; }
        [Required]
        public string NotificationTypesCSV { get; set; }

        public string Color { get; set; }

        public string ImageData { get; set; }

        public string SoundData { get; set; }
    }
}
