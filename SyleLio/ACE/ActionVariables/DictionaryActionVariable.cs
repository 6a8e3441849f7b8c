namespace ProtectorNet.ACE.ActionVariables
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using ProtectorNet.ACE.Abstract;

    /// <summary>
    ///     Dictionary action variable.
    /// </summary>
    public sealed class DictionaryActionVariable : ActionVariableBase, IDictionary<string, object>
    {
        private readonly IVariableParser _variableParser;

        /// <summary>
        /// Stored keys and values may be raw expressions; they are only resolved in GetValue or
        /// TryGetObject.
        /// </summary>
        private readonly Dictionary<string, object> store = new Dictionary<string, object>();

        /// <summary>
        /// Initializes a new instance of the <see cref="DictionaryActionVariable"/> class.
        /// </summary>
        /// <param name="parser">Parser.</param>
        public DictionaryActionVariable(IVariableParser parser)
        {
            this._variableParser = parser;
        }

        object IDictionary<string, object>.this[string key]
        {
            get => this.store[key];
            set => this.store[key] = value;
        }

        /// <summary>
        ///     Retrieves the number of elements saved in this dictionary.
        /// </summary>
        public int Count => this.store.Count;

        /// <summary>
        ///     Retrieves a value that indicates whether dictionary is read-only.
        /// </summary>
        public bool IsReadOnly => ((IDictionary<string, object>)this.store).IsReadOnly;

        /// <summary>
        ///     Gets or sets Keys.
        /// </summary>
        public ICollection<string> Keys => this.store.Keys;

        /// <summary>
        /// These explicit members throw, so code reached through the interface sees no count or
        /// values. The public Count and Keys work.
        /// </summary>
        ICollection<object> IDictionary<string, object>.Values => throw new NotImplementedException();

        ICollection<string> IDictionary<string, object>.Keys => throw new NotImplementedException();

        int ICollection<KeyValuePair<string, object>>.Count => throw new NotImplementedException();

        bool ICollection<KeyValuePair<string, object>>.IsReadOnly => throw new NotImplementedException();

        /// <summary>
        ///     Retrieves the dictionary with elements within it which was saved by user.
        /// </summary>
        /// <param name="context">Context of action.</param>
        /// <returns>Dictionary of elements.</returns>
        public async Task<Dictionary<string, object>> GetValue(IActionContext context)
        {
            Dictionary<string, object> results = new Dictionary<string, object>();
            foreach (KeyValuePair<string, object> val in this.store)
            {
                string key;
                // Keys and values are resolved separately, each through the expression step and
                // then the extended-expression step.
                if (val.Key != null && this._variableParser.IsExpression(val.Key))
                {
                    string expString = await this._variableParser.GetExpressionAsString(context, val.Key, false);
                    if (this._variableParser.IsExtendedExpression(expString))
                    {
                        expString = this._variableParser.GetExtendedExpressionAsString(context, expString);
                    }

                    key = expString;
                }
                else
                {
                    key = val.Key;
                }

                object value;
                if (val.Value is string asString && this._variableParser.IsExpression(asString))
                {
                    string expString = await this._variableParser.GetExpressionAsString(context, val.Value as string, false);
                    if (this._variableParser.IsExtendedExpression(expString))
                    {
                        expString = this._variableParser.GetExtendedExpressionAsString(context, expString);
                    }

                    // Resolved values are always strings; ChangeType to object does not convert
                    // them to any other type.
                    value = Convert.ChangeType(expString, typeof(object));
                }
                else
                {
                    value = val.Value;
                }

                // Two stored keys that resolve to the same string keep the later value.
                results[key] = value;
            }

            return results;
        }

        void ICollection<KeyValuePair<string, object>>.Add(KeyValuePair<string, object> item)
        {
            ((IDictionary<string, object>)this.store).Add(item);
        }

        /// <summary>
        ///     Adds new value to this dictionary with given key.
        /// </summary>
        /// <param name="key">Key of item.</param>
        /// <param name="value">Item value.</param>
        public void Add(string key, object value)
        {
            // Duplicate keys throw, as Dictionary.Add does.
            this.store.Add(key, value);
        }

        void ICollection<KeyValuePair<string, object>>.Clear()
        {
            this.store.Clear();
        }

        bool ICollection<KeyValuePair<string, object>>.Contains(KeyValuePair<string, object> item)
        {
            return ((IDictionary<string, object>)this.store).Contains(item);
        }

        /// <summary>
        ///     Retrieves value that indicates whether dictionary contains value with specified key.
        /// </summary>
        /// <param name="key">Key of item.</param>
        /// <returns>Returns boolean value[true/false] that indicates whether dictionary contains item with specified key.</returns>
        public bool ContainsKey(string key)
        {
            return this.store.ContainsKey(key);
        }

        void ICollection<KeyValuePair<string, object>>.CopyTo(KeyValuePair<string, object>[] array, int arrayIndex)
        {
            ((IDictionary<string, object>)this.store).CopyTo(array, arrayIndex);
        }

        bool ICollection<KeyValuePair<string, object>>.Remove(KeyValuePair<string, object> item)
        {
            return ((IDictionary<string, object>)this.store).Remove(item);
        }

        /// <summary>
        ///     Removes the item with specified key from dictionary.
        /// </summary>
        /// <param name="key">Key of the item.</param>
        /// <returns>Returns boolean value[true/false] that indicates whether operation of removing is successfully completed.</returns>
        public bool Remove(string key)
        {
            return this.store.Remove(key);
        }

        /// <summary>
        ///     Retrieves the object of set variables inside dictionary.
        /// </summary>
        /// <param name="context">Context of the action.</param>
        /// <param name="key">Key of the item.</param>
        /// <param name="value">Out param that contains the final object which dictionary is contains.</param>
        /// <returns>Returns boolean value[true/false] that indicates whether dictionary contests item with specified key.</returns>
        public bool TryGetObject(IActionContext context, string key, out object value)
        {
            if (this.store.TryGetValue(key, out object obj))
            {
                if (obj is string asString && this._variableParser.IsExpression(asString))
                {
                    Task<string> taskGet = this._variableParser.GetExpressionAsString(context, obj as string, false);
                    // Blocks the thread on the async parser so the out-parameter signature can be
                    // kept. This risks deadlock under a synchronization context.
                    taskGet.Wait();
                    string stringValue = taskGet.Result;
                    if (this._variableParser.IsExtendedExpression(stringValue))
                    {
                        stringValue = this._variableParser.GetExtendedExpressionAsString(context, stringValue);
                    }

                    value = Convert.ChangeType(stringValue, typeof(object));
                    return true;
                }
                else
                {
                    value = obj;
                    return true;
                }
            }

            value = null;
            return false;
        }

        bool IDictionary<string, object>.TryGetValue(string key, out object value)
        {
            // Returns the raw stored value without resolving expressions; TryGetObject is the
            // resolving variant.
            bool tryGetResult = this.store.TryGetValue(key, out object objValue);

            if (!tryGetResult)
            {
                value = null;
                return false;
            }

            value = objValue;
            return true;
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.store.GetEnumerator();
        }

        bool IDictionary<string, object>.ContainsKey(string key)
        {
            return this.store.ContainsKey(key);
        }

        void IDictionary<string, object>.Add(string key, object value)
        {
            this.store.Add(key, value);
        }

        bool IDictionary<string, object>.Remove(string key)
        {
            return this.store.Remove(key);
        }

        IEnumerator<KeyValuePair<string, object>> IEnumerable<KeyValuePair<string, object>>.GetEnumerator()
        {
            // Enumerates a copy, so the store can change during enumeration without invalidating
            // the iterator.
            return this.store.ToDictionary(a => a.Key, a => a.Value).GetEnumerator();
        }
    }
}
