/*
 * Result of the panels-online query: panel identifier strings split into online and offline lists,
 * plus the shared response status.
 */
using ProtectorNet.WebAPI.Common.DTOs;
using System.Collections.Generic;

namespace ProtectorNet.WebServices.PanelCommandsService
{
    public class PanelsOnlineResponse
    {
        public ResponseStatus ResponseStatus { get; set; }

        public IEnumerable<string> PanelsOnline { get; } = new List<string>();

        public IEnumerable<string> PanelsOffline { get; } = new List<string>();

        /// <summary>
        /// Both properties are get-only, so this constructor is the only way to replace their empty
        /// defaults; a null argument leaves that property null.
        /// </summary>
        public PanelsOnlineResponse(IEnumerable<string> panelsOnline, IEnumerable<string> panelsOffline)
        {
            PanelsOffline = panelsOffline;
            PanelsOnline = panelsOnline;
        }
    }
}
