using Microsoft.AspNetCore.Mvc;
using ProtectorNet.Auth.Abstract.Config;
using ProtectorNet.Db;
using ProtectorNet.Lang;
using ProtectorNet.WebAPI.Common.DTOs;
using System.ComponentModel.DataAnnotations;

namespace ProtectorNet.WebAPI.Controllers.AdministratorService
{
    /// <summary>
    /// Password policy limits returned to clients. PasswordRequirements is a flags value, so
    /// several requirements can be combined in one number.
    /// </summary>
    public class PasswordReqs
    {
        /// <summary>
        /// The Minimum password length configured
        /// </summary>
        /// <example>12</example>
        public int MinPasswordLength { get; set; }

        /// <summary>
        /// The Max password length configured
        /// </summary>
        /// <example>128</example>
        public int MaxPasswordLength { get; set; }

        /// <summary>
        /// The specific password requirements
        /// </summary>
        /// <example>32</example>
        public PasswordRequirementFlags PasswordRequirements { get; set; }
    }
}
