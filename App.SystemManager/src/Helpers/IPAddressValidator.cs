using System.Net;
using FluentValidation;
using FluentValidation.Validators;

namespace App.SystemManager.Helpers
{
    /// <summary>
    /// Accepts an IPv4 or IPv6 address as text; an empty value passes, so combine with NotEmpty to
    /// forbid it.
    /// </summary>
    public class IPAddressValidator<T, TProperty> : PropertyValidator<T, TProperty>
    {
        public override string Name => "IPAddressValidator";

        public override bool IsValid(ValidationContext<T> context, TProperty value)
        {
            var text = value?.ToString();
            return string.IsNullOrEmpty(text) || IPAddress.TryParse(text, out _);
        }

        protected override string GetDefaultMessageTemplate(string errorCode) => Lang.SysManager.InvalidIP;
    }
}
