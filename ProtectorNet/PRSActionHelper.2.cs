/*
 * Turns a panel action code and its parameters into the list of output numbers it affects. Any
 * number above 64 is lowered by 64, so 70 becomes 6 while 64 stays 64.
 */
using ProtectorNet.Controllers.Gen1.Abstract;
using System.Collections.Generic;

namespace ProtectorNet
{
    public static class PRSActionHelper
    {
        public static List<int> ParseOutputIndex(ProtectorNet.Controllers.Gen1.Abstract.PanelActionCode actionCode, int target, int param1, int param2)
        {

            switch (actionCode)
            {
                case Controllers.Gen1.Abstract.PanelActionCode.On:
                case Controllers.Gen1.Abstract.PanelActionCode.OnRelay:
                case Controllers.Gen1.Abstract.PanelActionCode.OnLight:
                case Controllers.Gen1.Abstract.PanelActionCode.Off:
                case Controllers.Gen1.Abstract.PanelActionCode.OffRelay:
                case Controllers.Gen1.Abstract.PanelActionCode.OffLight:
                    // Plain on and off codes affect only the target.
                    return new List<int>() { target > 64 ? (target - 64) : target };

                case Controllers.Gen1.Abstract.PanelActionCode.OnOff:
                case Controllers.Gen1.Abstract.PanelActionCode.OnOffRelay:
                case Controllers.Gen1.Abstract.PanelActionCode.OnOffLight:
                    // Each parameter packs two extra outputs in its high and low bytes, e.g.
                    // 0x0305 gives low 5 and high 3. A zero byte adds nothing, and the list runs
                    // target, param1 low, param1 high, param2 low, param2 high.
                    int p1High = (param1 >> 8);
                    int p1Low = param1 - (p1High << 8);
                    int p2High = (param2 >> 8);
                    int p2Low = param2 - (p2High << 8);
                    List<int> outputs = new List<int>() { target > 64 ? (target - 64) : target };
                    if (p1Low != 0)
                        outputs.Add(p1Low > 64 ? (p1Low - 64) : p1Low);
                    if (p1High != 0)
                        outputs.Add(p1High > 64 ? (p1High - 64) : p1High);
                    if (p2Low != 0)
                        outputs.Add(p2Low > 64 ? (p2Low - 64) : p2Low);
                    if (p2High != 0)
                        outputs.Add(p2High > 64 ? (p2High - 64) : p2High);
                    return outputs;

                // Any other action code yields an empty list.
                default:
                    return new List<int>();

            }
                        
        }
    }
}
