/*
 * Carries a test-email flag and a ResponseStatus back from an email settings update.
 */
using ProtectorNet.WebAPI.Common.DTOs;
using System.ComponentModel;

namespace ProtectorNet.WebServices.CustomerService
{
	public class UpdateEmailSettingsResponse
	{
		[Description("Was a test email sent")]
		public bool TestEmailSent { get; set; }
		public ResponseStatus ResponseStatus { get; set; }
	}
}
