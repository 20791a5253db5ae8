// Stand-in for torneTec.Veos.Libraries.EnvironmentManager, which tells the VEOS installation a process runs in,
// and can't be had here. Its installation context is made when it initialises.
namespace torneTec.Veos.Libraries.EnvironmentManager
{
    #region Using Directives

    using System;

    #endregion

    /// <summary>
    /// The installation a process runs in.
    /// </summary>
    public class InstallationContext
    {
        /// <summary>Gets the id of the installation set instance.</summary>
        public Guid InstallationSetInstanceGuid { get; internal set; }
    }

    /// <summary>
    /// Gives the environment of the process.
    /// </summary>
    public class EnvironmentManager
    {
        private static readonly EnvironmentManager instance = new EnvironmentManager();

        /// <summary>Gets the one instance.</summary>
        public static EnvironmentManager Instance
        {
            get { return instance; }
        }

        public bool IsInitialized { get; private set; }

        public bool IsInstallationContextAvailable
        {
            get { return this.InstallationContext != null; }
        }

        public InstallationContext InstallationContext { get; private set; }

        /// <summary>
        /// Initializes the environment and its installation context.
        /// </summary>
        public void Initialize()
        {
            this.InstallationContext = new InstallationContext { InstallationSetInstanceGuid = Guid.NewGuid() };
            this.IsInitialized = true;
        }
    }
}

namespace torneTec.Veos.Libraries.EnvironmentManager.Exceptions
{
    #region Using Directives

    using System;

    #endregion

    /// <summary>
    /// An error of the environment manager.
    /// </summary>
    public class EnvironmentManagerException : Exception
    {
    }
}
