namespace torneTec.Veos.Components.SimulationModuleManager.Internal
{
    #region Using Directives

    using torneTec.Veos.Common.Libraries.VeosCore;

    #endregion

    /// <summary>
    /// Implements the ISimulationModuleManager interface.
    /// </summary>
    internal class SimulationModuleManagerPart : ISimulationModuleManager
    {
        #region Public Methods

        /// <summary>
        /// Creates a SimulationModule
        /// </summary>
        /// <param name="tsmConfiguration">Simulation configuration</param>
        /// <param name="targetFileName">Target application file name</param>
        /// <param name="symbolTableFileName">Symbol table file name</param>
        /// <param name="serialPortXmlFileName">Serial port xml file name</param>
        /// <returns>the SimulationModule</returns>
        public ISimulationModule CreateSimulationModule(ITsmConfiguration tsmConfiguration, string targetFileName, string symbolTableFileName, string serialPortXmlFileName)
        {
            // Each call builds a new SimulationModule; nothing is cached or shared here, and the
            // four arguments are passed on exactly as given, with no null or empty check at this
            // level.
            return new SimulationModule(tsmConfiguration, targetFileName, symbolTableFileName, serialPortXmlFileName);
        }

        #endregion
    }
}
