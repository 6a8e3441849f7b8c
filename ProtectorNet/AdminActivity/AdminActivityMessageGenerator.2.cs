/*
 * Builds readable, localized descriptions of administrative activity records by filling a
 * resource-string template with the administrator, target, child, IP address, change list and
 * numbered parameters. Generate picks the template, replaces the fixed tokens, then resolves each
 * {ParamN} token from the record's comma-separated parameters. ParseChanges turns the JSON change
 * list into display values. Property names, type names and enum values are looked up in resources,
 * and each falls back to the raw text with a logged warning.
 */
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using ProtectorNet.Db;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;

namespace ProtectorNet.AdminActivity
{
	public class AdminActivityMessageGenerator : IAdminActivityMessageGenerator
	{
		/// <summary>
		/// Matches tokens such as {Param2} or {Param2:Type}; group 1 holds the 1-based index and
		/// group 2 the optional suffix, which is a type or enum name.
		/// </summary>
		private const string PARAMS_REGEX = @"\{Param(\d+)[:]?(\w+?)?\}";
		private readonly ILogger<AdminActivityMessageGenerator> _logger;

		public AdminActivityMessageGenerator(ILogger<AdminActivityMessageGenerator> logger)
		{
			_logger = logger;
		}

		public string Generate(AdministrativeActivity activityLog, string timeZone, bool includeChanges = true, bool minifyRelated = false)
		{
			// The short template is used only when minifying is requested and the record has a
			// parent.
			bool minify = minifyRelated && activityLog.ParentId.HasValue;
			string messageTemplate = GetMessageTemplate(activityLog.ActivityType, minify);
			string targetType = GetPropType(activityLog.TargetType);
			string childType = GetPropType(activityLog.ChildType);

			string adminName = activityLog.Administrator?.Name;
			if (string.IsNullOrEmpty(adminName))
			{
				_logger.LogWarning("Generate called without Administrator included on log");
				adminName = activityLog.AdministratorId.ToString();
			}
			
			string changes = string.Empty;
			// Each change renders as "Prop: old -> new", or "Prop: new" when the original is
			// empty, and the changes are joined with commas.
			if (includeChanges && !string.IsNullOrEmpty(activityLog.Changes))
				changes = string.Join(", ", ParseChanges(activityLog.Changes, timeZone).Select(e => e.Property + ": " + (!string.IsNullOrEmpty(e.OriginalValue) ? (e.OriginalValue + " -> ") : "") + e.NewValue));

			// Replacing with a null value, such as a missing TargetName, removes the token,
			// because string.Replace treats a null replacement as empty.
			string message = messageTemplate
					.Replace("{Admin}", adminName)
					.Replace("{TargetType}", targetType)
					.Replace("{TargetName}", activityLog.TargetName)
					.Replace("{ChildType}", childType)
					.Replace("{ChildName}", activityLog.ChildName)
					.Replace("{IpAddress}", activityLog.IpAddress)
					.Replace("{Changes}", changes);

			if(!string.IsNullOrEmpty(activityLog.ActivityParams))
			{
				// Parameters are positional, so "a,b" makes {Param2} resolve to "b".
				string[] args = activityLog.ActivityParams.Split(',');
				MatchCollection matches = Regex.Matches(message, PARAMS_REGEX);
				foreach (Match match in matches)
				{
					if (!int.TryParse(match.Groups[1].Value, out int argIndex))
						continue;

					// An index past the end yields an empty string, so {Param3} with two arguments
					// disappears from the message.
					string argVal = argIndex <= args.Length ? args[argIndex - 1] : string.Empty;
					string argType = null;
					// An optional group that did not match still exists with an empty value, so a
					// plain {ParamN} keeps its raw argument.
					if(match.Groups.Count > 2)
					{
						argType = match.Groups[2].Value;
						if (argType == "Type")
							argVal = GetPropType(argVal);
						else if (!string.IsNullOrEmpty(argType))
							argVal = GetEnumValue(argType, argVal);
					}

					// The token text is rebuilt from the parsed parts and every occurrence is
					// replaced at once, so later matches of the same token find nothing left to
					// change.
					string paramName = "{Param" + argIndex + (string.IsNullOrEmpty(argType) ? "" : ":" + argType) + "}";
					message = message.Replace(paramName, argVal);
				}
			}

			return message;
		}

		public List<AdminActivityChange> ParseChanges(string changes, string timeZone)
		{
			// A JSON null deserializes to null, which gives an empty list.
			var items = JsonConvert.DeserializeObject<List<AdminActivityChange>>(changes);
			if (items is null)
				return new List<AdminActivityChange>();

			// The zone id must name a system time zone; an unknown id makes FindSystemTimeZoneById
			// throw.
			var tz = TimeZoneInfo.FindSystemTimeZoneById(timeZone);
			var boolDict = new Dictionary<string, string> {
				{ bool.TrueString, Lang.Generic.Yes },
				{ bool.FalseString, Lang.Generic.No }
			};
			foreach (var item in items)
			{
				item.Property = GetPropName(item.Property);
				if (!string.IsNullOrEmpty(item.EnumType))
				{
					item.OriginalValue = GetEnumValue(item.EnumType, item.OriginalValue);
					item.NewValue = GetEnumValue(item.EnumType, item.NewValue);
				}
				else
				{
					// Booleans are checked first and become localized Yes or No. Other values that
					// parse as dates are treated as UTC and converted to the requested zone.
					if (!string.IsNullOrEmpty(item.NewValue) && boolDict.ContainsKey(item.NewValue))
						item.NewValue = boolDict[item.NewValue];
					else if (DateTime.TryParse(item.NewValue, out var dt))
						item.NewValue = TimeZoneInfo.ConvertTimeFromUtc(dt, tz).ToString();

					if(!string.IsNullOrEmpty(item.OriginalValue) && boolDict.ContainsKey(item.OriginalValue))
						item.OriginalValue = boolDict[item.OriginalValue];
					else if (DateTime.TryParse(item.OriginalValue, out var odt))
						item.OriginalValue = TimeZoneInfo.ConvertTimeFromUtc(odt, tz).ToString();
				}
			}
			return items;
		}

		private string GetMessageTemplate(CommonActors.ActivityType type, bool minify)
		{
			string result = string.Empty;
			// The short variant lives under the activity name plus "_Short". A missing entry falls
			// through to the full template.
			if (minify)
				result = Lang.AdministrativeLog.ResourceManager.GetString(type.ToString() + "_Short");

			if (!string.IsNullOrEmpty(result))
				return result;

			result = Lang.AdministrativeLog.ResourceManager.GetString(type.ToString());
			if (string.IsNullOrEmpty(result))
			{
				_logger.LogWarning("Missing Activity Type {ActivityType} in AdministrativeLog resources", type);
				// Without a resource, a type named Create yields "{Admin} Create {TargetType}
				// {TargetName}", which still gets its tokens filled.
				result = "{Admin} " + type + " {TargetType} {TargetName}";
			}

			return result;
		}

		private string GetPropName(string prop)
		{
			if (string.IsNullOrEmpty(prop))
				return string.Empty;

			// The key is rewritten to "TimeZone" before the resource lookup.
			if (prop == "Timezone")
				prop = "TimeZone";

			var result = Lang.PropName.ResourceManager.GetString("Prop_" + prop);
			if (!string.IsNullOrEmpty(result))
				return result;

			_logger.LogWarning("Missing property name resource for {prop}", prop);
			return prop;
		}

		private string GetPropType(string propType)
		{
			if (string.IsNullOrEmpty(propType))
				return string.Empty;

			var result = Lang.PropName.ResourceManager.GetString("Type_" + propType);
			if (!string.IsNullOrEmpty(result))
				return result;

			_logger.LogWarning("Missing property type resource for {propType}", propType);
			return propType;
		}

		private string GetEnumValue(string enumType, string key)
		{
			if (string.IsNullOrEmpty(enumType) || string.IsNullOrEmpty(key))
				return key;

			// Values of this type are looked up under the TriggerType enum and its resource
			// prefix.
			if (enumType == "ACETriggerType")
				enumType = "TriggerType";

			// For a [Flags] enum, the key is a list such as "A, B". Each name is translated
			// separately, and unknown names are kept as they are.
			bool flags = GetEnumType(enumType)?.GetCustomAttribute<FlagsAttribute>() != null;
			if(flags)
			{
				var values = key.Split(", ").Select(e => Lang.Enums.ResourceManager.GetString(enumType + "_" + e) ?? e);
				return string.Join(", ", values);
			}
			else
			{
				// A numeric key is first turned into its enum member name, so "2" is looked up
				// under that name's resource.
				if (int.TryParse(key, out var val))
				{
					var type = GetEnumType(enumType);
					if (type != null)
						key = Enum.GetName(type, val) ?? key;
				}

				var value = Lang.Enums.ResourceManager.GetString(enumType + "_" + key);
				if (!string.IsNullOrEmpty(value))
					return value;

				_logger.LogWarning("Missing enum resource for {enumType}_{key}", enumType, key);

				return key;
			}
		}

		private Type GetEnumType(string enumType)
		{
			// Every call scans all loaded assemblies and returns the first enum whose simple name
			// matches, or null if none does.
			return AppDomain.CurrentDomain.GetAssemblies().SelectMany(e => e.GetTypes()).FirstOrDefault(e => e.IsEnum && e.Name == enumType);
		}
	}
}
