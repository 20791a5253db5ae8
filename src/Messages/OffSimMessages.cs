namespace torneTec.Veos.Components.SimulationModuleManager.Messages
{
    #region Using Directives

    using torneTec.Veos.Common.Libraries.WcfTypes;
    using torneTec.Veos.Common.Libraries.VeosTypes;

    #endregion

    /// <summary>
    /// This class defines a TLSR base error as OffSim message
    /// </summary>
    public class TLSRBaseErrorMessage : OffSimRawMessage
    {
        /// <summary>
        /// Constructor of the TLSR base error message.
        /// </summary>
        public TLSRBaseErrorMessage(string errorCode) : base(Severity.SeverityError)
        {
            // Every message in this file takes its module name and main and sub module numbers
            // from SimulationModuleManagerComponent, so all of them are reported under this
            // component. Only the code, severity, dialog format and parameters differ.
            this.ModuleName = SimulationModuleManagerComponent.ModuleName;
            this.MainModuleNumber = SimulationModuleManagerComponent.MainModuleNumber;
            this.SubModuleNumber = SimulationModuleManagerComponent.SubModuleNumber;
            // The message code tells this message apart from the others of the module. No other
            // class in this file uses code 19.
            this.MessageCode = 19;
            this.DialogFormat = DialogFormat.DialogOk;
            this.AddParameter(errorCode);
        }
    }

    /// <summary>
    /// This class defines the error if callback service was not found as an OffSim message.
    /// </summary>
    public class CallbackServiceNotDefinedErrorMessage : OffSimRawMessage
    {
        /// <summary>
        /// Constructor for the callback service not defined error message.
        /// </summary>
        public CallbackServiceNotDefinedErrorMessage(string serviceId) : base(Severity.SeverityError)
        {
            this.ModuleName = SimulationModuleManagerComponent.ModuleName;
            this.MainModuleNumber = SimulationModuleManagerComponent.MainModuleNumber;
            this.SubModuleNumber = SimulationModuleManagerComponent.SubModuleNumber;
            this.MessageCode = 20;
            this.DialogFormat = DialogFormat.DialogOk;
            this.AddParameter(serviceId);
        }
    }

    /// <summary>
    /// This class defines an error message if an alias for a syntax element could not be found.
    /// </summary>
    public class AddressCalculatorNoMatch : OffSimRawMessage
    {
        /// <summary>
        /// Initializes an instance of the <see cref="AddressCalculatorNoMatch"/> class.
        /// </summary>
        public AddressCalculatorNoMatch() : base(Severity.SeverityError)
        {
            // No parameter is added, so this message does not name the syntax element whose alias
            // was missing.
            this.ModuleName = SimulationModuleManagerComponent.ModuleName;
            this.MainModuleNumber = SimulationModuleManagerComponent.MainModuleNumber;
            this.SubModuleNumber = SimulationModuleManagerComponent.SubModuleNumber;
            this.MessageCode = 25;
            this.DialogFormat = DialogFormat.DialogOk;
        }
    }

    /// <summary>
    /// This class defines an error message if a data type descriptor is incorrect.
    /// </summary>
    public class AddressCalculatorDataDescError : OffSimRawMessage
    {
        /// <summary>
        /// Initializes an instance of the <see cref="AddressCalculatorDataDescError"/> class.
        /// </summary>
        public AddressCalculatorDataDescError() : base(Severity.SeverityError)
        {
            // Like AddressCalculatorNoMatch, this message has no parameter, so it does not
            // identify the faulty descriptor.
            this.ModuleName = SimulationModuleManagerComponent.ModuleName;
            this.MainModuleNumber = SimulationModuleManagerComponent.MainModuleNumber;
            this.SubModuleNumber = SimulationModuleManagerComponent.SubModuleNumber;
            this.MessageCode = 26;
            this.DialogFormat = DialogFormat.DialogOk;
        }
    }

    /// <summary>
    /// This class defines an error message if an error occured during
    /// the generation of simulation module variables description.
    /// </summary>
    public class SimulationModuleVarDescError : OffSimRawMessage
    {
        /// <summary>
        /// Initializes an instance of the <see cref="SimulationModuleVarDescError"/> class.
        /// </summary>
        public SimulationModuleVarDescError() : base(Severity.SeverityError)
        {
            this.ModuleName = SimulationModuleManagerComponent.ModuleName;
            this.MainModuleNumber = SimulationModuleManagerComponent.MainModuleNumber;
            this.SubModuleNumber = SimulationModuleManagerComponent.SubModuleNumber;
            this.MessageCode = 27;
            this.DialogFormat = DialogFormat.DialogOk;
        }
    }

    /// <summary>
    /// This class defines an error message if a symbol name could not be found.
    /// </summary>
    public class SymbolNameNotFound : OffSimRawMessage
    {
        /// <summary>
        /// Initializes an instance of the <see cref="SymbolNameNotFound"/> class.
        /// </summary>
        public SymbolNameNotFound(string symbolName) : base(Severity.SeverityError)
        {
            // StringDictionary's indexer submits this as a trace just before it throws
            // SymbolNotFoundException for the same key.
            this.ModuleName = SimulationModuleManagerComponent.ModuleName;
            this.MainModuleNumber = SimulationModuleManagerComponent.MainModuleNumber;
            this.SubModuleNumber = SimulationModuleManagerComponent.SubModuleNumber;
            this.MessageCode = 28;
            this.DialogFormat = DialogFormat.DialogOk;
            this.AddParameter(symbolName);
        }
    }

    /// <summary>
    /// This class defines an error message if a symbol table file could not be found.
    /// </summary>
    public class SymbolTableFileNotFound : OffSimRawMessage
    {
        /// <summary>
        /// Initializes an instance of the <see cref="SymbolTableFileNotFound"/> class.
        /// </summary>
        public SymbolTableFileNotFound(string fileName) : base(Severity.SeverityError)
        {
            // Import submits this as a trace before it throws FileNotFoundException for the same
            // path.
            this.ModuleName = SimulationModuleManagerComponent.ModuleName;
            this.MainModuleNumber = SimulationModuleManagerComponent.MainModuleNumber;
            this.SubModuleNumber = SimulationModuleManagerComponent.SubModuleNumber;
            this.MessageCode = 29;
            this.DialogFormat = DialogFormat.DialogOk;
            this.AddParameter(fileName);
        }
    }

    /// <summary>
    /// This class defines an error message if the symbol table file format does not match.
    /// </summary>
    public class SymbolTableFormatMismatch : OffSimRawMessage
    {
        /// <summary>
        /// Initializes an instance of the <see cref="SymbolTableFormatMismatch"/> class.
        /// </summary>
        public SymbolTableFormatMismatch(string fileName) : base(Severity.SeverityError)
        {
            // Import submits this when the root element is wrong. It also submits it when a
            // section or symbol value node has fewer than two attributes. Each time, it throws
            // SymbolTableImportFailedException next.
            this.ModuleName = SimulationModuleManagerComponent.ModuleName;
            this.MainModuleNumber = SimulationModuleManagerComponent.MainModuleNumber;
            this.SubModuleNumber = SimulationModuleManagerComponent.SubModuleNumber;
            this.MessageCode = 30;
            this.DialogFormat = DialogFormat.DialogOk;
            this.AddParameter(fileName);
        }
    }

    /// <summary>
    /// This class defines an error message if a duplicated symbol name was found.
    /// </summary>
    public class DuplicateSymbolName : OffSimRawMessage
    {
        /// <summary>
        /// Initializes an instance of the <see cref="DuplicateSymbolName"/> class.
        /// </summary>
        public DuplicateSymbolName(string symbolName) : base(Severity.SeverityInformation)
        {
            // This is only information, not an error. StringDictionary.Add drops the duplicated
            // name and the import goes on.
            this.ModuleName = SimulationModuleManagerComponent.ModuleName;
            this.MainModuleNumber = SimulationModuleManagerComponent.MainModuleNumber;
            this.SubModuleNumber = SimulationModuleManagerComponent.SubModuleNumber;
            this.MessageCode = 31;
            this.DialogFormat = DialogFormat.DialogOk;
            this.AddParameter(symbolName);
        }
    }

    /// <summary>
    /// This class defines an error message if the PIL license check failed.
    /// </summary>
    public class PilLicenseCheckFailed : OffSimRawMessage
    {
        /// <summary>
        /// Initializes an instance of the <see cref="PilLicenseCheckFailed"/> class.
        /// </summary>
        public PilLicenseCheckFailed() : base(Severity.SeverityError)
        {
            this.ModuleName = SimulationModuleManagerComponent.ModuleName;
            this.MainModuleNumber = SimulationModuleManagerComponent.MainModuleNumber;
            this.SubModuleNumber = SimulationModuleManagerComponent.SubModuleNumber;
            this.MessageCode = 33;
            this.DialogFormat = DialogFormat.DialogOk;
        }
    }
    
    /// <summary>
    /// This class defines an error message if a download failed.
    /// </summary>
    public class DownloadError : OffSimRawMessage
    {
        /// <summary>
        /// Initializes an instance of the <see cref="DownloadError"/> class.
        /// </summary>
        public DownloadError(string targetFileName, string errorCode) : base(Severity.SeverityError)
        {
            this.ModuleName = SimulationModuleManagerComponent.ModuleName;
            this.MainModuleNumber = SimulationModuleManagerComponent.MainModuleNumber;
            this.SubModuleNumber = SimulationModuleManagerComponent.SubModuleNumber;
            // Parameters are added in this order: the target file name first, then the error code.
            this.MessageCode = 34;
            this.DialogFormat = DialogFormat.DialogOk;
            this.AddParameter(targetFileName);
            this.AddParameter(errorCode);
        }
    }

	/// <summary>
    /// This class defines a TLSR error detail message.
    /// </summary>
    public class TLSRErrorDetailMessage : OffSimRawMessage
    {
        /// <summary>
        /// Constructor of the TLSR error detail message.
        /// </summary>
        public TLSRErrorDetailMessage(string tlsrMessage) : base(Severity.SeverityError)
        {
            this.ModuleName = SimulationModuleManagerComponent.ModuleName;
            this.MainModuleNumber = SimulationModuleManagerComponent.MainModuleNumber;
            this.SubModuleNumber = SimulationModuleManagerComponent.SubModuleNumber;
            this.MessageCode = 35;
            // Unlike the other messages here, this one uses the detail dialog format. Its
            // parameter is the TLSR message text.
            this.DialogFormat = DialogFormat.DialogDetail;
            this.AddParameter(tlsrMessage);
        }
    }
}
