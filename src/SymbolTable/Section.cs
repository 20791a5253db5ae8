/*
 * Immutable symbol-table section holding a name, an address kept as the string it was given, and a
 * length, all fixed by the constructor and exposed read-only through ISection.
 */
using torneTec.Veos.Components.SimulationModuleManager.Utility;

namespace torneTec.Veos.Components.SimulationModuleManager.SymbolTable {
   internal class Section : ISection {

      #region Constructor

      public Section(string name, string address, uint length)
      {
         this.Name = name;
         this.Address = address;
         this.Length = length;
      }

      #endregion Constructor

      #region ISection Members

      public string Name {
         get;
         private set;
      }

      public string Address {
         get;
         private set;
      }

      public uint Length {
         get;
         private set;
      }

      #endregion ISection Members
   }
}
