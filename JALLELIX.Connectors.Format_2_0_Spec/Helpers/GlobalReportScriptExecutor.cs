/*
 * Runs the global report SQL script and turns the result set for one report kind into typed rows.
 * Execute calls BuildScript, which reads the script file, rewrites its DECLARE lines with values
 * from JallelixConf.Configuration and splices in the warehouse filter. Execute then runs the whole
 * script and walks every result set, keeping only those whose column names identify the requested
 * kind. MapR1, MapR2 or MapR3 map each row through helpers that turn missing or NULL columns into
 * defaults. Nothing is cached, so each call reads the file and runs the script again.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Text.RegularExpressions;
using JALLELIX.Common;
using JALLELIX.Common.Helpers;
using JALLELIX.Common.Types;
using JALLELIX.Connectors.Format_2_0_Spec.FileStruct;

namespace JALLELIX.Connectors.Format_2_0_Spec.Helpers
{
    internal static class GlobalReportScriptExecutor
    {
        /// <summary>
        /// BuildScript looks for this file in the application base directory first and then next to
        /// this assembly.
        /// </summary>
        private const string ScriptFileName = "19_ZBaz-ParZTabel-Z1-Z3_Upd4.sql";

        /// <summary>
        /// The returned list holds objects of the type matching reportKind. An unknown kind yields
        /// an empty list because IsReportResult rejects every result set. If several result sets
        /// match, their rows are appended in order. The using blocks dispose the connection,
        /// command and reader even when the script throws.
        /// </summary>
        public static List<object> Execute(string reportKind, ExportSettingsType exportSettings)
        {
            var result = new List<object>();
            var script = BuildScript();

            using (var connection = new SqlConnection(JallelixConf.Configuration.ConnectionString))
            using (var command = new SqlCommand(script, connection))
            {
                command.CommandTimeout = JallelixConf.Configuration.ServerTimeout;
                connection.Open();
                using (var reader = command.ExecuteReader())
                {
                    // A do-while is needed because the reader starts on the first result set;
                    // NextResult moves on and returns false after the last one.
                    do
                    {
                        // Result sets without columns are skipped. Inside a do-while, continue
                        // jumps to the NextResult condition, so a skip still advances to the next
                        // set.
                        if (reader.FieldCount == 0 || !IsReportResult(reader, reportKind))
                        {
                            continue;
                        }

                        while (reader.Read())
                        {
                            result.Add(MapRow(reader, reportKind));
                        }
                    }
                    while (reader.NextResult());
                }
            }

            JallelixLogger.Trace(string.Format("{0} - global report rows number: {1}", reportKind, result.Count));
            return result;
        }

        /// <summary>
        /// Throws FileNotFoundException, before any connection is opened, when the file is in
        /// neither location. Each rewrite acts only on a declaration of exactly the expected shape.
        /// A declaration written differently keeps its value from the script, with no error.
        /// </summary>
        private static string BuildScript()
        {
            var scriptPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ScriptFileName);
            if (!File.Exists(scriptPath))
            {
                scriptPath = Path.Combine(Path.GetDirectoryName(typeof(GlobalReportScriptExecutor).Assembly.Location), ScriptFileName);
            }

            if (!File.Exists(scriptPath))
            {
                throw new FileNotFoundException("Brak skryptu raportów globalnych Format_2_0_Spec.", ScriptFileName);
            }

            var script = File.ReadAllText(scriptPath);
            var configuration = JallelixConf.Configuration;

            // Blank settings fall back to AGREGAT and Mag; other values are trimmed, so ' abc '
            // becomes 'abc'.
            script = ReplaceStringDeclare(script, "TrybRaportu", NormalizeOption(configuration.GlobalReportMode, "AGREGAT"));
            script = ReplaceStringDeclare(script, "RaportDlaTypuBazy", NormalizeOption(configuration.GlobalReportDatabaseType, "Mag"));
            script = ReplaceBitDeclare(script, "CzyPokazacRaportyKontrolne", configuration.GlobalReportShowControlReports);
            script = ReplaceBitDeclare(script, "CzyPokazacWynikiRaportow", configuration.GlobalReportShowResults);
            script = ReplaceBitDeclare(script, "CzyPokazacLogTechniczny", configuration.GlobalReportShowTechnicalLog);
            script = ReplaceBitDeclare(script, "DebugSql", configuration.GlobalReportDebugSql);
            script = ReplaceNullableStringDeclare(script, "TestOnlyDatabase", configuration.GlobalReportTestOnlyDatabase);

            return ApplyWarehouseSelection(script);
        }

        /// <summary>
        /// Inserts the prefix from WarehouseSelectionResolver, built for mag.Symbol, directly
        /// before mag.IdFirmy in every exact occurrence of that WHERE text. A null or empty prefix
        /// leaves the script unchanged. The match is ordinal and case-sensitive, so a variant with
        /// other spacing or casing gets no filter.
        /// </summary>
        private static string ApplyWarehouseSelection(string script)
        {
            var storePrefix = WarehouseSelectionResolver.BuildStoreSqlPrefix("mag.Symbol");
            if (string.IsNullOrEmpty(storePrefix))
            {
                return script;
            }

            // Single quotes are doubled before insertion, so a'b is inserted as a''b.
            var escapedPrefix = storePrefix.Replace("'", "''");
            return script.Replace("WHERE mag.IdFirmy = @pIdFirmy", "WHERE " + escapedPrefix + "mag.IdFirmy = @pIdFirmy");
        }

        private static string ReplaceStringDeclare(string script, string name, string value)
        {
            return Regex.Replace(
                script,
                @"DECLARE\s+@" + name + @"\s+VARCHAR\(20\)\s*=\s*'[^']*';",
                "DECLARE @" + name + " VARCHAR(20) = '" + SqlLiteral(value) + "';",
                RegexOptions.IgnoreCase);
        }

        /// <summary>
        /// Handles a SYSNAME declaration whose current value is NULL or a quoted string, with or
        /// without N. A null or whitespace-only value writes NULL; otherwise the trimmed value is
        /// written as a Unicode literal, so ' db1 ' becomes N'db1'.
        /// </summary>
        private static string ReplaceNullableStringDeclare(string script, string name, string value)
        {
            var sqlValue = string.IsNullOrWhiteSpace(value) ? "NULL" : "N'" + SqlLiteral(value.Trim()) + "'";
            return Regex.Replace(
                script,
                @"DECLARE\s+@" + name + @"\s+SYSNAME\s*=\s*(NULL|N?'[^']*');",
                "DECLARE @" + name + " SYSNAME = " + sqlValue + ";",
                RegexOptions.IgnoreCase);
        }

        /// <summary>
        /// Matches only an initial value of 0 or 1 and writes 1 for true and 0 for false.
        /// </summary>
        private static string ReplaceBitDeclare(string script, string name, bool value)
        {
            return Regex.Replace(
                script,
                @"DECLARE\s+@" + name + @"\s+BIT\s*=\s*[01];",
                "DECLARE @" + name + " BIT = " + (value ? "1" : "0") + ";",
                RegexOptions.IgnoreCase);
        }

        private static string NormalizeOption(string value, string fallback)
        {
            return string.IsNullOrWhiteSpace(value) ? fallback : value.Trim();
        }

        /// <summary>
        /// Null becomes an empty literal; quotes are doubled for a single-quoted SQL string.
        /// </summary>
        private static string SqlLiteral(string value)
        {
            return (value ?? string.Empty).Replace("'", "''");
        }

        /// <summary>
        /// Identifies a result set only by its column names, compared case-insensitively. A set
        /// lacking the required columns is skipped by Execute.
        /// </summary>
        private static bool IsReportResult(SqlDataReader reader, string reportKind)
        {
            switch (reportKind)
            {
                case "R1_SPRZEDAZ":
                    return HasColumn(reader, "DataRaportu") && HasColumn(reader, "Ilosc") && HasColumn(reader, "WartoscNetto");
                case "R2_AKTYWNE_SKLEPY":
                    return HasColumn(reader, "DataOd") && HasColumn(reader, "DataDo") && HasColumn(reader, "Sklep") && HasColumn(reader, "WartoscNettoOkres");
                case "R3_ZADANIA_SPRZEDAZOWE":
                    // Either quantity column is enough for a match; MapR3 then sets the absent one
                    // to 0.
                    return HasColumn(reader, "IdZadania") && HasColumn(reader, "NazwaZadania") && (HasColumn(reader, "IloscOpakowan") || HasColumn(reader, "IloscOpakowanRazem"));
                default:
                    return false;
            }
        }

        /// <summary>
        /// The default branch is reached only for R3_ZADANIA_SPRZEDAZOWE, because Execute maps rows
        /// only after IsReportResult, which rejects unknown kinds.
        /// </summary>
        private static object MapRow(SqlDataReader reader, string reportKind)
        {
            switch (reportKind)
            {
                case "R1_SPRZEDAZ":
                    return MapR1(reader);
                case "R2_AKTYWNE_SKLEPY":
                    return MapR2(reader);
                default:
                    return MapR3(reader);
            }
        }

        private static R1_SPRZEDAZ MapR1(SqlDataReader r)
        {
            // WYNIK depends on whether a ConfigDbName column exists at all, even if its value is
            // NULL. Fields are read by name, so column order doesn't matter, and absent columns
            // get defaults.
            return new R1_SPRZEDAZ
            {
                WYNIK = HasColumn(r, "ConfigDbName") ? "PER_BAZA" : "AGREGAT",
                ConfigDbName = GetString(r, "ConfigDbName"),
                ConfigId = GetInt(r, "ConfigId"),
                ConfigReportId = GetInt(r, "ConfigReportId"),
                ReportCode = GetString(r, "ReportCode"),
                Kod = GetString(r, "Kod"),
                Opis = GetString(r, "Opis"),
                DatabaseName = GetString(r, "DatabaseName"),
                BazaTyp = GetString(r, "BazaTyp"),
                SuffixNum = GetInt(r, "SuffixNum"),
                Nip = GetString(r, "Nip"),
                CompanyName = GetString(r, "CompanyName"),
                FormatCode = GetString(r, "FormatCode"),
                ProducerScopeType = GetString(r, "ProducerScopeType"),
                ProducerScopeCode = GetString(r, "ProducerScopeCode"),
                ProducerScopeName = GetString(r, "ProducerScopeName"),
                DataRaportu = GetDate(r, "DataRaportu"),
                Producent = GetString(r, "Producent"),
                Produkt = GetString(r, "Produkt"),
                NrKatalogowy = GetString(r, "NrKatalogowy"),
                KodKreskowy = GetString(r, "KodKreskowy"),
                Odbiorca = GetString(r, "Odbiorca"),
                LiczbaBaz = GetInt(r, "LiczbaBaz"),
                ListaBaz = GetString(r, "ListaBaz"),
                Ilosc = GetDecimal(r, "Ilosc"),
                WartoscNetto = GetDecimal(r, "WartoscNetto"),
                WartoscZakupuNetto = GetDecimal(r, "WartoscZakupuNetto"),
                ZyskNetto = GetDecimal(r, "ZyskNetto")
            };
        }

        /// <summary>
        /// Same column handling as MapR1; GetBoolInt turns CzyAktywny into 1 or 0.
        /// </summary>
        private static R2_AKTYWNE_SKLEPY MapR2(SqlDataReader r)
        {
            return new R2_AKTYWNE_SKLEPY
            {
                WYNIK = HasColumn(r, "ConfigDbName") ? "PER_BAZA" : "AGREGAT",
                ConfigDbName = GetString(r, "ConfigDbName"),
                ConfigId = GetInt(r, "ConfigId"),
                ConfigReportId = GetInt(r, "ConfigReportId"),
                ReportCode = GetString(r, "ReportCode"),
                Kod = GetString(r, "Kod"),
                Opis = GetString(r, "Opis"),
                DatabaseName = GetString(r, "DatabaseName"),
                BazaTyp = GetString(r, "BazaTyp"),
                SuffixNum = GetInt(r, "SuffixNum"),
                Nip = GetString(r, "Nip"),
                CompanyName = GetString(r, "CompanyName"),
                FormatCode = GetString(r, "FormatCode"),
                ProducerScopeType = GetString(r, "ProducerScopeType"),
                ProducerScopeCode = GetString(r, "ProducerScopeCode"),
                ProducerScopeName = GetString(r, "ProducerScopeName"),
                DataOd = GetDate(r, "DataOd"),
                DataDo = GetDate(r, "DataDo"),
                LiczbaDni = GetInt(r, "LiczbaDni"),
                ProgMinimalnyNetto = GetDecimal(r, "ProgMinimalnyNetto"),
                Sklep = GetString(r, "Sklep"),
                LiczbaBaz = GetInt(r, "LiczbaBaz"),
                ListaBaz = GetString(r, "ListaBaz"),
                WartoscNettoOkres = GetDecimal(r, "WartoscNettoOkres"),
                IloscOkres = GetDecimal(r, "IloscOkres"),
                CzyAktywny = GetBoolInt(r, "CzyAktywny")
            };
        }

        /// <summary>
        /// Same column handling as MapR1; GetBoolInt turns CzyZrealizowano into 1 or 0.
        /// </summary>
        private static R3_ZADANIA_SPRZEDAZOWE MapR3(SqlDataReader r)
        {
            return new R3_ZADANIA_SPRZEDAZOWE
            {
                WYNIK = HasColumn(r, "ConfigDbName") ? "PER_BAZA" : "AGREGAT",
                ConfigDbName = GetString(r, "ConfigDbName"),
                ConfigId = GetInt(r, "ConfigId"),
                ConfigReportId = GetInt(r, "ConfigReportId"),
                ReportCode = GetString(r, "ReportCode"),
                Kod = GetString(r, "Kod"),
                Opis = GetString(r, "Opis"),
                DatabaseName = GetString(r, "DatabaseName"),
                BazaTyp = GetString(r, "BazaTyp"),
                SuffixNum = GetInt(r, "SuffixNum"),
                Nip = GetString(r, "Nip"),
                CompanyName = GetString(r, "CompanyName"),
                FormatCode = GetString(r, "FormatCode"),
                ProducerScopeType = GetString(r, "ProducerScopeType"),
                ProducerScopeCode = GetString(r, "ProducerScopeCode"),
                ProducerScopeName = GetString(r, "ProducerScopeName"),
                IdZadania = GetInt(r, "IdZadania"),
                NazwaZadania = GetString(r, "NazwaZadania"),
                DataSprzedazy = GetDate(r, "DataSprzedazy"),
                Sklep = GetString(r, "Sklep"),
                LiczbaBaz = GetInt(r, "LiczbaBaz"),
                ListaBaz = GetString(r, "ListaBaz"),
                LiczbaSklepowSpelniajacychWarunek = GetInt(r, "LiczbaSklepowSpelniajacychWarunek"),
                IloscOpakowan = GetDecimal(r, "IloscOpakowan"),
                IloscOpakowanRazem = GetDecimal(r, "IloscOpakowanRazem"),
                MinimalnaLiczbaOpakowan = GetDecimal(r, "MinimalnaLiczbaOpakowan"),
                CzyZrealizowano = GetBoolInt(r, "CzyZrealizowano")
            };
        }

        /// <summary>
        /// Linear ordinal scan that ignores case. It runs for every field lookup, so mapping one
        /// row scans the column list once per field.
        /// </summary>
        private static bool HasColumn(SqlDataReader reader, string name)
        {
            for (int i = 0; i < reader.FieldCount; i++)
            {
                if (string.Equals(reader.GetName(i), name, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Returns null both for an absent column and for DBNull, so callers can't tell the two
        /// apart; the typed getters map null to their defaults.
        /// </summary>
        private static object GetValue(SqlDataReader reader, string name)
        {
            if (!HasColumn(reader, name))
            {
                return null;
            }

            var value = reader[name];
            return value == DBNull.Value ? null : value;
        }

        private static string GetString(SqlDataReader reader, string name)
        {
            var value = GetValue(reader, name);
            // Convert.ToString formats non-string values with the current culture, so a decimal
            // 1.5 may come out as 1,5.
            return value == null ? string.Empty : Convert.ToString(value);
        }

        private static int GetInt(SqlDataReader reader, string name)
        {
            var value = GetValue(reader, name);
            // Convert.ToInt32 rounds fractions to the nearest even integer, so 2.5 gives 2, and it
            // throws OverflowException outside the int range.
            return value == null ? 0 : Convert.ToInt32(value);
        }

        private static int GetBoolInt(SqlDataReader reader, string name)
        {
            var value = GetValue(reader, name);
            // Convert.ToBoolean maps any nonzero number to true, so 5 gives 1. A string must read
            // True or False, or a FormatException is thrown.
            return value == null ? 0 : (Convert.ToBoolean(value) ? 1 : 0);
        }

        private static decimal GetDecimal(SqlDataReader reader, string name)
        {
            var value = GetValue(reader, name);
            return value == null ? 0m : Convert.ToDecimal(value);
        }

        private static DateTime GetDate(SqlDataReader reader, string name)
        {
            var value = GetValue(reader, name);
            return value == null ? DateTime.MinValue : Convert.ToDateTime(value);
        }
    }
}
