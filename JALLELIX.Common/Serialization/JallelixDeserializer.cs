/*
 * Turns a list of raw import lines into a document object by reflection. The first non-blank line
 * fills the Header field, and each further line becomes one entry appended to the Items list. Each
 * line is split on ';', and the values are assigned by position to public fields, converted to
 * each field's type.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace JALLELIX.Common.Serialization
{
    /// <summary>Reads an import file in the text form: the header line, then the item lines; fields separated by ';'
    /// in declaration order, decimals with '.', dates yyyy-MM-dd (empty is DateTime.MinValue).</summary>
    public static class JallelixDeserializer<TDocument> where TDocument : new()
    {
        public static TDocument ConvertDataToDocument<THeader, TItem>(List<object> data) where THeader : new() where TItem : new()
        {
            // Blank lines anywhere are dropped before the header is chosen, so a leading empty
            // line never becomes the header.
            var lines = data.Select(l => Convert.ToString(l)).Where(l => !string.IsNullOrWhiteSpace(l)).ToList();
            if (lines.Count == 0)
                throw new FormatException("Pusty dokument importu.");
            var document = new TDocument();
            typeof(TDocument).GetField("Header").SetValue(document, ReadRecord<THeader>(lines[0]));
            // TDocument must expose public fields named Header and Items, and its constructor must
            // already create the Items list, because the list is appended to, not replaced.
            var items = (List<TItem>)typeof(TDocument).GetField("Items").GetValue(document);
            items.AddRange(lines.Skip(1).Select(ReadRecord<TItem>));
            return document;
        }

        private static T ReadRecord<T>(string line) where T : new()
        {
            var record = new T();
            var values = line.TrimEnd('\r').Split(';');
            var fields = typeof(T).GetFields(BindingFlags.Public | BindingFlags.Instance);
            // Extra values are ignored and missing ones leave the field at its default. For
            // example, "A;B" read against three fields sets only the first two.
            for (int i = 0; i < fields.Length && i < values.Length; i++)
                fields[i].SetValue(record, ReadValue(values[i], fields[i].FieldType));
            return record;
        }

        private static object ReadValue(string text, Type type)
        {
            if (type == typeof(string))
                return text;
            // Whitespace-only text gives the type's default, such as 0 for numbers, and
            // DateTime.MinValue for dates. Strings returned earlier keep their raw text untrimmed.
            if (string.IsNullOrWhiteSpace(text))
                return type == typeof(DateTime) ? DateTime.MinValue : Activator.CreateInstance(type);
            if (type == typeof(DateTime))
                return DateTime.Parse(text, CultureInfo.InvariantCulture);
            // Invariant culture makes "12.50" become 12.50m whatever the machine's regional
            // settings.
            return Convert.ChangeType(text.Trim(), type, CultureInfo.InvariantCulture);
        }
    }
}
