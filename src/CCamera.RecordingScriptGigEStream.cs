/*
 * Holds part of the camera class: read-only state and lookup for asynchronous image recording, the
 * dispose pattern, device-layer and camera settings shown in a property grid, XML-serializable
 * script classes, and the StreamWork thread that drives acquisition. Recorded images, their
 * counters and their pinned GCHandles all change under _RecordedImagesLock, so readers never see a
 * half-cleared set. StreamThread first creates a new-buffer condition, registers it on the data
 * stream and starts acquisition, stopping at the first failure. Then, until EnableThread is
 * cleared, it waits for buffers, fills an ImageInfo from buffer and stream queries, passes it to
 * camera.HandleImage and re-queues the buffer. On exit it detaches chunk data, flushes the queue,
 * closes its event objects and signals camera.StreamEvent.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using System.Xml.Serialization;

namespace VeldaRio
{
    /// <summary>
    /// Camera object provides easy to use .NET interface to GigE cameras.
    /// </summary>
    public partial class CCamera : IDisposable, ITaggedObject
    {
        #region Asynchronous Image Recording

        /// <summary>
        /// Read-only: with no setter, the skip count can't be edited from the property grid that
        /// these Category and DisplayName attributes feed.
        /// </summary>
        [Description("Number of frames to be skipped during the Asynchronous Image Recording")]
        [Category("Asynchronous Image Recording")]
        [DisplayName("Skip Count")]
        public int AsyncImageRecordingSkipCount
        {
            get { return _ImagesSkipCount; }
        }
        
        [Description("Number of Images to be recorded using the StartAsyncImageRecording() method")]
        [Category("Asynchronous Image Recording")]
        [DisplayName("Recording Count")]
        public int AsyncImageRecordingCount
        {
            get { return _ImagesToBeRecordedCount; }
        }

        
        /// <summary>
        /// This count is one of the two upper bounds checked by GetAsyncRecordedImage, and
        /// FreeAsyncRecordedImages resets it to 0.
        /// </summary>
        [Description("Total number of images already recorded using the StartAsyncImageRecording() method")]
        [Category("Asynchronous Image Recording")]
        [DisplayName("Total Recorded Count")]
        public int TotalAsyncImagesRecordedCount
        {
            get { return _TotalRecordedImageCount; }
        }

        /// <summary>
        /// FreeAsyncRecordedImages clears this flag while holding _RecordedImagesLock.
        /// </summary>
        [Description("Flag that is true if the Asynchronous Image Recording is running?")]
        [Category("Asynchronous Image Recording")]
        [DisplayName("Is Recording Running?")]
        public bool IsAsyncImageRecordingRunning
        {
            get { return _ImageRecordingRunning; }
        }

        /// <summary>
        /// Despite the Get prefix, this is a read-only property, not a method.
        /// </summary>
        [Description("Asynchronous Image Recording Mode")]
        [Category("Asynchronous Image Recording")]
        [DisplayName("Recording Mode")]
        public AsyncImageRecordingMode GetAsyncImageRecordingMode
        {
            get { return _AsyncImageRecordingMode; }
        }

        /// <summary>
        /// MethodImplOptions.Synchronized on these instance accessors locks the camera instance, so
        /// concurrent subscribe and unsubscribe calls can't lose a handler from the combined
        /// delegate.
        /// </summary>
        public event AsyncImageRecordingDoneHandler AsyncImageRecordingDoneEvent
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { myAsyncImageRecordingDoneDelegate += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { myAsyncImageRecordingDoneDelegate -= value; }
        }

        /// <summary>
        /// Copies one recorded entry into pImageInfo and returns Success, or returns
        /// InvalidParameter and leaves pImageInfo as it was. The read happens under
        /// _RecordedImagesLock, so it can't interleave with FreeAsyncRecordedImages.
        /// </summary>
        public Elvimex_FactoryWrapper.EFactoryError GetAsyncRecordedImage(int index, ref Elvimex_FactoryWrapper.ImageInfo pImageInfo)
        {
            Elvimex_FactoryWrapper.EFactoryError error = Elvimex_FactoryWrapper.EFactoryError.Success;

            lock (_RecordedImagesLock)
            {
                // The index must be below both the recorded counter and the list length. For
                // example, with a counter of 5 and 3 list entries, index 3 is rejected; after
                // FreeAsyncRecordedImages both are 0, so every index is rejected.
                if (index >= 0 && index < _TotalRecordedImageCount && index < _RecordedImageList.Count)
                {
                    pImageInfo = _RecordedImageList[index];
                    error = Elvimex_FactoryWrapper.EFactoryError.Success;
                }
                else
                {
                    error = Elvimex_FactoryWrapper.EFactoryError.InvalidParameter;
                }
            }
            return error;
        }
        
        public List<Elvimex_FactoryWrapper.ImageInfo> GetAsyncRecordedImages()
        {
            // Returns a copy taken under _RecordedImagesLock, so later changes and clears don't
            // reach the caller's list.
            lock (_RecordedImagesLock)
                return new List<Elvimex_FactoryWrapper.ImageInfo>(_RecordedImageList);
        }
        
        /// <summary>
        /// Stops recording and releases everything recorded so far, all under _RecordedImagesLock.
        /// The flag and both counters are reset before the handles are freed and the lists cleared,
        /// so no reader holding the lock sees a nonzero count over an emptied list.
        /// </summary>
        public void FreeAsyncRecordedImages()
        {
            lock (_RecordedImagesLock)
            {
                _ImageRecordingRunning = false;
                _ImagesToBeRecordedCount = 0;
                _TotalRecordedImageCount = 0;
                                
                // Each GCHandle is freed exactly once in this loop, which lets the garbage
                // collector move or reclaim the objects the handles were keeping.
                foreach (GCHandle gchandle in _RecordedImageListGCHandles)
                {
                    gchandle.Free();
                }
                
                // The handle list is cleared right after the loop. GCHandle.Free throws
                // InvalidOperationException on a handle that was already freed, and without this
                // clear a second call would walk the same handles again.
                _RecordedImageListGCHandles.Clear ();
                _RecordedImageList.Clear();
                // Forces a collection while the lock is still held, so objects that were just
                // unpinned can be reclaimed now rather than at the next natural collection.
                GC.Collect();
            }
        }

        #endregion

        #region Dispose

        // Public implementation of Dispose pattern callable by consumers.
        public void Dispose()
        {
            // Dispose(true) runs the managed cleanup, and SuppressFinalize then stops any
            // finalizer from running this teardown a second time.
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        
        // Protected implementation of Dispose pattern.
        private void Dispose(bool disposing)
        {
            // The disposed flag turns repeat calls into no-ops, so Close runs at most once through
            // this path.
            if (!disposed)
            {
                // Close is reached only when disposing is true, which is the value the public
                // Dispose passes.
                if (disposing)
                {
                    // Free any other managed objects here.
                    Close();
                }

                disposed = true;
            }
        }
        
        #endregion

        #region GigE_VisionAPI Members

        /// <summary>
        /// Hidden from the property grid by Browsable(false). The setter stores the value with no
        /// checks.
        /// </summary>
        [Category("Device Layer")]
        [Description("Name of the device")]
        [DisplayName("Name")]
        [Browsable(false)]
        public string Name
        {
            get {return m_Name;}
            set {m_Name = value;}
        }

        /// <summary>
        /// Raw interface-layer handle, read and written with no validation. It is hidden from the
        /// grid like the other handles here.
        /// </summary>
        [Category("Device Layer")]
        [Description("Handle to underlying interface layer")]
        [DisplayName("TLHandle")]
        [Browsable(false)]
        public IntPtr TLHandle
        {
            get {return m_hTL;}
            set {m_hTL = value;}
        }

        [Category("Device Layer")]
        [Description("Handle to underlying interface layer")]
        [DisplayName("IFHandle")]
        [Browsable(false)]
        public IntPtr IFHandle
        {
            get {return m_hIF;}
            set {m_hIF = value;}
        }


        /// <summary>
        /// Alias for CameraHandle: reading or writing ItemHandle reads or writes CameraHandle
        /// directly, so the two can never differ.
        /// </summary>
        [Category("Device Layer")]
        [Description("Handle to underlying device layer - same as CameraHandle")]
        [DisplayName("ItemHandle")]
        [Browsable(false)]
        public IntPtr ItemHandle
        {
            get {return CameraHandle;}
            set {CameraHandle = value;}
        }

        [Category("Device Layer")]
        [Description("Handle to underlying local device layer")]
        [DisplayName("LocalDevice")]
        [Browsable(false)]
        public IntPtr LocalDevice
        {
            get {return m_hLocalDevice;}
            set {m_hLocalDevice = value;}
        }

        /// <summary>
        /// Read-only view of m_bIsGeneric. Nothing here can change it.
        /// </summary>
        [Category("Camera")]
        [Description("Show if camera is ELVIMEX or generic GenTL device")]
        [DisplayName("IsGeneric")]
        public bool IsGeneric
        {
            get {return m_bIsGeneric;}
        }

        [Category("Camera")]
        [Description("Show if camera is a Big Endian device.")]
        [DisplayName("IsBigEndian")]
        public bool IsBigEndian
        {
            get { return m_IsBigEndian; }
        }

        [Category("Camera")]
        [Description("Enable or disable multi-casting")]
        [DisplayName("Enable Multicasting")]
        public bool EnableMulticasting
        {
            get {return m_EnableMulticasting;}
            set {m_EnableMulticasting = value;}
        }


        /// <summary>
        /// Stored as a uint. The IPAddressTypeConverter converts between this number and the text
        /// the property grid shows and accepts.
        /// </summary>
        [Category("Camera")]
        [Description("Multi-cast IP address (GigE Vision cameras only)")]
        [DisplayName("Multicast IP address")]
        [TypeConverter(typeof(UIEditors.IPAddressTypeConverter))]
        public uint MulticastIPAddress
        {
            get {return m_MulticastAddress;}
            set {m_MulticastAddress = value;}
        }


        /// <summary>
        /// DefaultValueAttribute only tells the property grid which value counts as default, for
        /// reset and for bold display. It does not set m_AcquisitionBufferCount to 5.
        /// </summary>
        [Category("Camera")]
        [Description("Acquisition BufferCount")]
        [DisplayName("Acquisition BufferCount")]
        [DefaultValue(typeof (uint), "5")]
        public uint AcquisitionBufferCount
        {
            get {return m_AcquisitionBufferCount;}
            set {m_AcquisitionBufferCount = value;}
        }

        /// <summary>
        /// If UserName differs from String.Empty, the result is ModelName plus a hyphen plus
        /// UserName; for example, model "A100" with user name "left" gives "A100-left". A null
        /// UserName also counts as different from String.Empty, so it takes that branch and gives
        /// "A100-".
        /// </summary>
        [Category("Camera")]
        [Description("Read-only property that returns \"ModelName\" + \"UserName\" for all cameras.")]
        [DisplayName("DisplayName")]
        public string DisplayName
        {
            get 
            {
                if (String.Empty != UserName)
                {
                    return ModelName + "-" + UserName;
                }
                else
                {
                    return ModelName;
                }
            }
        }
        
        /// <summary>
        /// As with the other DefaultValue attributes here, the "1" affects only how the property
        /// grid shows and resets the value, not the field's starting value.
        /// </summary>
        [Category("Camera")]
        [Description("Manifest Entry Selector")]
        [DisplayName("Manifest Entry Selector")]
        [DefaultValue(typeof(uint), "1")]
        public uint ManifestEntrySelector
        {
            get { return m_ManifestEntrySelector; }
            set { m_ManifestEntrySelector = value; }
        }

        
        /// <summary>
        /// Plain flag with a grid default of true; the property itself does no syncing.
        /// </summary>
        [Category("Camera")]
        [Description("Sync remote and local devices for width and height.")]
        [DisplayName("Sync Remote And Local Devices")]
        [DefaultValue(true)]
        public bool SyncRemoteAndLocalDevices
        {
            get { return m_SyncRemoteAndLocalDevices; }
            set { m_SyncRemoteAndLocalDevices = value; }
        }

        
        /// <summary>
        /// Plain flag; the property only stores it, and the payload-size choice it describes
        /// happens wherever m_StreamDefinesPayloadSize is read.
        /// </summary>
        [Category("Camera")]
        [Description("Flag that indicating that this datastream defines a payload size independent from the remote device. If false the size of the expected payload size is to be retrieved from the remote device. If true the expected payload size is to be inquired from the Data Stream module.")]
        [DisplayName("Stream Defines PayloadSize")]
        [DefaultValue(true)]
        public bool StreamDefinesPayloadSize
        {
            get { return m_StreamDefinesPayloadSize; }
            set { m_StreamDefinesPayloadSize = value; }
        }


        /// <summary>
        /// Plain flag with a grid default of true. The property only stores it.
        /// </summary>
        [Category("Camera")]
        [Description("Enable or disable display during image acquisition. Use when display prevents accurate measurement of frame rate.")]
        [DisplayName("Enable Display During Acquisition")]
        [DefaultValue(true)]
        public bool EnableDisplayDuringAcquisition
        {
            get { return m_bEnableDisplayDuringAcquisition; }
            set { m_bEnableDisplayDuringAcquisition = value; }
        }

        /// <summary>
        /// The enum is stored as given; the property does no range check.
        /// </summary>
        [Category("Camera")]
        [Description("Allows the user to explicitly enable or disable parallel processing for the J_Image_FromRawToImageEx and J_Image_FromRawtoDIBEx functions.")]
        [DisplayName("Parallel Processing Mode")]
        [DefaultValue(Elvimex_FactoryWrapper.EParallelProcessingMode.Default)]
        public Elvimex_FactoryWrapper.EParallelProcessingMode ParallelProcessingMode
        {
            get { return m_ParallelProcessingMode; }
            set { m_ParallelProcessingMode = value; }
        }

        [Category("Camera")]
        [Description("EnableMultiSpectralDisplay.")]
        [DisplayName("Enable Multi-Spectral Display.")]
        [DefaultValue(true)]
        public bool EnableMultiSpectralDisplay
        {
            get { return m_bEnableMultiSpectralDisplay; }
            set { m_bEnableMultiSpectralDisplay = value; }
        }

        /// <summary>
        /// Plain flag shown under the GigE Image Acquisition category. It has no DefaultValue, so
        /// the grid always treats the current value as non-default.
        /// </summary>
        [Category("GigE Image Acquisition")]
        [DisplayName("Enable WireShark Mode?")]
        [Description("Enable WireShark Mode")]
        public bool EnableWireSharkMode
        {
            get { return _EnableWireSharkMode; }
            set { _EnableWireSharkMode = value; }
        }

        #endregion


        #region Script Classes

        /// <summary>
        /// Ordered list of name/value commands that can be built in code and saved to or loaded
        /// from XML. XmlSerializer needs the public read/write CommandList and the implicit
        /// parameterless constructor to rebuild it.
        /// </summary>
        public class Script
        {
            private List<Command> _CommandList = new List<Command>();

            public List<Command> CommandList
            {
                set { _CommandList = value; }
                get { return _CommandList; }
            }

            public void Clear()
            {
                _CommandList.Clear();
            }
            /// <summary>
            /// Adds a "#Sleep" command whose value is the delay in milliseconds as text; for
            /// example, 500 becomes "500".
            /// </summary>
            public void AppendDelay ( int DelayMs )
            {
                _CommandList.Add(new Command("#Sleep", DelayMs.ToString() ));
            }

            /// <summary>
            /// Packs both arguments into one comma-separated value; for example, (true, 5) becomes
            /// "True,5", since bool.ToString gives "True" or "False".
            /// </summary>
            public void AppendStartImageAcquisition ( bool ShowWindow, uint BufferCount)
            {
                _CommandList.Add(new Command("#StartImageAcquisition", ShowWindow.ToString() + "," + BufferCount.ToString() ));
            }
            public void AppendStopImageAcquisition()
            {
                // A command with an empty value, so loading it back gives "" rather than null.
                _CommandList.Add(new Command("#StopImageAcquisition", "" ));
            }

            /// <summary>
            /// Returns null when the file is missing or can't be read or parsed.
            /// </summary>
            public static Script LoadScript( string Filename )
            {
                FileStream fs = null;
                Script scriptRead = new Script();
                // The serializer is built before the try block, so an exception from constructing
                // it reaches the caller instead of turning into a null result.
                XmlSerializer xmlSerializer = new XmlSerializer(typeof(Script));

                try
                {
                    fs = new FileStream(Filename, FileMode.Open);
                    scriptRead = (Script )xmlSerializer.Deserialize(fs);
                    // Closing here and again in finally does no harm, because closing an
                    // already-closed FileStream is a no-op.
                    fs.Close();
                }
                catch (Exception)
                {
                    // Every exception, whether from a missing file, a sharing violation or
                    // malformed XML, ends up as a null return, so callers can't tell the causes
                    // apart.
                    scriptRead = null;
                }
                finally
                {
                    if (fs != null)
                    {
                        fs.Close();
                    }
                }

                return scriptRead;
            }

            /// <summary>
            /// Writes the script as XML, creating the file or overwriting an existing one, since
            /// StreamWriter(path) truncates. There is no try block, so exceptions from opening the
            /// file or serializing reach the caller.
            /// </summary>
            public static void SaveScript(string Filename, Script script)
            {
                XmlSerializer xmlSerializer = new XmlSerializer(typeof(Script));
                StreamWriter myWriter = new StreamWriter(Filename);
                xmlSerializer.Serialize(myWriter, script);
                myWriter.Close();
            }
        }

        /// <summary>
        /// One script step: a feature name and its value, both held as text. The empty constructor
        /// lets XmlSerializer create instances while reading.
        /// </summary>
        public class Command
        {
            private string _FeatureName;
            private string _FeatureValue;

            public string FeatureName
            {
                set { _FeatureName = value; }
                get { return _FeatureName; }
            }
            public string FeatureValue
            {
                set { _FeatureValue = value; }
                get { return _FeatureValue; }
            }

            public Command()
            {
            }

            /// <summary>
            /// The value is turned into text with ToString, so any object can be passed, but a null
            /// value throws NullReferenceException.
            /// </summary>
            public Command(string feature, object value)
            {
                FeatureName = feature;
                FeatureValue = value.ToString();
            }
        }
        #endregion


        /// <summary>
        /// StreamWork is a helper class (collection of data) that hold information about the stream
        /// including the EnableThread flag that is turned on/off using EnableAcquisitionThread.
        /// </summary>
        private partial class StreamWork
        {
            private const ulong moduloValue = 2048UL;

            /// <summary>
            /// The owning camera; the thread reads its handles and logger through this and calls
            /// HandleImage and StopAcquisition on it.
            /// </summary>
            public CCamera camera;   // handle to Camera Object 
            /// <summary>
            /// A value of 0 or UInt32.MaxValue means no limit. Any other value caps how many frames
            /// are counted and passed on.
            /// </summary>
            public uint AcquisitionCount;
            /// <summary>
            /// Only incremented when AcquisitionCount sets a limit. It is never reset inside
            /// StreamThread.
            /// </summary>
            public uint iFrameCounter;

            /// <summary>
            /// Set to true only once J_DataStream_StartAcquisition has succeeded. StreamThread
            /// never sets it back to false.
            /// </summary>
            public bool AcquisitionStarted;

            /// <summary>
            /// Thread body for one acquisition run. EnableThread serves both as the stop request
            /// and as the success flag for setup: each setup step runs only if the steps before it
            /// left EnableThread true, and teardown after the loop runs in every case.
            /// </summary>
            public void StreamThread()
            {
                uint sizeT;
                Elvimex_FactoryWrapper.EFactoryError ecode, ecodeBuffInfo;
                ulong iLayoutID_Saved = 0;
                uint iPartCount_Saved = 0;
                // Tags every log4net entry written from this thread with the camera's model name
                // and MAC address.
                log4net.ThreadContext.Properties["CameraName"] = string.Format("{0},{1}", camera.ModelName, camera.MACAddress);

                Elvimex_FactoryWrapper.ChunkInfoParameterStruct[] chunkInfo;
                Elvimex_FactoryWrapper.ImageInfo imageInfo = new Elvimex_FactoryWrapper.ImageInfo();
                Elvimex_FactoryWrapper.BufferInfoStruct bufInfo = new Elvimex_FactoryWrapper.BufferInfoStruct();
                Elvimex_FactoryWrapper.ECondWaitResult condResult = Elvimex_FactoryWrapper.ECondWaitResult.WaitError;
                Elvimex_FactoryWrapper.DeviceEventData deviceEventData = new Elvimex_FactoryWrapper.DeviceEventData();
                Elvimex_FactoryWrapper.StreamInfoStruct streamInfo = new Elvimex_FactoryWrapper.StreamInfoStruct();

                // The condition is created only if there isn't one already. If creation fails,
                // EnableThread is cleared, so registration, start and the loop are all skipped,
                // but teardown still runs.
                if (NewImageCondition == IntPtr.Zero)
                {
                    ecode = Elvimex_FactoryWrapper.J_Event_CreateCondition(ref NewImageCondition);
                    if (ecode != Elvimex_FactoryWrapper.EFactoryError.Success)
                    {
                        camera.log.Error(string.Format("Error: J_Event_CreateCondition returned {0}", ecode.ToString()));
                        EnableThread = false;
                    }
                }
                
                // hEvent stays IntPtr.Zero if registration is skipped or fails, and it is still
                // passed to J_Event_Close during teardown.
                IntPtr hEvent = IntPtr.Zero;
                if (EnableThread)
                {
                    ecode = Elvimex_FactoryWrapper.J_DataStream_RegisterEvent(
                        DataStreamHandle,
                        Elvimex_FactoryWrapper.EDeviceEventType.NEW_BUFFER,
                        NewImageCondition, ref hEvent);
                    if (ecode != Elvimex_FactoryWrapper.EFactoryError.Success)
                    {
                        camera.log.Error(string.Format("Error: J_DataStream_RegisterEvent returned {0}", ecode.ToString()));
                        EnableThread = false;
                    }
                }

                if (EnableThread)
                {
                    ecode = Elvimex_FactoryWrapper.J_DataStream_StartAcquisition(
                        DataStreamHandle,
                        camera._AcquisitionStartFlag,
                        UInt64.MaxValue);
                    if (ecode != Elvimex_FactoryWrapper.EFactoryError.Success)
                    {
                        camera.log.Error(string.Format("Error: J_DataStream_StartAcquisition returned {0}", ecode.ToString()));
                        EnableThread = false;
                    }
                    else
                    {
                        AcquisitionStarted = true;
                    }
                }

                ulong iPixelType = 0;
                ulong iElvimexPixelType = 0;

                // From here on, each per-frame log call is made only when
                // ErrorCounter.CheckCount() returns true. The counter starts fresh for each run
                // and is advanced once per loop pass.
                ErrorCounter.ResetCounter();
                // The camera's busy-skip count is zeroed at the start of each run.
                camera._BusySkipCount = 0;
                while (EnableThread)
                {
                    // Each wait lasts at most 1000 ms, so even with no frames arriving the loop
                    // checks EnableThread again about once a second.
                    ecode = Elvimex_FactoryWrapper.J_Event_WaitForCondition(NewImageCondition, 1000, ref condResult);
                    if (ecode == Elvimex_FactoryWrapper.EFactoryError.Success)
                    {
                        if (condResult == Elvimex_FactoryWrapper.ECondWaitResult.WaitSignal)
                        {
                            // Frame limiting: with AcquisitionCount 3, the third signal brings
                            // iFrameCounter to 3 and calls StopAcquisition. The frame is still
                            // processed below, because the limit check there uses <= and 3 <= 3.
                            if (0 != AcquisitionCount && UInt32.MaxValue != AcquisitionCount)
                            {
                                iFrameCounter++;
                                if (iFrameCounter >= AcquisitionCount)
                                {
                                    camera.StopAcquisition();
                                }
                            }
                            // sizeT is set to the size of the expected result before every query,
                            // because each call takes it by reference as the buffer size.
                            sizeT = (uint)Marshal.SizeOf(typeof(Elvimex_FactoryWrapper.DeviceEventData));
                            ecode = Elvimex_FactoryWrapper.J_Event_GetData(hEvent, out deviceEventData, ref sizeT);

                            if (ecode == Elvimex_FactoryWrapper.EFactoryError.Success)
                            {
                                // The status stays Empty until every field has been gathered, and
                                // it switches to Acquisition only just before hand-off.
                                imageInfo.ImageStatus = Elvimex_FactoryWrapper.EImageStatus.Empty;

                                sizeT = (uint)Marshal.SizeOf(bufInfo.Base);
                                ecodeBuffInfo = Elvimex_FactoryWrapper.J_DataStream_GetBufferInfo(DataStreamHandle, deviceEventData.NEW_BUFFER_BufferHandle, 
                                    Elvimex_FactoryWrapper.EBufferInfoCmd.BASE, ref bufInfo, ref sizeT);
                                imageInfo.ImageBuffer = bufInfo.Base;
                                // A null buffer or a failed query is only logged. The frame still
                                // goes through the remaining steps, is still handed off and is
                                // still re-queued.
                                if (IntPtr.Zero == imageInfo.ImageBuffer || ecodeBuffInfo != Elvimex_FactoryWrapper.EFactoryError.Success)
                                {
                                    if (ErrorCounter.CheckCount())
                                    camera.log.Error("Invalid Image buffer.");
                                }
                                // Obtain info - If fails, we'll mark it as such:

                                sizeT = (uint)Marshal.SizeOf(bufInfo.TimeStamp);
                                ecodeBuffInfo = Elvimex_FactoryWrapper.J_DataStream_GetBufferInfo(DataStreamHandle, deviceEventData.NEW_BUFFER_BufferHandle, 
                                    Elvimex_FactoryWrapper.EBufferInfoCmd.TIMESTAMP, ref bufInfo, ref sizeT);
                                imageInfo.TimeStamp = bufInfo.TimeStamp;
                                if (ecodeBuffInfo != Elvimex_FactoryWrapper.EFactoryError.Success)
                                    if (ErrorCounter.CheckCount())
                                    camera.log.Error("Invalid TimeStamp.");

                                sizeT = (uint)Marshal.SizeOf(bufInfo.MissingPackets);
                                ecodeBuffInfo = Elvimex_FactoryWrapper.J_DataStream_GetBufferInfo(DataStreamHandle, deviceEventData.NEW_BUFFER_BufferHandle, 
                                    Elvimex_FactoryWrapper.EBufferInfoCmd.NUM_PACKETS_MISSING, ref bufInfo, ref sizeT);
                                imageInfo.MissingPackets = bufInfo.MissingPackets;
                                if (ecodeBuffInfo != Elvimex_FactoryWrapper.EFactoryError.Success)
                                    if (ErrorCounter.CheckCount())
                                    camera.log.Error("Invalid MissingPackets.");

                                // use GVSP Pixel type to determine pixel format type:


                                sizeT = sizeof(UInt64);
                                // PixelFormat is cleared before the query, and Mono8 is used if
                                // the query fails, so a stale format from an earlier frame is
                                // never translated.
                                bufInfo.PixelFormat = 0;
                                ecodeBuffInfo = Elvimex_FactoryWrapper.J_DataStream_GetBufferInfo(DataStreamHandle, deviceEventData.NEW_BUFFER_BufferHandle, Elvimex_FactoryWrapper.EBufferInfoCmd.PIXELFORMAT, ref bufInfo, ref sizeT);
                                if (ecodeBuffInfo != Elvimex_FactoryWrapper.EFactoryError.Success)
                                {
                                    bufInfo.PixelFormat = Elvimex_FactoryWrapper.EPixelFormatType.GVSP_PIX_MONO8;
                                }
                                iPixelType = Convert.ToUInt64(bufInfo.PixelFormat);
                                iElvimexPixelType = 0;
                                // J_Image_Get_PixelFormat maps the stream's pixel type to the type
                                // stored in ImageInfo. If that mapping fails, the frame is marked
                                // Mono8 and a warning is logged.
                                if (Elvimex_FactoryWrapper.EFactoryError.Success == Elvimex_FactoryWrapper.J_Image_Get_PixelFormat(camera.CameraHandle, iPixelType, ref iElvimexPixelType))
                                {
                                    imageInfo.PixelFormat = (Elvimex_FactoryWrapper.EPixelFormatType)iElvimexPixelType;
                                }
                                else
                                {
                                    imageInfo.PixelFormat = Elvimex_FactoryWrapper.EPixelFormatType.GVSP_PIX_MONO8;
                                    if (ErrorCounter.CheckCount())
                                    camera.log.Warn(string.Format("Invalid PixelFormat Translation for {0}: setting to Mono8.",Elvimex_FactoryWrapper.EInternalPixelFormatType.PF_MONO8));
                                }

                                sizeT = (uint)Marshal.SizeOf(bufInfo.Width);
                                ecodeBuffInfo = Elvimex_FactoryWrapper.J_DataStream_GetBufferInfo(DataStreamHandle, deviceEventData.NEW_BUFFER_BufferHandle, 
                                    Elvimex_FactoryWrapper.EBufferInfoCmd.WIDTH, ref bufInfo, ref sizeT);
                                // The double cast keeps only 32 bits. The result codes of the
                                // width and height queries are not checked, so a width or height
                                // of 0 reaches the size fallback and chunk checks below.
                                imageInfo.SizeX = (uint)(int)bufInfo.Width;
                            
                                sizeT = (uint)Marshal.SizeOf(bufInfo.Height);
                                ecodeBuffInfo = Elvimex_FactoryWrapper.J_DataStream_GetBufferInfo(DataStreamHandle, deviceEventData.NEW_BUFFER_BufferHandle,
                                    Elvimex_FactoryWrapper.EBufferInfoCmd.HEIGHT, ref bufInfo, ref sizeT);
                                imageInfo.SizeY = (uint)(int)bufInfo.Height;
                            
                                sizeT = (uint)Marshal.SizeOf(bufInfo.Size);
                                ecodeBuffInfo = Elvimex_FactoryWrapper.J_DataStream_GetBufferInfo(DataStreamHandle, deviceEventData.NEW_BUFFER_BufferHandle, 
                                    Elvimex_FactoryWrapper.EBufferInfoCmd.SIZE, ref bufInfo, ref sizeT);
                                imageInfo.ImageSize = (uint)(int)bufInfo.Size;

                                // Only the result of the SIZE query is checked. If it reports 0 or
                                // fails, the size becomes width times height; for example, 640 by
                                // 480 gives 307200.
                                if (0 == imageInfo.ImageSize || ecodeBuffInfo != Elvimex_FactoryWrapper.EFactoryError.Success)
                                {
                                    imageInfo.ImageSize = imageInfo.SizeX*imageInfo.SizeY;
                                    if (ErrorCounter.CheckCount())
                                    camera.log.Warn(string.Format("Invalid Image size - setting size to {0}.", imageInfo.ImageSize));
                                }

                                imageInfo.AnnouncedBuffers = (uint)camera.m_iValidBuffers;

                                // The size passed for the queued-frame count is one pointer width,
                                // so it is 4 or 8 bytes depending on the process.
                                sizeT = (uint)IntPtr.Size;
                                ecodeBuffInfo = Elvimex_FactoryWrapper.J_DataStream_GetStreamInfo(DataStreamHandle, Elvimex_FactoryWrapper.EStreamInfoCmd.NUMBER_OF_FRAMES_QUEUED,
                                    ref streamInfo, ref sizeT);
                                // The queued count is assigned first and then replaced with 0 if
                                // the query failed.
                                imageInfo.QueuedBuffers = (uint)streamInfo.NumOfFramesQueued;
                                if (ecodeBuffInfo != Elvimex_FactoryWrapper.EFactoryError.Success)
                                {
                                    if (ErrorCounter.CheckCount())
                                    camera.log.Warn(string.Format("Invalid QueuedBuffers - setting size to {0}.", 0));
                                    imageInfo.QueuedBuffers = 0;
                                }

                                // Get the image X offset
                                sizeT = (uint)Marshal.SizeOf(bufInfo.XOffset);
                                ecodeBuffInfo = Elvimex_FactoryWrapper.J_DataStream_GetBufferInfo(DataStreamHandle, deviceEventData.NEW_BUFFER_BufferHandle, 
                                    Elvimex_FactoryWrapper.EBufferInfoCmd.XOFFSET, ref bufInfo, ref sizeT);
                                imageInfo.OffsetX = (uint)(int)bufInfo.XOffset;

                                if (ecodeBuffInfo != Elvimex_FactoryWrapper.EFactoryError.Success)
                                {
                                    if (ErrorCounter.CheckCount())
                                    camera.log.Warn(string.Format("Invalid Image X-offset - setting value to 0."));
                                    imageInfo.OffsetX = 0;
                                }

                                // Get the image Y offset
                                sizeT = (uint)Marshal.SizeOf(bufInfo.YOffset);
                                ecodeBuffInfo = Elvimex_FactoryWrapper.J_DataStream_GetBufferInfo(DataStreamHandle, deviceEventData.NEW_BUFFER_BufferHandle, 
                                    Elvimex_FactoryWrapper.EBufferInfoCmd.YOFFSET, ref bufInfo, ref sizeT);
                                imageInfo.OffsetY = (uint)(int)bufInfo.YOffset;
                                if (ecodeBuffInfo != Elvimex_FactoryWrapper.EFactoryError.Success)
                                {
                                    if (ErrorCounter.CheckCount())
                                    camera.log.Warn(string.Format("Invalid Image Y-offset - setting value to 0."));
                                    imageInfo.OffsetY = 0;
                                }

                                // Get the image X padding
                                sizeT = (uint)Marshal.SizeOf(bufInfo.XPadding);
                                ecodeBuffInfo = Elvimex_FactoryWrapper.J_DataStream_GetBufferInfo(DataStreamHandle, deviceEventData.NEW_BUFFER_BufferHandle, 
                                    Elvimex_FactoryWrapper.EBufferInfoCmd.XPADDING, ref bufInfo, ref sizeT);
                                imageInfo.PaddingX = (uint)(int)bufInfo.XPadding;
                                if (ecodeBuffInfo != Elvimex_FactoryWrapper.EFactoryError.Success)
                                {
                                    if (ErrorCounter.CheckCount())
                                    camera.log.Warn(string.Format("Invalid Image X-padding - setting value to 0."));
                                    imageInfo.PaddingX = 0;
                                }

                                // Get the BlockID
                                sizeT = (uint)Marshal.SizeOf(bufInfo.BlockId);
                                ecodeBuffInfo = Elvimex_FactoryWrapper.J_DataStream_GetBufferInfo(DataStreamHandle, deviceEventData.NEW_BUFFER_BufferHandle, 
                                    Elvimex_FactoryWrapper.EBufferInfoCmd.FRAMEID, ref bufInfo, ref sizeT);
                                // BlockID comes from the FRAMEID query, and its result code isn't
                                // checked.
                                imageInfo.BlockID = (uint)bufInfo.BlockId;
                                imageInfo.AwaitDelivery = Convert.ToUInt32(camera.NumFramesAwaitingDelivery);
                                imageInfo.ImageStatus = Elvimex_FactoryWrapper.EImageStatus.Acquisition;
                                // Copies the camera's current resend count into its backing field
                                // once per frame.
                                camera._NumberOfResendsRequested = camera.NumberOfResendsRequested;

                                ulong iLayoutID = 0;

                                sizeT = (uint)Marshal.SizeOf(iLayoutID);
                                ecodeBuffInfo = Elvimex_FactoryWrapper.J_DataStream_GetBufferInfo(DataStreamHandle, deviceEventData.NEW_BUFFER_BufferHandle,
                                Elvimex_FactoryWrapper.EBufferInfoCmd.CHUNKLAYOUTID, ref bufInfo, ref sizeT);
                                
                                // Chunk handling runs only when the layout-ID query succeeds.
                                // iLayoutID_Saved carries the last layout across frames: a new ID
                                // triggers a full read and attach of the chunk list, the same
                                // nonzero ID only updates the data, and ID 0 with nothing saved
                                // does neither.
                                if (ecodeBuffInfo == Elvimex_FactoryWrapper.EFactoryError.Success)
                                {
                                    iLayoutID = bufInfo.ChunkLayoutId;
                                
                                    if (iLayoutID != iLayoutID_Saved)
                                    {
                                        iLayoutID_Saved = iLayoutID;
                                        iPartCount_Saved = 0;
                                        // Two-call pattern: this first call passes IntPtr.Zero and
                                        // only reports the number of chunk entries in
                                        // iPartCount_Saved; the second call fills a buffer of that
                                        // size.
                                        ecodeBuffInfo = Elvimex_FactoryWrapper.J_DataStream_GetBufferChunkData(DataStreamHandle, deviceEventData.NEW_BUFFER_BufferHandle, IntPtr.Zero, ref iPartCount_Saved);
                                        if (ecodeBuffInfo != Elvimex_FactoryWrapper.EFactoryError.Success)
                                        {
                                            camera.log.Error("Unable to get number of chunks.");
                                        }
                                        else
                                        {
                                            if (iPartCount_Saved > 0)
                                            {
                                                chunkInfo = new Elvimex_FactoryWrapper.ChunkInfoParameterStruct[iPartCount_Saved];
                                                // The buffer size is the entry count times the
                                                // marshalled size of one entry, so three entries
                                                // need three times Marshal.SizeOf of one struct.
                                                uint chunkInfoSize = (uint)(iPartCount_Saved * Marshal.SizeOf(chunkInfo[0]));
                                                IntPtr ptrChunkInfo = Marshal.AllocHGlobal((int)chunkInfoSize);
                                                try
                                                {
                                                    ecodeBuffInfo = Elvimex_FactoryWrapper.J_DataStream_GetBufferChunkData(DataStreamHandle, deviceEventData.NEW_BUFFER_BufferHandle, ptrChunkInfo, ref iPartCount_Saved);
                                                    if (ecodeBuffInfo != Elvimex_FactoryWrapper.EFactoryError.Success)
                                                    {
                                                        camera.log.Error("Unable to get Chunk Information.");
                                                    }
                                                    else
                                                    {
                                                        // Attaches the chunk list, along with this frame's
                                                        // buffer, to the camera nodemap. It runs only when
                                                        // the layout changes, and later frames with the same
                                                        // layout go through J_Camera_UpdateChunkData
                                                        // instead.
                                                        ecodeBuffInfo = Elvimex_FactoryWrapper.J_Camera_AttachChunkData(camera.CameraHandle, imageInfo.ImageBuffer, ptrChunkInfo, iPartCount_Saved);
                                                        if (ecodeBuffInfo != Elvimex_FactoryWrapper.EFactoryError.Success)
                                                        {
                                                            camera.log.Error("Unable to Attach Chunk Information to nodemap.");
                                                        }
                                                    }
                                                }
                                                finally
                                                {
                                                    // The unmanaged buffer is freed in finally, so it is
                                                    // released even if the second call or the attach
                                                    // fails or throws.
                                                    Marshal.FreeHGlobal(ptrChunkInfo);
                                                }
                                            }
                                        }
                                    }
                                    else 
                                    {
                                        // Same layout as the previous frame: if it is nonzero, the
                                        // nodemap only needs this frame's buffer, not a new chunk
                                        // list.
                                        if (iLayoutID != 0)
                                        {
                                            ecodeBuffInfo = Elvimex_FactoryWrapper.J_Camera_UpdateChunkData(camera.CameraHandle, imageInfo.ImageBuffer);
                                            if (ecodeBuffInfo != Elvimex_FactoryWrapper.EFactoryError.Success)
                                            {
                                                camera.log.Error("Unable to Update Chunk data to nodemap.");
                                            }
                                        }
                                    }

                                    // ROI changed on firmware so need to get actual ROI
                                    // from chunk bytes and make it look like the UI ROI changed. This is helpful
                                    // for other user interfaces that do not update the ROI.
                                    if (iLayoutID != 0 && imageInfo.SizeX == 0 && imageInfo.SizeY == 0)
                                    {
                                        // Each chunk value is read on its own, and a failed read
                                        // leaves that field as it was. Convert.ToUInt32 throws
                                        // OverflowException for a negative value or one above
                                        // UInt32.MaxValue.
                                        Int64 iValueToSave = 0;
                                        ecode = Elvimex_FactoryWrapper.EFactoryError.Success;
                                        ecode = Elvimex_FactoryWrapper.J_Camera_GetValueInt64(camera.CameraHandle, "ChunkWidth", ref iValueToSave);
                                        if (ecode == Elvimex_FactoryWrapper.EFactoryError.Success)
                                        {
                                            imageInfo.SizeX = Convert.ToUInt32(iValueToSave);
                                        }
                                        ecode = Elvimex_FactoryWrapper.J_Camera_GetValueInt64(camera.CameraHandle, "ChunkHeight", ref iValueToSave);
                                        if (ecode == Elvimex_FactoryWrapper.EFactoryError.Success)
                                        {
                                            imageInfo.SizeY = Convert.ToUInt32(iValueToSave);
                                        }
                                        ecode = Elvimex_FactoryWrapper.J_Camera_GetValueInt64(camera.CameraHandle, "ChunkOffsetX", ref iValueToSave);
                                        if (ecode == Elvimex_FactoryWrapper.EFactoryError.Success)
                                        {
                                            imageInfo.OffsetX = Convert.ToUInt32(iValueToSave);
                                        }
                                        ecode = Elvimex_FactoryWrapper.J_Camera_GetValueInt64(camera.CameraHandle, "ChunkOffsetY", ref iValueToSave);
                                        if (ecode == Elvimex_FactoryWrapper.EFactoryError.Success)
                                        {
                                            imageInfo.OffsetY = Convert.ToUInt32(iValueToSave);
                                        }
                                        ecode = Elvimex_FactoryWrapper.J_Camera_GetValueInt64(camera.CameraHandle, "ChunkPixelFormat", ref iValueToSave);
                                        if (ecode == Elvimex_FactoryWrapper.EFactoryError.Success)
                                        {
                                            imageInfo.PixelFormat = (Elvimex_FactoryWrapper.EPixelFormatType)iValueToSave;
                                        }
                                    }
                                }
                                
                                // Hand-off happens only if the thread hasn't been stopped in the
                                // meantime and the frame is within the limit. Unlimited runs,
                                // where the count is 0 or MaxValue, always pass.
                                if (EnableThread)
                                {
                                    if (0 == AcquisitionCount || UInt32.MaxValue == AcquisitionCount || iFrameCounter <= AcquisitionCount)
                                    {
                                        camera.HandleImage(ref imageInfo);
                                    }
                                }
                                imageInfo.ImageStatus = Elvimex_FactoryWrapper.EImageStatus.Empty; ;
                                // Every buffer whose event data was read is returned to the stream
                                // queue, whether or not it was handed off, so the driver can fill
                                // it again.
                                Elvimex_FactoryWrapper.J_DataStream_QueueBuffer(DataStreamHandle, deviceEventData.NEW_BUFFER_BufferHandle);
                            }
                        }
                        else
                        {
                            // Every case only breaks, so a timeout or any other non-signal result
                            // just leads to the next wait.
                            switch (condResult)
                            {
                                case Elvimex_FactoryWrapper.ECondWaitResult.WaitTimeout:
                                    break;
                                case Elvimex_FactoryWrapper.ECondWaitResult.WaitSignal:
                                    break;
                                case Elvimex_FactoryWrapper.ECondWaitResult.WaitExit:
                                    break;
                                case Elvimex_FactoryWrapper.ECondWaitResult.WaitError:
                                    break;
                            }
                        }
                    }
                    else
                    {
                        // A failed wait is logged without the ErrorCounter gate, and the loop then
                        // waits again.
                        camera.log.Warn(string.Format("Error: J_Event_WaitForCondition returned {0}", ecode.ToString()));
                    }
                    // Advanced once per pass, including timeouts and failed waits.
                    ErrorCounter.UpdateCounter();
                }
                
                // Teardown begins here and runs whether setup succeeded or not, so these calls may
                // act on an event or condition that was never set up.
                ecode = Elvimex_FactoryWrapper.J_Camera_DetachChunkData(camera.CameraHandle);
                if (ecode != Elvimex_FactoryWrapper.EFactoryError.Success)
                {
                    camera.log.Error("Unable to Detach Chunk Information from nodemap.");
                }
                // Flushes the output queue with the discard option, so buffers still waiting at
                // stop are not delivered.
                Elvimex_FactoryWrapper.J_DataStream_FlushQueue(DataStreamHandle, Elvimex_FactoryWrapper.EAcqQueueType.OUTPUT_DISCARD);

                Elvimex_FactoryWrapper.J_DataStream_UnRegisterEvent(DataStreamHandle, Elvimex_FactoryWrapper.EDeviceEventType.NEW_BUFFER);
                // hEvent is closed and cleared locally after the NEW_BUFFER registration is
                // removed, so the stream no longer signals through it.
                Elvimex_FactoryWrapper.J_Event_Close(hEvent);
                hEvent = IntPtr.Zero;
                if (NewImageCondition != IntPtr.Zero)
                {
                    Elvimex_FactoryWrapper.J_Event_CloseCondition(NewImageCondition);
                }
                // Set is called last, after every teardown call has returned, so a thread waiting
                // on camera.StreamEvent wakes only once the stream is fully shut down.
                camera.StreamEvent.Set();
            }
        }
    }
}
