/*
 * Imports a symbol XML file copied beside the test assembly and checks the resulting sections,
 * symbols and groups, along with how lookups and imports fail. Each test builds its own table and
 * shares no state.
 */
namespace torneTec.Veos.Components.SimulationModuleManager.Tests
{
    #region Using Directives

    using System;
    using System.IO;
    using torneTec.Veos.Components.SimulationModuleManager.Exceptions;
    using Xunit;

    #endregion

    /// <summary>
    /// Tests of reading a symbol table.
    /// </summary>
    public class SymbolTableTests
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so this path is resolved per test from the
        /// output directory. The Data folder must therefore be copied there.
        /// </summary>
        private readonly string dataFile = Path.Combine(AppContext.BaseDirectory, "Data", "symbols.xml");

        [Fact]
        public void ImportReadsSectionsSymbolsAndGroups()
        {
            ISymbolTable table = new SymbolTable.SymbolTable();
            table.Import(this.dataFile);

            // Section addresses stay strings, while section lengths and symbol addresses are
            // compared as unsigned numbers.
            Assert.Equal("0x4000", table.Sections[".data"].Address);
            Assert.Equal(0x20u, table.Sections[".data"].Length);
            Assert.Equal(0x4008u, table.Symbols["counter"].Address);
            Assert.Equal("Default", table.Symbols["counter"].AddressKind);
            Assert.Equal("Code", table.Symbols["step"].AddressKind);
            // The group keys are compared in order, so the table must enumerate its groups as
            // Variables, then Functions.
            Assert.Equal(new[] { "Variables", "Functions" }, table.SymbolGroups.Keys);
            // Assert.Same requires the group to hold the very symbol object the table holds.
            Assert.Same(table.Symbols["step"], table.SymbolGroups["Functions"].Symbols["step"]);
        }

        [Fact]
        public void DuplicateNameIsDroppedAndUnknownNameThrows()
        {
            ISymbolTable table = new SymbolTable.SymbolTable();
            table.Import(this.dataFile);

            // A name that appears twice in the file is expected in neither the table nor its
            // group.
            Assert.False(table.Symbols.ContainsKey("twice"));
            Assert.False(table.SymbolGroups["Variables"].Symbols.ContainsKey("twice"));
            // Adding an existing key is expected not to throw but to remove that entry. After
            // that, the indexer throws SymbolNotFoundException.
            table.Symbols.Add("counter", table.Symbols["step"]);
            Assert.False(table.Symbols.ContainsKey("counter"));
            Assert.Throws<SymbolNotFoundException>(() => table.Symbols["counter"]);
        }

        [Fact]
        public void ImportRejectsMissingFileWrongRootAndWrongEntry()
        {
            Assert.Throws<FileNotFoundException>(() => new SymbolTable.SymbolTable().Import(this.dataFile + ".missing"));

            string file = Path.GetTempFileName();
            try
            {
                // A root whose kind is not Build must fail the import.
                File.WriteAllText(file, "<ddObj name=\"Build\" kind=\"Target\" />");
                Assert.Throws<SymbolTableImportFailedException>(() => new SymbolTable.SymbolTable().Import(file));

                // The root is valid here, but the section holds only an unnamed property, which
                // must also fail.
                File.WriteAllText(file, "<ddObj name=\"Build\" kind=\"Build\"><ddObj name=\"Sections\"><ddObj name=\".bss\" kind=\"Section\"><ddProperty>0</ddProperty></ddObj></ddObj></ddObj>");
                Assert.Throws<SymbolTableImportFailedException>(() => new SymbolTable.SymbolTable().Import(file));
            }
            finally
            {
                // Deleting in finally removes the temporary file even when an assertion throws.
                File.Delete(file);
            }
        }
    }
}
