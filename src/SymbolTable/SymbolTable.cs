/*
 * Loads a simulation platform's symbol table from an XML file into three name-keyed dictionaries:
 * sections, symbols and symbol groups. Import checks the root element, then makes two passes over
 * the root's children, first building Section entries from objects tagged "Sections", then
 * building groups and symbols from objects tagged "Symbols". Objects are recognized by attribute
 * position: attribute 0 carries the name or value kind and attribute 1 the object kind. Any
 * malformed value entry submits a trace message before throwing.
 */
namespace torneTec.Veos.Components.SimulationModuleManager.SymbolTable
{
	using torneTec.Veos.Common.Libraries.VeosCore;
	using torneTec.Veos.Common.Libraries.VeosTypes;
	using torneTec.Veos.Components.SimulationModuleManager.Exceptions;
	using torneTec.Veos.Components.SimulationModuleManager.Messages;
	using System;
	using System.IO;
	using System.Xml;

	/// <summary>Represents all sections and symbols of a SimulationPlatform.</summary>
	internal class SymbolTable : ISymbolTable
	{
		/// <summary>Initializes a new instance of the <see cref="SymbolTable"/> class.</summary>
		public SymbolTable()
		{
			// The dictionaries start empty and Import only adds to them, never clears them, so a
			// second import adds to the same dictionaries.
			this.Sections = new StringDictionary<ISection>();
			this.Symbols = new StringDictionary<ISymbol>();
			this.SymbolGroups = new StringDictionary<ISymbolGroup>();
		}

		/// <summary>Gets a collection of all sections in the symbol table.</summary>
		/// <value>All sections in the symbol table as <see cref="IStringDictionary&lt;ISection&gt;"/>.</value>
		public IStringDictionary<ISection> Sections { get; private set; }
		/// <summary>Gets a collection of all symbols in the symbol table.</summary>
		/// <value>All symbols in the symbol table as <see cref="IStringDictionary&lt;ISymbol&gt;"/>.</value>
		public IStringDictionary<ISymbol> Symbols { get; private set; }
		/// <summary>Gets a collection of all symbol groups in the symbol table.</summary>
		/// <value>All symbol groups in the symbol table as <see cref="IStringDictionary&lt;ISymbolGroup&gt;"/>.</value>
		public IStringDictionary<ISymbolGroup> SymbolGroups { get; private set; }

		/// <summary>Imports symbols from a file.</summary>
		/// <param name="xmlFile">The file to import symbols from as <see cref="string"/>.</param>
		/// <exception cref="System.ArgumentNullException">xmlFile was null.</exception>
		public void Import(string xmlFile)
		{
			if (!File.Exists(xmlFile))
			{
				SymbolTableFileNotFound message = new SymbolTableFileNotFound(xmlFile);
				OffSimMessageForwarder.Submit(message, OffSimMessageType.Trace);
				throw new FileNotFoundException("Symbol table file '" + xmlFile + "' not found!");
			}
			XmlDocument doc = new XmlDocument();
			// With no resolver, external DTDs or entities referenced by the file are not fetched
			// while loading.
			doc.XmlResolver = null;
			doc.Load(xmlFile);
			
			XmlNode root = doc.DocumentElement;

			// The root must be a ddObj element whose first two attributes both have the value
			// "Build"; otherwise a trace message is sent and the import fails before anything is
			// added.
			if (root == null || root.Name != "ddObj" || root.Attributes == null || root.Attributes[0].Value != "Build" || root.Attributes[1].Value != "Build")
			{
				SymbolTableFormatMismatch message = new SymbolTableFormatMismatch(xmlFile);
				OffSimMessageForwarder.Submit(message, OffSimMessageType.Trace);
				throw new SymbolTableImportFailedException("Symbol table root object mismatch");
			}

			#region Import Section
			foreach (XmlNode sections in root.ChildNodes)
			{
				if (sections.Attributes == null || sections.Attributes[0].Value != "Sections")
				{
					continue;
				}
				
				foreach (XmlNode section in sections.ChildNodes)
				{
					if (section.Attributes == null || section.Attributes[1].Value != "Section")
					{
						continue;
					}

					string name = section.Attributes[0].Value;
					// An Address child that is absent leaves the address as an empty string, and a
					// missing Length child leaves the length at 0.
					string address = String.Empty;
					uint length = 0;

					foreach (XmlNode value in section.ChildNodes)
					{
						// Each value child needs at least two attributes; children with an
						// unrecognized kind in attribute 0 pass the switch without effect.
						if (value.Attributes == null || value.Attributes.Count < 2)
						{
							SymbolTableFormatMismatch message = new SymbolTableFormatMismatch(xmlFile);
							OffSimMessageForwarder.Submit(message, OffSimMessageType.Trace);
							throw new SymbolTableImportFailedException("Symbol table section object mismatch");
						}

						switch (value.Attributes[0].Value)
						{
							case "Address":
								address = value.InnerText;
								break;
							case "Length":
								// Length is parsed as hexadecimal, so "1A" becomes 26.
								length = Convert.ToUInt32(value.InnerText, 16);
								break;
						}
					}

					Section newSection = new Section(name, address, length);
					this.Sections.Add(name, newSection);
				}
			}
			#endregion

			#region Import Symbols
			// This second pass walks the same root children again and considers only those whose
			// attribute 0 is "Symbols".
			foreach (XmlNode symbols in root.ChildNodes)
			{
				if (symbols.Attributes == null || symbols.Attributes[0].Value != "Symbols")
				{
					continue;
				}

				foreach (XmlNode symbolGroup in symbols.ChildNodes)
				{
					if (symbolGroup.Attributes == null || symbolGroup.Attributes[1].Value != "SymbolGroup")
					{
						continue;
					}

					string symbolGroupName = symbolGroup.Attributes[0].Value;

					SymbolGroup newSymbolGroup = new SymbolGroup(symbolGroupName);
					
					foreach (XmlNode symbol in symbolGroup.ChildNodes)
					{
						if (symbol.Attributes == null || symbol.Attributes[1].Value != "Symbol")
						{
							continue;
						}

						// A symbol without AddressKind or Address children keeps "Default" and 0.
						string addressKind = "Default";
						string name = symbol.Attributes[0].Value;
						uint address = 0;

						foreach (XmlNode value in symbol.ChildNodes)
						{
							if (value.Attributes == null || value.Attributes.Count < 2)
							{
								SymbolTableFormatMismatch message = new SymbolTableFormatMismatch(xmlFile);
								OffSimMessageForwarder.Submit(message, OffSimMessageType.Trace);
								throw new SymbolTableImportFailedException("Symbol table symbol object mismatch");
							}

							switch (value.Attributes[0].Value)
							{
								case "AddressKind":
									addressKind = value.InnerText;
									break;
								case "Address":
									// Address is parsed as hexadecimal, so "FF00" becomes 65280.
									address = Convert.ToUInt32(value.InnerText, 16);
									break;
							}
						}

						ISymbol newSymbol = new Symbol(name, address, addressKind);
						// Each symbol goes both into the flat table and into its group, so symbol
						// names share one key space across all groups.
						this.Symbols.Add(name, newSymbol);
						newSymbolGroup.Symbols.Add(name, newSymbol);
					}
					
					// The group is registered only after all its symbols are read, so an exception
					// midway leaves earlier symbols in Symbols but no entry for the group.
					this.SymbolGroups.Add(symbolGroupName, newSymbolGroup);
				}
			}
			#endregion

		}
	}
}
