/*
 * Wraps a native camera factory handle, reached through the static Elvimex_FactoryWrapper calls,
 * and builds a managed tree of transport layers, interfaces and cameras from it. Open must run
 * first to fill FactoryHandle. UpdateDeviceList then closes and drops the cameras and transport
 * layers listed before, enumerates every transport layer, its interfaces and their devices, and
 * fills both the flat CameraList and the per-interface camera lists. For GigE layers with a
 * preferred driver type, devices seen twice with the same MAC address keep only one entry. Close,
 * also reached through Dispose, shuts cameras and layers before the native factory and then zeroes
 * the handle.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Text;
using static VeldaRio.Elvimex_FactoryWrapper;
using System.Windows.Forms;
using log4net;
using log4net.Config;
using System.Reflection;

namespace VeldaRio
{
    public class CFactory : IDisposable
    {

        #region Public Variable

        /// <summary>
        /// Filled by Open through its out parameter and passed to every factory call and to each
        /// CCamera built here; Close sets it back to IntPtr.Zero.
        /// </summary>
        public IntPtr FactoryHandle;

        #endregion

        #region Public Property
        
        /// <summary>
        /// UpdateDeviceList overwrites this with its argument on every call; any value other than
        /// Undefined turns on merging of GigE devices by MAC address.
        /// </summary>
        public EDriverType PreferredDriverType
        {
            set
            {
                _PreferredDriverType = value;
            }

            get
            {
                return _PreferredDriverType;
            }
        }
        /// <summary>
        /// Read at the start of each UpdateDeviceList and sent to J_Factory_EnableForceIp as 1 when
        /// true and 0 when false.
        /// </summary>
        public bool EnableAutoForceIP
        {
            set
            {
                _EnableAutoForceIp = value;
            }

            get
            {
                return _EnableAutoForceIp;
            }
        }
       #endregion

        #region Local Variables

        private readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Flat list of cameras from all transport layers, rebuilt by each UpdateDeviceList; the
        /// same CCamera objects also sit in the CameraList of the interface they were found on.
        /// </summary>
        public List<CCamera> CameraList = new List<CCamera>();
        /// <summary>
        /// Holds only transport layers that ended enumeration with at least one interface that has
        /// cameras.
        /// </summary>
        public List<CTransportLayer> TransportList = new List<CTransportLayer>();
        private EDriverType _PreferredDriverType = EDriverType.Undefined;
        private bool _EnableAutoForceIp = true;
        private bool disposed = false;

        #endregion

        #region Constructor

        public CFactory()
        {
        }

        #endregion
        #region Desconstructor

        /// <summary>
        /// Runs only when Dispose was not called, since Dispose suppresses finalization; it closes
        /// the native factory handle but leaves cameras and transport layers alone.
        /// </summary>
        ~CFactory()
        {
            J_Factory_Close(FactoryHandle);
        }
        #endregion

        #region IDisposable Members

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion

        /// <summary>
        /// Only the disposing path calls Close; the flag is set either way, so a second Dispose
        /// call does nothing.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (!this.disposed)
            {
                if (disposing)
                {
                    Close();
                }
            }
            disposed = true;
        }
            #region Open

            /// <summary>
            /// Passes an empty registry file name to the native open call.
            /// </summary>
            public EFactoryError Open()
        {
            return Open("");
        }

        /// <summary>
        /// The native result is returned as is rather than raised, so the caller must check it
        /// before using the factory.
        /// </summary>
        public EFactoryError Open(string RegistryFile)
        {
            return J_Factory_Open(RegistryFile, out FactoryHandle);
        }
        #endregion

        #region Close
        /// <summary>
        /// Cameras and transport layers, which were built from this factory's handle, are closed
        /// and their lists cleared before the factory handle itself is closed.
        /// </summary>
        public EFactoryError Close()
        {
            if (this.CameraList != null)
            {
                if (CameraList.Count > 0)
                {
                    foreach (CCamera camera in CameraList)
                    {
                        if (camera.IsOpen)
                            camera.Close();
                    }
                    CameraList.Clear();
                }
            }

            if (TransportList != null)
            {
                if (TransportList.Count > 0)
                {                
                    foreach (CTransportLayer TL in TransportList)
                    {
                        TL.Close(false);
                    }
                    TransportList.Clear();
                }              
            }

            EFactoryError ErrorCode = J_Factory_Close(FactoryHandle);
            // Cleared so later calls on this object do not reuse a handle that has already been
            // closed.
            FactoryHandle = IntPtr.Zero;
           
            

            return ErrorCode;
        }
        #endregion

        #region Factory Info Properties
        /// <summary>
        /// Reads the string into a 100-character buffer; Size is passed by reference holding that
        /// capacity, and the native result goes to ThrowFactoryException before the text is
        /// returned.
        /// </summary>
        public string Version
        {
            get
            {              
                StringBuilder TempString = new StringBuilder(100);
                int Size = TempString.Capacity;
                ThrowFactoryException(J_Factory_GetInfo(EFactoryInfoType.Version, TempString, ref Size));
          
                return TempString.ToString();
            }
        }

        /// <summary>
        /// Same buffer and error handling as Version, for a different info type.
        /// </summary>
        public string BuildDate
        {
            get
            {
                StringBuilder TempString = new StringBuilder(100);
                int Size = TempString.Capacity;
                ThrowFactoryException(J_Factory_GetInfo(EFactoryInfoType.BuildDate, TempString, ref Size));

                return TempString.ToString();
            }
        }

        public string BuildTime
        {
            get
            {
                StringBuilder TempString = new StringBuilder(100);
                int Size = TempString.Capacity;
                ThrowFactoryException(J_Factory_GetInfo(EFactoryInfoType.BuildTime, TempString, ref Size));

                return TempString.ToString();
            }
        }

        public string Manufacturer
        {
            get
            {
                StringBuilder TempString = new StringBuilder(100);
                int Size = TempString.Capacity;
                ThrowFactoryException(J_Factory_GetInfo(EFactoryInfoType.Manufacturer, TempString, ref Size));

                return TempString.ToString();
            }
        }
        #endregion

        #region Depricated Methods
        /// <summary>
        /// Kept as a pass-through to UpdateDeviceList with the same argument and result.
        /// </summary>
        public bool UpdateCameraList(EDriverType preferredDriverType)
        {
            return UpdateDeviceList(preferredDriverType);
        }

        /// <summary>
        /// CameraList is created with the object, so the managed count is returned; the native
        /// camera count is asked for only if the public list has been set to null.
        /// </summary>
        public UInt32 NumOfCameras
        {
            get
            {
                UInt32 supposedNumOfCameras = 0;
                if (CameraList != null)
                    return (uint)CameraList.Count;

                ThrowFactoryException(J_Factory_GetNumOfCameras(FactoryHandle, ref supposedNumOfCameras));

                return supposedNumOfCameras;
            }
        }


        /// <summary>
        /// Allocates a byte buffer of NumOfAcksExpected times the marshaled ActionCommandAck size
        /// and pins it so native code can write into it. On success the count handed back through
        /// the ref parameter sets the length of the new AckBufferArray, and each entry is read from
        /// its offset; for example, with 4 expected and 3 returned, structures at offsets 0, S and
        /// 2S are copied, S being the structure size. On failure AckBufferArray is left unchanged.
        /// The pin is released on both paths.
        /// </summary>
        public EFactoryError SendActionCommand(UInt32 DeviceKey, UInt32 GroupKey, UInt32 GroupMask, ref ActionCommandAck[] AckBufferArray, UInt32 NumOfAcksExpected)
        {
            UInt32 NumOfAcksExpectedValue = NumOfAcksExpected;
            int ActionCommandArraySize = (int)NumOfAcksExpected * Marshal.SizeOf(typeof(ActionCommandAck));
            byte[] ArrayOfAcks = new byte[ActionCommandArraySize];
            GCHandle ArrayOfAcksHandle;
            ArrayOfAcksHandle = GCHandle.Alloc(ArrayOfAcks, GCHandleType.Pinned);

            EFactoryError EFactoryErrorResult = J_Factory_SendActionCommand(FactoryHandle, DeviceKey, GroupKey, GroupMask, ArrayOfAcksHandle.AddrOfPinnedObject(), ref NumOfAcksExpectedValue);
            if (EFactoryErrorResult == EFactoryError.Success)
            {
                AckBufferArray = new ActionCommandAck[NumOfAcksExpectedValue];
                for (int Index = 0; Index < NumOfAcksExpectedValue; Index++)
                {
                    IntPtr AckAddress = ArrayOfAcksHandle.AddrOfPinnedObject() + (Index * Marshal.SizeOf(typeof(ActionCommandAck)));
                    AckBufferArray[Index] = (ActionCommandAck)Marshal.PtrToStructure(AckAddress, typeof(ActionCommandAck));
                }

            }
            ArrayOfAcksHandle.Free();

            return EFactoryErrorResult;
        }

        /// <summary>
        /// Sends the command without collecting acknowledgements: a zero pointer and an expected
        /// count of 0 are passed.
        /// </summary>
        public EFactoryError SendActionCommand(UInt32 DeviceKey, UInt32 GroupKey, UInt32 GroupMask)
        {

            UInt32 NumOfAcksExpected = 0;
            return J_Factory_SendActionCommand(FactoryHandle, DeviceKey, GroupKey, GroupMask, IntPtr.Zero, ref NumOfAcksExpected);
        }

        /// <summary>
        /// Reports only equality of MAC addresses: different addresses give -1 whichever order the
        /// arguments come in, and null sorts before any camera.
        /// </summary>
        private class MACComparer : IComparer<CCamera>
        {
            public MACComparer() { }

            public int Compare(CCamera x, CCamera y)
            {
                if (x == null)
                {
                    if (y == null)
                    {
                        return 0;
                    }
                    else
                    {
                        return -1;
                    }
                }
                else
                {
                    if (y == null)
                    {
                        return 1;
                    }
                }
                if (x.MACAddress.Equals(y.MACAddress))
                    return 0;
                else
                    return -1;
            }
        }

        /// <summary>
        /// Undefined means no preference in UpdateDeviceList; Browsable(false) hides it from
        /// property grids.
        /// </summary>
        public enum EDriverType : int
        {
            FilterDriver = 0,
            SocketDriver = 1,
            [Browsable(false)]
            Undefined = 2,
        }

        /// <summary>
        /// The result is the changed flag from J_Factory_UpdateCameraList, not a success flag; most
        /// later native errors are only logged or make the code skip a layer, interface or device.
        /// Returning early when the user answers No leaves CameraList holding only the cameras
        /// found so far, and the current transport layer is never added.
        /// </summary>
        public bool UpdateDeviceList(EDriverType preferredDriverType)
        {
            PreferredDriverType = preferredDriverType;
            EFactoryError EFactoryErrorResult = EFactoryError.Success;
            bool hasChanged = false;
            // Force IP Default Behavior
            if (_EnableAutoForceIp)
            {
                // Force IP will attempt to fix situations when devices are statically configured to be on differing subnets.
                EFactoryErrorResult = J_Factory_EnableForceIp(FactoryHandle, 1);
            }
            else
            {
                EFactoryErrorResult = J_Factory_EnableForceIp(FactoryHandle, 0);
            }

            // hasChanged comes from this call and is what the method finally returns.
            EFactoryErrorResult = J_Factory_UpdateCameraList(FactoryHandle, ref hasChanged);

            if (CameraList != null)
            {
                // Close all the cameras currently existing
                foreach (CCamera cam in CameraList)
                {
                    if (cam.IsOpen)
                        cam.Close();
                }
                // CameraList does not really represent cameras attached.  You need to go to the code
                // below to really know what is actually attached.  Everytime you call UpdateDeviceList
                // you will get a new CameraList.  This means that ANY/ALL existing CCamera and NodeMaps
                // will be stale.  You should really only call UpdateDeviceList when it's really needed.
                CameraList.Clear();
            }

            // Close all the transport layers currently existing
            if (TransportList != null)
            {
                if (TransportList.Count > 0)
                {
                    foreach (CTransportLayer TL in TransportList)
                    {
                        TL.Close(false);
                    }
                    // This clears the lists of cameras, interfaces, and transport layers
                    TransportList.Clear();
                }
            }

            // NumOfTL starts at 0, so no layer is walked unless the native call reports a count.
            UInt32 NumOfTL = 0;
            EFactoryErrorResult = J_GenTL_GetNumberOfTransportLayers(FactoryHandle, ref NumOfTL);
            for (UInt32 TLIndex = 0; TLIndex < NumOfTL; TLIndex++)
            {
                // Get Transport layer ID
                StringBuilder IDBuffer = new StringBuilder(512);
                UInt32 BufferSize = (UInt32)IDBuffer.Capacity;
                IntPtr TLHandle = IntPtr.Zero;

                // Only layers whose lookup succeeds are wrapped; the ID buffer holds 512
                // characters.
                EFactoryErrorResult = J_GenTL_GetTransportLayerByIndex(FactoryHandle, TLIndex, out TLHandle, IDBuffer, BufferSize);
                if (EFactoryErrorResult == EFactoryError.Success)
                {
                    string TLIDString = IDBuffer.ToString();

                    // Built for every layer found but added to TransportList only at the end, and
                    // only if at least one interface with cameras was kept.
                    CTransportLayer TL = new CTransportLayer(TLIDString, TLHandle);

                    // check if TL is gige vision
                    bool bIsTLGigE = false;
                    // bIsTLGigE picks the device branch below: the GigE path with MAC merging, or
                    // the GenTL path that probes each camera by opening it.
                    EFactoryErrorResult = Elvimex_FactoryWrapper.J_Is_GigE_Transport_Layer(TLHandle, ref bIsTLGigE);

                    #region Interfaces
                    // A failed transport-type query asks whether to go on searching.
                    if (EFactoryErrorResult != EFactoryError.Success)
                    {
                        String ErrorMessage = String.Format("Error with J_Is_GigE_Transport_Layer:\n\t{0}\nContinue searching for devices?", GetFactoryErrorString(EFactoryErrorResult));
                        // Shows a modal Windows Forms dialog in the middle of enumeration, so this
                        // method needs to run where a message box can be shown.
                        if (DialogResult.No == MessageBox.Show(ErrorMessage, "Error during enumeration", MessageBoxButtons.YesNo, MessageBoxIcon.Question))
                            return false;
                    }
                    else
                    {
                        bool hasInterfaceListChanged = false;
                        ulong timeOutmS = 100;
                        UInt32 NumOfInterfaces = 0;
                        EFactoryErrorResult = J_GenTL_TLGetNumInterfaces(TLHandle, ref NumOfInterfaces);
                        if (EFactoryErrorResult != EFactoryError.Success)
                        {
                            log.Warn("Factory.UpdateDeviceList: Error with J_GenTL_TLGetNumInterfaces");
                        }
                        else
                        {
                            TL.InterfaceList.Clear();
                            for (UInt32 InterfaceIndex = 0; InterfaceIndex < NumOfInterfaces; InterfaceIndex++)
                            {
                                // BufferSize is passed by reference and may be changed by the
                                // native call, so buffer and size are reset before each interface
                                // ID is read.
                                IDBuffer = new StringBuilder(512);
                                BufferSize = (UInt32)IDBuffer.Capacity;
                                EFactoryErrorResult = J_GenTL_TLGetInterfaceID(TLHandle, InterfaceIndex, IDBuffer, ref BufferSize);
                                String InterfaceIDString = IDBuffer.ToString();
                                if (EFactoryErrorResult == EFactoryError.Success)
                                {
                                    IntPtr InterfaceHandle = IntPtr.Zero;
                                    CInterfaceLayer InterfaceLayer;

                                    EFactoryErrorResult = J_GenTL_GetInterfaceLayerByIndex(TLHandle, InterfaceIndex, ref InterfaceHandle);
                                    if (EFactoryErrorResult == EFactoryError.Success)
                                    {
                                        // Added to the layer's InterfaceList only after its
                                        // devices are walked, and only if it then holds at least
                                        // one camera.
                                        InterfaceLayer = new CInterfaceLayer(InterfaceIDString, TLHandle, InterfaceHandle);

                                        hasInterfaceListChanged = false;
                                        timeOutmS = 100;
                                        // Asks the interface to refresh its device list, waiting
                                        // up to 100 ms.
                                        EFactoryErrorResult = J_GenTL_IFUpdateDeviceList(InterfaceHandle, ref hasInterfaceListChanged, timeOutmS);
                                        if (EFactoryErrorResult != EFactoryError.Success)
                                        {
                                            log.Warn("Factory.UpdateDeviceList: Error with J_GenTL_IFUpdateDeviceList");
                                        }
                                        else
                                        {
                                            #region Devices
                                            UInt32 NumOfDevices = 0;
                                            EFactoryErrorResult = J_GenTL_IFGetNumDevices(InterfaceHandle, ref NumOfDevices);
                                            if (EFactoryErrorResult != EFactoryError.Success)
                                            {
                                                log.Warn("Factory.UpdateDeviceList: Error with J_GenTL_IFGetNumDevices");
                                            }

                                            else
                                            {
                                                InterfaceLayer.CameraList.Clear();
                                                for (UInt32 DeviceIndex = 0; DeviceIndex < NumOfDevices; DeviceIndex++)
                                                {
                                                    IDBuffer = new StringBuilder(512);
                                                    BufferSize = (UInt32)IDBuffer.Capacity;

                                                    // alreadyExisistingCamera marks a GigE duplicate
                                                    // that is kept out of this interface's camera list
                                                    // at the end of the iteration.
                                                    CCamera camera = null;
                                                    bool alreadyExisistingCamera = false;

                                                    // Gige Camera
                                                    if (bIsTLGigE)
                                                    {
                                                        EFactoryErrorResult = J_GenTL_IFGetDeviceName(InterfaceHandle, DeviceIndex, IDBuffer, ref BufferSize);
                                                        // A failed name lookup stops the walk over the rest
                                                        // of this interface's devices, not just this one.
                                                        if (EFactoryErrorResult != EFactoryError.Success)
                                                            break;

                                                        string DeviceIDString = IDBuffer.ToString();

                                                        IDBuffer = new StringBuilder(512);

                                                        IDBuffer.Append("TL=>");
                                                        IDBuffer.Append(TLIDString);
                                                        IDBuffer.Append(" , ");
                                                        IDBuffer.Append("INT=>");
                                                        IDBuffer.Append(InterfaceIDString);
                                                        IDBuffer.Append(" , ");
                                                        IDBuffer.Append("DEV=>");
                                                        IDBuffer.Append(DeviceIDString);
                                                        // With layer ID tl0, interface ID if1 and device ID
                                                        // dev2 the name is "TL=>tl0 , INT=>if1 , DEV=>dev2".
                                                        string UniqueCameraName = IDBuffer.ToString();

                                                        // This GigE constructor takes its arguments in a
                                                        // different order from the GenTL one further down.
                                                        camera = new CCamera(FactoryHandle, UniqueCameraName, TLHandle, InterfaceHandle, DeviceIDString);
                                                        alreadyExisistingCamera = false;

                                                        // If we have a preferred driver type that means that we
                                                        // want either the filter driver or the socket driver
                                                        // instead of the the default.  USB cameras return DriverTpye.Undefined.
                                                        // Since we don't know if the driver is loaded or not, easiest thing
                                                        // is to check to see if an existing camera with the MAC address already exists
                                                        // If it does then replace it with the with the prefered driver type.
                                                        // If not then insert at the end.
                                                        if (PreferredDriverType != EDriverType.Undefined)
                                                        {
                                                            int cameraIndex = 0;
                                                            // After the loop cameraIndex is the matching entry,
                                                            // or equal to CameraList.Count when no camera with
                                                            // this MAC address is listed.
                                                            for (cameraIndex = 0; cameraIndex < CameraList.Count; cameraIndex++)
                                                            {
                                                                if (CameraList[cameraIndex].MACAddress.Equals(camera.MACAddress))
                                                                {
                                                                    alreadyExisistingCamera = true;
                                                                    break;
                                                                }
                                                            }

                                                            if (!alreadyExisistingCamera)
                                                            {
                                                                CameraList.Add(camera);
                                                            }
                                                            else
                                                            {
                                                                // check that the already existing camera is not our prefered driver type
                                                                // and that the new camera driver type is same as the prefered driver
                                                                // so that the already exisiting camera is actually the default driver type.
                                                                if (CameraList[cameraIndex].DriverType != PreferredDriverType
                                                                    && camera.DriverType == PreferredDriverType)
                                                                {
                                                                    // The existing non-preferred entry is swapped for
                                                                    // the preferred-driver camera. The interfaces of
                                                                    // every transport layer enumerated so far are
                                                                    // searched for the old entry.
                                                                    CameraList[cameraIndex] = camera;
                                                                    // need to replace iterface list as well
                                                                    List<CInterfaceLayer> interfaces = TransportList.SelectMany(layer => layer.InterfaceList).Concat(TL.InterfaceList).ToList();
                                                                    for (int index = 0; index < interfaces.Count; index++)
                                                                    {
                                                                        CInterfaceLayer fInterface = interfaces[index];
                                                                        for (int j = 0; j < fInterface.CameraList.Count; j++)
                                                                        {
                                                                            if (fInterface.CameraList[j].MACAddress.Equals(camera.MACAddress))
                                                                            {
                                                                                fInterface.CameraList[j] = camera;
                                                                                // The interface that held the old entry takes the
                                                                                // current interface ID as its name.
                                                                                fInterface.Name = InterfaceIDString;
                                                                                // Only the first match in each interface is
                                                                                // replaced; the search goes on to the other
                                                                                // interfaces.
                                                                                break;
                                                                            }
                                                                        }
                                                                    }
                                                                } // need preffered driver cam but default exisitng
                                                                // if we already have the preffered cam, then we don't
                                                                // need to destroy the extra cam we just made.
                                                            }
                                                        }
                                                        else
                                                        {
                                                            // With no preferred driver every GigE device is
                                                            // listed, even when MAC addresses repeat.
                                                            CameraList.Add(camera);
                                                        }
                                                    }
                                                    else
                                                    {
                                                        // either GenTL interface
                                                        EFactoryErrorResult = J_GenTL_IFGetDeviceName(InterfaceHandle, DeviceIndex, IDBuffer, ref BufferSize);
                                                        if (EFactoryErrorResult != EFactoryError.Success)
                                                            break;

                                                        string DeviceIDString = IDBuffer.ToString();
                                                        IDBuffer = new StringBuilder(512);
                                                        IDBuffer.Append("TL=>");
                                                        IDBuffer.Append(TLIDString);
                                                        IDBuffer.Append(" , ");
                                                        IDBuffer.Append("INT=>");
                                                        IDBuffer.Append(InterfaceIDString);
                                                        IDBuffer.Append(" , ");
                                                        IDBuffer.Append("DEV=>");
                                                        IDBuffer.Append(DeviceIDString);
                                                        string uniqueCameraName = IDBuffer.ToString();

                                                        camera = new CCamera(DeviceIDString, TLHandle, InterfaceHandle, InterfaceIDString, FactoryHandle, uniqueCameraName);

                                                        if (camera != null)
                                                        {
                                                            // open the camera to see if it is open by someone
                                                            EFactoryError errorCode = camera.Open();
                                                            if (errorCode == EFactoryError.Success)
                                                            {
                                                                CameraList.Add(camera);
                                                            }
                                                            else if (EFactoryError.AccessDenied == errorCode)
                                                            {
                                                                if (InterfaceIDString.Contains("Elvimex_VirtualIF"))
                                                                {
                                                                    CameraList.Add(camera);
                                                                }
                                                            }
                                                            else
                                                            {
                                                                log.Warn(string.Format("Factory.UpdateDeviceList: Error {0}==>could not open camera for Transport {1}, Interface {2}, Device {3}.", errorCode, TLIDString, InterfaceIDString, DeviceIDString));
                                                            }

                                                            // Release Camera
                                                            if (camera.IsOpen)
                                                            {
                                                                // be sure to close camera
                                                                camera.Close();
                                                            }


                                                        }
                                                    }
                                                    // GenTL cameras that failed the open probe are still
                                                    // added here, so an interface's list can hold
                                                    // cameras that are missing from the factory's
                                                    // CameraList.
                                                    if ((camera != null) && !alreadyExisistingCamera)
                                                        InterfaceLayer.CameraList.Add(camera);
                                                }
                                                // Interfaces without cameras are dropped.
                                                if (InterfaceLayer.CameraList.Count > 0)
                                                    TL.InterfaceList.Add(InterfaceLayer);
                                            }
                                            #endregion
                                        }
                                    }
                                }
                            }
                            // Layers without kept interfaces are dropped, and their
                            // CTransportLayer objects are not closed here.
                            if (TL.InterfaceList.Count > 0)
                                TransportList.Add(TL);
                        }
                    }
                    #endregion
                }
            }
            return hasChanged;
        }
        #endregion
    }
}
