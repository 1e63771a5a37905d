/*
 * Builds the SQL text that reads products, sales or customers for export format 7.0, logs it and
 * returns it. Generate picks one generator by the file kind. Each generator loads a statement
 * template for the connector version through XmlQueryReader and passes string.Format a WHERE
 * condition built from Configuration settings as its only argument. Text settings are quoted after
 * EscapeSqlLiteral doubles their single quotes, and the three ...FieldIdent properties turn
 * configured field names into qualified column names. The constructor used decides which state is
 * present: SAL reads the date range in _exportSettings, and customers linked to sales read the SAL
 * messages in _exportedData.
 */
using JALLELIX.Common.JallelixConf;
using JALLELIX.Common.Helpers;
using JALLELIX.Common.Types;
using JALLELIX.Connectors.Format_7_0.FileStruct;
using System;
using System.Collections.Generic;
using System.Globalization;

namespace JALLELIX.Connectors.Format_7_0.FieldMappers
{
    internal class SqlQueryGenerator
    {
        /// <summary>
        /// Exact, case-sensitive key for Generate: "PRO", "SAL" and "CUS" select a generator, and
        /// any other value gives an empty query.
        /// </summary>
        private readonly string _fileKind;
        /// <summary>
        /// Supplies DateFrom and DateTo to GenerateSAL. It is null unless the settings constructor
        /// was used, so that constructor is the one to use for "SAL".
        /// </summary>
        private readonly ExportSettingsType _exportSettings;
        /// <summary>
        /// Data exported earlier, keyed by file kind. Only the "SAL" list is read, by
        /// GenerateCustomersFromSales, when customers are limited to those linked to sales.
        /// </summary>
        private readonly Dictionary<string, List<object>> _exportedData;

        public SqlQueryGenerator(string fileKind)
        {
            _fileKind = fileKind;
        }

        public SqlQueryGenerator(ExportSettingsType exportSettings, string fileKind)
        {
            _exportSettings = exportSettings;
            _fileKind = fileKind;
        }

        /// <summary>
        /// The field keeps a reference to the caller's dictionary, so lists the caller adds to it
        /// before Generate runs are still seen.
        /// </summary>
        public SqlQueryGenerator(ref Dictionary<string, List<object>> exportedData, string fileKind)
        {
            _exportedData = exportedData;
            _fileKind = fileKind;
        }

        public string Generate()
        {
            var result = string.Empty;

            switch (_fileKind)
            {
                case "PRO":
                    result = GeneratePRO();
                    break;

                case "SAL":
                    result = GenerateSAL();
                    break;

                case "CUS":
                    result = GenerateCUS();
                    break;
            }

            // The query is traced even when it is empty, which is what an unknown kind or an
            // unhandled customer range produces.
            JallelixLogger.Trace(_fileKind + " 7.0 - SQL query:\r\n" + result);
            return result;
        }

        #region Generators

        /// <summary>
        /// Chooses the customer condition by ClientExportRangeType. A range other than the three
        /// handled gives an empty string, not a query.
        /// </summary>
        private string GenerateCUS()
        {
            if (Configuration.ClientExportRangeType == ClientExportRangeTypes.WybranaFirma)
            {
                // Example: a company named X'Y gives the condition f.Nazwa='X''Y', so only that
                // company's customers are read.
                var sqlQuery = new XmlQueryReader(Configuration.ConnectorVersion)
                    .GetSqlStmt("CUS");
                return string.Format(sqlQuery, "f.Nazwa='" + EscapeSqlLiteral(Configuration.CompanyName) + "'");
            }

            if (Configuration.ClientExportRangeType == ClientExportRangeTypes.PowiazaniZeSprzedaza)
            {
                // The sales-based list needs the SAL data passed to the exportedData constructor;
                // without it the list holds only 0.
                return GenerateCustomersFromSales();
            }

            if (Configuration.ClientExportRangeType == ClientExportRangeTypes.WszyscyPracownicy)
            {
                var sqlQuery = new XmlQueryReader(Configuration.ConnectorVersion)
                    .GetSqlStmt("CUS");
                // With ClientFieldIdent "Pole1", method rówsię and value ABC, this gives k.pole1 =
                // 'ABC' and f.nazwa='...'. Any other method gives like, so % and _ in the value
                // act as wildcards.
                return string.Format(sqlQuery, ClientFieldIdent + " " +
                    (Configuration.MethodIdentClient == MethodsIdentField.rówsię ? "=" : "like") + " '" +
                    EscapeSqlLiteral(Configuration.ValueIdentClients) + "' and f.nazwa='" + EscapeSqlLiteral(Configuration.CompanyName) + "'");
            }

            return string.Empty;
        }

        private string GenerateCustomersFromSales()
        {
            // Starts with 0 so the IN list is never empty: with no sales the condition is
            // k.id_kontrahenta in (0), which is still valid SQL, where in () would not be.
            var customersIdent = "0";

            // Items in the SAL list that are not SAL_MESSAGE, null documents and blank customer
            // ids are all skipped.
            if (_exportedData != null && _exportedData.ContainsKey("SAL"))
            {
                foreach (var item in _exportedData["SAL"])
                {
                    var salMessage = item as SAL_MESSAGE;
                    if (salMessage == null) continue;

                    foreach (var document in salMessage.documents)
                    {
                        if (document == null) continue;
                        if (string.IsNullOrWhiteSpace(document.customer_id)) continue;

                        long customerId;
                        // Only ids that parse as a 64-bit integer are used, and the parsed number,
                        // not the raw text, goes into the SQL. An id that holds letters or
                        // overflows long is dropped.
                        if (!long.TryParse(document.customer_id.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out customerId)) continue;

                        // Example: ids " 12", "x" and "7" give 0,12,7. A customer found in several
                        // documents appears several times, which IN accepts.
                        customersIdent += "," + customerId.ToString(CultureInfo.InvariantCulture);
                    }
                }
            }

            var sqlQuery = new XmlQueryReader(Configuration.ConnectorVersion)
                .GetSqlStmt("CUS");

            return string.Format(sqlQuery, "k.id_kontrahenta in (" + customersIdent + ")");
        }

        private string GeneratePRO()
        {
            // Whatever the prefix holds is joined directly in front of the condition, with no
            // separator added here, so it must be empty or end in its own connector.
            var storePrefix = WarehouseSelectionResolver.BuildStoreSqlPrefix("m.symbol");
            // There are three outcomes. listaWartosci gives field in(value), with the value placed
            // as written, so it must already be a SQL list such as 'A','B'. With competition
            // export off, the field is compared to the quoted value with = (rówsię) or like. With
            // it on, that comparison is ORed with any product whose competition field is neither
            // empty nor null, e.g. (a.Nazwa like 'X%' or isnull(a.pole3,'')<>''); the parentheses
            // keep the OR from absorbing the following and f.nazwa.
            var conditionClause =
                !Configuration.CanExportCompetitionProducts || Configuration.MethodIdentProducts == MethodsIdentField.listaWartosci
                    ? Configuration.MethodIdentProducts == MethodsIdentField.listaWartosci
                        ? ProductFieldIdent + " in(" + Configuration.ValueIdentProducts + ")"
                        : ProductFieldIdent + " " +
                            (Configuration.MethodIdentProducts == MethodsIdentField.rówsię ? "=" : "like") +
                            " '" + EscapeSqlLiteral(Configuration.ValueIdentProducts) + "'"
                    : "(" + ProductFieldIdent + " " +
                        (Configuration.MethodIdentProducts == MethodsIdentField.rówsię ? "=" : "like") +
                        " '" + EscapeSqlLiteral(Configuration.ValueIdentProducts) + "' or isnull(" + CompetitionProductsFieldIdent + ",'')<>'')";
            var dbQueryWhere = storePrefix +
                conditionClause +
                " and f.nazwa='" + EscapeSqlLiteral(Configuration.CompanyName) + "'";
            var sqlQuery = new XmlQueryReader(Configuration.ConnectorVersion)
                .GetSqlStmt("PRO");
            return string.Format(sqlQuery, dbQueryWhere);
        }

        /// <summary>
        /// The sales WHERE keeps the company, an issue date within DateFrom to DateTo with both
        /// ends inclusive, and the same product selection as GeneratePRO.
        /// </summary>
        private string GenerateSAL()
        {
            // Dates are written as eight digits (year, month, day), the unseparated form SQL
            // Server reads the same under any language setting. Only the date part is kept.
            var dbDateFrom = _exportSettings.DateFrom.ToString("yyyyMMdd");
            var dbDateTo = _exportSettings.DateTo.ToString("yyyyMMdd");
            var companyName = EscapeSqlLiteral(Configuration.CompanyName);
            var comparisonOperator = Configuration.MethodIdentProducts == MethodsIdentField.rówsię ? "=" : "like";
            var storePrefix = WarehouseSelectionResolver.BuildStoreSqlPrefix("m.symbol");
            // Checks listaWartosci first and competition export second. For every combination of
            // settings this gives the same text as the nested condition in GeneratePRO.
            var condition = Configuration.MethodIdentProducts == MethodsIdentField.listaWartosci
                ? ProductFieldIdent + " in(" + Configuration.ValueIdentProducts + ")"
                : Configuration.CanExportCompetitionProducts
                    ? "(" + ProductFieldIdent + " " + comparisonOperator + " '" + EscapeSqlLiteral(Configuration.ValueIdentProducts) +
                        "' or isnull(" + CompetitionProductsFieldIdent + ",'')<>'')"
                    : ProductFieldIdent + " " + comparisonOperator + " '" + EscapeSqlLiteral(Configuration.ValueIdentProducts) + "'";
            // The order is store prefix, company, lower and upper date bound, then the product
            // condition, with each part after the prefix joined by and.
            var dbQueryWhere = storePrefix +
                "f.nazwa='" + companyName + "' and dh.DataWystawienia>='" + dbDateFrom + "' " +
                "and dh.DataWystawienia<='" + dbDateTo + "' and " +
                condition;
            var sqlQuery = new XmlQueryReader(Configuration.ConnectorVersion)
                .GetSqlStmt("SAL");
            return string.Format(sqlQuery, dbQueryWhere);
        }

        #endregion

        /// <summary>
        /// Doubles each single quote so the value stays one literal inside '...': X'Y becomes X''Y.
        /// Null stays null, and concatenation turns it into empty text, so a missing company name
        /// gives f.nazwa=''.
        /// </summary>
        private static string EscapeSqlLiteral(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Maps the configured product identification field to a column on the template's aliases
        /// a, ka and katree. Matching is exact and case-sensitive, and an unlisted setting is used
        /// as written as the column expression.
        /// </summary>
        private string ProductFieldIdent
        {
            get
            {
                switch (Configuration.ProductFieldIdent)
                {
                    case "Nazwa":
                        return "a.Nazwa";
                    case "Nazwa kategorii":
                        return "ka.Nazwa";
                    case "Kategoria wielopoziomowa":
                        return "katree.Nazwa";
                    case "Wyroznik":
                        return "a.wyroznik";
                    case "Producent":
                        return "a.producent";
                    case "Pole1":
                        return "a.pole1";
                    case "Pole2":
                        return "a.pole2";
                    case "Pole3":
                        return "a.pole3";
                    case "Pole4":
                        return "a.pole4";
                    case "Pole5":
                        return "a.pole5";
                    case "Pole6":
                        return "a.pole6";
                    case "Pole7":
                        return "a.pole7";
                    case "Pole8":
                        return "a.pole8";
                    case "Pole9":
                        return "a.pole9";
                    case "Pole10":
                        return "a.pole10";
                    default:
                        return Configuration.ProductFieldIdent;
                }
            }
        }

        /// <summary>
        /// Same mapping for the customer field, on aliases k and ka; an unlisted setting is used as
        /// written.
        /// </summary>
        private string ClientFieldIdent
        {
            get
            {
                switch (Configuration.ClientFieldIdent)
                {
                    case "Nazwa":
                        return "k.Nazwa";
                    case "Wyroznik":
                        return "k.wyroznik";
                    case "Pole1":
                        return "k.pole1";
                    case "Pole2":
                        return "k.pole2";
                    case "Pole3":
                        return "k.pole3";
                    case "Pole4":
                        return "k.pole4";
                    case "Pole5":
                        return "k.pole5";
                    case "Pole6":
                        return "k.pole6";
                    case "Pole7":
                        return "k.pole7";
                    case "Pole8":
                        return "k.pole8";
                    case "Pole9":
                        return "k.pole9";
                    case "Pole10":
                        return "k.pole10";
                    case "Kategoria Pole1":
                        return "ka.pole1";
                    case "Kategoria Pole2":
                        return "ka.pole2";
                    case "Kategoria Pole3":
                        return "ka.pole3";
                    case "Kategoria Pole4":
                        return "ka.pole4";
                    case "Kategoria Pole5":
                        return "ka.pole5";
                    case "Kategoria Pole6":
                        return "ka.pole6";
                    case "Kategoria Pole7":
                        return "ka.pole7";
                    case "Kategoria Pole8":
                        return "ka.pole8";
                    case "Kategoria Pole9":
                        return "ka.pole9";
                    case "Kategoria Pole10":
                        return "ka.pole10";
                    default:
                        return Configuration.ClientFieldIdent;
                }
            }
        }

        /// <summary>
        /// Competition field mapping: the product field names plus Indeks_katalogowy,
        /// Indeks_handlowy and the Kategoria PoleN fields on ka. An unlisted setting is used as
        /// written.
        /// </summary>
        private string CompetitionProductsFieldIdent
        {
            get
            {
                switch (Configuration.CompetitionProductsFieldIdent)
                {
                    case "Nazwa":
                        return "a.Nazwa";
                    case "Indeks_katalogowy":
                        return "a.Indeks_katalogowy";
                    case "Indeks_handlowy":
                        return "a.Indeks_handlowy";
                    case "Nazwa kategorii":
                        return "ka.Nazwa";
                    case "Kategoria wielopoziomowa":
                        return "katree.Nazwa";
                    case "Wyroznik":
                        return "a.wyroznik";
                    case "Producent":
                        return "a.producent";
                    case "Pole1":
                        return "a.pole1";
                    case "Pole2":
                        return "a.pole2";
                    case "Pole3":
                        return "a.pole3";
                    case "Pole4":
                        return "a.pole4";
                    case "Pole5":
                        return "a.pole5";
                    case "Pole6":
                        return "a.pole6";
                    case "Pole7":
                        return "a.pole7";
                    case "Pole8":
                        return "a.pole8";
                    case "Pole9":
                        return "a.pole9";
                    case "Pole10":
                        return "a.pole10";
                    case "Kategoria Pole1":
                        return "ka.pole1";
                    case "Kategoria Pole2":
                        return "ka.pole2";
                    case "Kategoria Pole3":
                        return "ka.pole3";
                    case "Kategoria Pole4":
                        return "ka.pole4";
                    case "Kategoria Pole5":
                        return "ka.pole5";
                    case "Kategoria Pole6":
                        return "ka.pole6";
                    case "Kategoria Pole7":
                        return "ka.pole7";
                    case "Kategoria Pole8":
                        return "ka.pole8";
                    case "Kategoria Pole9":
                        return "ka.pole9";
                    case "Kategoria Pole10":
                        return "ka.pole10";
                    default:
                        return Configuration.CompetitionProductsFieldIdent;
                }
            }
        }
    }
}
