namespace torneTec.Veos.Components.SimulationModuleManager.Exceptions
{
    #region Using Directives

    using System;

    #endregion

    /// <summary>
    /// The base of the SimulationModuleManager's exceptions.
    /// </summary>
    public class SimulationModuleManagerBaseException : Exception
    {
        /// <summary>
        /// AddressCalculator throws this after submitting its error to OffSimMessageForwarder, so
        /// the exception itself carries only the default message.
        /// </summary>
        public SimulationModuleManagerBaseException()
        {
        }

        /// <summary>
        /// This takes the text that OffSimMessageForwarder.Submit returns, as in
        /// DetermineTargetAddress.
        /// </summary>
        public SimulationModuleManagerBaseException(string message) : base(message)
        {
        }

        public SimulationModuleManagerBaseException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }

    /// <summary>
    /// A simulation module could not be created.
    /// </summary>
    public class SimulationModuleCreateException : SimulationModuleManagerBaseException
    {
        public SimulationModuleCreateException(string message) : base(message)
        {
        }
    }

    /// <summary>
    /// A simulation module failed to access its target.
    /// </summary>
    public class SimulationModuleExecutionException : SimulationModuleManagerBaseException
    {
        /// <summary>
        /// The router exception stays reachable as InnerException, while the message names the
        /// failing call.
        /// </summary>
        public SimulationModuleExecutionException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }

    /// <summary>
    /// A name is not in the symbol table.
    /// </summary>
    public class SymbolNotFoundException : SimulationModuleManagerBaseException
    {
        public SymbolNotFoundException(string message) : base(message)
        {
        }
    }

    /// <summary>
    /// A symbol table file does not have the symbol table's format.
    /// </summary>
    public class SymbolTableImportFailedException : SimulationModuleManagerBaseException
    {
        public SymbolTableImportFailedException(string message) : base(message)
        {
        }
    }
}
