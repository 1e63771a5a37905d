/*
 * Declares plain data shapes for two kinds of documents: a header-plus-rows structure in the Ask
 * namespace, and standard and mobile order structures in the Orders namespace. Every member is a
 * public field with no behaviour, matching the public-instance-field reflection used by the
 * serializer and deserializer.
 */
using System;
using System.Collections.Generic;

namespace JALLELIX.Common.Types.Ask
{
    public class AskType
    {
        /// <summary>
        /// Both holders create their header and an empty list at construction, so callers can fill
        /// them without null checks.
        /// </summary>
        public NaglowekType Naglowek = new NaglowekType();
        public List<PozycjaType> Pozycje = new List<PozycjaType>();
    }

    public class NaglowekType
    {
        public string IdAsk;
        public DateTime Data_Od;
        public DateTime Data_Do;
        public string Producent;
    }

    public class PozycjaType
    {
        public string Id_Ask;
        public string SymbolMagazynu;
        public string Id_Aso;
        public string Id_Kat_Aso;
        public string Zrodlo_Cel;
        public string Nazwa;
    }
}

namespace JALLELIX.Common.Types.Orders
{
    /// <summary>
    /// OdNetto and Netto are the same value, 0, so parsing either name yields the same member.
    /// </summary>
    public enum ObliczanieType { OdNetto = 0, Netto = OdNetto }

    /// <summary>
    /// Magazyn and Standardowe both equal 0 and compare as equal.
    /// </summary>
    public enum TypZamowieniaType { Magazyn = 0, Standardowe = Magazyn }

    public class ZamowienieType
    {
        public NaglowekType Naglowek = new NaglowekType();
        public List<PozycjaType> Pozycje = new List<PozycjaType>();
    }

    public class NaglowekType
    {
        public long IdKontrahenta;
        public ObliczanieType ObliczanieOd;
        public TypZamowieniaType TypZamowienia;
        public DateTime Data;
        public DateTime DataRealizacji;
        public string Numer;
        public string NumerKlienta;
        public string InformacjeDodatkowe;
        public long IdPracownika;
        public string Uwagi;
    }

    public class PozycjaType
    {
        public long IdArtykulu;
        public string NazwaArtykulu;
        public string IdJednostki;
        /// <summary>
        /// Ilosc is a decimal, so fractional quantities survive import unchanged.
        /// </summary>
        public decimal Ilosc;
    }

    public class ZamowienieTypeMobile
    {
        /// <summary>
        /// The mobile order repeats the header-and-rows pattern with its own field set, and its
        /// header and list are also created eagerly.
        /// </summary>
        public NaglowekTypeMobile NaglowekMobile = new NaglowekTypeMobile();
        public List<PozycjaTypeMobile> PozycjeMobile = new List<PozycjaTypeMobile>();
    }

    public class NaglowekTypeMobile
    {
        public int WarId;
        public DateTime DateMod;
        public int DelInd;
        public string DocumentId;
        public string Number;
        public DateTime IssueDate;
        public decimal WorthNet;
        public decimal WorthGross;
        public string Remarks;
        public string UserId;
        public long CustomerId;
    }

    public class PozycjaTypeMobile
    {
        public int WarId;
        public DateTime DateMod;
        public int DelInd;
        public string DocumentId;
        public string Number;
        public string ProductUniqueId;
        public int Ordinal;
        public decimal Quantity;
        public string UnitId;
    }
}
