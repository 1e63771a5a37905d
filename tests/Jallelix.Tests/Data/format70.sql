INSERT INTO FIRMA (IdFirmy, Nazwa) VALUES (1, 'Firma');
INSERT INTO MAGAZYN (IdMagazynu, IdFirmy, Symbol, Nazwa) VALUES (1, 1, 'MAG1', 'Magazyn główny');
INSERT INTO KATEGORIA (IdKategorii, Nazwa, Pole1) VALUES (1, 'Kawy', NULL), (2, 'Sieci', 'Sieć');
INSERT INTO ARTYKUL (IdArtykulu, IdKategorii, Nazwa, Indeks_katalogowy, KodKreskowy, Producent, SymbolWaluty, CenaNetto, CenaZakupuNetto, StawkaVAT, Jednostka, PrzelicznikWLitrach, Aktywny)
  VALUES (501, 1, 'Kawa', 'K-501', '5900000000017', 'ACME', 'PLN', 10, 7, 23, 'szt', 0.5, 1);
INSERT INTO ARTYKUL (IdArtykulu, IdKategorii, Nazwa, Indeks_handlowy, Producent, CenaNetto, CenaZakupuNetto, StawkaVAT, Jednostka, Aktywny)
  VALUES (502, 1, 'Herbata', 'H-502', 'OTHER', 5, 3, 23, 'szt', 1);
INSERT INTO STAN_MAGAZYNOWY (IdMagazynu, IdArtykulu, Stan) VALUES (1, 501, 4), (1, 502, 9);
INSERT INTO KONTRAHENT (ID_KONTRAHENTA, ID_FIRMY, ID_PLATNIKA, PLATNIK_VAT, NAZWA, NAZWA_PELNA, NIP, MIEJSCOWOSC, AKTYWNY)
  VALUES (1005, 1, 1005, 1, 'Sklep Jan', 'Sklep Jan Nowak', '123-456-32-18', 'Kraków', 1);
INSERT INTO KONTRAHENT (ID_KONTRAHENTA, ID_FIRMY, ID_KATEGORII, NAZWA) VALUES (1006, 1, 2, 'Sieć Ola'), (1, 1, 2, 'Detal');
INSERT INTO DOKUMENT_HANDLOWY (IdDokumentuHandlowego, IdMagazynu, IdKontrahenta, SygnaturaDokumentu, NumerDokumentu, Waluta, DataWystawienia, DataSprzedazy)
  VALUES (1, 1, 1005, 'FV', 'FV/1/2024', 'PLN', '2024-03-05', '2024-03-05');
INSERT INTO DOKUMENT_HANDLOWY (IdDokumentuHandlowego, IdMagazynu, IdKontrahenta, SygnaturaDokumentu, NumerDokumentu, Waluta, DataWystawienia, DataSprzedazy, IdDokumentuOryginalnego, IdDokumentuKorygowanego)
  VALUES (2, 1, 1005, 'FVk', 'FVk/1/2024', 'PLN', '2024-03-10', '2024-03-10', 1, 1);
INSERT INTO DOKUMENT_HANDLOWY (IdDokumentuHandlowego, IdMagazynu, IdKontrahenta, SygnaturaDokumentu, NumerDokumentu, Waluta, DataWystawienia, DataSprzedazy)
  VALUES (3, 1, 1005, 'FV', 'FV/9/2024', 'PLN', '2024-04-02', '2024-04-02');
INSERT INTO POZYCJA_DOKUMENTU (IdPozycji, IdDokumentuHandlowego, IdArtykulu, CzyPozycjaKorekty, Ilosc, IloscBylo, CenaNettoPoRabacie, WartoscNetto, WartoscVAT, WartoscNettoBylo, WartoscVATBylo, CenaZakupuNetto)
  VALUES (11, 1, 501, 0, 3, 0, 10, 30, 6.9, 0, 0, 7),
         (21, 2, 501, 1, 2, 3, 10, 20, 4.6, 30, 6.9, 7),
         (31, 3, 501, 0, 5, 0, 10, 50, 11.5, 0, 0, 7);
