using System;
using System.Collections.Generic;
using JALLELIX.Common.Types;

namespace JALLELIX.Connectors.Format_3_3_ASK_2_DW_FenvoVel.FileStruct
{
    public class RPS_NAG
    {
        [Field(Length = 3, Required = true)]
        public string ID_TYP;                          //Typ dokumentu RPS
        [Field(Length = 50, Required = true)]
        public string ID_MAG;                          //Identyfikator magazynu
        [Field(Length = 50, Required = true)]
        public string NR_DOKUMENTU;                    //Numer wewnętrzny dokumentu RPS (dok. Oryginał) wystawionego przez 'Sklep' dla konkretnego klienta
        [Field(Length = 3, Required = true)]
        public string ID_WALUTA;                       //Symbol dla waluty dokumentu
        [Field(Required = true)]
        public DateTime DATA_WYST;                     //Data wystawienia dokumentu
        [Field(Required = true)]
        public DateTime DATA_SPRZ;                     //Data sprzedaży
        [Field(Length = 50, Required = true)]
        public string ID_KLT;                          //Identyfikator kontrahenta, klucz obcy do tabeli klientów z pliku KLT
        [Field(Length = 50, Required = true)]
        public string NR_DOK_KR;                       //Numer dokumentu korygowanego lub nowy przy wystawianiu dokumentu pierwotnego
        [Field(Required = true)]
        public DateTime DATA_DOK_KR;                   //Data wystawienia dokumentu korygowanego lub data dokumentu pierwotnego zastępowanego
        [Field(Length = 3, Required = false)]
        public string ID_RODZ_SPRZ;                    //Symbol rodzaju sprzedaży, wskazuje rodzaj sprzedaży, np. stała cena itp. Na potrzeby systemu MAGAZYN ASKO może być wyliczany
        [Field(Length = 200, Required = false)]
        public string POLE_1;                          //Dodatkowe pola definiowane przez producenta. Aplikacja MAGAZYN ASKO nie wyświetla tych pól.
        [Field(Length = 200, Required = false)]
        public string POLE_2;
        [Field(Length = 200, Required = false)]
        public string POLE_3;
    }

    public class RPS_POZ
    {
        [Field(Required = true)]
        public int NR_POZ;                             //Numer wewnętrzny pozycji dokumentu RPS. W przypadku sprzedaży w wersji podstawowej jest to numer pozycji dokumentu RPS
        [Field(Length = 50, Required = true)]
        public string ID_ASO;                          //Jeżeli istnieje powiązanie z pliku ASO w MOBILN-ie
        [Field(Length = 50, Required = true)]
        public string ID_JED;                          //Symbol jednostki miary towaru z pliku ASO w MOBILN-ie
        [Field(Length = 50, Required = true)]
        public string ID_PROD;                         //Symbol producenta z pliku ASO w MOBILN-ie
        [Field(Prec = 19, Scale = 4, Required = true)]
        public decimal ILOSC;                          //Ilość kupionego towaru
        [Field(Prec = 19, Scale = 4, Required = true)]
        public decimal ILOSC_BYLO;                     //Ilość towaru w dokumencie korygowanym (dla sprzedaży korygującej), przy dokumencie pierwotnym Ilość = Ilość_było
        [Field(Prec = 19, Scale = 2, Required = true)]
        public decimal CENA_NETTO;                     //Cena sprzedaży netto (bez uwzględnienia wartości rabatu). Wprowadzone wartości z dokładnością do 2 miejsc po przecinku
        [Field(Prec = 19, Scale = 2, Required = true)]
        public decimal WART_NETTO;                     //Wartość sprzedaży netto. Suma wartości netto (pozycji dokumentu sprzedaży) x ilość pozycji.
        [Field(Prec = 19, Scale = 2, Required = true)]
        public decimal WART_NETTO_BYLO;                //Wartość netto towaru w dokumencie korygowanym (dla sprzedaży korygującej). Przy sprzedaży pierwotnej: Wartość_netto=Wartość_netto_było.
        [Field(Prec = 19, Scale = 2, Required = true)]
        public decimal WARTOSC_VAT;                    //Wartość towaruowa VAT
        [Field(Prec = 19, Scale = 2, Required = true)]
        public decimal WARTOSC_VAT_BYLO;               //Wartość VAT towaru w dokumencie korygowanym (dla sprzedaży korygujące). Przy sprzedaży pierwotnej: Wartość VAT = Wartość VAT_było
        [Field(Prec = 19, Scale = 2, Required = true)]
        public decimal CENA_ZAKUPU;                    //Cena zakupu za jednostkę netto
        [Field(Length = 50, Required = true)]
        public string NR_ZAM;                          //Identyfikator zamówienia, do którego realizacji przypisana jest dostawa, wymagane jest powiązanie z plikiem dostaw
        [Field(Prec = 19, Scale = 2, Required = true)]
        public decimal CENA_NETTO_B;                   //Cena zakupu za jednostkę netto
        [Field(Length = 50, Required = true)]
        public string NR_DOK_KLT;                      //Numer dokumentu klienta, w którym towar został sprzedany i wniesiony jako pozycja
        [Field(Required = true)]
        public DateTime DATA_DOK_KR;                   //Data wystawienia dokumentu klienta
        [Field(Length = 200, Required = false)]
        public string POLE_1;                          //Pola dodatkowe
        [Field(Length = 200, Required = false)]
        public string POLE_2;
        [Field(Length = 200, Required = false)]
        public string POLE_3;
    }

    public class RPS_SUM
    {
        [Field(Required = true)]
        public DateTime DATA_OD;                       //Data od
        [Field(Required = true)]
        public DateTime DATA_DO;                       //Data do
        [Field(Length = 10, Required = true)]
        public string RODZ_DATA;                       //Typ daty globali
    }

    public class RPS
    {
        public RPS_NAG Header = new RPS_NAG();
        public List<RPS_POZ> Items = new List<RPS_POZ>();
        public RPS_SUM Sum = new RPS_SUM();
    }

    public class KLT
    {
        [Field(Length = 50, Required = true)]
        public string ID_MAG;                          //Symbol magazynu
        [Field(Length = 50, Required = true)]
        public string ID_KLT;                          //Symbol klienta
        [Field(Length = 50, Required = true)]
        public string ID_PLT;                          //Symbol typu klienta
        [Field(Length = 100, Required = true)]
        public string NAZWA;                           //Nazwa klienta
        [Field(Length = 100, Required = true)]
        public string SKROT;                           //Skrócona nazwa klienta
        [Field(Length = 2, Required = true)]
        public string ID_KRAJ;                         //Kod kraju
        [Field(Length = 100, Required = true)]
        public string MIASTO;                          //Miasto
        [Field(Length = 10, Required = true)]
        public string KOD;                             //Kod pocztowy
        [Field(Length = 100, Required = true)]
        public string ULICA;                           //Ulica
        [Field(Length = 10, Required = true)]
        public string NR_LOK;                          //Numer lokalu
        [Field(Length = 15, Required = true)]
        public string NIP;                             //NIP
        [Field(Required = true)]
        public int ST_MOB;                             //Status mobilności: 0-aso nieruchome; 1-aso ruchome
    }
}
