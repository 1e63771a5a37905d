/*
 * Builds the SQL text for one export file kind. Generate dispatches on the kind code to a private
 * builder, and most builders load a statement template from XmlQueryReader for the connector
 * version. Each builder composes a WHERE condition from the static Configuration and formats it
 * into the template's placeholders. Quoted text values pass through EscapeSqlLiteral first. ASL
 * uses ASO ids from previously mapped data when present, and KLT with the Current range needs both
 * RPS and RPK entries, so those kinds are generated after their sources.
 */
using System;
using System.Collections.Generic;
using JALLELIX.Common;
using JALLELIX.Common.Types;
using JALLELIX.Common.JallelixConf;
using JALLELIX.Common.Helpers;
using JALLELIX.Connectors.Format_3_3_ASK_2_DW_FenvoVel.FileStruct;

namespace JALLELIX.Connectors.Format_3_3_ASK_2_DW_FenvoVel.FieldMappers
{
    /// <summary>
    /// Klasa odpowiedzialna za generowanie zapytań SQL dla danego rodzaju pliku w formacie 3.3_ASK_2_DW_FenvoVel.
    /// </summary>
    class SqlQueryGenerator
    {
        /// <summary>
        /// Selects the builder in Generate; every constructor sets it.
        /// </summary>
        private string _fileKind;
        /// <summary>
        /// Set only by the settings constructor; it supplies the date range for RPS.
        /// </summary>
        private ExportSettingsType _exportSettings;
        /// <summary>
        /// Set only by the ref constructor. ASL reads its "ASO" entry and KLT with the Current
        /// range reads "RPS" and "RPK", so those kinds need this constructor.
        /// </summary>
        private Dictionary<string, List<object>> _exportedData;

        /// <summary>
        /// Inicjuje instancję klasy <see cref="SqlQueryGenerator"/>, dodatkowo przekazuje rodzaj pliku, dla którego ma być wygenerowane zapytanie.
        /// </summary>
        /// <param name="fileKind">Kod rodzaju pliku.</param>
        public SqlQueryGenerator(string fileKind)
        {
            _fileKind = fileKind;
        }

        /// <summary>
        /// Inicjuje instancję klasy <see cref="SqlQueryGenerator"/>, dodatkowo przekazuje rodzaj pliku oraz dane eksportu, dla którego ma być wygenerowane zapytanie.
        /// </summary>
        /// <param name="exportSettings">Dane eksportu.</param>
        /// <param name="fileKind">Kod rodzaju pliku.</param>
        public SqlQueryGenerator(ExportSettingsType exportSettings, string fileKind)
        {
            _exportSettings = exportSettings;

            _fileKind = fileKind;
        }

        /// <summary>
        /// Inicjuje instancję klasy <see cref="SqlQueryGenerator"/>, dodatkowo przekazuje rodzaj pliku oraz dane, dla którego ma być wygenerowane zapytanie.
        /// </summary>
        /// <param name="exportedData">Dane, do których ma być odwołanie w generowanym zapytaniu.</param>
        /// <param name="fileKind">Kod rodzaju pliku.</param>
        public SqlQueryGenerator(ref Dictionary<string, List<Object>> exportedData, string fileKind)
        {
            _exportedData = exportedData;

            _fileKind = fileKind;
        }

        /// <summary>
        /// Generuje zapytanie SQL, dla danego rodzaju pliku.
        /// </summary>
        /// <returns>Wygenerowane zapytanie SQL.</returns>
        public string Generate()
        {
            // A kind with no matching builder returns an empty string.
            String SQL = String.Empty;

            if (_fileKind == "ASO")
                SQL = GenerateASO();
            if (_fileKind == "ASL")
                SQL = GenerateASL();
            else if (_fileKind == "RPS")
                SQL = GenerateRPS();
            else if (_fileKind == "RPK")
                SQL = GenerateRPK();
            else if (_fileKind == "SMG")
                SQL = GenerateSMG();
            else if (_fileKind == "KLT")
                SQL = GenerateKLT();
            else if (_fileKind == "SLO_ID_FOR_PLT")
                SQL = GenerateSLO_ID_FOR_PLT();
            else if (_fileKind == "SLO_ID_JED")
                SQL = GenerateSLO_ID_JED();
            else if (_fileKind == "SLO_ID_PROD")
                SQL = GenerateSLO_ID_PROD();

            // The complete statement is traced on every call, including an empty one.
            JallelixLogger.Trace(_fileKind + " - SQL query:\r\n" + SQL);

            return SQL;
        }

        /// <summary>
        /// Generuje zapytanie pobierajace id jednostek miar 200
        /// </summary>
        /// <returns>Wygenerowane zapytanie SQL.</returns>
        private String GenerateSLO_ID_JED()
        {
            // The three SLO_ statements are taken from the query store as they are, with no
            // placeholders filled.
            return new XmlQueryReader(Configuration.ConnectorVersion).GetSqlStmt("SLO_ID_JED");
        }

        /// <summary>
        /// Generuje zapytanie pobierajace id jednostek dla opakowan w plt200
        /// </summary>
        /// <returns>Wygenerowane zapytanie SQL.</returns>
        private String GenerateSLO_ID_FOR_PLT()
        {
            return new XmlQueryReader(Configuration.ConnectorVersion).GetSqlStmt("SLO_ID_FOR_PLT");
        }

        /// <summary>
        /// Generuje zapytanie pobierajace id jednostki dla producenta z plt200
        /// </summary>
        /// <returns>Wygenerowane zapytanie SQL.</returns>
        private String GenerateSLO_ID_PROD()
        {
            return new XmlQueryReader(Configuration.ConnectorVersion).GetSqlStmt("SLO_ID_PROD");
        }

        /// <summary>
        /// Generuje zapytanie SQL, dla rodzaju pliku ASL
        /// </summary>
        /// <returns>Wygenerowane zapytanie SQL.</returns>
        private String GenerateASL()
        {
            // The leading 0 keeps the list valid when no ids were collected: no ids give "in (0)",
            // and ids 5 and 7 give "in (0,5,7)".
            string whereModificationString = "j.id_artykulu in (0{0}) and j.skrot<>'{1}'";
            string idstring = string.Empty;

            // Without an ASO entry, the filter reduces to id 0 plus the unit-name exclusion.
            if (_exportedData.ContainsKey("ASO"))
            {
                // id artykułów z plików ASO
                foreach (object asoFile in _exportedData["ASO"])
                {
                    // Each entry must be an ASO object; its ID_ASO is appended as it is, without
                    // quotes.
                    idstring = idstring + "," + (((ASO)asoFile).ID_ASO);
                }
            }

            XmlQueryReader queryReader = new XmlQueryReader(Configuration.ConnectorVersion);

            string result = queryReader.GetSqlStmt("ASL");

            //Where cond
            return String.Format(result, string.Format(whereModificationString, idstring, EscapeSqlLiteral(Configuration.JM_PROD_NAME)));
        }

        /// <summary>
        /// Generuje zapytanie SQL, dla rodzaju pliku KLT
        /// </summary>
        /// <returns>Wygenerowane zapytanie SQL.</returns>
        private String GenerateKLT()
        {
            // Only the three named range values produce a statement; any other value yields an
            // empty string.
            if (Configuration.ClientExportRangeType == ClientExportRangeTypes.All)
            {
                // All restricts customers by the configured company name alone.
                return String.Format(new XmlQueryReader(Configuration.ConnectorVersion).GetSqlStmt("KLT"), string.Format("f.Nazwa='{0}'", EscapeSqlLiteral(Configuration.CompanyName)));
            }
            else if (Configuration.ClientExportRangeType == ClientExportRangeTypes.Current)
            {
                // Current takes customers and their payers from the RPS and RPK documents already
                // mapped.
                return GenerateKLTWithRPS();
            }
            else if (Configuration.ClientExportRangeType == ClientExportRangeTypes.Custom)
            {
                // Custom compares the chosen client column with the configured value: Exactly
                // gives '=', while Like and AllProducts give 'like'. For example, the result is
                // "k.pole1 like 'AB%' and f.nazwa='Shop'".
                return String.Format(new XmlQueryReader(Configuration.ConnectorVersion).GetSqlStmt("KLT"),
                        String.Format("{0} {1} '{2}' and f.nazwa='{3}'", _clientFieldIdent,
                        Configuration.MethodIdentClient == MethodsIdentField.Exactly ? "=" : "like",
                        EscapeSqlLiteral(Configuration.ValueIdentClients),
                        EscapeSqlLiteral(Configuration.CompanyName)));
            }
            return string.Empty;
        }

        /// <summary>
        /// Generuje zapytanie SQL, dla typu klientow za pomoca RPS oraz RPK
        /// </summary>
        /// <returns>Wygenerowane zapytanie SQL.</returns>
        private String GenerateKLTWithRPS()
        {
            // 0 - to buduje element  1=1 w warunku where

            // Aby potem pobrac klientow ze wskazanymi id, w warunku where bez znaczenia ;)

            string whereModificationString = "k.id_kontrahenta in (0{0})";
            string idstring = string.Empty;

            // Both "RPS" and "RPK" must be present, because the dictionary indexer throws
            // KeyNotFoundException for a missing key.
            foreach (object RPSFile in _exportedData["RPS"])
            {

                
                string idKontrahenta = ((RPS)RPSFile).Header.ID_KLT;

                // id klienta z pliku rps
                idstring = idstring + "," + (((RPS)RPSFile).Header.ID_KLT);
                
                //id platnika klienta
                idstring = idstring + "," + IdPlatnika(idKontrahenta).ToString();
            }

            foreach (object RPKFile in _exportedData["RPK"])
            {
           
                // RPK contributes clients per item, not per header.
                foreach (RPK_POZ RPKItem in ((RPK)RPKFile).Items)
                {

                    string idKontrahenta = RPKItem.ID_KLT;

                    idstring = idstring + "," + RPKItem.ID_KLT;

                    idstring = idstring + "," + IdPlatnika(idKontrahenta).ToString();
                }
            }

            return String.Format(new XmlQueryReader(Configuration.ConnectorVersion).GetSqlStmt("KLT"), string.Format(whereModificationString, idstring));
        }

        
        /// <summary>
        /// Zwraca id platnika dla wskazanego kontrahenta
        /// </summary>
        /// <returns>Odczytane id platnika lub 0.</returns>
        private decimal IdPlatnika(string idKontrahenta)
        {
            // An id containing anything but digits and dots is cleared, so the query looks up only
            // id 0. A null id is left unchanged and also formats as empty.
            if (idKontrahenta != null && !System.Text.RegularExpressions.Regex.IsMatch(idKontrahenta, "^[0-9.]*$"))
                idKontrahenta = string.Empty;

            String SQL = String.Format("select ID_PLATNIKA,',' from KONTRAHENT where ID_KONTRAHENTA in (0{0})", idKontrahenta);

            decimal ID_PLATNIKA;

            // Any exception while fetching or parsing yields 0. Appending that 0 adds nothing,
            // since the list already holds 0.
            try
            {
                ID_PLATNIKA = decimal.Parse(SqlHelper.Instance.GetScalar(SQL).ToString());

            }
            catch (Exception)
            {
                
                ID_PLATNIKA=0;
            }

            return ID_PLATNIKA;
        }


        /// <summary>
        /// Generuje zapytanie SQL, dla rodzaju pliku RPS
        /// </summary>
        /// <returns>Wygenerowane zapytanie SQL.</returns>
        private String GenerateRPS()
        {
            // The schema step runs first because the product condition refers to pm.Id_Artykulu.
            EnsureProductMappingSchema();

            // RPS never includes competition products.
            String productCondition = GetProductOrMappingCondition(false);

            String whereCondition;

            // With AllStoreExport false, rows are limited to the configured store symbol;
            // otherwise only the company and date range filter them. Both date bounds are
            // inclusive and written as quoted yyyyMMdd strings.
            if (Configuration.AllStoreExport == false) 
                whereCondition = String.Format("m.symbol='{0}' and f.nazwa='{1}' and dh.DataWystawienia>='{2}' and dh.DataWystawienia<='{3}' and {4}",
                    EscapeSqlLiteral(Configuration.StoreSymbol),
                    EscapeSqlLiteral(Configuration.CompanyName),
                    _exportSettings.DateFrom.ToString("yyyyMMdd"),
                    _exportSettings.DateTo.ToString("yyyyMMdd"),
                    productCondition);
            else
                whereCondition = String.Format("f.nazwa='{0}' and dh.DataWystawienia>='{1}' and dh.DataWystawienia<='{2}' and {3}",
                    EscapeSqlLiteral(Configuration.CompanyName),
                    _exportSettings.DateFrom.ToString("yyyyMMdd"),
                    _exportSettings.DateTo.ToString("yyyyMMdd"),
                    productCondition);

            // The condition goes through ApplyStoreSelectionToWhereClause with the column m.symbol
            // and lands at {0}; the trimmed manufacturer code fills {1}.
            return String.Format(new XmlQueryReader(Configuration.ConnectorVersion).GetSqlStmt("RPS"),
                WarehouseSelectionResolver.ApplyStoreSelectionToWhereClause(whereCondition, "m.symbol"),
                _productMappingProducerCode);
        }

        /// <summary>
        /// Generuje zapytanie SQL, dla rodzaju pliku RPK
        /// </summary>
        /// <returns>Wygenerowane zapytanie SQL.</returns>
        private String GenerateRPK()
        {
            // RPK takes its date window from ask_h.Data_Od and ask_h.Data_Do instead of the export
            // settings. TRY_CONVERT returns NULL for text that is not a date, and a comparison
            // with NULL is never true, so such rows drop out.
            String whereCondition = String.Empty;

            // The producer match is ConnectorVersion, a space and DefaultManufacturer, escaped as
            // one literal. RPK has no product condition.
            if (Configuration.AllStoreExport == false)
            {
                if ( Configuration.MethodIdentProducts != MethodsIdentField.AllProducts)
                    whereCondition = String.Format("m.symbol='{0}' and f.nazwa='{1}' and dh.DataWystawienia>={2} and dh.DataWystawienia<={3} and ask_h.Producent = '{4}'",
                       EscapeSqlLiteral(Configuration.StoreSymbol),
                       EscapeSqlLiteral(Configuration.CompanyName),
                       "TRY_CONVERT(DATETIME, ask_h.Data_Od)",
                       "TRY_CONVERT(DATETIME, ask_h.Data_Do)",
                       EscapeSqlLiteral(Configuration.ConnectorVersion.ToString() + " " + Configuration.DefaultManufacturer.ToString()));
                else
                    whereCondition = String.Format("m.symbol='{0}' and f.nazwa='{1}' and dh.DataWystawienia>={2} and dh.DataWystawienia<={3} and ask_h.Producent = '{4}'",
                       EscapeSqlLiteral(Configuration.StoreSymbol),
                       EscapeSqlLiteral(Configuration.CompanyName),
                       "TRY_CONVERT(DATETIME, ask_h.Data_Od)",
                       "TRY_CONVERT(DATETIME, ask_h.Data_Do)",
                       EscapeSqlLiteral(Configuration.ConnectorVersion.ToString() + " " + Configuration.DefaultManufacturer.ToString()));
            }
            else
            {
                if (Configuration.MethodIdentProducts != MethodsIdentField.AllProducts) 
                    whereCondition = String.Format("f.nazwa='{0}' and dh.DataWystawienia>={1} and dh.DataWystawienia<={2} and ask_h.Producent = '{3}'",
                        EscapeSqlLiteral(Configuration.CompanyName),
                        "TRY_CONVERT(DATETIME, ask_h.Data_Od)",
                        "TRY_CONVERT(DATETIME, ask_h.Data_Do)",
                        EscapeSqlLiteral(Configuration.ConnectorVersion.ToString() + " " + Configuration.DefaultManufacturer.ToString()));
                else
                    whereCondition = String.Format("f.nazwa='{0}' and dh.DataWystawienia>={1} and dh.DataWystawienia<={2} and ask_h.Producent = '{3}'",
                        EscapeSqlLiteral(Configuration.CompanyName),
                        "TRY_CONVERT(DATETIME, ask_h.Data_Od)",
                        "TRY_CONVERT(DATETIME, ask_h.Data_Do)",
                        EscapeSqlLiteral(Configuration.ConnectorVersion.ToString() + " " + Configuration.DefaultManufacturer.ToString()));
            }

            // Only {0} is filled for RPK.
            return string.Format(new XmlQueryReader(Configuration.ConnectorVersion).GetSqlStmt("RPK"),
                WarehouseSelectionResolver.ApplyStoreSelectionToWhereClause(whereCondition, "m.symbol"));
        }

        /// <summary>
        /// Generuje zapytanie SQL, dla rodzaju pliku SMK
        /// </summary>
        /// <returns>Wygenerowane zapytanie SQL.</returns>
        private String GenerateSMK()
        {
            // SMK matches ask_h.Producent against GetAskProducerCode, which accepts a null
            // manufacturer, and also applies the product condition.
            EnsureProductMappingSchema();

            String productCondition = GetProductOrMappingCondition(false);
            string askProducerCode = GetAskProducerCode();

            String whereCondition;

            if (Configuration.AllStoreExport == false)
                whereCondition = String.Format("m.symbol='{0}' and f.nazwa='{1}' and ask_h.Producent = '{2}' and {3}",
                    EscapeSqlLiteral(Configuration.StoreSymbol),
                    EscapeSqlLiteral(Configuration.CompanyName),
                    askProducerCode, productCondition);
            else
                whereCondition = String.Format("f.nazwa='{0}' and ask_h.Producent = '{1}' and {2}",
                    EscapeSqlLiteral(Configuration.CompanyName),
                    askProducerCode, productCondition);

            // As with RPS, {0} receives the store-adjusted condition and {1} the manufacturer
            // code.
            return String.Format(new XmlQueryReader(Configuration.ConnectorVersion).GetSqlStmt("SMK"),
                WarehouseSelectionResolver.ApplyStoreSelectionToWhereClause(whereCondition, "m.symbol"),
                _productMappingProducerCode);
        }

        private String GenerateASO()
        {
            EnsureProductMappingSchema();

            // ASO is the only builder that can include competition products, and it does so only
            // when CanExportCompetitionProducts is set.
            String productCondition = GetProductOrMappingCondition(Configuration.CanExportCompetitionProducts);

            String whereCondition;

            if (Configuration.AllStoreExport == false)
                whereCondition = String.Format("m.symbol='{0}' and f.nazwa='{1}' and {2}",
                    EscapeSqlLiteral(Configuration.StoreSymbol),
                    EscapeSqlLiteral(Configuration.CompanyName),
                    productCondition);
            else
                whereCondition = String.Format("f.nazwa='{0}' and {1}",
                    EscapeSqlLiteral(Configuration.CompanyName),
                    productCondition);

            // Uses the same two placeholders as RPS.
            return String.Format(new XmlQueryReader(Configuration.ConnectorVersion).GetSqlStmt("ASO"),
                WarehouseSelectionResolver.ApplyStoreSelectionToWhereClause(whereCondition, "m.symbol"),
                _productMappingProducerCode);
        }

        /// <summary>
        /// SMG filters by store, company and product only, with no date range.
        /// </summary>
        private String GenerateSMG()
        {
            EnsureProductMappingSchema();

            String productCondition = GetProductOrMappingCondition(false);

            String whereCondition;

            if (Configuration.AllStoreExport == false)
                whereCondition = String.Format("m.symbol='{0}' and f.nazwa='{1}' and {2}",
                    EscapeSqlLiteral(Configuration.StoreSymbol),
                    EscapeSqlLiteral(Configuration.CompanyName),
                    productCondition);
            else
                whereCondition = String.Format("f.nazwa='{0}' and {1}",
                    EscapeSqlLiteral(Configuration.CompanyName),
                    productCondition);

            return String.Format(new XmlQueryReader(Configuration.ConnectorVersion).GetSqlStmt("SMG"),
                WarehouseSelectionResolver.ApplyStoreSelectionToWhereClause(whereCondition, "m.symbol"),
                _productMappingProducerCode);
        }

        /// <summary>
        /// Called at the start of every builder whose condition mentions pm.
        /// </summary>
        private void EnsureProductMappingSchema()
        {
            ProductMappingHelper.EnsureSchema();
        }

        /// <summary>
        /// The alternatives are ORed and wrapped in parentheses because callers join the result
        /// with 'and'; without them, the store and company filters would bind only to the first
        /// alternative. For example, Exactly on Nazwa with the value Milk gives "(a.Nazwa = 'Milk'
        /// or pm.Id_Artykulu is not null)".
        /// </summary>
        private String GetProductOrMappingCondition(bool includeCompetitionProducts)
        {
            var conditions = new List<String>();

            // Direct matches by the product filter
            conditions.Add(GetProductFilterCondition());

            // Matches from the product mapping
            conditions.Add("pm.Id_Artykulu is not null");

            // The competition test needs the argument, the setting and a resolved column; a null
            // setting resolves to null and is skipped. With Pole3 it adds
            // "isnull(a.pole3,'')<>''", which matches any non-empty value.
            if (includeCompetitionProducts && Configuration.CanExportCompetitionProducts && !string.IsNullOrEmpty(_competitionProductsFieldIdent))
            {
                conditions.Add(string.Format("isnull({0},'')<>''", _competitionProductsFieldIdent));
            }

            return "(" + String.Join(" or ", conditions.ToArray()) + ")";
        }

        private String GetProductFilterCondition()
        {
            // For AllProducts the value is inserted as it stands, unquoted, so it must already be
            // an SQL list. For example, "'A','B'" gives "a.Nazwa in('A','B')".
            if (Configuration.MethodIdentProducts == MethodsIdentField.AllProducts)
                return string.Format("{0} in({1})", _productFieldIdent, Configuration.ValueIdentProducts);

            // Exactly gives '=' and Like gives 'like', with the value quoted and its apostrophes
            // doubled.
            return string.Format("{0} {1} '{2}'",
                _productFieldIdent,
                Configuration.MethodIdentProducts == MethodsIdentField.Exactly ? "=" : "like",
                EscapeSqlLiteral(Configuration.ValueIdentProducts));
        }

        private String GetAskProducerCode()
        {
            // Differs from _productMappingProducerCode by the version prefix and by not trimming.
            // A null manufacturer leaves a trailing space after the version.
            return EscapeSqlLiteral(Configuration.ConnectorVersion.ToString() + " " + (Configuration.DefaultManufacturer ?? string.Empty));
        }

        private String EscapeSqlLiteral(String value)
        {
            // Doubles every apostrophe, so O'Neil is written as O''Neil inside quotes; null
            // becomes an empty literal.
            return (value ?? string.Empty).Replace("'", "''");
        }

        /// <summary>
        /// The trimmed manufacturer with doubled apostrophes, used for the {1} placeholder of ASO,
        /// SMG, RPS and SMK; " Ab " becomes "Ab".
        /// </summary>
        private String _productMappingProducerCode
        {
            get { return (Configuration.DefaultManufacturer ?? string.Empty).Trim().Replace("'", "''"); }
        }

        /// <summary>
        /// Maps a setting label to a column under the aliases a, ka or katree, which the stored
        /// statements have to provide. An unknown label is used verbatim as a column expression, so
        /// a raw name such as a.Indeks_katalogowy also works.
        /// </summary>
        private String _productFieldIdent
        {
            get
            {
                switch (Configuration.ProductFieldIdent)
                {
                    case "Nazwa": return "a.Nazwa";
                    case "Nazwa kategorii": return "ka.Nazwa";
                    case "Kategoria wielopoziomowa": return "katree.Nazwa";
                    case "Wyroznik": return "a.wyroznik";
                    case "Producent": return "a.producent";
                    case "Pole1": return "a.pole1";
                    case "Pole2": return "a.pole2";
                    case "Pole3": return "a.pole3";
                    case "Pole4": return "a.pole4";
                    case "Pole5": return "a.pole5";
                    case "Pole6": return "a.pole6";
                    case "Pole7": return "a.pole7";
                    case "Pole8": return "a.pole8";
                    case "Pole9": return "a.pole9";
                    case "Pole10": return "a.pole10";
                    case "Kategoria Pole1": return "ka.pole1";
                    case "Kategoria Pole2": return "ka.pole2";
                    case "Kategoria Pole3": return "ka.pole3";
                    case "Kategoria Pole4": return "ka.pole4";
                    case "Kategoria Pole5": return "ka.pole5";
                    case "Kategoria Pole6": return "ka.pole6";
                    case "Kategoria Pole7": return "ka.pole7";
                    case "Kategoria Pole8": return "ka.pole8";
                    case "Kategoria Pole9": return "ka.pole9";
                    case "Kategoria Pole10": return "ka.pole10";
                }
                return Configuration.ProductFieldIdent;
            }
        }

        /// <summary>
        /// Client labels map mostly to k columns and category labels to ka columns; unknown labels
        /// pass through unchanged.
        /// </summary>
        private String _clientFieldIdent
        {
            get
            {
                switch (Configuration.ClientFieldIdent)
                {
                    case "Nazwa": return "k.Nazwa";
                    case "Wyroznik": return "k.wyroznik";
                    case "Producent": return "a.producent";
                    case "Pole1": return "k.pole1";
                    case "Pole2": return "k.pole2";
                    case "Pole3": return "k.pole3";
                    case "Pole4": return "k.pole4";
                    case "Pole5": return "k.pole5";
                    case "Pole6": return "k.pole6";
                    case "Pole7": return "k.pole7";
                    case "Pole8": return "k.pole8";
                    case "Pole9": return "k.pole9";
                    case "Pole10": return "k.pole10";
                    case "Kategoria Pole1": return "ka.pole1";
                    case "Kategoria Pole2": return "ka.pole2";
                    case "Kategoria Pole3": return "ka.pole3";
                    case "Kategoria Pole4": return "ka.pole4";
                    case "Kategoria Pole5": return "ka.pole5";
                    case "Kategoria Pole6": return "ka.pole6";
                    case "Kategoria Pole7": return "ka.pole7";
                    case "Kategoria Pole8": return "ka.pole8";
                    case "Kategoria Pole9": return "ka.pole9";
                    case "Kategoria Pole10": return "ka.pole10";
                }
                return Configuration.ClientFieldIdent;
            }
        }

        /// <summary>
        /// Uses the same labels as _productFieldIdent plus the two index columns. A null or empty
        /// result disables the competition condition.
        /// </summary>
        private String _competitionProductsFieldIdent
        {
            get
            {
                switch (Configuration.CompetitionProductsFieldIdent)
                {
                    case "Nazwa": return "a.Nazwa";
                    case "Indeks_katalogowy": return "a.Indeks_katalogowy";
                    case "Indeks_handlowy": return "a.Indeks_handlowy";
                    case "Nazwa kategorii": return "ka.Nazwa";
                    case "Kategoria wielopoziomowa": return "katree.Nazwa";
                    case "Wyroznik": return "a.wyroznik";
                    case "Producent": return "a.producent";
                    case "Pole1": return "a.pole1";
                    case "Pole2": return "a.pole2";
                    case "Pole3": return "a.pole3";
                    case "Pole4": return "a.pole4";
                    case "Pole5": return "a.pole5";
                    case "Pole6": return "a.pole6";
                    case "Pole7": return "a.pole7";
                    case "Pole8": return "a.pole8";
                    case "Pole9": return "a.pole9";
                    case "Pole10": return "a.pole10";
                    case "Kategoria Pole1": return "ka.pole1";
                    case "Kategoria Pole2": return "ka.pole2";
                    case "Kategoria Pole3": return "ka.pole3";
                    case "Kategoria Pole4": return "ka.pole4";
                    case "Kategoria Pole5": return "ka.pole5";
                    case "Kategoria Pole6": return "ka.pole6";
                    case "Kategoria Pole7": return "ka.pole7";
                    case "Kategoria Pole8": return "ka.pole8";
                    case "Kategoria Pole9": return "ka.pole9";
                    case "Kategoria Pole10": return "ka.pole10";
                }
                return Configuration.CompetitionProductsFieldIdent;
            }
        }
    }

}
