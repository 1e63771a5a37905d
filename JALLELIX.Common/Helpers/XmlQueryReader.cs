/*
 * Looks up a connector's SQL by key in the Queries XML file named after its connector version.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace JALLELIX.Common.Helpers
{
    /// <summary>Reads the SQL of a connector by key from Queries\&lt;connector version&gt;.xml beside the program:
    /// &lt;Queries&gt;&lt;Query Key="..."&gt;SQL&lt;/Query&gt;&lt;/Queries&gt;.</summary>
    public class XmlQueryReader
    {
        private readonly string _path;

        public XmlQueryReader(string connectorVersion)
        {
            _path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Queries", connectorVersion + ".xml");
        }

        public string GetSqlStmt(string key)
        {
            // The file is read again on every call, so edits take effect at once. Keys match
            // exactly and case-sensitively, and the first match wins.
            var query = XDocument.Load(_path).Root.Elements("Query")
                .FirstOrDefault(q => (string)q.Attribute("Key") == key);
            if (query == null)
                throw new KeyNotFoundException("Brak zapytania '" + key + "' w pliku " + _path);
            return query.Value.Trim();
        }
    }
}
