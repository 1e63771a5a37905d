/*
 * Turns an inbound XML or JSON payload into a tree of StructuredInboundNode objects and reads
 * typed values from it by name. ReadRoot joins the raw data into one string and chooses a parser
 * by its first non-blank character; JSON objects, arrays and XML elements become nodes that hold
 * either a scalar text or child nodes. Every lookup searches the tree depth-first for the first
 * node whose name matches any alias after removing non-alphanumeric characters and case, and the
 * Read methods convert its text, falling back to an empty string, 0 or DateTime.MinValue. ReadRoot
 * must run first to give the other methods a tree.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Web.Script.Serialization;
using System.Xml;

namespace JALLELIX.Connectors.Format_7_0.Helpers
{
    internal sealed class StructuredInboundNode
    {
        /// <summary>
        /// A null name becomes an empty string and null children an empty list, so Children is
        /// never null; ScalarValue may stay null.
        /// </summary>
        public StructuredInboundNode(string name, string scalarValue, List<StructuredInboundNode> children)
        {
            Name = name ?? string.Empty;
            ScalarValue = scalarValue;
            Children = children ?? new List<StructuredInboundNode>();
        }

        public string Name { get; private set; }

        public string ScalarValue { get; private set; }

        public List<StructuredInboundNode> Children { get; private set; }

        public bool HasChildren
        {
            get { return Children.Count > 0; }
        }

        /// <summary>
        /// A whitespace-only scalar counts as absent; a node whose only child is a leaf yields that
        /// child's scalar, so a wrapper around one value reads like the value, and anything else
        /// yields null.
        /// </summary>
        public string GetValue()
        {
            if (!string.IsNullOrWhiteSpace(ScalarValue))
            {
                return ScalarValue;
            }

            if (Children.Count == 1 && !Children[0].HasChildren)
            {
                return Children[0].ScalarValue;
            }

            return null;
        }
    }

    internal static class StructuredInboundReader
    {
        /// <summary>
        /// The payload is trimmed only to detect its kind and is parsed untrimmed; an empty
        /// payload, or one starting with any other character, throws FormatException.
        /// </summary>
        public static StructuredInboundNode ReadRoot(List<object> data, string fileKind)
        {
            var payload = ExtractPayload(data, fileKind);
            var trimmed = payload.TrimStart();

            if (trimmed.StartsWith("{", StringComparison.Ordinal) || trimmed.StartsWith("[", StringComparison.Ordinal))
            {
                return ParseJson(payload);
            }

            if (trimmed.StartsWith("<", StringComparison.Ordinal))
            {
                return ParseXml(payload);
            }

            throw new FormatException("Format 7.0 import expects XML or JSON payload.");
        }

        public static StructuredInboundNode SelectNode(StructuredInboundNode node, params string[] aliases)
        {
            return FindFirst(node, aliases);
        }

        /// <summary>
        /// Steps down one level only, and only when the single child itself has children; e.g. a
        /// customers node holding one customer node with fields returns the customer node, while a
        /// node with one leaf child is returned unchanged.
        /// </summary>
        public static StructuredInboundNode UnwrapSingleItemContainer(StructuredInboundNode node)
        {
            if (node == null)
            {
                return null;
            }

            if (node.Children.Count == 1 && node.Children[0].HasChildren)
            {
                return node.Children[0];
            }

            return node;
        }

        /// <summary>
        /// Returns the children of the first match, dropping nulls and leaves whose value is blank;
        /// a missing match gives an empty sequence, and the filter is evaluated lazily on
        /// enumeration.
        /// </summary>
        public static IEnumerable<StructuredInboundNode> SelectCollection(StructuredInboundNode node, params string[] aliases)
        {
            var match = FindFirst(node, aliases);
            if (match == null)
            {
                return Enumerable.Empty<StructuredInboundNode>();
            }

            return match.Children.Where(child => child != null && (child.HasChildren || !string.IsNullOrWhiteSpace(child.GetValue())));
        }

        public static string ReadString(StructuredInboundNode node, params string[] aliases)
        {
            var match = FindFirst(node, aliases);
            // Never returns null: a missing node or one with no value gives an empty string, and
            // other values come back trimmed.
            return match == null ? string.Empty : (match.GetValue() ?? string.Empty).Trim();
        }

        public static long ReadLong(StructuredInboundNode node, params string[] aliases)
        {
            long value;
            // Only integer text parses; "3.5", an empty string or a value beyond the long range
            // all give 0.
            return long.TryParse(ReadString(node, aliases), NumberStyles.Integer, CultureInfo.InvariantCulture, out value) ? value : 0L;
        }

        public static decimal ReadDecimal(StructuredInboundNode node, params string[] aliases)
        {
            var raw = ReadString(node, aliases);
            decimal value;
            // Thousands separators are excluded so that "1,5" fails here instead of reading as 15;
            // "1.5" parses to 1.5.
            if (decimal.TryParse(raw, NumberStyles.Any & ~NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out value))
            {
                return value;
            }

            // The Polish culture uses a comma as the decimal separator, so "1,5" parses to 1.5 on
            // this second attempt.
            if (decimal.TryParse(raw, NumberStyles.Any, CultureInfo.GetCultureInfo("pl-PL"), out value))
            {
                return value;
            }

            return 0;
        }

        public static DateTime ReadDate(StructuredInboundNode node, params string[] aliases)
        {
            DateTime value;
            // Uses invariant culture; a missing or unparseable value gives DateTime.MinValue.
            return DateTime.TryParse(ReadString(node, aliases), CultureInfo.InvariantCulture, DateTimeStyles.AllowWhiteSpaces, out value)
                ? value
                : DateTime.MinValue;
        }

        /// <summary>
        /// Null or empty data throws; a single non-null entry is used through ToString, otherwise
        /// the non-null entries are joined with newlines, so a list holding one null yields an
        /// empty string and ReadRoot then throws.
        /// </summary>
        private static string ExtractPayload(List<object> data, string fileKind)
        {
            if (data == null || data.Count == 0)
            {
                throw new FormatException("Brak danych pliku " + fileKind + ".");
            }

            if (data.Count == 1 && data[0] != null)
            {
                return data[0].ToString();
            }

            return string.Join(Environment.NewLine, data.Where(item => item != null).Select(item => item.ToString()).ToArray());
        }

        private static StructuredInboundNode ParseJson(string payload)
        {
            var serializer = new JavaScriptSerializer();
            var rootValue = serializer.DeserializeObject(payload);
            // The whole JSON value is named "root".
            return ConvertJsonValue("root", rootValue);
        }

        /// <summary>
        /// Object members become children named by their keys, array entries become children named
        /// "item", null becomes a node with an empty scalar, and other values become scalars
        /// through invariant-culture Convert.ToString, so 1.5 becomes "1.5" and true becomes
        /// "True".
        /// </summary>
        private static StructuredInboundNode ConvertJsonValue(string name, object value)
        {
            if (value == null)
            {
                return new StructuredInboundNode(name, string.Empty, null);
            }

            var dictionary = value as System.Collections.Generic.IDictionary<string, object>;
            if (dictionary != null)
            {
                var children = new List<StructuredInboundNode>();
                foreach (var pair in dictionary)
                {
                    children.Add(ConvertJsonValue(pair.Key, pair.Value));
                }

                return new StructuredInboundNode(name, null, children);
            }

            var arrayList = value as System.Collections.ArrayList;
            if (arrayList != null)
            {
                var children = new List<StructuredInboundNode>();
                foreach (var child in arrayList)
                {
                    children.Add(ConvertJsonValue("item", child));
                }

                return new StructuredInboundNode(name, null, children);
            }

            var enumerable = value as System.Collections.IEnumerable;
            // A string is itself IEnumerable, so without this check every string would become one
            // child per character.
            if (!(value is string) && enumerable != null)
            {
                var children = new List<StructuredInboundNode>();
                foreach (var child in enumerable)
                {
                    children.Add(ConvertJsonValue("item", child));
                }

                return new StructuredInboundNode(name, null, children);
            }

            return new StructuredInboundNode(name, Convert.ToString(value, CultureInfo.InvariantCulture), null);
        }

        private static StructuredInboundNode ParseXml(string payload)
        {
            var document = new XmlDocument();
            // With no resolver the document does not fetch external resources such as DTDs or
            // entities; LoadXml throws XmlException on malformed text.
            document.XmlResolver = null;
            document.LoadXml(payload);
            return ConvertXmlElement(document.DocumentElement);
        }

        /// <summary>
        /// Only element children are kept: attributes and comments are ignored, an element without
        /// child elements becomes a leaf holding its InnerText, and an element with child elements
        /// loses its own text. Names are qualified names, so a prefixed "ns:customer" normalizes to
        /// "nscustomer".
        /// </summary>
        private static StructuredInboundNode ConvertXmlElement(XmlElement element)
        {
            if (element == null)
            {
                return new StructuredInboundNode("root", string.Empty, null);
            }

            var elementChildren = element.ChildNodes.OfType<XmlElement>().ToList();
            if (elementChildren.Count == 0)
            {
                return new StructuredInboundNode(element.Name, element.InnerText, null);
            }

            var children = new List<StructuredInboundNode>();
            foreach (var child in elementChildren)
            {
                children.Add(ConvertXmlElement(child));
            }

            return new StructuredInboundNode(element.Name, null, children);
        }

        private static StructuredInboundNode FindFirst(StructuredInboundNode node, params string[] aliases)
        {
            if (node == null)
            {
                return null;
            }

            // Aliases are normalized once into a set; null aliases give an empty set and therefore
            // no match.
            var normalizedAliases = new HashSet<string>((aliases ?? new string[0]).Select(NormalizeName));
            return FindFirst(node, normalizedAliases);
        }

        /// <summary>
        /// Pre-order depth-first search: a node is tested before its children, so a matching root
        /// is returned itself, and the first match in document order wins with later siblings left
        /// unsearched.
        /// </summary>
        private static StructuredInboundNode FindFirst(StructuredInboundNode node, HashSet<string> normalizedAliases)
        {
            if (node == null || normalizedAliases == null || normalizedAliases.Count == 0)
            {
                return null;
            }

            if (normalizedAliases.Contains(NormalizeName(node.Name)))
            {
                return node;
            }

            foreach (var child in node.Children)
            {
                var match = FindFirst(child, normalizedAliases);
                if (match != null)
                {
                    return match;
                }
            }

            return null;
        }

        /// <summary>
        /// Keeps letters and digits and lowercases them, so "Customer_ID" and "customer-id" both
        /// become "customerid"; null or blank names become an empty string.
        /// </summary>
        private static string NormalizeName(string value)
        {
            if (string.IsNullOrWhiteSpace(value))
            {
                return string.Empty;
            }

            return new string(value.Where(char.IsLetterOrDigit).ToArray()).ToLowerInvariant();
        }
    }
}
