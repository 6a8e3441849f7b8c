/*
 * Holds how directory users become access credentials: a credential method and type, an optional
 * fixed site code, and the names of the directory fields to read the site code, card and PIN from,
 * each name at most 255 characters.
 */
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;
using CommonValidators;
using ProtectorNet.CommonActors;
using ProtectorNet.Lang;

namespace ProtectorNet.Db.EntraID
{
	[DataContract]
	public class EntraIDCredentialConfiguration
	{
		
		[Key]
		[DataMember]
		public int Id { get; set; }
		[DataMember]
		public LDAPCredentialMethod CredentialMethod { get; set; }
		[DataMember]
		public LDAPCredentialType CredentialType { get; set; }
		/// <summary>
		/// When set it must be 1 to 65535; null passes, because range validation skips null values.
		/// </summary>
		[Range(1, 65535, ErrorMessageResourceName = nameof(Validation.AttributeRange), ErrorMessageResourceType = typeof(Validation))]
		[DataMember]
		public int? FixedSiteCode { get; set; }
		
		[StringLength(255, ErrorMessageResourceName = nameof(Validation.AttributeStringLength), ErrorMessageResourceType = typeof(Validation))]
		[DataMember]
		public string? SiteCodeField { get; set; }
		[StringLength(255, ErrorMessageResourceName = nameof(Validation.AttributeStringLength), ErrorMessageResourceType = typeof(Validation))]
		[DataMember]
		public string? CardField { get; set; }
		[StringLength(255, ErrorMessageResourceName = nameof(Validation.AttributeStringLength), ErrorMessageResourceType = typeof(Validation))]
		[DataMember]
		public string? PinField { get; set; }
	}	
}
