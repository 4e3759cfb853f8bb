/* Stand-in for the vendor camera SDK (Elvimex_Factory.dll) and its simulated cameras: the shared
   types, enums and struct layouts that the C# wrapper marshals. */
#ifndef ELVIMEX_H
#define ELVIMEX_H
#include <stdint.h>
#include <stddef.h>

typedef int32_t J_STATUS;                 /* C# EFactoryError */

/* ---- EFactoryError (int32) ---- */
enum { J_ST_SUCCESS = 0, J_ERR_ERROR = -1001, J_ERR_NOT_INITIALIZED = -1002, J_ERR_NOT_IMPLEMENTED = -1003,
       J_ERR_RESOURCE_IN_USE = -1004, J_ERR_ACCESS_DENIED = -1005, J_ERR_INVALID_HANDLE = -1006,
       J_ERR_INVALID_ID = -1007, J_ERR_NO_DATA = -1008, J_ERR_INVALID_PARAMETER = -1009, J_ERR_FILE_IO = -1010,
       J_ERR_TIMEOUT = -1011, J_ERR_ABORT = -1012, J_ERR_INVALID_BUFFER_SIZE = -1013, J_ERR_NOT_AVAILABLE = -1014,
       J_ERR_INVALID_ADDRESS = -1015, J_ERR_CUSTOM_ID = -10000, J_ERR_INVALID_FILENAME = -10001,
       J_ERR_GENICAM_ERROR = -10002, J_ERR_VALIDATION_ERROR = -10003, J_ERR_VALIDATION_WARNING = -10004,
       J_ST_BUSY = 0x8007 /* only positive code; C# treats it as success */ };
/* C# ThrowFactoryException has its own message for: InvalidBufferSize, InvalidHandle, InvalidID, AccessDenied, NoData,
   Error, InvalidParameter, Timeout, InvalidFilename, InvalidAddress, FileIO and GenICamError (which triggers
   J_Factory_GetGenICamErrorInfo). Any other code gives "Unknown ELVIMEX SDK Factory error!". */

/* ---- selectors / info types (all int32 unless noted) ---- */
typedef int32_t EFactoryInfoType;   enum { FI_Version=0, FI_BuildDate=1, FI_BuildTime=2, FI_Manufacturer=3 };
typedef int32_t ECameraInfoType;    enum { CI_Manufacturer=1, CI_ModelName=2, CI_UserName=6, CI_SerialNumber=7,
                                           CI_IPAddress=1001, CI_MACAddress=1002, CI_InterfaceID=1003 };
typedef int32_t EConfInfoType;      enum { CONF_ModelName=0, CONF_VendorName=1, CONF_ToolTip=2, CONF_StandardNameSpace=3,
                                           CONF_GenApiVersion=4, CONF_SchemaVersion=5, CONF_DeviceVersion=6,
                                           CONF_ProductGuid=7, CONF_VersionGuid=8 };
typedef int32_t EDeviceAccessFlags; enum { DAF_UNKNOWN=0, DAF_None=1, DAF_ReadOnly=2, DAF_Control=3, DAF_Exclusive=4 };
typedef int32_t ETLInfoType;        enum { TLI_ID=0, TLI_Vendor=1, TLI_Model=2, TLI_Version=3, TLI_Type=4, TLI_Name=5,
                                           TLI_PathName=6, TLI_DisplayName=7 };          /* only used by uncalled J_GenTL_TLGetInfo */
typedef int32_t EInfoDataType;      enum { IDT_Unknown=0, IDT_String=1, IDT_StringList=2, IDT_Int16=3, IDT_UInt16=4,
                                           IDT_Int32=5, IDT_UInt32=6, IDT_Int64=7, IDT_UInt64=8, IDT_Float64=9,
                                           IDT_Ptr=10, IDT_Bool8=11, IDT_SizeT=12, IDT_Buffer=13, IDT_PtrDiff=14,
                                           IDT_Custom=1000 };                              /* uncalled J_GenTL_TLGetInfo */

/* ---- events ---- */
typedef int32_t EDeviceEventType;   enum { EVT_NEW_BUFFER=1, EVT_GEV_EVENT_CMD=1001, EVT_GEV_EVENTDATA_CMD=1002,
                                           EVT_ERROR=1003, EVT_CONNECTION=1004, EVT_MAX_ID=1005 };
typedef int32_t EDeviceConnectionType; enum { CONN_Connected=0, CONN_Disconnected=1, CONN_LostControl=2 };
typedef int32_t EEventInfoID;       enum { EII_NUM_ENTRYS_IN_QUEUE=1 };
typedef int32_t ECondWaitResult;    enum { CWR_WaitTimeout=0, CWR_WaitSignal=1, CWR_WaitExit=2,
     /* C# names as declared (sic): */ CWR_WaitSignal1=3, CWR_WaitExit1=4, CWR_WaitSignal2=5, CWR_WaitExit2=6,
     CWR_WaitSignal3=7, CWR_WaitExit3=8, CWR_WaitSignal4=9, CWR_WaitExit5=10, CWR_WaitSignal6=11, CWR_WaitExit6=12,
     CWR_WaitSignal7=13, CWR_WaitExit7=14, CWR_WaitSignal8=15, CWR_WaitExit8=16, CWR_WaitSignal9=17, CWR_WaitExit9=18,
     CWR_WaitError=19 };
typedef int32_t EEventError;        enum { EE_Success=0, EE_Error=1, EE_Timeout=2 };      /* not passed to any function */

/* ---- data stream ---- */
typedef int32_t EAcqQueueType;      enum { AQ_INPUT_TO_OUTPUT=0, AQ_OUTPUT_DISCARD=1 };
typedef int32_t EAcqStartFlags;     enum { AS_DEFAULT=0, AS_NEXT_IMAGE=1, AS_LAST_IMAGE=2, AS_NEW_IMAGE=3 };
typedef int32_t EAcqStopFlags;      enum { AST_NONE=0, AST_KILL=1 };
typedef int32_t EDataStreamParamCmd; enum { DSP_CanResend=1, DSP_NumberOfBytesPerFrame=2, DSP_PassCorruptFrames=3,
                                           DSP_MaxFramesInNotCompletedList=4, DSP_RxTimeoutsBeforeListFlush=5,
                                           DSP_OutOfOrderPacketsBeforeResend=6, DSP_RxTimeout=7, DSP_EnableWireSharkMode=8 };
typedef int32_t EStreamInfoCmd;     enum { SI_NONE=0, SI_NUMBER_OF_FRAMES_DELIVERED=1, SI_NUM_UNDERRUN=2 /* = ..._LOST_QUEUE_UNDERRUN */,
                                           SI_NUMBER_OF_FRAMES_ANNOUNCED=3, SI_NUMBER_OF_FRAMES_QUEUED=4,
                                           SI_NUMBER_OF_FRAMES_AWAIT_DELIVERY=5, SI_NUM_STARTED=6, SI_PAYLOAD_SIZE=7,
                                           SI_ISGRABBING=8, SI_DEFINES_PAYLOADSIZE=9, SI_TLTYPE=10, SI_NUM_CHUNKS_MAX=11,
                                           SI_NUM_ANNOUNCE_MIN=12, SI_BUF_ALIGNMENT=13, SI_CUSTOM_INFO=1000,
                                           SI_NUMBER_OF_FRAMES_CORRUPT_ON_DELIEVRY=1002 /* sic */,
                                           SI_NUMBER_OF_RESENDS_REQUESTED_COUNT=1003 };
typedef int32_t EBufferInfoCmd;     enum { BI_BASE=0, BI_SIZE=1, BI_USER_PTR=2, BI_TIMESTAMP=3, BI_NEW_DATA=4, BI_ISQUEUED=5,
                                           BI_IS_ACQUIRING=6, BI_IS_INCOMPLETE=7, BI_TLTYPE=8, BI_SIZE_FILLED=9,
                                           BI_WIDTH=10, BI_HEIGHT=11, BI_XOFFSET=12, BI_YOFFSET=13, BI_XPADDING=14,
                                           BI_YPADDING=15, BI_FRAMEID=16 /* = BLOCK_ID */, BI_IMAGEPRESENT=17,
                                           BI_IMAGEOFFSET=18, BI_PAYLOADTYPE=19, BI_PIXELFORMAT=20 /* = PIXELTYPE */,
                                           BI_PIXELFORMAT_NAMESPACE=21, BI_DELIVERED_IMAGEHEIGHT=22,
                                           BI_DELIVERED_CHUNKPAYLOADSIZE=23, BI_CHUNKLAYOUTID=24, BI_FILENAME=25,
                                           BI_CUSTOM_ID=1000, BI_NUM_PACKETS_MISSING=1001 /* implicit */, BI_NUMBER=1003 };

/* ---- node (GenApi) ---- */
typedef int32_t EConfNodeType;      enum { NT_UnknowNodeType=1, NT_INode=100, NT_ICategory=101, NT_IInteger=102,
     NT_IEnumeration=103, NT_IEnumEntry=104, NT_IMaskedIntReg=105, NT_IRegister=106, NT_IIntReg=107, NT_IFloat=108,
     NT_IFloatReg=109, NT_ISwissKnife=110, NT_IIntSwissKnife=111, NT_IIntKey=112, NT_ITextDesc=113, NT_IPort=114,
     NT_IConfRom=115, NT_IAdvFeatureLock=116, NT_ISmartFeature=117, NT_IStringReg=118, NT_IBoolean=119,
     NT_ICommand=120, NT_IConverter=121, NT_IIntConverter=122, NT_IChunkPort=123, NT_INodeMap=124,
     NT_INodeMapDyn=125, NT_IDeviceInfo=126, NT_ISelector=127, NT_IPortConstruct=128 };
typedef int32_t EConfAccessMode;    enum { AM_NI=0, AM_NA=1, AM_WO=2, AM_RO=3, AM_RW=4, AM_Undefined=5 };
typedef int32_t EConfVisibility;    enum { VIS_Beginner=0, VIS_Expert=1, VIS_Guru=2, VIS_Invisible=3, VIS_Undefined=99 };
typedef int32_t EConfNameSpace;     enum { NS_Custom=0, NS_Standard=1, NS_Undefined=2 };
typedef int32_t EConfCachingMode;   enum { CM_NoCache=0, CM_WriteThrough=1, CM_WriteAround=2, CM_Undefined=3 };
typedef int32_t EDisplayNotation;   enum { DN_Automatic=0, DN_Fixed=1, DN_Scientific=2, DN_Undefined=3 };
typedef int32_t EConfRepresentation; enum { REP_Linear=0, REP_Logarithmic=1, REP_Boolean=2, REP_PureNumber=3,
                                            REP_HexNumber=4, REP_IPV4Address=5, REP_MACAddress=6, REP_Undefined=7 };
                                     /* only the uncalled J_Node_GetRepresentation takes it; C# parses the *name*
                                        from J_Node_GetPropertyByName("Representation") */
typedef int32_t ESaveSettingsFlag;  enum { SSF_Auto=0, SSF_StreamableOnly=1, SSF_ForceAll=2 };   /* uncalled */
typedef int32_t ELoadSettingsFlag;  enum { LSF_Auto=0, LSF_ValidateOnly=1, LSF_ForceWrite=2 };    /* uncalled */

/* ---- image ---- */
typedef uint64_t EPixelFormatType;         /* 8 bytes!  values: Elvimex_FactoryWrapper.cs lines 329-465 (see App. B) */
typedef uint64_t EInternalPixelFormatType; /* = public value | 0x80000000, lines 470-585; not passed to any function */
typedef uint32_t EImageStatus;      enum { IS_None=0, IS_Empty=1, IS_Acquisition=2, IS_Conversion=3 };
typedef uint32_t EPixelTypeColorInfo; /* Monochrome=0x01000000, RGB=0x02000000, Custom=0x80000000 (managed-only) */
typedef int32_t EColorInterpolationAlgorithm; enum { BAY_Standard=0, BAY_StandardMP=1, BAY_Extended=2, BAY_ExtendedMP=3,
                                                     BAY_Simple=4, BAY_SimpleMP=5, BAY_Fast=6, BAY_FastMP=7 };
typedef int32_t EColorConversionPixelFormat; enum { CCPF_None=0, CCPF_24BitSwapRB=1, CCPF_8BitY=2, CCPF_24BitUYV=3,
                                                    CCPF_24BitYCBCR=4, CCPF_48BitSwapRB=5, CCPF_16BitY=6, CCPF_SwapRB=7,
                                                    CCPF_Y=8, CCPF_3YH=9, CCPF_3YV=10, CCPF_PF_EXTRACT_ALPHA=11 };
typedef int32_t EFlipType;          enum { FLIP_Horizontally=0, FLIP_Vertically=1 };
typedef int32_t ERotateType;        enum { ROT_90Cw=0, ROT_90Ccw=1, ROT_180=2 };
typedef int32_t ESaveFileFormat;    enum { SFF_Tiff=1, SFF_Jpeg=2, SFF_Bmp=3, SFF_Elvimex=4, SFF_RAW=5 };
typedef int32_t EProcessFunctionType; enum { PF_RedCompensation=0, PF_RedCompensationMulti=1, PF_GreenCompensation=2,
                                             PF_GreenCompensationMulti=3, PF_LensDistortion=10, PF_LensDistortionMulti=11,
                                             PF_LensDistortionMapInit=12, PF_LensDistortionMapFree=13 };
typedef int32_t EInterpolationType; enum { INTERP_None=0, INTERP_BiLinear=1 };
typedef int32_t EParallelProcessingMode; enum { PPM_Default=-1, PPM_Disabled=0, PPM_Enabled=1 };  /* uncalled */

/* ---- view window ---- */
typedef int32_t EIVWWindowType;     enum { IVW_Overlapped=0, IVW_Child=1, IVW_ChildStretch=2, IVW_OverlappedStretch=3 };
typedef int32_t EIVWOptionType;     enum { IVWO_MouseZoom=0, IVWO_MouseCursor=1, IVWO_CallbackMask=2, IVWO_DoubleBuffering=3 };
typedef uint32_t EIVWCallbackType;  enum { J_IVW_CB_WINDOW_MOVE=0x1, J_IVW_CB_WINDOW_SIZE=0x2, J_IVW_CB_MOUSE_MOVE=0x4,
     J_IVW_CB_MOUSE_LBUTTON_DOWN=0x8, J_IVW_CB_MOUSE_LBUTTON_UP=0x10, J_IVW_CB_MOUSE_RBUTTON_DOWN=0x20,
     J_IVW_CB_MOUSE_RBUTTON_UP=0x40, J_IVW_CB_ZOOM_POS=0x80, J_IVW_CB_AREA_SELECT=0x100,
     J_IVW_CB_USER_DRAW_IMAGE=0x200, J_IVW_CB_USER_DRAW_VIEW_WINDOW=0x400 };

/* =================================== structs =================================== */
/* Offsets and sizes are Marshal.OffsetOf/SizeOf under Mono (LP64).
   "direct" = Mono passes a pointer to the managed struct itself, so never write beyond sizeof. */

typedef struct { int32_t X, Y; } POINT;                                  /*  8, direct */
typedef struct { int32_t cx, cy; } SIZE;                                 /*  8, direct */
typedef struct { int32_t Left, Top, Right, Bottom; } RECT;               /* 16, direct */

typedef struct {                      /* C# ImageInfo, Sequential (default pack): 80 bytes, direct */
    EPixelFormatType PixelFormat;     /*  0  uint64 (enum : ulong), NOT uint32 */
    uint32_t SizeX;                   /*  8 */
    uint32_t SizeY;                   /* 12 */
    uint32_t ImageSize;               /* 16  bytes */
    /* 4 bytes padding */             /* 20 */
    void*    ImageBuffer;             /* 24 */
    uint64_t TimeStamp;               /* 32 */
    uint32_t MissingPackets;          /* 40 */
    uint32_t AnnouncedBuffers;        /* 44 */
    uint32_t QueuedBuffers;           /* 48 */
    uint32_t OffsetX;                 /* 52 */
    uint32_t OffsetY;                 /* 56 */
    uint32_t AwaitDelivery;           /* 60 */
    uint64_t BlockID;                 /* 64 */
    uint32_t PaddingX;                /* 72 */
    EImageStatus ImageStatus;         /* 76  uint32 */
} ImageInfo;                          /* InternalImageInfo (not passed to natives) has the identical layout */

typedef union {                       /* C# BufferInfoStruct, Explicit, every field at offset 0: 8 bytes, direct */
    void*    Base;  size_t Size;  void* UserPointer;
    uint64_t TimeStamp;  uint64_t BufferNumber;
    int32_t  NewData;  int32_t IsQueued;   /* C# bool: C# reads byte 0 only */
    size_t   PayloadType;
    EPixelFormatType PixelFormat;          /* uint64 */
    size_t   Width, Height, XOffset, YOffset, XPadding, YPadding;   /* C# IntPtr */
    uint32_t MissingPackets;  uint32_t AwaitDelivery;
    uint64_t BlockId;  uint64_t ChunkLayoutId;
} BufferInfoStruct;

typedef union {                       /* C# StreamInfoStruct, Explicit: 8 bytes, direct */
    int32_t  IsGrabbing;                   /* C# bool (byte 0) */
    uint64_t NumOfFramesDelivered, NumOfFramesLostQueueUnderrun, NumOfBuffersAnnounced,
             NumOfFramesQueued, NumOfFramesAwaitingDelivery, NumOfFramesCorruptOnDelivery;
    int32_t  DefinesPayloadSize;           /* C# bool (byte 0) */
    uint32_t PayloadSize;                  /* C# reads only 32 bits */
    uint32_t NumberOfResendsRequested;
} StreamInfoStruct;

typedef union {                       /* C# StreamParameterStruct, Explicit: 4 bytes, direct */
    uint32_t CanResend, NumberOfBytesPerFrame, PassCorruptFrames, MaxFramesInNotCompletedList,
             RxTimeoutsBeforeListFlush, OutOfOrderPacketsBeforeResend, RxTimeout, NumberOfResendsRequested;
    int32_t  EnableWireSharkMode;          /* C# bool: only byte 0 is set by C# */
} StreamParameterStruct;

#pragma pack(push, 1)
typedef struct {                      /* GEV_EVENT_CMD view of C# DeviceEventData */
    uint16_t EventID;                 /*  0 */
    uint16_t StreamChannelIndex;      /*  2 */
    uint16_t BlockID;                 /*  4 */
    uint64_t Timestamp;               /*  6  deliberately unaligned */
    uint16_t EventDataLength;         /* 14 */
    uint8_t  EventData[540];          /* 16..555  ByValArray SizeConst=540 as first written; a fixed byte[540] once mended (pitfall P1) */
    uint8_t  _tailpad[4];             /* 556..559: Marshal.SizeOf = 560 (rounded to 8), the *Size C# passes */
} DeviceEventData_GevEventCmd;
#pragma pack(pop)
typedef union {                       /* C# DeviceEventData, Explicit: declared 560 bytes. On Mono the pointer is to a
                                         24-byte managed struct (16 header bytes + a managed byte[] reference at 16). */
    DeviceEventData_GevEventCmd GEV_EVENT_CMD;
    void*   NEW_BUFFER_BufferHandle;            /* offset 0 (NEW_BUFFER)  */
    int32_t CONNECTION_Status;                  /* offset 0 (CONNECTION), EDeviceConnectionType */
} DeviceEventData;

typedef struct { uint32_t NumEntriesInQueue; } EventInfoData;            /* 4, direct */

typedef struct {                      /* C# GenICamErrorInfo, Sequential: 1152 bytes, copy-marshalled */
    char Description[1024];           /* ByValArray 1024, NUL-terminated ASCII */
    char NodeName[128];               /* ByValArray 128,  NUL-terminated ASCII */
} GenICamErrorInfo;

#pragma pack(push, 1)
typedef struct {                      /* C# ActionCommandAck, Sequential Pack=1 Size=12 */
    uint16_t Status, Type, Length, ID;  /* 0,2,4,6 */
    uint32_t IPAddress;                 /* 8, raw bytes as received */
} ActionCommandAck;

typedef struct {                      /* C# ChunkInfoParameterStruct, Sequential Pack=1: 24 bytes */
    uint64_t ChunkID;                 /*  0 */
    uint64_t ChunkOffset;             /*  8 */
    size_t   ChunkLength;             /* 16  C# IntPtr */
} ChunkInfoParameterStruct;
#pragma pack(pop)

typedef union {                       /* C# IVWOptionValue, Explicit: 4 bytes, direct */
    int32_t  BooleanValue;            /* C# bool: only byte 0 is set */
    uint32_t UInt32Value;
} IVWOptionValue;

typedef struct { POINT Offset; double ZoomRatioX; double ZoomRatioY; } ZoomPos;          /* 24: 0, 8, 16 */
typedef struct { void* hDeviceContext; uint32_t Width; uint32_t Height; } UserDrawInfo;  /* 16: 0, 8, 12 */
typedef union {                       /* C# IVWCallbackValue, Explicit: 24 bytes */
    POINT PointValue; SIZE SizeValue; RECT RectValue; ZoomPos ZoomPosValue; UserDrawInfo UserDrawInfoValue;
} IVWCallbackValue;

typedef union {                       /* C# PixelValue, Explicit: **6 bytes** (largest member BGR48), direct */
    uint8_t  MONO8_Y;
    uint16_t MONO10_Y, MONO12_Y, MONO16_Y;            /* all at offset 0 */
    struct { uint8_t B, G, R; } DIB24, RGB24;         /* 0,1,2 */
    struct { uint8_t B, G, R, A; } ARGB32;            /* 0,1,2,3 */
    struct { uint16_t B, G, R; } BGR48;               /* 0,2,4  <- read by C# white balance */
} PixelValue;

typedef struct {                      /* C# LUTInfo: 40 bytes, direct */
    uint32_t LUTEntries;  /* 0 */  uint32_t PixelDepth;  /* 4 */  uint32_t Colors;  /* 8 */
    /* pad 4 */
    void* LutR;  /* 16 */  void* LutG;  /* 24 */  void* LutB;  /* 32 */
} LUTInfo;

typedef struct {                      /* C# HistogramInfo: 40 bytes (only uncalled functions use it) */
    uint32_t HistEntries, PixelDepth, Colors;  /* 0,4,8 */
    void* HistR; void* HistG; void* HistB;     /* 16,24,32 */
} HistogramInfo;

typedef struct {                      /* C# ColorCompensationROIStruct: 40 bytes */
    RECT RectOfROI;                   /*  0 */
    uint32_t BThreshold, GThreshold, RThreshold;   /* 16,20,24 */
    uint32_t BGain, GGain, RGain;                  /* 28,32,36 */
} ColorCompensationROIStruct;
typedef struct {                      /* C# Red/GreenCompensationStruct: 404 bytes (same layout for both) */
    uint32_t NumOfROI;                               /* 0 */
    ColorCompensationROIStruct ColorCompensationROI[10];   /* 4 (ByValArray 10) */
} RedCompensationStruct, GreenCompensationStruct;        /* pointed to by J_Image_Processing's void* Parameters */

typedef struct {                      /* C# UndistortStruct: 88 bytes */
    double OpticalCenterX, OpticalCenterY, FocalLengthX, FocalLengthY;   /*  0, 8,16,24 */
    double CoeffK1, CoeffK2, CoeffK3, CoeffP1, CoeffP2;                  /* 32,40,48,56,64 */
    EInterpolationType InterpolationType;                                /* 72 int32 */
    /* pad 4 */
    void*  InternalUndistortMap;                                         /* 80 native-owned */
} UndistortStruct;

/* ================================= callbacks ================================= */
/* C# delegate NodeChangeDelegate: bool (IntPtr NodeHandle); default marshalling, no [UnmanagedFunctionPointer]. */
typedef int32_t (*J_NODE_CALLBACK)(void* NodeHandle);            /* returns a 4-byte BOOL */
/* C# delegate ImageViewWindowCallBack: void (IntPtr WindowHandle, EIVWCallbackType Type, ref IVWCallbackValue v) */
typedef void (*J_IVW_CALLBACK)(void* WindowHandle, EIVWCallbackType Type, IVWCallbackValue* CallbackValue);

_Static_assert(sizeof(ImageInfo) == 80, "ImageInfo");
_Static_assert(sizeof(BufferInfoStruct) == 8 && sizeof(StreamInfoStruct) == 8 && sizeof(StreamParameterStruct) == 4, "unions");
_Static_assert(sizeof(DeviceEventData) == 560 && sizeof(GenICamErrorInfo) == 1152, "events");
_Static_assert(sizeof(ActionCommandAck) == 12 && sizeof(ChunkInfoParameterStruct) == 24, "packed");
_Static_assert(sizeof(PixelValue) == 6 && sizeof(IVWCallbackValue) == 24 && sizeof(LUTInfo) == 40, "misc");
_Static_assert(sizeof(RedCompensationStruct) == 404 && sizeof(UndistortStruct) == 88, "processing");
#endif
