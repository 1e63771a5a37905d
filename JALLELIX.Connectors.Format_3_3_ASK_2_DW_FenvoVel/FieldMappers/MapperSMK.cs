/*
 * Reads the "SMK" query and turns each row into an SMK record with a header (ASK detail id and
 * stock date) and exactly one SMK_POZ position holding store, category id, source or target,
 * quantity and net value. No grouping, merge or price resolution is applied: values are copied
 * from the row. Running totals are logged, and the list is stored under "SMK" unless that key
 * already exists. ExportSettings must be set before mapping, since the query is generated from it.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using JALLELIX.Common;
using JALLELIX.Common.JallelixConf;
using JALLELIX.Common.Helpers;
using JALLELIX.Common.Interfaces;
using JALLELIX.Common.Types;
using JALLELIX.Connectors.Format_3_3_ASK_2_DW_FenvoVel.FileStruct;

namespace JALLELIX.Connectors.Format_3_3_ASK_2_DW_FenvoVel.FieldMappers
{
    public class MapperSMK : IFieldMapper
    {
        private ExportSettingsType _exportSettings;
        #region IFieldMapper Members

        /// <summary>
        /// Translates the ProductFieldIdent label into an aliased SQL column; unlisted labels pass
        /// through unchanged.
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

                    default: return Configuration.ProductFieldIdent;
                }
            }
        }

        public void MapJallelixFields(ref Dictionary<string, List<object>> exportedData)
        {
            // With one record and one position per row, il_Dok and il_Poz both equal the number of
            // rows read.
            int il_Dok = 0, il_Poz = 0;
            decimal il_Szt = 0, il_Wart = 0;

            var exportData = new List<object>();

            string sqlQuery = new SqlQueryGenerator(_exportSettings,"SMK").Generate();

            using (var sqlConn = new SqlConnection(Configuration.ConnectionString))
            {
                var sqlCmd = new SqlCommand(sqlQuery, sqlConn) { CommandTimeout = Configuration.ServerTimeout };

                sqlConn.Open();
                var sqlReader = sqlCmd.ExecuteReader();
                JallelixLogger.Trace("SMK - has rows: " + sqlReader.HasRows.ToString());

                SMK smk = new SMK();

                while (sqlReader.Read())
                {
                        // A fresh record is created for every row, so rows for the same ASK detail
                        // stay separate records.
                        smk = new SMK();
                        smk.Header = new SMK_NAG();
                        smk.Items = new List<SMK_POZ>();

                        smk.Header.ID_ASK = sqlReader["IdAskDetail"].ToString();
                        smk.Header.DATA_STANU = Convert.ToDateTime(sqlReader["DataStanu"].ToString());

                        exportData.Add(smk);

                        SMK_POZ smkPoz = new SMK_POZ();
                        if (!Configuration.AllStoreExport)
                        {
                            smkPoz.ID_MAG = StoreSymbolResolver.ResolveExportStoreSymbol(sqlReader["SymbolMagazynu"].ToString());

                        }
                        else
                        {
                            smkPoz.ID_MAG = StoreSymbolResolver.ResolveExportStoreSymbol(sqlReader["SymbolMagazynu"].ToString());
                        }

                        smkPoz.ID_KAT_ASO = sqlReader["IdKatAso"].ToString();
                        smkPoz.ZRODLO_CEL = sqlReader["ZrodloCel"].ToString();
                        // decimal.Parse follows the current culture; an empty or NULL Ilosc or
                        // WartoscNetto throws and aborts the mapping before anything is stored.
                        smkPoz.ILOSC = decimal.Parse(sqlReader["Ilosc"].ToString());
                        // Taken directly from the query, unlike RPK, where the value passes
                        // through the price resolver.
                        smkPoz.WART_NETTO = decimal.Parse(sqlReader["WartoscNetto"].ToString());

         
                        il_Dok++;
       

                        il_Poz++;
                        il_Szt += smkPoz.ILOSC;
                        il_Wart += smkPoz.WART_NETTO;
                        smk.Items.Add(smkPoz);
                 

                }

                sqlReader.Close();

                // The totals cover every row read, and il_Wart sums the WartoscNetto values as
                // read.
                JallelixLogger.Info(string.Format("Suma SMK: {0}-il.dok., {1}-il.poz., {2}-il.szt., {3}-wart.poz.", il_Dok, il_Poz, il_Szt, il_Wart));

                JallelixLogger.Trace("SMK - rows number: " + exportData.Count);

                // When "SMK" is already present, the earlier list stays and this run's data is
                // dropped.
                if (!exportedData.ContainsKey("SMK"))
                {
                    exportedData.Add("SMK", exportData);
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

    }
}
