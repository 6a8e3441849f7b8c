/*
 * Holds the input for adding an alarm server; ASP.NET Core model validation checks its
 * data-annotation attributes and takes error texts from the Validation resources.
 */
using CommonValidators;
using ProtectorNet.Alarm.Abstract.Enums;
using ProtectorNet.Lang;
using System.ComponentModel.DataAnnotations;

namespace ProtectorNet.WebAPI.Controllers.AlarmServerService
{
    public class AddAlarmServerRequest
    {
        /// <summary>
        /// Name must be 2 to 255 characters long, so "A" fails and "Lobby" passes, and it is also
        /// checked against the listed punctuation characters.
        /// </summary>
        [
            Required(ErrorMessageResourceName = nameof(Validation.AttributeRequired), ErrorMessageResourceType = typeof(Validation)),
            StringLength(255, MinimumLength = 2, ErrorMessageResourceName = nameof(Validation.AttributeStringLength), ErrorMessageResourceType = typeof(Validation)),
            MayNotContainValidator(new char[] { '?', '#', '$', '%', '^', '&', '*', '@', '!', '<', '>', '+', '=', '\\', '/', ';', '"', '~', ',' })
        ]
        public string Name { get; set; }

        [Required(ErrorMessageResourceName = nameof(Validation.AttributeRequired), ErrorMessageResourceType = typeof(Validation))]
        public int UnknownServerId { get; set; }

        [Required(ErrorMessageResourceName = nameof(Validation.AttributeRequired), ErrorMessageResourceType = typeof(Validation))]
        public string TimeZone { get; set; }

        /// <summary>
        /// It has no validation attribute, so an omitted value keeps the enum default of zero.
        /// </summary>
        public AlarmPanelType AlarmPanelType { get; set; }
    }
}
