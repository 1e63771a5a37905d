/*
 * Builds RPS sales documents from the generated "RPS" query. Consecutive rows that share
 * IdDokumentuHandlowego become one RPS with a header, a Sum block and one RPS_POZ per row. The
 * header captures the document type, client, correction references and employee. Each position's
 * producer goes through ProducerResolver, and its prices are rewritten by one of three configured
 * price modes; a comma-separated producer exception list decides whether PriceRange2 or PriceRange
 * applies. The finished list is logged with counts and stored under "RPS" unless that key is
 * already present. ExportSettings must be set first, because both the query and every Sum block
 * read it.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using JALLELIX.Common;
using JALLELIX.Common.JallelixConf;
using JALLELIX.Common.Helpers;
using JALLELIX.Common.Interfaces;
using JALLELIX.Common.Types;
using JALLELIX.Connectors.Format_3_3_ASK_2_DW_FenvoVel.FileStruct;

namespace JALLELIX.Connectors.Format_3_3_ASK_2_DW_FenvoVel.FieldMappers
{
    public class MapperRPS : IFieldMapper
    {
        /// <summary>
        /// Its DateFrom and DateTo are read for every new document, so a null value here throws at
        /// the first row that opens a header.
        /// </summary>
        private ExportSettingsType _exportSettings;
        #region IFieldMapper Members

        /// <summary>
        /// Turns the configured ProductFieldIdent label into a SQL column expression with a table
        /// alias prefix, for example "Nazwa kategorii" becomes "ka.Nazwa".
        /// </summary>
        private string _productFieldIdent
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

                    // Any label not listed is returned unchanged, so a raw column expression can
                    // also be configured.
                    default: return Configuration.ProductFieldIdent;
                }
            }
        }

        public void MapJallelixFields(ref Dictionary<string, List<object>> exportedData)
        {
            int il_Dok = 0, il_Poz = 0;
            decimal il_Szt = 0, il_SztKat = 0;

            var exportData = new List<object>();
            string sqlQuery = new SqlQueryGenerator(_exportSettings,"RPS").Generate();

            using (var sqlConn = new SqlConnection( Configuration.ConnectionString))
            {
                var sqlCmd = new SqlCommand(sqlQuery, sqlConn) { CommandTimeout = Configuration.ServerTimeout };

                sqlConn.Open();
                var sqlReader = sqlCmd.ExecuteReader();
                JallelixLogger.Trace("RPS - has rows: " + sqlReader.HasRows.ToString());

                // These two ids drive the grouping: a header is opened only when a row's document
                // id differs from the previous row's id.
                string oldIdDok = string.Empty;
                string newIdDok = string.Empty;
                // This initial instance has no Items list. Because oldIdDok starts empty, the
                // first row opens a real header only if its document id is non-empty.
                RPS rps = new RPS();

                while (sqlReader.Read())
                {
                    newIdDok = sqlReader["IdDokumentuHandlowego"].ToString();

                    // Grouping relies on the query returning each document's rows next to each
                    // other. Ids A, A, B, A produce three RPS records: A with two positions, B,
                    // and a second A.
                    if (newIdDok != oldIdDok)
                    {
                        rps = new RPS();
                        rps.Header = new RPS_NAG();
                        rps.Items = new List<RPS_POZ>();
                        rps.Sum = new RPS_SUM();

                        // Maps the signature to the export type (FV to FK, FVk to KFA, PR to PA,
                        // PRk to KPA, anything else to FK). Receipts PR and PRk always get client
                        // "1" rather than the row's client id.
                        switch (sqlReader["SygnaturaDokumentu"].ToString())
                        {

                            case "FV":
                                rps.Header.ID_TYP = "FK";
                                rps.Header.DATA_SPRZ = Convert.ToDateTime(sqlReader["DataSprzedazy"].ToString());
                                rps.Header.ID_KLT = sqlReader["IdKontrahenta"].ToString();
                                break;
                            case "FVk":
                                rps.Header.ID_TYP = "KFA";
                                rps.Header.ID_KLT = sqlReader["IdKontrahenta"].ToString();
                                rps.Header.DATA_SPRZ = Convert.ToDateTime(sqlReader["DataSprzedazy"].ToString());
                                break;
                            case "PR":
                                rps.Header.ID_TYP = "PA";
                                rps.Header.DATA_SPRZ = Convert.ToDateTime(sqlReader["DataSprzedazy"].ToString());
                                rps.Header.ID_KLT = "1";
                                break;
                            case "PRk":
                                rps.Header.ID_TYP = "KPA";
                                rps.Header.ID_KLT = "1";
                                rps.Header.DATA_SPRZ = Convert.ToDateTime(sqlReader["DataSprzedazy"].ToString());
                                break;
                            default:
                                rps.Header.ID_TYP = "FK";
                                rps.Header.DATA_SPRZ = Convert.ToDateTime(sqlReader["DataSprzedazy"].ToString());
                                rps.Header.ID_KLT = sqlReader["IdKontrahenta"].ToString();
                                break;
                        }
	
                        rps.Header.ID_MAG = StoreSymbolResolver.ResolveExportStoreSymbol(sqlReader["SymbolMagazynu"].ToString());
                        rps.Header.NR_DOKUMENTU = sqlReader["NumerDokumentu"].ToString();
                        rps.Header.ID_WALUTA = sqlReader["Waluta"].ToString();

                        rps.Header.DATA_WYST = Convert.ToDateTime(sqlReader["DataWystawienia"].ToString());
                        // When the original and corrected ids match, the original number is filled
                        // in only for correction documents (DokumentKorekty "1"); when the ids
                        // differ, it is always filled in.
                        if (sqlReader["IdDokumentuOryginalnego"].ToString() == sqlReader["IdDokumentuKorygowanego"].ToString())
                        {
                            if (sqlReader["DokumentKorekty"].ToString() == "1")
                            {
                                rps.Header.NR_DOK_KR = (sqlReader["NumerDokumentuOryginalnego"].ToString());
                            }
                            else
                            {
                                rps.Header.NR_DOK_KR = "";
                            }
                        }
                        else
                        {
                            rps.Header.NR_DOK_KR = (sqlReader["NumerDokumentuOryginalnego"].ToString());
                        }

                        // Documents that are not corrections get the fixed 1900-01-01 date instead
                        // of an original issue date.
                        if (sqlReader["DokumentKorekty"].ToString() == "1")
                        {
                            rps.Header.DATA_DOK_KR = Convert.ToDateTime(sqlReader["DataWystawieniaDokumentuOryginalnego"].ToString());
                        }
                        else
                        {
                            rps.Header.DATA_DOK_KR = Convert.ToDateTime("1900-01-01 00:00:00.000");
                        }

                        rps.Header.POLE_1 = sqlReader["KodPracownika"].ToString();
                        rps.Header.POLE_2 = sqlReader["ImieNazwiskoPracownika"].ToString();

                        il_Dok++;
                        // Every document's Sum block gets the same period taken from the export
                        // settings, tagged as based on the issue date.
                        rps.Sum.DATA_OD = _exportSettings.DateFrom;
                        rps.Sum.DATA_DO = _exportSettings.DateTo;
                        rps.Sum.RODZ_DATA = "DATA_WYST";

                        exportData.Add(rps);
                    }

                    // Updated for every row, not only for new headers, so the comparison is always
                    // against the row just before.
                    oldIdDok = newIdDok;

                    // int.Parse throws on an empty or non-integer flag, which aborts the whole
                    // mapping.
                    int stornoOrCorrection = int.Parse(sqlReader["CzyPozycjaKorekty"].ToString());

                    string signatureName = sqlReader["SygnaturaDokumentu"].ToString();

                    var rpsPoz = new RPS_POZ {
                        NR_POZ = int.Parse(sqlReader["IdPozycji"].ToString()),
                       NR_ZAM = sqlReader["NumerZamowieniaKlienta"].ToString(),
                       ID_ASO = sqlReader["IdArtykulu"].ToString(),
                       ID_JED= sqlReader["IdJednostki"].ToString(),
                       ILOSC = decimal.Parse(sqlReader["Ilosc"].ToString()),
                    };
                    // The producer resolver mode is switched on only when the optional CzyMapowany
                    // column exists and holds "1"; HasColumn lets queries without that column
                    // still work.
                    bool useResolver = HasColumn(sqlReader, "CzyMapowany")
                        && sqlReader["CzyMapowany"]?.ToString() == "1";

                    rpsPoz.ID_PROD = ProducerResolver.ResolveProducer(
                        sqlReader["Producent"].ToString(),
                        sqlReader["NazwaKategorii"].ToString(), false, useResolver);
                    rpsPoz.CENA_NETTO = decimal.Parse(sqlReader["CenaNettoPoRabacie"].ToString());
                    rpsPoz.CENA_NETTO_B = decimal.Parse(sqlReader["CenaNettoBezRabatu"].ToString());
                    rpsPoz.WART_NETTO = decimal.Parse(sqlReader["WartoscNettoPozycji"].ToString());
                    rpsPoz.WARTOSC_VAT = decimal.Parse(sqlReader["WartoscVATPozycji"].ToString());
                    rpsPoz.CENA_ZAKUPU = decimal.Parse(sqlReader["CenaZakupuNetto"].ToString());




                    // Only correction lines of FVk or PRk documents carry the original position
                    // number and the before-correction quantity, net value and VAT. Correction
                    // lines of other signatures keep NR_POZ from IdPozycji and leave these fields
                    // unset here.
                    if (stornoOrCorrection == 1)
                    {
                        if (signatureName == "FVk" || signatureName == "PRk")
                        {
                            rpsPoz.NR_POZ = int.Parse(sqlReader["IdPozycjiOryginalnej"].ToString());
                            rpsPoz.ILOSC_BYLO = decimal.Parse(sqlReader["IloscBylo"].ToString());
                            rpsPoz.WART_NETTO_BYLO = decimal.Parse(sqlReader["WartoscNettoPozycjiBylo"].ToString());
                            rpsPoz.WARTOSC_VAT_BYLO = decimal.Parse(sqlReader["WartoscVATPozycjiBylo"].ToString());
                        }
                    }

                    // The match uses the resolved producer, upper-cased with spaces removed,
                    // against the list from SprWyjatkuProducentow. For example, a producer "Abc
                    // def" becomes "ABCDEF" and matches a configured entry "abc def".
                    bool fitPriceException = false;
                    string idProducenta = rpsPoz.ID_PROD ?? string.Empty;
                    string normalizedIdProducenta = idProducenta.ToUpper().Replace(" ", "");
                    string[] sprWyjatkuProducentowTab = SprWyjatkuProducentow();
                    foreach (string nazwa in sprWyjatkuProducentowTab)
                    {
                        if (nazwa == normalizedIdProducenta)
                        {
                            fitPriceException = true;
                            break;
                        }
                    }

                    // Producers on the exception list use PriceRange2; all others use PriceRange.
                    // Both switches handle the same three modes, and any other mode value leaves
                    // the prices read from the row unchanged.
                    if (fitPriceException)
                    {
                        switch (Configuration.PriceRange2.ToString())
                        {
                            // Clears every money field, and the before-correction values on
                            // correction lines, while keeping the quantities.
                            case "Bez cen":
                                rpsPoz.CENA_NETTO = 0;
                                rpsPoz.WART_NETTO = 0;
                                rpsPoz.WARTOSC_VAT = 0;
                                rpsPoz.CENA_ZAKUPU = 0;
                                rpsPoz.CENA_NETTO_B = 0;
                                if (stornoOrCorrection == 1)
                                {
                                    rpsPoz.WART_NETTO_BYLO= 0;
                                    rpsPoz.WARTOSC_VAT_BYLO= 0;
                                }

                                break;
                            // Keeps only the purchase price; the sale price, value, VAT and the
                            // before-correction values are set to zero.
                            case "Ceny zakupu":
                                rpsPoz.CENA_NETTO = 0;
                                rpsPoz.WART_NETTO = 0;
                                rpsPoz.WARTOSC_VAT = 0;
                                rpsPoz.CENA_ZAKUPU = decimal.Parse(sqlReader["CenaZakupuNetto"].ToString());

                                rpsPoz.CENA_NETTO_B = 0;
                                if (stornoOrCorrection == 1)
                                {
                                    rpsPoz.WART_NETTO_BYLO= 0;
                                    rpsPoz.WARTOSC_VAT_BYLO = 0;
                                }

                                break;
                            // Reports the purchase price as the sale price, with value equal to
                            // quantity times purchase price: for example, 4 × 2.50 gives 10.00.
                            // VAT is kept as read from the row.
                            case "Ceny zakupu w cenie sprzedaży":
                                rpsPoz.CENA_NETTO = decimal.Parse(sqlReader["CenaZakupuNetto"].ToString());
                                rpsPoz.WART_NETTO = decimal.Parse(sqlReader["Ilosc"].ToString()) * decimal.Parse(sqlReader["CenaZakupuNetto"].ToString());
                                rpsPoz.WARTOSC_VAT = decimal.Parse(sqlReader["WartoscVATPozycji"].ToString());
                                rpsPoz.CENA_ZAKUPU = decimal.Parse(sqlReader["CenaZakupuNetto"].ToString());
                                rpsPoz.CENA_NETTO_B = 0;
                                if (stornoOrCorrection == 1)
                                {
                                    // Uses the purchase price already stored in CENA_NETTO. For
                                    // example, ILOSC_BYLO 5 at 2.50 gives 12.50; on correction
                                    // lines outside FVk and PRk, ILOSC_BYLO is not filled above.
                                    rpsPoz.WART_NETTO_BYLO= rpsPoz.CENA_NETTO * rpsPoz.ILOSC_BYLO ;
                                    rpsPoz.WARTOSC_VAT_BYLO= decimal.Parse(sqlReader["WartoscVATPozycjiBylo"].ToString());
                                }
                                break;
                        }
                    }
                    else
                    {
                        // Same modes and rules as the exception branch, applied under the general
                        // PriceRange setting.
                        switch (Configuration.PriceRange.ToString())
                        {
                            case "Bez cen":
                                rpsPoz.CENA_NETTO = 0;
                                rpsPoz.WART_NETTO = 0;
                                rpsPoz.WARTOSC_VAT = 0;
                                rpsPoz.CENA_ZAKUPU = 0;
                                rpsPoz.CENA_NETTO_B = 0;
                                if (stornoOrCorrection == 1)
                                {
                                    rpsPoz.WART_NETTO_BYLO= 0;
                                    rpsPoz.WARTOSC_VAT_BYLO= 0;
                                }
                                break;
                            case "Ceny zakupu":
                                rpsPoz.CENA_NETTO = 0;
                                rpsPoz.WART_NETTO = 0;
                                rpsPoz.CENA_ZAKUPU = decimal.Parse(sqlReader["CenaZakupuNetto"].ToString());
                                rpsPoz.WARTOSC_VAT = 0;
                                rpsPoz.CENA_NETTO_B = 0;
                                if (stornoOrCorrection == 1)
                                {
                                    rpsPoz.WART_NETTO_BYLO= 0;
                                    rpsPoz.WARTOSC_VAT_BYLO= 0;
                                }
                                break;
                            case "Ceny zakupu w cenie sprzedaży":
                                rpsPoz.CENA_NETTO = decimal.Parse(sqlReader["CenaZakupuNetto"].ToString());
                                rpsPoz.WART_NETTO = decimal.Parse(sqlReader["Ilosc"].ToString()) * decimal.Parse(sqlReader["CenaZakupuNetto"].ToString());
                                rpsPoz.WARTOSC_VAT = decimal.Parse(sqlReader["WartoscVATPozycji"].ToString());
                                rpsPoz.CENA_ZAKUPU = decimal.Parse(sqlReader["CenaZakupuNetto"].ToString());
                                rpsPoz.CENA_NETTO_B = 0;
                                if (stornoOrCorrection == 1)
                                {
                                    rpsPoz.WART_NETTO_BYLO = rpsPoz.CENA_NETTO * rpsPoz.ILOSC_BYLO;
                                    rpsPoz.WARTOSC_VAT_BYLO = decimal.Parse(sqlReader["WartoscVATPozycjiBylo"].ToString());
                                }
                                break;

                        }
                    }

                    rpsPoz.POLE_1 =sqlReader["KodPracownika"].ToString();
                    rpsPoz.POLE_2 = sqlReader["NazwaPromocji"].ToString();

                    il_Poz++;
       
                    // Adds the net quantity change: a correction line with Ilosc 3 and IloscBylo 5
                    // contributes −2.
                    il_Szt += rpsPoz.ILOSC - rpsPoz.ILOSC_BYLO;

                    rps.Items.Add(rpsPoz);

                }

                sqlReader.Close();

                // il_Dok counts opened headers, so a document whose rows are not adjacent is
                // counted more than once; il_Poz counts every row.
                JallelixLogger.Info(string.Format("Suma RPS: {0}-il.dok., {1}-il.poz., {2}-il.szt., {3}-il.szt.kat.,", il_Dok, il_Poz, il_Szt, il_SztKat));
                JallelixLogger.Trace("RPS - rows number: " + exportData.Count);

                // An existing "RPS" entry is kept, and this run's list is discarded.
                if (!exportedData.ContainsKey("RPS"))
                {
                    exportedData.Add("RPS", exportData);
                }
            }
        }
        #endregion

        #region ExportSettings
        public ExportSettingsType ExportSettings
        {
            set { _exportSettings = value; }
        } 

        #endregion ExportSettings

        /// <summary>
        /// Returns PLATNIK_VAT for a numeric client id. It returns 0 for non-numeric text and for
        /// any failure of the query or the parse.
        /// </summary>
        private decimal IdPlatnika(string ids)
        {
            long idKontrahenta;
            if (!long.TryParse(ids, out idKontrahenta))
            {
                return 0;
            }
            string sql = string.Format("select PLATNIK_VAT from KONTRAHENT where ID_KONTRAHENTA = {0}", idKontrahenta);
            decimal ret = 0;
            try {
               ret=decimal.Parse(SqlHelper.Instance.GetScalar(sql).ToString());
            }   catch (Exception) {
               ret=0;
            }
            return ret;
        }
        /// <summary>
        /// Normalizes the ExceptionManufacturer setting the same way positions are compared:
        /// upper-case, all spaces removed, split on commas, empty entries dropped. For example,
        /// "Abc def, ,Ghi" gives ABCDEF and GHI.
        /// </summary>
        public string[] SprWyjatkuProducentow()
        {
            string exManufacturer = Configuration.ExceptionManufacturer.ToUpper().Replace(" ", "");
            string[] strSeparators = new string[] { "," };
            return exManufacturer.Split(strSeparators, StringSplitOptions.RemoveEmptyEntries);
        }

        /// <summary>
        /// Checks the reader's column names without regard to case, so an optional column can be
        /// tested before it is indexed, which would otherwise throw.
        /// </summary>
        private static bool HasColumn(IDataRecord reader, string columnName)
        {
            for (int i = 0; i < reader.FieldCount; i++)
                if (string.Equals(reader.GetName(i), columnName,
                                  StringComparison.OrdinalIgnoreCase))
                    return true;
            return false;
        }
    }
}
