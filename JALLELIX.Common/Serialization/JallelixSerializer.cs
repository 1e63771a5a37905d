/*
 * Renders export records to text by reflection over public instance fields, driven by
 * FieldAttribute settings. ToText writes one ';'-joined line per plain record, and expands a
 * record that has Header and Items fields into a header line, one line per item and an optional
 * Sum line. ToXml instead builds an element tree that recurses into list fields. Both paths share
 * Fields, which picks the fields, and Format, which renders each scalar value, so a formatting
 * rule changed there applies to text and XML alike.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml.Linq;
using JALLELIX.Common.Types;

namespace JALLELIX.Common.Serialization
{
    /// <summary>Writes export records as [Field] describes them: a message object (a list marked ItemElementName) as XML,
    /// other records as text, one line per record and for a document its header line, item lines and sum line.</summary>
    public static class JallelixSerializer
    {
        /// <summary>
        /// Returns true as soon as one exported field has an ItemElementName; the field's value is
        /// not inspected.
        /// </summary>
        public static bool IsMessage(object record)
        {
            return Fields(record.GetType()).Any(f => Attribute(f) != null && Attribute(f).ItemElementName != null);
        }

        public static string ToXml(object message)
        {
            // The root element is named after the record's runtime type name, and the XML
            // declaration is prepended by hand ahead of the tree.
            return "<?xml version=\"1.0\" encoding=\"utf-8\"?>" + Environment.NewLine + ToElement(message.GetType().Name, message);
        }

        public static string ToText(IEnumerable<object> records)
        {
            var text = new StringBuilder();
            foreach (var record in records)
            {
                var header = record.GetType().GetField("Header");
                var items = record.GetType().GetField("Items");
                // Detection is by field name only, so a record lacking either field is written as
                // a single line of its own fields.
                if (header == null || items == null)
                {
                    text.AppendLine(ToLine(record));
                    continue;
                }
                text.AppendLine(ToLine(header.GetValue(record)));
                foreach (var item in (IEnumerable)items.GetValue(record))
                    text.AppendLine(ToLine(item));
                var sum = record.GetType().GetField("Sum");
                // A Sum line is written only when the field exists and holds a non-null object.
                if (sum != null && sum.GetValue(record) != null)
                    text.AppendLine(ToLine(sum.GetValue(record)));
            }
            return text.ToString();
        }

        private static string ToLine(object record)
        {
            // Non-exported fields leave no empty slot, so column positions follow the remaining
            // fields.
            return string.Join(";", Fields(record.GetType()).Select(f => Format(f.GetValue(record), Attribute(f))));
        }

        private static XElement ToElement(string name, object record)
        {
            var element = new XElement(name);
            foreach (var field in Fields(record.GetType()))
            {
                var attribute = Attribute(field);
                var value = field.GetValue(record);
                // Any IList other than a string becomes a child element holding one element per
                // item. Each item is serialized recursively under ItemElementName, or under "item"
                // when the field has no attribute or no name.
                if (value is IList list && !(value is string))
                    element.Add(new XElement(field.Name, list.Cast<object>().Select(i => ToElement(attribute?.ItemElementName ?? "item", i))));
                else
                    element.Add(new XElement(field.Name, Format(value, attribute)));
            }
            return element;
        }

        private static IEnumerable<FieldInfo> Fields(Type type)
        {
            // Fields without the attribute are exported; only IsNonExported removes a field.
            return type.GetFields(BindingFlags.Public | BindingFlags.Instance).Where(f => Attribute(f) == null || !Attribute(f).IsNonExported);
        }

        private static FieldAttribute Attribute(FieldInfo field)
        {
            return (FieldAttribute)field.GetCustomAttribute(typeof(FieldAttribute));
        }

        private static string Format(object value, FieldAttribute attribute)
        {
            // Zero replacement applies to decimals and to other values whose invariant text is
            // exactly "0", such as an int 0. It never applies to booleans or dates.
            var replaceZero = attribute != null && attribute.ReplaceZeroToEmptyString;
            switch (value)
            {
                case null:
                    return "";
                case string text:
                    // A positive Length truncates, so "ABCDEF" with Length 4 becomes "ABCD". No
                    // padding is added to shorter text.
                    return attribute != null && attribute.Length > 0 && text.Length > attribute.Length ? text.Substring(0, attribute.Length) : text;
                case DateTime date:
                    // DateTime.MinValue, which the deserializer uses for an empty date, is written
                    // back as an empty field.
                    return date == DateTime.MinValue ? "" : date.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
                case decimal number:
                    // The zero check runs before rounding, so 0.004 with Scale 2 prints "0.00"
                    // rather than an empty field.
                    if (replaceZero && number == 0) return "";
                    // With Scale 2, 2.345 becomes "2.35" (midpoints round away from zero) and 5
                    // becomes "5.00". Without a positive Scale, the decimal keeps its own digits.
                    return attribute != null && attribute.Scale > 0
                        ? Math.Round(number, attribute.Scale, MidpointRounding.AwayFromZero).ToString("F" + attribute.Scale, CultureInfo.InvariantCulture)
                        : number.ToString(CultureInfo.InvariantCulture);
                case bool flag:
                    return flag ? "1" : "0";
                default:
                    // Ints, longs, enums and other remaining types use invariant conversion.
                    var formatted = Convert.ToString(value, CultureInfo.InvariantCulture);
                    return replaceZero && formatted == "0" ? "" : formatted;
            }
        }
    }
}
