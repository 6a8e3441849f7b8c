/*
 * Parses and rebuilds the toolkit's parameter strings of the form key=value;key=value. Category
 * and Selector get their own properties, and every other key goes into Params. A request can
 * therefore be parsed, edited through Params and serialized back, and ToLogString gives a copy
 * with the access and installer codes masked.
 */
using Microsoft.Extensions.Primitives;
using BRAVEBEX.RENBELIX_InteractiveSDK;

namespace App.RENBELIXServer.SDK
{
    public class RENBELIXAlarmParam
    {
        public string Category { get; set; }

        public string Selector { get; set; }

        /// <summary>
        /// Each segment must split on '=' into exactly two parts, so an empty segment (such as
        /// after a trailing ';') or a value containing '=' throws. A repeated key keeps its last
        /// value. Example: Category=A;Selector=AccountInfo;X=1 gives Category A, Selector
        /// AccountInfo and Params {X: 1}.
        /// </summary>
        public static RENBELIXAlarmParam FromStrParam(string strParam)
        {
            var parts = strParam.Split(';');
            var result = new RENBELIXAlarmParam();

            foreach (var part in parts)
            {
                var keyValue = part.Split('=');
                if (keyValue.Length != 2) throw new InvalidOperationException("Invalid parameter received " + part);
                switch (keyValue[0])
                {
                    case "Category":
                        result.Category = keyValue[1];
                        break;
                    case "Selector":
                        result.Selector = keyValue[1];
                        break;
                    default:
                        result.Params[keyValue[0]] = keyValue[1];
                        break;
                }
            }
            return result;
        }

        /// <summary>
        /// Category and Selector are written first. Union removes only pairs equal in both key and
        /// value, so a Params entry reusing one of those keys with a different value appears twice.
        /// </summary>
        public override string ToString()
        {
            var def = new Dictionary<string, string>()
            {
                {Parameters.Query_Category,this.Category ?? Parameters.Query_Category_ITV2 },
                {Parameters.Query_Selector,this.Selector}
            };
            return string.Join(";", def.Union(this.Params).Select(e => e.Key + "=" + e.Value));
        }

        public string ToLogString()
        {
            // Params is copied so that masking leaves the live request untouched.
            var masked = new RENBELIXAlarmParam { Category = this.Category, Selector = this.Selector, Params = new Dictionary<string, string>(this.Params) };
            foreach (var key in new[] { Parameters.ITV2_Param_AccessCode, "ITV2_InstallersCode" })
            {
                if (masked.Params.ContainsKey(key)) masked.Params[key] = "***";
            }
            return masked.ToString();
        }

        public Dictionary<string, string> Params { get; set; } = new();
    }
}
