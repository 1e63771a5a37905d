/*
 * Describes the SMK file layout: one header with the query id and stock date, and a list of rows.
 * Each row gives warehouse, goods category, source/target code, quantity and net value. The Field
 * attributes carry each column's maximum length, or precision and scale, and whether it is
 * required.
 */
using System;
using System.Collections.Generic;
using JALLELIX.Common.Types;

namespace JALLELIX.Connectors.Format_3_3_ASK_2_DW_FenvoVel.FileStruct
{
    public class SMK_POZ
    {
        [Field(Length = 50, Required = true)]
        public string ID_MAG;                          //Identyfikator magazynu

        [Field(Length = 50, Required = true)]
        public string ID_KAT_ASO;                      // Identyfikator kategorii aso

        [Field(Length = 50, Required = true)]
        public string ZRODLO_CEL;                      //"1"-Dystrybutor; "2"-Sklep                                         

        /// <summary>
        /// Quantity keeps four decimal places, while the net value below keeps only two.
        /// </summary>
        [Field(Prec = 19, Scale = 4, Required = true)]
        public decimal ILOSC;                          //Ilość towaru

        [Field(Prec = 19, Scale = 2, Required = true)]
        public decimal WART_NETTO;                     //Wartość towaru netto
    }

    public class SMK_NAG
    {
        [Field(Length = 50, Required = true)]
        public string ID_ASK;                          //Identyfikator zapytania

        [Field(Required = true)]
        public DateTime DATA_STANU;                    //Data stanu

    }

    public class SMK
    {
        public SMK_NAG Header = new SMK_NAG();
        public List<SMK_POZ> Items = new List<SMK_POZ>();
    }
}
