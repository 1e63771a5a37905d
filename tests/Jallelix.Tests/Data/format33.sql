INSERT INTO FIRMA (IdFirmy, Nazwa) VALUES (1, 'Firma');
INSERT INTO MAGAZYN (IdMagazynu, IdFirmy, Symbol, Nazwa) VALUES (1, 1, 'MAG1', 'Magazyn główny');
INSERT INTO KATEGORIA (IdKategorii, Nazwa) VALUES (1, 'Kawy'), (2, 'Herbaty'), (3, 'Napoje');
INSERT INTO ARTYKUL (IdArtykulu, IdKategorii, Nazwa, Indeks_katalogowy, Indeks_handlowy, KodKreskowy, Producent, SymbolWaluty, CenaNetto, CenaZakupuNetto, StawkaVAT, Jednostka, PrzelicznikJednostkiProducenta, Zablokowany)
  VALUES (501, 1, 'Kawa', NULL, NULL, '5900000000017', 'Acme', 'PLN', 10, 7, 23, 'szt', 6, 0),
         (502, 1, 'Kawa zielona', NULL, NULL, '123', 'Bio Farm', 'PLN', 8, 5, 5, 'kg', NULL, 0),
         (503, 2, 'Herbata', 'H-1', NULL, NULL, 'Acme', 'PLN', 4, 2, 23, 'szt', NULL, 0),
         (504, 3, 'Cola', NULL, 'C-1', NULL, 'Cola Co', NULL, 3, 2, 23, 'szt', NULL, 0);
INSERT INTO STAN_MAGAZYNOWY (IdMagazynu, IdArtykulu, Stan) VALUES (1, 501, 4), (1, 502, 2), (1, 503, 9), (1, 504, 5);
INSERT INTO KONTRAHENT (ID_KONTRAHENTA, ID_FIRMY, ID_PLATNIKA, PLATNIK_VAT, NAZWA, NAZWA_PELNA, NIP, MIEJSCOWOSC, KOD_POCZTOWY)
  VALUES (1005, 1, 1006, 1, 'Sklep Jan', 'Sklep Jan Nowak', '123-456-32-18', 'Kraków', '30-001'),
         (1006, 1, 1006, 1, 'Hurtownia', NULL, '987-654-32-10', 'Kraków', '30-002'),
         (1007, 1, 1007, 1, 'Bez zakupów', NULL, '111-111-11-11', 'Tarnów', '33-100');
INSERT INTO PRACOWNIK (IdPracownika, Imie, Nazwisko) VALUES (12, 'Jan', 'Kowalski');
INSERT INTO DOKUMENT_HANDLOWY (IdDokumentuHandlowego, IdMagazynu, IdKontrahenta, SygnaturaDokumentu, NumerDokumentu, Waluta, DataWystawienia, DataSprzedazy, IdDokumentuOryginalnego, IdDokumentuKorygowanego, IdPracownika)
  VALUES (1, 1, 1005, 'FV', 'FV/1/2024', 'PLN', '2024-03-05', '2024-03-04', NULL, NULL, 12),
         (2, 1, 1005, 'FVk', 'FVk/1/2024', 'PLN', '2024-03-10', '2024-03-10', 1, 1, NULL),
         (3, 1, 1007, 'FV', 'FV/9/2024', 'PLN', '2024-04-02', '2024-04-02', NULL, NULL, NULL);
INSERT INTO POZYCJA_DOKUMENTU (IdPozycji, IdDokumentuHandlowego, IdArtykulu, IdPozycjiOryginalnej, CzyPozycjaKorekty, Ilosc, IloscBylo, CenaNettoPoRabacie, CenaNettoBezRabatu, WartoscNetto, WartoscVAT, WartoscNettoBylo, WartoscVATBylo, CenaZakupuNetto, NazwaPromocji)
  VALUES (11, 1, 501, NULL, 0, 3, 0, 10, 12, 30, 6.9, 0, 0, 7, 'Wiosna'),
         (12, 1, 502, NULL, 0, 1, 0, 8, 8, 8, 0.4, 0, 0, 5, NULL),
         (13, 1, 503, NULL, 0, 2, 0, 4, 4, 8, 1.84, 0, 0, 2, NULL),
         (21, 2, 501, 11, 1, 2, 3, 10, 12, 20, 4.6, 30, 6.9, 7, NULL),
         (31, 3, 501, NULL, 0, 5, 0, 10, 12, 50, 11.5, 0, 0, 7, NULL);
