using System;
using System.Linq;
using System.Xml;
using System.Xml.Linq;

namespace Lorvodor.Ecr.FiscalizationHR20.Helpers.Xml
{
    /// <summary>
    /// The LINQ to XML and XmlDocument variants use different emptiness rules. The XmlDocument
    /// variant keeps any element that has an attribute, including a namespace declaration.
    /// </summary>
    public static class XmlCleanupHelper
    {
        /// <summary>
        /// Removes all empty nodes from XML document (using LINQ to XML)
        /// </summary>
        /// <param name="xmlContent">XML content as string</param>
        /// <returns>Cleaned XML content</returns>
        public static string RemoveEmptyNodes(string xmlContent)
        {
            // Whitespace-only input also throws ArgumentNullException, not only null.
            if (string.IsNullOrWhiteSpace(xmlContent))
                throw new ArgumentNullException(nameof(xmlContent));

            try
            {
                // Load XML document
                var document = XDocument.Parse(xmlContent);

                // Remove empty elements
                RemoveEmptyElementsRecursive(document.Root);

                // Return cleaned XML as string
                return document.ToString();
            }
            catch (Exception ex)
            {
                // Parse errors and removal errors alike are wrapped, with the cause kept as the
                // inner exception.
                throw new InvalidOperationException($"Greška pri uklanjanju praznih čvorova iz XML-a", ex);
            }
        }

        /// <summary>
        /// Removes all empty nodes from XML document (XDocument version)
        /// </summary>
        /// <param name="document">XML document object</param>
        public static void RemoveEmptyNodes(XDocument document)
        {
            // A document without a root is rejected the same way as a null document.
            if (document?.Root == null)
                throw new ArgumentNullException(nameof(document));

            RemoveEmptyElementsRecursive(document.Root);
        }

        /// <summary>
        /// Recursively removes empty elements (LINQ to XML)
        /// </summary>
        private static void RemoveEmptyElementsRecursive(XElement element)
        {
            if (element == null)
                return;

            // Copy collection to avoid modifying during iteration
            var children = element.Elements().ToList();

            // Recursively process child elements first
            foreach (var child in children)
            {
                // Children are handled before their parent, so a parent whose children were all
                // removed is removed too. For example, <a><b/><c> </c></a> loses b, c and then a.
                RemoveEmptyElementsRecursive(child);
            }

            // Remove element if it's empty:
            // - No child elements
            // - No value (text content is empty or only whitespace)
            // - Either no attributes OR only namespace declarations
            if (!element.HasElements &&
                string.IsNullOrWhiteSpace(element.Value) &&
                (element.Attributes().All(a => a.IsNamespaceDeclaration) || !element.HasAttributes))
            {
                // An element holding only comments is removed along with them. The root is removed
                // as well when it ends up empty.
                element.Remove();
            }
        }

        /// <summary>
        /// Removes all empty nodes from XML document (XmlDocument version)
        /// </summary>
        /// <param name="xmlContent">XML content as string</param>
        /// <returns>Cleaned XML content</returns>
        public static string RemoveEmptyNodesXmlDocument(string xmlContent)
        {
            if (string.IsNullOrWhiteSpace(xmlContent))
                throw new ArgumentNullException(nameof(xmlContent));

            try
            {
                // Load XML document
                var doc = new XmlDocument();
                // Without a resolver, external resources referenced by the document are not
                // fetched during load.
                doc.XmlResolver = null;
                doc.LoadXml(xmlContent);

                // Remove empty elements
                RemoveEmptyNodesRecursive(doc.DocumentElement);

                // Return cleaned XML as string
                return doc.OuterXml;
            }
            catch (Exception ex)
            {
                throw new InvalidOperationException($"Greška pri uklanjanju praznih čvorova iz XML-a", ex);
            }
        }

        /// <summary>
        /// Recursively removes empty elements (XmlDocument version)
        /// </summary>
        private static void RemoveEmptyNodesRecursive(XmlNode node)
        {
            if (node == null)
                return;

            // Collection of child nodes, process from end to beginning (safe for RemoveChild)
            for (int i = node.ChildNodes.Count - 1; i >= 0; i--)
            {
                // Going backwards means a removal only shifts nodes that have already been
                // visited.
                RemoveEmptyNodesRecursive(node.ChildNodes[i]);
            }

            // Check if element should be removed
            // Only for Element nodes, not Text, Attributes, etc.
            if (node.NodeType == XmlNodeType.Element && !node.HasChildNodes)
            {
                // For element nodes without children:
                // - No attributes
                // - Empty or whitespace content
                if (node.Attributes?.Count == 0 &&
                    string.IsNullOrWhiteSpace(node.InnerText))
                {
                    node.ParentNode?.RemoveChild(node);
                }
            }
        }

        

        /// <summary>
        /// Removes empty elements with specific local names (using LINQ to XML)
        /// </summary>
        /// <param name="xmlContent">XML content as string</param>
        /// <param name="elementLocalNames">Local names of elements to remove (e.g. "PaymentMeans", "Delivery")</param>
        /// <returns>Cleaned XML content</returns>
        public static string RemoveEmptyElementsByName(string xmlContent, params string[] elementLocalNames)
        {
            if (string.IsNullOrWhiteSpace(xmlContent))
                throw new ArgumentNullException(nameof(xmlContent));

            // With no names given, the input is returned exactly as passed, without being reparsed
            // or reformatted.
            if (elementLocalNames == null || elementLocalNames.Length == 0)
                return xmlContent;

            try
            {
                var document = XDocument.Parse(xmlContent);

                // Find all elements with specified local names that are also empty
                var elementsToRemove = document.Descendants()
                                              .Where(e => elementLocalNames.Contains(e.Name.LocalName))
                                              .Where(e => !e.HasElements && !e.HasAttributes && string.IsNullOrWhiteSpace(e.Value))
                                              .ToList();

                // Remove them
                foreach (var element in elementsToRemove)
                {
                    // This is a single pass, so a parent that becomes empty through these removals
                    // is kept.
                    element.Remove();
                }

                // The document is re-serialized with indentation and without an XML declaration.
                return document.ToString();
            }
            catch (Exception ex)
            {
                throw new InvalidOperationException($"Greška pri uklanjanju praznih '{string.Join(", ", elementLocalNames)}' elemenata", ex);
            }
        }

        /// <summary>
        /// Checks if element is empty (without value and attributes except namespace declarations)
        /// </summary>
        /// <param name="element">XML element</param>
        /// <returns>True if empty</returns>
        public static bool IsEmptyElement(XElement element)
        {
            // Null counts as empty.
            if (element == null) return true;

            return !element.HasElements &&
                   string.IsNullOrWhiteSpace(element.Value) &&
                   (element.Attributes().All(a => a.IsNamespaceDeclaration) || !element.HasAttributes);
        }

        /// <summary>
        /// Counts empty nodes in XML document
        /// </summary>
        /// <param name="xmlContent">XML content as string</param>
        /// <returns>Number of empty elements</returns>
        public static int CountEmptyElements(string xmlContent)
        {
            if (string.IsNullOrWhiteSpace(xmlContent))
                return 0;

            try
            {
                var document = XDocument.Parse(xmlContent);
                // Counts the tree as it is, without removals. For <a><b/></a> this gives 1, while
                // RemoveEmptyNodes would remove 2 elements.
                return document.Descendants()
                              .Count(e => !e.HasElements &&
                                         string.IsNullOrWhiteSpace(e.Value) &&
                                         (e.Attributes().All(a => a.IsNamespaceDeclaration) || !e.HasAttributes));
            }
            catch
            {
                // Malformed XML gives 0, which cannot be told apart from a document with no empty
                // elements.
                return 0;
            }
        }
    }
}
