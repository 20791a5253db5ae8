/*
 * Starts the SimulationModuleManager component, takes its ISimulationModuleManager port and builds
 * a TsmConfiguration that names the board and gives each base type its host alignment. It creates
 * a simulation module from the target binary and symbol table, hands it to Run, and disposes it
 * when Run returns. Run looks up symbols by name, reads and writes target memory, calls target
 * functions while collecting message callbacks, and resolves element addresses inside a record and
 * a record array. A manager exception or a missing file prints its message and gives exit code 1;
 * the component is shut down in every case.
 */
namespace torneTec.Veos.Components.SimulationModuleManager.Example
{
    #region Using Directives

    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using torneTec.Veos.Common.Libraries.VeosCore;
    using torneTec.Veos.Common.Libraries.VeosTypes;
    using torneTec.Veos.Components.SimulationModuleManager.Exceptions;

    #endregion

    /// <summary>
    /// Starts the SimulationModuleManager component as the VEOS host does and uses a simulation module on a target.
    /// Arguments: [BOARD [TARGET [SYMBOLTABLE]]], by default "hostpc" and the vpu.so and vpu.xml built beside the program.
    /// </summary>
    public static class Program
    {
        #region Fields

        /// <summary>The alignments of the base types on the host PC.</summary>
        private static readonly Dictionary<BaseType, Alignment> Alignments = new Dictionary<BaseType, Alignment>
        {
            { BaseType.Bool, Alignment.Align1 },
            { BaseType.Char, Alignment.Align1 },
            { BaseType.UChar, Alignment.Align1 },
            { BaseType.Int16, Alignment.Align2 },
            { BaseType.UInt16, Alignment.Align2 },
            { BaseType.Int, Alignment.Align4 },
            { BaseType.UInt, Alignment.Align4 },
            { BaseType.Float, Alignment.Align4 },
            { BaseType.Double, Alignment.Align8 },
        };

        #endregion

        #region Public Methods

        public static int Main(string[] args)
        {
            string board = args.Length > 0 ? args[0] : "hostpc";
            // GetFullPath resolves a relative argument against the current directory, while the
            // defaults are built from the program's own directory.
            string target = Path.GetFullPath(args.Length > 1 ? args[1] : Path.Combine(AppContext.BaseDirectory, "vpu.so"));
            string symbolTable = Path.GetFullPath(args.Length > 2 ? args[2] : Path.Combine(AppContext.BaseDirectory, "vpu.xml"));

            SimulationModuleManagerComponent component = new SimulationModuleManagerComponent();
            // The port is requested only after Initialize has run on the component.
            component.Initialize();
            ISimulationModuleManager manager = component.GetPort<ISimulationModuleManager>();

            TsmConfiguration configuration = new TsmConfiguration { TargetBoard = board };
            // Each host alignment becomes a TargetBaseType keyed by its base type, so Double, for
            // example, is registered with Align8.
            foreach (KeyValuePair<BaseType, Alignment> alignment in Alignments)
            {
                configuration.TargetBaseTypes.Add(alignment.Key, new TargetBaseType { Type = alignment.Key, Alignment = alignment.Value });
            }

            try
            {
                // The using block disposes the module before the finally block shuts the component
                // down.
                using (ISimulationModule module = manager.CreateSimulationModule(configuration, target, symbolTable, null))
                {
                    Run(module);
                }

                return 0;
            }
            catch (Exception e) when (e is SimulationModuleManagerBaseException || e is FileNotFoundException)
            {
                Console.WriteLine("Error: " + e.Message);
                return 1;
            }
            finally
            {
                // This runs after success, after a caught error, and also when any other exception
                // leaves Main.
                component.StartShutDown();
            }
        }

        #endregion

        #region Private Methods

        private static void Run(ISimulationModule module)
        {
            IStringDictionary<ISymbol> symbols = module.SymbolTable.Symbols;
            foreach (ISymbolGroup group in module.SymbolTable.SymbolGroups.Values)
            {
                Console.WriteLine("symbol group {0}: {1} symbols", group.Name, group.Symbols.Count);
            }

            uint counter = symbols["counter"].Address;
            Console.WriteLine("counter = {0}", BitConverter.ToInt32(module.ReadTargetValue(counter, BaseType.Int), 0));

            float[] gains = { 1.25f, 2.5f, 3.75f, 5f };
            // Each float becomes 4 bytes in the machine's byte order, so the four gains fill a
            // 16-byte buffer.
            byte[] bytes = gains.SelectMany(BitConverter.GetBytes).ToArray();
            module.WriteTargetArray(symbols["gains"].Address, bytes, BaseType.Float, gains.Length);
            // The buffer is zeroed so the values printed next come from the target and not from
            // what was just written.
            Array.Clear(bytes);
            module.ReadByteArray(symbols["gains"].Address, bytes, 0, bytes.Length);
            // Float i starts at byte 4 * i; gains[3], for example, is read from offset 12.
            Console.WriteLine("gains = {0}", string.Join(", ", Enumerable.Range(0, gains.Length).Select(i => BitConverter.ToSingle(bytes, 4 * i))));

            List<uint> received = new List<uint>();
            // The callback keeps only the parameter and ignores the source.
            module.AddCallback(CallbackService.Message, (source, parameter) => received.Add(parameter));
            // Step is called twice so the counter read afterwards can be compared with the first
            // reading.
            module.CallTargetFunction(symbols["step"].Address);
            module.CallTargetFunction(symbols["step"].Address);
            Console.WriteLine("counter after two steps = {0}", BitConverter.ToInt32(module.ReadTargetValue(counter, BaseType.Int), 0));
            Console.WriteLine("callbacks received: {0}", string.Join(", ", received));
            // Reads back, as an unsigned int, the value the target keeps under callback_result.
            Console.WriteLine("callback result the target got = {0}", BitConverter.ToUInt32(module.ReadTargetValue(symbols["callback_result"].Address, BaseType.UInt), 0));

            // The descriptor lists a char, an int and a two-float array. With the alignments
            // above, a C layout puts setpoint at offset 4 after three bytes of padding and
            // limits[1] at offset 12.
            RecordDataTypeDescriptor controller = new RecordDataTypeDescriptor
            {
                Name = "controller",
                RecordElements =
                {
                    new PrimitiveDataTypeDescriptor { Name = "mode", BaseType = BaseType.Char },
                    new PrimitiveDataTypeDescriptor { Name = "setpoint", BaseType = BaseType.Int },
                    new PrimitiveDataTypeDescriptor { Name = "limits", BaseType = BaseType.Float, ArrayWidth = 2 },
                },
            };
            uint limit = module.DetermineTargetAddress(symbols["controller"].Address, new VariableDescriptor { ElementPath = "controller.limits[1]", DataType = controller });
            // The resolved address is printed in hex next to the float read from it.
            Console.WriteLine("controller.limits[1] at 0x{0:x} = {1}", limit, BitConverter.ToSingle(module.ReadTargetValue(limit, BaseType.Float), 0));

            // Describes three records of two Int16 fields each. A C layout makes each record 4
            // bytes, so points[2].y lies at 2 * 4 + 2 = 10 bytes from the base.
            RecordDataTypeDescriptor points = new RecordDataTypeDescriptor
            {
                Name = "points",
                ArrayWidth = 3,
                RecordElements =
                {
                    new PrimitiveDataTypeDescriptor { Name = "x", BaseType = BaseType.Int16 },
                    new PrimitiveDataTypeDescriptor { Name = "y", BaseType = BaseType.Int16 },
                },
            };
            uint y = module.DetermineTargetAddress(symbols["points"].Address, new VariableDescriptor { ElementPath = "points[2].y", DataType = points });
            Console.WriteLine("points[2].y at 0x{0:x} = {1}", y, BitConverter.ToInt16(module.ReadTargetValue(y, BaseType.Int16), 0));
        }

        #endregion
    }
}
