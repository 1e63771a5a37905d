using System;
using System.Collections.Generic;
using JALLELIX.Common.Types;

namespace JALLELIX.Connectors.Format_3_3_ASK_2_DW_FenvoVel.FileStruct
{
    public class ASK_A
    {
        public ASK_NAG Header = new ASK_NAG();
        public List<ASK_POZ> Items = new List<ASK_POZ>();
    }

    public class ASK_NAG
    {
        [Field(Length = 50, Required = true)]
        public string ID_ASK;                               //Nazwa Zapytania
        public DateTime DATA_OD;                            //Data początku obowiązywania Zapytania
        public DateTime DATA_DO;                            //Data końca obowiązywania Zapytania
        [Field(Length = 50, Required = false)]
        public string PRODUCENT;                            //np. nazwa DB, nazwa = wartość w tabeli VERSION (kod dostawcy oprogramowania)
    }

    public class ASK_POZ
    {
        public string ID_MAG;                               //Symbol magazynu
        public string ID_ASO;                               //Kod towaru lub opis
        public string ID_KAT_ASO;                           //Nazwa grupy towarowej
        public string ZRODLO_CEL;                           //"1"-Dystrybutor; "2"-Sklep
        public string NAZWA;                                //Nazwa magazynu używana podczas importu danych. Maksymalnie 100 znaków.
        public string ID_ASK;                               //Nazwa Zapytania
    }
}
