/*
 * Builds panel commands that override, toggle or restore a list of outputs, choosing the command
 * family from the panel type. IO64, ELEV64 and new-format panels get IO relay commands, and other
 * panels get ODM relay commands addressed by panel id. One command is produced per index, in the
 * order given, and the array is returned without being sent.
 */
using ProtectorNet.Controllers.Gen1.Abstract;
using System.Collections.Generic;

namespace ProtectorNet.Controllers
{
    internal static class CommandHelper
    {
        internal static IGen1Command[] OverrideOutput(IPanelSession session, RelayOverrideType overrideType, params int[] outputIndexs)
        {
            List<IGen1Command> cmds = new List<IGen1Command>();
            // Null when session does not implement IGen1PanelSession; it is then passed into the
            // IO relay commands as null.
            IGen1PanelSession panelSession = session as IGen1PanelSession;

            // An empty index list yields an empty array.
            foreach (int floor in outputIndexs)
            {
                if (overrideType != RelayOverrideType.ResumeLastSchedule)
                {
                    if (session.Is().IO64() || session.Is().ELEV64() || session.IsNewFormat)
                    {
                        if (overrideType == RelayOverrideType.ResumeLastState)
                        {
                            // Each index is cast to byte, which in an unchecked context wraps
                            // values above 255; for example, 300 becomes 44.
                            cmds.Add(new ResumeIORelayCommand(panelSession, (byte)(floor), session.Is().Door()));
                        }
                        else if (overrideType == RelayOverrideType.Toggle)
                        {
                            cmds.Add(new OverrideIORelayCommand(panelSession,
                                                                NewRelayOverrideModes.Toggle,
                                                                (byte)(floor),
                                                                session.Is().Door()));
                        }
                        else
                        {
                            // Activate maps to On, and every other remaining type maps to Off. For
                            // example, Activate with indexes 3 and 5 on an IO64 panel gives two On
                            // commands, for relays 3 and 5.
                            cmds.Add(new OverrideIORelayCommand(panelSession,
                                                                overrideType == RelayOverrideType.Activate ? NewRelayOverrideModes.On : NewRelayOverrideModes.Off,
                                                                (byte)(floor),
                                                                session.Is().Door()));
                        }
                    }
                    else
                    {
                        // Other panels receive the override type unchanged, addressed by panel id.
                        cmds.Add(new OverrideODMRelayCommand(session.PanelId, overrideType, (byte)(floor)));
                    }
                }
                else // Reset
                {

                    // For ResumeLastSchedule, IO64 and ELEV64 panels get a reset command and
                    // new-format panels get a resume with the door flag fixed to true. Other
                    // panels get an ODM command changed to ResumeLastState; for example, indexes 2
                    // and 7 give two such commands, for relays 2 and 7.
                    if (session.Is().IO64() || session.Is().ELEV64())
                    {
                        if (overrideType == RelayOverrideType.ResumeLastSchedule)
                        {
                            cmds.Add(new ResetIORelayCommand(panelSession, session.Is().Door(), (byte)(floor)));
                        }
                    }
                    else if (session.IsNewFormat)
                    {
                        cmds.Add(new ResumeIORelayCommand(panelSession, (byte)(floor), true));
                    }
                    else
                    {
                        cmds.Add(new OverrideODMRelayCommand(session.PanelId, RelayOverrideType.ResumeLastState, (byte)(floor)));
                    }
                }
            }

            return cmds.ToArray();
        }
    }
}
