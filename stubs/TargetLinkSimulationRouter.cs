// Stand-in for torneTec.Veos.Libraries.TargetLinkSimulationRouter, the TargetLink Simulation Router (TLSR)
// that downloads, runs and talks to a target application, which can't be had here. It runs a target for real
// in SIL: a shared library built for this host, loaded into this process. A PIL target board needs the PIL
// licence, which no licence server here grants: the stand-in always refuses it.
namespace torneTec.Veos.Libraries.TargetLinkSimulationRouter
{
    #region Using Directives

    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Runtime.InteropServices;
    using torneTec.Veos.Libraries.TargetLinkSimulationRouter.Exceptions;

    #endregion

    /// <summary>The product the simulator server runs for.</summary>
    public enum ProductMode
    {
        RTI,
    }

    /// <summary>The kind of a target address.</summary>
    public enum SimulatorAddressKind
    {
        Default,
    }

    /// <summary>A request of the target for a service of the host.</summary>
    /// <param name="id">The service and its parameter.</param>
    /// <returns>The answer to the target.</returns>
    public delegate uint TargetCallback(uint id);

    /// <summary>
    /// Downloads, runs and talks to a target application.
    /// </summary>
    public class TargetLinkSimulationRouterWrapper : IDisposable
    {
        #region Fields

        /// <summary>A handle that is none.</summary>
        public const uint InvalidHandle = 0;

        private const uint HandleError = 0x0101;
        private const uint DownloadError = 0x0201;
        private const uint LicenseError = 0x0301;

        private static uint lastHandle = InvalidHandle;

        private readonly HashSet<uint> simServers = new HashSet<uint>();
        private readonly HashSet<uint> logins = new HashSet<uint>();
        private IntPtr target;
        private long targetBaseAddress;
        private TargetCallback callback;

        #endregion

        #region Public Methods

        /// <summary>
        /// Initializes a new instance of the <see cref="TargetLinkSimulationRouterWrapper"/> class.
        /// </summary>
        /// <param name="binFolder">The folder of the router's native binaries; the stand-in needs none.</param>
        public TargetLinkSimulationRouterWrapper(string binFolder)
        {
        }

        /// <summary>
        /// Starts a simulator server for a target board: SIL on "hostpc"; any other board is PIL and needs the PIL licence.
        /// </summary>
        public void InitSimServer(ref uint simServerHandle, ProductMode mode, string installationSetInstanceId, string targetBoard, string serialPortXmlFileName)
        {
            if (!string.Equals(targetBoard, "hostpc", StringComparison.OrdinalIgnoreCase))
            {
                throw new LicenseCheckErrorException(LicenseError, "No PIL licence is available for target board '" + targetBoard + "'.");
            }

            simServerHandle = NewHandle();
            this.simServers.Add(simServerHandle);
        }

        /// <summary>
        /// Loads the target application into this process, where it runs.
        /// </summary>
        public void DownloadRun(uint simServerHandle, string targetFileName)
        {
            Check(this.simServers, simServerHandle);
            try
            {
                this.target = NativeLibrary.Load(targetFileName);
            }
            catch (Exception e) when (e is DllNotFoundException || e is BadImageFormatException)
            {
                throw new TLSRBaseException(DownloadError, e.Message);
            }

            foreach (ProcessModule module in Process.GetCurrentProcess().Modules)
            {
                if (module.FileName == Path.GetFullPath(targetFileName))
                {
                    this.targetBaseAddress = module.BaseAddress.ToInt64();
                }
            }
        }

        public void Login(ref uint loginHandle, string targetBoard)
        {
            loginHandle = NewHandle();
            this.logins.Add(loginHandle);
        }

        public void Logout(uint loginHandle)
        {
            Check(this.logins, loginHandle);
            this.logins.Remove(loginHandle);
        }

        public void Reset(uint loginHandle)
        {
            Check(this.logins, loginHandle);
        }

        /// <summary>
        /// Copies data.Length bytes from the target's memory at an address relative to its load address.
        /// </summary>
        public void Read(uint loginHandle, uint address, byte[] data, int typeId, uint count)
        {
            Check(this.logins, loginHandle);
            Marshal.Copy(new IntPtr(this.targetBaseAddress + address), data, 0, data.Length);
        }

        /// <summary>
        /// Copies data.Length bytes to the target's memory at an address relative to its load address.
        /// </summary>
        public void Write(uint loginHandle, uint address, byte[] data, int typeId, uint count)
        {
            Check(this.logins, loginHandle);
            Marshal.Copy(data, 0, new IntPtr(this.targetBaseAddress + address), data.Length);
        }

        /// <summary>
        /// Calls the target's function void f(void) at an address relative to its load address.
        /// </summary>
        public unsafe void CallFunction(uint loginHandle, uint address, SimulatorAddressKind kind)
        {
            Check(this.logins, loginHandle);
            ((delegate* unmanaged<void>)(void*)new IntPtr(this.targetBaseAddress + address))();
        }

        /// <summary>
        /// Keeps the host's callback and hands it to the target through its variable tlsr_callback, where it has one.
        /// </summary>
        public void RegisterCallback(uint loginHandle, TargetCallback callback)
        {
            Check(this.logins, loginHandle);
            this.callback = callback;
            IntPtr variable;
            if (NativeLibrary.TryGetExport(this.target, "tlsr_callback", out variable))
            {
                Marshal.WriteIntPtr(variable, Marshal.GetFunctionPointerForDelegate(this.callback));
            }
        }

        /// <summary>
        /// Stops a simulator server and ends its logins.
        /// </summary>
        public void ReleaseSimServer(ref uint simServerHandle)
        {
            Check(this.simServers, simServerHandle);
            this.simServers.Remove(simServerHandle);
            this.logins.Clear();
            simServerHandle = InvalidHandle;
        }

        /// <summary>
        /// Frees the loaded target.
        /// </summary>
        public void Dispose()
        {
            this.logins.Clear();
            if (this.target != IntPtr.Zero)
            {
                NativeLibrary.Free(this.target);
                this.target = IntPtr.Zero;
            }
        }

        #endregion

        #region Private Methods

        private static uint NewHandle()
        {
            return ++lastHandle;
        }

        private static void Check(HashSet<uint> handles, uint handle)
        {
            if (!handles.Contains(handle))
            {
                throw new TLSRBaseException(HandleError, "Handle " + handle + " is not valid.");
            }
        }

        #endregion
    }
}

namespace torneTec.Veos.Libraries.TargetLinkSimulationRouter.Exceptions
{
    #region Using Directives

    using System;

    #endregion

    /// <summary>
    /// An error of the router, with its error code.
    /// </summary>
    public class TLSRBaseException : Exception
    {
        public TLSRBaseException(uint errorCode, string message) : base(message)
        {
            this.ErrorCode = errorCode;
        }

        public uint ErrorCode { get; private set; }
    }

    /// <summary>
    /// A licence the router needs is not available.
    /// </summary>
    public class LicenseCheckErrorException : TLSRBaseException
    {
        public LicenseCheckErrorException(uint errorCode, string message) : base(errorCode, message)
        {
        }
    }
}
