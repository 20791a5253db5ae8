using System.Collections.Generic;

namespace torneTec.Veos.Components.SimulationModuleManager
{
   /// <summary>
   /// A dictionary from names to T. Its indexer and Add are those of <see cref="SymbolTable.StringDictionary{T}"/>,
   /// which re-implements the dictionary: an unknown name throws, a duplicate name is dropped.
   /// </summary>
   public interface IStringDictionary<T> : IDictionary<string, T>
   {
   }

   /// <summary>
   /// All sections, symbols and symbol groups of a target application.
   /// </summary>
   public interface ISymbolTable
   {
      IStringDictionary<ISection> Sections { get; }

      IStringDictionary<ISymbol> Symbols { get; }

      IStringDictionary<ISymbolGroup> SymbolGroups { get; }

      /// <summary>Imports symbols from a file.</summary>
      void Import(string xmlFile);
   }

   /// <summary>A section of the target application.</summary>
   public interface ISection
   {
      string Name { get; }

      /// <summary>
      /// This is held as text, unlike ISymbol.Address, which is a uint.
      /// </summary>
      string Address { get; }

      uint Length { get; }
   }

   /// <summary>A symbol of the target application, its address relative to the target's memory.</summary>
   public interface ISymbol
   {
      string Name { get; }

      /// <summary>
      /// In SIL, ReadByteArray and WriteByteArray add TargetBaseAddress to such an address.
      /// </summary>
      uint Address { get; }

      string AddressKind { get; }
   }

   /// <summary>A group of symbols.</summary>
   public interface ISymbolGroup
   {
      string Name { get; }

      IStringDictionary<ISymbol> Symbols { get; }
   }
}
