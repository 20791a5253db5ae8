namespace torneTec.Veos.Components.SimulationModuleManager
{
    #region Using Directives

    using System;
    using torneTec.Veos.Common.Libraries.VeosCore;
    using torneTec.Veos.Common.Libraries.VeosTypes;

    #endregion

    /// <summary>
    /// The services a target asks of the host through a callback, in the top byte of the callback id.
    /// </summary>
    public enum CallbackService : uint
    {
        /// <summary>
        /// Values lie in the top byte only. Callback masks the id with 0xff000000 and looks the
        /// result up exactly, so any other top-byte value finds no handler.
        /// </summary>
        Message = 0x01000000,
        StopSimulation = 0x02000000,
    }

    /// <summary>
    /// Handles a callback of the target.
    /// </summary>
    /// <param name="module">The module whose target called back.</param>
    /// <param name="parameter">The parameter of the callback, the lower three bytes of its id.</param>
    public delegate void CallbackDelegate(ISimulationModule module, uint parameter);

    /// <summary>
    /// A target application that runs in a simulation: its memory, functions, callbacks and symbol table.
    /// </summary>
    public interface ISimulationModule : IDisposable
    {
        /// <summary>Gets the address the target's memory starts at: its load address in SIL, 0 in PIL.</summary>
        long TargetBaseAddress { get; }

        /// <summary>Gets the symbol table of the target.</summary>
        ISymbolTable SymbolTable { get; }

        /// <summary>
        /// This returns as many bytes as the type's size. ReadTargetArray returns that size times
        /// the count.
        /// </summary>
        byte[] ReadTargetValue(uint address, BaseType type);

        byte[] ReadTargetArray(uint address, BaseType type, int numberOfElements);

        void WriteTargetValue(uint address, byte[] value, BaseType type);

        void WriteTargetArray(uint address, byte[] values, BaseType type, int numberOfElements);

        /// <summary>
        /// source must hold startIndex plus numberOfBytes bytes; ReadByteArray needs the same room
        /// in target.
        /// </summary>
        void WriteByteArray(uint address, byte[] source, int startIndex, int numberOfBytes);

        void ReadByteArray(uint address, byte[] target, int startIndex, int numberOfBytes);

        void CallTargetFunction(uint address);

        /// <summary>Determines the address of an element inside a struct or array variable.</summary>
        /// <param name="address">The address of the variable.</param>
        /// <param name="variableDescriptor">The element's path and the variable's data type.</param>
        /// <returns>The address of the element.</returns>
        uint DetermineTargetAddress(uint address, IVariableDescriptor variableDescriptor);

        /// <summary>Adds a handler for a service the target asks for.</summary>
        void AddCallback(CallbackService service, CallbackDelegate callback);
    }
}
