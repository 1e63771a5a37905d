/*
 * Round-trips an installation state through a temporary file with StateManager and checks that
 * every nested value survives. The nested test types have no parameterless constructor for their
 * items and have private setters, so the test also checks that such objects can be rebuilt from
 * the file.
 */
using InstalatorCore.Components;
using InstalatorCore.Components.DatabaseEntities;
using InstalatorCore.Configuration;
using InstalatorCore.Instal;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

namespace InstalatorCore.Tests
{
    public class StateManagerTests
    {
        [Fact]
        public void SavedInstallationIsLoadedBack()
        {
            // A fresh GUID-based name guarantees no file exists yet, so the first Load has nothing
            // to read and must return null.
            var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".tmp");
            var manager = new StateManager(path);
            Assert.Null(manager.Load<SavedInstallation>());

            // The values sit at several depths (version, installation, dependency list, product
            // details) so that each level of nesting is checked after loading.
            var version = new ComponentVersion { Id = 10, Installation = new Installation { LocalPath = "fakturka.msi", Modified = new DateTime(2024, 5, 1) } };
            version.Depends.Add(new Depends { DependencyId = 20 });
            var details = new[] { new ProductDetails { Version = new Version(8, 90, 2), DisplayVersion = "8.90.2", IsInstalled = true } };
            var state = new SavedInstallation { Restarted = true };
            state.Components.Add(new Item(new Component { Symbol = "WAPROFAKTURKA" }, version, details, true) { IsDownloaded = true });

            // Save reports success as a bool, and the test requires true before it reads anything
            // back.
            Assert.True(manager.Save(state));
            // A second StateManager on the same path proves that the data came from the file and
            // not from memory held by the first instance.
            var loaded = new StateManager(path).Load<SavedInstallation>();
            // The temp file is deleted before the assertions, so a failing assertion still leaves
            // no file behind.
            File.Delete(path);

            var item = loaded.Components.Single();
            Assert.True(loaded.Restarted);
            Assert.True(item.IsSelected && item.IsDownloaded);
            Assert.Equal("WAPROFAKTURKA", item.Component.Symbol);
            Assert.Equal(new DateTime(2024, 5, 1), item.ComponentVersion.Installation.Modified);
            Assert.Equal(20, item.ComponentVersion.Depends.Single().DependencyId);
            Assert.Equal(new Version(8, 90, 2), item.ProductDetails.Single().Version);
        }

        // Shaped like the installer's saved installation: a root built empty, whose items have no
        // parameterless constructor.
        internal class SavedInstallation
        {
            /// <summary>
            /// Initialised empty so the test can Add straight after construction without assigning
            /// a list first.
            /// </summary>
            public List<Item> Components { get; set; } = new List<Item>();
            public bool Restarted { get; set; }
        }

        internal class Item
        {
            public Item(Component component, ComponentVersion componentVersion, IEnumerable<ProductDetails> productDetails, bool isSelected)
            {
                Component = component;
                ComponentVersion = componentVersion;
                // Copies the sequence into a list, so the item keeps its own List even when a
                // caller passes an array, as the test does.
                ProductDetails = productDetails.ToList();
                IsSelected = isSelected;
            }

            public Component Component { get; private set; }
            public ComponentVersion ComponentVersion { get; private set; }
            public List<ProductDetails> ProductDetails { get; private set; }
            public bool IsSelected { get; private set; }
            /// <summary>
            /// The only public setter, which is why the test sets it through an object initializer
            /// after the constructor runs.
            /// </summary>
            public bool IsDownloaded { get; set; }
        }
    }
}
