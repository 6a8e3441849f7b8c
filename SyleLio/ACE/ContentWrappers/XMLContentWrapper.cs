/*
 * Answers dot-separated path queries against XML text. The text is parsed into an XDocument on
 * first use, and the parse is kept until Set replaces the content. Get skips the first path
 * segment and starts at the root element, then SearchRecursively handles one segment per call. A
 * plain segment matches a child element or, on the last segment, an attribute. A segment ending in
 * ']' selects a container element and picks its children by index or returns them all as a list.
 * Elements with children or attributes are returned through XMLToDictionary.ToDynamic, and other
 * elements as their text.
 */
namespace ProtectorNet.ACE.ContentWrappers
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Xml.Linq;
    using ProtectorNet.ACE.Util;

    /// <summary>
    ///     XML content wrapper.
    /// </summary>
    public class XMLContentWrapper : IContentWrapper
    {
        /// <summary>
        /// Parsed form of Content; null until the first Get, and cleared by Set so an earlier parse
        /// is not reused.
        /// </summary>
        private XDocument doc;

        /// <summary>
        ///     Initializes a new instance of the <see cref="XMLContentWrapper" /> class.
        /// </summary>
        /// <param name="content">Aware content, default is null.</param>
        public XMLContentWrapper(string content = null)
        {
            this.Content = content;
            this.doc = null;
        }

        /// <summary>
        ///     Gets or sets the content.
        /// </summary>
        public object Content { get; private set; }

        /// <summary>
        ///     Retrieves value which is associated witht specified path from content that is wrapped .
        /// </summary>
        /// <param name="pathToResult">Path to result.</param>
        /// <returns>Retrieved value</returns>
        public object Get(string pathToResult)
        {
            if (string.IsNullOrEmpty(pathToResult) || this.Content == null)
            {
                return null;
            }

            // Segment 0 is never compared with anything: for "Root.Order.Id" the search starts at
            // the root element with "Order".
            string[] pathSplit = pathToResult.Split('.');
            int pathPos = 1;

            if (this.doc == null)
            {
                // Content is read through an as-string cast, so content that is not a string
                // reaches XDocument.Parse as null.
                this.doc = XDocument.Parse(this.Content as string);
            }

            XElement elem = this.doc.Elements().First();
            return this.SearchRecursively(pathSplit, pathPos, elem);
        }

        /// <summary>
        ///     Performs search recursively starting from root node
        /// </summary>
        /// <param name="pathSplit">Substrings</param>
        /// <param name="pathPos">The position of processed path</param>
        /// <param name="currentElement">Processed element</param>
        /// <returns>Retrieved value</returns>
        private object SearchRecursively(string[] pathSplit, int pathPos, XElement currentElement)
        {
            string[] splitPathItem;
            string pathItem;
            bool pathLast;
            bool isArray;
            int index;

            // Reached only for a path with a single segment, since recursion never runs past the
            // last segment.
            if (!(pathPos < pathSplit.Length))
            {
                return null;
            }

            pathItem = pathSplit[pathPos];
            pathLast = pathPos == pathSplit.Length - 1;

            // For "Items[2]", splitPathItem is ["Items","2"] and index is 2; "Items[]" gives
            // ["Items"] and index -1, which means the whole list; a non-numeric index makes
            // int.Parse throw.
            isArray = pathItem.EndsWith("]");
            splitPathItem = pathItem.Replace("]", string.Empty).Split(new[] { '[' }, StringSplitOptions.RemoveEmptyEntries);
            index = (splitPathItem.Length > 1) ? int.Parse(splitPathItem[1]) : -1;

            // On the last plain segment, attributes are checked before child elements, so an
            // attribute wins over a child with the same name.
            if (!isArray && pathLast && currentElement.HasAttributes)
            {
                foreach (XAttribute item in currentElement.Attributes())
                {
                    if (item.Name == pathItem)
                    {
                        return item.Value;
                    }
                }
            }

            if (isArray && currentElement.HasElements)
            {
                // The bracketed name selects the first child with that name as the container; its
                // own children are the list items.
                currentElement = currentElement.Elements().Where(a => a.Name == splitPathItem[0]).FirstOrDefault();
                if (currentElement == null)
                {
                    return null;
                }

                // All of the container's children must share one element name; an empty container
                // also fails this check because the count of names is 0.
                bool onlyOneType = currentElement.Elements().Select(a => a.Name).Distinct().Count() == 1;
                bool indexSpecified = splitPathItem.Length > 1;
                if (!onlyOneType)
                {
                    return null;
                }

                // Without an index on the last segment, every child is converted and returned as a
                // List<object>.
                if (pathLast && !indexSpecified)
                {
                    List<object> arr = new List<object>();
                    foreach (XElement item in currentElement.Elements())
                    {
                        arr.Add(XMLToDictionary.ToDynamic(item));
                    }

                    return arr;
                }

                // Position counts children from zero; an index past the last child ends the loop
                // and yields null.
                int position = 0;
                foreach (XElement item in currentElement.Elements())
                {
                    if (indexSpecified)
                    {
                        if (position == index)
                        {
                            if (pathLast)
                            {
                                return XMLToDictionary.ToDynamic(item);
                            }

                            return this.SearchRecursively(pathSplit, pathPos + 1, item);
                        }
                    }
                    else
                    {
                        // Without an index on a middle segment, the walk continues into the first
                        // child whose name equals the container's name.
                        if (item.Name == splitPathItem[0])
                        {
                            return this.SearchRecursively(pathSplit, pathPos + 1, item);
                        }
                    }

                    position++;
                }
            }
            else
            {
                // A plain segment descends into the first child with that name; later children
                // with the same name are not reached.
                foreach (XElement item in currentElement.Elements())
                {
                    if (item.Name == pathItem)
                    {
                        if (pathLast)
                        {
                            // A leaf with children or attributes becomes a dictionary-like object;
                            // otherwise its text is returned.
                            if (item.HasElements || item.HasAttributes)
                            {
                                return XMLToDictionary.ToDynamic(item);
                            }

                            return item.Value;
                        }

                        return this.SearchRecursively(pathSplit, pathPos + 1, item);
                    }
                }
            }

            return null;
        }

        /// <summary>
        ///     Sets content.
        /// </summary>
        /// <param name="content">Content.</param>
        public void Set(object content)
        {
            // The cached parse is cleared so the next Get parses the new content.
            this.Content = content;
            this.doc = null;
        }
    }
}
