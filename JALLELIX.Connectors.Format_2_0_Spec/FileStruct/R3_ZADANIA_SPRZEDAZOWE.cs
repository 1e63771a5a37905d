/*
 * Row type for the R3_ZADANIA_SPRZEDAZOWE export. GlobalReportScriptExecutor fills it from the
 * result set that has IdZadania and NazwaZadania plus IloscOpakowan or IloscOpakowanRazem. Missing
 * or NULL columns become an empty string, 0, 0m or DateTime.MinValue, and the Field attribute
 * records string lengths and decimal precision and scale.
 */
using System;
using JALLELIX.Common.Types;

namespace JALLELIX.Connectors.Format_2_0_Spec.FileStruct
{
    public class R3_ZADANIA_SPRZEDAZOWE
    {
        [Field(Length = 20)] public string WYNIK;
        [Field(Length = 128)] public string ConfigDbName;
        [Field] public int ConfigId;
        [Field] public int ConfigReportId;
        [Field(Length = 50)] public string ReportCode;
        [Field(Length = 100)] public string Kod;
        [Field(Length = 200)] public string Opis;
        [Field(Length = 128)] public string DatabaseName;
        [Field(Length = 20)] public string BazaTyp;
        [Field] public int SuffixNum;
        [Field(Length = 20)] public string Nip;
        [Field(Length = 200)] public string CompanyName;
        [Field(Length = 100)] public string FormatCode;
        [Field(Length = 30)] public string ProducerScopeType;
        [Field(Length = 100)] public string ProducerScopeCode;
        [Field(Length = 200)] public string ProducerScopeName;
        [Field] public int IdZadania;
        [Field(Length = 200)] public string NazwaZadania;
        [Field] public DateTime DataSprzedazy;
        [Field(Length = 500)] public string Sklep;
        [Field] public int LiczbaBaz;
        [Field(Length = 2000)] public string ListaBaz;
        [Field] public int LiczbaSklepowSpelniajacychWarunek;
        /// <summary>
        /// The result set may carry only one of IloscOpakowan and IloscOpakowanRazem; the one that
        /// is absent is 0 here.
        /// </summary>
        [Field(Prec = 18, Scale = 4)] public decimal IloscOpakowan;
        [Field(Prec = 18, Scale = 4)] public decimal IloscOpakowanRazem;
        [Field(Prec = 18, Scale = 4)] public decimal MinimalnaLiczbaOpakowan;
        [Field] public int CzyZrealizowano;
    }
}
