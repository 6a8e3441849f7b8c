/*
 * Builds documentation metadata for every action type the locator returns. Each type's name,
 * description, category and warning come from its attributes, and a throwaway instance created
 * through dependency injection supplies the fail, timeout and success flags. Properties marked
 * with SupportsBindingAttribute become parameter definitions. A companion type named after the
 * action plus "Result", if one loads, supplies the result variables. CLR types are mapped to short
 * JavaScript-style type names throughout, and the definitions come back sorted by category, then
 * name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using ProtectorNet.ACE.Abstract;
using Microsoft.Extensions.DependencyInjection;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel;
using ProtectorNet.ACE.Parsers;
using ProtectorNet.ACE.ActionVariables;


namespace ProtectorNet.ACE.DocGenerator
{
    public class Generator
    {
        private readonly IActionLocator _actionLocator;
        private readonly IServiceProvider _serviceProvider;
        /// <summary>
        /// Type names emitted by FormatTypeForJson; JSTYPE_ENUM is a format string that takes the
        /// enum's short name.
        /// </summary>
        private const string JSTYPE_NUMBER = "number";
        private const string JSTYPE_STRING = "string";
        private const string JSTYPE_BOOL = "boolean";
        private const string JSTYPE_DATE = "date";
        private const string JSTYPE_OBJECT = "object";
        private const string JSTYPE_ARRAY = "array";
        private const string JSTYPE_ENUM = "enum::{0}";

        public Generator(IServiceProvider serviceProvider, IActionLocator actionLocator)
        {
            this._serviceProvider = serviceProvider;
            _actionLocator = actionLocator;
        }

        public IEnumerable<ActionDefinition> Generate()
        {
            var actions = new List<ActionDefinition>();

            var types = FindActionTypesInAssembly();
            foreach (var type in types)
                actions.Add(ParseActionType(type));

            // OrderBy is deferred, so the sort runs each time the caller enumerates the returned
            // sequence; the action list itself is built eagerly above.
            var final = actions.OrderBy(a => a.Category).ThenBy(a => a.Name);
            return final;
        }

        private ActionDefinition ParseActionType(Type actionType)
        {
            var actionDef = new ActionDefinition();

            // Only the part after the last dot is kept, then six characters are cut off, so
            // "FennoLinAction" gives "FennoLin". A type name shorter than six characters makes
            // Substring throw.
            actionDef.Name = actionType.Name.Split('.').Last();
            actionDef.Name = actionDef.Name.Substring(0, actionDef.Name.Length - 6); // remove 'Action'

            // Without an ActionDescriptionAttribute, the trimmed name doubles as the description
            // and Explanation stays unset.
            if (actionType.GetCustomAttributes<ActionDescriptionAttribute>().Any())
            {
                var desc = actionType.GetCustomAttribute<ActionDescriptionAttribute>();
                actionDef.Description = desc.Description;
                actionDef.Explanation = desc.Explanation;
            }
            else
            {
                actionDef.Description = actionDef.Name;
            }

            actionDef.Type = actionType;
            // Category defaults to "General" and Warning to null when the attribute is absent.
            actionDef.Category = actionType.GetCustomAttributes<ActionCategoryAttribute>().Any() ? actionType.GetCustomAttribute<ActionCategoryAttribute>().Category : "General";
            actionDef.Warning = actionType.GetCustomAttributes<ActionWarningAttribute>().Any() ? actionType.GetCustomAttribute<ActionWarningAttribute>().WarningMessage : null;

            // The extra arguments are matched to constructor parameters by type, and the rest are
            // resolved from the service provider. The instance is used only to read its three
            // Supports flags below.
            var actionInstance = (ActivatorUtilities.CreateInstance(_serviceProvider, actionType, _serviceProvider, 1, 1, new Dictionary<string, object>())) as IAction;

            actionDef.SupportsFail = actionInstance.SupportsFail;
            actionDef.SupportsTimeOut = actionInstance.SupportsTimeout;
            actionDef.SupportsSuccess = actionInstance.SupportsSuccess;

            // Keeps properties that carry an attribute whose exact type is
            // SupportsBindingAttribute; subclasses of it don't count. A property with two such
            // attributes would appear twice.
            var actionParameters = (actionType.GetProperties()
                .SelectMany(prop => prop.GetCustomAttributes(true), (prop, a) => new { prop, a })
                .Where(a => a.a.GetType() == typeof(SupportsBindingAttribute))
                .Select(a => a.prop));
            
            var parameters = new List<ActionParameterDefinition>();

            foreach (var prop in actionParameters)
                parameters.Add(ParseActionParameter(prop));

            // Parameters sort by section priority, then priority, then required (false before
            // true), then name.
            actionDef.Parameters = parameters.OrderBy(a => a.SectionPriority).ThenBy(a => a.Priority).ThenBy(a => a.Required).ThenBy(a=>a.Name).ToList();

            var resultType = FindActionResultDefinition(actionType);
            if (resultType != null)
                actionDef.Result = ParseActionResultDefinition(resultType);

            return actionDef;
        }

        private ActionResultDefinition ParseActionResultDefinition(Type resultType)
        {
            var resultDef = new ActionResultDefinition();
            resultDef.Type = resultType;

            // Every public property of the result type becomes a variable, with its
            // DescriptionAttribute text or null.
            foreach (var prop in resultType.GetProperties())
            {
                var desc = prop.GetCustomAttribute<DescriptionAttribute>();

                var varDef = new ActionResultVariableDefinition() {
                    Name = prop.Name,
                    Description = desc != null ? desc.Description : null,
                    Type = FormatTypeForJson(prop.PropertyType),
                };
                resultDef.Variables.Add(varDef);
            }

            return resultDef;
        }

        /// <summary>
        /// Derives the result type from the action's assembly-qualified name: "Ns.FooAction, Asm,
        /// ..." becomes "Ns.FooActionResult, Asm, ...". Type.GetType returns null when no such type
        /// loads, and then no Result is set.
        /// </summary>
        private Type FindActionResultDefinition(Type actionType)
        {
            var actionTypeName = actionType.ToString().Split('.').Last();
            var resultTypeName = Type.GetType(actionType.AssemblyQualifiedName.Replace(actionTypeName, actionTypeName + "Result"));
            return resultTypeName;
        }

        private ActionParameterDefinition ParseActionParameter(PropertyInfo prop)
        {
            var def = new ActionParameterDefinition();

            def.Type = FormatTypeForJson(prop.PropertyType);
            def.Name = prop.Name;

            var actionDesc = prop.GetCustomAttribute<ActionDescriptionAttribute>();
            def.Description = actionDesc == null ? prop.Name : actionDesc.Description;
            def.Explanation = actionDesc == null ? null : actionDesc.Explanation;
            
            var actionSection = prop.GetCustomAttribute<ActionSectionAttribute>();
            if (actionSection != null)
            {
                def.Section = actionSection.Name;
                def.SectionPriority = actionSection.Priority;
            } 
            
            def.Required = prop.GetCustomAttributes().Any(a => a.GetType() == typeof(RequiredAttribute));
            // Defaults used when no ParameterPriorityAttribute is present: priority 99 sorts such
            // parameters after any with a lower attribute priority, and they stay hidden.
            def.Priority = 99;
            def.Visible = false;
                             
            var placeHolder = prop.GetCustomAttribute<ActionPlaceHolderAttribute>();
            if (placeHolder != null)
                def.PlaceHolder = placeHolder.Value;

            var priority = (ParameterPriorityAttribute)prop.GetCustomAttributes().FirstOrDefault(a => a.GetType() == typeof(ParameterPriorityAttribute));
            if (priority != null)
            {
                def.Priority = priority.Priority;
                def.Visible = priority.Visible;
            }

            // Hints from every UIHintsAttribute on the property are flattened into one list.
            def.UIHints = prop.GetCustomAttributes<UIHintsAttribute>().SelectMany(a => a.Hints).ToList();
            
            var defaultAttr = prop.GetCustomAttribute<DefaultValueAttribute>();
            if(defaultAttr != null)
                def.DefaultValue = defaultAttr.Value;

            var rangeAttr = prop.GetCustomAttribute<RangeAttribute>();
            if(rangeAttr != null)
            {
                // The range bounds are boxed values, possibly doubles, so they are converted
                // before being stored as int.
                def.Min = (int?)Math.Max(int.MinValue, Math.Min(int.MaxValue, Convert.ToDouble(rangeAttr.Minimum)));
                // Clamping keeps the cast in range: a maximum of double.MaxValue becomes
                // int.MaxValue.
                def.Max = (int?)Math.Max(int.MinValue, Math.Min(int.MaxValue, Convert.ToDouble(rangeAttr.Maximum)));
            }

            // Runs after the range check, so when both attributes are present the string length
            // bounds overwrite Min and Max.
            var strRangeAttr = prop.GetCustomAttribute<StringLengthAttribute>();
            if(strRangeAttr != null)
            {
                def.Min = strRangeAttr.MinimumLength;
                def.Max = strRangeAttr.MaximumLength;
            }
            return def;
        }

        private IEnumerable<Type> FindActionTypesInAssembly()
        {   
            return _actionLocator.GetActions().Select(a => a.Value);
        }

        /// <summary>
        /// Maps a property type to a JavaScript-style name. Wrapper variable types are checked by
        /// exact type, and anything unmatched, such as a plain class, becomes "object".
        /// </summary>
        private string FormatTypeForJson(Type type)
        {
            // Only the first generic argument is kept: int? gives int and
            // PrimitiveActionVariable<bool> gives bool. The lists below are matched against this
            // type.
            var strippedType = type.GenericTypeArguments.Length > 0 ? type.GenericTypeArguments[0] : type;

            if (type == typeof(FileAttachmentActionVariable))
                return JSTYPE_STRING;
            else if(type == typeof(string))
                return JSTYPE_STRING;
            else if(type.IsPrimitive || Nullable.GetUnderlyingType(type) != null || type == typeof(DateTime) || type.IsEnum || (type.IsGenericType && typeof(PrimitiveActionVariable<>) == type.GetGenericTypeDefinition()))
            {
                var numTypes = new []
                {
                    typeof(short), typeof(int), typeof(long), typeof(short?), typeof(int?), typeof(long?),
                    typeof(ushort), typeof(uint), typeof(ulong), typeof(ushort?), typeof(uint?), typeof(ulong?),
                    typeof(float), typeof(double), typeof(float?), typeof(double?)
                };

                var boolTypes = new []
                {
                    typeof(bool), typeof(bool?), typeof(Boolean), typeof(Boolean?)
                };

                var dateTypes = new []
                {
                    typeof(DateTime), typeof(DateTime?)
                };

                if(numTypes.Contains(strippedType))
                    return JSTYPE_NUMBER;
                else if(boolTypes.Contains(strippedType))
                    return JSTYPE_BOOL;
                else if(dateTypes.Contains(strippedType))
                    return JSTYPE_DATE;
                else if(strippedType.IsEnum)
                    return String.Format(JSTYPE_ENUM, strippedType.ToString().Split('.').Last());
                
                return JSTYPE_OBJECT;
            }
            else if(type == typeof(StringActionVariable))
                return JSTYPE_STRING;
            else if(type == typeof(DictionaryActionVariable))
                return JSTYPE_OBJECT;
            else if(type.IsGenericType && typeof(CollectionActionVariable<>) == type.GetGenericTypeDefinition())
                return JSTYPE_ARRAY;
            
            return JSTYPE_OBJECT;
        }
    }

}
