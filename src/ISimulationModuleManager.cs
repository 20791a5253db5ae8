namespace torneTec.Veos.Components.SimulationModuleManager
{
    #region Using Directives

    using torneTec.Veos.Common.Libraries.VeosCore;

    #endregion

    /// <summary>
    /// The port of the SimulationModuleManager: creates simulation modules.
    /// </summary>
    public interface ISimulationModuleManager
    {
        /// <summary>
        /// Creates a SimulationModule that downloads and runs a target application.
        /// </summary>
        /// <param name="tsmConfiguration">Simulation configuration</param>
        /// <param name="targetFileName">Target application file name</param>
        /// <param name="symbolTableFileName">Symbol table file name</param>
        /// <param name="serialPortXmlFileName">Serial port xml file name</param>
        /// <returns>the SimulationModule</returns>
        ISimulationModule CreateSimulationModule(ITsmConfiguration tsmConfiguration, string targetFileName, string symbolTableFileName, string serialPortXmlFileName);
    }
}
