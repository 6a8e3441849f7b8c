/*
 * Pairs a start and an end timestamp that together bound one log time window.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace ProtectorNet.WebAPI.Controllers.DSRAccessPointService
{
    public class AssaLogTime
    {
        public DateTime StartsOn { get; set; }
        public DateTime EndsOn { get; set; }
    }


}
