/*
 * Loads the connector plug-in chosen by version and runs its exports and imports against the ERP
 * database of the current settings. Export lets each export kind's field mapper fill one shared
 * dictionary and then writes one file per kind to the export folder. The imports read ZAM* or ASK*
 * files from the import folder, map their lines through the plug-in's mapper and insert a header
 * row and its line rows. Each handled file is then moved out of the way. Plug-in types are found
 * by interface and created with their parameterless constructors.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using JALLELIX.Common;
using JALLELIX.Common.Helpers;
using JALLELIX.Common.Interfaces;
using JALLELIX.Common.Serialization;
using JALLELIX.Common.Types;
using JALLELIX.Common.Types.Ask;
using JALLELIX.Common.Types.Orders;

namespace JALLELIX.Connector
{
    /// <summary>Runs the connector plug-in (a JALLELIX.Connectors.*.dll beside the program) whose Version is the given one:
    /// exports the ERP data to files and imports order (ZAM*) and ASK (ASK*) files into the ERP database.</summary>
    public class JallelixConnectorService
    {
        private readonly IJallelixConnector _connector;

        /// <summary>
        /// Handed to every field mapper before it runs, so settings put here before Export reach
        /// all of them.
        /// </summary>
        public ExportSettingsType ExportSettings { get; } = new ExportSettingsType();

        public JallelixConnectorService(string connectorVersion)
        {
            // LINQ is lazy, so assemblies are loaded and connectors created only until the first
            // one whose Version matches. If no version matches, all of them have been tried.
            _connector = Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory, "JALLELIX.Connectors.*.dll")
                .SelectMany(file => Assembly.LoadFrom(file).GetTypes())
                .Where(type => typeof(IJallelixConnector).IsAssignableFrom(type) && !type.IsAbstract)
                .Select(type => (IJallelixConnector)Activator.CreateInstance(type))
                .FirstOrDefault(connector => connector.Version == connectorVersion);
            if (_connector == null)
                throw new ArgumentException("Nie znaleziono connectora w wersji '" + connectorVersion + "'.", nameof(connectorVersion));
        }

        private static string Folder(string folder)
        {
            // A rooted folder setting is used as it stands, because Path.Combine drops the base in
            // that case. The directory is created when missing.
            var path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, folder);
            Directory.CreateDirectory(path);
            return path;
        }

        private T CreatePluginType<T>(string name = null)
        {
            // Only the chosen connector's assembly is searched. With a name the full type name
            // must match; without one, the first type that implements T is used.
            var type = _connector.GetType().Assembly.GetTypes().FirstOrDefault(t =>
                typeof(T).IsAssignableFrom(t) && !t.IsAbstract && (name == null || t.FullName == name));
            if (type == null)
                throw new InvalidOperationException("Connector '" + _connector.Version + "' nie ma " + (name ?? typeof(T).Name) + ".");
            return (T)Activator.CreateInstance(type);
        }

        public void Export()
        {
            var exportedData = new Dictionary<string, List<object>>();
            // First pass: every mapper fills the shared dictionary before any file is written. For
            // connector namespace N and kind K the mapper type must be N.FieldMappers.MapperK.
            foreach (var kind in _connector.Features.ExportFeatures.ExportFileKinds)
            {
                var mapper = CreatePluginType<IFieldMapper>(_connector.GetType().Namespace + ".FieldMappers.Mapper" + kind);
                mapper.ExportSettings = ExportSettings;
                mapper.MapJallelixFields(ref exportedData);
            }

            var folder = Folder(JallelixConf.Configuration.ExportFolder);
            // One stamp for the whole run, so all files of a run share the same suffix.
            var stamp = DateTime.Now.ToString("yyyyMMdd_HHmmss");
            // A kind that no mapper added to the dictionary gives no file.
            foreach (var kind in _connector.Features.ExportFeatures.ExportFileKinds.Where(exportedData.ContainsKey))
            {
                var records = exportedData[kind];
                // A single record that the serializer recognizes as a message is written as XML,
                // and anything else as text, one file each, in UTF-8 without a byte order mark.
                var isMessage = records.Count == 1 && JallelixSerializer.IsMessage(records[0]);
                var path = Path.Combine(folder, kind + "_" + stamp + (isMessage ? ".xml" : ".txt"));
                File.WriteAllText(path, isMessage ? JallelixSerializer.ToXml(records[0]) : JallelixSerializer.ToText(records), new UTF8Encoding(false));
                JallelixLogger.Info("Eksport " + kind + ": " + path);
            }
        }

        public void ImportOrders()
        {
            // Orders are imported only when the plug-in declares it; ASK import has no such
            // switch.
            if (!_connector.Features.ImportFeatures.IsImportOrderService)
                return;
            var mapper = CreatePluginType<IOrderMapper>();
            Import("ZAM*", lines => StoreOrder(mapper.MapOrderFields(lines)));
        }

        public void ImportASKs()
        {
            var mapper = CreatePluginType<IAskMapper>();
            Import("ASK*", lines => StoreAsk(mapper.MapAskFields(lines)));
        }

        /// <summary>Imports each matching file of the import folder and moves it aside: to Zaimportowane, or to Bledne when it fails.</summary>
        private static void Import(string pattern, Action<List<object>> store)
        {
            var folder = Folder(JallelixConf.Configuration.ImportFolder);
            // Files are taken in name order. GetFiles searches only the top folder, so files
            // already moved into the subfolders are not picked up again.
            foreach (var file in Directory.GetFiles(folder, pattern).OrderBy(f => f))
            {
                var target = "Zaimportowane";
                try
                {
                    // Each line reaches the mapper as one object, and any exception from mapping
                    // or storing marks the file as failed without stopping the remaining files.
                    store(File.ReadAllLines(file, Encoding.UTF8).Cast<object>().ToList());
                    JallelixLogger.Info("Zaimportowano plik " + file);
                }
                catch (Exception ex)
                {
                    target = "Bledne";
                    JallelixLogger.Error("Błąd importu pliku " + file, ex);
                }
                var moved = Path.Combine(Folder(Path.Combine(folder, target)), Path.GetFileName(file));
                // A file of the same name already in the target folder is deleted first, because
                // File.Move fails when the destination exists.
                File.Delete(moved);
                File.Move(file, moved);
            }
        }

        private static void StoreOrder(ZamowienieType order)
        {
            var header = order.Naglowek;
            Store(
                "INSERT INTO ZAMOWIENIE (IdKontrahenta, ObliczanieOd, TypZamowienia, Data, DataRealizacji, Numer, NumerKlienta, InformacjeDodatkowe, IdPracownika, Uwagi) " +
                "VALUES (@IdKontrahenta, @ObliczanieOd, @TypZamowienia, @Data, @DataRealizacji, @Numer, @NumerKlienta, @InformacjeDodatkowe, @IdPracownika, @Uwagi)",
                new object[] { header.IdKontrahenta, (int)header.ObliczanieOd, (int)header.TypZamowienia, header.Data, header.DataRealizacji,
                    header.Numer, header.NumerKlienta, header.InformacjeDodatkowe, header.IdPracownika, header.Uwagi },
                "INSERT INTO POZYCJA_ZAMOWIENIA (IdZamowienia, IdArtykulu, NazwaArtykulu, IdJednostki, Ilosc) " +
                "VALUES (@Id, @IdArtykulu, @NazwaArtykulu, @IdJednostki, @Ilosc)",
                order.Pozycje.Select(p => new object[] { p.IdArtykulu, p.NazwaArtykulu, p.IdJednostki, p.Ilosc }));
        }

        private static void StoreAsk(AskType ask)
        {
            var header = ask.Naglowek;
            Store(
                "INSERT INTO JALLELIX_ASK_Header (IdAsk, Data_Od, Data_Do, Producent, RecordCreateDate) VALUES (@IdAsk, @Data_Od, @Data_Do, @Producent, @RecordCreateDate)",
                new object[] { header.IdAsk, header.Data_Od.ToString("yyyy-MM-dd"), header.Data_Do.ToString("yyyy-MM-dd"), header.Producent, DateTime.Now },
                "INSERT INTO JALLELIX_ASK_Detail (IdAskHeader, Id_Ask, SymbolMagazynu, Id_Aso, Id_Kat_Aso, Zrodlo_Cel, Nazwa) " +
                "VALUES (@Id, @Id_Ask, @SymbolMagazynu, @Id_Aso, @Id_Kat_Aso, @Zrodlo_Cel, @Nazwa)",
                ask.Pozycje.Select(p => new object[] { p.Id_Ask, p.SymbolMagazynu, p.Id_Aso, p.Id_Kat_Aso, p.Zrodlo_Cel, p.Nazwa }));
        }

        /// <summary>Inserts a header and its lines; each line gets the header's new id as @Id.</summary>
        private static void Store(string headerSql, object[] headerValues, string lineSql, IEnumerable<object[]> lines)
        {
            using (var connection = new SqlConnection(JallelixConf.Configuration.ConnectionString))
            {
                connection.Open();
                // SCOPE_IDENTITY runs in the same batch as the insert, so it returns the id
                // created by that header insert. Each line then gets it as its first value, for
                // @Id.
                var id = Convert.ToInt64(Command(connection, headerSql + "; SELECT SCOPE_IDENTITY();", headerValues).ExecuteScalar());
                foreach (var line in lines)
                    Command(connection, lineSql, new object[] { id }.Concat(line).ToArray()).ExecuteNonQuery();
            }
        }

        private static SqlCommand Command(SqlConnection connection, string sql, object[] values)
        {
            var command = new SqlCommand(sql, connection) { CommandTimeout = JallelixConf.Configuration.ServerTimeout };
            // Parameter names are taken in order of first appearance, duplicates once, and matched
            // to values by position. values must therefore hold at least one entry per distinct
            // name, in that order.
            var names = System.Text.RegularExpressions.Regex.Matches(sql, @"@\w+").Cast<System.Text.RegularExpressions.Match>()
                .Select(m => m.Value).Distinct().ToList();
            for (int i = 0; i < names.Count; i++)
                command.Parameters.AddWithValue(names[i], values[i] == null || values[i].Equals(DateTime.MinValue) ? DBNull.Value : values[i]);
            return command;
        }
    }
}
