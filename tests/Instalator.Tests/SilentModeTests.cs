/*
 * Checks the silent mode without a window. The command line is split into a command and product
 * names, and a chain step picks the named products and what they depend on from a catalogue on
 * disk. The third test writes a catalogue to the temp folder and a settings file beside the
 * program that points at it. It then reads what the step hands to a capturing successor. Test
 * classes in this assembly run one after another.
 */
using Instalator.Commons;
using Instalator.SilentMode;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Instalator.Tests
{
    /// <summary>
    /// The silent mode's own logic, which runs without WPF: reading the command line and choosing the
    /// named products, with what they need, from a local catalogue.
    /// </summary>
    public class SilentModeTests : IDisposable
    {
        /// <summary>
        /// Version 10 depends on version 30, so choosing it must bring 30 along, and its relative
        /// installer path shows where local paths are resolved. Version 11 is listed but never
        /// named.
        /// </summary>
        private const string Catalogue = @"<?xml version=""1.0"" encoding=""utf-8""?>
<InstallerConfiguration>
  <ClientVersion>1.0.0.0</ClientVersion>
  <Component>
    <Symbol>WAPROFAKTURKA</Symbol><OwnProduct>true</OwnProduct><DisplayOrder>1</DisplayOrder>
    <ComponentVersion>
      <Id>10</Id><VersionName>RALSAVEL Fakturka</VersionName><VersionNumber>8.90.2</VersionNumber>
      <Installation><LocalPath>fakturka.msi</LocalPath></Installation>
      <Depends><DependencyId>30</DependencyId></Depends>
    </ComponentVersion>
  </Component>
  <Component>
    <Symbol>WAPROKADRY</Symbol><OwnProduct>true</OwnProduct><DisplayOrder>2</DisplayOrder>
    <ComponentVersion><Id>11</Id><VersionName>RALSAVEL Kadry</VersionName><VersionNumber>9.10</VersionNumber><Installation /></ComponentVersion>
  </Component>
  <Component>
    <Symbol>RUNTIME</Symbol>
    <ComponentVersion><Id>30</Id><VersionName>Biblioteki uruchomieniowe</VersionName><VersionNumber>2.0</VersionNumber><Installation /></ComponentVersion>
  </Component>
</InstallerConfiguration>";

        private readonly string _catalogue = Path.Combine(Path.GetTempPath(), "Instalator.Tests.catalogue.xml");
        private readonly string _settings = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "InstalatorSettings.xml");

        /// <summary>
        /// xUnit disposes each test's instance, so both files are removed after every test.
        /// File.Delete does nothing when a file is absent, as after the parsing tests.
        /// </summary>
        public void Dispose()
        {
            File.Delete(_catalogue);
            File.Delete(_settings);
        }

        [Fact]
        public void CommandLineNamesTheCommandAndTheProducts()
        {
            var result = new Silent(@"C:\Instalator\Instalator.exe /session={0f8fad5b-d9cb-469f-a165-70867728950e} /DownloadAndInstall=Fakturka,,Kadry").ParsingResult;

            Assert.True(result.Success);
            Assert.Equal(Silent.CommandType.DownloadAndInstall, result.CommandType);
            // The empty name between the two commas is dropped, leaving two names in command-line
            // order.
            Assert.Equal(new[] { "Fakturka", "Kadry" }, result.ProgramNames);
        }

        [Theory]
        [InlineData(@"C:\Instalator\Instalator.exe /help")]
        [InlineData(@"C:\Instalator\Instalator.exe /install=,")]
        public void CommandLineWithoutProductsStartsNoSilentRun(string commandLine)
        {
            // Neither a command without a value nor a list holding only empty names gives a
            // successful parse.
            Assert.False(new Silent(commandLine).ParsingResult.Success);
        }

        [Fact]
        public void NamedProductsAreChosenWithWhatTheyNeed()
        {
            File.WriteAllText(_catalogue, Catalogue);
            new XElement("Settings", new XElement("LocalCatalogue", _catalogue)).Save(_settings);
            var next = new Capture();
            // The lower-case name still selects version 10. The step is started with null as its
            // input and reads the catalogue named in the settings.
            var select = new SelectItems(new List<string> { "fakturka" });
            select.SetSuccessor(next);

            select.ProcessRequest(null);

            Assert.Equal(new[] { 10, 30 }, next.Components.Select(p => p.ComponentVersion.Id));
            // The relative installer path comes back joined to the temp folder, where the
            // catalogue was written.
            Assert.Equal(Path.Combine(Path.GetTempPath(), "fakturka.msi"), next.Components[0].ComponentVersion.Installation.LocalPath);
        }

        /// <summary>
        /// Last link of the chain: keeps the list it is handed so the test can inspect it.
        /// </summary>
        private class Capture : ResponsiblityApprover
        {
            public List<ComponentVersionExtended> Components { get; private set; }

            public override void ProcessRequest(List<ComponentVersionExtended> components) => Components = components;
        }
    }
}
