/*
 * Named group of symbols held in a StringDictionary, so names duplicated within a group are
 * dropped and lookups of unknown names throw SymbolNotFoundException.
 */
using torneTec.Veos.Components.SimulationModuleManager.Utility;

namespace torneTec.Veos.Components.SimulationModuleManager.SymbolTable
{
   internal class SymbolGroup : ISymbolGroup
   {

      #region Constructor

      public SymbolGroup(string name)
      {
         this.Name = name;
         this.Symbols = new StringDictionary<ISymbol>();
      }

      #endregion Constructor

      #region ISymbolGroup Members

      public string Name
      {
         get;
         private set;
      }

      public IStringDictionary<ISymbol> Symbols
      {
         get;
         private set;
      }
      #endregion ISymbolGroup Members
   }
}
