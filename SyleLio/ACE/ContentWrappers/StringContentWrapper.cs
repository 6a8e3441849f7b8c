namespace ProtectorNet.ACE.ContentWrappers
{
    /// <summary>
    ///     Plain text content wrapper (a web trigger's body of any content type but JSON and XML).
    ///     Text has no parts, so Get finds nothing by path; the text itself is what an expression
    ///     such as @{Trigger.Body} puts in place.
    /// </summary>
    public class StringContentWrapper : IContentWrapper
    {
        public StringContentWrapper(string content = null)
        {
            this.Content = content;
        }

        public object Content { get; private set; }

        public object Get(string pathToResult)
        {
            return string.IsNullOrEmpty(pathToResult) ? this.Content : null;
        }

        public void Set(object content)
        {
            this.Content = content;
        }

        public override string ToString()
        {
            return this.Content as string ?? string.Empty;
        }
    }
}
