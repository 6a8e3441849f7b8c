/*
 * Converts between "key=value;key=value" strings and an object. Category and Selector go to
 * properties, and every other key goes to Params. ToString writes Category and Selector first,
 * followed by Params.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BRAVEBEX.RENBELIX_InteractiveSDK;

namespace App.RENBELIXServer.SDK;

public class RENBELIXAlarmParam
{
    public string Category { get; set; } = null!;
    public string Selector { get; set; } = null!;

    public Dictionary<string, string> Params { get; set; } = new Dictionary<string, string>();

    public static RENBELIXAlarmParam FromStrParam(string strParam)
    {
        string[] args = strParam.Split(';');
        RENBELIXAlarmParam param = new RENBELIXAlarmParam();
        
        foreach (var arg in args)
        {
            string[] kvp = arg.Split('=');

            // A trailing ';' leaves an empty final segment, and a value containing '=' splits into
            // three parts; both throw.
            if (kvp.Length != 2)
                throw new InvalidOperationException("Invalid parameter received " + arg);

            switch (kvp[0])
            {
                case "Category":
                    param.Category = kvp[1];
                    break;
                case "Selector":
                    param.Selector = kvp[1];
                    break;
                default:
                    // When a key repeats, the last value wins.
                    param.Params[kvp[0]] = kvp[1];
                    break;
            }
        }

        return param;
    }

    public override string ToString()
    {
        Dictionary<string, string> mainAttr = new Dictionary<string, string>()
        {
            {Parameters.Query_Category, Category ?? Parameters.Query_Category_ITV2},
            {Parameters.Query_Selector, Selector},
        };

        // Union drops only pairs equal in both key and value. A null Selector is written as "key="
        // because concatenation treats null as empty.
        IEnumerable<string> argList = mainAttr.Union(Params).Select(e => e.Key + "=" + e.Value);
        
        return String.Join(";", argList);
    }
}
