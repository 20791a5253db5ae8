// Stand-in for torneTec.Veos.Common.Libraries.VeosCore.ComponentFoundation, the VEOS host's component
// framework, which can't be had here: the members a component calls, and the host's side of starting one
// (Initialize, GetPort, StartShutDown).
namespace torneTec.Veos.Common.Libraries.VeosCore.ComponentFoundation
{
    #region Using Directives

    using System;
    using System.Collections.Generic;
    using System.Linq;

    #endregion

    /// <summary>
    /// Names a port type that a component provides through one of its parts.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class MultiPortProviderAttribute : Attribute
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="MultiPortProviderAttribute"/> class.
        /// </summary>
        /// <param name="portType">The provided port type.</param>
        public MultiPortProviderAttribute(Type portType)
        {
            this.PortType = portType;
        }

        /// <summary>
        /// Gets the provided port type.
        /// </summary>
        public Type PortType { get; private set; }
    }

    /// <summary>
    /// Base of a component that the host loads, starts and shuts down.
    /// </summary>
    public abstract class ComponentBase
    {
        #region Fields

        private readonly List<object> parts = new List<object>();

        #endregion

        #region Host Side

        /// <summary>
        /// Starts the component: creates its parts, then connects its required ports.
        /// </summary>
        public void Initialize()
        {
            this.CreateParts();
            this.ConnectRequiredInternal();
        }

        /// <summary>
        /// Gets the included part that provides a port the component names in a <see cref="MultiPortProviderAttribute"/>.
        /// </summary>
        /// <typeparam name="T">The port type.</typeparam>
        /// <returns>The part, or null when the component provides no such port.</returns>
        public T GetPort<T>() where T : class
        {
            bool provided = this.GetType().GetCustomAttributes(typeof(MultiPortProviderAttribute), true)
                .Cast<MultiPortProviderAttribute>().Any(attribute => attribute.PortType == typeof(T));
            return provided ? this.parts.OfType<T>().FirstOrDefault() : null;
        }

        /// <summary>
        /// Shuts the component down.
        /// </summary>
        public void StartShutDown()
        {
            this.StartShutDownImpl();
        }

        #endregion

        #region Component Side

        /// <summary>Creates and initializes all parts of the component.</summary>
        protected abstract void CreateParts();

        /// <summary>Initializes all required reference ports.</summary>
        protected abstract void ConnectRequiredInternal();

        /// <summary>Starts or shuts down all component logic.</summary>
        protected virtual void StartShutDownImpl()
        {
        }

        /// <summary>
        /// Creates a part of the component and keeps it.
        /// </summary>
        /// <typeparam name="T">The part type.</typeparam>
        /// <returns>The new part.</returns>
        protected T CreateIncludedComponentPart<T>() where T : new()
        {
            T part = new T();
            this.parts.Add(part);
            return part;
        }

        #endregion
    }
}
