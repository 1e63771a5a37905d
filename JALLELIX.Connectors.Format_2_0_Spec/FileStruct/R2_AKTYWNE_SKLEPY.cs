/*
 * Row type for the R2_AKTYWNE_SKLEPY export. GlobalReportScriptExecutor fills it from the
 * same-named columns of the result set that has DataOd, DataDo, Sklep and WartoscNettoOkres.
 * Missing or NULL columns become an empty string, 0, 0m or DateTime.MinValue. The Field attribute
 * records string lengths and decimal precision and scale.
 */
using System;
using JALLELIX.Common.Types;

namespace JALLELIX.Connectors.Format_2_0_Spec.FileStruct
{
    public class R2_AKTYWNE_SKLEPY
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
        [Field] public DateTime DataOd;
        [Field] public DateTime DataDo;
        [Field] public int LiczbaDni;
        [Field(Prec = 18, Scale = 2)] public decimal ProgMinimalnyNetto;
        [Field(Length = 500)] public string Sklep;
        [Field] public int LiczbaBaz;
        [Field(Length = 2000)] public string ListaBaz;
        [Field(Prec = 18, Scale = 2)] public decimal WartoscNettoOkres;
        [Field(Prec = 18, Scale = 4)] public decimal IloscOkres;
        /// <summary>
        /// Holds 1 or 0. The column value is converted to a Boolean and then to an integer, so any
        /// nonzero number gives 1.
        /// </summary>
        [Field] public int CzyAktywny;
    }
}
