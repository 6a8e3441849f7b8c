/*
 * Implements IActionBinder, keeping the service provider passed to its constructor. Bind copies a
 * plan's parameters onto the action's properties by name: an action variable (created by the
 * action's constructor) takes the raw value through its SetValue (a dictionary variable, each
 * entry), so expressions stay unparsed until the action runs; any other writable property takes
 * the value converted to its type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json.Linq;
using ProtectorNet.ACE.Abstract;

namespace ProtectorNet.ACE.ActionVariables
{
    public class ActionBinder : IActionBinder
    {
        private readonly IServiceProvider _serviceProvider;

        public ActionBinder(IServiceProvider serviceProvider)
        {
            _serviceProvider = serviceProvider;
        }

        public void Bind<T>(T model, Dictionary<string, object> changes) where T : IAction
        {
            if (changes == null) return;
            foreach (var change in changes)
            {
                var prop = model.GetType().GetProperty(change.Key, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
                if (prop == null) continue;

                var current = prop.GetValue(model);
                if (current is IDictionary<string, object> dictionary && change.Value != null)
                {
                    // A dictionary variable (headers, say) takes each entry of the given object.
                    foreach (var entry in JObject.FromObject(change.Value))
                        dictionary[entry.Key] = entry.Value is JValue value ? value.Value : entry.Value?.ToString();
                }
                else if (current is ActionVariableBase)
                {
                    var setters = current.GetType().GetMethods().Where(m => m.Name == "SetValue" && m.GetParameters().Length == 1).ToList();
                    var setter = setters.FirstOrDefault(m => change.Value != null && change.Value is not string && m.GetParameters()[0].ParameterType.IsInstanceOfType(change.Value))
                        ?? setters.First(m => m.GetParameters()[0].ParameterType == typeof(string));
                    var arg = setter.GetParameters()[0].ParameterType == typeof(string) ? change.Value?.ToString() : change.Value;
                    setter.Invoke(current, new[] { arg });
                }
                else if (prop.CanWrite)
                {
                    prop.SetValue(model, change.Value == null ? null : JToken.FromObject(change.Value).ToObject(prop.PropertyType));
                }
            }
        }
    }
}
