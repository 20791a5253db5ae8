/*
 * Dictionary keyed by symbol name that reports lookups of missing names as SymbolNotFoundException
 * and drops names that occur more than once. These members hide rather than override the base
 * ones, so calls made through a plain Dictionary reference get the base behaviour.
 */
using System;
using System.Collections.Generic;
using torneTec.Veos.Common.Libraries.VeosCore;
using torneTec.Veos.Common.Libraries.VeosTypes;
using torneTec.Veos.Components.SimulationModuleManager.Exceptions;
using torneTec.Veos.Components.SimulationModuleManager.Messages;
using System.Collections;

namespace torneTec.Veos.Components.SimulationModuleManager.SymbolTable
{
   public class StringDictionary<T> : Dictionary<string, T>, IStringDictionary<T>
   {
      #region Members

      IList<string> ignoreList;

      #endregion Members

      #region Constructors

      public StringDictionary()
      {
         this.ignoreList = new List<string>();
      }

      #endregion Constructors

      #region Methods

      public new T this[string index]
      {
         get
         {
            try
            {
               return base[index];
            }
            catch
            {
               OffSimMessageForwarder.Submit(new SymbolNameNotFound(index), OffSimMessageType.Trace);

               throw new SymbolNotFoundException(string.Format("Key \"{0}\" not found in symbol table dictionary.", index));
            }
         }
         set
         {
            base[index] = value;
         }
      }

      /// <summary>
      /// On a duplicate, the stored entry is removed and the key is put on the ignore list, so
      /// every later Add of it is skipped; e.g. Add("a",1), Add("a",2), Add("a",3) leaves no "a".
      /// The indexer setter bypasses this list.
      /// </summary>
      public new void Add(string key, T value)
      {
         if (this.ContainsKey(key))
         {
            this.ignoreList.Add(key);
            this.Remove(key);

            OffSimMessageForwarder.Submit(new DuplicateSymbolName(key), OffSimMessageType.Trace);
         }
         if (!ignoreList.Contains(key))
         {
            base.Add(key, value);
         }
      }

      #endregion Methods
   }
}
