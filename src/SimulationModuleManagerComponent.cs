namespace torneTec.Veos.Components.SimulationModuleManager
{
	using torneTec.Veos.Common.Libraries.VeosCore.ComponentFoundation;
	using torneTec.Veos.Components.SimulationModuleManager.Internal;

	/// <summary>This <see cref="ComponentBase"/> implements <see cref="ISimulationModuleManager">SimulationModuleManager</see>.</summary>
	[MultiPortProviderAttribute(typeof(ISimulationModuleManager))]
	public class SimulationModuleManagerComponent : ComponentBase
	{
		#region internal properties
		/// <summary>
		/// These identifiers are fixed constants, visible to the whole assembly through internal
		/// access.
		/// </summary>
		internal const string ModuleName = "SimulationModuleManager";
		internal const int MainModuleNumber = 99;
		internal const int SubModuleNumber = 500;

		#endregion internal properties

		/// <summary>Initializes all required reference ports (called once after all component parts are initialized).</summary>
		protected override void ConnectRequiredInternal() { }

		/// <summary>Creates and initializes all parts of this component.</summary>
		protected override void CreateParts()
		{
			this.simulationModuleManagerPart = this.CreateIncludedComponentPart<SimulationModuleManagerPart>();
		}

		/// <summary>Starts or Shuts down all component logic (WorkerThreads, Events and so on)</summary>
		protected override void StartShutDownImpl()
		{
			// Base shutdown runs first. SimulationModule.Cleanup is a static call, so it is not
			// bound to the part created in CreateParts, and it runs once per shutdown of this
			// component.
			base.StartShutDownImpl();
			SimulationModule.Cleanup();
		}

		#region private fields

		private SimulationModuleManagerPart simulationModuleManagerPart;

		#endregion private fields
	}
}
