/*
 * Checks the plug-in's on-disk storage in the fixture's temporary config folder. It covers the
 * default profile file and its five layers, round trips of a per-document package and of a
 * counter, and a missing or unreadable package loading as null.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using App.Layers;
using Xunit;

namespace Katzz.Tests
{
    [Collection("Katzz")]
    public class StorageTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so every test starts with no data folder.
        /// </summary>
        public StorageTests() => PluginFixture.ClearData();

        [Fact]
        public void DefaultProfileIsWrittenAndReadBackWithColoursAndWidths()
        {
            WireProfileStorage.EnsureDefaultProfile();

            Assert.True(File.Exists(Path.Combine(PluginFixture.DataFolder, "ElmeroProfiles.json")));
            var layers = WireProfileStorage.LoadProfile().Layers;
            // The order of the layers is checked as well as their names.
            Assert.Equal(new[] { "Default Wire", "Static Wire", "Upstrem Wire", "Volatile Wire", "Restricted Wire" }, layers.Select(l => l.Name));
            // Colours are compared as ARGB integers, so the alpha of 150 must survive the round
            // trip along with the red, green and blue.
            Assert.Equal(Color.FromArgb(150, 139, 0, 0).ToArgb(), layers[0].Color.ToArgb());
            Assert.Equal(Color.FromArgb(150, 255, 165, 0).ToArgb(), layers[3].Color.ToArgb());
            // The first layer is 7 wide and the other four are 3.
            Assert.Equal(new[] { 7, 3, 3, 3, 3 }, layers.Select(l => l.Width));
            Assert.Equal(5, layers.Select(l => l.Id).Distinct().Count());
        }

        [Fact]
        public void DocumentPackageKeepsEveryConnectionAndLayer()
        {
            var package = new DocumentWireProfile { DocumentID = Guid.NewGuid(), DocumentName = "Sample.gh" };
            for (int i = 0; i < 3; i++)
                package.Connections.Add(new WireRecord { SourceId = Guid.NewGuid(), TargetId = Guid.NewGuid(), LayerId = Guid.NewGuid() });

            WireProfileStorage.SaveDocumentPackage(package);
            var loaded = WireProfileStorage.LoadDocumentPackage(package.DocumentID);

            Assert.Equal(package.DocumentID, loaded.DocumentID);
            Assert.Equal("Sample.gh", loaded.DocumentName);
            // Connections are compared in order as tuples, so their order and all three ids must
            // survive.
            Assert.Equal(package.Connections.Select(c => (c.SourceId, c.TargetId, c.LayerId)), loaded.Connections.Select(c => (c.SourceId, c.TargetId, c.LayerId)));
        }

        [Fact]
        public void MissingOrDamagedPackageLoadsAsNull()
        {
            var id = Guid.NewGuid();
            // With no file written yet, loading gives null rather than throwing.
            Assert.Null(WireProfileStorage.LoadDocumentPackage(id));

            Directory.CreateDirectory(Path.Combine(PluginFixture.DataFolder, "Projects"));
            // The package file is named from the document id plus .ghbin under Projects; content
            // that cannot be read back must also give null.
            File.WriteAllText(Path.Combine(PluginFixture.DataFolder, "Projects", id + ".ghbin"), "not a package");
            Assert.Null(WireProfileStorage.LoadDocumentPackage(id));
        }

        [Fact]
        public void CounterRoundTripsAndIsNotStoredAsPlainText()
        {
            // With no counter file present, the counter loads as 0.
            Assert.Equal(0, WireProfileStorage.LoadCounter());

            WireProfileStorage.SaveCounter(1234);

            Assert.Equal(1234, WireProfileStorage.LoadCounter());
            // Checks only that the stored text differs from the decimal digits; no format is
            // asserted.
            Assert.NotEqual("1234", File.ReadAllText(Path.Combine(PluginFixture.DataFolder, "counter.ghbin")));
        }
    }
}
