using System;
using System.Collections.Generic;
using JALLELIX.Common.Types;

namespace JALLELIX.Connectors.Format_3_3_ASK_2_DW_FenvoVel.FileStruct
{
    public class MAG
    {
        [Field(Length = 30, Required = true)]
        public string ID_MAG;                              //Identyfikator magazynu
        [Field(Length = 30, Required = true)]
        public string ID_DYST;                             //Unikalny identyfikator dystrybutora
        [Field(Length = 50, Required = true)]
        public string KODOWANIE;                           //CP1250
        [Field(Length = 20, Required = true)]
        public string NIP;                                 //Numer identyfikacji podatkowej
        [Field(Length = 100, Required = true)]
        public string NAZWA;                               //Nazwa dystrybutora
        [Field(Length = 50, Required = true)]
        public string SKROT;                               //Skrócona nazwa
        [Field(Length = 50, Required = true)]
        public string MIASTO;                              //Miejscowość
        [Field(Length = 5, Required = true)]
        public string KOD;                                 //Kod pocztowy
        [Field(Length = 50, Required = true)]
        public string ULICA;                               //Ulica
        [Field(Length = 20, Required = true)]
        public string NR_LOK;                              //Numer lokalu
        [Field(Length = 20, Required = true)]
        public string TEL;                                 //Numer telefonu
        [Field(Length = 20, Required = false)]
        public string FAX;                                 //Numer faxu
        [Field(Length = 50, Required = false)]
        public string EMAIL;                               //E-mail
    }
    public class PRA
    {
        [Field(Length = 20, Required = true)]
        public string ID_PRAC;                             //ID przedstawiciela
        [Field(Length = 20, Required = true)]
        public string ID_MAG;                              //ID magazynu
        [Field(Length = 50, Required = true)]
        public string NAZWISKO;                            //Nazwisko
        [Field(Length = 50, Required = true)]
        public string IMIE;                                //Imię
        [Field(Length = 20, Required = false)]
        public string TEL;                                 //Telefon
        [Field(Length = 50, Required = false)]
        public string EMAIL;                               //E-mail
    }
    public class SLO
    {
        [Field(Length = 50, Required = true)]
        public string ID_MAG;                              //Identyfikator magazynu
        [Field(Length = 30, Required = true)]
        public string NAZWA_POLA;                          //Nazwa pola szczegółów asortymentu
        [Field(Length = 25, Required = true)]
        public string IDENTYFIKATOR;                       //Identyfikator pola
        [Field(Length = 50, Required = true)]
        public string NAZWA;                               //Nazwa pola
    }

    public class SMG
    {
        [Field(Length = 50, Required = true)]
        public string ID_MAG;                              //Identyfikator magazynu
        [Field(Length = 50, Required = true)]
        public string ID_ASO;                              //Identyfikator produktu
        [Field(Length = 100, Required = true)]
        public DateTime DATA_STANU;                        //Data i godzina
        [Field(Prec = 19, Scale = 4, Required = true)]
        public decimal STAN;                               //Stan ASO w danym magazynie wyrażony w podstawowej jednostce ASO (PSZT)
        [Field(Length = 50, Required = true)]
        public string ID_JED;                              //Symbol dla ID_JED z karty ASO z pliku ASK
        [Field(Length = 50, Required = true)]
        public string ID_PROD;                             //Należy wpisać identyfikator producenta
        [Field(Prec = 19, Scale = 2, Required = true)]
        public decimal WART_NETTO;                         //Wartość towaru
        [Field(Length = 3, Required = true)]
        public string ID_WALUTA;                           //Symbol dla waluty
    }

    public class ZAM
    {
        public ZAM_NAG Header = new ZAM_NAG();
        public List<ZAM_POZ> Items = new List<ZAM_POZ>();
    }

    public class ZAM_NAG
    {
        [Field(Length = 50, Required = true)]
        public string ZRODLO_CEL;                         //Symbol pochodzenia/przeznaczenia zamówienia
        [Field(Length = 50, Required = true)]
        public string ID_MAG;                             //Identyfikator magazynu
        [Field(Length = 50, Required = true)]
        public string NR_ZAM;                             //Symbol zamówienia
        [Field(Length = 50, Required = true)]
        public string ID_PRAC;                            //Identyfikator przedstawiciela handlowego
        [Field(Length = 100, Required = false)]
        public string NAZWISKO;                           //Nazwisko przedstawiciela handlowego
        [Field(Length = 100, Required = false)]
        public string IMIE;                               //Imię przedstawiciela handlowego
        [Field(Length = 50, Required = true)]
        public string ID_KLT;                             //Identyfikator klienta
        [Field(Length = 100, Required = false)]
        public string NAZWA;                              //Nazwa firmy
        [Field(Length = 100, Required = false)]
        public string MIASTO;                             //Miejscowość
        [Field(Length = 100, Required = false)]
        public string ULICA;                              //Ulica
        [Field(Length = 10, Required = false)]
        public string NR_LOK;                             //Nr domu/mieszkania
        [Field(Length = 30, Required = false)]
        public string NIP;                                //Nr NIP
        [Field(Length = 30, Required = true)]
        public string TYP_ZAM;                            //Symbol typu zamówienia
        public DateTime DATA_ZAM;                         //Data wystawienia zamówienia
        public DateTime DATA_DOST;                        //Data dostawy
        public decimal RABAT_ZAM;                         //Rabat dodatkowy
        [Field(Length = 500, Required = false)]
        public string UWAGI;                              //Uwagi
        public int WSK_PRM;                               //Wystąpienie premii
        public int ID_PRM_JALLELIX;                            //Identyfikator przyznanego konkursu
        [Field(Length = 100, Required = true)]
        public string NAZWA_PRM;                          //Nazwa przyznanego konkursu
    }

    public class ZAM_POZ
    {
        public int NR_POZ;          //Numer pozycji zamówienia
        public string ID_ASO;       //Identyfikator ASO
        public string EAN;          //EAN ASO
        public string NAZWA;        //Nazwa ASO
        public decimal ILOSC_SZT;   //Ilość sztuk ASO
        public decimal ILOSC;       //Ilość kg
        public string ID_JED;       //Identyfikator jednostki ASO
        public decimal RABAT;       //Rabat
    }

}
