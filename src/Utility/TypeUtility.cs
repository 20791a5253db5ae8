namespace torneTec.Veos.Components.SimulationModuleManager.Utility
{
	using torneTec.Veos.Common.Libraries.VeosTypes;

	/// <summary>Static utility class to perform certain tasks related to data types.</summary>
	internal static class TypeUtility
	{
		/// <summary>Gets size of a <see cref="BaseType"/> in bytes.</summary>
		/// <param name="type"><see cref="BaseType"/> to check size for.</param>
		/// <returns>Size of <see cref="BaseType"/> in bytes.</returns>
		public static uint GetSizeOfType(BaseType type)
		{
			switch (type)
			{
				case BaseType.Bool:
				case BaseType.Char:
				case BaseType.UChar:
					return 1;
				case BaseType.Float:
				case BaseType.Int:
				case BaseType.UInt:
					return 4;
				case BaseType.Int16:
				case BaseType.UInt16:
					return 2;
				// Every type not listed above, including any value added to BaseType later, is
				// reported as 8 bytes.
				default:
					return 8;
			}
		}
	}
}
