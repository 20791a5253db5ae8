/*
 * Gives callers read, write and call access to a target program run through the simulation router
 * wrapper, either loaded in this process (host PC, SIL mode) or on a target board. The constructor
 * settles the mode, obtains a wrapper through GetTlsrWrapper, fixes the base address, builds an
 * AddressCalculator from the configured type alignments and imports the symbol table. Memory and
 * call operations serialize on one lock and turn router exceptions into
 * SimulationModuleExecutionException. In board mode, wrappers and handles are cached per target
 * file in a static dictionary shared by all instances; Dispose leaves them in place and Cleanup
 * releases them.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using torneTec.Veos.Common.Libraries.VeosCore;
using torneTec.Veos.Common.Libraries.VeosTypes;
using torneTec.Veos.Components.SimulationModuleManager.Exceptions;
using torneTec.Veos.Components.SimulationModuleManager.Messages;
using torneTec.Veos.Components.SimulationModuleManager.SymbolTable;
using torneTec.Veos.Components.SimulationModuleManager.Utility;
using torneTec.Veos.Libraries.EnvironmentManager;
using torneTec.Veos.Libraries.EnvironmentManager.Exceptions;
using torneTec.Veos.Libraries.TargetLinkSimulationRouter;
using torneTec.Veos.Libraries.TargetLinkSimulationRouter.Exceptions;

namespace torneTec.Veos.Components.SimulationModuleManager.Internal
{
   internal class SimulationModule : ISimulationModule
   {
      #region Fields
      /// <summary>
      /// Server handle, set by InitSimServer or copied from the cache; Dispose and Cleanup compare
      /// it with InvalidHandle to decide whether a release is needed.
      /// </summary>
      private uint simServerHandle;
      /// <summary>
      /// Login handle passed to every read, write, call, reset and callback registration on the
      /// wrapper.
      /// </summary>
      private uint loginHandle;
      private string targetVpuFileName;
      /// <summary>
      /// Serializes this instance's wrapper and memory access; the byte-array methods take it and
      /// then call ReadTargetArray or WriteTargetArray, which take it again, and this works because
      /// Monitor locks are reentrant.
      /// </summary>
      private object accessLock = new object();
      private AddressCalculator addressCalculator;
      private IDictionary<CallbackService, CallbackDelegate> callbacks;
      private ITsmConfiguration tsmConfiguration;
      /// <summary>
      /// Overwritten in the constructor before GetTlsrWrapper runs, which reads it.
      /// </summary>
      private bool isSilMode = true;
      private TargetLinkSimulationRouterWrapper tlsrWrapper;

      // Variable to store existing TlsrWrapper -> one per target file
      private static Dictionary<string, TlsrWrapperInfo> tlsrWrappersInfoDict =
         new Dictionary<string, TlsrWrapperInfo>();
      #endregion

      #region *** Public interface ***
      public SimulationModule(ITsmConfiguration tsmConfiguration,
                              string targetFileName,
                              string symbolTableFileName,
                              string serialPortXmlFileName)
      {
         // An initialization failure is only traced; construction continues, and GetTlsrWrapper
         // later throws SimulationModuleCreateException if no installation context is available.
         if (EnvironmentManager.Instance.IsInitialized == false)
         {
            try
            {
               EnvironmentManager.Instance.Initialize();
            }
            catch (EnvironmentManagerException e)
            {
               SimulatorOutput.WriteLine(e.ToString(), OutputMode.Trace);
            }
         }

         this.tsmConfiguration = tsmConfiguration;

         // Only a TargetBoard of "hostpc", compared case-insensitively, selects SIL mode; any
         // other board is driven through the router as hardware.
         this.isSilMode = string.Compare(tsmConfiguration.TargetBoard, 
            "hostpc", StringComparison.InvariantCultureIgnoreCase) == 0;
         this.targetVpuFileName = targetFileName;

         // Must follow the assignments of isSilMode and targetVpuFileName, since GetTlsrWrapper
         // uses both to choose between the cache and a fresh download.
         this.tlsrWrapper = GetTlsrWrapper(serialPortXmlFileName);

         if (this.isSilMode)
         {
            // local target memory
            foreach (ProcessModule processModule in Process.GetCurrentProcess().Modules)
            {
               // Matches the full module path exactly as given; if no loaded module matches,
               // TargetBaseAddress keeps its default of 0.
               if (processModule.FileName == this.targetVpuFileName)
               {
                  this.TargetBaseAddress = processModule.BaseAddress.ToInt64();
                  break;
               }
            }
         }
         else
         {
            // target memory is the whole address space of the target board
            this.TargetBaseAddress = 0;
         }

         // Maps each configured base type to its alignment; a duplicate BaseType among the
         // configured types makes Add throw.
         Dictionary<BaseType, Alignment> alignmentOfType = new Dictionary<BaseType,Alignment>();

         foreach (ITargetBaseType baseType in tsmConfiguration.TargetBaseTypes.Values)
         {
             alignmentOfType.Add(baseType.Type, baseType.Alignment);
         }

         addressCalculator = new AddressCalculator(alignmentOfType);

         callbacks = new Dictionary<CallbackService, CallbackDelegate>();

         SymbolTable = new SymbolTable.SymbolTable();
         // Import runs last, so a failure here happens after the router connection has already
         // been set up.
         SymbolTable.Import(symbolTableFileName);
      }

      public long TargetBaseAddress { get; private set; }

      public ISymbolTable SymbolTable { get; private set; }

      /// <summary>
      /// Releases the simulation server of each cached board-mode entry and disposes its wrapper; a
      /// router error is traced and rethrown, which stops the loop before later entries are
      /// handled.
      /// </summary>
      public static void Cleanup()
      {
         foreach (var item in tlsrWrappersInfoDict)
         {
            TlsrWrapperInfo tlsrWrapperInfo = item.Value;

            // try to release simulator server handle if not already released
            if (tlsrWrapperInfo.SimServerHandle != TargetLinkSimulationRouterWrapper.InvalidHandle)
            {
               try
               {
                  uint simServerHandle = tlsrWrapperInfo.SimServerHandle;
                  tlsrWrapperInfo.TlsrWrapper.ReleaseSimServer(ref simServerHandle);
                  // Stores the handle as updated by the by-ref release back into the cached info,
                  // where the InvalidHandle check reads it.
                  tlsrWrapperInfo.SimServerHandle = simServerHandle;
               }
               catch (TLSRBaseException e)
               {
                  OffSimMessageForwarder.Submit(new TLSRBaseErrorMessage(e.ErrorCode.ToString(CultureInfo.InvariantCulture)), OffSimMessageType.Trace);
                  throw;
               }
               if (tlsrWrapperInfo.TlsrWrapper != null)
               {
                  tlsrWrapperInfo.TlsrWrapper.Dispose();
               }
            }
         }
      }

      public byte[] ReadTargetValue(uint address, BaseType type)
      {
         return this.ReadTargetArray(address, type, 1);
      }

      public byte[] ReadTargetArray(uint address, BaseType type, int numberOfElements)
      {
         // Buffer size is the element size times the count; e.g. a 4-byte type with
         // numberOfElements 3 gives 12 bytes, which the wrapper fills in place.
         byte[] bytes = new byte[TypeUtility.GetSizeOfType(type) * numberOfElements];

         lock (this.accessLock)
         {
            try
            {
               // The BaseType is passed to the router as its integer code.
               this.tlsrWrapper.Read(this.loginHandle, address, bytes, (int)type, (uint)numberOfElements);
            }
            catch (Exception e)
            {
               // Only router exceptions are traced and wrapped; any other exception propagates
               // unchanged.
               if (e is TLSRBaseException)
               {
                  OffSimMessageForwarder.Submit(new TLSRErrorDetailMessage(e.Message), OffSimMessageType.Trace);
                  throw new SimulationModuleExecutionException("Error during invocation of ReadTargetArray.", e);
               }
               else
               {
                  throw;
               }
            }
         }

         return bytes;
      }

      public void WriteTargetValue(uint address, byte[] value, BaseType type)
      {
         this.WriteTargetArray(address, value, type, 1);
      }

      public void WriteTargetArray(uint address, byte[] values, BaseType type, int numberOfElements)
      {
         lock (this.accessLock)
         {
            try
            {
               // values must already hold numberOfElements elements of type; no size check is made
               // here, and errors are wrapped as in ReadTargetArray.
               this.tlsrWrapper.Write(this.loginHandle, address, values, (int)type, (uint)numberOfElements);
            }
            catch (Exception e)
            {
               if (e is TLSRBaseException)
               {
                  OffSimMessageForwarder.Submit(new TLSRErrorDetailMessage(e.Message), OffSimMessageType.Trace);
                  throw new SimulationModuleExecutionException("Error during invocation of WriteTargetArray.", e);
               }
               else
               {
                  throw;
               }
            }
         }
      }

      /// <summary>
      /// In SIL mode, address is an offset into the loaded module, and numberOfBytes bytes from
      /// source, starting at startIndex, are copied straight to process memory; e.g. base
      /// 0x10000000 and address 0x40 write at 0x10000040. In board mode, the bytes are copied into
      /// a new array and written as Char elements, with numberOfBytes as the element count.
      /// </summary>
      public void WriteByteArray(uint address, byte[] source, int startIndex, int numberOfBytes)
      {
         lock (this.accessLock)
         {
            if (this.isSilMode)
            {
               IntPtr addr = new IntPtr((int)address + this.TargetBaseAddress);
               Marshal.Copy(source, startIndex, addr, numberOfBytes);
            }
            else
            {
               byte[] arr = new byte[numberOfBytes];
               for (int i = 0; i < numberOfBytes; i++)
               {
                  arr[i] = source[i + startIndex];
               }
               this.WriteTargetArray(address, arr, BaseType.Char, numberOfBytes);
            }
         }
      }

      /// <summary>
      /// Mirrors WriteByteArray: SIL mode reads directly from module memory, while board mode reads
      /// numberOfBytes Char elements through the router and copies them into target from startIndex
      /// onward.
      /// </summary>
      public void ReadByteArray(uint address, byte[] target, int startIndex, int numberOfBytes)
      {
         lock (this.accessLock)
         {
            if (this.isSilMode)
            {
               IntPtr addr = new IntPtr((int)address + this.TargetBaseAddress);
               Marshal.Copy(addr, target, startIndex, numberOfBytes);
            }
            else
            {
               byte[] arr = this.ReadTargetArray(address, BaseType.Char, numberOfBytes);
               for (int i = 0; i < numberOfBytes; i++)
               {
                  target[i + startIndex] = arr[i];
               }
            }
         }
      }

      /// <summary>
      /// Calls the target function at address through the router with the default address kind;
      /// errors are handled as in ReadTargetArray.
      /// </summary>
      public void CallTargetFunction(uint address)
      {
         lock (this.accessLock)
         {
            try
            {
               this.tlsrWrapper.CallFunction(this.loginHandle, address, SimulatorAddressKind.Default);
            }
            catch (Exception e)
            {
               if (e is TLSRBaseException)
               {
                  OffSimMessageForwarder.Submit(new TLSRErrorDetailMessage(e.Message), OffSimMessageType.Trace);
                  throw new SimulationModuleExecutionException("Error during invocation of CallTargetFunction.", e);
               }
               else
               {
                  throw;
               }
            }
         }
      }

      /// <summary>
      /// A primitive non-array variable sits exactly at the given address; arrays and other types
      /// are resolved by AddressCalculator from the element path and data type, relative to
      /// address. A null descriptor or element path raises SimulationModuleManagerBaseException
      /// with the submitted message.
      /// </summary>
      public uint DetermineTargetAddress(uint address, IVariableDescriptor variableDescriptor)
      {
         //check data of variableDescriptor
         if (variableDescriptor == null || variableDescriptor.ElementPath == null)
         {
            throw new SimulationModuleManagerBaseException(
               OffSimMessageForwarder.Submit(new SimulationModuleVarDescError(), OffSimMessageType.Trace));
         }

         if (variableDescriptor.DataType is IPrimitiveDataTypeDescriptor && variableDescriptor.DataType.ArrayWidth == 0)
         {
            return address;
         }

         return this.addressCalculator.ComputeAddress(
            variableDescriptor.ElementPath,
            variableDescriptor.DataType,
            address);
      }

      /// <summary>
      /// A second delegate for the same service is combined with the existing one, so Callback
      /// invokes all of them in registration order.
      /// </summary>
      public void AddCallback(CallbackService service, CallbackDelegate callback)
      {
         if (!this.callbacks.ContainsKey(service))
         {
            this.callbacks.Add(service, callback);
         }
         else
         {
            CallbackDelegate d = this.callbacks[service];
            this.callbacks.Remove(service);
            d += callback;
            this.callbacks.Add(service, d);
         }
      }

      /// <summary>
      /// SIL mode releases this instance's own server and disposes the wrapper. Board mode only
      /// logs out, leaving the shared wrapper and server in the static cache for Cleanup.
      /// </summary>
      public void Dispose()
      {
         lock (this.accessLock)
         {
            if (this.isSilMode)
            {
               // try to release simulator server handle if not already released
               if (this.simServerHandle != TargetLinkSimulationRouterWrapper.InvalidHandle)
               {
                  try
                  {
                     this.tlsrWrapper.ReleaseSimServer(ref this.simServerHandle);
                  }
                  catch (TLSRBaseException e)
                  {
                     OffSimMessageForwarder.Submit(new TLSRErrorDetailMessage(e.Message), OffSimMessageType.Trace);
                     OffSimMessageForwarder.Submit(new TLSRBaseErrorMessage(e.ErrorCode.ToString(CultureInfo.InvariantCulture)), OffSimMessageType.Trace);
                     throw;
                  }
               }
               if (this.tlsrWrapper != null)
               {
                  this.tlsrWrapper.Dispose();
               }
            }
            else // (if HW Mode)
            {
               if (simServerHandle != TargetLinkSimulationRouterWrapper.InvalidHandle)
               {
                  try
                  {
                     this.tlsrWrapper.Logout(loginHandle);
                  }
                  catch (TLSRBaseException e)
                  {
                     OffSimMessageForwarder.Submit(new TLSRErrorDetailMessage(e.Message), OffSimMessageType.Trace);
                     OffSimMessageForwarder.Submit(new TLSRBaseErrorMessage(e.ErrorCode.ToString(CultureInfo.InvariantCulture)), OffSimMessageType.Trace);
                     throw;
                  }
               }
            }
         }
      }
      #endregion

      #region *** Private functions ***

      /// <summary>
      /// In board mode, an existing cache entry for the target file is reused: its handles are
      /// copied, a new login is made, the target is reset and this instance's Callback is
      /// registered, with no download. Otherwise a new wrapper is created, the server is started
      /// for the installation set, the target file is downloaded and run, and login and callback
      /// registration follow; board-mode wrappers are then added to the cache.
      /// </summary>
      private TargetLinkSimulationRouterWrapper GetTlsrWrapper(string serialPortXmlFileName)
      {
         TargetLinkSimulationRouterWrapper tlsrWrapper = null;

         // in case of HW Mode, check if TlsrWrapper  object already exists
         if (!this.isSilMode && tlsrWrappersInfoDict.ContainsKey(this.targetVpuFileName))
         {
            // Get already existing TlsrWrapper object and handles
            TlsrWrapperInfo tlsrWrapperInfo = tlsrWrappersInfoDict[targetVpuFileName];
            this.simServerHandle = tlsrWrapperInfo.SimServerHandle;
            this.loginHandle = tlsrWrapperInfo.LoginHandle;
            tlsrWrapper = tlsrWrapperInfo.TlsrWrapper;

            // Login updates this instance's loginHandle by reference; the cached entry keeps the
            // handle it was stored with.
            tlsrWrapper.Login(ref loginHandle, this.tsmConfiguration.TargetBoard);
            tlsrWrapper.Reset(this.loginHandle);
            tlsrWrapper.RegisterCallback(this.loginHandle, this.Callback);
         }

         // TlsrWrapper not already created
         if (tlsrWrapper == null)
         {
            // Router binaries are looked up under SimEngine\Bin beneath the simulator root.
            tlsrWrapper = new TargetLinkSimulationRouterWrapper(
               Path.Combine(SimulatorCore.TsmRoot, "SimEngine", "Bin"));

            try
            {
               if (EnvironmentManager.Instance.IsInstallationContextAvailable)
               {
                  string installationSetInstanceId = EnvironmentManager.Instance.InstallationContext.InstallationSetInstanceGuid.ToString();
                  tlsrWrapper.InitSimServer(
                     ref this.simServerHandle,
                     ProductMode.RTI,
                     installationSetInstanceId,
                     this.tsmConfiguration.TargetBoard,
                     serialPortXmlFileName);
                  tlsrWrapper.DownloadRun(this.simServerHandle, this.targetVpuFileName);
                  tlsrWrapper.Login(ref this.loginHandle, this.tsmConfiguration.TargetBoard);
                  tlsrWrapper.RegisterCallback(this.loginHandle, this.Callback);
               }
               else
               {
                  throw new SimulationModuleCreateException("Could not find installation context.");
               }
            }
            catch (LicenseCheckErrorException e)
            {
               OffSimMessageForwarder.Submit(new TLSRErrorDetailMessage(e.Message), OffSimMessageType.Trace);
               // Submit returns the message text, which is reused in both the log line and the
               // exception.
               string pilLicenseCheckFailed = OffSimMessageForwarder.Submit(new PilLicenseCheckFailed(), OffSimMessageType.Trace);
               SimulatorOutput.WriteLine(SimulationModuleManagerComponent.ModuleName, pilLicenseCheckFailed + "Exception: " + e.ToString(), OutputMode.Error);
               throw new SimulationModuleCreateException(pilLicenseCheckFailed);
            }
            catch (TLSRBaseException e)
            {
               OffSimMessageForwarder.Submit(new TLSRErrorDetailMessage(e.Message), OffSimMessageType.Trace);
               StringBuilder errorCode = new StringBuilder();
               // Formats the error code as eight lowercase hex digits; e.g. 255 becomes
               // "0x000000ff".
               errorCode.AppendFormat("0x{0:x8}", e.ErrorCode);
               string downloadError = OffSimMessageForwarder.Submit(new DownloadError(this.targetVpuFileName, errorCode.ToString()), OffSimMessageType.Trace);
               SimulatorOutput.WriteLine(SimulationModuleManagerComponent.ModuleName, downloadError + "Exception: " + e.ToString(), OutputMode.Error);
               throw new SimulationModuleCreateException(downloadError);
            }

            // if HW Mode
            // add TlsrWrapper with all its handles to TlsrWrapper dictionary 
            if (!this.isSilMode)
            {
               TlsrWrapperInfo tlsrWrapperInfo = new TlsrWrapperInfo();
               tlsrWrapperInfo.LoginHandle = this.loginHandle;
               tlsrWrapperInfo.SimServerHandle = this.simServerHandle;
               tlsrWrapperInfo.TlsrWrapper = tlsrWrapper;

               // Indexer assignment replaces any earlier entry for the same target file instead of
               // throwing.
               tlsrWrappersInfoDict[targetVpuFileName] = tlsrWrapperInfo;
            }
         }

         return tlsrWrapper;
      }

      /// <summary>
      /// The top byte of id selects the service, and the low 24 bits are passed to its delegates;
      /// e.g. id 0x02000015 yields service value 0x02000000 and argument 0x15. Returns 0 when a
      /// delegate was registered, and 1 after tracing when none was.
      /// </summary>
      private uint Callback(uint id)
      {
         uint callbackResult = 1;
         CallbackService callbackService = (CallbackService)(id & 0xff000000);
         if (this.callbacks.ContainsKey(callbackService))
         {
            this.callbacks[callbackService].Invoke(this, id & 0x00ffffff);
            callbackResult = 0;
         }
         else
         {
            OffSimMessageForwarder.Submit(new CallbackServiceNotDefinedErrorMessage(((uint)callbackService).ToString(CultureInfo.InvariantCulture)), OffSimMessageType.Trace);
         }

         return callbackResult;
      }

      #endregion
   }
}
