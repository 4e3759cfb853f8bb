using System;
using System.Text;
using System.Runtime.InteropServices;
using System.Drawing;
using System.Threading;
using Microsoft.Win32.SafeHandles;

namespace VeldaRio
{
    public static class Elvimex_FactoryWrapper
    {
        #region Constants

        /// <summary>
        /// The top byte of a pixel format value carries the colour class: 0x01 for mono and 0x02
        /// for colour. Bit 31 (0x80000000) marks custom or internal formats.
        /// </summary>
        private const uint GVSP_PIX_MONO = 0x01000000;
        private const uint GVSP_PIX_RGB = 0x02000000;
        /// <summary>
        /// GVSP_PIX_COLOR and GVSP_PIX_RGB have the same value, so a test on either one matches the
        /// same formats.
        /// </summary>
        private const uint GVSP_PIX_COLOR = 0x02000000;
        public const uint GVSP_PIX_CUSTOM = 0x80000000;
        /// <summary>
        /// Selects the top byte, which GetPixelTypeColorInfo uses to find the colour class.
        /// </summary>
        private const uint GVSP_PIX_COLOR_MASK = 0xFF000000;

        /// <summary>
        /// Each OCCUPY constant is the bit count shifted left by 16. For example, 0x00080000 is 8
        /// bits and 0x00180000 is 24 bits, which is the field read by GetPixelTypeMemorySize.
        /// </summary>
        private const uint GVSP_PIX_OCCUPY8BIT = 0x00080000;
        private const uint GVSP_PIX_OCCUPY10BIT = 0x000A0000;
        private const uint GVSP_PIX_OCCUPY12BIT = 0x000C0000;
        private const uint GVSP_PIX_OCCUPY16BIT = 0x00100000;
        private const uint GVSP_PIX_OCCUPY24BIT = 0x00180000;
        private const uint GVSP_PIX_OCCUPY30BIT = 0x001E0000;
        private const uint GVSP_PIX_OCCUPY32BIT = 0x00200000;
        private const uint GVSP_PIX_OCCUPY36BIT = 0x00240000;
        private const uint GVSP_PIX_OCCUPY40BIT = 0x00280000;
        private const uint GVSP_PIX_OCCUPY48BIT = 0x00300000;
        private const uint GVSP_PIX_OCCUPY64BIT = 0x00400000;

        /// <summary>
        /// Bits 16 to 23 of a format hold its bits per pixel; shift right by 16 to read them as a
        /// number.
        /// </summary>
        private const uint GVSP_PIX_EFFECTIVE_PIXEL_SIZE_MASK = 0x00FF0000;
        private const uint GVSP_PIX_EFFECTIVE_PIXEL_SIZE_SHIFT = 16;
        /// <summary>
        /// The low 16 bits identify the format within its colour class and size.
        /// </summary>
        private const uint GVSP_PIX_ID_MASK = 0x0000FFFF;

        #endregion

        #region Enumerations
        // Do not change explicit values on enums below. These values are consistent with
        // the Elvimex_Factory.dll wrapper. If values change, client code will break.
        //
        // CTypes used in Elvimex_FactoryWrapper are:
        //      C type      .NET Type       Name
        // ---------------------------------------------------
        //      Boolean          bool
        //      uintptr_t        IntPtr      PtrDiff_t
        //      void             void
        //      uint8_t          byte        uint8_t
        //      int16_t          short       int16_t
        //      uint16_t         UInt16      uint16_t
        //      int32_t          int         int32_t
        //      uint32_t         uint        uint32_t
        //      int64_t          long        int64_t
        //      uint64_t         UInt64      uint64_t
        //      double           double      double
        //      void*            IntPtr      void*
        //      Boolean          bool        Bool8
        //      size_t           UIntPtr     size_t
        //      unsigned char*   IntPtr      Buffer
        //      Handle           IntPtr      (void*)

        //
        // Enums with the same EnumType on SDK level.
        //
        /// <summary>
        /// Contains all valid error codes
        /// </summary>
        public enum EFactoryError
        {
            /// <summary>
            /// All is well
            /// </summary>
            Success = 0,
            /// <summary>
            /// Generic Error
            /// </summary>
            Error = -1001,
            /// <summary>
            /// The Library was not Initialised
            /// </summary>
            NotInitialized = -1002,
            /// <summary>
            /// The Function or Module is not implemented
            /// </summary>
            NotImplemented = -1003,
            /// <summary>
            /// The selected resource is already in use
            /// </summary>
            ResourceInUse = -1004,
            /// <summary>
            /// The access to the device is denied by the system or the user
            /// </summary>
            AccessDenied = -1005,
            /// <summary>
            /// The handle is not valid
            /// </summary>
            InvalidHandle = -1006,
            /// <summary>
            /// The id is not valid
            /// </summary>
            InvalidID = -1007,
            /// <summary>
            /// There is no data available
            /// </summary>
            NoData = -1008,
            /// <summary>
            /// An invalid parameter was passed
            /// </summary>
            InvalidParameter = -1009,
            /// <summary>
            /// A file can not be opened
            /// </summary>
            FileIO = -1010,
            /// <summary>
            /// A timeout occured during an operation
            /// </summary>
            Timeout = -1011,
            /// <summary>
            /// The processing was aborted due to an error
            /// </summary>
            Abort = -1012,
            /// <summary>
            /// The buffer size is too small
            /// </summary>
            InvalidBufferSize = -1013,
            /// <summary>
            /// The resource is not available
            /// </summary>
            NotAvailable = -1014,
            /// <summary>
            /// The given memory address is not valid
            /// </summary>
            InvalidAddress = -1015,
            /// <summary>
            /// Custom ID boundary, don't use values below this
            /// </summary>
            CustomID = -10000,
            /// <summary>
            /// The Filename was invalid
            /// </summary>
            InvalidFilename = -10001,
            /// <summary>
            /// GenICam Reported a problem
            /// </summary>
            GenICamError = -10002,
            /// <summary>
            /// GenICam validateion reported an error
            /// </summary>
            ValidationError = -10003,
            /// <summary>
            /// GenICam validation reported a warning
            /// </summary>
            ValidationWarning = -10004,
            /// <summary>
            /// Busy is the only positive code. ThrowFactoryException treats it like Success, so a
            /// call that returns Busy does not raise an exception.
            /// </summary>
            Busy = 0x8007
        }

        //
        // Enums with an unique EnumType on SDK level
        //

        /// <summary>
        /// Defines the type of information that is requested
        /// </summary>
        public enum EStreamInfoCmd
        {
            /// <summary>
            /// No data
            /// </summary>
            NONE = 0,
            /// <summary>
            /// Returns the number of buffers that have been successfully filled.Those buffers
            /// can be retrieved by calling J_DataStream_GetBufferID
            /// </summary>
            NUMBER_OF_FRAMES_DELIVERED = 0x1,
            /// <summary>
            /// Returns the number of buffers which were dismissed because there was no free buffer in input buffer queue.
            /// </summary>
            NUM_UNDERRUN = 0x2,
            /// <summary>
            /// Number of buffers that have been announced with J_DataStream_AnnounceBuffer
            /// </summary>
            NUMBER_OF_FRAMES_ANNOUNCED = 0x3,
            /// <summary>
            /// Number of buffers that have been queued into the input queue
            /// </summary>
            NUMBER_OF_FRAMES_QUEUED = 0x4,
            /// <summary>
            /// Number of filled buffers that have not been removed with J_DataStream_GetBufferID"/>
            /// </summary>
            NUMBER_OF_FRAMES_AWAIT_DELIVERY = 0x5,
            /// <summary>
            /// Specifies the number of times that the acquisition engine has been started
            /// </summary>
            NUM_STARTED = 0x6,
            /// <summary>
            /// Returns the payload size.
            /// </summary>
            PAYLOAD_SIZE = 0x7,
            /// <summary>
            /// Indicates if the stream is in the acquiring state (acquisition started).
            /// </summary>
            ISGRABBING = 0x8,
            /// <summary>
            /// If true the transport layer is in charge of providing the payload size. Otherwise the user must set this value.
            /// </summary>
            DEFINES_PAYLOADSIZE = 0x9,
            /// <summary>
            /// Transport Layer Type.
            /// </summary>
            TLTYPE = 0xA,
            /// <summary>
            /// Maximum number of chunk data buffers processed per buffer.
            /// </summary>
            NUM_CHUNKS_MAX = 0xB,
            /// <summary>
            /// Minimum number of required announced buffers.
            /// </summary>
            NUM_ANNOUNCE_MIN = 0xC,
            /// <summary>
            /// Minimum value in bytes to align buffers.
            /// </summary>
            BUF_ALIGNMENT = 0xD,
            /// <summary>
            /// If bit 31 is set the camera interface will provide custom information.
            /// Each camera interface defines its own custom items. The bits below 32 can contain any information, e.g. counters.
            /// </summary>
            CUSTOM_INFO = 0x3e8,
            /// <summary>
            /// Returns the number of buffers lost because there was no queued buffer in the input buffer queue (duplicate of NUM_UNDERRUN).
            /// </summary>
            NUMBER_OF_FRAMES_LOST_QUEUE_UNDERRUN = 0x2,
            /// <summary>
            /// Number of corrupt buffers that have been delivered.
            /// </summary>
            NUMBER_OF_FRAMES_CORRUPT_ON_DELIEVRY = 0x3EA,
            /// <summary>
            /// Returns the current number of resend requests (correspond to spec GevStreamChannelSelectorStatisticNumberOfResends)
            /// </summary>
            STREAM_INFO_NUMBER_OF_RESENDS_REQUESTED_COUNT = 0x3EB,
        }

        /// <summary>
        /// Defines the type of information that is requested
        /// </summary>
        public enum ECameraInfoType
        {
            /// <summary>
            /// Manufacturer name
            /// </summary>
            Manufacturer = 0x1,
            /// <summary>
            /// Camera model name
            /// </summary>
            ModelName = 0x2,
            /// <summary>
            /// User name of camera or DataStream
            /// </summary>
            UserName = 0x6,
            /// <summary>
            /// Serial number of camera
            /// </summary>
            SerialNumber = 0x7,
            /// <summary>
            /// IP address of camera (xxx.xxx.xxx.xxx form)
            /// </summary>
            IPAddress = 0x3E9,
            /// <summary>
            /// MAC address of camera (hh:hh:hh:hh:hh:hh form)
            /// </summary>
            MACAddress = 0x3EA,
            /// <summary>
            /// InterfaceID of camera (hh:hh:hh:hh:hh:hh form)
            /// </summary>
            InterfaceID = 0x3EB
        }

        /// <summary>
        /// Defines the type of factory information that is requested
        /// </summary>
        public enum EFactoryInfoType
        {
            /// <summary>
            /// Version of the factory
            /// </summary>
            Version = 0,
            /// <summary>
            /// Build date of the factory
            /// </summary>
            BuildDate = 1,
            /// <summary>
            /// Build time of the factory
            /// </summary>
            BuildTime = 2,
            /// <summary>
            /// Manufacturer of the factory
            /// </summary>
            Manufacturer = 3
        }

        /// <summary>
        /// Contains pixel formats.
        /// </summary>
        public enum EPixelFormatType : ulong
        {
            /// <summary>
            /// Each value is built as colour class | (bits &lt;&lt; 16) | id. For example, MONO8 is
            /// 0x01 | 8 | 0x0001. The native SDK compares these exact numbers, so none may be
            /// changed.
            /// </summary>
            GVSP_PIX_MONO8 = 0x01080001,
            GVSP_PIX_MONO8_SIGNED = 0x01080002,

            GVSP_PIX_MONO10 = 0x01100003,
            /// <summary>
            /// The GVSP packed form reports 12 bits (0x0C) per pixel while the PFNC form on the
            /// next line reports 10 (0x0A). Their byte sizes from GetPixelTypeMemorySize are
            /// therefore 2 and 1.
            /// </summary>
            GVSP_PIX_MONO10_PACKED = 0x010C0004,
            PFNC_PIX_MONO10_PACKED = 0x010A0046,  // Defined by SFNC

            GVSP_PIX_MONO12 = 0x01100005,
            GVSP_PIX_MONO12_PACKED = 0x010C0006,
            PFNC_PIX_MONO12_PACKED = 0x010C0047,  // Defined by SFNC

            /// <summary>
            /// This value has no leading zero but is still 0x01100025: mono, 16 bits, id 0x25.
            /// </summary>
            GVSP_PIX_MONO14 = 0x1100025,
            GVSP_PIX_MONO16 = 0x01100007,

            GVSP_PIX_BAYGR8 = 0x01080008,
            GVSP_PIX_BAYRG8 = 0x01080009,
            GVSP_PIX_BAYGB8 = 0x0108000A,
            GVSP_PIX_BAYBG8 = 0x0108000B,

            GVSP_PIX_BAYGR10 = 0x0110000C,
            GVSP_PIX_BAYRG10 = 0x0110000D,
            GVSP_PIX_BAYGB10 = 0x0110000E,
            GVSP_PIX_BAYBG10 = 0x0110000F,

            GVSP_PIX_BAYGR12 = 0x01100010,
            GVSP_PIX_BAYRG12 = 0x01100011,
            GVSP_PIX_BAYGB12 = 0x01100012,
            GVSP_PIX_BAYBG12 = 0x01100013,

            GVSP_PIX_BAYGR10_PACKED = 0x010C0026,
            GVSP_PIX_BAYRG10_PACKED = 0x010C0027,
            GVSP_PIX_BAYGB10_PACKED = 0x010C0028,
            GVSP_PIX_BAYBG10_PACKED = 0x010C0029,

            GVSP_PIX_BAYGR12_PACKED = 0x010C002A,
            GVSP_PIX_BAYRG12_PACKED = 0x010C002B,
            GVSP_PIX_BAYGB12_PACKED = 0x010C002C,
            GVSP_PIX_BAYBG12_PACKED = 0x010C002D,

            PFNC_PIX_BAYGR10_PACKED = 0x010A0056,  // Defined by SFNC
            PFNC_PIX_BAYRG10_PACKED = 0x010A0058,  // Defined by SFNC
            PFNC_PIX_BAYGB10_PACKED = 0x010A0054,  // Defined by SFNC
            PFNC_PIX_BAYBG10_PACKED = 0x010A0052,  // Defined by SFNC

            PFNC_PIX_BAYGR12_PACKED = 0x010C0057,  // Defined by SFNC
            PFNC_PIX_BAYRG12_PACKED = 0x010C0059,  // Defined by SFNC
            PFNC_PIX_BAYGB12_PACKED = 0x010C0055,  // Defined by SFNC
            PFNC_PIX_BAYBG12_PACKED = 0x010C0053,  // Defined by SFNC

            GVSP_PIX_BAYGR16 = 0x0110002E,
            GVSP_PIX_BAYRG16 = 0x0110002F,
            GVSP_PIX_BAYGB16 = 0x01100030,
            GVSP_PIX_BAYBG16 = 0x01100031,

            /// <summary>
            /// Several names share one value here, such as RGB8_PACKED and PFNC_PIX_RGB8.
            /// Enum.ToString and parsing may return either name for the same number.
            /// </summary>
            GVSP_PIX_RGB8_PACKED = 0x02180014,
            PFNC_PIX_RGB8 = 0x02180014,
            GVSP_PIX_BGR8_PACKED = 0x02180015,
            GVSP_PIX_BGR8 = 0x02180015,

            GVSP_PIX_RGB10_PACKED = 0x02300018,
            GVSP_PIX_RGB10 = 0x02300018,
            GVSP_PIX_BGR10_PACKED = 0x02300019,
            GVSP_PIX_BGR10 = 0x02300019,

            GVSP_PIX_RGB12_PACKED = 0x0230001A,
            GVSP_PIX_RGB12 = 0x0230001A,
            GVSP_PIX_BGR12_PACKED = 0x0230001B,
            GVSP_PIX_BGR12 = 0x0230001B,

            GVSP_PIX_RGB16_PACKED = 0x02300033,
            GVSP_PIX_RGB16 = 0x02300033,

            GVSP_PIX_RGB10V1_PACKED = 0x0220001C,

            GVSP_PIX_RGB10V2_PACKED = 0x0220001D,

            GVSP_PIX_RGB12V1_PACKED = 0x02240034, // deprecated

            PFNC_PIX_RGB10_P = 0x021E005C,  // Defined by SFNC
            PFNC_PIX_BGR10_P = 0x021E0048,
            PFNC_PIX_RGB12_P = 0x0224005D,
            PFNC_PIX_BGR12_P = 0x02240049,  // Defined by SFNC

            GVSP_PIX_RGBA8 = 0x02200016,
            GVSP_PIX_RGBA8_PACKED = 0x02200016,
            PFNC_PIX_RGBA10 = 0x0240005F,  // Defined by SFNC
            PFNC_PIX_RGBA10_PACKED = 0x02280060,  // Defined by SFNC
            PFNC_PIX_RGBA12 = 0x02400061,  // Defined by SFNC
            PFNC_PIX_RGBA12_PACKED = 0x02300062,  // Defined by SFNC
            PFNC_PIX_RGBA14 = 0x02400063,  // Defined by SFNC
            PFNC_PIX_RGBA16 = 0x02400064,  // Defined by SFNC

            GVSP_PIX_BGRA8 = 0x02200017,
            GVSP_PIX_BGRA8_PACKED = 0x02200017,
            PFNC_PIX_BGRA10 = 0x0240004C,  // Defined by SFNC
            PFNC_PIX_BGRA10_PACKED = 0x0228004D,  // Defined by SFNC
            PFNC_PIX_BGRA12 = 0x0240004E,  // Defined by SFNC
            PFNC_PIX_BGRA12_PACKED = 0x0230004F,  // Defined by SFNC
            PFNC_PIX_BGRA14 = 0x02400050,  // Defined by SFNC
            PFNC_PIX_BGRA16 = 0x02400051,  // Defined by SFNC

            GVSP_PIX_YUV411_PACKED = 0x020C001E,
            GVSP_PIX_YUV422_PACKED = 0x0210001F,
            GVSP_PIX_YUV444_PACKED = 0x02180020,

            GVSP_PIX_RGB8_PLANAR = 0x02180021,
            GVSP_PIX_RGB10_PLANAR = 0x02300022,
            GVSP_PIX_RGB12_PLANAR = 0x02300023,
            GVSP_PIX_RGB16_PLANAR = 0x02300024,
            /*!< non standard pixel formats */
            GVSP_PIX_RGB8A = 0x02200025,

            /// <summary>
            /// Id 0 with 48 bits in colour class 2; GetPixelTypeMemorySize gives (48+4)/8 = 6
            /// bytes.
            /// </summary>
            GVSP_PIX_BGR16_PACKED_INTERNAL = 0x02300000,
            // PFNC names used by CCamera.HandleImage (colour class << 24 | bits << 16 | id)
            PFNC_PIX_RGBa8 = 0x02200016,
            PFNC_PIX_BGRa8 = 0x02200017,
            PFNC_PIX_RGBa10 = 0x0240005F,
            PFNC_PIX_RGBa12 = 0x02400061,
            PFNC_PIX_RGBa14 = 0x02400063,
            PFNC_PIX_RGBa16 = 0x02400064,
            PFNC_PIX_BAYGR8 = 0x01080008,
            PFNC_PIX_BAYRG8 = 0x01080009,
            PFNC_PIX_BAYGB8 = 0x0108000A,
            PFNC_PIX_BAYBG8 = 0x0108000B,
            PFNC_PIX_BAYGR10 = 0x0110000C,
            PFNC_PIX_BAYRG10 = 0x0110000D,
            PFNC_PIX_BAYGB10 = 0x0110000E,
            PFNC_PIX_BAYBG10 = 0x0110000F,
            PFNC_PIX_BAYGR12 = 0x01100010,
            PFNC_PIX_BAYRG12 = 0x01100011,
            PFNC_PIX_BAYGB12 = 0x01100012,
            PFNC_PIX_BAYBG12 = 0x01100013,
            PFNC_PIX_BAYGR16 = 0x0110002E,
            PFNC_PIX_BAYRG16 = 0x0110002F,
            PFNC_PIX_BAYGB16 = 0x01100030,
            PFNC_PIX_BAYBG16 = 0x01100031,
            PFNC_PIX_BAYGR10P = 0x010A0065,
            PFNC_PIX_BAYRG10P = 0x010A0066,
            PFNC_PIX_BAYGB10P = 0x010A0067,
            PFNC_PIX_BAYBG10P = 0x010A0068,
            PFNC_PIX_BAYGR12P = 0x010C0069,
            PFNC_PIX_BAYRG12P = 0x010C006A,
            PFNC_PIX_BAYGB12P = 0x010C006B,
            PFNC_PIX_BAYBG12P = 0x010C006C,
            // ELVIMEX_PIX_X is EInternalPixelFormatType.PF_X (bit 31 set)
            ELVIMEX_PIX_BAYGR8 = 0x81080008,
            ELVIMEX_PIX_BAYGR10 = 0x8110000C,
            ELVIMEX_PIX_BAYGR10P = 0x810A0056,
            ELVIMEX_PIX_BAYGR10_PACKED = 0x810C0026,
            ELVIMEX_PIX_BAYGR12 = 0x81100010,
            ELVIMEX_PIX_BAYGR12P = 0x810C0057,
            ELVIMEX_PIX_BAYGR12_PACKED = 0x810C002A,
            ELVIMEX_PIX_BAYGR16 = 0x8110002E,
            ELVIMEX_PIX_BAYRG8 = 0x81080009,
            ELVIMEX_PIX_BAYRG10 = 0x8110000D,
            ELVIMEX_PIX_BAYRG10P = 0x810A0058,
            ELVIMEX_PIX_BAYRG10_PACKED = 0x810C0027,
            ELVIMEX_PIX_BAYRG12 = 0x81100011,
            ELVIMEX_PIX_BAYRG12P = 0x810C0059,
            ELVIMEX_PIX_BAYRG12_PACKED = 0x810C002B,
            ELVIMEX_PIX_BAYRG16 = 0x8110002F,
            ELVIMEX_PIX_BAYGB8 = 0x8108000A,
            ELVIMEX_PIX_BAYGB10 = 0x8110000E,
            ELVIMEX_PIX_BAYGB10P = 0x810A0054,
            ELVIMEX_PIX_BAYGB10_PACKED = 0x810C0028,
            ELVIMEX_PIX_BAYGB12 = 0x81100012,
            ELVIMEX_PIX_BAYGB12P = 0x810C0055,
            ELVIMEX_PIX_BAYGB12_PACKED = 0x810C002C,
            ELVIMEX_PIX_BAYGB16 = 0x81100030,
            ELVIMEX_PIX_BAYBG8 = 0x8108000B,
            ELVIMEX_PIX_BAYBG10 = 0x8110000F,
            ELVIMEX_PIX_BAYBG10P = 0x810A0052,
            ELVIMEX_PIX_BAYBG10_PACKED = 0x810C0029,
            ELVIMEX_PIX_BAYBG12 = 0x81100013,
            ELVIMEX_PIX_BAYBG12P = 0x810C0053,
            ELVIMEX_PIX_BAYBG12_PACKED = 0x810C002D,
            ELVIMEX_PIX_BAYBG16 = 0x81100031,
            ELVIMEX_PIX_MONO8 = 0x81080001,
            ELVIMEX_PIX_MONO10 = 0x81100003,
            ELVIMEX_PIX_MONO10P = 0x810A0046,
            ELVIMEX_PIX_MONO10_PACKED = 0x810C0004,
            ELVIMEX_PIX_MONO12 = 0x81100005,
            ELVIMEX_PIX_MONO12P = 0x810C0047,
            ELVIMEX_PIX_MONO12_PACKED = 0x810C0006,
            ELVIMEX_PIX_MONO16 = 0x81100007,
        }

        /// <summary>
        /// Contains internal pixel formats.
        /// </summary>
        public enum EInternalPixelFormatType : ulong
        {
            /// <summary>
            /// Each internal value is the matching GVSP or PFNC value with bit 31 set. For example,
            /// PF_MONO8 is 0x80000000 | 0x01080001. Clearing bit 31 recovers the public format.
            /// </summary>
            PF_MONO8 = 0x81080001,
            PF_MONO8_SIGNED = 0x81080002,

            PF_MONO10 = 0x81100003,
            PF_MONO10_PACKED = 0x810C0004,
            PF_MONO10_P = 0x810A0046,

            PF_MONO12 = 0x81100005,
            PF_MONO12_PACKED = 0x810C0006,
            PF_MONO12_P = 0x810C0047,

            PF_MONO14 = 0x81100025,
            PF_MONO16 = 0x81100007,

            PF_BAYGR8 = 0x81080008,
            PF_BAYRG8 = 0x81080009,
            PF_BAYGB8 = 0x8108000A,
            PF_BAYBG8 = 0x8108000B,

            PF_BAYGR10 = 0x8110000C,
            PF_BAYRG10 = 0x8110000D,
            PF_BAYGB10 = 0x8110000E,
            PF_BAYBG10 = 0x8110000F,

            PF_BAYGR12 = 0x81100010,
            PF_BAYRG12 = 0x81100011,
            PF_BAYGB12 = 0x81100012,
            PF_BAYBG12 = 0x81100013,

            PF_BAYGR10_PACKED = 0x810C0026,
            PF_BAYRG10_PACKED = 0x810C0027,
            PF_BAYGB10_PACKED = 0x810C0028,
            PF_BAYBG10_PACKED = 0x810C0029,

            PF_BAYGR12_PACKED = 0x810C002A,
            PF_BAYRG12_PACKED = 0x810C002B,
            PF_BAYGB12_PACKED = 0x810C002C,
            PF_BAYBG12_PACKED = 0x810C002D,

            PF_BAYGR10_P = 0x810A0056,
            PF_BAYRG10_P = 0x810A0058,
            PF_BAYGB10_P = 0x810A0054,
            PF_BAYBG10_P = 0x810A0052,

            PF_BAYGR12_P = 0x810C0057,
            PF_BAYRG12_P = 0x810C0059,
            PF_BAYGB12_P = 0x810C0055,
            PF_BAYBG12_P = 0x810C0053,

            PF_BAYGR16 = 0x8110002E,
            PF_BAYRG16 = 0x8110002F,
            PF_BAYGB16 = 0x81100030,
            PF_BAYBG16 = 0x81100031,

            PF_RGB8_PACKED = 0x82180014,
            PF_RGB8 = 0x82180014,
            PF_BGR8_PACKED = 0x82180015,
            PF_BGR8 = 0x82180015,

            PF_RGB10_PACKED = 0x82300018,
            PF_RGB10 = 0x82300018,
            PF_BGR10_PACKED = 0x82300019,
            PF_BGR10 = 0x82300019,

            PF_RGB12_PACKED = 0x8230001A,
            PF_RGB12 = 0x8230001A,
            PF_BGR12_PACKED = 0x8230001B,
            PF_BGR12 = 0x8230001B,

            PF_RGB16_PACKED = 0x82300033,
            PF_RGB16 = 0x82300033,

            PF_RGB10V1_PACKED = 0x8220001C,
            PF_RGB10V2_PACKED = 0x8220001D,
            PF_RGB12V1_PACKED = 0x82240034,

            PF_RGB10_P = 0x821E005C,
            PF_BGR10_P = 0x821E0048,
            PF_RGB12_P = 0x8224005D,
            PF_BGR12_P = 0x82240049,

            PF_RGBA8 = 0x82200016,
            PF_RGBA8_PACKED = 0x82200016,
            PF_RGBA10 = 0x8240005F,
            PF_RGBA10_PACKED = 0x82280060,
            PF_RGBA12 = 0x82400061,
            PF_RGBA12_PACKED = 0x82300062,
            PF_RGBA14 = 0x82400063,
            PF_RGBA16 = 0x82400064,

            PF_BGRA8 = 0x82200017,
            PF_BGRA8_PACKED = 0x82200017,
            PF_BGRA10 = 0x8240004C,
            PF_BGRA10_PACKED = 0x8228004D,
            PF_BGRA12 = 0x8240004E,
            PF_BGRA12_PACKED = 0x8230004F,
            PF_BGRA14 = 0x82400050,
            PF_BGRA16 = 0x82400051,

            PF_YUV411_PACKED = 0x820C001E,
            PF_YUV422_PACKED = 0x8210001F,
            PF_YUV444_PACKED = 0x82180020,

            PF_RGB8_PLANAR = 0x82180021,
            PF_RGB10_PLANAR = 0x82300022,
            PF_RGB12_PLANAR = 0x82300023,
            PF_RGB16_PLANAR = 0x82300024,

            PF_BGR16_PACKED_INTERNAL = 0x82300000,
        }

        // Bit 24 is undefined according to [GigE Vision v1.2 pag. 66]
        // Bit 25 is undefined according to [GigE Vision v1.2 pag. 66]
        // Bit 28 is undefined according to [GigE Vision v1.2 pag. 66]
        // EPixelFormatType.GVSP_PIX_MONO10_PACKED will not match any of the above bits so don't test if bit 24 is set.
        /// <summary>
        /// Contains the color information of the pixel.
        /// </summary>
        public enum EPixelTypeColorInfo : uint
        {
            /// <summary>
            /// The pixel is a monochrome color.
            /// </summary>
            Monochrome = GVSP_PIX_MONO,       // EPixelFormatType.GVSP_GVSP_PIX_MONO8 is the only type that qualifies to match the bit
            /// <summary>
            /// The pixel is a RGB color.
            /// </summary>
            RGB = GVSP_PIX_RGB,                // EPixelFormatType.GVSP_PIX_RGB8_PACKED is the only type that qualifies to match the bit
            /// <summary>
            /// Custom pixel format
            /// </summary>
            Custom = GVSP_PIX_CUSTOM  // EPixelFormatType.GVSP_PIX_GVSP_PIX_NRZ10 is the only type that qualifies to match the bit
        }

        /// <summary>
        /// Contains the status of an image.
        /// </summary>
        public enum EImageStatus : uint
        {
            /// <summary>
            /// No status.
            /// </summary>
            None = 0,
            /// <summary>
            /// The image is empty.
            /// </summary>
            Empty = 1,
            /// <summary>
            /// The image comes from an acquisition.
            /// </summary>
            Acquisition = 2,
            /// <summary>
            /// The image comes from a conversion.
            /// </summary>
            Conversion = 3
        }

        /// <summary>
        /// Specifies event types.
        /// </summary>
        public enum EDeviceEventType
        {
            /// <summary>
            /// Not valid
            /// </summary>
            NEW_BUFFER = 1,
            /// <summary>
            /// Event defined by GigEVision specification: GEV_EVENT_CMD
            /// </summary>
            GEV_EVENT_CMD = 1001,
            /// <summary>
            /// Event defined by GigEVision specification: GEV_EVENTDATA_CMD
            /// </summary>
            GEV_EVENTDATA_CMD = 1002,
            /// <summary>
            /// Event defined by GenICam Transport Layer: GevError
            /// </summary>
            ERROR = 1003,
            /// <summary>
            /// Event defined by for device connection handling
            /// </summary>
            CONNECTION = 1004,
            /// <summary>
            /// Maximum index for Event iD
            /// </summary>
            MAX_ID = 1005
        }


        /// <summary>
        /// Defines the type of information that is requested.
        /// </summary>
        public enum EInfoDataType
        {
            /// <summary>
            /// Type is unknown
            /// </summary>
            Unknown = 0,
            /// <summary>
            /// Value is a string
            /// </summary>
            String = 1,
            /// <summary>
            /// Value is a stringlist
            /// </summary>
            StringList = 2,
            /// <summary>
            /// Value is a signed int (16-bit)
            /// </summary>
            Int16 = 3,
            /// <summary>
            /// Value is a unsigned int (16-bit)
            /// </summary>
            UInt16 = 4,
            /// <summary>
            /// Value is a signed int (32-bit)
            /// </summary>
            Int32 = 5,
            /// <summary>
            /// Value is a unsigned int (32-bit)
            /// </summary>
            UInt32 = 6,
            /// <summary>
            /// Value is a signed int (64-bit)
            /// </summary>
            Int64 = 7,
            /// <summary>
            /// Value is a unsigned int (64-bit)
            /// </summary>
            UInt64 = 8,
            /// <summary>
            /// Value is a float (64-bit)
            /// </summary>
            Float64 = 9,
            /// <summary>
            /// Value is a pointer
            /// </summary>
            Ptr = 10,
            /// <summary>
            /// Value is a boolean (8-bit)
            /// </summary>
            Bool8 = 11,
            /// <summary>
            /// Value is a size (maximum address space of the host processor)
            /// </summary>
            SizeT = 12,
            /// <summary>
            /// Value is a pointer to a buffer
            /// </summary>
            Buffer = 13,
            /// <summary>
            /// Value is the distance between 2 pointers (maximum address space of the host processor)
            /// </summary>
            PtrDiff = 14,
            /// <summary>
            /// Custom constant boundary. Values above this are custom types for each individual Transport Layer
            /// </summary>
            Custom = 1000,
        }

        /// <summary>
        /// Contains TLType values.
        /// </summary>
        public enum ETLInfoType
        {
            /// <summary>
            /// Request Unique ID of Transport Layer (NOT loadable).
            /// </summary>
            ID = 0,
            /// <summary>
            /// Request Vendor Name (NOT loadable).
            /// </summary>
            Vendor = 1,
            /// <summary>
            /// Request Model name (NOT loadable).
            /// </summary>
            Model = 2,
            /// <summary>
            /// Request Version number (NOT loadable).
            /// </summary>
            Version = 3,
            /// <summary>
            /// Request Transport Layer Type (NOT loadable).
            /// </summary>
            Type = 4,
            /// <summary>
            /// Request File name, including full path.
            /// </summary>
            Name = 5,
            /// <summary>
            /// Request Full File name, including full path.
            /// </summary>
            PathName = 6,
            /// <summary>
            /// [Custom Name] Name of the Transport Layer.
            /// </summary>
            DisplayName = 7
        }

        // 
        // Transport layers enums
        //
        // Enums with an unique EnumType on SDK level
        //

        /// <summary>
        /// The type of key represented by the event
        /// </summary>
        public enum EDeviceConnectionType
        {
            // No event defined by GenCp
            /// <summary>
            /// The transport layer has seen the device connected (discovery)
            /// </summary>
            Connected,
            /// <summary>
            /// The transport layer has seen the device disconnected (discovery or when it tried to send)
            /// </summary>
            Disconnected,
            /// <summary>
            /// The transport layer detected a drop in control of device, may be caused by overlapping control and heatbeat times.
            /// </summary>
            LostControl
        }

        /// <summary>
        /// Buffer transfer completed.
        /// </summary>
#pragma warning disable 1591
        public enum EBufferInfoCmd
        {
            /// <summary>
            /// These numbers select which single field of BufferInfoStruct the native call fills,
            /// so each command must be read through its matching field.
            /// </summary>
            BASE = 0,
            SIZE = 1,
            USER_PTR = 2,
            TIMESTAMP = 3,
            NEW_DATA = 4,
            ISQUEUED = 5,
            IS_ACQUIRING = 6,
            IS_INCOMPLETE = 7,
            TLTYPE = 8,
            SIZE_FILLED = 9,
            WIDTH = 10,
            HEIGHT = 11,
            XOFFSET = 12,
            YOFFSET = 13,
            XPADDING = 14,
            YPADDING = 15,
            FRAMEID = 16,
            IMAGEPRESENT = 17,
            IMAGEOFFSET = 18,

            #region PAYLOADTYPE

            /// <summary>
            /// The payload type is returned through the pointer-sized PayloadType field.
            /// </summary>
            PAYLOADTYPE = 19,

            #endregion

            #region PIXELFORMAT

            /// <summary>
            /// The pixel format of the immages, item will not be used on all streams
            /// </summary>
            PIXELFORMAT = 20,
            /// <summary>
            /// The pixel format of the images on stream
            /// </summary>
            PIXELTYPE = 20,
            /// <summary>
            /// The pixel format namespace of the images
            /// </summary>
            PIXELFORMAT_NAMESPACE = 21,

            #endregion

            #region DELIVERED_IMAGEHEIGHT

            /// <summary>
            /// The delivered image height, item will not be used on all streams
            /// </summary>
            DELIVERED_IMAGEHEIGHT = 22,

            #endregion

            #region CHUNKPAYLOADSIZE

            /// <summary>
            /// The delivered chunk payload size, item will not be used on all streams
            /// </summary>
            DELIVERED_CHUNKPAYLOADSIZE = 23,

            #endregion
            /// <summary>
            /// CHUNKLAYOUTID and FILENAME continue the sequence at 24 and 25.
            /// </summary>
            CHUNKLAYOUTID = 24,
            FILENAME = 25,

            /// <summary>
            /// Values from 1000 up are custom commands.
            /// </summary>
            BUFFER_INFO_CUSTOM_ID = 1000,

            /// <summary>
            /// Number of packets missing, not defined by the ELVIMEX SDK, GigEVision or GenICam
            /// </summary>
            NUM_PACKETS_MISSING,

            /// <summary>
            /// BLOCK_ID shares 16 with FRAMEID, and NUM_PACKETS_MISSING takes the implicit value
            /// 1001 from the entry before it.
            /// </summary>
            BLOCK_ID = 16,
            /// <summary>
            /// Enumeration number, if the buffer has more than one image
            /// </summary>
            NUMBER = 1003,
        }
#pragma warning restore 1591

        /// <summary>
        /// Defines the type of information that is requested about a event item.
        /// </summary>
        public enum EEventInfoID
        {
            /// <summary>
            /// The only info ID; it pairs with EventInfoData.
            /// </summary>
            NUM_ENTRYS_IN_QUEUE = 1,
        }

        /// <summary>
        /// Defines how the image access flow is organized.
        /// </summary>
        public enum EAcqQueueType
        {
            /// <summary>
            /// Input to output mode.
            /// </summary>			
            INPUT_TO_OUTPUT,
            /// <summary>
            /// Output discard mode.
            /// </summary>			
            OUTPUT_DISCARD
        }

        /// <summary>
        /// Defines the stop action started by J_DataStream_StopAcquisition.
        /// </summary>
        public enum EAcqStopFlags
        {
            /// <summary>
            /// Nothing will be done.
            /// </summary>			
            NONE = 0,
            /// <summary>
            /// Skip the calls to kill the inputQueue and outputQueue and deactivate the notifications.
            /// </summary>	
            KILL = 1
        }

        /// <summary>
        /// Provides the possibility to decide which condition will trigger the event.
        /// </summary>
        public enum EAcqStartFlags
        {
            /// <summary>
            /// Do same as NEW_IMAGE.
            /// </summary>			
            DEFAULT,
            /// <summary>
            /// Wait for next image. LAST_IMAGE will be ignored if this flag is set.
            /// </summary>			
            NEXT_IMAGE,
            /// <summary>
            /// Return the last image. NEW_IMAGE must also be set to have an affect.
            /// </summary>			
            LAST_IMAGE,
            /// <summary>
            /// Grab a new image. LAST_IMAGE must also be set to have an affect.
            /// </summary>			
            NEW_IMAGE
        }

        /// <summary>
        /// Contains all kind of information that is available about a DataStream item.
        /// </summary>
        public enum EDataStreamParamCmd
        {
            /// <summary>
            /// Flag for sending resend requests.
            /// </summary>
            CanResend = 0x1,
            /// <summary>
            /// Provides information on the number of bytes per image [read-only].
            /// </summary>
            NumberOfBytesPerFrame = 0x2,
            /// <summary>
            /// When a corrupt frame is encountered:
            /// If parameter = 0, the frame is invoked and buffer.IsIncomplete will be set.
            /// If parameter = 1, the frame will not be invoked.
            /// 
            /// [Has more meaning if the data stream has been configured for packed resends, otherwise use PassCorruptFrames flag on device.]
            /// </summary>
            PassCorruptFrames = 0x3,
            /// <summary>
            /// Maximum number of frames in not completed list.
            /// 
            /// [Has more meaning if the data stream has been configured for packed resends]
            /// </summary>	
            MaxFramesInNotCompletedList = 0x4,
            /// <summary>
            /// Everytime rx packet timout timer expire, add one rx timeout cycle. Once the number of cycle reached this parameter, flush not completed list.
            /// 
            /// [Has more meaning if the data stream has been configured for packed resends]
            /// </summary>	
            RxTimeoutsBeforeListFlush = 0x5,
            /// <summary>
            /// Maximum number of out of order packets before resend request.
            /// 
            /// [Has more meaning if the data stream has been configured for packed resends]
            /// </summary>	
            OutOfOrderPacketsBeforeResend = 0x6,
            /// <summary>
            /// Specifies the number of milliseconds before a packet receive because considered rx timeout.
            /// </summary>	
            RxTimeout = 0x7,
            /// <summary>
            /// Enable/disable wire shark mode.
            /// </summary>	
            EnableWireSharkMode = 0x8
        }
        /// <summary>
        /// The access mode of the camera when opened UNKNOWN permission can only be fetched
        /// </summary>
        public enum EDeviceAccessFlags
        {
            /// <summary>
            /// Unknown parameter should not be used
            /// </summary>
            [System.ComponentModel.Browsable(false)]
            UNKNOWN = 0,
            /// <summary>
            /// This permission is seen as OpenExclusive if openned from the same PC application process
            ///												   OpenControl if openned from a different PC application process
            /// </summary>
            None,
            /// <summary>
            /// Root access as seen by the host
            /// </summary>
            ReadOnly,
            /// <summary>
            /// Controlling access as seen by the network stack
            /// </summary>
            Control,
            /// <summary>
            /// Camera cannot be seen in discover list
            /// </summary>
            [System.ComponentModel.Browsable(false)]
            Exclusive
        };
#pragma warning disable 1591
        /// <summary>
        /// These numbers are passed straight to the native configuration queries and must keep
        /// their values.
        /// </summary>
        public enum EConfInfoType
        {
            ModelName = 0,
            VendorName = 1,
            ToolTip = 2,
            StandardNameSpace = 3,
            GenApiVersion = 4,
            SchemaVersion = 5,
            DeviceVersion = 6,
            ProductGuid = 7,
            VersionGuid = 8
        };
        public enum EConfNameSpace
        {
            Custom = 0,
            Standard = 1,
            _UndefinedNameSpace = 2
        };
        public enum EConfNodeType
        {
            // Local use only
            UnknowNodeType = 1,
            /// <summary>
            /// Entries after INode count up from 100, so ICategory is 101 and IPortConstruct is
            /// 128. Inserting an entry in the middle shifts every later value.
            /// </summary>
            INode = 100,
            ICategory,
            IInteger,
            IEnumeration,
            IEnumEntry,
            IMaskedIntReg,
            IRegister,
            IIntReg,
            IFloat,
            IFloatReg,
            ISwissKnife,
            IIntSwissKnife,
            IIntKey,
            ITextDesc,
            IPort,
            IConfRom,
            IAdvFeatureLock,
            ISmartFeature,
            IStringReg,
            IBoolean,
            ICommand,
            IConverter,
            IIntConverter,
            IChunkPort,
            INodeMap,
            INodeMapDyn,
            IDeviceInfo,
            ISelector,
            IPortConstruct
        };

        public enum EConfAccessMode
        {
            /// <summary>
            /// Values 0 to 4 run from least to most access, so a comparison such as mode &gt;= RO
            /// means the node is readable.
            /// </summary>
            NI = 0, // Not implemented
            NA = 1, // Not available
            WO = 2, // Write Only
            RO = 3, // Read Only
            RW = 4, // Read and Write
            _UndefinedAccesMode = 5  // internal use
        };

        public enum EConfVisibility
        {
            /// <summary>
            /// Visibility rises from 0 to 3. The value 99 lies outside that range and is hidden
            /// from property grids together with Invisible.
            /// </summary>
            Beginner = 0,
            Expert = 1,
            Guru = 2,
            [System.ComponentModel.Browsable(false)]
            Invisible = 3,
            [System.ComponentModel.Browsable(false)]
            _UndefinedVisibility = 99 // internal use
        };

        public enum EConfRepresentation
        {
            Linear = 0,
            Logarithmic = 1,
            Boolean = 2,
            PureNumber = 3,	// no unit
            HexNumber = 4,	// hex representation
            IPV4Address = 5,
            MACAddress = 6,
            _UndefinedRepresentation = 7  // internal use
	    };

        public enum EConfCachingMode
        {
			/// <summary>
			/// Passed by value to and from the native node calls, so the numbers must not change.
			/// </summary>
			NoCache = 0,
			WriteThrough = 1,
			WriteAround = 2	,
			_UndefinedCachingMode = 3  // internal use
        };

        public enum EDisplayNotation
        {
            Automatic = 0,
            Fixed = 1,
            Scientific = 2,
            _UndefinedEDisplayNotation = 3  // internal use
        };

        public enum EEventError
        {
            /// <summary>
            /// Implicit values 0, 1 and 2.
            /// </summary>
            Success,
            Error,
            Timeout
        };

        public enum ESaveSettingsFlag
        {
            Auto = 0,
            StreamableOnly = 1,
            ForceAll = 2
        };

        public enum ELoadSettingsFlag
        {
            Auto = 0,
            ValidateOnly = 1,
            ForceWrite = 2
        };

        public enum EInterpolationType
        {
            /// <summary>
            /// Marshalled as an int inside UndistortStruct.
            /// </summary>
            InterpolationNone = 0,
            InterpolationBiLinear = 1
        };

        public enum EIVWWindowType
        {
            /// <summary>
            /// Passed as the window-type argument of J_Image_OpenViewWindowEx.
            /// </summary>
            Overlapped = 0,
            Child = 1,
            ChildStretch = 2,
            OverlappedStretch = 3
        };

        public enum EIVWOptionType
        {
            /// <summary>
            /// Selects which IVWOptionValue member is meaningful: the Boolean options use
            /// BooleanValue and CallbackMask uses UInt32Value.
            /// </summary>
            MouseZoom = 0,
            MouseCursor = 1,
            CallbackMask = 2,
            DoubleBuffering = 3
        };

        public enum EIVWCallbackType : uint
        {
            /// <summary>
            /// Single-bit flags, so several types can be combined in the CallbackMask option. Each
            /// callback reports exactly one of them.
            /// </summary>
            J_IVW_CB_WINDOW_MOVE = 0x0001,
            J_IVW_CB_WINDOW_SIZE = 0x0002,
            J_IVW_CB_MOUSE_MOVE = 0x0004,
            J_IVW_CB_MOUSE_LBUTTON_DOWN = 0x0008,
            J_IVW_CB_MOUSE_LBUTTON_UP = 0x0010,
            J_IVW_CB_MOUSE_RBUTTON_DOWN = 0x0020,
            J_IVW_CB_MOUSE_RBUTTON_UP = 0x0040,
            J_IVW_CB_ZOOM_POS = 0x0080,
            J_IVW_CB_AREA_SELECT = 0x0100,
            J_IVW_CB_USER_DRAW_IMAGE = 0x0200,
            J_IVW_CB_USER_DRAW_VIEW_WINDOW = 0x0400
        };
#pragma warning restore 1591

        #region Conditional Variable  - Only used by EBus JANUS

        /// <summary>
        /// Wait result returned from QmWaitForCondition
        /// </summary>
        public enum ECondWaitResult
        {
            /// <summary>
            /// The condition has timedout
            /// </summary>
            WaitTimeout,
            /// <summary>
            /// The condition has been signalled with value 0
            /// </summary>
            WaitSignal,
            /// <summary>
            /// The condtion has been released with value 0
            /// </summary>
            WaitExit,
            /// <summary>
            /// The condition has been signalled with value 1
            /// </summary>
            WaitSignal1,
            /// <summary>
            /// The condtion has been released with value 1
            /// </summary>
            WaitExit1,
            /// <summary>
            /// The condition has been signalled with value 2
            /// </summary>
            WaitSignal2,
            /// <summary>
            /// The condtion has been released with value 2
            /// </summary>
            WaitExit2,
            /// <summary>
            /// The condition has been signalled with value 3
            /// </summary>
            WaitSignal3,
            /// <summary>
            /// The condtion has been released with value 3
            /// </summary>
            WaitExit3,
            /// <summary>
            /// The condition has been signalled with value 4
            /// </summary>
            WaitSignal4,
            /// <summary>
            /// The condtion has been released with value 4
            /// </summary>
            WaitExit5,
            /// <summary>
            /// The condition has been signalled with value 5
            /// </summary>
            WaitSignal6,
            /// <summary>
            /// The condtion has been released with value 5
            /// </summary>
            WaitExit6,
            /// <summary>
            /// The condition has been signalled with value 6
            /// </summary>
            WaitSignal7,
            /// <summary>
            /// The condtion has been released with value 6
            /// </summary>
            WaitExit7,
            /// <summary>
            /// The condition has been signalled with value 7
            /// </summary>
            WaitSignal8,
            /// <summary>
            /// The condtion has been released with value 7
            /// </summary>
            WaitExit8,
            /// <summary>
            /// The condition has been signalled with value 8
            /// </summary>
            WaitSignal9,
            /// <summary>
            /// The condtion has been released with value 8
            /// </summary>
            WaitExit9,
            /// <summary>
            /// Wait function retuned with error, may indicate the calling thread has been killed
            /// </summary>
            WaitError
        };

        #endregion // Conditional Variable  - Only used by EBus JANUS

        /// <summary>
        /// Available interpolation methods when reconstructing a color image from raw data
        /// especially Bayer encoded images.
        /// </summary>
        public enum EColorInterpolationAlgorithm : int
        {
            /// <summary>
            /// This method calculates the red and blue pixels by bilinear interpolation, and the
            /// green pixels by adaptive color plane interpolation.
            /// </summary>
            BayerStandard = 0,
            /// <summary>
            /// This method calculates the red and blue pixels by bilinear interpolation, and the
            /// green pixels by adaptive color plane interpolation.
            /// </summary>
            BayerStandardMultiprocessor = 1,
            /// <summary>
            /// This method uses gradient interpolation, image sharp and color compensation to
            /// enhance the result.
            /// </summary>
            BayerExtended = 2,
            /// <summary>
            /// This method uses gradient interpolation, image sharp and color compensation to
            /// enhance the result.
            /// </summary>
            BayerExtendedMultiprocessor = 3,
            /// <summary>
            /// This method reuse the existing color data for nearby pixels to generate a value.
            /// </summary>
            BayerSimple = 4,
            /// <summary>
            /// This method reuse the existing color data for nearby pixels to generate a value.
            /// </summary>
            BayerSimpleMultiprocessor = 5,
            /// <summary>
            /// This method is inherited from the previous ELVIMEX SDK and uses a color weighting
            /// algorithm to calculate Red, Green and Blue pixels located in the center of the
            /// mask.
            /// </summary>
            BayerFast = 6,
            /// <summary>
            /// This method is inherited from the previous ELVIMEX SDK and uses a color weighting
            /// algorithm to calculate Red, Green and Blue pixels located in the center of the
            /// mask.
            /// </summary>
            BayerFastMultiprocessor = 7
        }

        /// <summary>
        /// Enumerates the available flip operations.
        /// </summary>
        public enum EFlipType
        {
            /// <summary>
            /// Horizontal flip (left-to-right).
            /// </summary>
            FlipHorizontally,
            /// <summary>
            /// Vertical flip (top-to-bottom).
            /// </summary>
            FlipVertically
        }

        /// <summary>
        /// Enumerates the available rotate operations.
        /// </summary>
        public enum ERotateType
        {
            /// <summary>
            /// Rotation by 90 degrees in clockwise direction.
            /// </summary>
            Rotate90DegCw,
            /// <summary>
            /// Rotation by 90 degrees in counter clockwise direction.
            /// </summary>
            Rotate90DegCcw,
            /// <summary>
            /// Rotation by 180 degrees (upside-down).
            /// </summary>
            Rotate180Deg
        }

        /// <summary>
        /// Determines if the parallel processing should be disabled or enabled when it is
        /// available.
        /// </summary>
        public enum EParallelProcessingMode
        {
            /// <summary>
            /// The module should decide how the processor should be used.  That decision is based
            /// on the number of processor that are available.  Multiple will not be selected
            /// if multiple processor are not available.
            /// </summary>
            Default = -1,
            /// <summary>
            /// The constructor should not use multiple processor.
            /// </summary>
            Disabled,
            /// <summary>
            /// The constructor may use multiple processor if the system has sufficient number
            /// to be effective.
            /// </summary>
            Enabled
        }

        /// <summary>
        /// Lists the supported file types of J_Image_SaveFile().
        /// </summary>
        public enum ESaveFileFormat
        {
            /// <summary>
            /// Tagged Image File Format (TIFF).
            /// </summary>
            Tiff = 1,	// TIFF image
            /// <summary>
            /// Joint Photographics Expert Group (JPEG).
            /// </summary>
            Jpeg = 2,	// JPEG image
            /// <summary>
            /// Bitmap image (BMP).
            /// </summary>
            Bmp = 3,	// BMP image
            /// <summary>
            /// ELVIMEX own format (raw format).
            /// </summary>
            Elvimex = 4,
            /// <summary>
            /// RAW image.
            /// </summary>
            RAW = 5,
        }

        /// <summary>
        /// Contains all available process function types for J_Image_Processing.
        /// </summary>
        public enum EProcessFunctionType
        {
            /// <summary>
            /// Represents the J_Image_ColorCompensation processing function.
            /// </summary>
            RedCompensation = 0,
            /// <summary>
            /// Represents the J_Image_ColorCompensationMulti processing function.
            /// </summary>
            RedCompensationMulti = 1,
            /// <summary>
            /// Represents the J_Image_ColorCompensation processing function.
            /// </summary>
            GreenCompensation = 2,
            /// <summary>
            /// Represents the J_Image_ColorCompensationMulti processing function.
            /// </summary>
            GreenCompensationMulti = 3,
            /// <summary>
            /// Represents the J_Image_LensDistortion processing function.
            /// </summary>
            LensDistortion = 10,
            /// <summary>
            /// Represents the J_Image_LensDistortionMulti processing function.
            /// </summary>
            LensDistortionMulti = 11,
            /// <summary>
            /// Represents the J_Image_LensDistortionMapInit processing function.
            /// </summary>
            LensDistortionMapInit = 12,
            /// <summary>
            /// Represents the J_Image_LensDistortionMapFree processing function.
            /// </summary>
            LensDistortionMapFree = 13,
        }

        /// <summary>
        /// Contains all the possibilities for the colorspace conversion.
        /// </summary>
        public enum EColorConversionPixelFormat
        {
            /// <summary>
            /// Pixelformat is not valid.
            /// </summary>		
            PixelFormatNone = 0,
            /// <summary>
            /// Pixel format in memory is RGB only the order is swapped.
            /// </summary>		
            PixelFormat24BitSwapRB = 1,
            /// <summary>
            /// Pixel format is 8 bit monochrom.
            /// </summary>		
            PixelFormat8BitY = 2,
            /// <summary>
            /// Pixel format is YUV 4:4:4 without compression on byte level.
            /// </summary>		
            PixelFormat24BitUYV = 3,
            /// <summary>
            /// Pixel format is YCbCr as per CCIR Rec. 709.
            /// </summary>		
            PixelFormat24BitYCBCR = 4,
            /// <summary>
            /// Pixel format in memory is BGR with 16 bit per color order is swapped.
            /// </summary>		
            PixelFormat48BitSwapRB = 5,
            /// <summary>
            /// Pixel format is 16 bit monochrom.
            /// </summary>		
            PixelFormat16BitY = 6,
            /// <summary>
            /// Pixel format in memory for RGB is BGR, for YUV UYV.
            /// </summary>		
            PixelFormatSwapRB = 7,
            /// <summary>
            /// Pixel format in memory for RGB is BGR, for YUV UYV.
            /// </summary>		
            PixelFormatY = 8,
            /// <summary>
            /// 3 byte RGB will be converted to HSI vision style return image in BGR format (deprecated).
            /// </summary>		
            PixelFormat3YH = 9,
            /// <summary>
            /// 3 byte RGB will be converted to HSI vision style return image in BGR format ordered per Pixel (deprecated).
            /// </summary>		
            PixelFormat3YV = 10,
            /// <summary>
            /// Takes lower bits of the bayer input image and create 1 byte out of 2 input bytes, e.g. 2 pixels Bayer10 data is converted to 1 byte; needed for low cost USB3 boards.
            /// </summary>		
            PF_EXTRACT_ALPHA = 11        // internal use
        }

        #endregion

        #region Structures

        /// <summary>
        /// Defines the handling event data.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1, Size = 12)]
        public struct ActionCommandAck
        {
            /// <summary>
            /// With Pack = 1 the four ushorts take bytes 0 to 7 and IPAddress takes bytes 8 to 11,
            /// which is the 12 bytes fixed by Size. Reordering fields changes where the native
            /// acknowledge data lands.
            /// </summary>
            public ushort Status;
            public ushort Type;
            public ushort Length;
            public ushort ID;
            /// <summary>
            /// The four-byte address is read as a raw uint; its byte order is whatever the native
            /// buffer holds.
            /// </summary>
            public uint IPAddress;
        }

        /// <summary>
        /// Holds the missing struct buffer information
        /// </summary>
        [StructLayout(LayoutKind.Explicit)]
        public struct BufferInfoStruct
        {
            /// <summary>
            /// Adress of the buffer
            /// </summary>
            [FieldOffset(0)]
            public IntPtr Base;
            /// <summary>
            /// Size of the buffer
            /// </summary>
            [FieldOffset(0)]
            public IntPtr Size;
            /// <summary>
            /// Userpointer that could be used for private data
            /// </summary>
            [FieldOffset(0)]
            public IntPtr UserPointer;
            /// <summary>
            ///  Timestamp stored for the transfer completion
            /// </summary>
            [FieldOffset(0)]
            public ulong TimeStamp;
            /// <summary>
            /// Unique buffer identifier supporting an 64-bit sequence
            /// </summary>
            [FieldOffset(0)]
            public ulong BufferNumber;
            /// <summary>
            /// Specifies if the buffer is completed and is valid.
            /// </summary>
            [FieldOffset(0)]
            public bool NewData;
            /// <summary>
            /// Specifies if the buffer is in the output queue
            /// </summary>
            [FieldOffset(0)]
            public bool IsQueued;
            /// <summary>
            /// Type of the transfer (specific to the GigE-Vision GVSP Protocol)
            /// </summary>
            [FieldOffset(0)]
            public IntPtr PayloadType;
            /// <summary>
            /// Pixel format of the image
            /// </summary>
            [FieldOffset(0)]
            public EPixelFormatType PixelFormat;
            /// <summary>
            /// Width of the image
            /// </summary>
            [FieldOffset(0)]
            public IntPtr Width;
            /// <summary>
            /// Height of the image
            /// </summary>
            [FieldOffset(0)]
            public IntPtr Height;
            /// <summary>
            /// Horizontal offset of the acquired image
            /// </summary>
            [FieldOffset(0)]
            public IntPtr XOffset;
            /// <summary>
            /// Vertical offset of the image
            /// </summary>
            [FieldOffset(0)]
            public IntPtr YOffset;
            // Description on size of the horizontal padding
            [FieldOffset(0)]
            public IntPtr XPadding;
            /// <summary>
            /// Size of the vertical padding
            /// </summary>
            [FieldOffset(0)]
            public IntPtr YPadding;

            #region non standard

            /// <summary>
            /// This number represents how many packets where dismissed during transmission. If a packet is dismissed (because of a noisy medium), a resend is done.
            /// </summary>
            [FieldOffset(0)]
            public uint MissingPackets;
            /// <summary>
            /// Not described.
            /// </summary>
            [FieldOffset(0)]
            public uint AwaitDelivery;
            /// <summary>
            /// Image block identifier.
            /// To be used as alternative to the base <em>frameID</em> in cases of multi-source imaging.
            /// Multipart image source must have the same block ID.
            /// </summary>
            [FieldOffset(0)]
            public ulong BlockId;
            /// <summary>
            /// Specifies a identifier for chunk use.
            /// </summary>
            [FieldOffset(0)]
            public ulong ChunkLayoutId;

            #endregion
        }

        /// <summary>
        /// Holds the information of one chunk in a buffer.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct ChunkInfoParameterStruct
        {
            /// <summary>
            /// Identifier of the chunk.
            /// </summary>
            public ulong ChunkID;
            /// <summary>
            /// Offset of the chunk in the buffer.
            /// </summary>
            public ulong ChunkOffset;
            /// <summary>
            /// Length of the chunk.
            /// </summary>
            public IntPtr ChunkLength;
        }

        /// <summary>
        /// Receives the color compensation of a region of interest.
        /// </summary>
        public struct ColorCompensationROIStruct
        {
            /// <summary>
            /// Represents the region of interest.
            /// </summary>
            public Elvimex_FactoryWrapper.RECT RectOfROI;
            /// <summary>
            /// Represents a threshold for the blue color.  The factor is achieved by the quotient of the sum of the threshold colors and the sum of the three colors (blue, red and green).
            /// </summary>
            public uint BThreshold;
            /// <summary>
            /// Represents a threshold for the green color.  The factor is achieved by the quotient of the sum of the threshold colors and the sum of the three colors (blue, red and green).
            /// </summary>
            public uint GThreshold;
            /// <summary>
            /// Represents a threshold for the red color.  The factor is achieved by the quotient of the sum of the threshold colors and the sum of the three colors (blue, red and green).
            /// </summary>
            public uint RThreshold;
            /// <summary>
            /// Represents the gain percentage of the blue color to increase or decrease the strength of this color.
            /// </summary>
            public uint BGain;
            /// <summary>
            /// Represents the gain percentage of the green color to increase or decrease the strength of this color.
            /// </summary>
            public uint GGain;
            /// <summary>
            /// Represents the gain percentage of the red color to increase or decrease the strength of this color.
            /// </summary>
            public uint RGain;
        }

        /// <summary>
        /// Contains the data of a device event
        /// </summary>
        [StructLayout(LayoutKind.Explicit)]
        public unsafe struct DeviceEventData
        {
            /// <summary>
            /// Explicit offsets describe the native event layout: EventID at 0, StreamChannelIndex
            /// at 2, BlockID at 4, an 8-byte Timestamp at 6, DataLength at 14, and 540 data bytes
            /// from 16, for 556 bytes in all. The Timestamp sits at an unaligned offset on purpose.
            /// </summary>
            [FieldOffset(0)]
            public ushort GEV_EVENT_CMD_EventID;
            [FieldOffset(2)]
            public ushort GEV_EVENT_CMD_StreamChannelIndex;
            [FieldOffset(4)]
            public ushort GEV_EVENT_CMD_BlockID;
            [FieldOffset(6)]
            public ulong GEV_EVENT_CMD_Timestamp;
            [FieldOffset(14)]
            public ushort GEV_EVENT_CMD_EventDataLength;
            /// <summary>
            /// A fixed buffer of 540 bytes keeps the struct blittable at the size the ref Size
            /// passed to J_Event_GetData describes.
            /// </summary>
            [FieldOffset(16)]
            public fixed byte GEV_EVENT_CMD_EventData[540];
            // EVT_NEW_BUFFER_AVAILABLE
            [FieldOffset(0)]
            public IntPtr NEW_BUFFER_BufferHandle;
            // EVT_CONNECTIION
            [FieldOffset(0)]
            public EDeviceConnectionType CONNECTION_Status;
        };

        /// <summary>
        /// Holds the missing struct for histogram
        /// </summary>
        public struct HistogramInfo
        {
            /// <summary>
            /// Calculated number of histogram entries
            /// </summary>		
            public uint HistEntries;
            /// <summary>
            /// Bit depth for each color, areauto calculatedand inthe range	
            /// </summary>		
            public uint PixelDepth;
            /// <summary>
            /// Number of color components, must be 1 or 3
            /// </summary>		
            public uint Colors;
            /// <summary>
            /// Pointer to the array which holds the histogram data for red or grey color
            /// </summary>		
            public IntPtr HistR;
            /// <summary>
            /// Pointer to the array which holds the histogram data for green color
            /// </summary>		
            public IntPtr HistG;
            /// <summary>
            /// Pointer to the array which holds the histogram data for blue color
            /// </summary>		
            public IntPtr HistB;
        }

        /// <summary>
        /// Contains .NET callback values, gotten from Elvimex_FactoryWrapper.
        /// </summary>
        [StructLayout(LayoutKind.Explicit)]
        public struct IVWCallbackValue
        {
            /// <summary>
            /// Point value for callbacks using a point.  The mouse cursor position ignores the zoom filter and scroll bar offset.
            /// </summary>
            [FieldOffset(0)]
            public Elvimex_FactoryWrapper.POINT PointValue;
            /// <summary>
            /// Size value for this callback.  Currently not use.
            /// </summary>
            [FieldOffset(0)]
            public Elvimex_FactoryWrapper.SIZE SizeValue;
            /// <summary>
            /// Return the updated rect values for this callback.  Currently not used.
            /// </summary>
            [FieldOffset(0)]
            public Elvimex_FactoryWrapper.RECT RectValue;
            /// <summary>
            /// Return the updated zoom setting when zooming.
            /// </summary>
            [FieldOffset(0)]
            public Elvimex_FactoryWrapper.ZoomPos ZoomPosValue;
            /// <summary>
            /// Return the client rect and the HDC on the window.  Using this HDC will result in a drawing on the window.
            /// </summary>
            [FieldOffset(0)]
            public Elvimex_FactoryWrapper.UserDrawInfo UserDrawInfoValue;
        };

        /// <summary>
        /// Attached to the current option that should be queried/set.
        /// </summary>
        [StructLayout(LayoutKind.Explicit)]
        public struct IVWOptionValue
        {
            /// <summary>
            /// Boolean value if the value is boolean
            /// </summary>
            [FieldOffset(0)]
            public bool BooleanValue;
            /// <summary>
            /// UInt32 value if the value is a unsigned int
            /// </summary>
            [FieldOffset(0)]
            public uint UInt32Value;
        };

        /// <summary>
        /// Contains all necessary image file info
        /// </summary>
        public struct ImageInfo
        {
            /// <summary>
            /// Pixel format of the image.
            /// </summary>
            public EPixelFormatType PixelFormat;

            /// <summary>
            /// The size of the image in pixels on the x-axis.
            /// </summary>
            public uint SizeX;

            /// <summary>
            /// The size of the image in pixels on the y-axis.
            /// </summary>
            public uint SizeY;

            /// <summary>
            /// The size of the image in bytes for this buffer.  This value is set
            /// to zero for images not allocated by Elvimex_FactoryWrapper (Image.Attach()).
            /// </summary>
            public uint ImageSize;

            /// <summary>
            /// Pointer to the data buffer of the image.
            /// </summary>
            public IntPtr ImageBuffer;

            #region FRAME_INFO

            /// <summary>
            /// The timestamp of the image. This value is initial zero and is updated
            /// every time the camera stream thread receives an image from the camera.
            /// </summary>
            public ulong TimeStamp;

            /// <summary>
            /// This number represents how many packets were dismissed during
            /// transmission.  If a packet is dismissed (because of a noisy medium), a
            /// resend is done.
            /// </summary>
            public uint MissingPackets;

            /// <summary>
            /// This number represents how many buffers were announced for this image.
            /// </summary>
            public uint AnnouncedBuffers;

            /// <summary>
            /// This number represents how many buffers are queued.  The streaming
            /// buffer is not counted.
            /// </summary>
            public uint QueuedBuffers;

            /// <summary>
            /// Description of the horizontal offset of the acquired image.
            /// </summary>
            public uint OffsetX;

            /// <summary>
            /// Description of the vertical offset of the acquired image.
            /// </summary>
            public uint OffsetY;

            /// <summary>
            /// Currently not used.
            /// </summary>
            public uint AwaitDelivery;

            /// <summary>
            /// Description of the Id.  
            /// </summary>
            public ulong BlockID;

            /// <summary>
            /// Description on size of the horizontal padding.
            /// </summary>
            public uint PaddingX;

            /// <summary>
            /// Unused.
            /// </summary>
            public EImageStatus ImageStatus;

            #endregion
        };
        /// <summary>
        /// Contains all necessary internal image info
        /// </summary>
        public struct InternalImageInfo
        {
            /// <summary>
            /// Pixel format of the image.
            /// </summary>
            public EInternalPixelFormatType PixelFormat;

            /// <summary>
            /// The size of the image in pixels on the x-axis.
            /// </summary>
            public uint SizeX;

            /// <summary>
            /// The size of the image in pixels on the y-axis.
            /// </summary>
            public uint SizeY;

            /// <summary>
            /// The size of the image in bytes for this buffer.  This value is set to zero for images not allocated by Elvimex_FactoryWrapper (Image.Attach()).
            /// </summary>
            public uint ImageSize;

            /// <summary>
            /// Pointer to the data buffer of the image.
            /// </summary>
            public IntPtr ImageBuffer;

            #region FRAME_INFO

            /// <summary>
            /// The timestamp of the image.  This value is initial zero and is updated every time the camera stream thread receives an image from the camera.
            /// </summary>
            public ulong TimeStamp;

            /// <summary>
            /// This number represents how many packets were dismissed during transmission.  If a packet is dismissed (because of a noisy medium), a resend is done.
            /// </summary>
            public uint MissingPackets;

            /// <summary>
            /// This number represents how many buffers were announced for this image.
            /// </summary>
            public uint AnnouncedBuffers;

            /// <summary>
            /// This number represents how many buffers are queued.  The streaming buffer is not counted.
            /// </summary>
            public uint QueuedBuffers;

            /// <summary>
            /// Description of the horizontal offset of the acquired image.
            /// </summary>
            public uint OffsetX;

            /// <summary>
            /// Description of the vertical offset of the acquired image.
            /// </summary>
            public uint OffsetY;

            /// <summary>
            /// Currently not used.
            /// </summary>
            public uint AwaitDelivery;

            /// <summary>
            /// Description of the Id.  
            /// </summary>
            public ulong BlockID;

            /// <summary>
            /// Description on size of the horizontal padding.
            /// </summary>
            public uint PaddingX;

            /// <summary>
            /// Unused.
            /// </summary>
            public EImageStatus ImageStatus;

            #endregion
        };

        /// <summary>
        /// Holds the missing struct for LUT
        /// </summary>
        public struct LUTInfo
        {
            /// <summary>
            /// Currently this field is not supported and ELVIMEX SDK only support 256 entries per color
            ///									  this value is the calculated number of LUT entries 	
            ///									  per color, for example if PixelDepth is set to 8, 
            ///									  the lookup table has 2^8 = 256 entries.	
            /// </summary>		
            public uint LUTEntries;	
            /// <summary>
            /// Bit depth for each color, set this value in the range of 8 to 16
            /// </summary>		
            public uint PixelDepth;	
            /// <summary>
            /// Number of color components, must be 1 or 3
            /// </summary>		
            public uint Colors;		
            /// <summary>
            /// Pointer to the array which holds the LUT data for red or mono color
            /// </summary>		
            public IntPtr LutR;	
            /// <summary>
            /// Pointer to the array which holds the LUT data for green color
            /// </summary>		
            public IntPtr LutG;	
            /// <summary>
            /// Pointer to the array which holds the LUT data for blue color
            /// </summary>		
            public IntPtr LutB;	
        }

        [StructLayout(LayoutKind.Explicit)]
        public struct PixelValue
        {
            #region MONO_X
            /// <summary>
            /// Every member overlaps byte 0, so this struct is a union. Only the member that
            /// matches the image's pixel format holds a meaningful value.
            /// </summary>
            [FieldOffset(0)]
            public byte MONO8_Y;
            [FieldOffset(0)]
            public UInt16 MONO10_Y;
            [FieldOffset(0)]
            public UInt16 MONO12_Y;
            [FieldOffset(0)]
            public UInt16 MONO16_Y;
            #endregion //_MONO_X

            #region _DIB24_X
            /// <summary>
            /// DIB24 and RGB24 both use bytes 0, 1 and 2 in B, G, R order, so writing one also
            /// changes the other.
            /// </summary>
            [FieldOffset(0)]
            public byte DIB24_B;
            [FieldOffset(1)]
            public byte DIB24_G;
            [FieldOffset(2)]
            public byte DIB24_R;
            #endregion //DIB24

            #region RGB24_X
            [FieldOffset(0)]
            public byte RGB24_B;
            [FieldOffset(1)]
            public byte RGB24_G;
            [FieldOffset(2)]
            public byte RGB24_R;
            #endregion
            
            #region ARGB32_X
            /// <summary>
            /// ARGB32 keeps the same B, G, R bytes and adds alpha in byte 3, giving a 4-byte
            /// struct.
            /// </summary>
            [FieldOffset(0)]
            public byte ARGB32_B;
            [FieldOffset(1)]
            public byte ARGB32_G;
            [FieldOffset(2)]
            public byte ARGB32_R;
            [FieldOffset(3)]
            public byte ARGB32_A;
            #endregion
            
            #region BGR48_X
            /// <summary>
            /// BGR48 uses three 16-bit channels at offsets 0, 2 and 4, so the union is 6 bytes long
            /// and larger than any 8-bit view.
            /// </summary>
            [FieldOffset(0)]
            public UInt16 BGR48_B;
            [FieldOffset(2)]
            public UInt16 BGR48_G;
            [FieldOffset(4)]
            public UInt16 BGR48_R;
            #endregion
        };

        /// <summary>
        /// Receives the color compensation that a region of interest need.
        /// </summary>
        public struct RedCompensationStruct
        {
            /// <summary>
            /// Represents the amount of regions of interest.  The maximum is currently 10 regions.
            /// </summary>
            public uint NumOfROI;
            /// <summary>
            /// Collects the regions.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 10)]
            public Elvimex_FactoryWrapper.ColorCompensationROIStruct[] ColorCompensationROI;
        }

        /// <summary>
        /// Receives the color compensation that a region of interest need.
        /// </summary>
        public struct GreenCompensationStruct
        {
            /// <summary>
            /// Represents the amount of regions of interest.  The maximum is currently 10 regions.
            /// </summary>
            public uint NumOfROI;
            /// <summary>
            /// Collects the regions.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 10)]
            public Elvimex_FactoryWrapper.ColorCompensationROIStruct[] ColorCompensationROI;
        }

        /// <summary>
        /// Contains the lens distortion parameters.
        /// </summary>
        public struct UndistortStruct
        {
            /// <summary>
            /// Field order and types must match the native undistort parameter block, because the
            /// whole struct is copied byte for byte into unmanaged memory.
            /// </summary>
            public double OpticalCenterX;
            public double OpticalCenterY;
            public double FocalLengthX;
            public double FocalLengthY;
            public double CoeffK1;
            public double CoeffK2;
            public double CoeffK3;
            public double CoeffP1;
            public double CoeffP2;
            /// <summary>
            /// An enum marshals as a 4-byte int, so this sits right after the nine doubles at byte
            /// 72.
            /// </summary>
            public EInterpolationType InterpolationType;
            /// <summary>
            /// This private pointer belongs to the native side; managed code does not set it, but
            /// it is still marshalled with the rest of the struct.
            /// </summary>
            private IntPtr InternalUndistortMap;
        }

        /// <summary>
        /// Contains all the stream information.
        /// </summary>
        [StructLayout(LayoutKind.Explicit)]
        public struct StreamInfoStruct
        {
            /// <summary>
            /// True if data acquisition is active.  In case of a GigE camera:
            /// it will be true once the camera begins to send packets.  In
            /// case of Camera Link or USB camera it will be true once
            /// J_DataStream_StartAcquisition was called.
            /// </summary>
            [FieldOffset(0)]
            public bool IsGrabbing;

            /// <summary>
            /// This field contains the number of frame delivered since last
            /// acquisition start.
            /// </summary>
            [FieldOffset(0)]
            public ulong NumOfFramesDelivered;

            /// <summary>
            /// This field contains the number of frames which were lost
            /// because the input queue was empty.
            /// </summary>
            [FieldOffset(0)]
            public ulong NumOfFramesLostQueueUnderrun;

            /// <summary>
            /// This field contains the number of buffers which have been
            /// announced so far.
            /// </summary>
            [FieldOffset(0)]
            public ulong NumOfBuffersAnnounced;

            /// <summary>
            /// This field contains the number of frames which were placed
            /// in the input queue.
            /// </summary>
            [FieldOffset(0)]
            public ulong NumOfFramesQueued;

            /// <summary>
            /// This field contains the number of frames waiting in the output
            /// queue to be retrieved.
            /// </summary>
            [FieldOffset(0)]
            public ulong NumOfFramesAwaitingDelivery;

            /// <summary>
            /// This field contains the number of corrupt frames delivered since last
            /// acquisition start.
            /// </summary>
            [FieldOffset(0)]
            public ulong NumOfFramesCorruptOnDelivery;


            /// <summary>
            /// If true the transport layer is in charge of providing the
            /// payload size. Otherwise the user must set this value.
            /// </summary>
            [FieldOffset(0)]
            public bool DefinesPayloadSize;

            /// <summary>
            /// This field contains the size of the payload transfer ( 0
            /// means: size is unknown )
            /// </summary>
            [FieldOffset(0)]
            public uint PayloadSize;

            /// <summary>
            /// This field contains the number of resend requests
            /// </summary>
            [FieldOffset(0)]
            public uint NumberOfResendsRequested;
        };

        /// <summary>
        /// Contains all the stream parameter.
        /// </summary>
        [StructLayout(LayoutKind.Explicit)]
        public struct StreamParameterStruct
        {
            /// <summary>
            /// Flag for sending resend requests.
            /// </summary>
            [FieldOffset(0)]
            public uint CanResend;

            /// <summary>
            /// Provides information on the number of bytes per image [read-only].
            /// </summary>
            [FieldOffset(0)]
            public uint NumberOfBytesPerFrame;

            /// <summary>
            /// When a corrupt frame is encountered:
            /// If parameter = 0, the frame is invoked and buffer.IsIncomplete will be set.
            /// If parameter = 1, the frame will not be invoked.
            /// [Has more meaning if the data stream has been configured for packed resends, otherwise use PassCorruptFrames flag on device.]
            /// </summary>
            [FieldOffset(0)]
            public uint PassCorruptFrames;

            /// <summary>
            /// Maximum number of frames in not completed list.
            /// [Has more meaning if the data stream has been configured for packed resends]
            /// </summary>
            [FieldOffset(0)]
            public uint MaxFramesInNotCompletedList;

            /// <summary>
            /// Everytime rx packet timout timer expire, add one rx timeout cycle. Once the number of cycle reached this parameter, flush not completed list.
            /// [Has more meaning if the data stream has been configured for packed resends]
            /// </summary>
            [FieldOffset(0)]
            public uint RxTimeoutsBeforeListFlush;

            /// <summary>
            /// Maximum number of out of order packets before resend request.
            /// [Has more meaning if the data stream has been configured for packed resends]
            /// </summary>
            [FieldOffset(0)]
            public uint OutOfOrderPacketsBeforeResend;

            /// <summary>
            /// Specifies the number of milliseconds before a packet receive because considered rx timeout.
            /// </summary>
            [FieldOffset(0)]
            public uint RxTimeout;

            /// <summary>
            /// Count of resends made.
            /// </summary>
            [FieldOffset(0)]
            public uint NumberOfResendsRequested;

            /// <summary>
            /// Enable the wire shark mode.
            /// </summary>
            [FieldOffset(0)]
            public bool EnableWireSharkMode;
        }

        /// <summary>
        /// Represents a zoom postion for IVW
        /// </summary>
        public struct ZoomPos
        {
            /// <summary>
            /// Current scrollbar offset (position)
            /// </summary>
            public POINT Offset;

            /// <summary>
            /// Current zoom ratio on the X axis.
            /// </summary>
            public double ZoomRatioX;

            /// <summary>
            /// Current zoom ratio on the Y axis.
            /// </summary>
            public double ZoomRatioY;
        };

        /// <summary>
        /// Represents a .NET structure containing a HDC handle.
        /// </summary>
        public struct UserDrawInfo
        {
            /// <summary>
            /// Device context handle.
            /// </summary>
            public IntPtr hDeviceContext;
            /// <summary>
            /// Client area width.
            /// </summary>
            public uint Width;
            /// <summary>
            /// Client area height.
            /// </summary>
            public uint Height;
        };

        /// <summary>
        /// Value object used J_Factory_GetGenICamErrorInfo
        /// </summary>
        public struct GenICamErrorInfo
        {
            /// <summary>
            /// The description of the error on the GenICam level
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1024)]
            private byte[] _Description;
            /// <summary>
            /// Decodes the fixed 1024-byte native buffer as ASCII up to the first zero byte. If no
            /// zero is present, all 1024 bytes are used. On a default-constructed struct the array
            /// is null and the foreach throws NullReferenceException.
            /// </summary>
            public string Description
            {
                get
                {
                    int nLength = 0;
                    // Counts bytes up to the terminator, so for "Gain\0..." nLength is 4 and the
                    // bytes after the zero are ignored.
                    foreach (byte element in _Description)
                    {
                        if (element == 0x00)
                        {
                            break;
                        }
                        nLength++;
                    }
                    // ASCII decoding turns any byte above 127 into '?'.
                    return (Encoding.ASCII.GetString(_Description, 0, nLength));
                }
            }

            /// <summary>
            /// Name of the node that caused the error
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 128)]
            private byte[] _NodeName;
            /// <summary>
            /// Same zero-terminated decoding as Description, over the 128-byte node name buffer.
            /// </summary>
            public string NodeName
            {
                get
                {
                    int nLength = 0;
                    foreach (byte element in _NodeName)
                    {
                        if (element == 0x00)
                        {
                            break;
                        }
                        nLength++;
                    }
                    // Returns an empty string when the first byte is zero.
                    return (Encoding.ASCII.GetString(_NodeName, 0, nLength));
                }
            }
        }

        /// <summary>
        /// .NET alternative for a C++ POINT structure.
        /// </summary>
        public struct POINT
        {
            /// <summary>
            /// Represents the X location of a point.
            /// </summary>
            public int X;
            /// <summary>
            /// Represents the Y location of a point.
            /// </summary>
            public int Y;

            /// <summary>
            /// Constructor.
            /// </summary>
            /// <param name="x">Represents the X location of a point.</param>
            /// <param name="y">Represents the Y location of a point.</param>
            public POINT(int x, int y)
            {
                X = x;
                Y = y;
            }

            /// <summary>
            /// Converts this struct to a point.
            /// </summary>
            /// <param name="value">This struct.</param>
            /// <returns>A point.</returns>
            public static implicit operator System.Drawing.Point(POINT value)
            {
                // A field-by-field copy; POINT and Point both hold two ints, so no value is lost.
                return new System.Drawing.Point(value.X, value.Y);
            }

            /// <summary>
            /// Converts this point to a struct.
            /// </summary>
            /// <param name="value">The point.</param>
            /// <returns>A new POINT struct.</returns>
            public static implicit operator POINT(System.Drawing.Point value)
            {
                return new POINT(value.X, value.Y);
            }
        };

        /// <summary>
        /// .NET alternative to a C++ SIZE structure.
        /// </summary>
        public struct SIZE
        {
            /// <summary>
            /// The size on the x-axis.
            /// </summary>
            public int cx;
            /// <summary>
            /// The size on the y-axis.
            /// </summary>
            public int cy;

            /// <summary>
            /// Constructor.
            /// </summary>
            /// <param name="cx">The size on the x-axis.</param>
            /// <param name="cy">The size on the y-axis.</param>
            public SIZE(int cx, int cy)
            {
                this.cx = cx;
                this.cy = cy;
            }
        };

        /// <summary>
        /// .NET alternative for a C++ RECT structure.
        /// </summary>
        [Serializable]
        public struct RECT
        {
            /// <summary>
            /// The left position of the rectangle.
            /// </summary>
            public int Left;
            /// <summary>
            /// The top position of the rectangle.
            /// </summary>
            public int Top;
            /// <summary>
            /// The right position of the rectangle.
            /// </summary>
            public int Right;
            /// <summary>
            /// The bottom position of the rectangle.
            /// </summary>
            public int Bottom;

            /// <summary>
            /// Constructor.
            /// </summary>
            /// <param name="left_">The initial left position value of the rectangle.</param>
            /// <param name="top_">The initial top position value of the rectangle.</param>
            /// <param name="right_">The initial right position value of the rectangle.</param>
            /// <param name="bottom_">The initial bottom position value of the rectangle.</param>
            public RECT(int left_, int top_, int right_, int bottom_)
            {
                Left = left_;
                Top = top_;
                Right = right_;
                Bottom = bottom_;
            }

            /// <summary>
            /// The height of the rectangle.
            /// </summary>
            public int Height
            {
                // Bottom minus Top; this is negative when Bottom lies above Top, and no
                // normalising is done.
                get { return Bottom - Top; }
            }

            /// <summary>
            /// The width of the rectangle.
            /// </summary>
            public int Width
            {
                // Right minus Left; negative for a reversed rectangle.
                get { return Right - Left; }
            }

            /// <summary>
            /// The size of the rectangle.
            /// </summary>
            public Size Size
            {
                get { return new Size(Width, Height); }
            }

            /// <summary>
            /// The location (left, top) of the rectangle.
            /// </summary>
            public Point Location
            {
                get { return new Point(Left, Top); }
            }

            /// <summary>
            /// Converts the structure to a Rectangle structure.
            /// </summary>
            /// <returns>A Rectangle structure.</returns>
            public Rectangle ToRectangle()
            {
                // FromLTRB keeps the edges exactly, so a Rectangle with Width = Right - Left
                // results and no normalising happens.
                return Rectangle.FromLTRB(Left, Top, Right, Bottom);
            }

            /// <summary>
            /// Converts a rectangle to a RECT structure.
            /// </summary>
            /// <param name="rectangle">The rectangle to convert.</param>
            /// <returns>A new RECT structure.</returns>
            public static RECT FromRectangle(Rectangle rectangle)
            {
                // Rectangle.Right and Bottom are exclusive edges (X + Width), matching how RECT
                // stores them, so a round trip keeps the same size.
                return new RECT(rectangle.Left, rectangle.Top, rectangle.Right, rectangle.Bottom);
            }

            /// <summary>
            /// Override of the Object.GetHashCode().
            /// </summary>
            /// <returns>This hash code.</returns>
            public override int GetHashCode()
            {
                // Mixes the four values with 32-bit rotations. Top is rotated left by 13 (13 +
                // 0x13 = 32), Width by 26 (0x1a + 6 = 32) and Height by 7 (7 + 0x19 = 32). The
                // right shifts are arithmetic on int, so negative values spread sign bits rather
                // than rotating exactly. Example: Left 0, Top 1, Width 2, Height 0 gives 8192 ^
                // 134217728 = 134225920. Width and Height are derived, so equal rectangles always
                // hash equally.
                return Left ^ ((Top << 13) | (Top >> 0x13)) ^ ((Width << 0x1a) | (Width >> 6)) ^ ((Height << 7) | (Height >> 0x19));
            }

            /// <summary>
            /// Converts this structure to a rectangle.
            /// </summary>
            /// <param name="rect">The structure.</param>
            /// <returns>A rectangle.</returns>
            public static implicit operator Rectangle(RECT rect)
            {
                return rect.ToRectangle();
            }

            /// <summary>
            /// Conerts a rectangle structure to this struct.
            /// </summary>
            /// <param name="rect">The rectangle structure.</param>
            /// <returns>A new RECT structure.</returns>
            public static implicit operator RECT(Rectangle rect)
            {
                return RECT.FromRectangle(rect);
            }
        };

        /// <summary>
        /// A single 32-bit field at offset 0, filled by J_Event_GetInfo for NUM_ENTRYS_IN_QUEUE.
        /// </summary>
        [StructLayout(LayoutKind.Explicit)]
        public struct EventInfoData
        {
            /// <summary>
            /// The ref Size passed with this struct should be 4 bytes.
            /// </summary>
            [FieldOffset(0)]
            public UInt32 NumEntriesInQueue;
        }
        #endregion

        #region Delegates

        /// <summary>
        /// The callback method for ImageViewWindow.
        /// </summary>
        /// <param name="WindowHandle">The IntPtr object containing the .NET window handle.</param>
        /// <param name="Type">Constant defining the event callback type. <see cref="EIVWCallbackType"/></param>
        /// <param name="CallbackValue">Represents an object containing the callback values.</param>
        public delegate void ImageViewWindowCallBack(IntPtr WindowHandle, EIVWCallbackType Type, ref IVWCallbackValue CallbackValue);
        /// <summary>
        /// Represents the synchronous image callback method.
        /// </summary>
        /// <param name="ImageInfo">Image information.</param>
        public delegate void ImageCallBack(ref ImageInfo ImageInfo);
        /// <summary>
        /// The Gige Vision callback method
        /// </summary>
        public delegate void GEVEventCallBack(CCamera camera, ushort EventID, ushort StreamChannelIndex, ushort BlockID, ulong Timestamp, byte[] EventData);

        /// <summary>
        /// ELVIMEX.EventFactory.ConnectionChanged holds the connection status event
        /// </summary>
        public delegate void ConnectionStatusCallBack(CCamera camera, EDeviceConnectionType connectionStatus);

        /// <summary>
        /// Node delegate for callback
        /// </summary>
        public delegate void NodeEventCallBack(CNode node);

        /// <summary>
        /// Native node change callback
        /// </summary>
        public delegate bool NodeChangeDelegate(IntPtr NodeHandle);

        #endregion

        #region ELVIMEX_Factory.dll

        // (Old-type) Chunk info 
        [DllImport("Elvimex_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_DataStream_GetBufferChunkData(IntPtr DSHandle, IntPtr BufferHandle, [Out, MarshalAs(UnmanagedType.LPArray)]ChunkInfoParameterStruct[] ChunkInfoParameter, ref uint NumChunks);
        /// <summary>
        /// Raw pointer overload for callers that manage the chunk array memory themselves.
        /// NumChunks must not exceed the number of entries the block can hold.
        /// </summary>
        [DllImport("Elvimex_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_DataStream_GetBufferChunkData(IntPtr DSHandle, IntPtr BufferHandle, IntPtr ChunkInfoParameter, ref uint NumChunks);

        // (Old-type) Chunk info
        [DllImport("Elvimex_Factory.dll",  CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Camera_AttachChunkData(IntPtr CameraHandle, IntPtr BufferPointer, [In, MarshalAs(UnmanagedType.LPArray)]ChunkInfoParameterStruct[] ChunkInfoParameter, uint NumChunks);
        /// <summary>
        /// Pointer form of AttachChunkData; the block must stay allocated while the camera uses the
        /// chunk data, until DetachChunkData.
        /// </summary>
        [DllImport("Elvimex_Factory.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Camera_AttachChunkData(IntPtr CameraHandle, IntPtr BufferPointer, IntPtr ChunkInfoParameter, uint NumChunks);
        /// <summary>
        /// Updates chunk values from the buffer passed to AttachChunkData.
        /// </summary>
        [DllImport("Elvimex_Factory.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Camera_UpdateChunkData(IntPtr CameraHandle, IntPtr BufferPointer);

        /// <summary>
        /// Releases the camera's link to the attached chunk buffer.
        /// </summary>
        [DllImport("Elvimex_Factory.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Camera_DetachChunkData(IntPtr CameraHandle);
        /// <summary>
        /// On return, Size tells how many bytes of DeviceEventData the native side filled.
        /// </summary>
        [DllImport("Elvimex_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Event_GetData(IntPtr EventHandle, out DeviceEventData EventData, ref uint Size);

        /// <summary>
        /// Size should be passed in as the byte size of EventInfoData.
        /// </summary>
        [DllImport("Elvimex_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Event_GetInfo(IntPtr EventHandle, EEventInfoID EventInfoID, out EventInfoData EventInfo, ref uint Size);

        /// <summary>
        /// Drops queued event entries for this handle.
        /// </summary>
        [DllImport("Elvimex_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Event_Flush(IntPtr EventHandle);

        /// <summary>
        /// Closes the event handle returned by the register calls.
        /// </summary>
        [DllImport("Elvimex_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Event_Close(IntPtr EventHandle);

        /// <summary>
        /// This overload signals a Windows wait handle; the next one uses a native condition handle
        /// instead. Both return the event handle for J_Event_GetData.
        /// </summary>
        [DllImport("Elvimex_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Camera_RegisterEvent(IntPtr CameraHandle, EDeviceEventType EventType, SafeWaitHandle WaitHandle, out IntPtr EventHandle);
        /// <summary>
        /// Condition-based variant; the handle comes from J_Event_CreateCondition.
        /// </summary>
        [DllImport("Elvimex_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Camera_RegisterEvent(IntPtr CameraHandle, EDeviceEventType EventType, IntPtr ConditionHandle, out IntPtr EventHandle);

        /// <summary>
        /// Unregisters by event type, not by handle.
        /// </summary>
        [DllImport("Elvimex_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Camera_UnRegisterEvent(IntPtr CameraHandle, EDeviceEventType EventType);

        /// <summary>
        /// Here the event handle is passed by ref rather than out, so initialise it before the
        /// call.
        /// </summary>
        [DllImport("Elvimex_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_DataStream_RegisterEvent(IntPtr DSHandle, EDeviceEventType EventType, SafeWaitHandle WaitHandle, ref IntPtr EventHandle);
        /// <summary>
        /// Condition-based data stream registration.
        /// </summary>
        [DllImport("Elvimex_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_DataStream_RegisterEvent(IntPtr DSHandle, EDeviceEventType EventType, IntPtr ConditionHandle, ref IntPtr EventHandle);

        /// <summary>
        /// Stops data stream events of the given type.
        /// </summary>
        [DllImport("Elvimex_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_DataStream_UnRegisterEvent(IntPtr DSHandle, EDeviceEventType EventType);

        #region Conditional Variable
        /// <summary>
        /// Creates a native condition; close it with J_Event_CloseCondition.
        /// </summary>
        [DllImport("Elvimex_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Event_CreateCondition(ref IntPtr ConditionHandle);

        /// <summary>
        /// Wakes waiters with the signal result.
        /// </summary>
        [DllImport("Elvimex_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Event_SignalCondition(IntPtr ConditionHandle);

        /// <summary>
        /// Wakes waiters with the exit result.
        /// </summary>
        [DllImport("Elvimex_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Event_ExitCondition(IntPtr ConditionHandle);

        /// <summary>
        /// Returns the condition to the unsignalled state.
        /// </summary>
        [DllImport("Elvimex_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Event_ResetCondition(IntPtr ConditionHandle);

        /// <summary>
        /// The outcome comes back in WaitResult as an ECondWaitResult, separate from the return
        /// code.
        /// </summary>
        [DllImport("Elvimex_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Event_WaitForCondition(IntPtr ConditionHandle, uint timeout, ref ECondWaitResult WaitResult);

        /// <summary>
        /// nCount must equal the number of handles in the array.
        /// </summary>
        [DllImport("Elvimex_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Event_WaitForMultipleConditions(int nCount, IntPtr[] ConditionHandles, uint timeout, ref ECondWaitResult WaitResult);

        /// <summary>
        /// Releases the condition from J_Event_CreateCondition.
        /// </summary>
        [DllImport("Elvimex_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Event_CloseCondition(IntPtr ConditionHandle);
        #endregion // Conditional Variable

        #region Node module functions

        /// <summary>
        /// Writes the node's access mode into the enum.
        /// </summary>
        [DllImport("Elvimex_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Node_GetAccessMode(IntPtr NodeHandle, ref EConfAccessMode AccessMode);

        /// <summary>
        /// Size is in/out: pass the StringBuilder capacity and read back the length used.
        /// FullQualified is passed as an integer flag.
        /// </summary>
        [DllImport("Elvimex_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Node_GetName(IntPtr NodeHandle, StringBuilder Buffer, ref uint Size, uint FullQualified);

        /// <summary>
        /// Reports Standard or Custom.
        /// </summary>
        [DllImport("Elvimex_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Node_GetNameSpace(IntPtr NodeHandle, ref EConfNameSpace NameSpace);

        /// <summary>
        /// Returns the node's visibility level.
        /// </summary>
        [DllImport("Elvimex_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Node_GetVisibility(IntPtr NodeHandle, ref EConfVisibility Visibility);

        /// <summary>
        /// Forces the node value to be read again.
        /// </summary>
        [DllImport("Elvimex_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Node_Invalidate(IntPtr NodeHandle);

        /// <summary>
        /// A non-zero uint means true.
        /// </summary>
        [DllImport("Elvimex_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Node_GetIsCachable(IntPtr NodeHandle, ref uint IsCachable);

        /// <summary>
        /// Returns the caching mode.
        /// </summary>
        [DllImport("Elvimex_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Node_GetCachingMode(IntPtr NodeHandle, ref EConfCachingMode CachingMode);

        /// <summary>
        /// Polling time comes back as an Int64.
        /// </summary>
        [DllImport("Elvimex_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Node_GetPollingTime(IntPtr NodeHandle, ref Int64 PollingTime);

        /// <summary>
        /// Size is in/out and the buffer must be large enough.
        /// </summary>
        [DllImport("Elvimex_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Node_GetToolTip(IntPtr NodeHandle, StringBuilder ToolTip, ref uint Size);

        /// <summary>
        /// Same buffer rules as the tooltip call.
        /// </summary>
        [DllImport("Elvimex_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Node_GetDescription(IntPtr NodeHandle, StringBuilder Description, ref uint Size);

        /// <summary>
        /// Same buffer rules.
        /// </summary>
        [DllImport("Elvimex_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Node_GetDisplayName(IntPtr NodeHandle, StringBuilder DisplayName, ref uint Size);

        /// <summary>
        /// Same buffer rules.
        /// </summary>
        [DllImport("Elvimex_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Node_GetEventID(IntPtr NodeHandle, StringBuilder EventID, ref uint Size);

        /// <summary>
        /// A non-zero result means the node is streamable.
        /// </summary>
        [DllImport("Elvimex_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Node_GetIsStreamable(IntPtr NodeHandle, ref uint IsStreamable);

        /// <summary>
        /// Use as the upper bound for GetPropertyNameByIndex.
        /// </summary>
        [DllImport("Elvimex_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Node_GetNumOfProperties(IntPtr NodeHandle, ref uint NumOfProperties);

        /// <summary>
        /// Index must be below the count from GetNumOfProperties.
        /// </summary>
        [DllImport("Elvimex_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Node_GetPropertyNameByIndex(IntPtr NodeHandle, uint Index, StringBuilder PropertyName, ref uint Size);

        /// <summary>
        /// Two separate in/out sizes, one for each output buffer.
        /// </summary>
        [DllImport("Elvimex_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Node_GetPropertyByName(IntPtr NodeHandle, string PropertyName, StringBuilder ValueStr, ref uint SizeValueStr, StringBuilder AttributeStr, ref uint SizeAttributeStr);

        /// <summary>
        /// Restricts the node's access mode.
        /// </summary>
        [DllImport("Elvimex_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Node_ImposeAccessMode(IntPtr NodeHandle, EConfAccessMode AccessMode);

        /// <summary>
        /// Restricts the node's visibility.
        /// </summary>
        [DllImport("Elvimex_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Node_ImposeVisibility(IntPtr NodeHandle, EConfVisibility Visibility);

        /// <summary>
        /// Returns the alias node handle.
        /// </summary>
        [DllImport("Elvimex_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Node_GetAlias(IntPtr NodeHandle, out IntPtr AliasNodeHandle);

        /// <summary>
        /// The native side keeps the delegate. The caller must keep a managed reference alive, or
        /// the garbage collector can collect it while native code still calls it.
        /// </summary>
        [DllImport("Elvimex_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Node_RegisterCallback(IntPtr NodeHandle, NodeChangeDelegate NodeChangeDelegateFunction);
        /// <summary>
        /// Returns an EConfNodeType value from 1 or 100 to 128.
        /// </summary>
        [DllImport("Elvimex_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Node_GetType(IntPtr NodeHandle, ref EConfNodeType NodeType);

        /// <summary>
        /// A non-zero result means the node is a selector.
        /// </summary>
        [DllImport("Elvimex_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Node_GetIsSelector(IntPtr NodeHandle, ref uint IsSelector);

        /// <summary>
        /// Count for GetSelectedFeatureByIndex.
        /// </summary>
        [DllImport("Elvimex_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Node_GetNumOfSelectedFeatures(IntPtr NodeHandle, ref uint NumOfSelectedFeatures);

        /// <summary>
        /// Index must be below the selected count.
        /// </summary>
        [DllImport("Elvimex_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Node_GetSelectedFeatureByIndex(IntPtr NodeHandle, uint Index, out IntPtr SelectedNodeHandle);

        /// <summary>
        /// Count for GetSelectingFeatureByIndex.
        /// </summary>
        [DllImport("Elvimex_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Node_GetNumOfSelectingFeatures(IntPtr NodeHandle, ref uint NumOfSelectingFeatures);

        /// <summary>
        /// Index must be below the selecting count.
        /// </summary>
        [DllImport("Elvimex_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Node_GetSelectingFeatureByIndex(IntPtr NodeHandle, uint Index, out IntPtr SelectingNodeHandle);

        /// <summary>
        /// Returns the representation.
        /// </summary>
        [DllImport("Elvimex_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Node_GetRepresentation(IntPtr NodeHandle, ref EConfRepresentation Representation);

        /// <summary>
        /// Size is in/out.
        /// </summary>
        [DllImport("Elvimex_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Node_GetUnit(IntPtr NodeHandle, StringBuilder Unit, ref uint Size);

        /// <summary>
        /// Size is in/out.
        /// </summary>
        [DllImport("Elvimex_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Node_GetDocuURL(IntPtr NodeHandle, StringBuilder DocuURL, ref uint Size);

        /// <summary>
        /// A non-zero result means deprecated.
        /// </summary>
        [DllImport("Elvimex_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Node_GetIsDeprecated(IntPtr NodeHandle, ref uint IsDeprecated);

        // Low-level access to IInteger

        [DllImport("Elvimex_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Node_GetMinInt64(IntPtr NodeHandle, ref Int64 Min);

        /// <summary>
        /// Integer maximum.
        /// </summary>
        [DllImport("Elvimex_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Node_GetMaxInt64(IntPtr NodeHandle, ref Int64 Max);

        /// <summary>
        /// Integer increment.
        /// </summary>
        [DllImport("Elvimex_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Node_GetInc(IntPtr NodeHandle, ref Int64 Inc);

        /// <summary>
        /// Verify is marshalled as a 4-byte Win32 BOOL by default.
        /// </summary>
        [DllImport("Elvimex_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Node_SetValueInt64(IntPtr NodeHandle, bool Verify, Int64 Value);

        /// <summary>
        /// Same BOOL marshalling for Verify.
        /// </summary>
        [DllImport("Elvimex_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Node_GetValueInt64(IntPtr NodeHandle, bool Verify, ref Int64 Value);

        // Low-level access to IFloat

        [DllImport("Elvimex_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Node_GetFloatAlias(IntPtr NodeHandle, ref IntPtr FloatNodeHandle);

        /// <summary>
        /// Float minimum.
        /// </summary>
        [DllImport("Elvimex_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Node_GetMinDouble(IntPtr NodeHandle, ref double Min);

        /// <summary>
        /// Float maximum.
        /// </summary>
        [DllImport("Elvimex_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Node_GetMaxDouble(IntPtr NodeHandle, ref double Max);

        /// <summary>
        /// Verify is marshalled as a Win32 BOOL.
        /// </summary>
        [DllImport("Elvimex_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Node_SetValueDouble(IntPtr NodeHandle, bool Verify, double Value);

        /// <summary>
        /// Reads the float value.
        /// </summary>
        [DllImport("Elvimex_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Node_GetValueDouble(IntPtr NodeHandle, bool Verify, ref double Value);

        /// <summary>
        /// Returns the display notation.
        /// </summary>
        [DllImport("Elvimex_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Node_GetDisplayNotation(IntPtr NodeHandle, ref EDisplayNotation Value);

        /// <summary>
        /// Precision comes back as an Int64.
        /// </summary>
        [DllImport("Elvimex_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Node_GetDisplayPrecision(IntPtr NodeHandle, ref Int64 Value);

        /// <summary>
        /// A non-zero result means the float node has an increment; GetFloatInc is only meaningful
        /// then.
        /// </summary>
        [DllImport("Elvimex_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Node_GetFloatHasInc(IntPtr NodeHandle, ref uint Value);

        /// <summary>
        /// Float increment.
        /// </summary>
        [DllImport("Elvimex_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Node_GetFloatInc(IntPtr NodeHandle, ref double Value);

        // Low-level access to IInteger

        [DllImport("Elvimex_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Node_GetIntAlias(IntPtr NodeHandle, ref IntPtr IntegerNodeHandle);

        // Low-level access to IEnumeration

        [DllImport("Elvimex_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Node_GetEnumAlias(IntPtr NodeHandle, ref IntPtr EnumNodeHandle);

        /// <summary>
        /// Count for GetEnumEntryByIndex.
        /// </summary>
        [DllImport("Elvimex_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Node_GetNumOfEnumEntries(IntPtr NodeHandle, ref uint NumOfEnumEntries);

        /// <summary>
        /// Index must be below the entry count.
        /// </summary>
        [DllImport("Elvimex_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Node_GetEnumEntryByIndex(IntPtr NodeHandle, uint Index, out IntPtr EnumNodeHandle);

        /// <summary>
        /// Takes an entry handle, not the enumeration node handle.
        /// </summary>
        [DllImport("Elvimex_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Node_GetEnumEntryValue(IntPtr EnumNodeHandle, ref Int64 Value);

        // Low-level access to ICommand 

        [DllImport("Elvimex_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Node_ExecuteCommand(IntPtr NodeHandle);

        /// <summary>
        /// A non-zero result means the command has finished.
        /// </summary>
        [DllImport("Elvimex_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Node_GetCommandIsDone(IntPtr NodeHandle, ref uint IsDone);

        // Low-level access to IString                

        [DllImport("Elvimex_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Node_SetValueString(IntPtr NodeHandle, bool Verify, string ValueStr);

        /// <summary>
        /// SizeValueStr is in/out.
        /// </summary>
        [DllImport("Elvimex_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Node_GetValueString(IntPtr NodeHandle, bool Verify, StringBuilder ValueStr, ref uint SizeValueStr);

        #region Low-level access to IRegister

        /// <summary>
        /// Length is a byte count and must not exceed the buffer at pBuffer.
        /// </summary>
        [DllImport("Elvimex_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Node_SetValueRegister(IntPtr NodeHandle, IntPtr pBuffer, UInt64 Length);

        /// <summary>
        /// The buffer must hold at least Length bytes.
        /// </summary>
        [DllImport("Elvimex_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Node_GetValueRegister(IntPtr NodeHandle, IntPtr pBuffer, UInt64 Length);

        /// <summary>
        /// Use this length to size the register buffer.
        /// </summary>
        [DllImport("Elvimex_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Node_GetRegisterLength(IntPtr NodeHandle, ref UInt64 pLength);

        /// <summary>
        /// Returns the register address.
        /// </summary>
        [DllImport("Elvimex_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Node_GetRegisterAddress(IntPtr NodeHandle, ref UInt64 pAddress);

        #endregion // Low-level access to IRegister
        #endregion // Node module functions

        #region ImageViewWindow module functions

        /// <summary>
        /// CharSet.Auto marshals strings as Unicode on NT-based Windows.
        /// </summary>
        [DllImport("Elvimex_Factory.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Image_OpenViewWindow(string WindowName, ref POINT Point, ref SIZE MaxSize, out IntPtr WindowHandle);

        /// <summary>
        /// hParent is used for the child window types.
        /// </summary>
        [DllImport("Elvimex_Factory.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Image_OpenViewWindowEx(EIVWWindowType WindowType, string WindowName, ref RECT FrameRect, ref SIZE MaxSize, IntPtr hParent, out IntPtr WindowHandle);

        /// <summary>
        /// Closes a window opened by either open call.
        /// </summary>
        [DllImport("Elvimex_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Image_CloseViewWindow(IntPtr WindowHandle);

        /// <summary>
        /// Gains are passed as unsigned integers.
        /// </summary>
        [DllImport("Elvimex_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Image_ShowImage(IntPtr WindowHandle, ref ImageInfo AqImageInfo, uint RGain, uint GGain, uint BGain);

        /// <summary>
        /// Bound to J_Image_ShowImageEx, which adds the Bayer algorithm argument.
        /// </summary>
        [DllImport("Elvimex_Factory.dll", EntryPoint = "J_Image_ShowImageEx", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Image_ShowImage(IntPtr WindowHandle, ref ImageInfo AqImageInfo, EColorInterpolationAlgorithm BayerAlgorithm, uint RGain, uint GGain, uint BGain);

        /// <summary>
        /// Integer zoom ratio; the Ex form takes a separate ratio for each axis.
        /// </summary>
        [DllImport("Elvimex_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Image_SetImageOffset(IntPtr WindowHandle, ref POINT Offset, int ZoomRatio);

        /// <summary>
        /// Sets offset and per-axis zoom.
        /// </summary>
        [DllImport("Elvimex_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Image_SetImageOffsetEx(IntPtr WindowHandle, ref POINT Offset, double ZoomRatioX, double ZoomRatioY);

        /// <summary>
        /// Reads offset and zoom back.
        /// </summary>
        [DllImport("Elvimex_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Image_GetImageOffsetEx(IntPtr WindowHandle, ref POINT Offset, ref double ZoomRatioX, ref double ZoomRatioY);

        /// <summary>
        /// Moves the view window.
        /// </summary>
        [DllImport("Elvimex_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Image_MoveViewWindow(IntPtr WindowHandle, ref POINT Point);

        /// <summary>
        /// Resizes a child-type window.
        /// </summary>
        [DllImport("Elvimex_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Image_ResizeChildWindow(IntPtr WindowHandle, ref RECT Rect);

        /// <summary>
        /// Reads the view area rectangle.
        /// </summary>
        [DllImport("Elvimex_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Image_GetViewWindowRect(IntPtr WindowHandle, ref RECT Rect);

        /// <summary>
        /// Reads the outer frame rectangle.
        /// </summary>
        [DllImport("Elvimex_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Image_GetFrameWindowRect(IntPtr WindowHandle, ref RECT Rect);

        /// <summary>
        /// Unicode title under CharSet.Auto.
        /// </summary>
        [DllImport("Elvimex_Factory.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Image_SetViewWindowTitle(IntPtr WindowHandle, string WindowTitle);

        /// <summary>
        /// The IVWOptionValue member that matters depends on the option type.
        /// </summary>
        [DllImport("Elvimex_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Image_SetViewWindowOption(IntPtr WindowHandle, EIVWOptionType Option, ref IVWOptionValue OptionValue);

        /// <summary>
        /// Reads an option into the union.
        /// </summary>
        [DllImport("Elvimex_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Image_GetViewWindowOption(IntPtr WindowHandle, EIVWOptionType Option, ref IVWOptionValue OptionValue);

        /// <summary>
        /// The delegate must stay referenced on the managed side for as long as the window can call
        /// it.
        /// </summary>
        [DllImport("Elvimex_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Image_SetViewWindowCallback(IntPtr WindowHandle, IntPtr CBObject, ImageViewWindowCallBack CallbackDelegate);

        #endregion

        #region Image module functions

        /// <summary>
        /// The callback is passed as a raw pointer here, so its lifetime is entirely the caller's
        /// responsibility.
        /// </summary>
        [DllImport("Elvimex_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Image_OpenStream(IntPtr CameraHandle, uint Channel, IntPtr CBObject, IntPtr CallbackDelegate, out IntPtr StreamHandle, uint BufferSize, uint McIP);

        /// <summary>
        /// Variant without a callback or buffer arguments.
        /// </summary>
        [DllImport("Elvimex_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Image_OpenStreamLight(IntPtr CameraHandle, uint Channel, out IntPtr StreamHandle);

        /// <summary>
        /// Closes a stream opened by either open call.
        /// </summary>
        [DllImport("Elvimex_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Image_CloseStream(IntPtr StreamHandle);

        /// <summary>
        /// Size is in/out; the StreamInfoStruct union is 8 bytes.
        /// </summary>
        [DllImport("Elvimex_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Image_GetStreamInfo(IntPtr StreamHandle, Elvimex_FactoryWrapper.EStreamInfoCmd Cmd, ref StreamInfoStruct Info, ref UInt32 Size);

        /// <summary>
        /// Returns the underlying data stream handle.
        /// </summary>
        [DllImport("Elvimex_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Image_GetStreamHandle(IntPtr StreamHandle, out IntPtr DSHandle);

        #region ImageProcessing module functions

        /// <summary>
        /// BufferInfo must already be allocated, typically with J_Image_MallocDIB.
        /// </summary>
        [DllImport("Elvimex_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Image_FromRawToDIB(ref ImageInfo AqImageInfo, ref ImageInfo BufferInfo, uint RGain, uint GGain, uint BGain);
        /// <summary>
        /// Bound to the Ex export, which takes a Bayer algorithm.
        /// </summary>
        [DllImport("Elvimex_Factory.dll", EntryPoint = "J_Image_FromRawToDIBEx", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Image_FromRawToDIB(ref ImageInfo AqImageInfo, ref ImageInfo BufferInfo, EColorInterpolationAlgorithm BayerAlgorithm, uint RGain, uint GGain, uint BGain);

        /// <summary>
        /// BufferInfo must already be allocated with J_Image_Malloc.
        /// </summary>
        [DllImport("Elvimex_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Image_FromRawToImage(ref ImageInfo AqImageInfo, ref ImageInfo BufferInfo, uint RGain, uint GGain, uint BGain);
        /// <summary>
        /// Bound to the Ex export.
        /// </summary>
        [DllImport("Elvimex_Factory.dll", EntryPoint = "J_Image_FromRawToImageEx", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Image_FromRawToImage(ref ImageInfo AqImageInfo, ref ImageInfo BufferInfo, EColorInterpolationAlgorithm BayerAlgorithm, uint RGain, uint GGain, uint BGain);

        /// <summary>
        /// Process-wide setting with no status return.
        /// </summary>
        [DllImport("Elvimex_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void J_Image_EnableParallelProcessing(EParallelProcessingMode ProcessingMode);

        /// <summary>
        /// The output buffer must already match the chosen conversion.
        /// </summary>
        [DllImport("Elvimex_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Image_ConvertImage(ref ImageInfo InputImageInfo, ref ImageInfo OutputImageInfo, EColorConversionPixelFormat ConversionPixelFormat);

        #endregion

        #region ImageTool module functions

        /// <summary>
        /// Allocates the output buffer; release it with J_Image_Free.
        /// </summary>
        [DllImport("Elvimex_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Image_Malloc(ref ImageInfo AqImageInfo, ref ImageInfo BufferInfo);

        /// <summary>
        /// Allocates a DIB-shaped buffer; release it with J_Image_Free.
        /// </summary>
        [DllImport("Elvimex_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Image_MallocDIB(ref ImageInfo AqImageInfo, ref ImageInfo BufferInfo);

        /// <summary>
        /// Bound to J_Image_MallocEx, which sizes the buffer for the given conversion format.
        /// </summary>
        [DllImport("Elvimex_Factory.dll", EntryPoint = "J_Image_MallocEx", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Image_Malloc(ref ImageInfo AqImageInfo, ref ImageInfo BufferInfo, EColorConversionPixelFormat ConversionPixelFormat);

        /// <summary>
        /// Frees a buffer from the Malloc functions.
        /// </summary>
        [DllImport("Elvimex_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Image_Free(ref ImageInfo BufferInfo);

        /// <summary>
        /// Unicode file name under CharSet.Auto.
        /// </summary>
        [DllImport("Elvimex_Factory.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Image_SaveFile(ref ImageInfo BufferInfo, string FileName);

        /// <summary>
        /// EncoderParameter is a single byte.
        /// </summary>
        [DllImport("Elvimex_Factory.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Image_SaveFileEx(ref ImageInfo BufferInfo, string FileName, ESaveFileFormat FileFormat, byte EncoderParameter);

        /// <summary>
        /// Saves the raw buffer.
        /// </summary>
        [DllImport("Elvimex_Factory.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Image_SaveFileRaw(ref ImageInfo BufferInfo, string FileName);

        /// <summary>
        /// Loads a raw file into BufferInfo.
        /// </summary>
        [DllImport("Elvimex_Factory.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Image_LoadFileRaw(ref ImageInfo BufferInfo, string FileName);

        #endregion

        #region ImageAlgo module functions

        /// <summary>
        /// The PixelValue member to read depends on the image format.
        /// </summary>
        [DllImport("Elvimex_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Image_GetPixel(ref ImageInfo BufferInfo, ref POINT Point, ref PixelValue Pixel);

        /// <summary>
        /// Takes fractional coordinates.
        /// </summary>
        [DllImport("Elvimex_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Image_GetPixelEx(ref ImageInfo BufferInfo, double XPos, double YPos, ref PixelValue Pixel);

        /// <summary>
        /// Writes the PixelValue member that matches the image format.
        /// </summary>
        [DllImport("Elvimex_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Image_SetPixel(ref ImageInfo BufferInfo, ref POINT Point, ref PixelValue Pixel);

        /// <summary>
        /// Averages over MeasureRect.
        /// </summary>
        [DllImport("Elvimex_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Image_GetAverage(ref ImageInfo BufferInfo, ref RECT MeasureRect, ref PixelValue RGBAverage);

        #region WhiteBalance

        /// <summary>
        /// Gains are set on the stream.
        /// </summary>
        [DllImport("Elvimex_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Image_SetGain(IntPtr StreamHandle, uint RGain, uint GGain, uint BGain);

        /// <summary>
        /// Reads the three gains.
        /// </summary>
        [DllImport("Elvimex_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Image_GetGain(IntPtr StreamHandle, ref uint RGain, ref uint GGain, ref uint BGain);

        /// <summary>
        /// Computes white balance on the stream.
        /// </summary>
        [DllImport("Elvimex_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Image_ExecuteWhiteBalance(IntPtr StreamHandle);

        #endregion

        #region HDR(High Dynamic Range)

        /// <summary>
        /// Create a image buffer (ImageInfo.ImageBuffer) for for the HDR process.  It is recommend
        /// that these buffers are at least 16-bits per pixel.  This method will use the pattern
        /// of the first image and the size of second image to create the new buffer.
        /// </summary>
        /// <param name="ImageInfo1">Represents the required pattern [ImageInfo.PixelFormat] for the new image information.</param>
        /// <param name="ImageInfo2">Represents the number of pixels for each row of the image
        /// ImageInfo.SizeX and the number of rows in the image ImageInfo.SizeY.</param>
        /// <param name="BufferInfo">Represents the new image information. The ImageBuffer
        /// will be allocated with this method and the ImageSize parameter will be set for the
        /// new buffer.  Pass this value back into this method on subsequent calls.</param>
        /// <returns>
        /// Success if no error occurred that will prevent the function from working properly.
        /// Error for problems that may prevent the HDR function from operating properly.
        /// InvalidParameter if one or more of the input parameters are wrong.
        /// </returns>
        [DllImport("Elvimex_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Image_MallocHDR(ref ImageInfo ImageInfo1, ref ImageInfo ImageInfo2, ref ImageInfo BufferInfo);

        /// <summary>
        /// Extract the needed data from a pair of source images and set up the appropriate parameters 
        /// for use with
        /// HDR_Fuse5000().  The handles represent the corresponding handles of the respective source
        /// images.  These will be analysed and depending on the parameter settings and images the
        /// one closer to saturation or the one containing the selected color channel closer to 
        /// saturation will be set as the 'brighter' image.
        /// <note>If the internal HDR mode was set to analyze independant color channels while this result
        /// is passed to HDR_Fuse5000, independant color channels must be set</note>
        /// </summary>
        /// <param name="ImageInfo1">Pointer to the IMAGE_STRUCT of the first image to be merged</param>
        /// <param name="ImageInfo2">Pointer to the IMAGE_STRUCT of the second image to be merged</param>
        /// <param name="Image1IsBrighter">Boolean for identifying the brighter of the two images</param>
        /// <param name="BlackLevelImage1">The BlackLevel setting of the brighter image</param>
        /// <param name="BlackLevelImage2">The BlackLevel of the darker image</param>
        /// <param name="DarkGain">The DarkGain to be used in 'manual gain' mode</param>
        /// <returns></returns>
        [DllImport("Elvimex_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Image_AnalyzeHDR(ref ImageInfo ImageInfo1,
                                                              ref ImageInfo ImageInfo2,
                                                              ref byte Image1IsBrighter,
                                                              ref int BlackLevelImage1,
                                                              ref int BlackLevelImage2,
                                                              ref float DarkGain);

        /// <summary>
        /// Merge the 2 source images according to the information provided in the HDR_PARAMS_STRUCT. 
        /// The parameters
        /// have to be calculated in advance by passing 2 image handles to a call to 
        /// HDR_Analyze().
        /// </summary>
        /// <param name="BrighterImageInfo">Pointer to the IMAGE_STRUCT of the brighter source image</param>
        /// <param name="DarkerImageInfo">Pointer to the IMAGE_STRUCT of the darker source image</param>
        /// <param name="OutputImage">Pointer to the IMAGE_STRUCT of the output image which must have been created using HDR_MallocFuse5000()</param>
        /// <param name="BrighterBlackLevel">The BlackLevel of the brighter image</param>
        /// <param name="DarkerBlackLevel">The BlackLevel of the darker image</param>
        /// <param name="DarkGain">The gain multiplier 'manual gain' mode</param>
        /// <param name="DualSlopeGain">The gain multiplier in 'dual slope' mode</param>
        /// <param name="LogarithmicOutput">Output a logarithmic output</param>
        /// <returns></returns>
        [DllImport("Elvimex_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Image_FuseHDR(ref ImageInfo BrighterImageInfo,
                                                           ref ImageInfo DarkerImageInfo,
                                                           ref ImageInfo OutputImage,
                                                           int BrighterBlackLevel,
                                                           int DarkerBlackLevel,
                                                           float DarkGain,
                                                           float DualSlopeGain,
                                                           byte LogarithmicOutput);

        #endregion

        #region LUT module functions

        /// <summary>
        /// Allocates the LUT arrays; release them with J_Image_FreeLUT.
        /// </summary>
        [DllImport("Elvimex_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Image_MallocLUT(ref ImageInfo ImageInfo, ref LUTInfo LUTInfo);

        /// <summary>
        /// Frees the LUT arrays.
        /// </summary>
        [DllImport("Elvimex_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Image_FreeLUT(ref LUTInfo LUTInfo);

        /// <summary>
        /// Both LUTs must already be allocated.
        /// </summary>
        [DllImport("Elvimex_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Image_ConvertLUT(ref LUTInfo SourceLUTInfo, ref LUTInfo DestinationLUTInfo);

        /// <summary>
        /// Applies the LUT to the image in place.
        /// </summary>
        [DllImport("Elvimex_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Image_LUT(ref ImageInfo ImageInfo, ref LUTInfo LUTInfo);

        /// <summary>
        /// ColorIndex must be below LUTInfo.Colors (1 or 3).
        /// </summary>
        [DllImport("Elvimex_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Image_CreateGammaLUT(ref LUTInfo LUTInfo, uint ColorIndex, double gamma);

        /// <summary>
        /// Same ColorIndex rule.
        /// </summary>
        [DllImport("Elvimex_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Image_ApplyGammaToLUT(ref LUTInfo LUTInfo, uint ColorIndex, double gamma);

        /// <summary>
        /// Linear segment from (X1, Y1) to (X2, Y2).
        /// </summary>
        [DllImport("Elvimex_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Image_CreateLinearLUT(ref LUTInfo LUTInfo, uint ColorIndex, uint X1, uint X2, uint Y1, uint Y2);

        /// <summary>
        /// The knee points are passed by value.
        /// </summary>
        [DllImport("Elvimex_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Image_CreateKneeLUT(ref LUTInfo LUTInfo, uint ColorIndex, POINT knee1, POINT knee2);

        /// <summary>
        /// LUTIndex must be below LUTEntries.
        /// </summary>
        [DllImport("Elvimex_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Image_GetLUTValue(ref LUTInfo LUTInfo, uint ColorIndex, uint LUTIndex, ref uint pLUTValue);

        /// <summary>
        /// Same index bounds.
        /// </summary>
        [DllImport("Elvimex_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Image_SetLUTValue(ref LUTInfo LUTInfo, uint ColorIndex, uint LUTIndex, uint LUTValue);

        /// <summary>
        /// Unicode file name.
        /// </summary>
        [DllImport("Elvimex_Factory.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Image_SaveLUT(ref LUTInfo LUTInfo, string FileName);

        /// <summary>
        /// Unicode file name.
        /// </summary>
        [DllImport("Elvimex_Factory.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Image_LoadLUT(ref LUTInfo LUTInfo, string FileName);

        #endregion

        #region Histogram module functions

        /// <summary>
        /// Release with J_Image_FreeHistogram.
        /// </summary>
        [DllImport("Elvimex_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Image_MallocHistogram(ref ImageInfo ImageInfo, ref HistogramInfo HistogramInfo);

        /// <summary>
        /// Frees the histogram arrays.
        /// </summary>
        [DllImport("Elvimex_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Image_FreeHistogram(ref HistogramInfo HistogramInfo);

        /// <summary>
        /// Zeroes the counts.
        /// </summary>
        [DllImport("Elvimex_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Image_ClearHistogram(ref HistogramInfo HistogramInfo);

        /// <summary>
        /// Counts only the pixels inside MeasureRect.
        /// </summary>
        [DllImport("Elvimex_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Image_CreateHistogram(ref ImageInfo ImageInfo, ref RECT MeasureRect, ref HistogramInfo HistogramInfo);

        /// <summary>
        /// ColorIndex must be below Colors.
        /// </summary>
        [DllImport("Elvimex_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Image_GetHistogramValue(ref HistogramInfo HistogramInfo, uint ColorIndex, uint HistogramIndex, ref uint pHistogramValue);

        #endregion

        #region Transform module functions

        /// <summary>
        /// Flips the image in place.
        /// </summary>
        [DllImport("Elvimex_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Image_Flip(ref ImageInfo ImageInfo, EFlipType flipType);

        /// <summary>
        /// Rotates the image in place.
        /// </summary>
        [DllImport("Elvimex_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Image_Rotate(ref ImageInfo ImageInfo, ERotateType rotateType);

        #endregion

        #region Processing module functions

        /// <summary>
        /// Parameters points to a block that depends on the function code; the helper overloads
        /// build it.
        /// </summary>
        [DllImport("Elvimex_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Image_Processing(ref ImageInfo ImageInfo, EProcessFunctionType ProcessingFunction, IntPtr Parameters);

        /// <summary>
        /// Separate input and output images.
        /// </summary>
        [DllImport("Elvimex_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Image_ProcessingEx(ref ImageInfo InputImageInfo, ref ImageInfo OutputImageInfo, EProcessFunctionType ProcessingFunction, IntPtr Parameters);

        #endregion

        #endregion

        #endregion

        #region PixelFormat module functions

        /// <summary>
        /// Converts a remote format to a ELVIMEX format.
        /// </summary>
        [DllImport("Elvimex_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Image_Get_PixelFormat(IntPtr hCam, UInt64 nRemoteFormat, ref UInt64 pElvimexPixelFormat);

        #endregion

        /// <summary>
        /// Returns the local device handle.
        /// </summary>
        [DllImport("Elvimex_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Camera_GetLocalDeviceHandle(IntPtr hCam, ref IntPtr hDevice);

        /// <summary>
        /// Returns the interface handle.
        /// </summary>
        [DllImport("Elvimex_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Camera_GetInterfaceHandle(IntPtr hCam, ref IntPtr hInterface);

        /// <summary>
        /// Returns the transport layer handle.
        /// </summary>
        [DllImport("Elvimex_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Camera_GetTLHandle(IntPtr hCam, ref IntPtr hTL);

        /// <summary>
        /// Size is in/out.
        /// </summary>
        [DllImport("Elvimex_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Camera_GetTransportLayerName(IntPtr hCam, StringBuilder Buffer, ref uint Size);

        #region GenTL Wrapper Functions

        /// <summary>
        /// Upper bound for GetTransportLayerByIndex.
        /// </summary>
        [DllImport("Elvimex_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_GenTL_GetNumberOfTransportLayers(IntPtr FactoryHandle, ref uint iNum);

        /// <summary>
        /// iSize is input only here.
        /// </summary>
        [DllImport("Elvimex_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_GenTL_GetTransportLayerByIndex(IntPtr FactoryHandle, uint iIndex, out IntPtr hTransport, StringBuilder TransportLayerID, uint iSize);

        /// <summary>
        /// bool is marshalled as a 4-byte BOOL.
        /// </summary>
        [DllImport("Elvimex_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_GenTL_TLUpdateInterfaceList(IntPtr hTransport, ref bool bHasChanged, ulong timeout);

        /// <summary>
        /// Upper bound for TLGetInterfaceID.
        /// </summary>
        [DllImport("Elvimex_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_GenTL_TLGetNumInterfaces(IntPtr hTransport, ref uint iNumInterfaces);

        /// <summary>
        /// iSize is in/out.
        /// </summary>
        [DllImport("Elvimex_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_GenTL_TLGetInterfaceID(IntPtr hTransport, uint iIndex, StringBuilder pBuffer, ref uint iSize);

        /// <summary>
        /// The interface name comes from TLGetInterfaceID.
        /// </summary>
        [DllImport("Elvimex_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_GenTL_TLOpenInterface(IntPtr hTransport, string sInterfaceName, out IntPtr hInterface);

        /// <summary>
        /// Refreshes the device list.
        /// </summary>
        [DllImport("Elvimex_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_GenTL_IFUpdateDeviceList(IntPtr hInterface, ref bool bChanged, ulong iTimeout);

        /// <summary>
        /// Upper bound for IFGetDeviceName.
        /// </summary>
        [DllImport("Elvimex_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_GenTL_IFGetNumDevices(IntPtr hInterface, ref uint NumDevices);

        /// <summary>
        /// iSize is in/out.
        /// </summary>
        [DllImport("Elvimex_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_GenTL_IFGetDeviceName(IntPtr hInterface, uint iIndex, StringBuilder sIDeviceID, ref uint iSize);

        /// <summary>
        /// Opens with the chosen access flag.
        /// </summary>
        [DllImport("Elvimex_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_GenTL_IFOpenDevice(IntPtr hInterface, string sDevName, EDeviceAccessFlags iOpenFlags, ref IntPtr hDevice);

        /// <summary>
        /// Returns the remote device port.
        /// </summary>
        [DllImport("Elvimex_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_GenTL_DevGetPort(IntPtr hDevice, ref IntPtr hRemoteDevice);

        /// <summary>
        /// Upper bound for URL indexes.
        /// </summary>
        [DllImport("Elvimex_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_GenTL_GetNumPortURLs(IntPtr hCam, ref uint pNumURLs);

        /// <summary>
        /// Takes the URL index.
        /// </summary>
        [DllImport("Elvimex_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_GenTL_GetPortURLInfo(IntPtr hCam, uint nUrlIndex);

        /// <summary>
        /// Registers without a wait handle.
        /// </summary>
        [DllImport("Elvimex_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_GenTL_DataStream_RegisterEvent(IntPtr DSHandle, EDeviceEventType EventType, ref IntPtr EventHandle);

        /// <summary>
        /// bResult is marshalled as a BOOL.
        /// </summary>
        [DllImport("Elvimex_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Is_GigE_Transport_Layer(IntPtr hTransport, ref bool bResult);

        /// <summary>
        /// Sets up GigE events for the camera.
        /// </summary>
        [DllImport("Elvimex_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_GenTL_GigE_CreateEvents(IntPtr hCam);

        /// <summary>
        /// Closes an interface.
        /// </summary>
        [DllImport("Elvimex_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_GenTL_IFClose(IntPtr hTL, IntPtr hIF);

        /// <summary>
        /// Returns the node count.
        /// </summary>
        [DllImport("Elvimex_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_GenTL_GetNumOfNodes(IntPtr hTL, ref uint NumNodes);

        /// <summary>
        /// The name is passed as a StringBuilder.
        /// </summary>
        [DllImport("Elvimex_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_GenTL_GetTransportLayerByName(IntPtr hFac, StringBuilder pBuffer, ref IntPtr hTL);

        /// <summary>
        /// Waits up to iTimeout; Size is in/out.
        /// </summary>
        [DllImport("Elvimex_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_GenTL_Event_GetData(IntPtr EventHandle, out DeviceEventData EventData, ref UInt32 Size, ulong iTimeout);
        
        /// <summary>
        /// Interface by index.
        /// </summary>
        [DllImport("Elvimex_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_GenTL_GetInterfaceLayerByIndex(IntPtr hTL, uint iIndex, ref IntPtr hInterface);

        /// <summary>
        /// Looks up a node by name on the port.
        /// </summary>
        [DllImport("Elvimex_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_GenTL_GetNodeByName(IntPtr hPort, string NodeName, out IntPtr NodeHandle);

        /// <summary>
        /// Sub-feature by index.
        /// </summary>
        [DllImport("Elvimex_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_GenTL_GetSubFeatureByIndex(IntPtr hPort, string NodeName, uint Index, ref IntPtr NodeHandle);

        /// <summary>
        /// Sub-feature count.
        /// </summary>
        [DllImport("Elvimex_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_GenTL_GetNumOfSubFeatures(IntPtr hPort, string NodeName, ref uint Num);

        /// <summary>
        /// Size is in/out.
        /// </summary>
        [DllImport("Elvimex_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_GenTL_IFGetDeviceInfoString(IntPtr hTL, IntPtr hIF, string DeviceName, ECameraInfoType iID, StringBuilder InfoString, ref uint Size);

        #endregion

        #region Pixelformat module functions

        /// <summary>
        /// Converts a ELVIMEX format to a remote format.
        /// </summary>
        [DllImport("Elvimex_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Image_Get_Remote_PixelFormat(IntPtr hCam, UInt64 nElvimexPixelFormat, ref UInt64 pRemotePixelFormat);

        /// <summary>
        /// size is input only.
        /// </summary>
        [DllImport("Elvimex_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Image_Get_PixelFormatName(IntPtr hCam, UInt64 nRemoteFormat, StringBuilder pElvimexPixelFormatName, uint size);

        /// <summary>
        /// size is input only.
        /// </summary>
        [DllImport("Elvimex_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Image_Get_Remote_PixelFormatName(IntPtr hCam, UInt64 nElvimexPixelFormat, StringBuilder pRemotePixelFormatName, uint size);

        /// <summary>
        /// Parses a format name.
        /// </summary>
        [DllImport("Elvimex_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Image_Get_PixelFormatFromName(IntPtr hCam, string pInputPixelFormat, ref UInt64 pElvimexPixelFormat);

        /// <summary>
        /// Parses a remote format name.
        /// </summary>
        [DllImport("Elvimex_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Image_Get_RemotePixelFormatFromName(IntPtr hCam, string pInputPixelFormat, ref UInt64 pRemotePixelFormat);

        /// <summary>
        /// size is input only.
        /// </summary>
        [DllImport("Elvimex_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Image_Get_Compatible_PixelFormat(IntPtr hCam, string pInputPixelFormat, StringBuilder pCompatiblePixelFormat, uint size);

        #endregion

        #region Camera Link

        /// <summary>
        /// The five buffers are ANSI and share the capacity maxSize2.
        /// </summary>
        [DllImport("Elvimex_Factory.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Factory_Camera_Link_Probe(
            StringBuilder arrayOfPortIDs,
            StringBuilder arrayOfDeviceIDs,
            StringBuilder arrayOfShortDeviceIDs,
            StringBuilder arrayOfCurrentBaudRates,
            StringBuilder arrayOfSupportedBaudRates,
            uint maxSize2,
            string strCancelEventName
        );

        #endregion

        //LOG

        [DllImport("Elvimex_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_DisableLogging();

        /// <summary>
        /// Expands environment variables in place within maxSize.
        /// </summary>
        [DllImport("Elvimex_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_ReplaceEnvironmentVariables(
            StringBuilder pString,
            uint maxSize
        );

        /// <summary>
        /// Configures logging from a file.
        /// </summary>
        [DllImport("Elvimex_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_EnableLoggingFromFile(
            string strConfigString
        );

        /// <summary>
        /// Size is a UIntPtr and is in/out.
        /// </summary>
        [DllImport("Elvimex_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_GenTL_TLGetInfo(
            IntPtr hTL,
            ETLInfoType iInfoCmd,
            ref EInfoDataType piType,
            StringBuilder InfoString,
            ref UIntPtr Size
            );

        /// <summary>
        /// The bools are marshalled as BOOLs and the strings as ANSI.
        /// </summary>
        [DllImport("Elvimex_Factory.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        public static extern EFactoryError J_EnableLogging(
            bool bEnableGenApi,
            bool bEnableGenTL,
            bool bEnableClProtocol,
            bool bEnableUSB,
            string strConfigString,
            string strLogLevel,
            string strFormatString
        );
        #endregion

        #region Helper functions

        /// Wrapper version of J_Factory_Open
        [DllImport("Elvimex_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Factory_Open(string RegistryFileName, out IntPtr FactoryHandle);

        /// Wrapper version of J_Factory_Close
        [DllImport("Elvimex_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Factory_Close(IntPtr FactoryHandle);

        /// Wrapper version of J_Factory_GetInfo
        [DllImport("Elvimex_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Factory_GetInfo(EFactoryInfoType InfoType, StringBuilder InfoString, ref int BufferSize);

        /// Wrapper version of J_Factory_UpdateCameraList
        [DllImport("Elvimex_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Factory_UpdateCameraList(IntPtr FactoryHandle, ref bool HasChanged);

        /// <summary>
        /// Upper bound for GetCameraIDByIndex.
        /// </summary>
        [DllImport("Elvimex_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Factory_GetNumOfCameras(IntPtr FactoryHandle, ref uint NumOfCameras);

        /// <summary>
        /// Size is out only, so the native side takes the buffer capacity from the StringBuilder.
        /// </summary>
        [DllImport("Elvimex_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Factory_GetCameraIDByIndex(IntPtr FactoryHandle, int Index, StringBuilder CameraID, out uint Size);

        /// <summary>
        /// Size is in/out.
        /// </summary>
        [DllImport("Elvimex_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Factory_GetCameraInfo(IntPtr FactoryHandle, string CameraID, ECameraInfoType InfoType, StringBuilder InfoString, ref uint Size);

        /// <summary>
        /// Non-zero enables ForceIP.
        /// </summary>
        [DllImport("Elvimex_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Factory_EnableForceIp(IntPtr FactoryHandle, uint ForceEnabled);

        /// <summary>
        /// Fills the 1024-byte and 128-byte buffers read by Description and NodeName.
        /// </summary>
        [DllImport("Elvimex_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Factory_GetGenICamErrorInfo(ref GenICamErrorInfo genICamErrorInfo);

        /// <summary>
        /// NumOfAck is in/out: pass the number of ActionCommandAck slots (12 bytes each) in
        /// pAckBufferArray and read back how many were filled.
        /// </summary>
        [DllImport("Elvimex_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Factory_SendActionCommand(IntPtr FactoryHandle,
                                                   UInt32 DeviceKey, UInt32 GroupKey, UInt32 GroupMask,
                                                   IntPtr pAckBufferArray, ref UInt32 NumOfAck);

        /// Wrapper version of J_Camera_Open            
        [DllImport("Elvimex_Factory.dll", EntryPoint = "J_Camera_Open_Proxy", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Camera_Open(IntPtr FactoryHandle, string CameraID, out IntPtr CameraHandle);

        /// <summary>
        /// Adds the access flag, a multicast address and a URL index.
        /// </summary>
        [DllImport("Elvimex_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Camera_OpenEx(IntPtr FactoryHandle, string CameraID, out IntPtr CameraHandle,
                                  EDeviceAccessFlags OpenFlags, uint McIP, uint iIndexURL);

        /// <summary>
        /// The multicast variant without the URL index.
        /// </summary>
        [DllImport("Elvimex_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Camera_OpenMc(IntPtr FactoryHandle, string CameraID, out IntPtr CameraHandle,
                                  EDeviceAccessFlags OpenFlags, uint McIP);

        /// Wrapper version of J_Camera_Close
        [DllImport("Elvimex_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Camera_Close(IntPtr CameraHandle);

        /// Wrapper version of J_Camera_GetValueInt64
        [DllImport("Elvimex_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Camera_GetValueInt64(IntPtr CameraHandle, string NodeName, ref Int64 Value);

        /// Wrapper version of J_Camera_GetValueDouble
        [DllImport("Elvimex_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Camera_GetValueDouble(IntPtr CameraHandle, string NodeName, ref double Value);

        /// Wrapper version of J_Camera_GetValueString
        [DllImport("Elvimex_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Camera_GetValueString(IntPtr CameraHandle, string NodeName, StringBuilder ValueStr, ref uint SizeValueStr);

        /// Wrapper version of J_Camera_SetValueInt64
        [DllImport("Elvimex_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Camera_SetValueInt64(IntPtr CameraHandle, string NodeName, Int64 Value);

        /// Wrapper version of J_Camera_SetValueDouble
        [DllImport("Elvimex_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Camera_SetValueDouble(IntPtr CameraHandle, string NodeName, double Value);

        /// Wrapper version of J_Camera_SetValueString
        [DllImport("Elvimex_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Camera_SetValueString(IntPtr CameraHandle, string NodeName, string ValueStr);

        /// Wrapper version of J_Camera_ExecuteCommand
        [DllImport("Elvimex_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Camera_ExecuteCommand(IntPtr CameraHandle, string NodeName);

        /// Wrapper version of J_Camera_ReadData
        [DllImport("Elvimex_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Camera_ReadData(IntPtr CameraHandle, Int64 Address, IntPtr Data, ref uint Size);

        /// Wrapper version of J_Camera_WriteData
        /// If "Data" type is unmanaged array on C# side, then "DataBufferPointer" must be pointed to the buffer
        [DllImport("Elvimex_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Camera_WriteData(IntPtr CameraHandle, Int64 Address, byte[] Data, ref uint Size);

        /// Wrapper version of J_Camera_WriteData
        /// If "Data" type is unmanaged data on C# side, then "DataBufferPointer" must be passed as IntPtr type.
        [DllImport("Elvimex_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Camera_WriteData(IntPtr CameraHandle, Int64 Address, IntPtr Data, ref uint Size);

        /// Wrapper version of J_Camera_GetConfigInfo
        [DllImport("Elvimex_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Camera_GetConfigInfo(IntPtr CameraHandle, EConfInfoType InfoType, StringBuilder InfoString, ref uint Size);

        /// Wrapper version of J_Camera_GetNumOfNodes
        [DllImport("Elvimex_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Camera_GetNumOfNodes(IntPtr CameraHandle, ref uint NumOfNodes);

        /// Wrapper version of J_Camera_GetNodeByIndex
        [DllImport("Elvimex_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Camera_GetNodeByIndex(IntPtr CameraHandle, uint Index, out IntPtr NodeHandle);

        /// Wrapper version of J_Camera_GetNodeByName
        [DllImport("Elvimex_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Camera_GetNodeByName(IntPtr CameraHandle, string NodeName, out IntPtr NodeHandle);

        /// Wrapper version of J_Camera_GetNumOfSubFeatures
        [DllImport("Elvimex_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Camera_GetNumOfSubFeatures(IntPtr CameraHandle, string ParentNodeName, ref uint NumOfSubFeatures);

        /// Wrapper version of J_Camera_GetSubFeatureByIndex
        [DllImport("Elvimex_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Camera_GetSubFeatureByIndex(IntPtr CameraHandle, string ParentNodeName, uint Index, out IntPtr NodeHandle);

        /// Wrapper version of J_Camera_GetFeatureByName
        [DllImport("Elvimex_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Camera_GetFeatureByName(IntPtr CameraHandle, string FeatureNodeName, out IntPtr NodeHandle);

        /// Wrapper version of J_Camera_InvalidateNodes
        [DllImport("Elvimex_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Camera_InvalidateNodes(IntPtr CameraHandle);

        /// Wrapper version of J_Camera_GetNumOfDataStreams
        [DllImport("Elvimex_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Camera_GetNumOfDataStreams(IntPtr CameraHandle, ref uint NumOfDataStreams);

        /// Wrapper version of J_Camera_CreateDataStream
        [DllImport("Elvimex_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Camera_CreateDataStream(IntPtr CameraHandle, uint Channel, out IntPtr DSHandle);

        /// <summary>
        /// Multicast data stream.
        /// </summary>
        [DllImport("Elvimex_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Camera_CreateDataStreamMc(IntPtr CameraHandle, uint Channel, out IntPtr DSHandle, uint McIP);

        /// <summary>
        /// Unicode file name.
        /// </summary>
        [DllImport("Elvimex_Factory.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Camera_SaveSettings(IntPtr CameraHandle, string SettingsFileName, ESaveSettingsFlag SaveFlag);

        /// <summary>
        /// Unicode file name.
        /// </summary>
        [DllImport("Elvimex_Factory.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Camera_LoadSettings(IntPtr CameraHandle, string SettingsFileName, ELoadSettingsFlag LoadFlag);

        /// <summary>
        /// Size is in/out.
        /// </summary>
        [DllImport("Elvimex_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Camera_GetSettingsValidationErrorInfo(IntPtr CameraHandle, StringBuilder ErrorInfoBuffer, ref uint Size);


        /// Wrapper version of J_DataStream_AnnounceBuffer
        [DllImport("Elvimex_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_DataStream_AnnounceBuffer(IntPtr DSHandle, IntPtr Buffer, uint BufferSize, IntPtr PrivateData, out IntPtr BufferHandle);

        /// Wrapper version of J_DataStream_FlushQueue
        [DllImport("Elvimex_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_DataStream_FlushQueue(IntPtr DSHandle, EAcqQueueType QueueType);

        /// Wrapper version of J_DataStream_StartAcquisition
        [DllImport("Elvimex_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_DataStream_StartAcquisition(IntPtr DSHandle, EAcqStartFlags Flags, ulong NumImages);

        /// Wrapper version of J_DataStream_StopAcquisition
        [DllImport("Elvimex_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_DataStream_StopAcquisition(IntPtr DSHandle, EAcqStopFlags Flags);

        /// Wrapper version of J_DataStream_GetStreamInfo
        [DllImport("Elvimex_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_DataStream_GetStreamInfo(IntPtr DSHandle, EStreamInfoCmd Cmd, ref StreamInfoStruct Info, ref uint Size);

        /// Wrapper version of J_DataStream_GetBufferID
        [DllImport("Elvimex_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_DataStream_GetBufferID(IntPtr DSHandle, uint Index, out IntPtr BufferHandle);

        /// Wrapper version of J_DataStream_Close
        [DllImport("Elvimex_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_DataStream_Close(IntPtr DSHandle);

        /// Wrapper version of J_DataStream_RevokeBuffer
        [DllImport("Elvimex_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_DataStream_RevokeBuffer(IntPtr DSHandle, IntPtr BufferHandle, ref IntPtr BufferPtr, ref IntPtr PrivateDataPtr);

        /// Wrapper version of J_DataStream_QueueBuffer
        [DllImport("Elvimex_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_DataStream_QueueBuffer(IntPtr DSHandle, IntPtr BufferHandle);

        /// Wrapper version of J_DataStream_GetBufferInfo
        [DllImport("Elvimex_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_DataStream_GetBufferInfo(IntPtr DSHandle, IntPtr BufferHandle, EBufferInfoCmd Cmd, ref BufferInfoStruct BufferInfo, ref uint Size);

        /// Wrapper version of J_DataStream_GetParam
        [DllImport("Elvimex_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_DataStream_GetParam(IntPtr DSHandle, EDataStreamParamCmd Cmd, ref StreamParameterStruct StreamParameter, ref uint Size);

        /// Wrapper version of J_DataStream_SetParam
        [DllImport("Elvimex_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_DataStream_SetParam(IntPtr DSHandle, EDataStreamParamCmd Cmd, ref StreamParameterStruct StreamParameter, ref uint Size);
        #endregion // Helper functions

        #region Helper Functions

        /// Misc library and factory functions

        /// <summary>
        /// This method convert the errors from the factory to a more .NET approach.
        /// </summary>
        /// <param name="error">The error code.</param>
        internal static void ThrowFactoryException(EFactoryError error)
        {
            // Converts a native status into an exception. Success and the positive Busy code
            // return normally. Every code without its own case, such as NotInitialized,
            // ResourceInUse or the validation codes, falls through to the generic "Unknown"
            // message.
            switch (error)
            {
                case EFactoryError.Success:
                // Busy (0x8007) is treated as non-fatal here, so a caller never sees an exception
                // for it.
                case EFactoryError.Busy:
                    break;
                case EFactoryError.InvalidBufferSize:
                    throw new FactoryErrorException("Invalid Buffer Size");
                case EFactoryError.InvalidHandle:
                    throw new FactoryErrorException("Invalid Handle");
                case EFactoryError.InvalidID:
                    throw new FactoryErrorException("Invalid ID");
                case EFactoryError.AccessDenied:
                    throw new FactoryErrorException("Access Denied");
                case EFactoryError.NoData:
                    throw new FactoryErrorException("No Data");
                case EFactoryError.Error:
                    throw new FactoryErrorException("Generic Error");
                case EFactoryError.InvalidParameter:
                    throw new FactoryErrorException("Invalid Parameter");
                case EFactoryError.Timeout:
                    throw new FactoryErrorException("Timeout");
                case EFactoryError.InvalidFilename:
                    throw new FactoryErrorException("Invalid File Name");
                case EFactoryError.InvalidAddress:
                    throw new FactoryErrorException("Invalid Address");
                case EFactoryError.FileIO:
                    throw new FactoryErrorException("File I/O Error");
                // Braces give the local its own scope so the same variable name can be reused in
                // other case blocks.
                case EFactoryError.GenICamError: {
                    GenICamErrorInfo genICamErrorInfo = new GenICamErrorInfo();
                    // Fetches the node name and description of the last GenICam error before
                    // throwing. The return code of this call is ignored, so the message is built
                    // from whatever the struct holds afterwards.
                    J_Factory_GetGenICamErrorInfo(ref genICamErrorInfo);

                    throw new FactoryErrorException("GenICam Error: Node='" + genICamErrorInfo.NodeName +
                                                    "', Description='" + genICamErrorInfo.Description + "'");
                }
                default:
                    // Any value not listed, including unnamed integers cast to EFactoryError, ends
                    // up here and still throws.
                    throw new FactoryErrorException("Unknown ELVIMEX SDK Factory error!");
            }
        }

        /// <summary>
        /// This method translates a error code to a string.
        /// </summary>
        /// <param name="error">The error code.</param>
        /// <returns>The error string.</returns>
        public static string GetFactoryErrorString(EFactoryError error)
        {
            // Mirrors ThrowFactoryException but returns text instead of throwing. The two switches
            // must list the same codes and wording, or logs and exception messages will differ for
            // the same error.
            switch (error)
            {
                case EFactoryError.Success:
                    return "Success";
                case EFactoryError.Busy:
                    return "Busy";
                case EFactoryError.InvalidBufferSize:
                    return "Invalid Buffer Size";
                case EFactoryError.InvalidHandle:
                    return "Invalid Handle";
                case EFactoryError.InvalidID:
                    return "Invalid ID";
                case EFactoryError.AccessDenied:
                    return "Access Denied";
                case EFactoryError.NoData:
                    return "No Data";
                case EFactoryError.Error:
                    return "Generic Error";
                case EFactoryError.InvalidParameter:
                    return "Invalid Parameter";
                case EFactoryError.Timeout:
                    return "Timeout";
                case EFactoryError.InvalidFilename:
                    return "Invalid File Name";
                case EFactoryError.InvalidAddress:
                    return "Invalid Address";
                case EFactoryError.FileIO:
                    return "File I/O Error";
                // Queries the native side for details, so calling this for a GenICam error has a
                // side effect and reflects the most recent GenICam failure, not necessarily the
                // one passed in.
                case EFactoryError.GenICamError: {
                    GenICamErrorInfo genICamErrorInfo = new GenICamErrorInfo();
                    J_Factory_GetGenICamErrorInfo(ref genICamErrorInfo);

                    return "GenICam Error: Node='" + genICamErrorInfo.NodeName +
                        "', Description='" + genICamErrorInfo.Description + "'";
                }
                default:
                    return "Unknown ELVIMEX SDK Factory error!";
            }
        }

        /// <summary>
        /// Extracts the colour information from the pixel type.
        /// </summary>
        /// <param name="pixelType">The pixel type containing the information.</param>
        /// <returns>The contained colour information.</returns>
        public static EPixelTypeColorInfo GetPixelTypeColorInfo(EPixelFormatType pixelType)
        {
            // Keeps only the top byte of the format. For GVSP formats that byte is 0x01 (mono) or
            // 0x02 (colour), which map to Monochrome and RGB. The cast to the enum never fails,
            // even when the masked value matches no named member.
            return (EPixelTypeColorInfo)((ulong)pixelType & GVSP_PIX_COLOR_MASK);
        }

        /// <summary>
        /// Extracts the colour information from the pixel type.
        /// </summary>
        /// <param name="pixelType">The pixel type containing the information.</param>
        /// <returns>The contained colour information.</returns>
        public static EPixelTypeColorInfo GetPixelTypeColorInfo(EInternalPixelFormatType pixelType)
        {
            // Internal formats carry 0x80000000 on top of the colour byte. PF_RGB8 (0x82180014)
            // masks to 0x82000000, which equals neither RGB nor Custom alone, so an equality test
            // against a single member does not match. Test the individual bits with a mask
            // instead.
            return (EPixelTypeColorInfo)((ulong)pixelType & GVSP_PIX_COLOR_MASK);
        }

        /// <summary>
        /// This method extracts the number of bytes per pixel from a pixel type
        /// </summary>
        /// <param name="pixelType">The pixel type containing the information.</param>
        /// <returns>The bits per pixel.</returns>
        public static uint GetPixelTypeMemorySize(EPixelFormatType pixelType)
        {
            // Returns bytes per pixel, not bits. It takes the bit count stored in bits 16 to 23
            // and rounds it to the nearest whole byte with (bits + 4) / 8. MONO8 (0x01080001) has
            // 8 bits and gives (8+4)/8 = 1. PFNC MONO10 packed (0x010A0046) has 10 bits and gives
            // 14/8 = 1. MONO12 packed (0x010C0006) has 12 bits and gives 16/8 = 2. RGB8
            // (0x02180014) has 24 bits and gives 28/8 = 3. RGBA16 (0x02400064) has 64 bits and
            // gives 68/8 = 8. A packed format therefore reports a rounded size, not its exact
            // storage per pixel.
            return ((((uint)pixelType & GVSP_PIX_EFFECTIVE_PIXEL_SIZE_MASK) >> (int)GVSP_PIX_EFFECTIVE_PIXEL_SIZE_SHIFT) + 4) / 8;
        }

        /// <summary>
        /// This method extracts the number of bytes per pixel from a pixel type
        /// </summary>
        /// <param name="pixelType">The pixel type containing the information.</param>
        /// <returns>The bits per pixel.</returns>
        public static uint GetPixelTypeMemorySize(EInternalPixelFormatType pixelType)
        {
            // Same rounding as the public overload. The mask drops the top byte, so the 0x80000000
            // custom bit of internal formats has no effect on the size. For example, PF_RGB8
            // (0x82180014) gives (24+4)/8 = 3, the same as GVSP RGB8.
            return ((((uint)pixelType & GVSP_PIX_EFFECTIVE_PIXEL_SIZE_MASK) >> (int)GVSP_PIX_EFFECTIVE_PIXEL_SIZE_SHIFT) + 4) / 8;
        }

        /// <summary>
        /// Red Compensation.
        /// </summary>
        /// <param name="ImageInfoRef">ImageInformation of the image that should be manipulated.</param>
        /// <param name="RedCompensationParameters">Contains the parameters for up to 10 regions of interest.</param>
        /// <param name="UseMultiProcessor">With this parameter it is possible to disable/enable multi processor support for this function.</param>
        /// <returns>The error code.</returns>
        public static EFactoryError J_Image_Processing(ref ImageInfo ImageInfoRef, RedCompensationStruct RedCompensationParameters, bool UseMultiProcessor)
        {
            EFactoryError Error;
            // The struct is copied into unmanaged memory because the native function takes an
            // untyped pointer. Marshal.SizeOf includes the fixed ten-entry ROI array, so the block
            // always holds ten entries whatever NumOfROI says.
            IntPtr ParameterPointer = Marshal.AllocHGlobal(Marshal.SizeOf(RedCompensationParameters));

            try
            {
                // Marsall the parameter struct.
                Marshal.StructureToPtr(RedCompensationParameters, ParameterPointer, false);

                // The flag only selects between the single-processor and multi-processor function
                // codes; both receive the same parameter block.
                if (!UseMultiProcessor)
                {
                    // Process the image processing function.
                    Error = J_Image_Processing(ref ImageInfoRef, EProcessFunctionType.RedCompensation, ParameterPointer);
                }
                else
                {
                    // Process the image processing function with multi processor support.
                    Error = J_Image_Processing(ref ImageInfoRef, EProcessFunctionType.RedCompensationMulti, ParameterPointer);
                }
            }
            finally
            {
                // Freed in finally so an exception from marshalling or the call cannot leak the
                // block. The native side must not keep this pointer after it returns.
                Marshal.FreeHGlobal(ParameterPointer);
            }

            // The native status is returned, not thrown; callers must check it themselves.
            return Error;
        }

        /// <summary>
        /// Green Compensation.
        /// </summary>
        /// <param name="ImageInfoRef">ImageInformation of the image that should be manipulated.</param>
        /// <param name="GreenCompensationParameters">Contains the parameters for up to 10 regions of interest.</param>
        /// <param name="UseMultiProcessor">With this parameter it is possible to disable/enable multi processor support for this function.</param>
        /// <returns>The error code.</returns>
        public static EFactoryError J_Image_Processing(ref ImageInfo ImageInfoRef, GreenCompensationStruct GreenCompensationParameters, bool UseMultiProcessor)
        {
            EFactoryError Error;
            // Same marshalling as the red variant; the ten-entry array rule applies here too.
            IntPtr ParameterPointer = Marshal.AllocHGlobal(Marshal.SizeOf(GreenCompensationParameters));

            try
            {
                // Marsall the parameter struct.
                Marshal.StructureToPtr(GreenCompensationParameters, ParameterPointer, false);

                if (!UseMultiProcessor)
                {
                    // Process the image processing function.
                    Error = J_Image_Processing(ref ImageInfoRef, EProcessFunctionType.GreenCompensation, ParameterPointer);
                }
                else
                {
                    // Process the image processing function with multi processor support.
                    Error = J_Image_Processing(ref ImageInfoRef, EProcessFunctionType.GreenCompensationMulti, ParameterPointer);
                }
            }
            finally
            {
                // Released even on failure; the pointer is invalid once the call returns.
                Marshal.FreeHGlobal(ParameterPointer);
            }

            return Error;
        }

        /// <summary>
        /// Lens Distortion (undistort)
        /// </summary>
        /// <param name="InputImageInfoRef">ImageInformation of the input image that should be manipulated.</param>
        /// <param name="OutputImageInfoRef">ImageInformation of the output image that should be manipulated.</param>
        /// <param name="UndistortParameters"></param>
        /// <param name="UseMultiProcessor">With this parameter it is possible to disable/enable multi processor support for this function.</param>
        /// <returns>The error code.</returns>
        public static EFactoryError J_Image_Processing(ref ImageInfo InputImageInfoRef, ref ImageInfo OutputImageInfoRef, UndistortStruct UndistortParameters, bool UseMultiProcessor)
        {
            EFactoryError Error;
            // Lens correction reads from the input image and writes to the output image, so it
            // uses the Ex entry point with two image structs.
            IntPtr ParameterPointer = Marshal.AllocHGlobal(Marshal.SizeOf(UndistortParameters));

            try
            {
                // Marsall the parameter struct.
                Marshal.StructureToPtr(UndistortParameters, ParameterPointer, false);

                // Chooses LensDistortion (10) or LensDistortionMulti (11).
                if (!UseMultiProcessor)
                {
                    // Process the image processing function.
                    Error = J_Image_ProcessingEx(ref InputImageInfoRef, ref OutputImageInfoRef, EProcessFunctionType.LensDistortion, ParameterPointer);
                }
                else
                {
                    // Process the image processing function with multi processor support.
                    Error = J_Image_ProcessingEx(ref InputImageInfoRef, ref OutputImageInfoRef, EProcessFunctionType.LensDistortionMulti, ParameterPointer);
                }
            }
            finally
            {
                // The parameter copy is freed after the call; only the output image keeps the
                // result.
                Marshal.FreeHGlobal(ParameterPointer);
            }

            return Error;
        }


        /// <summary>
        /// Lens Distortion (undistort) initialization
        /// </summary>
        /// <param name="InputImageInfoRef">ImageInformation of the input image that should be manipulated.</param>
        /// <param name="UndistortParameters"></param>
        /// <returns>The error code.</returns>
        public static EFactoryError J_Image_ProcessingInit(ref ImageInfo InputImageInfoRef, ref UndistortStruct UndistortParameters)
        {
            EFactoryError Error;
            // The struct is passed by ref, but only a copy goes to native code. The block native
            // fills (the map in InternalUndistortMap) is copied back into UndistortParameters
            // before FreeHGlobal.
            IntPtr ParameterPointer = Marshal.AllocHGlobal(Marshal.SizeOf(UndistortParameters));

            try
            {
                // Marsall the parameter struct.
                Marshal.StructureToPtr(UndistortParameters, ParameterPointer, false);
                // Uses function code LensDistortionMapInit (12) on the input image only. The map
                // must be set up before a LensDistortion call can use it.
                Error = J_Image_Processing(ref InputImageInfoRef, EProcessFunctionType.LensDistortionMapInit, ParameterPointer);
                UndistortParameters = (UndistortStruct)Marshal.PtrToStructure(ParameterPointer, typeof(UndistortStruct));
            }
            finally
            {
                Marshal.FreeHGlobal(ParameterPointer);
            }

            return Error;
        }

        /// <summary>
        /// Lens Distortion (undistort) free
        /// </summary>
        /// <param name="InputImageInfoRef">ImageInformation of the input image that should be manipulated.</param>
        /// <param name="UndistortParameters"></param>
        /// <returns>The error code.</returns>
        public static EFactoryError J_Image_ProcessingFree(ref ImageInfo InputImageInfoRef, ref UndistortStruct UndistortParameters)
        {
            EFactoryError Error;
            // Only a copy goes to native code; the struct passed in is not read back.
            IntPtr ParameterPointer = Marshal.AllocHGlobal(Marshal.SizeOf(UndistortParameters));

            try
            {
                // Marsall the parameter struct.
                Marshal.StructureToPtr(UndistortParameters, ParameterPointer, false);
                // LensDistortionMapFree (13) releases the map. It must run after the last
                // LensDistortion call that uses the map, and the native side sees only the map
                // pointer held in this copy.
                Error = J_Image_Processing(ref InputImageInfoRef, EProcessFunctionType.LensDistortionMapFree, ParameterPointer);
            }
            finally
            {
                Marshal.FreeHGlobal(ParameterPointer);
            }

            return Error;
        }

        #endregion

        #region Exceptions

        /// <summary>
        /// .NET approach of wrapping factory exceptions.
        /// </summary>
        public class FactoryErrorException : System.Exception
        {
            /// Overload of Exception()
            public FactoryErrorException()
                : base() { }

            /// Overload of Exception
            public FactoryErrorException(string message)
                : base(message) { }

            /// Overload of Exception
            public FactoryErrorException(string message, System.Exception inner)
                : base(message, inner) { }
        }
        #endregion
    }
}
