using System.Collections.Generic;
using JALLELIX.Common.Types;

namespace JALLELIX.Connectors.Format_3_3_ASK_2_DW_FenvoVel.FileStruct
{
    public class PTZ_POZ
    {
        [Field(Required = true)]
        public int NR_POZ;                                   //Numer pozycji zamówienia
        [Field(Length = 50, Required = false)]
        public string ID_ASO;                                //Kod ASO
        [Field(Prec= 19, Scale=4, Required = true)]
        public decimal ILOSC_ZRE;                            //Zrealizowane ilości w dostawie
        [Field(Prec = 19, Scale = 2, Required = true)]
        public decimal ILOSC_ZAM;                            //Zamówione ilości
        [Field(Length = 50, Required = false)]
        public string ID_POW_POZ;                            //Status pozycji podstawowy (G - brak błędów)
        [Field(Length = 100, Required = false)]
        public string POW_POZ_OPIS;                          //Opis błędu
    }
    public class PTZ_NAG
    {
        [Field(Length = 50, Required = true)]
        public string ZRODLO_CEL;                            //"1" - Dystrybutor; "2" - Sklep
        [Field(Length = 50, Required = true)]
        public string ID_MAG;                                //Identyfikator magazynu
        [Field(Length = 50, Required = true)]
        public string NR_ZAM;                                //Symbol zamówienia
        [Field(Required = false)]
        public int ID_STATUS;                                //Status zamówienia, 0 (?) - Brak problemów, 1 (?) - Opóźnienie w realizacji, 2 (?) - Brak zgody na realizację
        [Field(Length = 100, Required = false)]
        public string STATUS_OPIS;                           //Opis błędu jeżeli taki wystąpił
    }

    public class PTZ
    {
        public PTZ_NAG Header = new PTZ_NAG();
        public List<PTZ_POZ> Items = new List<PTZ_POZ>();
   }

}
