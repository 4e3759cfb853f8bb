using System;
using System.Collections.Generic;
using System.Text;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Forms;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using System.Drawing;
using System.Diagnostics;
using System.ComponentModel;
using System.Threading;
using System.Timers;
using log4net;
using log4net.Util;
using System.Reflection;

namespace VeldaRio
{
    /// <summary>
    /// Wrapper for a camera
    /// Handles communication with Elvimex_Factory.dll
    /// </summary>
    /// 

    public partial class CCamera : IDisposable, ITaggedObject
    {

        #region Variables
        /// <summary>
        /// Limit on the busy-skip count used when live display skips images because the stream
        /// channel is busy.
        /// </summary>
        private const int MAX_BUSY_COUNT = 100;
        /// <summary>
        /// Number of awaiting buffers above which the stream counts as busy for display skipping.
        /// </summary>
        private const int MAX_NUM_AWAITING = 2;
        private Stopwatch stopWatch = new Stopwatch();
        private System.Timers.Timer myFrameCounterTimer = new System.Timers.Timer();
        private TimeSpan currentClockTimeSpan;
        private TimeSpan previousClockTimeSpan;
        private AverageCounter myAverageCounter = new AverageCounter(10);
        private AverageCounter myAverageDisplayCounter = new AverageCounter(10);
        private int FramesCounted = 0;
        private int FramesDisplayed = 0;

        /// <summary>
        /// The first timer tick only resets the counters
        /// </summary>
        private bool SkipFirst = true;

        private Thread m_streamThread = null;
        private Thread m_connectionThread = null;
        private List<GCHandle> AquBufferList = new List<GCHandle>();
        private List<IntPtr> AquBufferIDList = new List<IntPtr>();
        private AutoResetEvent StreamEvent = new AutoResetEvent(false);
        private AutoResetEvent ConnectionEvent = new AutoResetEvent(false);
        private AutoResetEvent GEVEventEvent = new AutoResetEvent(false);
        private int m_iValidBuffers = 0;
        private StreamWork m_Work = null;
        private ConnectionStatusWork m_ConnectionStatusWork = null;
        private Thread m_GEVEventThread = null;
        private GEVEventWork m_GEVEventWork = null;
        private Thread m_ScriptThread = null;
        private ScriptWork m_ScriptWork = null;
        private object displayLock = new object();
        private bool bReadOnly = false;
        private IntPtr _ChildWindowHandle = IntPtr.Zero;
        private GCHandle LastImageInfoGch;
        private GCHandle LastImageInfoCopyGch;
        private GCHandle LastRawImageInfoGch;
        private GCHandle LastRawImageInfoCopyGch;

        /// <summary>
        /// Save the last received (converted to RGB) Elvimex_FactoryWrapper.ImageInfo
        /// </summary>
        private Elvimex_FactoryWrapper.ImageInfo ConvertedImageInfo = new Elvimex_FactoryWrapper.ImageInfo();
        /// <summary>
        /// Last received (converted to RGB) Elvimex_FactoryWrapper.ImageInfo . This is the one being displayed in the Live Video.
        /// </summary>
        private Elvimex_FactoryWrapper.ImageInfo LastImageInfo = new Elvimex_FactoryWrapper.ImageInfo();

        /// <summary>
        /// Last received (raw from camera) Elvimex_FactoryWrapper.ImageInfo. 
        /// </summary>
        private Elvimex_FactoryWrapper.ImageInfo LastRawImageInfo = new Elvimex_FactoryWrapper.ImageInfo();

        /// <summary>
        /// DEBUG: Log4Net ILog
        /// </summary>
        private readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Memory streams of recorded images. Only available for cameras of DeviceClass GEV (Since Factory v2.5.1)
        /// </summary>
        private List<Elvimex_FactoryWrapper.ImageInfo> _RecordedImageList = new List<Elvimex_FactoryWrapper.ImageInfo>();

        /// <summary>
        /// GC-Handles to memory streams of recorded images. Only available for cameras of DeviceClass GEV (Since Factory v2.5.1)
        /// </summary>
        private List<GCHandle> _RecordedImageListGCHandles = new List<GCHandle>();

        /// <summary>
        /// Lock/Critical Section for the recorded image stuff in the Camera class
        /// </summary>
        private object _RecordedImagesLock = new object();

        private bool m_EnableMulticasting = false;
        private uint m_MulticastAddress = 0;

        /// <summary>
        /// Image Acquisition Buffer Count. Specifies the number of internal buffers to use. 
        /// </summary>
        private uint m_AcquisitionBufferCount;

        /// <summary>
        /// Manifest Entry Selector ( 1...n )
        /// This feature is used for cameras supporting multi stream
        /// </summary>
        private uint m_ManifestEntrySelector;

        /// <summary>
        /// Synchronize the remote (camera) and local (NIC) settings before starting streaming
        /// </summary>
        private bool m_SyncRemoteAndLocalDevices;

        /// <summary>
        /// Automatic determine imagesize from stream
        /// This variable replaces the _bDynamicImageSizeSupport variable. Since this variable
        /// only determines if the image size should be set by the NIC driver OR read from the stream itself.
        /// </summary>
        private bool m_StreamDefinesPayloadSize = false;

        /// <summary>
        /// ParallelProcessingMode - High performance multithreding during aquisition . GEV cameras only
        /// </summary>
        private Elvimex_FactoryWrapper.EParallelProcessingMode m_ParallelProcessingMode = Elvimex_FactoryWrapper.EParallelProcessingMode.Disabled;

        public CLocalDevice m_ParentLocalDevice;

        private RGBSettings rgbSetting = new RGBSettings();

        /// <summary>
        /// DisplayDuringAcquisition    falls FALSE, sind alle ViewWindow Parameter unwirksam 
        /// </summary>
        private bool m_bEnableDisplayDuringAcquisition = true;

        /// <summary>
        /// MultiSpecralDisplay wird in newDisplayCallbackFunc ausgewertet, wenn ein MultiSpectralfilter verwendet wird.
        /// Wird mit der Einführung von MultiSpectralFilter aktueller Standard
        /// </summary>
        private bool m_bEnableMultiSpectralDisplay = true;

        /// <summary>
        /// Currently true when image recording is running
        /// Get is fast - Set is slow
        /// We must use physical variable until we are completely sure that the Record function has started running
        /// </summary>
        private bool _ImageRecordingRunning = false;

        /// <summary>
        /// Number of images to record. -1 -> Record until Stop
        /// </summary>
        private int _ImagesToBeRecordedCount = 0;

        /// <summary>
        /// Total number of recorded images
        /// </summary>
        private int _TotalRecordedImageCount = 0;

        /// <summary>
        /// Number of images to skip (Async recording)
        /// </summary>
        private int _ImagesSkipCount = 0;

        /// <summary>
        /// Number of images skipped (Async recording)
        /// </summary>
        private int _ImagesSkippedCount = 0;

        /// <summary>
        /// The mode used for Asynchronous recording 
        /// </summary>
        private AsyncImageRecordingMode _AsyncImageRecordingMode = AsyncImageRecordingMode.List;

        private int _BusySkipCount = 0;

        /// <summary>
        /// User defined object attached to the camera
        /// </summary>
        private object _Tag;

        /// <summary>
        /// Measured frame rates
        /// </summary>
        private double _FramesPerSecond;
        private double _FramesDisplayedPerSecond;

        /// <summary>
        /// Information about the last received image
        /// </summary>
        private uint _ImageSize;
        private uint _SizeX;
        private uint _SizeY;
        private uint _OffsetX;
        private uint _OffsetY;
        private uint _PaddingX;
        private uint _ImageStatus;
        private ulong _TimeStamp;
        private ulong _BlockId;
        private ulong _TickFrequency;
        private uint _MissingPackets;
        private ulong _FrameCounter;
        private uint _TotalMissingPackets;

        /// <summary>
        /// Handle to output window.
        /// Experimental
        /// </summary>
        public IntPtr FactoryHandle = IntPtr.Zero;

        /// <summary>
        /// Connected handle to CApacity instance
        /// </summary>
        public IntPtr CameraHandle = IntPtr.Zero;

        /// <summary>
        /// Connected handle to CStream instance.
        /// </summary>
        public IntPtr StreamHandle = IntPtr.Zero;

        /// <summary>
        /// Handle to IVW - ImageViewWindow
        /// </summary>
        public IntPtr WindowHandle = IntPtr.Zero;

        /// <summary>
        /// Handle to IVW - ImageViewWindow for Alpha Channel 
        /// </summary>
        public IntPtr WindowHandle_AlphaChannel = IntPtr.Zero;

        /// <summary>
        /// The temporary holder of converted alpha channel images before displaying.
        /// Only used when calling Elvimex_FactoryWrapper.J_Image_MAlpha 
        /// </summary>
        private Elvimex_FactoryWrapper.ImageInfo ImageInfoAlphaChannel = new Elvimex_FactoryWrapper.ImageInfo();

        /// <summary>
        /// When true - the Alpha channel will be displayed in a different Live Video Window (defined by WindowHandle_AlphaChannel)
        /// </summary>
        private bool AllowAlphaDisplay = true;

        /// <summary>
        /// Whether the live video will be stretched or not.
        /// </summary>
        private bool _StretchLiveVideo = true;

        /// <summary>
        /// Manages opening/restoring of Live Video window
        /// </summary>
        private bool _RestoreLiveVideoWindow = true;

        /// <summary>
        /// The Live Video window size and location. if LiveVideoWindowRectangle.Width == 0 then size and location is unknown
        /// </summary>
        private Rectangle _LiveVideoWindowRectangle = new Rectangle(0, 0, 0, 0);

        //application frame size the buffer display to
        Elvimex_FactoryWrapper.RECT frameWindowReadFromVL = new Elvimex_FactoryWrapper.RECT(0, 0, 0, 0);

        /// <summary>
        /// X-Zoom of the Live Video Window in percent (100 percent equals 1:1)
        /// </summary>
        private double ZoomRatioX = 100.0;

        /// <summary>
        /// Y-Zoom of the Live Video Window in percent (100 percent equals 1:1)
        /// </summary>
        private double ZoomRatioY = 100.0;

        /// <summary>
        /// Enabling zooming in the Live Video Window - uses Mouse actions to zoom
        /// </summary>
        private bool _EnableMouseZoom = false;

        /// <summary>
        /// Enables Mouse Cursor in the Live Video window
        /// </summary>
        private bool _EnableMouseCursorDisplay = false;

        /// <summary>
        ///  Image offset when zooming the image in the display
        /// </summary>
        Elvimex_FactoryWrapper.POINT ImageOffset = new Elvimex_FactoryWrapper.POINT(0, 0);

        /// <summary>
        /// Used to track changing of ROI in order to update Live Window
        /// </summary>
        private Size AcquisitionSize = new Size();

        /// <summary>
        /// Skip images if the Stream Channel is too busy. This will result in only displaying every Xth image
        /// </summary>
        private bool _SkipImageDisplayWhenBusy = true;

        /// <summary>
        /// Rotate before displaying if true
        /// </summary>
        private bool _bRotateImage = false;

        /// <summary>
        /// Rotation type used for displaying and recording
        /// </summary>
        private Elvimex_FactoryWrapper.ERotateType _ImageRotateType = Elvimex_FactoryWrapper.ERotateType.Rotate180Deg;

        /// <summary>
        /// Flip horizontally before displaying if true
        /// </summary>
        private bool _bFlipImageHorizontally = false;

        /// <summary>
        /// Flip vertically before displaying if true
        /// </summary>
        private bool _bFlipImageVertically = false;

        /// <summary>
        /// LUT operation before displaying if true. The LUT to apply should be updated through '_LUT'
        /// </summary>
        private bool _bEnableLUT = false;

        /// <summary>
        /// LUT to apply before displaying if '_bEnableLUT' is true
        /// </summary>
        private Elvimex_FactoryWrapper.LUTInfo _LUT;

        /// <summary>
        /// Monitor object for '_LUT'
        /// </summary>
        private object _LutMonitorObject = new object();

        /// <summary>
        /// Connection status of the camera object:
        /// Unknown, toUnreachable, toReachable
        /// </summary>
        protected Elvimex_FactoryWrapper.EDeviceConnectionType _ConnectionStatus = Elvimex_FactoryWrapper.EDeviceConnectionType.Disconnected;

        /// <summary>
        /// True while Acquisition is Started
        /// </summary>
        protected bool _IsOpen = false;

        /// <summary>
        /// True when Image Acquisition is running
        /// </summary>
        private bool _IsAcquisitionRunning = false;

        private Elvimex_FactoryWrapper.EAcqStartFlags _AcquisitionStartFlag = Elvimex_FactoryWrapper.EAcqStartFlags.NEXT_IMAGE;

        /// <summary>
        /// Used for re-opening the display if acquisition is started again after it was stopped.
        /// </summary>
        private bool _IsLastFrameAvailable = false;

        /// <summary>
        /// Set to uint.MaxValue for infinite or another value to specify finite number of images to be acquired
        /// </summary>
        private uint _AcquisitionCount = uint.MaxValue;

        /// <summary>
        /// Camera Idetification
        /// </summary>
        private string _CameraID = "";
        private string _Manufacturer = "";
        private string _ModelName = "";
        private string _IPAddress = "";
        private string _MACAddress = "";
        private string _UserName = "";
        private string _SerialNumber = "";
        private string _InterfaceID = "";

        /// <summary>
        /// The type of driver used by the Physical interface for this camera.
        /// </summary>
        private CFactory.EDriverType _DriverType = CFactory.EDriverType.Undefined;

        /// <summary>
        /// True when camera ID is a Bayer type
        /// </summary>
        private bool _IsBayerCamera = false;
        private string _ConfigModelName = "";
        private string _ConfigVendorName = "";
        private string _ConfigToolTip = "";
        private string _ConfigStandardNameSpace = "";
        private string _ConfigGenApiVersion = "";
        private string _ConfigSchemaVersion = "";
        private string _ConfigDeviceVersion = "";
        private string _ConfigProductGuid = "";
        private string _ConfigVersionGuid = "";

        /// <summary>
        /// Stores the last GenICam Node Events triggered by the camera
        /// </summary>
        private List<CNode> _NodeEventList = new List<CNode>();

        private CCamera.EDeviceClass _DeviceClass = CCamera.EDeviceClass.Unknown;

        /// <summary>
        /// If true the bayer pattern of an image will be converted.
        /// </summary>
        private bool b_ColorInterpolate = true;

        /// <summary>
        /// Algorithm used for interpolating colored images
        /// </summary>
        private Elvimex_FactoryWrapper.EColorInterpolationAlgorithm myColorInterpolationAlgorithm;

        /// <summary>
        /// Enable Packet-Resend. This will typically work for USB and GigE. In GigE, the Packet Resend is considered to be a 'Stream Channel Packet Resend'
        /// </summary>
        private bool _EnablePacketResend = true;

        /// <summary>
        /// Keep corrupt images in Streaming for GigE
        /// </summary>
        private bool _PassCorruptFrames = true;

        private uint _NumOfDataStreams = 0;

        /// <summary>
        /// Name of the camera stored in CFactory.
        /// _Name is used in DLL calls towards IO-interface to determines which instance of the class this function belongs to.
        /// </summary>
        private string m_Name = "";
        protected IntPtr m_hTL = IntPtr.Zero;
        protected IntPtr m_hIF = IntPtr.Zero;
        protected IntPtr m_hLocalDevice = IntPtr.Zero;
        private bool m_IsBigEndian = true;

        /// <summary>
        /// Wenn m_bGeneric FALSE bedeutet dies ein Feldbauskamera oder eine FilterDriver-Kamera
        /// Kamera wird ueber IP-Adresse identifiziert
        /// </summary>
        private bool m_bIsGeneric = false;

        private Elvimex_FactoryWrapper.NodeChangeDelegate myNodeChangeDelegate = null;
        private Elvimex_FactoryWrapper.ImageCallBack myImageCallBackDelegate = null;
        private ImageViewWindowDelegate myImageViewWindowDelegate = null;
        private Elvimex_FactoryWrapper.ImageViewWindowCallBack myViewWindowEventDelegate = null;

        private bool _IsAcquisitionStartedInCamera = false;

        private uint _NumberOfResendsRequested = 0;
        private bool _EnableWireSharkMode = false;

        Elvimex_FactoryWrapper.ConnectionStatusCallBack myConnectionStatusDelegate = null;
        Elvimex_FactoryWrapper.GEVEventCallBack myGEVEventDelegate = null;
        Elvimex_FactoryWrapper.NodeEventCallBack myNodeEventDelegate = null;

        /// <summary>
        /// Script error string
        /// </summary>
        private string m_ScriptErrorString = "";

        private AsyncImageRecordingDoneHandler myAsyncImageRecordingDoneDelegate = null;

        private bool disposed = false;
        #endregion

        /// <summary>
        /// Constructor
        /// </summary>
        public CCamera()
        {
            m_Name = "";
            m_hIF = IntPtr.Zero;
            CameraHandle = IntPtr.Zero;
            // Defaults shared by all constructors: 5 acquisition buffers, manifest entry 1, and
            // syncing of remote and local settings on.
            m_AcquisitionBufferCount = 5;
            m_ManifestEntrySelector = 1;
            m_SyncRemoteAndLocalDevices = true;
        }

        /// <summary>
        /// Local device class contstructor
        /// </summary>
        /// <param name="factoryHandle"></param>
        /// <param name="cameraID"></param>
        /// <param name="hTL"></param>
        /// <param name="hIF"></param>
        /// <param name="genericName"></param>
        public CCamera(IntPtr factoryHandle, string cameraID, IntPtr hTL, IntPtr hIF, string genericName)
        {
            FactoryHandle = factoryHandle;
            // The log4net thread context is tagged with the camera ID and name, so log lines
            // written on this thread can be told apart by camera.
            ThreadContext.Properties["CameraName"] = string.Format("{0}, {1}", cameraID, genericName);

            _CameraID = cameraID;

            m_Name = genericName;

            m_hTL = hTL;
            m_hIF = hIF;
            m_bIsGeneric = false;
            m_AcquisitionBufferCount = 5;
            m_ManifestEntrySelector = 1;
            m_SyncRemoteAndLocalDevices = true;

            //-----------------------------
            // connect the frame rate timer
            myFrameCounterTimer.Elapsed += new System.Timers.ElapsedEventHandler(OnTimedEvent);
            // The frame rate timer fires every 500 ms and starts disabled. Frame rates stay at
            // zero until something enables it.
            myFrameCounterTimer.Interval = 500;
            myFrameCounterTimer.Enabled = false;
            // GC.KeepAlive only holds the timer up to this point. Across the camera's life the
            // timer is kept alive by the field that refers to it.
            GC.KeepAlive(myFrameCounterTimer);

            Elvimex_FactoryWrapper.EFactoryError status = Elvimex_FactoryWrapper.EFactoryError.Success;


            // One 512-character buffer is reused for every info query.
            StringBuilder sb = new StringBuilder(512);
            // The size is passed by ref and the native call may overwrite it with the count
            // copied, so it is reset to full capacity before each query.
            UInt32 size = (UInt32)sb.Capacity;

            status = Elvimex_FactoryWrapper.J_Factory_GetCameraInfo(factoryHandle, CameraID, Elvimex_FactoryWrapper.ECameraInfoType.Manufacturer, sb, ref size);
            if (status == Elvimex_FactoryWrapper.EFactoryError.Success)
            {
                _Manufacturer = sb.ToString();
            }
            else
            {
                // A failed query only logs a warning and leaves the field at its empty default, so
                // construction goes on with partial identity.
                log.Warn(string.Format("Warning: J_Factory_GetCameraInfo(Manufacturer) returned {0} - Text: {1}", status, sb.ToString())); 
            }

            size = (UInt32)sb.Capacity;

            status = Elvimex_FactoryWrapper.J_Factory_GetCameraInfo(factoryHandle, CameraID, Elvimex_FactoryWrapper.ECameraInfoType.ModelName, sb, ref size);
            if (status == Elvimex_FactoryWrapper.EFactoryError.Success)
            {
                _ModelName = sb.ToString();
            }
            else
            {
                log.Warn(string.Format("Warning: J_Factory_GetCameraInfo(ModelName) returned {0} - Text: {1}", status, sb.ToString()));
            }

            size = (UInt32)sb.Capacity;

            status = Elvimex_FactoryWrapper.J_Factory_GetCameraInfo(factoryHandle, CameraID, Elvimex_FactoryWrapper.ECameraInfoType.IPAddress, sb, ref size);

            if (status == Elvimex_FactoryWrapper.EFactoryError.Success)
            {
                _IPAddress = sb.ToString();
            }
            else
            {
                log.Warn(string.Format("Warning: J_Factory_GetCameraInfo(IPAddress) returned {0} - Text: {1}", status, sb.ToString()));
            }

            size = (UInt32)sb.Capacity;

            status = Elvimex_FactoryWrapper.J_Factory_GetCameraInfo(factoryHandle, CameraID, Elvimex_FactoryWrapper.ECameraInfoType.MACAddress, sb, ref size);
            if (status == Elvimex_FactoryWrapper.EFactoryError.Success)
            {
                _MACAddress = sb.ToString();
            }
            else
            {
                log.Warn(string.Format("Warning: J_Factory_GetCameraInfo(MACAddress) returned {0} - Text: {1}", status, sb.ToString()));
            }


            size = (UInt32)sb.Capacity;

            status = Elvimex_FactoryWrapper.J_Factory_GetCameraInfo(factoryHandle, CameraID, Elvimex_FactoryWrapper.ECameraInfoType.UserName, sb, ref size);
            if (status == Elvimex_FactoryWrapper.EFactoryError.Success)
            {
                _UserName = sb.ToString();
            }
            else
            {
                log.Warn(string.Format("Warning: J_Factory_GetCameraInfo(UserName) returned {0} - Text: {1}", status, sb.ToString())); 
            }

            size = (UInt32)sb.Capacity;

            status = Elvimex_FactoryWrapper.J_Factory_GetCameraInfo(factoryHandle, CameraID, Elvimex_FactoryWrapper.ECameraInfoType.SerialNumber, sb, ref size);
            if (status == Elvimex_FactoryWrapper.EFactoryError.Success)
            {
                _SerialNumber = sb.ToString();
            }
            else
            {
                log.Warn(string.Format("Warning: J_Factory_GetCameraInfo(SerialNumber) returned {0} - Text: {1}", status, sb.ToString())); 
            }

            size = (UInt32)sb.Capacity;

            status = Elvimex_FactoryWrapper.J_Factory_GetCameraInfo(factoryHandle, CameraID, Elvimex_FactoryWrapper.ECameraInfoType.InterfaceID, sb, ref size);
            if (status == Elvimex_FactoryWrapper.EFactoryError.Success)
            {
                _InterfaceID = sb.ToString();
            }
            else
            {
                log.Warn(string.Format("Warning: J_Factory_GetCameraInfo(InterfaceID) returned {0} - Text: {1}", status, sb.ToString()));
            }

            // The driver type is taken from a prefix marker in the interface ID. An ID that failed
            // to load stays empty and gives Undefined.
            if (InterfaceID.Contains("FD::"))
            {
                _DriverType = CFactory.EDriverType.FilterDriver;
            }
            else if (InterfaceID.Contains("SD::"))
            {
                _DriverType = CFactory.EDriverType.SocketDriver;
            }
            else
            {
                _DriverType = CFactory.EDriverType.Undefined;
            }
            // The view window callback delegate is stored in a field so the garbage collector does
            // not collect it while native code can still call it.
            myViewWindowEventDelegate = new Elvimex_FactoryWrapper.ImageViewWindowCallBack(ViewWindowCallBackFunc);
        }

        /// <summary>
        /// Constructor - for generic camera 
        /// </summary>
        /// <param name="genericName"></param>
        /// <param name="hTL"></param>
        /// <param name="hIF"></param>
        public CCamera(string genericName, IntPtr hTL, IntPtr hIF, string InterfaceID, IntPtr factoryHandle, string camID)
        {
            m_hTL = hTL;
            m_hIF = hIF;
            CameraHandle = IntPtr.Zero;
            m_bIsGeneric = true;
            m_AcquisitionBufferCount = 5;
            m_ManifestEntrySelector = 1;
            _InterfaceID = InterfaceID;
            m_SyncRemoteAndLocalDevices = true;
            // Generic cameras start acquisition with the DEFAULT flag, while the local-device
            // constructor keeps NEXT_IMAGE.
            _AcquisitionStartFlag = Elvimex_FactoryWrapper.EAcqStartFlags.DEFAULT;

            FactoryHandle = factoryHandle;
            _CameraID = camID;
            m_Name = genericName;

            //-----------------------------
            // connect the frame rate timer
            myFrameCounterTimer.Elapsed += new System.Timers.ElapsedEventHandler(OnTimedEvent);
            myFrameCounterTimer.Interval = 500;
            myFrameCounterTimer.Enabled = false;
            GC.KeepAlive(myFrameCounterTimer);

            // Every exception while reading device info is swallowed. Generic cameras may be left
            // with empty identity strings and no log entry.
            try
            {
                StringBuilder sb = new StringBuilder(512);
                UInt32 size = (UInt32)sb.Capacity;

                // The device is looked up by Name, which already holds genericName from the
                // assignment above. This call must stay after that assignment.
                Elvimex_FactoryWrapper.EFactoryError status = Elvimex_FactoryWrapper.J_GenTL_IFGetDeviceInfoString(
                    hTL,                                            /* Transport Layer Handle --> TLOpen */
                    hIF,                                            /* Handle of the Interface Module*/
                    Name,                                           /* String of the requested Device under DeviceID */
                    Elvimex_FactoryWrapper.ECameraInfoType.Manufacturer,/* Manufacturer Name of the specified Device */
                    sb,                                             /* String of the requested option */
                    ref size);                                      /* Buffersize of Input and returns characters copied(out) */

                if (status == Elvimex_FactoryWrapper.EFactoryError.Success)
                {
                    _Manufacturer = sb.ToString();
                }

                size = (UInt32)sb.Capacity;

                status = Elvimex_FactoryWrapper.J_GenTL_IFGetDeviceInfoString(
                    hTL,                                           /* Transport Layer Handle --> TLOpen */
                    hIF,                                           /* Handle of the Interface Module*/
                    Name,                                          /* String of the requested Device under DeviceID */
                    Elvimex_FactoryWrapper.ECameraInfoType.ModelName,  /* Model Name of the specified Device */
                    sb,                                            /* String of the requested option */
                    ref size);                                     /* Buffersize of Input and returns characters copied(out) */

                if (status == Elvimex_FactoryWrapper.EFactoryError.Success)
                {
                    _ModelName = sb.ToString();
                }

                size = (UInt32)sb.Capacity;

                status = Elvimex_FactoryWrapper.J_GenTL_IFGetDeviceInfoString(
                    hTL,                                           /* Transport Layer Handle --> TLOpen */
                    hIF,                                           /* Handle of the Interface Module*/
                    Name,                                          /* String of the requested Device under DeviceID */
                    Elvimex_FactoryWrapper.ECameraInfoType.UserName,   /* User Name of the specified Device */
                    sb,                                            /* String of the requested option */
                    ref size);                                     /* Buffersize of Input and returns characters copied(out) */

                if (status == Elvimex_FactoryWrapper.EFactoryError.Success)
                {
                    _UserName = sb.ToString();
                }

                size = (UInt32)sb.Capacity;

                status = Elvimex_FactoryWrapper.J_GenTL_IFGetDeviceInfoString(
                    hTL,                                           /* Transport Layer Handle --> TLOpen */
                    hIF,                                           /* Handle of the Interface Module*/
                    Name,                                          /* String of the requested Device under DeviceID */
                    Elvimex_FactoryWrapper.ECameraInfoType.InterfaceID,/* Interface ID of the specified Device */
                    sb,                                            /* String of the requested option */
                    ref size);                                     /* Buffersize of Input and returns characters copied(out) */

                // A successful read replaces the interface ID passed to the constructor. On
                // failure the passed value is kept.
                if (status == Elvimex_FactoryWrapper.EFactoryError.Success)
                {
                    _InterfaceID = sb.ToString();
                }

                size = (UInt32)sb.Capacity;

                status = Elvimex_FactoryWrapper.J_GenTL_IFGetDeviceInfoString(
                    hTL,                                          /* Transport Layer Handle --> TLOpen */
                    hIF,                                          /* Handle of the Interface Module*/
                    Name,                                         /* String of the requested Device under DeviceID */
                    Elvimex_FactoryWrapper.ECameraInfoType.SerialNumber,/* Serial Number of the specified Device */
                    sb,                                           /* String of the requested option */
                    ref size);                                    /* Buffersize of Input and returns characters copied(out) */

                if (status == Elvimex_FactoryWrapper.EFactoryError.Success)
                {
                    _SerialNumber = sb.ToString();
                }
            }
            catch (Exception) { }

            myViewWindowEventDelegate = new Elvimex_FactoryWrapper.ImageViewWindowCallBack(ViewWindowCallBackFunc);
        }

        /// <summary>
        /// Destructor
        /// </summary>
        ~CCamera()
        {
            // Close runs only while acquisition is open, so a camera that was never opened is not
            // closed during finalization.
            if (_IsOpen)
            {
                this.Close();
            }

            // Pinned handles must be freed here, or the pinned objects stay fixed in the managed
            // heap for good. IsAllocated guards against a second free and against handles that
            // were never made.
            if (LastImageInfoGch.IsAllocated)
            {
                LastImageInfoGch.Free();
            }

            if (LastImageInfoCopyGch.IsAllocated)
            {
                LastImageInfoCopyGch.Free();
            }

            // Setting the tag to IntPtr.Zero drops any user object held by the tag.
            this.Tag = IntPtr.Zero;
        }

        /// <summary>
        /// Frame rate timer - calculates the average received and displayed frame rates
        /// </summary>
        private void OnTimedEvent(object source, System.Timers.ElapsedEventArgs e)
        {
            // The first tick only marks the start point. Counts gathered before it span an unknown
            // interval and would skew the average.
            if (SkipFirst)
            {
                FramesCounted = 0;
                FramesDisplayed = 0;
                SkipFirst = false;
                previousClockTimeSpan = stopWatch.Elapsed;
                return;
            }

            // The timer raises Elapsed on a thread-pool thread, so ticks can overlap; the lock
            // keeps the clock snapshot and the counter resets together.
            lock (myFrameCounterTimer)
            {
                currentClockTimeSpan = stopWatch.Elapsed;

                // A zero previous time means the stopwatch has not started or the start point was
                // not taken, so no interval can be formed.
                if ((int)previousClockTimeSpan.TotalMilliseconds > 0)
                {
                    TimeSpan elapsedTime = currentClockTimeSpan.Subtract(previousClockTimeSpan);

                    // The millisecond guard keeps the rate division away from zero and from
                    // meaningless sub-millisecond intervals.
                    if ((int)elapsedTime.TotalMilliseconds > 0)
                    {
                        // The frame count is averaged by myAverageCounter before it is scaled to
                        // per-second. For example, an average of 15 frames over 500 ms gives 30
                        // fps.
                        _FramesPerSecond = myAverageCounter.Update(FramesCounted) * 1000.0 / elapsedTime.TotalMilliseconds;
                        // Counts are reset right after they are used, so frames arriving during
                        // the next interval are not counted twice.
                        FramesCounted = 0;
                        _FramesDisplayedPerSecond = myAverageDisplayCounter.Update(FramesDisplayed) * 1000.0 / elapsedTime.TotalMilliseconds;
                        FramesDisplayed = 0;
                    }
                }

                // The start of the next interval is always moved forward, even when no rate was
                // computed.
                previousClockTimeSpan = currentClockTimeSpan;
            }
        }

        [DisplayName("Tag")]
        [Description("Camera Tag")]
        [Browsable(false)]
        public object Tag
        {
            get { return _Tag; }
            set { _Tag = value; }
        }

        [DisplayName("Frames Per Second")]
        [Description("Average frames received per second")]
        [Category("Image Acquisition")]
        public double FramesPerSecond
        {
            get { return _FramesPerSecond; }
        }

        [DisplayName("Frames Displayed Per Second")]
        [Description("Average frames displayed per second")]
        [Category("Image Acquisition")]
        public double FramesDisplayedPerSecond
        {
            get { return _FramesDisplayedPerSecond; }
        }

        [DisplayName("Image Size (bytes)")]
        [Description("Image Size in bytes for the last received image.\nThis will be overwritten when the next images is received.")]
        [Category("Image Information")]
        public uint ImageSize
        {
            get { return _ImageSize; }
        }

        [DisplayName("Size X")]
        [Description("Size X for the last received image.\nThis will be overwritten when the next images is received.")]
        [Category("Image Information")]
        public uint SizeX
        {
            get { return _SizeX; }
        }

        [DisplayName("Size Y")]
        [Description("Size Y for the last received image.\nThis will be overwritten when the next images is received.")]
        [Category("Image Information")]
        public uint SizeY
        {
            get { return _SizeY; }
        }

        [DisplayName("Offset X")]
        [Description("Offset X for the last received image.\nThis will be overwritten when the next images is received.")]
        [Category("Image Information")]
        public uint OffsetX
        {
            get { return _OffsetX; }
        }

        [DisplayName("Offset Y")]
        [Description("Offset Y for the last received image.\nThis will be overwritten when the next images is received.")]
        [Category("Image Information")]
        public uint OffsetY
        {
            get { return _OffsetY; }
        }

        [DisplayName("Padding X")]
        [Description("Padding X for the last received image.\nThis will be overwritten when the next images is received.")]
        [Category("Image Information")]
        public uint PaddingX
        {
            get { return _PaddingX; }
        }

        [DisplayName("Image Status")]
        [Description("Image status of the last received image.\nThis will be overwritten when the next images is received.")]
        [Category("Image Information")]
        public uint ImageStatus
        {
            get { return _ImageStatus; }
        }

        [DisplayName("Timestamp")]
        [Description("Timestamp from the last received image.\nThis timestamp will be overwritten when the next images is received.\nThe unit of the timestamp is 'Timestamp Ticks' specific to the camera. The Timestamp tick frequency can be read from the camera using GenICam node GevTimestampTickFrequency")]
        [Category("Image Information")]
        public ulong TimeStamp
        {
            get { return _TimeStamp; }
        }

        [DisplayName("Timestamp (ms)")]
        [Description("Timestamp from the last received image in Milliseconds.\nThis value will be overwritten when the next images is received")]
        [Category("Image Information")]
        public ulong TimeStampMs
        {
            get
            {
                // With no tick frequency known the raw tick count is returned unchanged, so the
                // result is in camera ticks rather than milliseconds.
                if (_TickFrequency != 0)
                {
                    // Multiplying before dividing keeps sub-millisecond precision. For example,
                    // 125000000 ticks at 125000000 Hz gives 1000 ms. The product overflows ulong
                    // once the stamp goes beyond about 1.8e16 ticks.
                    return _TimeStamp * 1000 / _TickFrequency;
                }

                return _TimeStamp;
            }
        }

        [DisplayName("Timestamp converted from GigE Vision to IEEE 1588.")]
        [Description("Timestamp converted from GigE Vision to IEEE 1588.")]
        [Category("Image Information")]
        public string TimeStampPTP
        {
            get
            {
                long nanoSeconds = 0;
                // The raw stamp is read as a 64-bit signed nanosecond count; masking off the top
                // bit gives the magnitude when the value is positive.
                long totalNanoSeconds = (long)_TimeStamp & long.MaxValue;
                // The sign is taken from bit 63 of the unsigned stamp, since casting it to long
                // alone would not keep the two paths apart.
                bool isPositive = (_TimeStamp & 0x8000000000000000UL) == 0;

                if (isPositive)
                {
                    nanoSeconds = Math.Abs(totalNanoSeconds) % 1000000000L;
                }
                else
                {
                    // For a negative stamp the two's complement is taken by hand to get the
                    // magnitude, so the remainder below stays positive before its sign is flipped.
                    totalNanoSeconds = ~(long)_TimeStamp + 1L;
                    // The nanosecond part carries the sign of the stamp, so a negative stamp
                    // prints a negative nSec while Sec and Epoch are built from the magnitude.
                    nanoSeconds = -1L * (totalNanoSeconds % 1000000000L);
                }

                // Seconds are split into a 32-bit second count and the number of 2^32-second
                // wraps. For example, 5000000000 s gives Sec 705032704 and Epoch 1.
                long totalSeconds = totalNanoSeconds / 1000000000L;
                uint seconds = (uint)(totalSeconds % 4294967296L);
                // Epoch is cut to 16 bits, so any wrap count above 65535 is truncated in the text.
                ushort epoch = (ushort)(totalSeconds / 4294967296L);

                return string.Format("Epoch {0} Sec {1} nSec {2}", epoch, seconds, nanoSeconds);
            }
        }

        [DisplayName("Block ID")]
        [Description("Block ID from the GigE Vision Stream for the last received image.\nThis Block ID will be overwritten when the next images is received.")]
        [Category("Image Information")]
        public ulong BlockId
        {
            get { return _BlockId; }
        }

        [DisplayName("Tick Frequency (Hz)")]
        [Description("Timestamp Tick Frequency read from the cameras GigE Vision Bootstrap registers")]
        [Category("Camera information")]
        public ulong TickFrequency
        {
            get { return _TickFrequency; }
        }

        [DisplayName("Missing packets in last image")]
        [Description("Number of missing packets in the last acquired image.\nThis value will be overwritten when the next images is received")]
        [Category("GigE Image Acquisition")]
        public uint MissingPackets
        {
            get { return _MissingPackets; }
        }

        [DisplayName("Frame Counter")]
        [Description("Number of images received")]
        [Category("Image Acquisition")]
        public ulong FrameCounter
        {
            get { return _FrameCounter; }
            // The frame counter can be written from outside, for example to reset it to 0.
            set { _FrameCounter = value; }
        }

        [DisplayName("Total missing packets")]
        [Description("Total number of missing packets in the acquired frames. This can be reset by manually setting the value to 0")]
        [Category("GigE Image Acquisition")]
        public uint TotalMissingPackets
        {
            get { return _TotalMissingPackets; }
            // Writing 0 resets the running total of missing packets.
            set { _TotalMissingPackets = value; }
        }

        [DisplayName("Stretch Live Video")]
        [Description("Stretch the images from the cameras in the Live Video window\nIf the images are not stretched then a scroll-bar will be displayed")]
        [Category("Image Display")]
        public bool StretchLiveVideo
        {
            get { return _StretchLiveVideo; }
            set { _StretchLiveVideo = value; }
        }

        [DisplayName("Enable Mouse Zoom")]
        [Description("Enable Mouse Cursor Zoom in the Live Video window\nSimply drag the mouse with the left mouse button pressed to zoom in an image. Un-zoom is done by clicking the right mouse button inside the image. To move a zoomed image you will have to press and hold the SHIFT key while dragging the mouse with the left mouse button pressed.")]
        [Category("Image Display")]
        public bool EnableMouseZoom
        {
            get { return _EnableMouseZoom; }
            set
            {
                _EnableMouseZoom = value;

                // The option is pushed only to view windows that exist. The stored value is meant
                // to be applied when a window is opened later.
                if (WindowHandle != IntPtr.Zero)
                {
                    Elvimex_FactoryWrapper.IVWOptionValue optionValue = new Elvimex_FactoryWrapper.IVWOptionValue();
                    optionValue.BooleanValue = _EnableMouseZoom;
                    Elvimex_FactoryWrapper.J_Image_SetViewWindowOption(WindowHandle, Elvimex_FactoryWrapper.EIVWOptionType.MouseZoom, ref optionValue);
                }

                // The alpha channel window gets the same setting, so both live views behave alike.
                if (WindowHandle_AlphaChannel != IntPtr.Zero)
                {
                    Elvimex_FactoryWrapper.IVWOptionValue alphaOptionValue = new Elvimex_FactoryWrapper.IVWOptionValue();
                    alphaOptionValue.BooleanValue = _EnableMouseZoom;
                    Elvimex_FactoryWrapper.J_Image_SetViewWindowOption(WindowHandle_AlphaChannel, Elvimex_FactoryWrapper.EIVWOptionType.MouseZoom, ref alphaOptionValue);
                }
            }
        }

        [DisplayName("Enable Mouse Cursor Display")]
        [Description("Enable Mouse Cursor display in the Live Video window\nThis will not zoom inside the image - just show a cross-hair cursor when moving the mouse over the Live View Window.")]
        [Category("Image Display")]
        public bool EnableMouseCursorDisplay
        {
            get { return _EnableMouseCursorDisplay; }
            set
            {
                _EnableMouseCursorDisplay = value;

                if (WindowHandle != IntPtr.Zero)
                {
                    Elvimex_FactoryWrapper.IVWOptionValue optionValue = new Elvimex_FactoryWrapper.IVWOptionValue();
                    optionValue.BooleanValue = _EnableMouseCursorDisplay;
                    Elvimex_FactoryWrapper.J_Image_SetViewWindowOption(WindowHandle, Elvimex_FactoryWrapper.EIVWOptionType.MouseCursor, ref optionValue);
                }

                if (WindowHandle_AlphaChannel != IntPtr.Zero)
                {
                    Elvimex_FactoryWrapper.IVWOptionValue alphaOptionValue = new Elvimex_FactoryWrapper.IVWOptionValue();
                    alphaOptionValue.BooleanValue = _EnableMouseCursorDisplay;
                    Elvimex_FactoryWrapper.J_Image_SetViewWindowOption(WindowHandle_AlphaChannel, Elvimex_FactoryWrapper.EIVWOptionType.MouseCursor, ref alphaOptionValue);
                }
            }
        }

        [DisplayName("Restore Live Video Window")]
        [Description("Automatically save and restore the Live Video Window position and size when Image Acquisition is started. The position and size will be saved individually for each camera when Image Acquisition is stopped.")]
        [Category("Image Display")]
        public bool RestoreLiveVideoWindow
        {
            get { return _RestoreLiveVideoWindow; }
            set { _RestoreLiveVideoWindow = value; }
        }

        [DisplayName("Live Video Window")]
        [Description("Set or get the Live Video Window location and size.")]
        [Category("Image Display")]
        [Browsable(false)]
        public Rectangle LiveVideoWindowRectangle
        {
            get { return _LiveVideoWindowRectangle; }
            set
            {
                _LiveVideoWindowRectangle = value;
                // Setting the rectangle also stores it as the frame window at once. A Width of 0
                // marks the size and location as unknown.
                SaveFrameWindow();
            }
        }

        [DisplayName("Skip image display when busy")]
        [Description("Skips the images display from the camera in the Live Video window if the image acquisition buffer in the Stream Channel is running full. The images will then only be displayed if no buffers are awaiting delivery")]
        [Category("Image Display")]
        public bool SkipImageDisplayWhenBusy
        {
            get { return _SkipImageDisplayWhenBusy; }
            set { _SkipImageDisplayWhenBusy = value; }
        }

        [DisplayName("Rotate image")]
        [Description("Rotate the image before displaying it. The rotation is determined by RotationType")]
        [Category("Image Display")]
        public bool RotateImage
        {
            get { return _bRotateImage; }
            set { _bRotateImage = value; }
        }

        [DisplayName("Image Rotation Type")]
        [Description("Select the type of rotation to be performed on the image before displaying it")]
        [Category("Image Display")]
        public Elvimex_FactoryWrapper.ERotateType ImageRotateType
        {
            get { return _ImageRotateType; }
            set { _ImageRotateType = value; }
        }

        [DisplayName("Flip image horizontally")]
        [Description("Flip the image horizontally (mirror) before displaying it.")]
        [Category("Image Display")]
        public bool FlipImageHorizontally
        {
            get { return _bFlipImageHorizontally; }
            set { _bFlipImageHorizontally = value; }
        }

        [DisplayName("Flip image vertically")]
        [Description("Flip the image vertically (upside-down) before displaying it.")]
        [Category("Image Display")]
        public bool FlipImageVertically
        {
            get { return _bFlipImageVertically; }
            set { _bFlipImageVertically = value; }
        }

        [DisplayName("Enable LUT")]
        [Description("Use Lookup-table before image display")]
        [Category("Image Display")]
        public bool EnableLUT
        {
            get { return _bEnableLUT; }
            set { _bEnableLUT = value; }
        }

        [DisplayName("LUT")]
        [Description("Lookup-table")]
        [Category("Image Display")]
        [Browsable(false)]
        public Elvimex_FactoryWrapper.LUTInfo LUT
        {
            get { return _LUT; }
            set
            {
                // The LUT is swapped under its monitor, so code that takes the same lock while
                // applying the LUT never sees a half-assigned value. Reading through the getter
                // does not take the lock.
                lock (_LutMonitorObject)
                {
                    _LUT = value;
                }
            }
        }
    }
}
