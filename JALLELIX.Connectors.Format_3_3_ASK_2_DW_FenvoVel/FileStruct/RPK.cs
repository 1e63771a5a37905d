using System;
using System.Collections.Generic;
using JALLELIX.Common.Types;

namespace JALLELIX.Connectors.Format_3_3_ASK_2_DW_FenvoVel.FileStruct
{
    public class RPK_POZ
    {
        [Field(Length = 50, Required = true)]
        public string ID_MAG;                          // Identyfikator magazynu
                                   
        [Field(Length = 50, Required = true)]
        public string ID_KLT;                          // Identyfikator klienta

        [Field(Length = 50, Required = true)]
        public string ID_KAT_ASO;                      // Identyfikator kategorii aso

        [Field(Length = 3, Required = true)]
        public string ID_TYP;                          // Identyfikator typu aso: 
                                                       //   "ASO" - ASO podstawowe
                                                       //   "ASE" - ASO dodatkowe
                                                       //   "ASB" - ASO informacyjne
        [Field(Length = 50, Required = true)]
        public string ZRODLO_CEL;                      //"1"-Dystrybutor; "2"-Sklep                                         
        [Field(Required = true)]
        public DateTime DATA_DOK;                      //Data wystawienia dokumentu

        [Field(Length = 3, Required = true)]
        public string ID_WALUTA;                       //Waluta
        
        [Field(Prec = 19, Scale = 4,  Required = true)]
        public decimal ILOSC;                          //Ilość towaru+promocji

        [Field(Prec = 19, Scale = 2,  Required = true)]
        public decimal WART_NETTO;                     //Wartość towaru netto
    }

    public class RPK_NAG
    {   
        [Field(Length = 50, Required = true)]
        public string ID_ASK;                          // Identyfikator zapytania

        [Field(Required = true)]
        public DateTime DATA_OD;                       // Data początku okresu sprzedaży globalnej

        [Field(Required = true)]
        public DateTime DATA_DO;                       // Data końca okresu sprzedaży globalnej
    }

    public class RPK
    {
        public  RPK_NAG Header  = new RPK_NAG();
        public  List<RPK_POZ> Items = new List<RPK_POZ>();
    }
}
