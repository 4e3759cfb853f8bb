/*
 * Opens and closes the connection to one camera through the native factory library, and exposes
 * what it learns along the way as properties backed by cached fields. Both Open overloads funnel
 * into OpenEx, which either attaches to an existing GenTL local device or opens the camera by
 * CameraID, falling back to read-only access if control is denied. OpenEx then reads configuration
 * strings, device nodes and two device registers, registers node-change callbacks, starts the
 * status and event threads and restores the saved window rectangle before it finally sets _IsOpen.
 * Close undoes this in roughly reverse order and releases the pinned image copies and the LUT. The
 * Config* properties reveal their cached strings only while _IsOpen is true, whereas IsBayerCamera
 * and UserName query the live device when open and fall back to cached values otherwise.
 */
using System;
using System.Threading;
using System.Runtime.InteropServices;
using System.Net;
using System.Windows.Forms;
using System.ComponentModel;
using System.Drawing;
using System.Text;
using System.Xml.Serialization;
using System.IO;
using log4net;
using static VeldaRio.Elvimex_FactoryWrapper;


namespace VeldaRio
{
    /// <summary>
    ///     CCamera class encapsulates the functionality available for a camera
    /// </summary>
    public partial class CCamera : IDisposable, ITaggedObject
    {
        /// <summary>
        /// Becomes true only as the very last step of a successful OpenEx and false again in Close,
        /// so any OpenEx call that returns an error partway leaves it false.
        /// </summary>
        [DisplayName("Camera connection Open?")]
        [Description("Flag showing if the camera connection has been opened successfully")]
        [Category("Camera information")]
        public Boolean IsOpen
        {
            get { return _IsOpen; }
        }

        /// <summary>
        /// OpenEx sets this to whether the read-only retry succeeded after control access was
        /// denied, and Close resets it to false; the setter only stores the flag and makes no call
        /// to the camera.
        /// </summary>
        [DisplayName("Camera connection Open as ReadOnly?")]
        [Category("Camera information")]
        [Description("Flag showing if the camera connection has been opened as ReadOnly mode or not")]
        public Boolean IsReadOnly
        {
            get { return bReadOnly; }
            set { bReadOnly = value; }
        }

        /// <summary>
        /// OpenEx sets this to Connected after a successful open, and Close sets it to
        /// Disconnected.
        /// </summary>
        [Category("Camera information")]
        [Description("Camera connection status.\nThis status is maintained based on event from the Transport Layer")]
        [DisplayName("Camera connection status")]
        public EDeviceConnectionType ConnectionStatus
        {
            get { return _ConnectionStatus; }
        }

        /// <summary>
        /// Close reads this flag first and calls StopImageAcquisition when it is set, so
        /// acquisition is stopped before callbacks and threads are torn down.
        /// </summary>
        [Category("Image Acquisition")]
        [DisplayName("Image acquisition running?")]
        [Description("Flag showing if the camera is currently streaming images to the PC")]
        public Boolean IsAcquisitionRunning
        {
            get { return _IsAcquisitionRunning; }
        }

        [Category("Image Acquisition")]
        [DisplayName("Last frame available")]
        [Description("Flag showing if the last received frame is stored so it can be saved later using SaveLastFrame()")]
        public bool IsLastFrameAvailable
        {
            get { return _IsLastFrameAvailable; }
        }

        /// <summary>
        /// Property used for accessing the last received and pre-processed image (LUT, color transform and Bayer conversion) - Read only
        /// </summary>
        [Category("Image Acquisition")]
        [Description("Get a copy of the last received frame (after any processing such as transformations and LUT has been applied)")]
        [DisplayName("Get last frame copy")]
        [Browsable(false)]
        public ImageInfo LastFrameCopy
        {
            // Returns a snapshot rather than the internal buffer: the bytes behind
            // LastImageInfo.ImageBuffer are copied into a new managed array, that array is pinned,
            // and a fresh ImageInfo pointing at it is filled with the same metadata.
            get
            {
                // First check if the LastImageInfo contains a valid image
                if (LastImageInfo.ImageBuffer != IntPtr.Zero)
                {
                    ImageInfo Info = new ImageInfo();

                    // Make a copy of the image (pre-processed) buffer stored internally in LastImageInfo
                    byte[] buffer = new byte[LastImageInfo.ImageSize];
                    // Convert.ToInt32 throws OverflowException if ImageSize exceeds
                    // Int32.MaxValue; for example, an ImageSize of 786432 copies exactly 786432
                    // bytes from the start of the internal buffer.
                    Marshal.Copy(LastImageInfo.ImageBuffer, buffer, 0, Convert.ToInt32(LastImageInfo.ImageSize));
                    // Make sure the "new" buffer is pinned so the garbage collector can't touch it
                    if (LastImageInfoCopyGch.IsAllocated)
                        LastImageInfoCopyGch.Free();
                    // Only one pinned copy is kept per property: reading it again frees the
                    // previous handle, so the ImageBuffer of an earlier returned ImageInfo is no
                    // longer pinned and must not be used after the next read or after Close, which
                    // frees this handle too.
                    LastImageInfoCopyGch = GCHandle.Alloc(buffer, GCHandleType.Pinned);
                    Info.ImageBuffer = LastImageInfoCopyGch.AddrOfPinnedObject();

                    // Copy the rest of the ImageInfo data to the "new" ImageInfo structure
                    Info.ImageSize = LastImageInfo.ImageSize;
                    // The metadata fields are copied one by one so the returned ImageInfo
                    // describes the copied bytes exactly as LastImageInfo describes the original;
                    // a field added to ImageInfo needs a matching line here to be carried over.
                    Info.SizeX = LastImageInfo.SizeX;
                    Info.SizeY = LastImageInfo.SizeY;
                    Info.OffsetX = LastImageInfo.OffsetX;
                    Info.OffsetY = LastImageInfo.OffsetY;
                    Info.PaddingX = LastImageInfo.PaddingX;
                    Info.ImageStatus = LastImageInfo.ImageStatus;
                    Info.PixelFormat = LastImageInfo.PixelFormat;
                    Info.BlockID = LastImageInfo.BlockID;

                    // Return the copy 
                    return Info;
                }
                else
                {
                    // With no stored image the getter returns a new, unfilled ImageInfo instead of
                    // throwing, and the existing pinned copy is left untouched.
                    return new ImageInfo();
                }
            }
        }

        /// <summary>
        /// Property used for accessing the last received but yet to be processed (LUT, color transform and Bayer conversion) - Read only
        /// </summary>
        [Category("Image Acquisition")]
        [Description("Get a copy of the last received frame directly from the camera")]
        [DisplayName("Get last RAW frame copy")]
        [Browsable(false)]
        public ImageInfo LastRawFrameCopy
        {
            // Uses the same copy-and-pin procedure as LastFrameCopy, but reads from
            // LastRawImageInfo and pins through its own handle, LastRawImageInfoCopyGch. Reading
            // the raw copy therefore does not unpin a processed copy obtained earlier, and vice
            // versa.
            get
            {
                // First check if the LastRawImageInfo contains a valid image
                if (LastRawImageInfo.ImageBuffer != IntPtr.Zero)
                {
                    ImageInfo Info = new ImageInfo();

                    // Make a copy of the image buffer stored internally in LastRawImageInfo
                    byte[] buffer = new byte[LastRawImageInfo.ImageSize];
                    Marshal.Copy(LastRawImageInfo.ImageBuffer, buffer, 0, Convert.ToInt32(LastRawImageInfo.ImageSize));
                    // Make sure the "new" buffer is pinned so the garbage collector can't touch it
                    if (LastRawImageInfoCopyGch.IsAllocated)
                        LastRawImageInfoCopyGch.Free();
                    LastRawImageInfoCopyGch = GCHandle.Alloc(buffer, GCHandleType.Pinned);
                    Info.ImageBuffer = LastRawImageInfoCopyGch.AddrOfPinnedObject();

                    // Copy the rest of the ImageInfo data to the "new" ImageInfo structure
                    Info.ImageSize = LastRawImageInfo.ImageSize;
                    Info.SizeX = LastRawImageInfo.SizeX;
                    Info.SizeY = LastRawImageInfo.SizeY;
                    Info.OffsetX = LastRawImageInfo.OffsetX;
                    Info.OffsetY = LastRawImageInfo.OffsetY;
                    Info.PaddingX = LastRawImageInfo.PaddingX;
                    Info.ImageStatus = LastRawImageInfo.ImageStatus;
                    Info.PixelFormat = LastRawImageInfo.PixelFormat;
                    Info.BlockID = LastRawImageInfo.BlockID;

                    // Return the copy
                    return Info;
                }
                else
                {
                    return new ImageInfo();
                }
            }
        }

        [Category("Camera information")]
        [Description("Flag showing if the camera is sending images in Bayer format to the PC")]
        [DisplayName("Bayer color camera?")]
        public bool IsBayerCamera
        {
            // When the connection is open, the pixel format is re-read from the device on every
            // access and the cached _IsBayerCamera is refreshed; when it is closed, the value
            // cached by OpenEx or an earlier read is returned without any native call.
            get
            {
                IntPtr hNode = IntPtr.Zero;

                if (_IsOpen)
                {
                    EFactoryError err = J_Camera_GetNodeByName(CameraHandle, "PixelFormat", out hNode);

                    if (err == EFactoryError.Success)
                    {
                        StringBuilder str = new StringBuilder(100);
                        UInt32 iSize = (UInt32)str.Capacity;

                        // The 100-character StringBuilder bounds the value that can be read; iSize
                        // carries that capacity in and is passed by reference so the call can
                        // update it.
                        err = J_Node_GetValueString(hNode, false, str, ref iSize);

                        if (err == EFactoryError.Success)
                        {
                            // The test is a case-insensitive substring match: "BayerRG8" becomes
                            // "BAYERRG8" and contains "BAY", giving true, while "Mono8" gives
                            // false.
                            if (str.ToString().ToUpper().Contains("BAY"))
                            {
                                _IsBayerCamera = true;
                            }
                            else
                                _IsBayerCamera = false;
                        }
                    }
                    else if (err == EFactoryError.InvalidParameter)
                    {
                        // InvalidParameter from the node lookup skips ThrowFactoryException and
                        // returns the cached flag unchanged.
                        return _IsBayerCamera;
                    }

                    // Every path except the InvalidParameter one passes the latest err, whether it
                    // came from the lookup or from the value read, to ThrowFactoryException before
                    // the cached flag is returned.
                    ThrowFactoryException(err);
                }

                return _IsBayerCamera;
            }
        }

        /// <summary>
        /// The setter just stores the value and does not check whether acquisition is running, so a
        /// change only matters to code that reads _AcquisitionStartFlag afterwards.
        /// </summary>
        [Category("Image Acquisition")]
        [DisplayName("Image acquisition start flag")]
        [Description("Flag determining how to start the Image Acquisition. It must be set before calling StartImageAcquisition()")]
        public EAcqStartFlags AcquisitionStartFlag
        {
            get
            {
                return _AcquisitionStartFlag;
            }
            set
            {
                _AcquisitionStartFlag = value;
            }
        }

        #region Information obtained through J_Factory_GetCameraInfo

        /// <summary>
        /// On the factory path of OpenEx, this ID is what J_Camera_OpenEx uses to choose the camera
        /// to open.
        /// </summary>
        [Description("Unique camera ID obtained using the J_Factory_GetCameraIDByIndex()")]
        [DisplayName("Unique camera ID")]
        [Category("Camera information")]
        public string CameraID
        {
            get { return _CameraID; }
        }

        [Description("Manufacturer Name obtained using the J_Factory_GetCameraInfo(). The camera does not need to be opened.")]
        [Category("Camera information")]
        [DisplayName("Camera manufacturer?")]
        public string Manufacturer
        {
            get { return _Manufacturer; }
        }

        [DisplayName("Camera model")]
        [Category("Camera information")]
        [Description("Model Name obtained using the J_Factory_GetCameraInfo(). The camera does not need to be opened.")]
        public string ModelName
        {
            get { return _ModelName; }
        }

        [Description("GigE Vision Device Class. This indicated the streaming capabilities of the device introduced in GigE Vision 1.2")]
        [DisplayName("Device Class")]
        [Category("Camera information")]
        public EDeviceClass DeviceClass
        {
            get { return _DeviceClass; }
        }

        [Category("Camera information")]
        [Description("IP Address obtained using the J_Factory_GetCameraInfo(). The camera does not need to be opened.")]
        [DisplayName("IP address")]
        public string IPAddress
        {
            get { return _IPAddress; }
        }

        /// <summary>
        /// Besides being shown here, the MAC address names both the per-camera RGB settings file
        /// and the saved live-video window rectangle file, so a different value makes those reads
        /// and writes use a different file.
        /// </summary>
        [Description("MAC address obtained using the J_Factory_GetCameraInfo(). The camera does not need to be opened.")]
        [Category("Camera information")]
        [DisplayName("MAC address")]
        public string MACAddress
        {
            get { return _MACAddress; }
        }

        [Description("Used-defined Name obtained using the J_Factory_GetCameraInfo(). The camera does not need to be opened.")]
        [Category("Camera information")]
        [DisplayName("User-defined name")]
        public string UserName
        {
            // When open, DeviceUserID is read through GetNodeValue and written back into
            // _UserName, so the cache follows name changes made on the device. A null result or a
            // closed connection returns the last cached name, which OpenEx also fills.
            get
            {
                if (IsOpen)
                {
                    object UserId = GetNodeValue("DeviceUserID");
                    if (UserId != null)
                    {
                        object Id = UserId.ToString();
                        if (Id != null)
                        {
                            _UserName = Id.ToString();
                        }
                    }
                    else
                    {
                        return _UserName;
                    }
                }
                return _UserName;
            }
        }

        [DisplayName("Serial number")]
        [Description("Serial Number obtained using the J_Factory_GetCameraInfo(). The camera does not need to be opened.")]
        [Category("Camera information")]
        public string SerialNumber
        {
            get { return _SerialNumber; }
        }

        [DisplayName("Network interface ID")]
        [Category("Camera information")]
        [Description("Interface ID obtained using the J_Factory_GetCameraInfo(). The camera does not need to be opened.")]
        public string InterfaceID
        {
            get { return _InterfaceID; }
        }

        [Category("Camera information")]
        [DisplayName("Driver type")]
        [Description("Drivertype derived from the InterfaceID (For instance SocketDriver or FilterDriver)")]
        public CFactory.EDriverType DriverType
        {
            get { return _DriverType; }
        }

        /// <summary>
        /// Filled by OpenEx through J_Camera_GetNumOfDataStreams and reset to 0 by Close.
        /// </summary>
        [Description("Number of Data Streams available for the camera")]
        [DisplayName("Data stream count")]
        [Category("Camera information")]
        public UInt32 NumOfDataStreams
        {
            get { return _NumOfDataStreams; }
        }
        #endregion Information obtained through J_Factory_GetCameraInfo

        #region Information from configuration file (XML-file)

        /// <summary>
        /// Like every Config* property below, this returns a fixed placeholder text while closed
        /// instead of the cached string. The field is filled by OpenEx and not cleared by Close, so
        /// this guard is what hides values from an earlier connection.
        /// </summary>
        [Description("Model Name read from the Configuration file (XML-file).")]
        [DisplayName("Camera model")]
        [Category("Camera configuration information (from XML-file)")]
        public string ConfigModelName
        {
            get
            {
                if (!_IsOpen)
                    return "Camera Connection Not Open";

                return _ConfigModelName;
            }
        }

        [Category("Camera configuration information (from XML-file)")]
        [DisplayName("Camera vendor")]
        [Description("Vendor Name read from the Configuration file (XML-file)")]
        public string ConfigVendorName
        {
            get
            {
                if (!_IsOpen)
                    return "Camera Connection Not Open";

                return _ConfigVendorName;
            }
        }

        [DisplayName("Tooltip")]
        [Category("Camera configuration information (from XML-file)")]
        [Description("Tooltip read from the Configuration file (XML-file)")]
        public string ConfigToolTip
        {
            get
            {
                if (!_IsOpen)
                    return "Camera Connection Not Open";

                return _ConfigToolTip;
            }
        }

        [DisplayName("Standard name space")]
        [Description("Standard Name Space read from the Configuration file (XML-file)")]
        [Category("Camera configuration information (from XML-file)")]
        public string ConfigStandardNameSpace
        {
            get
            {
                if (!_IsOpen)
                    return "Camera Connection Not Open";

                return _ConfigStandardNameSpace;
            }
        }

        [Description("GenApi Version read from the Configuration file (XML-file)")]
        [DisplayName("GenApi version")]
        [Category("Camera configuration information (from XML-file)")]
        public string ConfigGenApiVersion
        {
            get
            {
                if (!_IsOpen)
                    return "Camera Connection Not Open";

                return _ConfigGenApiVersion;
            }
        }

        [DisplayName("GenICam schema version")]
        [Description("GenICam Schema Version read from the Configuration file (XML-file)")]
        [Category("Camera configuration information (from XML-file)")]
        public string ConfigSchemaVersion
        {
            get
            {
                if (!_IsOpen)
                    return "Camera Connection Not Open";

                return _ConfigSchemaVersion;
            }
        }

        [DisplayName("Device version")]
        [Category("Camera configuration information (from XML-file)")]
        [Description("Camera Device Version read from the Configuration file (XML-file)")]
        public string ConfigDeviceVersion
        {
            get
            {
                if (!_IsOpen)
                    return "Camera Connection Not Open";

                return _ConfigDeviceVersion;
            }
        }

        /// <summary>
        /// For ProductGuid, VersionGuid and the other optional entries, a failed
        /// J_Camera_GetConfigInfo call during OpenEx leaves the field at its previous value without
        /// making Open fail; only ModelName and VendorName are mandatory.
        /// </summary>
        [Description("Unique Product GUID read from the Configuration file (XML-file). This GUID string will be uniquely identifying the camera product type")]
        [DisplayName("Product GUID")]
        [Category("Camera configuration information (from XML-file)")]
        public string ConfigProductGuid
        {
            get
            {
                if (!_IsOpen)
                    return "Camera Connection Not Open";

                return _ConfigProductGuid;
            }
        }

        [Category("Camera configuration information (from XML-file)")]
        [DisplayName("Version GUID")]
        [Description("Configuration File Version GUID read from the Configuration file (XML-file). This GUID string will be uniquely identifying the Configuration File Version")]
        public string ConfigVersionGuid
        {
            get
            {
                if (!_IsOpen)
                    return "Camera Connection Not Open";

                return _ConfigVersionGuid;
            }
        }
        #endregion Information from configuration file (XML-file)


        #region Basic functionality for opening and closing a camera

        /// <summary>
        /// Opens a connection to the camera
        /// 
        /// The default access flag used is "control" mode which allows all settings (features) to be changed
        /// and a Multicast IP-address is not selected (0)
        /// 
        /// </summary>
        /// <returns>Returns EFactoryError.Success if successfully</returns>
        public EFactoryError Open()
        {
            // Default is always to open the camera connection in Control mode
            // ManifestEntrySelector is taken as one-based and turned into the zero-based URL index
            // that OpenEx expects.
            return OpenEx(EDeviceAccessFlags.Control, 0, ManifestEntrySelector - 1);
        }

        /// <summary>
        /// Opens a connection to the camera
        /// 
        /// Control and Multicast access flags to be used can be given.
        /// With the given Multicast IP-address (in network encoding format)
        /// </summary>
        /// <param name="OpenFlags"></param>
        /// <param name="McIP"></param>
        /// <returns></returns>
        public EFactoryError Open(EDeviceAccessFlags OpenFlags, UInt32 McIP)
        {
            // Ignores the manifest selector and always asks OpenEx for URL index 0, the first
            // entry the camera reports.
            return OpenEx(OpenFlags, McIP, 0);
        }

        /// <summary>
        /// Opens a connection to the camera
        /// 
        /// Control and Multicast access flags to be used can be given.
        /// With the given Multicast IP-address (in network encoding format)
        /// and the index to the specific Urls that the camera supports 
        /// </summary>
        /// <param name="OpenFlags"></param>
        /// <param name="McIP"></param>
        /// <param name="index"></param>
        /// <returns></returns>
        public EFactoryError OpenEx(EDeviceAccessFlags OpenFlags, UInt32 McIP, UInt32 index)
        {
            // Calling any Open overload on an already open camera reports Success and changes
            // nothing; new access flags or indexes are ignored until Close has been called.
            if (_IsOpen)
                return EFactoryError.Success;

            EFactoryError err = EFactoryError.Success;
            // iNumberOfURLs starts at 1, which is the value the range check sees when DevGetPort
            // fails and the count query is skipped; the catch below also resets it to 1.
            UInt32 iNumberOfURLs = 1;
            UInt32 iURLIndex = index;

            // A non-zero m_hLocalDevice selects the GenTL path, where the camera port is taken
            // from that local device and the CameraID-based open in the else branch is not used.
            if (IntPtr.Zero != m_hLocalDevice)
            {
                // Let the Factory library control the GenTL call to J_GenTL_DevGetPort(), J_GenTL_GetNumPortURLs(), J_GenTL_GetPortURLInfo()
                err = J_GenTL_DevGetPort(m_hLocalDevice, ref CameraHandle);

                try
                {
                    // Each GenTL step runs only if the previous one succeeded, so err ends up
                    // holding the first failure.
                    if (EFactoryError.Success == err)
                        err = J_GenTL_GetNumPortURLs(CameraHandle, ref iNumberOfURLs);

                    // A camera that reports zero URLs makes OpenEx return InvalidParameter
                    // immediately.
                    if (iNumberOfURLs <= 0)
                        return EFactoryError.InvalidParameter;

                    // Now set the desired URL to be used for Control
                    if (EFactoryError.Success == err)
                    {
                        // An index at or beyond the URL count is rejected with InvalidParameter:
                        // with 2 URLs, indexes 0 and 1 are accepted and 2 is not. Open() reaches
                        // here with ManifestEntrySelector - 1, so a selector of 1 picks URL 0.
                        if (iURLIndex >= 0 && iURLIndex < iNumberOfURLs)
                        {
                            err = J_GenTL_GetPortURLInfo(CameraHandle, iURLIndex);
                        }
                        else
                        {
                            return EFactoryError.InvalidParameter;
                        }
                    }
                }
                catch (System.EntryPointNotFoundException)
                {
                    // We are probably running an older Factory Library
                    // where GenTL.J_GenTL_GetPortURLInfo is not yet supported
                    // => Default to normal control access method
                    iNumberOfURLs = 1;
                }

                // GigE event creation is the last GenTL step and runs only when err is still
                // Success after the port and URL steps.
                if (EFactoryError.Success == err)
                    err = J_GenTL_GigE_CreateEvents(CameraHandle);
            }
            else
            {
                // The factory path needs both IFHandle and TLHandle to be non-zero; without
                // either, OpenEx returns NotInitialized before any native open call.
                if (IntPtr.Zero == IFHandle || IntPtr.Zero == TLHandle)
                    return EFactoryError.NotInitialized;

                // Open the camera connection - at this point a SocketDriver should have been loaded and opened.
                err = J_Camera_OpenEx(FactoryHandle, CameraID, out CameraHandle, OpenFlags, McIP, iURLIndex);

                // If control access is denied, the open is retried once in ReadOnly mode with the
                // same multicast address and URL index. IsReadOnly records whether that retry
                // succeeded, and a failed retry leaves its error in err.
                if (err == EFactoryError.AccessDenied)
                {
                    err = J_Camera_OpenEx(FactoryHandle, CameraID, out CameraHandle, EDeviceAccessFlags.ReadOnly, McIP, iURLIndex);
                    IsReadOnly = EFactoryError.Success == err;
                }

                // Even though we can control, we still should use GenTL to initialize special communication interface such as Ring Buffer Driver
                if (EFactoryError.Success == err)
                {
                    // After a successful open the local device handle is fetched; a failure or a
                    // zero handle makes OpenEx return InvalidHandle.
                    IntPtr hLocalDevice = IntPtr.Zero;
                    err = J_Camera_GetLocalDeviceHandle(CameraHandle, ref hLocalDevice);
                    if (!(EFactoryError.Success == err) || IntPtr.Zero == hLocalDevice)
                        return EFactoryError.InvalidHandle;

                    LocalDevice = hLocalDevice;
                    m_ParentLocalDevice = new CLocalDevice(DisplayName, LocalDevice);
                    if (m_ParentLocalDevice != null)
                    {
                        // Load local device settings from file
                        m_ParentLocalDevice.LoadSettings();
                        // The CLocalDevice wrapper has its saved settings loaded and is given a
                        // back reference to this camera; Close later saves those settings and
                        // drops the wrapper.
                        m_ParentLocalDevice.RemoteCamera = this;

                        // A DeviceEndianess of 0 marks the device as not big-endian; any other
                        // value leaves m_IsBigEndian as it was.
                        if (m_ParentLocalDevice.DeviceEndianess == 0)
                            m_IsBigEndian = false;
                    }
                }
            }

            // Read information about the camera from the connection handle
            if (EFactoryError.Success == err)
            {
                // First get the camera information from the configuration file
                StringBuilder str = new StringBuilder(100);
                // One 100-character buffer is reused for every string read below. iSize is reset
                // to the capacity before each call because it is passed by reference and the
                // previous call may have changed it.
                UInt32 iSize = (UInt32)str.Capacity;

                // Get the Model Name of the camera
                iSize = (UInt32)str.Capacity;
                // ModelName and VendorName are mandatory: if either cannot be read, OpenEx returns
                // that error and the camera is not marked open.
                err = J_Camera_GetConfigInfo(CameraHandle, EConfInfoType.ModelName, str, ref iSize);
                if (EFactoryError.Success != err)
                {
                    return err;
                }
                _ConfigModelName = str.ToString();

                // Get the Vendor Name of the camera
                iSize = (UInt32)str.Capacity;
                err = J_Camera_GetConfigInfo(CameraHandle, EConfInfoType.VendorName, str, ref iSize);
                if (EFactoryError.Success != err)
                {
                    return err;
                }
                _ConfigVendorName = str.ToString();


                // Get the Tool Tip
                iSize = (UInt32)str.Capacity;
                // From here on the configuration entries are optional; a failure only leaves the
                // matching field unchanged, and err is overwritten by the next call.
                err = J_Camera_GetConfigInfo(CameraHandle, EConfInfoType.ToolTip, str, ref iSize);
                if (EFactoryError.Success == err)
                    _ConfigToolTip = str.ToString();

                // Get the Standard Name Space GenICam uses.
                iSize = (UInt32)str.Capacity;
                err = J_Camera_GetConfigInfo(CameraHandle, EConfInfoType.StandardNameSpace, str, ref iSize);
                if (EFactoryError.Success == err)
                    _ConfigStandardNameSpace = str.ToString();

                // Get the GenApi Version expected in the "XML-Configuration" file
                iSize = (UInt32)str.Capacity;
                err = J_Camera_GetConfigInfo(CameraHandle, EConfInfoType.GenApiVersion, str, ref iSize);
                if (EFactoryError.Success == err)
                    _ConfigGenApiVersion = str.ToString();

                // Get the Schema Version expected in the "XML-Configuration" file
                iSize = (UInt32)str.Capacity;
                err = J_Camera_GetConfigInfo(CameraHandle, EConfInfoType.SchemaVersion, str, ref iSize);
                if (EFactoryError.Success == err)
                    _ConfigSchemaVersion = str.ToString();

                // Get the device version from the "XML-Configuration" file
                iSize = (UInt32)str.Capacity;
                err = J_Camera_GetConfigInfo(CameraHandle, EConfInfoType.DeviceVersion, str, ref iSize);
                if (EFactoryError.Success == err)
                    _ConfigDeviceVersion = str.ToString();

                // Get the device GUID used to identify the "XML-Configuration" file
                iSize = (UInt32)str.Capacity;
                err = J_Camera_GetConfigInfo(CameraHandle, EConfInfoType.ProductGuid, str, ref iSize);
                if (EFactoryError.Success == err)
                    _ConfigProductGuid = str.ToString();

                // Get the device version GUID used to identify the "XML-Configuration" file
                iSize = (UInt32)str.Capacity;
                err = J_Camera_GetConfigInfo(CameraHandle, EConfInfoType.VersionGuid, str, ref iSize);
                if (EFactoryError.Success == err)
                    _ConfigVersionGuid = str.ToString();


                // Get the Model Name from the camera
                IntPtr hNode;
                // Only the result of the value read decides whether _ModelName is updated;
                // otherwise it keeps its previous value.
                err = J_Camera_GetNodeByName(CameraHandle, "DeviceModelName", out hNode);

                iSize = (UInt32)str.Capacity;
                err = J_Node_GetValueString(hNode, false, str, ref iSize);
                if (EFactoryError.Success == err)
                    _ModelName = str.ToString();

                // Get the User Name from the camera
                err = J_Camera_GetNodeByName(CameraHandle, "DeviceUserID", out hNode);

                // DeviceUserID is read the same way into _UserName, which gives the UserName
                // property a cached value to fall back on.
                iSize = (UInt32)str.Capacity;
                err = J_Node_GetValueString(hNode, false, str, ref iSize);
                if (EFactoryError.Success == err)
                    _UserName = str.ToString();

                // Now check if the camera is a Bayer color camera
                err = J_Camera_GetNodeByName(CameraHandle, "PixelFormat", out hNode);

                // PixelFormat decides the Bayer flag with the same "BAY" substring rule as
                // IsBayerCamera; a successful lookup followed by a failed value read leaves the
                // flag unchanged.
                if (EFactoryError.Success == err)
                {
                    iSize = (UInt32)str.Capacity;
                    err = J_Node_GetValueString(hNode, false, str, ref iSize);
                    if (EFactoryError.Success == err)
                    {
                        if (str.ToString().ToUpper().Contains("BAY"))
                        {
                            _IsBayerCamera = true;
                        }
                        else
                            _IsBayerCamera = false;
                    }
                }
                else if (err == EFactoryError.InvalidParameter)
                {
                    // A camera without a PixelFormat node (InvalidParameter) is treated as
                    // non-Bayer, while any other lookup error aborts OpenEx.
                    _IsBayerCamera = false;
                }
                else
                {
                    return err;
                }

                if (_IsBayerCamera)
                {
                    // Bayer cameras load rgbSetting from RGB_ followed by _MACAddress and .xml,
                    // inside the folder named by the SDK data environment variable. If that
                    // variable is unset, GetEnvironmentVariable returns null and the path starts
                    // directly with the backslash.
                    RGBSettings.LoadSettings(ref rgbSetting, Environment.GetEnvironmentVariable("ELVIMEX_SDK_DATA") + "\\RGB_" + _MACAddress + ".xml");
                }

                // Without a FactoryHandle, the stream count is read through the GenTL local device
                // handle, otherwise through CameraHandle; a failure here aborts OpenEx.
                if (IntPtr.Zero == FactoryHandle)
                {
                    err = J_Camera_GetNumOfDataStreams(m_hLocalDevice, ref _NumOfDataStreams);
                }
                else
                {
                    err = J_Camera_GetNumOfDataStreams(CameraHandle, ref _NumOfDataStreams);
                }

                if (EFactoryError.Success != err)
                {
                    return err;
                }

                //Get the frequency at which the DeviceTimestamp register is incremented (64-bit)
                byte[] bufTickFrq = new byte[8];
                // The register is read into a pinned 8-byte managed buffer so the native call can
                // write into it; the handle is freed right after, whether or not the read
                // succeeded.
                GCHandle gchTickFrq = GCHandle.Alloc(bufTickFrq, GCHandleType.Pinned);
                IntPtr ptrTickFrq = gchTickFrq.AddrOfPinnedObject();
                UInt32 iSizeTickFrq = 8;

                if (!m_bIsGeneric)
                {
                    // The register is read only when m_bIsGeneric is false. HostToNetworkOrder
                    // reverses the byte order on a little-endian host, turning the GigE Vision
                    // big-endian register into a host-order value; on failure, _TickFrequency
                    // keeps its previous value.
                    EFactoryError errTickFrq = J_Camera_ReadData(CameraHandle, 2364, ptrTickFrq, ref iSizeTickFrq);
                    if (errTickFrq == EFactoryError.Success)
                        _TickFrequency = Convert.ToUInt64(System.Net.IPAddress.HostToNetworkOrder(Marshal.ReadInt64(ptrTickFrq)));
                }
                gchTickFrq.Free();


                // Get current DeviceClass by reading the bootstrap register at address 0x0004
                byte[] bufDeviceClass = new byte[4];
                GCHandle gchDeviceClass = GCHandle.Alloc(bufDeviceClass, GCHandleType.Pinned);
                IntPtr ptrDeviceClass = gchDeviceClass.AddrOfPinnedObject();
                UInt32 iSizeDeviceClass = 4;

                if (!m_bIsGeneric)
                {
                    EFactoryError errDeviceClass = J_Camera_ReadData(CameraHandle, 4, ptrDeviceClass, ref iSizeDeviceClass);
                    if (errDeviceClass == EFactoryError.Success)
                    {
                        // After byte-order conversion, >> binds tighter than &, so the class is
                        // taken from bits 1 and 2: a converted value of 6 gives (6 >> 1) & 3 = 3,
                        // and 4 gives 2. The result is cast straight to EDeviceClass.
                        int deviceClass = System.Net.IPAddress.HostToNetworkOrder(Marshal.ReadInt32(ptrDeviceClass)) >> 1 & 3;
                        _DeviceClass = (EDeviceClass)deviceClass;
                    }
                }

                // Freed outside the m_bIsGeneric check because the buffer is pinned on every path.
                gchDeviceClass.Free();

                // Create an event node list of nodes to monitor
                CreateNodeEventList();

                // The status becomes Connected after the node callbacks are in place and before
                // the status and event threads are started.
                _ConnectionStatus = EDeviceConnectionType.Connected;

                if (!m_bIsGeneric)
                {
                    // Cameras with m_bIsGeneric set get neither thread, yet Close still calls both
                    // terminate methods whenever _IsOpen is set.
                    CreateConnectionStatusThread();
                    CreateGEVEventThread();
                }

                // The saved window rectangle is restored before _IsOpen is set; a missing or
                // unreadable file keeps the current rectangle.
                LoadFrameWindow();

                // Setting _IsOpen last means every early return above leaves the camera reported
                // as closed, so a later Open call runs the full sequence again.
                _IsOpen = true;
            }
            // If the open branch failed, err is its error and none of the information reading ran;
            // reaching this line after it succeeded always means Success.
            return err;
        }

        /// <summary>
        /// Rebuilds _NodeEventList from scratch. It first unregisters and clears any previous
        /// entries, then walks every node of the camera by index and keeps only those whose EventID
        /// is non-empty, registering the shared change callback on each.
        /// </summary>
        private void CreateNodeEventList()
        {
            // Make sure the list is empty before creating a new list
            ClearNodeEventList();

            EFactoryError err = EFactoryError.Success;
            UInt32 numNodes = 0;
            
            // If the node count cannot be read and numNodes stays 0, the list simply stays empty.
            err = J_Camera_GetNumOfNodes(CameraHandle, ref numNodes);

            if (numNodes > 0)
            {
                IntPtr hNode;

                // Run through the list of nodes found and find the ones that has the EventID attribute
                for (UInt32 i = 0; i < numNodes; i++)
                {
                    err = J_Camera_GetNodeByIndex(CameraHandle, i, out hNode);

                    if (EFactoryError.Success == err)
                    {
                        // A new 512-character buffer is used for each node; a failed EventID read
                        // skips that node.
                        StringBuilder str = new StringBuilder(512);
                        UInt32 iSize = (UInt32)str.Capacity;
                        err = J_Node_GetEventID(hNode, str, ref iSize);

                        if (EFactoryError.Success == err)
                        {
                            if (!str.ToString().Equals(""))
                            {
                                // The delegate is created once and kept in a field, which keeps it
                                // reachable for as long as native code holds it as a registered
                                // callback; every event node shares this one instance.
                                if (myNodeChangeDelegate == null)
                                {
                                    myNodeChangeDelegate = new NodeChangeDelegate(myNodeEventFunction);
                                }
                                
                                // The node is added to the list before registration, so
                                // ClearNodeEventList later unregisters it even if
                                // J_Node_RegisterCallback fails here.
                                _NodeEventList.Add(new CNode(hNode));
                                
                                // Register the callback function with the node
                                err = J_Node_RegisterCallback(hNode, myNodeChangeDelegate);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Registering null removes each node's callback before the list is emptied; clearing first
        /// would lose the handles needed to unregister.
        /// </summary>
        private void ClearNodeEventList()
        {
            foreach (CNode Node in _NodeEventList)
            {
                // Ensure that the callback is no longer registered
                J_Node_RegisterCallback(Node.NodeHandle, null);
            }
            _NodeEventList.Clear();
        }

        /// <summary>
        /// Closes connection to the camera and releases all resources
        /// </summary>
        /// <returns>Returns EFactoryError.Success if successfully</returns>
        public EFactoryError Close()
        {
            // Teardown order matters. Acquisition is stopped first, then node callbacks and the
            // status and event threads are removed while the handle is still valid, and only then
            // are local-device settings saved and the native connection closed.
            if (_IsAcquisitionRunning)
            {
                StopImageAcquisition();
            }

            // Callbacks and threads exist only after a successful OpenEx, so they are torn down
            // only when _IsOpen is set.
            if (_IsOpen)
            {
                ClearNodeEventList();

                TerminateConnectionStatusThread();
                TerminateGEVEventThread();
            }

            // Local-device settings are saved whenever a wrapper exists, before the handle it
            // belongs to is closed.
            if(m_ParentLocalDevice != null)
                m_ParentLocalDevice.SaveSettings();

            EFactoryError err = EFactoryError.Success;

            // When a GenTL local device handle exists, that handle is closed, otherwise
            // CameraHandle is. Both fields are zeroed afterwards, so a second Close makes no
            // native close call.
            if (IntPtr.Zero != LocalDevice)
            {
                err = J_Camera_Close(LocalDevice);
            }
            else if (IntPtr.Zero != CameraHandle)
            {
                err = J_Camera_Close(CameraHandle);
            }

            LocalDevice = IntPtr.Zero;
            CameraHandle = IntPtr.Zero;

            m_ParentLocalDevice = null;

            // For a camera that was never fully opened, Close stops here and returns Success after
            // releasing the handles, and the J_Camera_Close result is not returned.
            if (false == _IsOpen)
                return EFactoryError.Success;

            _IsOpen = false;

            _ConnectionStatus = EDeviceConnectionType.Disconnected;

            // Free async recorded images
            FreeAsyncRecordedImages();

            // The LUT is freed while holding _LutMonitorObject, so it cannot be released while
            // another thread holds the same lock.
            Monitor.Enter(_LutMonitorObject);
            J_Image_FreeLUT(ref _LUT);
            Monitor.Exit(_LutMonitorObject);

            // Release any memory allocated
            if (LastImageInfoGch.IsAllocated)
                LastImageInfoGch.Free();

            // All four pinned handles, including those behind LastFrameCopy and LastRawFrameCopy,
            // are freed here, so ImageInfo copies handed out earlier must not be used after Close.
            if (LastImageInfoCopyGch.IsAllocated)
                LastImageInfoCopyGch.Free();

            if (LastRawImageInfoGch.IsAllocated)
                LastRawImageInfoGch.Free();

            if (LastRawImageInfoCopyGch.IsAllocated)
                LastRawImageInfoCopyGch.Free();

            // Zeroing the image sizes leaves the stored ImageInfo records describing no data.
            ConvertedImageInfo.ImageSize = 0;
            LastImageInfo.ImageSize = 0;
            LastRawImageInfo.ImageSize = 0;

            _NumOfDataStreams = 0;

            // The read-only flag is cleared so a value left by a read-only fallback does not carry
            // into the next connection.
            bReadOnly = false;

            // Returns the J_Camera_Close result, or Success if no handle was set.
            return err;
        }

        #endregion Basic functionality for opening and closing a camera

        #region Image display functionality

        /// <summary>
        /// The setter only stores b_ColorInterpolate; it makes no native call, and the change takes
        /// effect wherever the flag is next read.
        /// </summary>
        [DisplayName("Enable Color Interpolation")]
        [Description("Enable Color Interpolation")]
        [Category("Image Display")]
        public bool EnableColorInterpolation
        {
            get
            {
                return b_ColorInterpolate;
            }
            set
            {
                b_ColorInterpolate = value;
            }
        }

        /// <summary>
        /// Stored in myColorInterpolationAlgorithm with no validation and no native call.
        /// </summary>
        [DisplayName("Color Interpolation Algorithm")]
        [Description("Select Bayer Color Interpolation Algorithm to be used for Image Display and Image Save")]
        [Category("Image Display")]
        public EColorInterpolationAlgorithm ColorInterpolationAlgorithm
        {
            get
            {
                return myColorInterpolationAlgorithm;
            }
            set
            {
                myColorInterpolationAlgorithm = value;
            }
        }
        #endregion Image display functionality

        #region Window event handling functionality for updating "Live Video Window"

        /// <summary>
        /// On every resize, the image offset of both the normal window and the alpha-channel window
        /// is reset to the origin.
        /// </summary>
        private void VideoForm_Resize(object sender, EventArgs e)
        {
            POINT pt = new POINT(0, 0);
            J_Image_SetImageOffset(WindowHandle, ref pt, 10);
            J_Image_SetImageOffset(WindowHandle_AlphaChannel, ref pt, 10);
        }


        #endregion Window event handling functionality for updating "Live Video Window"

        #region Saving the camera view window rectangle state

        /// <summary>
        /// Writes _LiveVideoWindowRectangle as XML to FrameWindow_ followed by the MAC address, in
        /// the SDK data folder, overwriting any earlier file; LoadFrameWindow reads the same path.
        /// </summary>
        private void SaveFrameWindow()
        {
            XmlSerializer mySerializer = new XmlSerializer(typeof(Rectangle));
            // The window rectangle is stored per camera, in a file keyed by MAC address under the
            // ELVIMEX_SDK_DATA folder.
            using (StreamWriter myWriter = new StreamWriter(Environment.GetEnvironmentVariable("ELVIMEX_SDK_DATA") + "\\FrameWindow_" + _MACAddress + ".xml"))
            {
                mySerializer.Serialize(myWriter, _LiveVideoWindowRectangle);
            }
        }

        /// <summary>
        /// Restores _LiveVideoWindowRectangle from the file written by SaveFrameWindow; when the
        /// file does not exist, nothing changes.
        /// </summary>
        private void LoadFrameWindow()
        {
            FileStream readFileStream = null;
            Rectangle myRectangle = new Rectangle(0, 0, 0, 0);

            if (File.Exists(Environment.GetEnvironmentVariable("ELVIMEX_SDK_DATA") + "\\FrameWindow_" + _MACAddress + ".xml"))
            {
                XmlSerializer mySerializer = new XmlSerializer(typeof(Rectangle));
                try
                {
                    readFileStream = new FileStream(Environment.GetEnvironmentVariable("ELVIMEX_SDK_DATA") + "\\FrameWindow_" + _MACAddress + ".xml", FileMode.Open);
                    // The four fields are copied only after deserialization succeeds, so a corrupt
                    // file leaves the rectangle as it was.
                    myRectangle = (Rectangle)mySerializer.Deserialize(readFileStream);

                    _LiveVideoWindowRectangle.X = myRectangle.X;
                    _LiveVideoWindowRectangle.Y = myRectangle.Y;
                    _LiveVideoWindowRectangle.Width = myRectangle.Width;
                    _LiveVideoWindowRectangle.Height = myRectangle.Height;

                    readFileStream.Close();
                }
                catch (Exception)
                {
                }
                finally
                {
                    // Any exception is swallowed, so a bad window file never makes OpenEx fail,
                    // and the stream is closed here if it was opened.
                    if (readFileStream != null)
                        readFileStream.Close();
                }
            }
        }

        #endregion Saving the camera view window rectangle state

        #region Passing of image events to the .NET Framework

        /// <summary>
        ///     Define a public event call "NewImageDelegate"
        ///     This event can be used bye the client of this class to subscribe for new images 
        /// </summary>
        public event ImageCallBack NewImageDelegate;

        /// <summary>
        ///     Define a public event call "ViewWindowEventDelegate"
        ///     This event can be used by the client of this class to subscribe for view window events
        /// </summary>
        public event ImageViewWindowDelegate ViewWindowEventDelegate;

        #endregion Passing of image events to the .NET Framework
    }
}
