/*
 * Runs the camera's background worker loops and declares the camera's nested enums and callback
 * types. The stream worker registers for new-buffer events on a data stream, starts acquisition
 * and settles a fallback pixel format. Then, for each delivered buffer, it fills one reused
 * ImageInfo from buffer queries and chunk data, passes it to camera.HandleImage and requeues the
 * buffer. The connection and GEV-event workers wait on native condition objects and forward each
 * queued event to the camera's handlers. Each of these three polls its EnableThread flag, releases
 * its native event and condition on exit, and only then sets its camera wait handle (StreamEvent,
 * ConnectionEvent, GEVEventEvent). The script worker walks a command list once, applying feature
 * values or acquisition commands while publishing Progress and LastCommand.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
using log4net;

namespace VeldaRio
{
    public partial class CCamera : IDisposable, ITaggedObject
    {

        /// <summary>
        /// Device classification values; with default numbering the default value of this enum is
        /// Transmitter, not Unknown, so an uninitialised field of this type reads as Transmitter.
        /// </summary>
        public enum EDeviceClass
        {
            Transmitter,
            Receiver,
            Transceiver,
            Peripheral,
            Unknown
        }

        /// <summary>
        /// Results a script-run request can report; Success is the first member and so has
        /// underlying value 0, which is also default(RunScriptResult).
        /// </summary>
        public enum RunScriptResult
        {
            Success,
            CameraNotOpen,
            CameraReadOnly,
            ScriptAlreadyRunning,
            UnableToLoadScript,
            ValidationError,
            ScriptCreateError
        }

        /// <summary>
        /// Recording modes; List is the first member and therefore the default value of this enum.
        /// </summary>
        public enum AsyncImageRecordingMode
        {
            List,
            CyclicBuffer
        }

        /// <summary>
        /// Completion callback type that receives a single int count.
        /// </summary>
        public delegate void AsyncImageRecordingDoneHandler(int Count);

        /// <summary>
        /// Image view window callback; CallbackValue is passed by ref, so a handler can change the
        /// value the caller sees after the call returns.
        /// </summary>
        public delegate
            void ImageViewWindowDelegate(CCamera camera, Elvimex_FactoryWrapper.EIVWCallbackType Type, ref Elvimex_FactoryWrapper.IVWCallbackValue CallbackValue);


        private partial class StreamWork
        {
            // New Image Condition
            public IntPtr NewImageCondition = IntPtr.Zero;
            /// <summary>
            /// Native data stream handle used for event registration, acquisition start, every
            /// buffer query, requeueing and teardown in GenericStreamThread; it must be assigned
            /// before that method runs.
            /// </summary>
            public IntPtr DataStreamHandle = IntPtr.Zero;
            /// <summary>
            /// Starts true; a failed setup step clears it so the run loop is skipped and teardown
            /// runs at once, and clearing it from another thread ends the loop after the current
            /// pass.
            /// </summary>
            public bool EnableThread = true;

            /// <summary>
            /// Throttle for repeated log messages: every log call in the pixel-format setup and the
            /// per-frame queries is wrapped in CheckCount, ResetCounter runs once before the loop
            /// and UpdateCounter once at the end of each loop pass.
            /// </summary>
            public CErrorCounter ErrorCounter = new CErrorCounter(2048);

            /// <summary>
            /// Thread body for a streaming data source. Order: obtain a condition, register for
            /// NEW_BUFFER events, start acquisition, resolve DefaultPixelFormat, loop over
            /// delivered buffers until EnableThread is false, then detach chunk data, flush,
            /// unregister, close handles and set camera.StreamEvent. Any setup failure clears
            /// EnableThread, so later setup steps and the loop are skipped but the full teardown
            /// still runs.
            /// </summary>
            public void GenericStreamThread()
            {
                // log4net ThreadContext properties are per thread, so this tags only the log lines
                // written from this worker with the camera model name and interface ID.
                ThreadContext.Properties["CameraName"] = string.Format("{0},{1}", camera.ModelName, camera.InterfaceID);   
                
                // Size argument shared by every native query; it is passed by ref, so it is
                // reassigned before each call to give that query the size it expects.
                uint uiTemp = 0;
                Elvimex_FactoryWrapper.EFactoryError Status;
                Elvimex_FactoryWrapper.EFactoryError TempStatus;

                // A single ImageInfo is reused for every frame and passed by ref to HandleImage;
                // any field not assigned in a pass keeps its value from the previous pass.
                Elvimex_FactoryWrapper.ImageInfo ImageInfo = new Elvimex_FactoryWrapper.ImageInfo();
                Elvimex_FactoryWrapper.BufferInfoStruct BufferInfo = new Elvimex_FactoryWrapper.BufferInfoStruct();
                Elvimex_FactoryWrapper.ECondWaitResult CondWaitResult = Elvimex_FactoryWrapper.ECondWaitResult.WaitError;
                Elvimex_FactoryWrapper.DeviceEventData DeviceEventData = new Elvimex_FactoryWrapper.DeviceEventData();
                Elvimex_FactoryWrapper.StreamInfoStruct StreamInfo = new Elvimex_FactoryWrapper.StreamInfoStruct();

                // Starts at 0, so the first buffer reporting a nonzero chunk layout ID is treated
                // as a new layout and triggers the attach path.
                ulong LastChunkLayoutID = 0;

                uint NumOfChunks = 0;
                Elvimex_FactoryWrapper.ChunkInfoParameterStruct[] ChunkInfoParameters;

                // Create event
                IntPtr hEvent = IntPtr.Zero;

                // The condition is created here only when none was supplied; whether created or
                // supplied, it is closed at the end of this method.
                if (NewImageCondition == IntPtr.Zero)
                {
                    if (EnableThread)
                    {
                        Status = Elvimex_FactoryWrapper.J_Event_CreateCondition(ref NewImageCondition);
                        if (Elvimex_FactoryWrapper.EFactoryError.Success != Status)
                        {
                            camera.log.Error(string.Format("Error: J_Event_CreateCondition returned {0}", Status));
                            // Clearing the flag here skips registration, acquisition start and the
                            // run loop, but teardown below still runs.
                            EnableThread = false;
                        }
                    }
                }

                // Register event
                if (EnableThread)
                {
                    // hEvent receives the event handle that J_GenTL_Event_GetData reads from in
                    // the loop and J_Event_Close releases at exit.
                    Status = Elvimex_FactoryWrapper.J_GenTL_DataStream_RegisterEvent(DataStreamHandle, Elvimex_FactoryWrapper.EDeviceEventType.NEW_BUFFER, ref hEvent);
                    if (Elvimex_FactoryWrapper.EFactoryError.Success != Status)
                    {
                        camera.log.Error(string.Format("Error: J_GenTL_DataStream_RegisterEvent returned {0}", Status));
                        EnableThread = false;
                    }
                }

                
                // Start Acquisition
                if (camera._AcquisitionStartFlag != Elvimex_FactoryWrapper.EAcqStartFlags.DEFAULT)
                {
                    // Only a warning: the non-default flag is still passed unchanged to
                    // J_DataStream_StartAcquisition below.
                    camera.log.Warn("Warning: generic device not setting _AcquisitionStartFlag to default value.");
                }
                if (EnableThread)
                {
                    // The last argument is UInt64.MaxValue; a frame limit, when used, is applied
                    // instead by the AcquisitionCount check inside the loop.
                    Status = Elvimex_FactoryWrapper.J_DataStream_StartAcquisition(DataStreamHandle, camera._AcquisitionStartFlag, UInt64.MaxValue);
                    if (Elvimex_FactoryWrapper.EFactoryError.Success != Status)
                    {
                        camera.log.Error(string.Format("Error: J_DataStream_StartAcquisition returned {0}", Status));
                        EnableThread = false;
                    }
                    else
                    {
                        // Set only when the start call succeeds; it is not cleared anywhere in
                        // this method.
                        AcquisitionStarted = true;
                    }
                }


                // Scratch values for pixel-format translation; PixelFormatValue is reused per
                // frame as the ref target of J_Image_Get_PixelFormat and reset to 0 before each
                // use.
                ulong PixelFormatValue = 0;
                ulong RemotePixelFormat = 0;

                // Pixel format (may) be different from that reported by device, try getting PG
                
                CNode PixelFormatNode = CNodeHandler.GetNode(camera.LocalDevice, "PixelFormat");
                // Mono8 fallback; it is also the ref target of the first translation attempt, so a
                // successful translation overwrites it with the camera's format.
                ulong DefaultPixelFormat = (ulong)Elvimex_FactoryWrapper.EPixelFormatType.GVSP_PIX_MONO8;
                // First attempt reads the camera's own PixelFormat node; the second attempt below
                // uses the node from camera.LocalDevice instead.
                CNode NodeToTestPixelFormat = camera.GetNode("PixelFormat");
                bool isPixelFormatNodeAccessSuccessful = false;
                if (NodeToTestPixelFormat != null)
                {
                    try
                    {
                        // The cast throws when Value is not an IEnumValue or is null, and the
                        // catch below turns that into a failed attempt.
                        ulong value = (ulong)((CNode.IEnumValue)NodeToTestPixelFormat.Value).Value;
                        Status = Elvimex_FactoryWrapper.J_Image_Get_PixelFormat(
                            camera.CameraHandle,
                            value,
                            ref DefaultPixelFormat);

                        if (Status != Elvimex_FactoryWrapper.EFactoryError.Success)
                        {
                            isPixelFormatNodeAccessSuccessful = false;
                        }
                        else
                        {
                            isPixelFormatNodeAccessSuccessful = true;
                        }
                    }
                    catch (Exception)
                    {
                        // Any exception from the read, cast or native call counts as failure and
                        // leads to the second attempt.
                        isPixelFormatNodeAccessSuccessful = false;
                    }
                }
                else
                {
                    isPixelFormatNodeAccessSuccessful = false;
                }
                if (isPixelFormatNodeAccessSuccessful == false)
                {
                    // Second attempt: takes the enum entry's name, checks it with
                    // J_Image_Get_Compatible_PixelFormat and converts the name to a code with
                    // J_Image_Get_PixelFormatFromName. Success writes ImageInfo.PixelFormat
                    // directly and marks the lookup successful, which also stops
                    // DefaultPixelFormat from being reset to Mono8 below.
                    if (PixelFormatNode != null)
                    {
                        // Capacity 512 matches the length argument passed with it; keep the two
                        // equal if either changes.
                        StringBuilder sbInternalPixelFormat = new StringBuilder(512);

                        if (PixelFormatNode.Value is CNode.IEnumValue)
                        {
                            CNode.IEnumValue enumValue = (PixelFormatNode.Value as CNode.IEnumValue);

                            string sPixelFormatValue = enumValue.Name;
                            Status = Elvimex_FactoryWrapper.J_Image_Get_Compatible_PixelFormat(
                                            camera.ItemHandle,
                                            sPixelFormatValue,
                                            sbInternalPixelFormat,
                                            512);
                            if (Status == Elvimex_FactoryWrapper.EFactoryError.Success)
                            {
                                Status = Elvimex_FactoryWrapper.J_Image_Get_PixelFormatFromName(
                                                camera.ItemHandle,
                                                sPixelFormatValue,
                                                ref PixelFormatValue
                                            );
                                if (Status == Elvimex_FactoryWrapper.EFactoryError.Success)
                                {
                                    ImageInfo.PixelFormat = (Elvimex_FactoryWrapper.EPixelFormatType)PixelFormatValue;
                                    isPixelFormatNodeAccessSuccessful = true;
                                }
                                else if (ErrorCounter.CheckCount())
                                {
                                    camera.log.Error(string.Format("Error with J_Image_Get_PixelFormatFromName for ({0}).", sPixelFormatValue));
                                }
                            }
                            else if (ErrorCounter.CheckCount())
                            {
                                camera.log.Error(string.Format("Cannot find compatible Pixel format node for ({0}).", sPixelFormatValue));
                            }
                        }
                        else if (ErrorCounter.CheckCount())
                        {
                            camera.log.Error("Invalid Pixel format node.");
                        }
                    }
                }
                // Resetting is needed because the failed first attempt received DefaultPixelFormat
                // by ref and may have written a value into it.
                if (isPixelFormatNodeAccessSuccessful == false)
                {
                    DefaultPixelFormat = (ulong)Elvimex_FactoryWrapper.EPixelFormatType.GVSP_PIX_MONO8;
                }
                // Starts the loop with a fresh count, however many setup messages went through
                // CheckCount.
                ErrorCounter.ResetCounter();

                // Run loop
                while (EnableThread)
                {
                    // Lets wait for next event procucing
                    uiTemp = (uint)Marshal.SizeOf(typeof(Elvimex_FactoryWrapper.DeviceEventData));

                    // Waits for the next NEW_BUFFER event with a timeout argument of 1000. Any
                    // status other than Success, a timeout included, skips all frame work and goes
                    // straight to UpdateCounter, so EnableThread is re-checked each time the wait
                    // returns.
                    Status = Elvimex_FactoryWrapper.J_GenTL_Event_GetData(hEvent, out DeviceEventData, ref uiTemp, 1000);
                    if (Elvimex_FactoryWrapper.EFactoryError.Success == Status)
                    {
                        // Same logic is used for waiting and checking events.
                        // Therefore, we describe it as waiting event

                        if (Elvimex_FactoryWrapper.EFactoryError.Success != Status)
                        {
                            if (Elvimex_FactoryWrapper.EFactoryError.Timeout == Status)
                            {
                                CondWaitResult = Elvimex_FactoryWrapper.ECondWaitResult.WaitTimeout;
                            }
                            else
                            {
                                CondWaitResult = Elvimex_FactoryWrapper.ECondWaitResult.WaitError;
                            }
                        }
                        else
                        {
                            // This block is entered only after GetData returned Success, so every
                            // delivered buffer sets CondWaitResult to WaitSignal and takes the
                            // frame path.
                            CondWaitResult = Elvimex_FactoryWrapper.ECondWaitResult.WaitSignal;
                        }

                        // Check wait condition
                        if (Elvimex_FactoryWrapper.ECondWaitResult.WaitSignal == CondWaitResult)
                        {
                            // AcquisitionCount of 0 or uint.MaxValue means no frame limit;
                            // otherwise iFrameCounter is incremented per buffer and
                            // StopAcquisition is called on reaching the limit. Example with
                            // AcquisitionCount 3: frames 1 and 2 only count; on frame 3
                            // iFrameCounter becomes 3, 3 >= 3 calls StopAcquisition, and the frame
                            // is still delivered because the later test 3 <= 3 holds.
                            if (AcquisitionCount != 0 && AcquisitionCount != uint.MaxValue)
                            {
                                iFrameCounter++;
                                if (iFrameCounter >= AcquisitionCount)
                                {
                                    camera.StopAcquisition();
                                }
                            }
                            if (Elvimex_FactoryWrapper.EFactoryError.Success == Status)
                            {
                                // Image data set
                                ImageInfo.ImageStatus = Elvimex_FactoryWrapper.EImageStatus.Empty;

                                //
                                // Get Information from Streaming info
                                //
                                uiTemp = (uint)Marshal.SizeOf(BufferInfo.Base);
                                // A zero pointer or failed query is only logged; the frame is
                                // still filled in, handed to HandleImage and requeued.
                                TempStatus = Elvimex_FactoryWrapper.J_DataStream_GetBufferInfo(DataStreamHandle, DeviceEventData.NEW_BUFFER_BufferHandle, Elvimex_FactoryWrapper.EBufferInfoCmd.BASE, ref BufferInfo, ref uiTemp);
                                ImageInfo.ImageBuffer = BufferInfo.Base;

                                if ((IntPtr.Zero == ImageInfo.ImageBuffer) || (Elvimex_FactoryWrapper.EFactoryError.Success != TempStatus))
                                {
                                    if (ErrorCounter.CheckCount())
                                    {
                                        camera.log.Error("Invalid Image buffer.");
                                    }
                                }

                                // Timestamp get first for more accurate
                                uiTemp = (uint)Marshal.SizeOf(BufferInfo.TimeStamp);
                                // A failed timestamp query is only logged; ImageInfo.TimeStamp is
                                // still copied from BufferInfo.TimeStamp.
                                TempStatus = Elvimex_FactoryWrapper.J_DataStream_GetBufferInfo(DataStreamHandle, DeviceEventData.NEW_BUFFER_BufferHandle, Elvimex_FactoryWrapper.EBufferInfoCmd.TIMESTAMP, ref BufferInfo, ref uiTemp);
                                ImageInfo.TimeStamp = BufferInfo.TimeStamp;

                                if (Elvimex_FactoryWrapper.EFactoryError.Success != TempStatus)
                                {
                                    if (ErrorCounter.CheckCount())
                                    {
                                        camera.log.Error("Invalid TimeStamp.");
                                    }
                                }

                                // Missing packages
                                ImageInfo.MissingPackets = 0;

                                // Pixel format
                                uiTemp = sizeof(ulong);
                                // Cleared first; if the query fails, the resolved
                                // DefaultPixelFormat is used as the stream's format code instead.
                                BufferInfo.PixelFormat = 0;
                                TempStatus = Elvimex_FactoryWrapper.J_DataStream_GetBufferInfo(DataStreamHandle, DeviceEventData.NEW_BUFFER_BufferHandle, Elvimex_FactoryWrapper.EBufferInfoCmd.PIXELFORMAT, ref BufferInfo, ref uiTemp);
                                if (TempStatus != Elvimex_FactoryWrapper.EFactoryError.Success)
                                {
                                    BufferInfo.PixelFormat = (Elvimex_FactoryWrapper.EPixelFormatType)DefaultPixelFormat;
                                }

                                // The stream's format code is translated through the camera
                                // handle; if translation fails, DefaultPixelFormat is used
                                // unchanged as the frame's format.
                                RemotePixelFormat = Convert.ToUInt64(BufferInfo.PixelFormat);
                                PixelFormatValue = 0;
                                if (Elvimex_FactoryWrapper.J_Image_Get_PixelFormat(camera.CameraHandle, RemotePixelFormat, ref PixelFormatValue) == Elvimex_FactoryWrapper.EFactoryError.Success)
                                {
                                    ImageInfo.PixelFormat = (Elvimex_FactoryWrapper.EPixelFormatType)PixelFormatValue;
                                }
                                else
                                {
                                    ImageInfo.PixelFormat = (Elvimex_FactoryWrapper.EPixelFormatType)DefaultPixelFormat;
                                    if (ErrorCounter.CheckCount())
                                    {
                                        camera.log.Warn(string.Format("Invalid PixelFormat Translation for {0}: setting to Mono8.", Elvimex_FactoryWrapper.EInternalPixelFormatType.PF_MONO8));
                                    }
                                }

                                // Image width
                                uiTemp = (uint)Marshal.SizeOf(BufferInfo.Width);
                                TempStatus = Elvimex_FactoryWrapper.J_DataStream_GetBufferInfo(DataStreamHandle, DeviceEventData.NEW_BUFFER_BufferHandle, Elvimex_FactoryWrapper.EBufferInfoCmd.WIDTH, ref BufferInfo, ref uiTemp);
                                // The double cast keeps the low 32 bits of the width and
                                // reinterprets them as unsigned. A zero or failed width is only
                                // logged and stays as read; it may be filled from chunk data
                                // further down.
                                ImageInfo.SizeX = (uint)(Int32)BufferInfo.Width;
                                if ((0 == ImageInfo.SizeX) || (Elvimex_FactoryWrapper.EFactoryError.Success != TempStatus))
                                {
                                    if (ErrorCounter.CheckCount())
                                    {
                                        camera.log.Error("Invalid Image width.");
                                    }
                                }

                                // Image height
                                uiTemp = (uint)Marshal.SizeOf(BufferInfo.Height);
                                TempStatus = Elvimex_FactoryWrapper.J_DataStream_GetBufferInfo(DataStreamHandle, DeviceEventData.NEW_BUFFER_BufferHandle, Elvimex_FactoryWrapper.EBufferInfoCmd.HEIGHT, ref BufferInfo, ref uiTemp);
                                // Height is not checked; a zero height feeds the size fallback and
                                // the chunk fallback below.
                                ImageInfo.SizeY = (uint)(Int32)BufferInfo.Height;

                                // Image size
                                uiTemp = (uint)Marshal.SizeOf(BufferInfo.Size);
                                TempStatus = Elvimex_FactoryWrapper.J_DataStream_GetBufferInfo(DataStreamHandle, DeviceEventData.NEW_BUFFER_BufferHandle, Elvimex_FactoryWrapper.EBufferInfoCmd.SIZE, ref BufferInfo, ref uiTemp);
                                ImageInfo.ImageSize = (uint)(Int32)BufferInfo.Size;
                                // Fallback size is width times height, for example 640 × 480 gives
                                // 307200; in the default unchecked context a product past uint
                                // range wraps around.
                                if ((ImageInfo.ImageSize == 0) || (TempStatus != Elvimex_FactoryWrapper.EFactoryError.Success))
                                {
                                    ImageInfo.ImageSize = ImageInfo.SizeX * ImageInfo.SizeY;
                                    if (ErrorCounter.CheckCount())
                                    {
                                        camera.log.Warn(string.Format("Invalid Image size - setting size to {0}.", ImageInfo.ImageSize));
                                    }
                                }

                                // num of announced buffers
                                ImageInfo.AnnouncedBuffers = (uint)camera.m_iValidBuffers;

                                // num of queued buffers
                                uiTemp = (uint)IntPtr.Size;
                                // Passes IntPtr.Size as the result size; on failure QueuedBuffers
                                // is forced to 0 after the warning.
                                TempStatus = Elvimex_FactoryWrapper.J_DataStream_GetStreamInfo(DataStreamHandle, Elvimex_FactoryWrapper.EStreamInfoCmd.NUMBER_OF_FRAMES_QUEUED, ref StreamInfo, ref uiTemp);
                                ImageInfo.QueuedBuffers = (uint)StreamInfo.NumOfFramesQueued;
                                if (TempStatus != Elvimex_FactoryWrapper.EFactoryError.Success)
                                {
                                    if (ErrorCounter.CheckCount())
                                    {
                                        camera.log.Warn(string.Format("Invalid QueuedBuffers - setting size to {0}.", 0));
                                    }
                                    ImageInfo.QueuedBuffers = 0;
                                }

                                // OffsetX
                                uiTemp = (uint)Marshal.SizeOf(BufferInfo.XOffset);
                                TempStatus = Elvimex_FactoryWrapper.J_DataStream_GetBufferInfo(DataStreamHandle, DeviceEventData.NEW_BUFFER_BufferHandle, Elvimex_FactoryWrapper.EBufferInfoCmd.XOFFSET, ref BufferInfo, ref uiTemp);
                                // Offsets, padding and block ID each fall back to 0 when their
                                // query fails, after a throttled warning.
                                ImageInfo.OffsetX = (uint)(Int32)BufferInfo.XOffset;
                                if (Elvimex_FactoryWrapper.EFactoryError.Success != TempStatus)
                                {
                                    if (ErrorCounter.CheckCount())
                                    {
                                        camera.log.Warn("Invalid Image X-offset - setting value to 0.");
                                    }
                                    ImageInfo.OffsetX = 0;
                                }

                                // OffsetY
                                uiTemp = (uint)Marshal.SizeOf(BufferInfo.YOffset);
                                TempStatus = Elvimex_FactoryWrapper.J_DataStream_GetBufferInfo(DataStreamHandle, DeviceEventData.NEW_BUFFER_BufferHandle, Elvimex_FactoryWrapper.EBufferInfoCmd.YOFFSET, ref BufferInfo, ref uiTemp);
                                ImageInfo.OffsetY = (uint)(Int32)BufferInfo.YOffset;
                                if (Elvimex_FactoryWrapper.EFactoryError.Success != TempStatus)
                                {
                                    if (ErrorCounter.CheckCount())
                                    {
                                        camera.log.Warn("Invalid Image Y-offset - setting value to 0.");
                                    }
                                    ImageInfo.OffsetY = 0;
                                }

                                // PaddingX
                                uiTemp = (uint)Marshal.SizeOf(BufferInfo.XPadding);
                                TempStatus = Elvimex_FactoryWrapper.J_DataStream_GetBufferInfo(DataStreamHandle, DeviceEventData.NEW_BUFFER_BufferHandle, Elvimex_FactoryWrapper.EBufferInfoCmd.XPADDING, ref BufferInfo, ref uiTemp);
                                ImageInfo.PaddingX = (uint)(Int32)BufferInfo.XPadding;
                                if (Elvimex_FactoryWrapper.EFactoryError.Success != TempStatus)
                                {
                                    if (ErrorCounter.CheckCount())
                                    {
                                        camera.log.Warn("Invalid Image X-padding - setting value to 0.");
                                    }
                                    ImageInfo.PaddingX = 0;
                                }

                                // Block ID
                                uiTemp = (uint)Marshal.SizeOf(BufferInfo.BlockId);
                                TempStatus = Elvimex_FactoryWrapper.J_DataStream_GetBufferInfo(DataStreamHandle, DeviceEventData.NEW_BUFFER_BufferHandle, Elvimex_FactoryWrapper.EBufferInfoCmd.FRAMEID, ref BufferInfo, ref uiTemp);
                                ImageInfo.BlockID = BufferInfo.BlockId;
                                if (Elvimex_FactoryWrapper.EFactoryError.Success != TempStatus)
                                {
                                    if (ErrorCounter.CheckCount())
                                    {
                                        camera.log.Warn("Invalid Block ID - setting value to 0.");
                                    }
                                    ImageInfo.BlockID = 0;
                                }
                                // Marked Acquisition only after all buffer metadata is gathered;
                                // it is set back to Empty right after HandleImage returns.
                                ImageInfo.ImageStatus = Elvimex_FactoryWrapper.EImageStatus.Acquisition;

                                UInt64 NewChunkLayoutID = 0;
                                uiTemp = (uint)Marshal.SizeOf(NewChunkLayoutID);
                                // The size passed is that of the 64-bit local, while the result is
                                // read from BufferInfo.ChunkLayoutId.
                                TempStatus = Elvimex_FactoryWrapper.J_DataStream_GetBufferInfo(DataStreamHandle, DeviceEventData.NEW_BUFFER_BufferHandle, Elvimex_FactoryWrapper.EBufferInfoCmd.CHUNKLAYOUTID, ref BufferInfo, ref uiTemp);

                                // All chunk handling, including the chunk fallback for size, is
                                // skipped when the layout ID cannot be read.
                                if (Elvimex_FactoryWrapper.EFactoryError.Success == TempStatus)
                                {
                                    NewChunkLayoutID = BufferInfo.ChunkLayoutId;
                                    // A changed layout ID re-attaches chunk descriptions; the same
                                    // nonzero ID only updates the nodemap from the new buffer; ID
                                    // 0 matching the last ID does neither. Example: IDs 5, 5, 7
                                    // across three frames give attach, update, attach.
                                    if (NewChunkLayoutID != LastChunkLayoutID)
                                    {
                                        LastChunkLayoutID = NewChunkLayoutID;

                                        NumOfChunks = 0;
                                        // Two-call pattern: this first call passes IntPtr.Zero to
                                        // learn the chunk count in NumOfChunks, then a buffer of
                                        // that many entries is allocated and the call repeats to
                                        // fill it.
                                        TempStatus = Elvimex_FactoryWrapper.J_DataStream_GetBufferChunkData(DataStreamHandle, DeviceEventData.NEW_BUFFER_BufferHandle, IntPtr.Zero, ref NumOfChunks);
                                        if (Elvimex_FactoryWrapper.EFactoryError.Success != TempStatus)
                                        {
                                            camera.log.Error("Unable to get number of chunks.");
                                        }
                                        else
                                        {
                                            ChunkInfoParameters = new Elvimex_FactoryWrapper.ChunkInfoParameterStruct[NumOfChunks];
                                            // The buffer holds NumOfChunks entries of the struct's
                                            // marshalled size.
                                            int cbBuffer = (int)(NumOfChunks * (UInt64)Marshal.SizeOf(typeof(Elvimex_FactoryWrapper.ChunkInfoParameterStruct)));
                                            // The unmanaged buffer is freed in the finally block
                                            // whether the fill or the attach call fails or
                                            // succeeds, after J_Camera_AttachChunkData has
                                            // returned.
                                            IntPtr buff = Marshal.AllocHGlobal(cbBuffer);
                                            try
                                            {
                                                // NumOfChunks is passed by ref again and may be
                                                // updated; the attach call uses the value left after
                                                // this call.
                                                TempStatus = Elvimex_FactoryWrapper.J_DataStream_GetBufferChunkData(DataStreamHandle, DeviceEventData.NEW_BUFFER_BufferHandle, buff, ref NumOfChunks);

                                                if (Elvimex_FactoryWrapper.EFactoryError.Success != TempStatus)
                                                {
                                                    camera.log.Error("Unable to get Chunk Information.");
                                                }
                                                else
                                                {
                                                    // Binds the chunk descriptions to the camera's
                                                    // nodemap for this image buffer.
                                                    TempStatus = Elvimex_FactoryWrapper.J_Camera_AttachChunkData(camera.CameraHandle, ImageInfo.ImageBuffer, buff, NumOfChunks);
                                                    if (Elvimex_FactoryWrapper.EFactoryError.Success != TempStatus)
                                                    {
                                                        camera.log.Error("Unable to Attach Chunk Information to nodemap.");
                                                    }
                                                }
                                            }
                                            finally
                                            {
                                                Marshal.FreeHGlobal(buff);
                                            }
                                        }
                                    }
                                    else if (NewChunkLayoutID != 0)
                                    {
                                        // Same nonzero layout as the last frame: only the values
                                        // are refreshed from the current image buffer.
                                        TempStatus = Elvimex_FactoryWrapper.J_Camera_UpdateChunkData(camera.CameraHandle, ImageInfo.ImageBuffer);
                                        if (Elvimex_FactoryWrapper.EFactoryError.Success != TempStatus)
                                        {
                                            camera.log.Error("Unable to Update Chunk data to nodemap.");
                                        }
                                    }

                                    // When buffer queries gave zero width and height but chunk
                                    // data is present, the Chunk features supply size, offsets and
                                    // pixel format; each assignment happens only if its own read
                                    // succeeds. Convert.ToUInt32 throws OverflowException for a
                                    // negative value or one above uint.MaxValue.
                                    if (NewChunkLayoutID != 0 && (ImageInfo.SizeX == 0) && (ImageInfo.SizeY == 0))
                                    {
                                        Int64 value64 = 0;

                                        TempStatus = Elvimex_FactoryWrapper.EFactoryError.Success;
                                        TempStatus = Elvimex_FactoryWrapper.J_Camera_GetValueInt64(camera.CameraHandle, "ChunkWidth", ref value64);
                                        if (Elvimex_FactoryWrapper.EFactoryError.Success == TempStatus)
                                        {
                                            ImageInfo.SizeX = Convert.ToUInt32(value64);
                                        }

                                        TempStatus = Elvimex_FactoryWrapper.J_Camera_GetValueInt64(camera.CameraHandle, "ChunkHeight", ref value64);
                                        if (Elvimex_FactoryWrapper.EFactoryError.Success == TempStatus)
                                        {
                                            ImageInfo.SizeY = Convert.ToUInt32(value64);
                                        }

                                        TempStatus = Elvimex_FactoryWrapper.J_Camera_GetValueInt64(camera.CameraHandle, "ChunkOffsetX", ref value64);
                                        if (Elvimex_FactoryWrapper.EFactoryError.Success == TempStatus)
                                        {
                                            ImageInfo.OffsetX = Convert.ToUInt32(value64);
                                        }

                                        TempStatus = Elvimex_FactoryWrapper.J_Camera_GetValueInt64(camera.CameraHandle, "ChunkOffsetY", ref value64);
                                        if (Elvimex_FactoryWrapper.EFactoryError.Success == TempStatus)
                                        {
                                            ImageInfo.OffsetY = Convert.ToUInt32(value64);
                                        }

                                        TempStatus = Elvimex_FactoryWrapper.J_Camera_GetValueInt64(camera.CameraHandle, "ChunkPixelFormat", ref value64);
                                        if (Elvimex_FactoryWrapper.EFactoryError.Success == TempStatus)
                                        {
                                            // ChunkPixelFormat is cast straight to the enum, with
                                            // no translation step like the one applied to the
                                            // stream's format.
                                            ImageInfo.PixelFormat = (Elvimex_FactoryWrapper.EPixelFormatType)value64;
                                        }
                                    }
                                }

                                // Re-checked so a buffer that arrives while the thread is being
                                // stopped is requeued without being handed to HandleImage.
                                if (EnableThread)
                                {
                                    // With a limit set, frames after the limit (iFrameCounter
                                    // greater than AcquisitionCount) are requeued without being
                                    // delivered; the limiting frame itself is delivered.
                                    if (AcquisitionCount == 0 || AcquisitionCount == uint.MaxValue || iFrameCounter <= AcquisitionCount)
                                    {
                                        camera.HandleImage(ref ImageInfo);
                                    }
                                }

                                // Marked Empty before the buffer goes back to the stream.
                                ImageInfo.ImageStatus = Elvimex_FactoryWrapper.EImageStatus.Empty;
                                // Requeue buffer first
                                try
                                {
                                    // If the awaiting count does not fit a uint, the
                                    // OverflowException is swallowed and AwaitDelivery keeps its
                                    // earlier value; because this runs after HandleImage, the
                                    // handler sees the value set during the previous frame.
                                    ImageInfo.AwaitDelivery = Convert.ToUInt32(camera.NumFramesAwaitingDelivery);
                                }
                                catch (System.OverflowException)
                                {

                                }
                                // Returns the buffer to the stream so it can be filled again.
                                // After this, NewImageCondition is signalled only while
                                // camera.NumFramesAwaitingDelivery is above 0.
                                Elvimex_FactoryWrapper.J_DataStream_QueueBuffer(DataStreamHandle, DeviceEventData.NEW_BUFFER_BufferHandle);

                                // Now signal that theres a new image

                                if(camera.NumFramesAwaitingDelivery > 0)
                                    Elvimex_FactoryWrapper.J_Event_SignalCondition(NewImageCondition);

                            }
                        }
                        else
                        {
                            // Every listed case only breaks; other results fall through with no
                            // action.
                            switch (CondWaitResult)
                            {
                                // Wait Time out
                                case Elvimex_FactoryWrapper.ECondWaitResult.WaitTimeout:   // Wait time out
                                    {
                                        // OK - Does nothing now
                                        break;
                                    }

                                // Wait event
                                case Elvimex_FactoryWrapper.ECondWaitResult.WaitSignal:
                                    {
                                        // OK - Go next step

                                        break;
                                    }
                                case Elvimex_FactoryWrapper.ECondWaitResult.WaitExit:
                                    {
                                        // Time to exit untill next event.
                                        // Does nothing now
                                        break;
                                    }
                            }
                        }
                    }


                    // Runs once per pass, including passes where the wait timed out or failed.
                    ErrorCounter.UpdateCounter();
                }

                // Teardown order: detach chunk data, discard the output queue, unregister
                // NEW_BUFFER, close the event and condition, and only then set camera.StreamEvent,
                // so a thread waiting on that handle resumes after these calls have been made.
                Status = Elvimex_FactoryWrapper.J_Camera_DetachChunkData(camera.CameraHandle);
                if (Elvimex_FactoryWrapper.EFactoryError.Success != Status)
                {
                    camera.log.Error("Unable to Detach Chunk Information from nodemap.");
                }

                // Flush Output Queue
                Elvimex_FactoryWrapper.J_DataStream_FlushQueue(DataStreamHandle, Elvimex_FactoryWrapper.EAcqQueueType.OUTPUT_DISCARD);

                // Unregister event
                Elvimex_FactoryWrapper.J_DataStream_UnRegisterEvent(DataStreamHandle, Elvimex_FactoryWrapper.EDeviceEventType.NEW_BUFFER);

                // Close event
                Elvimex_FactoryWrapper.J_Event_Close(hEvent);
                hEvent = IntPtr.Zero;

                // Destroy condition object
                if (NewImageCondition != IntPtr.Zero)
                {
                    // The field is not reset to IntPtr.Zero afterwards, so a later call on the
                    // same object would skip the creation step at the top.
                    Elvimex_FactoryWrapper.J_Event_CloseCondition(NewImageCondition);
                }

                // exiting thread
                camera.StreamEvent.Set();
            }
        }

        /// <summary>
        /// Worker that waits for CONNECTION events from the camera, passes each event's status to
        /// camera.HandleConnectionStatus and restarts acquisition when the camera had it running.
        /// It follows the same wait, drain and teardown pattern as the GEV worker below.
        /// </summary>
        private class ConnectionStatusWork
        {
            /// <summary>
            /// Must be set before the thread starts: registration, unregistration and the final
            /// ConnectionEvent.Set use it directly, while only event dispatch checks it for null.
            /// </summary>
            public CCamera camera;
            /// <summary>
            /// Created by the thread if still IntPtr.Zero; it is passed to the event registration,
            /// and the loop also signals it itself to drain queued events.
            /// </summary>
            public IntPtr ConnectionCondition = IntPtr.Zero;
            public IntPtr CameraHandle = IntPtr.Zero;
            /// <summary>
            /// Polled once per loop pass, and checked again before each dispatch so no handler runs
            /// after a stop is requested.
            /// </summary>
            public bool EnableThread = true;
            /// <summary>
            /// Creates or reuses the condition, registers for CONNECTION events on
            /// camera.CameraHandle, loops on timed waits until EnableThread is false, then
            /// unregisters, closes the event and condition and sets camera.ConnectionEvent.
            /// </summary>
            public void ConnectionStatusThread()
            {
                uint uiTemp = 0;
                Elvimex_FactoryWrapper.EFactoryError Status;
                Elvimex_FactoryWrapper.ECondWaitResult CondWaitResult = Elvimex_FactoryWrapper.ECondWaitResult.WaitError;
                Elvimex_FactoryWrapper.DeviceEventData DeviceEventData = new Elvimex_FactoryWrapper.DeviceEventData();

                if (ConnectionCondition == IntPtr.Zero)
                {
                    Status = Elvimex_FactoryWrapper.J_Event_CreateCondition(ref ConnectionCondition);
                }
                IntPtr hEvent = IntPtr.Zero;
                // hEvent receives the handle that J_Event_GetData and J_Event_GetInfo read from in
                // the loop.
                Status = Elvimex_FactoryWrapper.J_Camera_RegisterEvent(camera.CameraHandle, Elvimex_FactoryWrapper.EDeviceEventType.CONNECTION, ConnectionCondition, out hEvent);
                while (EnableThread)
                {
                    // Lets wait for next event procucing
                    Status = Elvimex_FactoryWrapper.J_Event_WaitForCondition(ConnectionCondition, 1000, ref CondWaitResult);
                    // A failed wait skips straight to the queue check at the bottom of the loop.
                    if (Elvimex_FactoryWrapper.EFactoryError.Success == Status)
                    {
                        if (Elvimex_FactoryWrapper.ECondWaitResult.WaitSignal == CondWaitResult)
                        {
                            uiTemp = (uint)Marshal.SizeOf(typeof(Elvimex_FactoryWrapper.DeviceEventData));
                            // Reads one queued event into DeviceEventData.
                            Status = Elvimex_FactoryWrapper.J_Event_GetData(hEvent, out DeviceEventData, ref uiTemp);
                            if ((Elvimex_FactoryWrapper.EFactoryError.Success == Status) && EnableThread)
                            {
                                if (camera != null)
                                {
                                    camera.HandleConnectionStatus(camera, DeviceEventData.CONNECTION_Status);
                                    // StartAcquisition is called after every connection event
                                    // while _IsAcquisitionStartedInCamera is set, whatever
                                    // CONNECTION_Status value was reported.
                                    if (camera._IsAcquisitionStartedInCamera)
                                    {
                                        camera.StartAcquisition();
                                    }
                                }
                            }
                        }
                        else
                        {
                            // Every listed case only breaks.
                            switch (CondWaitResult)
                            {
                                // Wait Time out
                                case Elvimex_FactoryWrapper.ECondWaitResult.WaitTimeout:   // Wait time out
                                    {
                                        // OK - Does nothing now
                                        break;
                                    }
                                    

                                // Wait event
                                case Elvimex_FactoryWrapper.ECondWaitResult.WaitSignal:
                                    {
                                        // OK - Go next step

                                        break;
                                    }
                                case Elvimex_FactoryWrapper.ECondWaitResult.WaitExit:
                                    {
                                        // Time to exit untill next event.
                                        // Does nothing now
                                        break;
                                    }
                            }
                        }
                    }
                    // Re-signals the condition while events remain queued, so the next wait
                    // returns at once and reads one more. Example: three events queued under one
                    // signal: pass 1 reads one and sees 2 left, pass 2 reads one and sees 1 left,
                    // pass 3 reads the last and sees 0, so no further signal is raised.
                    Elvimex_FactoryWrapper.EventInfoData data = new Elvimex_FactoryWrapper.EventInfoData();
                    uiTemp = (uint)Marshal.SizeOf(typeof(Elvimex_FactoryWrapper.EventInfoData));
                    Status = Elvimex_FactoryWrapper.J_Event_GetInfo(hEvent, Elvimex_FactoryWrapper.EEventInfoID.NUM_ENTRYS_IN_QUEUE, out data, ref uiTemp);
                    if (Elvimex_FactoryWrapper.EFactoryError.Success == Status && data.NumEntriesInQueue > 0)
                    {
                        Elvimex_FactoryWrapper.J_Event_SignalCondition(ConnectionCondition);
                    }
                }

                // Unregister event
                Elvimex_FactoryWrapper.J_Camera_UnRegisterEvent(camera.CameraHandle, Elvimex_FactoryWrapper.EDeviceEventType.CONNECTION);

                // Close event
                Elvimex_FactoryWrapper.J_Event_Close(hEvent);
                // As in the stream worker, camera.ConnectionEvent is set only after the event is
                // unregistered and the event and condition are closed.
                hEvent = IntPtr.Zero;

                // Destroy condition object
                if (ConnectionCondition != IntPtr.Zero)
                {
                    // Closed even when the condition was supplied before the thread started; the
                    // field keeps its handle value afterwards.
                    Elvimex_FactoryWrapper.J_Event_CloseCondition(ConnectionCondition);
                }

                // exiting thread
                camera.ConnectionEvent.Set();
            }
        }

        /// <summary>
        /// Worker for GEV_EVENT_CMD events with the same wait, drain and teardown pattern as the
        /// connection worker, except that each event's payload is copied into a managed byte array
        /// and passed with its event ID, stream channel index, block ID and timestamp to
        /// camera.HandleGEVEvent.
        /// </summary>
        private class GEVEventWork
        {
            /// <summary>
            /// Must be set before the thread starts; registration and teardown dereference it
            /// without a null check.
            /// </summary>
            public CCamera camera;
            /// <summary>
            /// Passed to the registration for GEV_EVENT_CMD events and re-signalled by the loop
            /// while events remain queued.
            /// </summary>
            public IntPtr GEVEventCondition = IntPtr.Zero;
            public IntPtr CameraHandle = IntPtr.Zero;
            public bool EnableThread = true;
            /// <summary>
            /// Thread body; ends by setting camera.GEVEventEvent after unregistering and closing
            /// the event and condition.
            /// </summary>
            public void GEVEventThread()
            {
                uint uiTemp = 0;
                Elvimex_FactoryWrapper.EFactoryError Status = Elvimex_FactoryWrapper.EFactoryError.Success;
                Elvimex_FactoryWrapper.ECondWaitResult CondWaitResult = Elvimex_FactoryWrapper.ECondWaitResult.WaitError;
                Elvimex_FactoryWrapper.DeviceEventData DeviceEventData = new Elvimex_FactoryWrapper.DeviceEventData();
                if (GEVEventCondition == IntPtr.Zero)
                {
                    Status = Elvimex_FactoryWrapper.J_Event_CreateCondition(ref GEVEventCondition);
                }
                IntPtr hEvent = IntPtr.Zero;
                Status = Elvimex_FactoryWrapper.J_Camera_RegisterEvent(camera.CameraHandle, Elvimex_FactoryWrapper.EDeviceEventType.GEV_EVENT_CMD, GEVEventCondition, out hEvent);
                while (EnableThread)
                {
                    // Lets wait for next event procucing
                    Status = Elvimex_FactoryWrapper.J_Event_WaitForCondition(GEVEventCondition, 1000, ref CondWaitResult);
                    // A failed wait skips to the queue check at the end of the pass.
                    if (Elvimex_FactoryWrapper.EFactoryError.Success == Status)
                    {
                        if (Elvimex_FactoryWrapper.ECondWaitResult.WaitSignal == CondWaitResult)
                        {
                            uiTemp = (uint)Marshal.SizeOf(typeof(Elvimex_FactoryWrapper.DeviceEventData));
                            // Reads one queued event; the payload pointer and length in it are
                            // used immediately below.
                            Status = Elvimex_FactoryWrapper.J_Event_GetData(hEvent, out DeviceEventData, ref uiTemp);
                            if ((Elvimex_FactoryWrapper.EFactoryError.Success == Status) && EnableThread)
                            {
                                if (camera != null)
                                {
                                    // Array length comes from the event's declared data length; a
                                    // length of 0 yields an empty array and copies nothing.
                                    byte[] eventdata = new byte[DeviceEventData.GEV_EVENT_CMD_EventDataLength];
                                    // The payload field is a pointer, hence the unsafe cast to
                                    // IntPtr; copying into a managed array gives the handler data
                                    // that does not depend on native memory after this call.
                                    unsafe { Marshal.Copy((IntPtr)DeviceEventData.GEV_EVENT_CMD_EventData, eventdata, 0, eventdata.Length); }
                                    camera.HandleGEVEvent(camera,
                                                          DeviceEventData.GEV_EVENT_CMD_EventID,
                                                          DeviceEventData.GEV_EVENT_CMD_StreamChannelIndex,
                                                          DeviceEventData.GEV_EVENT_CMD_BlockID,
                                                          DeviceEventData.GEV_EVENT_CMD_Timestamp, 
                                                          eventdata);
                                }
                            }
                        }
                        else
                        {
                            // Every listed case only breaks.
                            switch (CondWaitResult)
                            {
                                // Wait Time out
                                case Elvimex_FactoryWrapper.ECondWaitResult.WaitTimeout:   // Wait time out
                                    {
                                        // OK - Does nothing now
                                        break;
                                    }

                                // Wait event
                                case Elvimex_FactoryWrapper.ECondWaitResult.WaitSignal:
                                    {
                                        // OK - Go next step
                                        break;
                                    }
                                case Elvimex_FactoryWrapper.ECondWaitResult.WaitExit:
                                    {
                                        // Time to exit untill next event.
                                        // Does nothing now
                                        break;
                                    }
                            }
                        }
                    }
                    // Same drain step as the connection worker: while the event queue still holds
                    // entries, the condition is signalled again so the next wait returns
                    // immediately.
                    Elvimex_FactoryWrapper.EventInfoData data = new Elvimex_FactoryWrapper.EventInfoData();
                    uiTemp = (uint)Marshal.SizeOf(typeof(Elvimex_FactoryWrapper.EventInfoData));
                    Status = Elvimex_FactoryWrapper.J_Event_GetInfo(hEvent, Elvimex_FactoryWrapper.EEventInfoID.NUM_ENTRYS_IN_QUEUE, out data, ref uiTemp);
                    if (Elvimex_FactoryWrapper.EFactoryError.Success == Status && data.NumEntriesInQueue > 0)
                    {
                        Elvimex_FactoryWrapper.J_Event_SignalCondition(GEVEventCondition);
                    }
                }

                // Unregister event
                Elvimex_FactoryWrapper.J_Camera_UnRegisterEvent(camera.CameraHandle, Elvimex_FactoryWrapper.EDeviceEventType.GEV_EVENT_CMD);

                // Close event
                Elvimex_FactoryWrapper.J_Event_Close(hEvent);
                hEvent = IntPtr.Zero;

                // Destroy condition object
                if (GEVEventCondition != IntPtr.Zero)
                {
                    // Closed even when the condition was supplied before the thread started.
                    Elvimex_FactoryWrapper.J_Event_CloseCondition(GEVEventCondition);
                }

                // exiting thread
                camera.GEVEventEvent.Set();
            }
        }

        /// <summary>
        /// Worker that applies a script's commands in list order on its own thread. The names
        /// #SLEEP, #STARTIMAGEACQUISITION and #STOPIMAGEACQUISITION are handled specially, matched
        /// after ToUpper; every other name is treated as a camera node to execute or set. Other
        /// threads can follow it through Progress and LastCommand.
        /// </summary>
        private class ScriptWork
        {
            /// <summary>
            /// Must be set before the thread starts; ModelName and InterfaceID are read from it
            /// without a null check even though later steps test it.
            /// </summary>
            public CCamera camera;
            public System.Threading.AutoResetEvent KillEvent = new System.Threading.AutoResetEvent(false);
            public IntPtr CameraHandle = IntPtr.Zero;
            /// <summary>
            /// Checked only before each pass over the list, not between commands, so clearing it
            /// does not interrupt a pass already running.
            /// </summary>
            public bool EnableThread = true;
            /// <summary>
            /// Reset to false at the start of ScriptThread and set true after one full pass, which
            /// ends the loop; the list therefore runs once per call.
            /// </summary>
            public bool ScriptDone = false;
            /// <summary>
            /// Percentage of commands processed, from 0 to 100; it is not reset when ScriptThread
            /// starts.
            /// </summary>
            public int Progress = 0;
            /// <summary>
            /// LastCommand is written only under this lock, so code reading it from another thread
            /// should take the same lock.
            /// </summary>
            public object LastCommandLockObject = new object();
            /// <summary>
            /// For acquisition commands it is set after the call returns; for feature commands it
            /// is set before the node is touched, so it names the command in progress.
            /// </summary>
            public CCamera.Command LastCommand;
            public Script script;
            /// <summary>
            /// Thread body; tags its log lines with the camera name, then runs the single pass over
            /// the command list.
            /// </summary>
            public void ScriptThread()
            {
                CNode Node = null;
                ScriptDone = false;

                ThreadContext.Properties["CameraName"] = string.Format("{0},{1}", camera.ModelName, camera.InterfaceID);

                while (EnableThread && !ScriptDone)
                {
                    int count = 0;
                    foreach (CCamera.Command command in script.CommandList)
                    {
                        // ToUpper makes the special names case-insensitive; the sleep value is
                        // parsed with Int32.Parse, which throws FormatException for non-numeric
                        // text.
                        if (command.FeatureName.ToUpper().Equals("#SLEEP"))
                        {
                            System.Threading.Thread.Sleep(Int32.Parse(command.FeatureValue));
                        }
                        else if (command.FeatureName.ToUpper().Equals("#STARTIMAGEACQUISITION"))
                        {
                            // Skipped silently when the camera is closed, though the command still
                            // counts toward Progress.
                            if (camera != null && camera.IsOpen)
                            {
                                // The value must split into exactly two parts, a boolean and an
                                // unsigned count; for example "true,10" calls
                                // StartImageAcquisition(true, 10). Any other part count skips the
                                // command and leaves LastCommand unchanged.
                                string[] acquisitionParams = command.FeatureValue.Split(',');
                                if (acquisitionParams.Length == 2)
                                {
                                    camera.StartImageAcquisition(Boolean.Parse(acquisitionParams[0]), UInt32.Parse(acquisitionParams[1]));
                                    lock (LastCommandLockObject)
                                    {
                                        LastCommand = command;
                                    }
                                }
                            }
                        }
                        else if (command.FeatureName.ToUpper().Equals("#STOPIMAGEACQUISITION"))
                        {
                            if (camera != null && camera.IsOpen)
                            {
                                // Runs only while the camera is open; LastCommand is updated after
                                // the stop call returns.
                                camera.StopImageAcquisition();
                                lock (LastCommandLockObject)
                                {
                                    LastCommand = command;
                                }
                            }
                        }
                        else
                        {
                            if (camera != null && camera.IsOpen)
                            {
                                lock (LastCommandLockObject)
                                {
                                    LastCommand = command;
                                }
                                // An unknown feature name gives null and the command is skipped
                                // without a log entry.
                                Node = camera.GetNode(command.FeatureName);
                                if (Node != null)
                                {
                                    try
                                    {
                                        // Command nodes are executed and FeatureValue is ignored;
                                        // any other node is assigned the value string. Exceptions
                                        // from either are logged as warnings and the script
                                        // carries on with the next command.
                                        if (Node.NodeType == Elvimex_FactoryWrapper.EConfNodeType.ICommand)
                                        {
                                            Node.ExecuteCommand();
                                        }
                                        else
                                        {
                                            Node.Value = command.FeatureValue;
                                        }
                                    }
                                    catch (Exception e)
                                    {
                                        camera.log.Warn(string.Format("ScriptThread Warning: {0}", e.Message));
                                    }
                                }
                            }
                        }
                        // Counts every command, skipped ones included, so Progress reaches 100
                        // after the last one. An empty list never enters the loop body, so no
                        // division by zero happens and Progress keeps its earlier value.
                        count++;
                        // Scales completion to 0..100; for example, 3 of 4 commands gives 75.
                        // Integer division rounds down.
                        Progress = (100 * count) / script.CommandList.Count;
                    }
                    ScriptDone = true;
                }
            }
        }
    }

    /// <summary>
    /// Contract for a form that can display log messages; each call carries a log type and the
    /// message text.
    /// </summary>
    public interface ILoggingForm
    {
        void LogMessage(ElvimexLog4netAppender.LogType logtype, string strText);
    }
}
