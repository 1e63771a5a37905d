/*
 * Builds PTZ export documents from a database query. Rows are read in order and grouped into one
 * document per run of equal IdZamowienia values: the run's first row supplies the header, and
 * every row adds one item. The resulting list is stored under the "PTZ" key of the shared export
 * dictionary. The settings set through ExportSettings are passed to SqlQueryGenerator together
 * with the kind "PTZ".
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using JALLELIX.Common.Helpers;
using JALLELIX.Common.JallelixConf;
using JALLELIX.Common.Interfaces;
using JALLELIX.Common.Types;
using JALLELIX.Connectors.Format_3_3_ASK_2_DW_FenvoVel.FileStruct;

namespace JALLELIX.Connectors.Format_3_3_ASK_2_DW_FenvoVel.FieldMappers
{
    public class MapperPTZ : IFieldMapper
    {
        private ExportSettingsType _exportSettings;

        public void MapJallelixFields(ref Dictionary<string, List<object>> exportedData)
        {
            // ildok counts documents and ilpoz counts items; both feed only the summary log line.
            int ildok = 0, ilpoz = 0;

            var newPtz = new List<object>();

            var queryGenerator = new SqlQueryGenerator(_exportSettings, "PTZ");

            var sqlText = queryGenerator.Generate();

            using (var conn = new SqlConnection(Configuration.ConnectionString))
            {
                var cmd = new SqlCommand(sqlText, conn);
                cmd.CommandTimeout = Configuration.ServerTimeout;
                conn.Open();
                var reader = cmd.ExecuteReader();

                JallelixLogger.Trace("PTZ - has rows: " + reader.HasRows);

                string oldIdZamowienia = string.Empty;
                var dok = new PTZ();

                while (reader.Read())
                {
                    var idZamowienia = reader["IdZamowienia"].ToString();

                    // Grouping relies on the query returning rows sorted by order id. Ids A, A, B
                    // give two documents with two and one items, whereas A, B, A would give three
                    // documents.
                    if (oldIdZamowienia != idZamowienia)
                    {
                        //Zmieniło się id dokumentu
                        dok = new PTZ();
                        dok.Header = new PTZ_NAG();
                        dok.Items = new List<PTZ_POZ>();

                        //Uzupełnij nagłówek
                        dok.Header.ZRODLO_CEL = "1"; //1 - Dystrybutor; 2 - sklep
                        // Header values come from the first row of each run; later rows of the
                        // same order only add items.
                        dok.Header.ID_MAG = reader["IdMagazynu"].ToString();
                        dok.Header.NR_ZAM = reader["NumerZamowienia"].ToString();
                        dok.Header.ID_STATUS = 0;
                        dok.Header.STATUS_OPIS = "";

                        ildok++;
                        newPtz.Add(dok);
                    }
                    
                    oldIdZamowienia = idZamowienia;

                    //Uzupełnij pozycje
                    var pozycja = new PTZ_POZ();

                    // An empty or non-numeric position id makes int.Parse throw, which stops the
                    // whole mapping.
                    pozycja.NR_POZ = int.Parse(reader["IdPozycjiZamowienia"].ToString());

                    ilpoz++;
                    dok.Items.Add(pozycja);
                }
                reader.Close();
                JallelixLogger.Info(string.Format("Suma PTZ: {0}-il.dok., {1}-il.poz.", ildok, ilpoz));
            }

            JallelixLogger.Trace("PTZ - rows number: " + newPtz.Count);
            // If a PTZ entry already exists it is kept, and the newly built list is discarded.
            if (!exportedData.ContainsKey("PTZ"))
            {
                exportedData.Add("PTZ", newPtz);
            }
        }

        public ExportSettingsType ExportSettings
        {
            set { _exportSettings = value; }
        }
    }
}
