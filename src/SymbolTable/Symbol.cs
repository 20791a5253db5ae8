/*
 * Immutable symbol-table entry pairing a symbol name with its numeric address and an address-kind
 * string, all set once by the constructor and exposed read-only through ISymbol.
 */
using torneTec.Veos.Components.SimulationModuleManager.Utility;

namespace torneTec.Veos.Components.SimulationModuleManager.SymbolTable
{
   internal class Symbol : ISymbol
   {

      #region Constructor

      public Symbol(string name, uint address, string addressKind)
      {
         this.Name = name;
         this.Address = address;
         this.AddressKind = addressKind;
      }

      #endregion Constructor

      #region ISymbol Members

      public string Name
      {
         get;
         private set;
      }

      public uint Address
      {
         get;
         private set;
      }

      public string AddressKind
      {
         get;
         private set;
      }

      #endregion ISymbol Members
   }
}
