/*
 * Bundles a TargetLinkSimulationRouterWrapper with two uint handles as plain get/set
 * auto-properties; it has no logic of its own, so callers set and read every value.
 */
using torneTec.Veos.Libraries.TargetLinkSimulationRouter;

namespace torneTec.Veos.Components.SimulationModuleManager.Internal
{
    internal class TlsrWrapperInfo
    {
        #region Public Properties

        public TargetLinkSimulationRouterWrapper TlsrWrapper
        {
            get;
            set;
        }

        public uint SimServerHandle
        {
            get;
            set;
        }

        public uint LoginHandle
        {
            get;
            set;
        }

        #endregion
    }
}
