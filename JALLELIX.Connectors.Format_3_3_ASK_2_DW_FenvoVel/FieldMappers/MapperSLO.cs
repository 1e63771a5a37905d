/*
 * Builds the dictionary (SLO) entries in a fixed order: payment forms first, then producers, then
 * units, all collected into the shared _dataSLO list. Producers come either from their own query
 * or, when AllProducentsExport is off, from the ID_PROD values of the already mapped "ASO" list
 * plus the configured default manufacturer. Unlike the other mappers, this one appends to an
 * existing "SLO" entry instead of leaving it untouched.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using JALLELIX.Common.JallelixConf;
using JALLELIX.Common.Interfaces;
using JALLELIX.Common.Types;
using JALLELIX.Common.Helpers;

namespace JALLELIX.Connectors.Format_3_3_ASK_2_DW_FenvoVel.FieldMappers
{
    public class MapperSLO : IFieldMapper
    {
        /// <summary>
        /// Reset at the start of each MapJallelixFields call and filled by the private Map_
        /// methods, which must run only after that reset.
        /// </summary>
        List<Object> _dataSLO;
        ExportSettingsType _exportSettings;

        public void MapJallelixFields(ref Dictionary<String, List<Object>> exportedData)
        {
            _dataSLO = new List<object>();
            Map_ID_FOR_PLT();
            if (Configuration.AllProducentsExport)
            {
                Map_ID_PROD();
            }
            if (!Configuration.AllProducentsExport)
            {
                // This path reads exportedData["ASO"] directly, so ASO must already be mapped, or
                // a KeyNotFoundException is thrown.
                Map_ID_PROD(ref exportedData);
                // The default manufacturer is added here without a Contains check. If it was also
                // an ASO producer, an equal entry may appear twice, depending on how SLO defines
                // equality.
                FileStruct.SLO slo_X = new FileStruct.SLO
                {
                    ID_MAG = Configuration.StoreSymbol,
                    NAZWA_POLA = "ID_PROD",
                    IDENTYFIKATOR = Configuration.DefaultManufacturer,
                    NAZWA = Configuration.DefaultManufacturer
                };
                _dataSLO.Add(slo_X);
            }
            Map_ID_JED();

            JallelixLogger.Trace("SLO - rows number: " + _dataSLO.Count.ToString());

            if (!exportedData.ContainsKey("SLO"))
            {
                exportedData.Add("SLO", _dataSLO);
            }
            else
            {
                // Appending means that running the mapper twice on the same dictionary adds the
                // entries again.
                exportedData["SLO"].AddRange(_dataSLO);
            }
        }

        private void Map_ID_JED()
        {
            String query = new SqlQueryGenerator("SLO_ID_JED").Generate();

            using (SqlConnection conn = new SqlConnection(Configuration.ConnectionString))
            {
                SqlCommand command = new SqlCommand(query, conn);
                conn.Open();

                using (SqlDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        FileStruct.SLO slo_X = new FileStruct.SLO
                        {
                            ID_MAG = Configuration.StoreSymbol,
                            NAZWA_POLA = "ID_JED",
                            IDENTYFIKATOR = reader["IdJednostki"].ToString(),
                            NAZWA = reader["Skrot"].ToString()
                        };
                        // Deduplication through List.Contains relies on FileStruct.SLO's equality.
                        // The check only covers entries already in _dataSLO, not entries in an
                        // existing "SLO" list.
                        if (!_dataSLO.Contains(slo_X))
                        {
                            _dataSLO.Add(slo_X);
                        }
                    }
                }
            }
        }

        private void Map_ID_JED_A(ref Dictionary<String, List<Object>> exportedData)
        {
            foreach (Object _asoObj in exportedData["ASO"])
            {
                FileStruct.ASO _aso = _asoObj as FileStruct.ASO;

                FileStruct.SLO slo_X = new FileStruct.SLO
                {
                    ID_MAG = _aso.ID_MAG,
                    NAZWA_POLA = "ID_JED",
                    IDENTYFIKATOR = _aso.ID_JED,
                    NAZWA = _aso.SKROT
                };
                if (!_dataSLO.Contains(slo_X))
                {
                    _dataSLO.Add(slo_X);
                }
            }
        }

        private void Map_ID_PROD(ref Dictionary<String, List<Object>> exportedData)
        {
            if (!Configuration.AllProducentsExport)
            {
                // Each item is cast with "as". A non-ASO object yields null, and reading its
                // fields then throws a NullReferenceException.
                foreach (Object _asoObj in exportedData["ASO"])
                {
                    FileStruct.ASO _aso = _asoObj as FileStruct.ASO;

                    FileStruct.SLO slo_X = new FileStruct.SLO
                    {
                        ID_MAG = _aso.ID_MAG,
                        NAZWA_POLA = "ID_PROD",
                        IDENTYFIKATOR = _aso.ID_PROD,
                        NAZWA = _aso.ID_PROD
                    };
                    // One entry is made per distinct store and producer pair, with the producer
                    // string used as both identifier and name.
                    if (!_dataSLO.Contains(slo_X))
                    {
                        _dataSLO.Add(slo_X);
                    }
                }
            }
        }

        private void Map_ID_PROD()
        {
            String query = new SqlQueryGenerator("SLO_ID_PROD").Generate();

            using (SqlConnection conn = new SqlConnection(Configuration.ConnectionString))
            {
                SqlCommand command = new SqlCommand(query, conn);
                conn.Open();

                using (SqlDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {

                        FileStruct.SLO slo_X = new FileStruct.SLO
                        {
                            ID_MAG = Configuration.StoreSymbol,
                            NAZWA_POLA = "ID_PROD",
                            IDENTYFIKATOR = reader["IdentyfikatorProd"].ToString(),
                            NAZWA = reader["NazwaProd"].ToString()
                        };
                        if (!_dataSLO.Contains(slo_X))
                        {
                            _dataSLO.Add(slo_X);
                        }
                    }
                }
                // The default manufacturer is always offered after the query rows, and it is
                // skipped only if an equal entry was already read.
                FileStruct.SLO slo = new FileStruct.SLO
                {
                    ID_MAG = Configuration.StoreSymbol,
                    NAZWA_POLA = "ID_PROD",
                    IDENTYFIKATOR = Configuration.DefaultManufacturer,
                    NAZWA = Configuration.DefaultManufacturer
                };
                if (!_dataSLO.Contains(slo))
                {
                    _dataSLO.Add(slo);
                }

            }
        }

        private void Map_ID_FOR_PLT()
        {
            String query = new SqlQueryGenerator("SLO_ID_FOR_PLT").Generate();

            using (SqlConnection conn = new SqlConnection(Configuration.ConnectionString))
            {
                SqlCommand command = new SqlCommand(query, conn);
                conn.Open();

                using (SqlDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        FileStruct.SLO slo = new FileStruct.SLO
                        {
                            ID_MAG = Configuration.StoreSymbol,
                            NAZWA_POLA = "ID_FOR_PLT",
                            IDENTYFIKATOR = reader["NazwaFormy"].ToString(),
                            NAZWA = reader["NazwaFormy"].ToString()
                        };
                        if (!_dataSLO.Contains(slo))
                        {
                            _dataSLO.Add(slo);
                        }
                    }
                }

                // A payment form with identifier and name "0" is added after the query rows,
                // unless an equal entry already exists.
                FileStruct.SLO defaultFormaPla = new FileStruct.SLO
                {
                    ID_MAG = Configuration.StoreSymbol,
                    NAZWA_POLA = "ID_FOR_PLT",
                    IDENTYFIKATOR = "0",
                    NAZWA = "0"
                };
                if (!_dataSLO.Contains(defaultFormaPla))
                {
                    _dataSLO.Add(defaultFormaPla);
                }
            }
        }
        #region IFieldMapper Members

        public ExportSettingsType ExportSettings
        {
            set { _exportSettings = value; }
        }

        #endregion
    }
}
