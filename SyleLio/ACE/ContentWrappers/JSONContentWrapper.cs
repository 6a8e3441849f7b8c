namespace ProtectorNet.ACE.ContentWrappers
{
    using Newtonsoft.Json.Linq;

    /// <summary>
    ///     JSON content wrapper: Get reads a path such as "Order.Items[2].Id" from the JSON text,
    ///     giving the plain value of a leaf and the JSON part otherwise; the text itself is what an
    ///     expression such as @{Trigger.Body} puts in place.
    /// </summary>
    public class JSONContentWrapper : IContentWrapper
    {
        /// <summary>
        /// Parsed lazily on the first Get; Set resets it.
        /// </summary>
        private JToken doc;

        public JSONContentWrapper(string content = null)
        {
            this.Content = content;
        }

        public object Content { get; private set; }

        public object Get(string pathToResult)
        {
            if (string.IsNullOrEmpty(pathToResult) || string.IsNullOrEmpty(this.Content as string))
            {
                return null;
            }

            this.doc ??= JToken.Parse((string)this.Content);
            JToken token = this.doc.SelectToken(pathToResult);
            return token is JValue value ? value.Value : token;
        }

        public void Set(object content)
        {
            this.Content = content;
            this.doc = null;
        }

        public override string ToString()
        {
            return this.Content as string ?? string.Empty;
        }
    }
}
