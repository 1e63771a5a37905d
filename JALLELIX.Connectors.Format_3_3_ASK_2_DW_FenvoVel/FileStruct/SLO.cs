using JALLELIX.Common.Types;

namespace JALLELIX.Connectors.Format_3_3_ASK_2_DW_FenvoVel.FileStruct
{
    public class ASO
    {
        [Field(Length = 50, Required = true)]
        public string ID_MAG;                              //Identyfikator magazynu
        [Field(Length = 50, Required = true)]
        public string ID_ASO;                              //Identyfikator produktu
        [Field(Length =50, Required = true)]
        public string NR_FAB;                              //Identyfikator produktu by producent, wszelkie znaki dozwolone, maksymalnie 50 znaków
        [Field(Length = 30, Required = true)]
        public string EAN;                                 //Kod kreskowy EAN
        [Field(Length = 100, Required = true)]
        public string NAZWA;                               //Nazwa ASO
        [Field(Length = 100, Required = true)]
        public string SKROT;                               //Skrócona nazwa ASO

        [Field(Length = 3, Required = true)]
        public string ID_WALUTA;                           //Symbol dla waluty w której wykazana jest cena
        [Field(Prec = 19, Scale = 2, Required = true)]
        public decimal CENA_NETTO;                         //Cena sprzedaży netto
        [Field(Prec = 5, Scale = 2, Required = false)]
        public decimal VAT;                                //Stawka VAT

        [Field(Length = 50, Required = true)]
        public string ID_JED;                              //Symbol dla ID_JED z karty ASO z pliku ASK
        [Field(Length = 100, Required = true)]
        public string NAZWA_JED;                           //Opis jednostki

        [Field(Length = 50, Required = true)]
        public string ID_PROD;                             //Należy wpisać identyfikator produktu
        [Field(Length = 100, Required = true)]
        public string NAZWA_PROD;                          //Należy wpisać nazwę producenta

        [Field(Required = true)]
        public int ST_MOB;                                 //Status mobilności: 0-aso nieruchome; 1-aso ruchome

        [Field(Prec = 19, Scale = 2, Required = false, IsNonExported = true)]
        public decimal STAN_PP;                            //Stan pudełek pełnych [ST_MOB=?] nieeksportowane
        [Field(Length = 100, Required = false, IsNonExported = true)]
        public string ID_TYP;                              //Symbol typu ASO nieeksportowane

        [Field(Prec = 19, Scale = 6, Required = true)]
        public decimal PRZELICZNIK;                        //Wielkość opakowania
    }

    public class ASL
    {
        [Field(Length = 50, Required = true)]
        public string ID_MAG;                              //Identyfikator magazynu
        [Field(Length = 50, Required = true)]
        public string ID_ASO;                              //Identyfikator produktu/ASO
        [Field(Length = 50, Required = true)]
        public string ID_JED;                              //Identyfikator jednostki ASO
        [Field(Length = 30, Required = true)]
        public string EAN;                                 //Kod kreskowy EAN, max 30 znaków
        [Field(Prec = 19, Scale = 8, Required = true)]
        public decimal MNOZNIK;                            //Przelicznik do podstawowej jednostki ASO (zawsze PSZT)
    }
}
