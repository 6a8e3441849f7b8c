using System.ComponentModel.DataAnnotations;
using System.Linq.Expressions;
using ProtectorNet.WebAPI.Common.DTOs;
using CommonValidators;
using Microsoft.AspNetCore.Mvc;

using ProtectorNet.ACE.Abstract;
using ProtectorNet.Db;
using ProtectorNet.Lang;


namespace ProtectorNet.WebServices.LinkingService
{
    /// <summary>
    /// Body for running an action plan; the dictionary has no setter, so only its contents can
    /// change.
    /// </summary>
    public class ExecuteActionPlanRequest
    {
        /// <summary>
        /// session variables
        /// </summary>
        public Dictionary<string, object> SessionVars { get; } = new Dictionary<string, object>();
    } // end of ExecuteActionPlanRequest class
} // end of WebServices.LinkingService namespace
