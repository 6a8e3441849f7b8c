/*
 * Builds the documentation model for every action type the locator reports. Each type is reflected
 * into an ActionDefinition that holds its display name, description, category and warning, the
 * support flags read from a throwaway instance, its bindable parameters and, when a matching
 * result class exists, that class's fields. Generate drives the work by calling ParseActionType
 * once per type. ParseActionType calls ParseActionParameter for each bindable property and
 * ParseActionResultDefinition for the result class. FormatTypeForJson serves both paths and maps
 * CLR and action-variable types onto the script type strings kept in the constants.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Reflection;
using Microsoft.Extensions.DependencyInjection;
using ProtectorNet.ACE.Abstract;
using ProtectorNet.ACE.ActionVariables;
using ProtectorNet.ACE.DocGenerator;
using ProtectorNet.ACE.Parsers;

namespace ProtectorNet.ACE.DocGenerator
{
    #region Action Definition Models

    /// <summary>
    /// One documented action. ParseActionType always fills Name, Description and Category, while
    /// Explanation, Warning and Result may stay null.
    /// </summary>
    public class ActionDefinition
    {
        /// <summary>
        /// Starts with an empty list, so Parameters can be enumerated before parsing replaces it.
        /// </summary>
        public ActionDefinition()
        {
            Parameters = new List<ActionParameterDefinition>();
        }

        public string Name { get; set; }
        public string Description { get; set; }
        public string Explanation { get; set; }
        public Type Type { get; set; }
        public bool SupportsFail { get; set; }
        public bool SupportsTimeOut { get; set; }
        public bool SupportsSuccess { get; set; }
        public string Category { get; set; }
        public string Warning { get; set; }
        public List<ActionParameterDefinition> Parameters { get; set; }
        public ActionResultDefinition Result { get; set; }
    }

    /// <summary>
    /// One bindable property of an action: its script type, layout hints and validation limits, all
    /// taken from attributes.
    /// </summary>
    public class ActionParameterDefinition
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public string Explanation { get; set; }
        public bool Required { get; set; }

        public string Section { get; set; }
        public int SectionPriority { get; set; }

        public string Type { get; set; }
        /// <summary>
        /// Filled from a Range attribute, or from a StringLength attribute, which wins when both
        /// are present; null when neither exists.
        /// </summary>
        public int? Min { get; set; }
        public int? Max { get; set; }
        /// <summary>
        /// Defaults to 99 unless a ParameterPriority attribute sets it.
        /// </summary>
        public int Priority { get; set; }
        public bool Visible { get; set; }
        public List<string> UIHints { get; set; }
        public object DefaultValue { get; set; }
        public string PlaceHolder { get; set; }
    }

    /// <summary>
    /// Describes the companion result class; each public property becomes one entry in Variables.
    /// </summary>
    public class ActionResultDefinition
    {
        public ActionResultDefinition()
        {
            Variables = new List<ActionResultVariableDefinition>();
        }

        public Type Type { get; set; }
        public List<ActionResultVariableDefinition> Variables { get; set; } 
    }

    public class ActionResultVariableDefinition
    {
        public string Name { get; set; }
        public string Description { get; set; }
        /// <summary>
        /// One of the script type strings from FormatTypeForJson, such as number or enum::Name.
        /// </summary>
        public string Type { get; set; }
    }

    #endregion

    public class Generator
    {
        private readonly IActionLocator _actionLocator;
        /// <summary>
        /// Used to construct action instances, and also passed to each of them as their first
        /// constructor argument.
        /// </summary>
        private readonly IServiceProvider _serviceProvider;

        #region JSON Type constants
        private const string JSTYPE_NUMBER = "number";
        private const string JSTYPE_STRING = "string";
        private const string JSTYPE_BOOL = "boolean";
        private const string JSTYPE_DATE = "date";
        private const string JSTYPE_OBJECT = "object";
        private const string JSTYPE_ARRAY = "array";
        /// <summary>
        /// Format string whose placeholder receives the enum's simple type name.
        /// </summary>
        private const string JSTYPE_ENUM = "enum::{0}";
        #endregion

        #region Constructor
        public Generator(IServiceProvider serviceProvider, IActionLocator actionLocator)
        {
            _serviceProvider = serviceProvider;
            _actionLocator = actionLocator;
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Parses every located action type and returns the results sorted by category, then by
        /// name; the sort runs lazily over the finished list.
        /// </summary>
        public IEnumerable<ActionDefinition> Generate()
        {
            var parsedActionTypes = new List<ActionDefinition>();
            var actionTypes = FindActionTypesInAssembly();
            foreach (var t in actionTypes)
                parsedActionTypes.Add(ParseActionType(t));

            return parsedActionTypes
                .OrderBy(a => a.Category)
                .ThenBy(a => a.Name);
        }

        #endregion

        #region Private methods

        private ActionDefinition ParseActionType(Type actionType)
        {
            // The name is the type's simple name minus its last six characters, so FooAction
            // becomes Foo. Without an ActionDescription attribute the description falls back to
            // that name; without an ActionCategory attribute the category is General.
            var actionDef = new ActionDefinition();

            // Get name of action
            actionDef.Name = actionType.Name.Split('.').Last();
            // Trim Action postfix
            actionDef.Name = actionDef.Name.Substring(0, actionDef.Name.Length - 6);

            // Get action description (or set to name)
            if (actionType.GetCustomAttributes<ActionDescriptionAttribute>().Any())
            {
                var attrib = actionType.GetCustomAttribute<ActionDescriptionAttribute>();
                actionDef.Description = attrib.Description;
                actionDef.Explanation = attrib.Explanation;
            } 
            else
            {
                actionDef.Description = actionDef.Name;
            }

            // Set type
            actionDef.Type = actionType;

            // Get action category
            actionDef.Category = actionType.GetCustomAttributes<ActionCategoryAttribute>().Any()
                ? actionType.GetCustomAttribute<ActionCategoryAttribute>().Category
                : "General";


            // Get warning message if applicable
            actionDef.Warning = actionType.GetCustomAttributes<ActionWarningAttribute>().Any()
                ? actionType.GetCustomAttribute<ActionWarningAttribute>().WarningMessage
                : null;

            // Get an instance of our action
            var action = ActivatorUtilities.CreateInstance(_serviceProvider, actionType, _serviceProvider, 1, 1, new Dictionary<string, object>()) as IAction;

            // Support options
            actionDef.SupportsFail = action.SupportsFail;
            // These flags come from a live instance created with the service provider, the values
            // 1 and 1 and an empty dictionary as extra constructor arguments. Every action type
            // therefore needs a constructor that accepts that shape, and it must be an IAction.
            actionDef.SupportsTimeOut = action.SupportsTimeout;
            actionDef.SupportsSuccess = action.SupportsSuccess;
            
            // Get all serializable properties on the action
            // That is, all properties with a [SupportsBinding] attribute
            var properties = actionType
                .GetProperties()
                .SelectMany(prop => prop.GetCustomAttributes(true), 
                            (prop, a) => new {prop = prop, a = a})
                .Where(a => a.a.GetType() == typeof (SupportsBindingAttribute))
                .Select(a => a.prop);


            // Only properties that carry an attribute whose exact type is SupportsBindingAttribute
            // become parameters; subclasses of that attribute are not matched.
            var parameters = new List<ActionParameterDefinition>();

            // Parse each serializable property
            foreach (var prop in properties)
                parameters.Add(ParseActionParameter(prop));

            // The effective order is SectionPriority, then Priority, then Required with false
            // before true, then Name.
            actionDef.Parameters = parameters
                .OrderBy(a => a.SectionPriority)
                .ThenBy(a => a.Priority)
                .ThenBy(a => a.Required)
                .ThenBy(a => a.Name)
                .ToList();

            // Get the result type and parse it
            var actionResult = FindActionResultDefinition(actionType);
            // When no result class is found, Result stays null.
            if (actionResult != null)
                actionDef.Result = ParseActionResultDefinition(actionResult);

            return actionDef;
        }

        /// <summary>
        /// Lists every public property of the result class, inherited ones included, each with its
        /// DescriptionAttribute text (or null) and its script type.
        /// </summary>
        private ActionResultDefinition ParseActionResultDefinition(Type resultType)
        {
            var resultDef = new ActionResultDefinition();

            // Set type
            resultDef.Type = resultType;

            foreach (var prop in resultType.GetProperties())
            {
                var description = prop.GetCustomAttribute<DescriptionAttribute>();

                resultDef.Variables.Add(new ActionResultVariableDefinition()
                {
                    Name = prop.Name,
                    Description = description != null ? description.Description : null,
                    Type = FormatTypeForJson(prop.PropertyType)
                });
            }

            return resultDef;
        }

        /// <summary>
        /// Looks for a class named after the action plus Result, in the same namespace and
        /// assembly, by rewriting the assembly-qualified name; for example, Ns.FooAction becomes
        /// Ns.FooActionResult. Type.GetType returns null when no such type exists.
        /// </summary>
        private Type FindActionResultDefinition(Type actionType)
        {
            // Determine the name of the class
            var originalClassName = actionType
                .ToString()
                .Split('.')
                .Last();

            // Search for the type here
            var type = Type.GetType(actionType.AssemblyQualifiedName.Replace(originalClassName, originalClassName + "Result"));

            return type;
        }

        /// <summary>
        /// Builds one parameter entry from the property's attributes. Anything no attribute sets
        /// keeps a fixed default: the description equals the name, priority is 99, it is not
        /// visible, it has no placeholder, and its section is null with priority 0.
        /// </summary>
        private ActionParameterDefinition ParseActionParameter(PropertyInfo prop)
        {
            var parameterDef = new ActionParameterDefinition();

            // Parse data type into JSON
            parameterDef.Type = FormatTypeForJson(prop.PropertyType);

            // Get parameter name and its description (or the name if no description exists)
            parameterDef.Name = prop.Name;
            var descriptionAttribute = prop.GetCustomAttribute<ActionDescriptionAttribute>();
            parameterDef.Description = descriptionAttribute == null ? prop.Name : descriptionAttribute.Description;
            parameterDef.Explanation = descriptionAttribute == null ? null : descriptionAttribute.Explanation;

            var sectionInfo = prop.GetCustomAttribute<ActionSectionAttribute>();
            if (sectionInfo != null) 
            {
                parameterDef.Section = sectionInfo.Name;
                parameterDef.SectionPriority = sectionInfo.Priority;
            }

            // Check if this parameter is required
            parameterDef.Required = prop.GetCustomAttributes().Any(a => a.GetType() == typeof(RequiredAttribute));

            // Default priority
            parameterDef.Priority = 99;
            // Required counts only an attribute whose exact type is RequiredAttribute. Priority
            // and visibility keep these defaults unless a ParameterPriority attribute of that
            // exact type is found below.
            parameterDef.Visible = false;

            // Set to default
            parameterDef.PlaceHolder = null;

            var placeholder = prop.GetCustomAttribute<ActionPlaceHolderAttribute>();
            if (placeholder != null)
                parameterDef.PlaceHolder = placeholder.Value;

            // Get priority and visible settings
            var paramPriority = (ParameterPriorityAttribute)prop.GetCustomAttributes().FirstOrDefault(a => a.GetType() == typeof(ParameterPriorityAttribute));            
            if (paramPriority != null) 
            {
                parameterDef.Priority = paramPriority.Priority;
                parameterDef.Visible = paramPriority.Visible;
            }

            // Get UI Hints
            parameterDef.UIHints = prop.GetCustomAttributes<UIHintsAttribute>()
                .SelectMany(a => a.Hints)
                .ToList();

            // Get default values and constraints
            var defaultvalue = prop.GetCustomAttribute<DefaultValueAttribute>();
            // Hints from every UIHints attribute are flattened into one list, which is empty when
            // there are none. DefaultValue is copied only when the attribute is present.
            if (defaultvalue != null)
                parameterDef.DefaultValue = defaultvalue.Value;

            // The Range bounds are cast to int, so the limits are stored as whole numbers.
            var rangeAttribute = prop.GetCustomAttribute<RangeAttribute>();
            if (rangeAttribute != null) {
                parameterDef.Min = (int)Convert.ToDouble(rangeAttribute.Minimum);
                parameterDef.Max = (int)Convert.ToDouble(rangeAttribute.Maximum);
            }

            // This runs after Range, so a StringLength attribute overwrites any Range limits, and
            // Min becomes its MinimumLength.
            var lengthAttribute = prop.GetCustomAttribute<StringLengthAttribute>();
            if (lengthAttribute != null) {
                parameterDef.Min = lengthAttribute.MinimumLength;
                parameterDef.Max = lengthAttribute.MaximumLength;
            }

            return parameterDef;
        }

        /// <summary>
        /// Only the Type values of the locator's dictionary are used; its keys are ignored.
        /// </summary>
        private IEnumerable<Type> FindActionTypesInAssembly()
        {
            return _actionLocator.GetActions().Select(a => a.Value);
        }
        /// <summary>
        /// Maps a property type to a script type string, and the order of the checks matters. File
        /// attachments and plain strings come first and map to string. Primitives, nullables,
        /// DateTime, enums and PrimitiveActionVariable&lt;T&gt; are then classified by their first
        /// generic argument, or by themselves when not generic. StringActionVariable, DictionaryActionVariable and
        /// CollectionActionVariable&lt;T&gt; follow, and anything else is object.
        /// </summary>
        private string FormatTypeForJson(Type type)
        {
            // For a generic type this is its first type argument, e.g. int for
            // PrimitiveActionVariable<int>; otherwise it is the type itself.
            var genericArg = type.GenericTypeArguments.Length > 0
                ? type.GenericTypeArguments[0]
                : type;

            if (type == typeof(FileAttachmentActionVariable))
                return JSTYPE_STRING;

            if (type == typeof(string))
                return JSTYPE_STRING;

            if (type.IsPrimitive || Nullable.GetUnderlyingType(type) != null || type == typeof(DateTime) || type.IsEnum ||
                (type.IsGenericType && typeof(PrimitiveActionVariable<>) == type.GetGenericTypeDefinition()))
            {
                var numTypes = new[]
                {
                        typeof(Int16), typeof(int), typeof(long),
                        typeof(Int16?), typeof(int?), typeof(long?),
                        typeof(UInt16), typeof(UInt32), typeof(UInt64),
                        typeof(UInt16?), typeof(UInt32?), typeof(UInt64?),
                        typeof(float), typeof(double), typeof(float?), typeof(double?)
                    };
                var boolTypes = new[] { typeof(bool), typeof(bool?), typeof(Boolean), typeof(Boolean?) };
                var dateTypes = new[] { typeof(DateTime), typeof(DateTime?) };

                if (numTypes.Contains(genericArg))
                    return JSTYPE_NUMBER;

                if (boolTypes.Contains(genericArg))
                    return JSTYPE_BOOL;

                if (dateTypes.Contains(genericArg))
                    return JSTYPE_DATE;

                // For example, PrimitiveActionVariable<Ns.Mode>, where Mode is an enum, yields
                // enum::Mode.
                if (genericArg.IsEnum)
                    return string.Format(JSTYPE_ENUM, genericArg.ToString().Split('.').Last());

                // Primitives outside the lists above, such as byte or char, end up here.
                return JSTYPE_OBJECT;
            }

            if (type == typeof(StringActionVariable))
                return JSTYPE_STRING;

            if (type == typeof(DictionaryActionVariable))
                return JSTYPE_OBJECT;

            // Any CollectionActionVariable<T> is an array, whatever its element type.
            if (type.IsGenericType &&
                typeof(CollectionActionVariable<>) == type.GetGenericTypeDefinition())
                return JSTYPE_ARRAY;

            return JSTYPE_OBJECT;
        }

        #endregion
    }
}
