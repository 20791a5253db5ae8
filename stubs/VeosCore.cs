// Stand-in for torneTec.Veos.Common.Libraries.VeosCore, the VEOS platform's core library, which can't be had
// here: the simulation configuration, the descriptors of variables and data types as the host hands them in,
// the message forwarder and the simulator's output.
namespace torneTec.Veos.Common.Libraries.VeosCore
{
    #region Using Directives

    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using torneTec.Veos.Common.Libraries.VeosTypes;
    using torneTec.Veos.Common.Libraries.WcfTypes;

    #endregion

    #region Configuration

    /// <summary>The alignment of a data type, its value in bytes.</summary>
    public enum Alignment : uint
    {
        Align1 = 1,
        Align2 = 2,
        Align4 = 4,
        Align8 = 8,
    }

    /// <summary>A base type of the target and its alignment.</summary>
    public interface ITargetBaseType
    {
        BaseType Type { get; }

        Alignment Alignment { get; }
    }

    /// <summary>The configuration of a simulation.</summary>
    public interface ITsmConfiguration
    {
        string TargetBoard { get; }

        IDictionary<BaseType, ITargetBaseType> TargetBaseTypes { get; }
    }

    /// <summary>A base type of the target and its alignment.</summary>
    public class TargetBaseType : ITargetBaseType
    {
        public BaseType Type { get; set; }

        public Alignment Alignment { get; set; }
    }

    /// <summary>The configuration of a simulation.</summary>
    public class TsmConfiguration : ITsmConfiguration
    {
        public string TargetBoard { get; set; }

        public IDictionary<BaseType, ITargetBaseType> TargetBaseTypes { get; } = new Dictionary<BaseType, ITargetBaseType>();
    }

    #endregion

    #region Descriptors

    /// <summary>Describes a data type; an array when its ArrayWidth is above 0.</summary>
    public interface IDataTypeDescriptor
    {
        string Name { get; }

        uint ArrayWidth { get; }
    }

    /// <summary>Describes a primitive data type.</summary>
    public interface IPrimitiveDataTypeDescriptor : IDataTypeDescriptor
    {
        BaseType BaseType { get; }
    }

    /// <summary>Describes a struct, its members in their order.</summary>
    public interface IRecordDataTypeDescriptor : IDataTypeDescriptor
    {
        IList<IDataTypeDescriptor> RecordElements { get; }
    }

    /// <summary>Describes an element of a variable: its path from the variable and its data type.</summary>
    public interface IVariableDescriptor
    {
        string ElementPath { get; }

        IDataTypeDescriptor DataType { get; }
    }

    /// <summary>Describes a primitive data type.</summary>
    public class PrimitiveDataTypeDescriptor : IPrimitiveDataTypeDescriptor
    {
        public string Name { get; set; }

        public uint ArrayWidth { get; set; }

        public BaseType BaseType { get; set; }
    }

    /// <summary>Describes a struct, its members in their order.</summary>
    public class RecordDataTypeDescriptor : IRecordDataTypeDescriptor
    {
        public string Name { get; set; }

        public uint ArrayWidth { get; set; }

        public IList<IDataTypeDescriptor> RecordElements { get; } = new List<IDataTypeDescriptor>();
    }

    /// <summary>Describes an element of a variable: its path from the variable and its data type.</summary>
    public class VariableDescriptor : IVariableDescriptor
    {
        public string ElementPath { get; set; }

        public IDataTypeDescriptor DataType { get; set; }
    }

    #endregion

    #region Messages and Output

    /// <summary>How a message is forwarded.</summary>
    public enum OffSimMessageType
    {
        Trace,
        BasedOnModuleNumber,
    }

    /// <summary>The kind of an output line.</summary>
    public enum OutputMode
    {
        Trace,
        Error,
    }

    /// <summary>
    /// Forwards the messages of the modules.
    /// </summary>
    public static class OffSimMessageForwarder
    {
        /// <summary>
        /// Writes the text of a message, built from its module, numbers, code, kind and parameters, to the simulator output.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="messageType">How the message is forwarded.</param>
        /// <returns>The text of the message.</returns>
        public static string Submit(OffSimRawMessage message, OffSimMessageType messageType)
        {
            string text = string.Format(
                CultureInfo.InvariantCulture,
                "{0} {1}.{2}.{3} {4} ({5}). {6}",
                message.ModuleName,
                message.MainModuleNumber,
                message.SubModuleNumber,
                message.MessageCode,
                message.GetType().Name,
                message.Severity,
                string.Join(", ", message.Parameters));
            SimulatorOutput.WriteLine(text, OutputMode.Trace);
            return text;
        }
    }

    /// <summary>
    /// The output of the simulator, here the console.
    /// </summary>
    public static class SimulatorOutput
    {
        public static void WriteLine(string text, OutputMode mode)
        {
            Console.WriteLine("[{0}] {1}", mode, text);
        }

        public static void WriteLine(string source, string text, OutputMode mode)
        {
            WriteLine(source + ": " + text, mode);
        }
    }

    /// <summary>
    /// The simulator's installation.
    /// </summary>
    public static class SimulatorCore
    {
        /// <summary>Gets the installation folder, here the application's own folder.</summary>
        public static string TsmRoot
        {
            get { return AppContext.BaseDirectory; }
        }
    }

    #endregion
}
