/*
 * Describes one reader for a user: its parent panel's id, name and model, the reader's id and
 * name, a POEAction code and a list of PanelAction entries.
 */
using System.Collections.Generic;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Db;

namespace ProtectorNet.WebAPI.Controllers.UsersService;

public class UserPanelActionDTO
{
    public int ParentPanelId { get; set; }
    public string ParentPanel { get; set; }
    public string ParentPanelModel { get; set; }

    public int ReaderId { get; set; }
    public string Reader { get; set; }

    public ReaderSpecialActionCode POEAction { get; set; }
    public List<PanelAction> Actions { get; set; }
}
