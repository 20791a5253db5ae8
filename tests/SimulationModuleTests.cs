/*
 * Runs the simulation modules end to end against a real SIL target, loaded into this process,
 * through the component's ISimulationModuleManager port. xUnit builds a new instance for each
 * test, so each test starts a fresh component and shuts it down in Dispose. Create builds a
 * configuration for a board and asks the port for a module. The tests then check memory access,
 * function calls, callbacks, address lookup and the errors of PIL licensing and download. Tests
 * that write the target's memory leave it changed for the tests that follow.
 */
namespace torneTec.Veos.Components.SimulationModuleManager.Tests
{
    #region Using Directives

    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Reflection;
    using System.Runtime.InteropServices;
    using torneTec.Veos.Common.Libraries.VeosCore;
    using torneTec.Veos.Common.Libraries.VeosTypes;
    using torneTec.Veos.Components.SimulationModuleManager.Exceptions;
    using torneTec.Veos.Components.SimulationModuleManager.Internal;
    using torneTec.Veos.Components.SimulationModuleManager.Messages;
    using torneTec.Veos.Components.SimulationModuleManager.Utility;
    using torneTec.Veos.Libraries.TargetLinkSimulationRouter;
    using torneTec.Veos.Libraries.TargetLinkSimulationRouter.Exceptions;
    using Xunit;

    #endregion

    /// <summary>
    /// Tests of the simulation modules through the component, started as the host starts it, on the SIL
    /// target example/vpu.c built beside the tests. They share the target's memory and so run one after another.
    /// </summary>
    public sealed class SimulationModuleTests : IDisposable
    {
        #region Fields

        private readonly string target = Path.Combine(AppContext.BaseDirectory, "vpu.so");

        private readonly SimulationModuleManagerComponent component = new SimulationModuleManagerComponent();

        #endregion

        public SimulationModuleTests()
        {
            // The host's start order: parts are created and ports connected before GetPort can
            // return the manager.
            this.component.Initialize();
        }

        public void Dispose()
        {
            // Shutdown also ends the router registered for a PIL board, which the last test
            // checks.
            this.component.StartShutDown();
        }

        #region Tests

        [Fact]
        public void ComponentProvidesItsPortAndAModuleWorksThroughIt()
        {
            Assert.NotNull(this.component.GetPort<ISimulationModuleManager>());
            using (ISimulationModule module = this.Create("hostpc", this.target))
            {
                // The test expects counter to hold 40 when the target is freshly loaded.
                Assert.Equal(40, this.ReadInt(module, "counter"));
            }
        }

        [Fact]
        public void CreateFindsTheLoadAddressAndFailsOnPilLicenceAndDownload()
        {
            // Loading an already loaded library gives the same mapping. The export address found
            // here must therefore equal the module's load address plus the symbol's relative
            // address. Freeing afterwards drops only this extra reference.
            IntPtr library = NativeLibrary.Load(this.target);
            using (ISimulationModule module = this.Create("hostpc", this.target))
            {
                Assert.Equal(NativeLibrary.GetExport(library, "counter"), new IntPtr(module.TargetBaseAddress + module.SymbolTable.Symbols["counter"].Address));
            }

            NativeLibrary.Free(library);

            // Any board other than hostpc is PIL, whose licence the router refuses. The module
            // creation must turn that into the PilLicenseCheckFailed message text. Submit formats
            // that text and also writes it to the output.
            SimulationModuleCreateException pil = Assert.Throws<SimulationModuleCreateException>(() => this.Create("ds1401", this.target));
            Assert.Equal(OffSimMessageForwarder.Submit(new PilLicenseCheckFailed(), OffSimMessageType.Trace), pil.Message);

            string missing = this.target + ".missing";
            SimulationModuleCreateException download = Assert.Throws<SimulationModuleCreateException>(() => this.Create("hostpc", missing));
            Assert.Contains(nameof(DownloadError) + " (SeverityError). " + missing + ", 0x", download.Message);
        }

        [Fact]
        public void SymbolTableOfTheModuleHoldsTheTargetsSymbols()
        {
            using (ISimulationModule module = this.Create("hostpc", this.target))
            {
                ISymbolTable table = module.SymbolTable;
                // A function symbol is expected to be the very same object in Symbols and in the
                // Functions group, not a copy.
                Assert.Same(table.Symbols["step"], table.SymbolGroups["Functions"].Symbols["step"]);
                Assert.Equal(".data", table.Sections[".data"].Name);
                // The symbol dictionaries throw on an unknown name instead of returning null.
                Assert.Throws<SymbolNotFoundException>(() => table.Symbols["missing"]);
            }
        }

        [Fact]
        public void TypedValuesAndArraysAreWrittenAndReadBack()
        {
            // The module is not in a using block, because the test disposes it itself and then
            // checks that access fails.
            ISimulationModule module = this.Create("hostpc", this.target);
            uint counter = module.SymbolTable.Symbols["counter"].Address;
            uint gains = module.SymbolTable.Symbols["gains"].Address;
            // Floats gives the bytes in host order, which is also the SIL target's order.
            byte[] initial = Floats(0.5f, 1.0f, 1.5f, 2.0f);
            Assert.Equal(initial, module.ReadTargetArray(gains, BaseType.Float, 4));
            Assert.Equal(40, this.ReadInt(module, "counter"));

            module.WriteTargetValue(counter, BitConverter.GetBytes(-7), BaseType.Int);
            module.WriteTargetArray(gains, Floats(4f, 3f, 2f, 1f), BaseType.Float, 4);
            Assert.Equal(-7, this.ReadInt(module, "counter"));
            Assert.Equal(Floats(4f, 3f, 2f, 1f), module.ReadTargetArray(gains, BaseType.Float, 4));

            module.Dispose();
            // After Dispose, a read is expected to fail with SimulationModuleExecutionException
            // rather than touch freed memory.
            Assert.Throws<SimulationModuleExecutionException>(() => module.ReadTargetValue(counter, BaseType.Int));
        }

        [Fact]
        public void RawBytesAreTheTargetsMemoryInSil()
        {
            using (ISimulationModule module = this.Create("hostpc", this.target))
            {
                uint counter = module.SymbolTable.Symbols["counter"].Address;
                // The source array is 5 bytes, but copying starts at index 1 for 4 bytes. The lead
                // 0xff is skipped, and d2 04 00 00 little-endian is 0x04d2 = 1234.
                module.WriteByteArray(counter, new byte[] { 0xff, 0xd2, 0x04, 0, 0 }, 1, 4);
                Assert.Equal(1234, this.ReadInt(module, "counter"));

                module.WriteTargetValue(counter, BitConverter.GetBytes(99), BaseType.Int);
                byte[] bytes = new byte[6];
                // The 4 bytes land at indexes 2 to 5 of the array. 99 is 0x63, giving {0, 0, 99,
                // 0, 0, 0}.
                module.ReadByteArray(counter, bytes, 2, 4);
                Assert.Equal(new byte[] { 0, 0, 99, 0, 0, 0 }, bytes);
            }
        }

        [Fact]
        public void CallTargetFunctionRunsTheTargetsCode()
        {
            using (ISimulationModule module = this.Create("hostpc", this.target))
            {
                // The test expects step to increment counter, here from 40 to 41.
                module.CallTargetFunction(module.SymbolTable.Symbols["step"].Address);
                Assert.Equal(41, this.ReadInt(module, "counter"));
            }
        }

        [Fact]
        public void DetermineTargetAddressFindsStructAndArrayElements()
        {
            using (ISimulationModule module = this.Create("hostpc", this.target))
            {
                uint controller = module.SymbolTable.Symbols["controller"].Address;
                // limits[1] lies at offset 12 in controller. The target is expected to hold 10
                // there.
                uint limit = module.DetermineTargetAddress(controller, new VariableDescriptor { ElementPath = "controller.limits[1]", DataType = AddressCalculatorTests.Variables["controller"] });
                Assert.Equal(10f, BitConverter.ToSingle(module.ReadTargetValue(limit, BaseType.Float), 0));

                // points[2].y lies at offset 10, where the target is expected to hold 6.
                uint y = module.DetermineTargetAddress(module.SymbolTable.Symbols["points"].Address, new VariableDescriptor { ElementPath = "points[2].y", DataType = AddressCalculatorTests.Variables["points"] });
                Assert.Equal(6, BitConverter.ToInt16(module.ReadTargetValue(y, BaseType.Int16), 0));

                uint counter = module.SymbolTable.Symbols["counter"].Address;
                // A path naming a primitive variable itself must give back the variable's own
                // address unchanged.
                Assert.Equal(counter, module.DetermineTargetAddress(counter, new VariableDescriptor { ElementPath = "counter", DataType = new PrimitiveDataTypeDescriptor { BaseType = BaseType.Int } }));
                Assert.Throws<SimulationModuleManagerBaseException>(() => module.DetermineTargetAddress(controller, null));
            }
        }

        [Fact]
        public void CallbacksReachEveryHandlerOfTheirService()
        {
            using (ISimulationModule module = this.Create("hostpc", this.target))
            {
                List<string> received = new List<string>();
                uint step = module.SymbolTable.Symbols["step"].Address;
                // With only a StopSimulation handler, step's Message callback reaches no handler,
                // and the target is expected to see 1 in callback_result.
                module.AddCallback(CallbackService.StopSimulation, (source, parameter) => received.Add("stop " + parameter));
                module.CallTargetFunction(step);
                Assert.Equal(1, this.ReadInt(module, "callback_result"));

                module.AddCallback(CallbackService.Message, (source, parameter) => received.Add("first " + parameter));
                module.AddCallback(CallbackService.Message, (source, parameter) => received.Add((source == module ? "second " : "other ") + parameter));
                module.CallTargetFunction(step);
                Assert.Equal(0, this.ReadInt(module, "callback_result"));
                // Both Message handlers run, in the order they were added, and get the module
                // itself as source. The StopSimulation handler gets nothing. The parameter equals
                // counter after this second step, 42.
                Assert.Equal(new[] { "first 42", "second 42" }, received);
            }
        }

        [Fact]
        public void PilModuleReusesTheBoardsRouterUntilShutdown()
        {
            // PIL begins behind the licence check, which nothing passes: the registry gets a router that already
            // runs the target on a SIL server, as one that passed it would.
            TargetLinkSimulationRouterWrapper router = new TargetLinkSimulationRouterWrapper(string.Empty);
            // The registry is keyed by target file name, so a module for this file reuses this
            // router instead of starting its own server.
            TlsrWrapperInfo info = new TlsrWrapperInfo { TlsrWrapper = router };
            // Both handles start at 0, the router's InvalidHandle, until the router assigns them.
            uint server = 0;
            uint login = 0;
            router.InitSimServer(ref server, ProductMode.RTI, string.Empty, "hostpc", null);
            router.DownloadRun(server, this.target);
            router.Login(ref login, "hostpc");
            info.SimServerHandle = server;
            info.LoginHandle = login;
            // The registry is a private static field, so reflection is the only way to seed it.
            // Being static, it outlives this test instance.
            Dictionary<string, TlsrWrapperInfo> registry = (Dictionary<string, TlsrWrapperInfo>)typeof(SimulationModule)
                .GetField("tlsrWrappersInfoDict", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            registry[this.target] = info;
            try
            {
                // Because the registry entry exists, the ds1401 board is expected to get no
                // licence failure here.
                ISimulationModule module = this.Create("ds1401", this.target);
                uint counter = module.SymbolTable.Symbols["counter"].Address;
                List<uint> received = new List<uint>();
                module.AddCallback(CallbackService.Message, (source, parameter) => received.Add(parameter));
                module.WriteByteArray(counter, BitConverter.GetBytes(5), 0, 4);
                module.CallTargetFunction(module.SymbolTable.Symbols["step"].Address);
                byte[] bytes = new byte[4];
                module.ReadByteArray(counter, bytes, 0, 4);
                // In PIL the module reports a base address of 0, as the interface documents.
                Assert.Equal(0, module.TargetBaseAddress);
                Assert.Equal(6, BitConverter.ToInt32(bytes, 0));
                // counter 5 becomes 6 after step, and the Message handler receives 6, again
                // matching counter after the step.
                Assert.Equal(new uint[] { 6 }, received);

                module.Dispose();
                // Disposing the module blocks its own access only. The router's login is expected
                // to stay usable, as the direct read after this shows.
                Assert.Throws<SimulationModuleExecutionException>(() => module.ReadByteArray(counter, bytes, 0, 4));
                router.Read(login, counter, bytes, 0, 4);

                // Shutting the component down releases the registered server. Its handle becomes
                // InvalidHandle, and the router drops all logins, so the same read now fails.
                this.component.StartShutDown();
                Assert.Equal(TargetLinkSimulationRouterWrapper.InvalidHandle, info.SimServerHandle);
                Assert.Throws<TLSRBaseException>(() => router.Read(login, counter, bytes, 0, 4));
            }
            finally
            {
                // The entry is removed so that later tests creating a ds1401 module still hit the
                // licence failure instead of this router.
                registry.Remove(this.target);
            }
        }

        #endregion

        #region Helpers

        private static byte[] Floats(params float[] values)
        {
            byte[] bytes = new byte[values.Length * sizeof(float)];
            // BlockCopy copies the floats' raw memory, 4 bytes each, in host byte order.
            Buffer.BlockCopy(values, 0, bytes, 0, bytes.Length);
            return bytes;
        }

        /// <summary>Creates a module as the host does, with the host PC's alignments and the target's symbol table.</summary>
        private ISimulationModule Create(string board, string targetFileName)
        {
            // The host builds the configuration this way. Each base type's alignment is set to its
            // size from TypeUtility, the natural alignment of the host PC.
            TsmConfiguration configuration = new TsmConfiguration { TargetBoard = board };
            foreach (BaseType type in Enum.GetValues<BaseType>())
            {
                configuration.TargetBaseTypes.Add(type, new TargetBaseType { Type = type, Alignment = (Alignment)TypeUtility.GetSizeOfType(type) });
            }

            // No serial port file is passed; the symbol table vpu.xml sits beside the tests.
            return this.component.GetPort<ISimulationModuleManager>().CreateSimulationModule(
                configuration, targetFileName, Path.Combine(AppContext.BaseDirectory, "vpu.xml"), null);
        }

        private int ReadInt(ISimulationModule module, string symbol)
        {
            // counter and callback_result are C ints, read as 4 bytes in host order.
            return BitConverter.ToInt32(module.ReadTargetValue(module.SymbolTable.Symbols[symbol].Address, BaseType.Int), 0);
        }

        #endregion
    }
}
