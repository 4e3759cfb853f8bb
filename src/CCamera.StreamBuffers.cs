using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Threading;
using System.Diagnostics;
using System.Collections.Generic;
using log4net;

namespace VeldaRio
{
  public partial class CCamera : IDisposable, ITaggedObject
  {
    /// <summary>
    /// Create and start the image display and storage thread.
    /// </summary>
    /// <param name="Channel">Channel number.</param>
    /// <param name="BufferSize">Size of the image plane. Note that padding is not included.</param>
    /// <param name="BufferCount">Total number of buffer containers used in the stream.</param>
    /// <param name="McIP">IP address in uint format for preferred multicast transport group.</param>
    /// <returns>Returns true for success and false for fail.</returns>
    private bool CreateStreamThread(uint Channel, uint BufferSize, uint BufferCount, uint McIP)
    {
            // A live thread means the stream is already running; only the acquisition count is
            // refreshed and no new stream or buffers are created.
            if (m_streamThread != null && m_streamThread.IsAlive == true)
            {
                // A finite count restarts frame counting from zero so the thread counts the new
                // run afresh; zero or UInt32.MaxValue keeps the current counter.
                if ((_AcquisitionCount > 0) && (_AcquisitionCount < UInt32.MaxValue))
                {
                    if (m_Work != null)
                    {
                        m_Work.iFrameCounter = 0;
                        m_Work.AcquisitionCount = _AcquisitionCount;
                        return true;
                    }
                }
                else
                {
                    if (m_Work != null)
                    {
                        m_Work.AcquisitionCount = _AcquisitionCount;
                    }
                    return true;
                }
            }

            // The stream and its parameters are set up only once; an existing handle is reused as
            // is.
            if (StreamHandle == IntPtr.Zero)
            {
                // A unicast stream is used when there is no multicast group and the camera is not
                // read-only, or for generic cameras whatever McIP holds; otherwise the stream
                // joins the multicast group given by McIP.
                if (McIP == 0 && bReadOnly == false)
                {
                    if (Elvimex_FactoryWrapper.J_Camera_CreateDataStream(CameraHandle, Channel, out StreamHandle) != Elvimex_FactoryWrapper.EFactoryError.Success)
                    {
                        return false;
                    }
                }
                else if (this.IsGeneric == true)
                {
                    if (Elvimex_FactoryWrapper.J_Camera_CreateDataStream(CameraHandle, Channel, out StreamHandle) != Elvimex_FactoryWrapper.EFactoryError.Success)
                    {
                        return false;
                    }
                }
                else
                {
                    if (Elvimex_FactoryWrapper.J_Camera_CreateDataStreamMc(CameraHandle, Channel, out StreamHandle, McIP) != Elvimex_FactoryWrapper.EFactoryError.Success)
                    {
                        return false;
                    }
                }

                Elvimex_FactoryWrapper.StreamParameterStruct parameter = new Elvimex_FactoryWrapper.StreamParameterStruct();

                // Notify resend command enable.
                if (true == this.EnablePacketResend)
                    parameter.CanResend = 1;
                else
                    parameter.CanResend = 0; // cannot resend
                uint uiDataSize = sizeof(uint);
                Elvimex_FactoryWrapper.J_DataStream_SetParam(StreamHandle, Elvimex_FactoryWrapper.EDataStreamParamCmd.CanResend, ref parameter, ref uiDataSize);


                // Notify request for incomplete image data frames.
                if (true == this.PassCorruptFrames)
                    parameter.PassCorruptFrames = 1;
                else
                    parameter.PassCorruptFrames = 0; // cannot return incomplete frames as frame complete events.
                uiDataSize = sizeof(uint);
                Elvimex_FactoryWrapper.J_DataStream_SetParam(StreamHandle, Elvimex_FactoryWrapper.EDataStreamParamCmd.PassCorruptFrames, ref parameter, ref uiDataSize);

                parameter.EnableWireSharkMode = EnableWireSharkMode;
                uiDataSize = sizeof(uint);
                Elvimex_FactoryWrapper.J_DataStream_SetParam(StreamHandle, Elvimex_FactoryWrapper.EDataStreamParamCmd.EnableWireSharkMode, ref parameter, ref uiDataSize);
            }

            // Try to get the payload size from the camera and override the specified parameter with this.
            Elvimex_FactoryWrapper.StreamInfoStruct infoStruct = new Elvimex_FactoryWrapper.StreamInfoStruct();
            // Whatever value is placed here is replaced when the call succeeds;
            // StreamDefinesPayloadSize stays false unless the stream reports the feature.
            uint uiInfoSize = 1;
            StreamDefinesPayloadSize = false;
            Elvimex_FactoryWrapper.EFactoryError Error = Elvimex_FactoryWrapper.J_DataStream_GetStreamInfo(StreamHandle, Elvimex_FactoryWrapper.EStreamInfoCmd.DEFINES_PAYLOADSIZE, ref infoStruct, ref uiInfoSize);

            // Check if the DataStream object defines the payload size which we can request.
            if (Error == Elvimex_FactoryWrapper.EFactoryError.Success)
            {
                // Check if the feature is available.
                StreamDefinesPayloadSize = infoStruct.DefinesPayloadSize;

                // Proceed with feature detect
                if (StreamDefinesPayloadSize == true)
                {
                    Elvimex_FactoryWrapper.StreamInfoStruct infoStructPayloadSize = new Elvimex_FactoryWrapper.StreamInfoStruct();

                    uiInfoSize = sizeof(UInt64);
                    Error = Elvimex_FactoryWrapper.J_DataStream_GetStreamInfo(StreamHandle, Elvimex_FactoryWrapper.EStreamInfoCmd.PAYLOAD_SIZE, ref infoStructPayloadSize, ref uiInfoSize);

                    // Select the StreamDefinesPayloadSize.
                    if ((Error == Elvimex_FactoryWrapper.EFactoryError.Success) && (infoStructPayloadSize.PayloadSize > 0))
                    {
                        // A payload size reported by the stream replaces the caller's BufferSize;
                        // a zero or failed query keeps the caller's value. Convert.ToUInt32 throws
                        // OverflowException when the payload does not fit in 32 bits.
                        BufferSize = System.Convert.ToUInt32(infoStructPayloadSize.PayloadSize);
                    }
                }
            }

            // Zero valid buffers means nothing can be acquired, so the stream is closed again.
            if (PrepareBuffer(BufferSize, BufferCount) == 0)
            {
                Elvimex_FactoryWrapper.J_DataStream_Close(StreamHandle);
                StreamHandle = IntPtr.Zero;
                return false;
            }

            if (StreamEvent == null)
            {
                StreamEvent = new AutoResetEvent(false);
            }
            else
            {
                // An event left signalled by an earlier thread exit is cleared so the wait in
                // TerminateStreamThread only sees this thread's exit.
                StreamEvent.Reset();
            }

            m_Work = new StreamWork();
            m_Work.DataStreamHandle = StreamHandle;
            m_Work.EnableThread = true;
            m_Work.camera = this;
            m_Work.iFrameCounter = 0;
            m_Work.AcquisitionCount = _AcquisitionCount;

            if (m_bIsGeneric == true)
            {
                m_streamThread = new Thread(new ThreadStart(m_Work.GenericStreamThread));
            }
            else
            {
                m_streamThread = new Thread(new ThreadStart(m_Work.StreamThread));
            }

            if (m_streamThread != null)
            {
                m_streamThread.Start();

                Stopwatch stopWatch = new Stopwatch();
                stopWatch.Start();
                // Waits at most one second for the worker to report that acquisition started;
                // after the timeout this method still returns true.
                while (m_Work.AcquisitionStarted == false && stopWatch.ElapsedMilliseconds < 1000)
                {
                    Thread.Sleep(1);
                }
            }
            else
            {
                Elvimex_FactoryWrapper.J_DataStream_Close(StreamHandle);
                StreamHandle = IntPtr.Zero;
                return false;
            }

        return true;
    }

    /// <summary>
    /// Terminate the current display and storage thread.
    /// </summary>
    /// <returns>Returns true for success and false for fail.</returns>
    private bool TerminateStreamThread()
    {
        if (StreamHandle == IntPtr.Zero)
        {
            return false;
        }

        // The thread is told to stop before the stop and exit-condition calls wake it, so it sees
        // EnableThread false when it returns from its wait.
        if (m_Work != null)
        {
            m_Work.EnableThread = false;
            if (m_Work.NewImageCondition != System.IntPtr.Zero)
            {
                Elvimex_FactoryWrapper.J_Event_ExitCondition(m_Work.NewImageCondition);
            }
            Elvimex_FactoryWrapper.J_DataStream_StopAcquisition(StreamHandle, Elvimex_FactoryWrapper.EAcqStopFlags.KILL);
            // Waits up to 15 seconds for the worker to signal StreamEvent on exit. On timeout the
            // event registration is removed and shutdown continues anyway.
            bool bThreadStopped = StreamEvent.WaitOne(15*1000);
            if (bThreadStopped == false)
            {
                Elvimex_FactoryWrapper.J_Camera_UnRegisterEvent(CameraHandle, Elvimex_FactoryWrapper.EDeviceEventType.GEV_EVENTDATA_CMD);
            }
        }

        // Keep a copy of the last image
        if (LastImageInfo.ImageBuffer != IntPtr.Zero)
        {
            // Make copy of the last image into pinned memory
            try
            {
                Elvimex_FactoryWrapper.ImageInfo ii = new Elvimex_FactoryWrapper.ImageInfo();  // Create new image info structure

                byte[] LastImageArray = new byte[LastImageInfo.ImageSize];
                System.Runtime.InteropServices.Marshal.Copy(LastImageInfo.ImageBuffer, LastImageArray, 0, Convert.ToInt32(LastImageInfo.ImageSize));

                // Only one pinned copy is kept per image; the earlier handle is freed so its array
                // can be collected.
                if (LastImageInfoGch.IsAllocated == true)
                    LastImageInfoGch.Free();        // Free handle before reallocating

                LastImageInfoGch = GCHandle.Alloc(LastImageArray, GCHandleType.Pinned);    // Pin place image is in memory and get the gc handle to it
                                                                                           // The garbage collector cannot relocate this any more

                ii.ImageBuffer = LastImageInfoGch.AddrOfPinnedObject();  // Set the image buffer pointer to the pinned copy
                ii.ImageSize = LastImageInfo.ImageSize;
                ii.SizeX = LastImageInfo.SizeX;
                ii.SizeY = LastImageInfo.SizeY;
                ii.OffsetX = LastImageInfo.OffsetX;
                ii.OffsetY = LastImageInfo.OffsetY;
                ii.PaddingX = LastImageInfo.PaddingX;
                ii.ImageStatus = LastImageInfo.ImageStatus;
                ii.PixelFormat = LastImageInfo.PixelFormat;
                ii.BlockID = LastImageInfo.BlockID;
                LastImageInfo = ii;  // Set the grabbed image info structure
            }
            catch (OutOfMemoryException)  // Out of memory error code
            {
            }
        }

        // Keep a copy of the last raw image
        if (LastRawImageInfo.ImageBuffer != IntPtr.Zero)
        {
            // Make copy of the last image into pinned memory
            try
            {
                Elvimex_FactoryWrapper.ImageInfo ii = new Elvimex_FactoryWrapper.ImageInfo();  // Create new image info structure

                byte[] LastRawImageArray = new byte[LastRawImageInfo.ImageSize];
                System.Runtime.InteropServices.Marshal.Copy(LastRawImageInfo.ImageBuffer, LastRawImageArray, 0, Convert.ToInt32(LastRawImageInfo.ImageSize));

                if (LastRawImageInfoGch.IsAllocated == true)
                    LastRawImageInfoGch.Free();        // Free handle before reallocating

                LastRawImageInfoGch = GCHandle.Alloc(LastRawImageArray, GCHandleType.Pinned);    // Pin place image is in memory and get the gc handle to it
                // The garbage collector cannot relocate this any more

                ii.ImageBuffer = LastRawImageInfoGch.AddrOfPinnedObject();  // Set the image buffer pointer to the pinned copy
                ii.ImageSize = LastRawImageInfo.ImageSize;
                ii.SizeX = LastRawImageInfo.SizeX;
                ii.SizeY = LastRawImageInfo.SizeY;
                ii.OffsetX = LastRawImageInfo.OffsetX;
                ii.OffsetY = LastRawImageInfo.OffsetY;
                ii.PaddingX = LastRawImageInfo.PaddingX;
                ii.ImageStatus = LastRawImageInfo.ImageStatus;
                ii.PixelFormat = LastRawImageInfo.PixelFormat;
                ii.BlockID = LastRawImageInfo.BlockID;
                LastRawImageInfo = ii;  // Set the grabbed image info structure
            }
            catch (OutOfMemoryException)  // Out of memory error code
            {
            }
        }

        // Buffers are revoked before the stream is closed, because revoking needs a valid stream
        // handle.
        UnPrepareBuffer();
        if (StreamHandle != IntPtr.Zero && m_Work != null)
        {
            Elvimex_FactoryWrapper.J_DataStream_Close(StreamHandle);
            StreamHandle = IntPtr.Zero;
        }

        // Free up alpha channel image memory
        if (IntPtr.Zero != ImageInfoAlphaChannel.ImageBuffer)
        {
            Elvimex_FactoryWrapper.J_Image_Free(ref ImageInfoAlphaChannel);
            ImageInfoAlphaChannel.ImageBuffer = System.IntPtr.Zero;
            // Freeing the alpha buffer lets the alpha display be set up again on the next start.
            AllowAlphaDisplay = true;
        }

        m_streamThread = null;

        return true;
    }

    /// <summary>
    /// Prepare the buffers.
    /// Allocate the memory for images and let the DataStream object know it.
    /// </summary>
    /// <param name="BufferSize">Size of the image plane. Note that padding is not included.</param>
    /// <param name="BufferCount">Total number of buffer containers used in the stream.</param>
    /// <returns>Returns the number of valid buffers.</returns>
    private int PrepareBuffer(uint BufferSize, uint BufferCount)
    {
        // Buffers already announced are reused; a second call allocates nothing even if the size
        // or count differ.
        if (m_iValidBuffers != 0)
        {
            return m_iValidBuffers;
        }

        // Allocation stops at the first failure, so fewer than BufferCount buffers may be
        // announced. The return value tells how many.
        for (int i = 0; i < (int)BufferCount; i++)
        {
            try
            {
                // Allocate pixel buffer memory. Increment with an offset needed to obtain
                // 16-byte memory alignment for optimal performance.
                byte[] imageBuffer = new byte[BufferSize + 15];

                // If you need to access the byte array, (e.g. for saving the data on disk)
                // you can do so via the native pointer.
                GCHandle gchImageBuffer = GCHandle.Alloc(imageBuffer, GCHandleType.Pinned);
                Int64 pBuffer = gchImageBuffer.AddrOfPinnedObject().ToInt64();
                // Alignment step: Increment pBuffer pointer with an offset determined by mod16.
                Int64 imageBufferAligned = pBuffer;
                // Rounds the pinned address up to the next 16-byte boundary; the 15 spare bytes
                // guarantee BufferSize bytes still fit after the shift. Example: an address ending
                // in 0x...0C gives iMod16 = 12, so it moves up 4 bytes to 0x...10.
                Int64 iMod16 = pBuffer & 0xF;
                if (iMod16 > 0)
                    imageBufferAligned = pBuffer + (16 - iMod16);
                IntPtr pAlignedBuffer = new IntPtr(imageBufferAligned);
                IntPtr hBuffer = IntPtr.Zero;
                // A failed buffer is unpinned here, and revoked once announced, because it was
                // never added to the lists that UnPrepareBuffer frees.
                if (Elvimex_FactoryWrapper.J_DataStream_AnnounceBuffer(StreamHandle, pAlignedBuffer, BufferSize, IntPtr.Zero, out hBuffer) != Elvimex_FactoryWrapper.EFactoryError.Success)
                {
                    gchImageBuffer.Free();
                    break;
                }
                //Queue Buffer
                if (Elvimex_FactoryWrapper.J_DataStream_QueueBuffer(StreamHandle, hBuffer) != Elvimex_FactoryWrapper.EFactoryError.Success)
                {
                    IntPtr pBufferBase = IntPtr.Zero, pHandleBase = IntPtr.Zero;
                    Elvimex_FactoryWrapper.J_DataStream_RevokeBuffer(StreamHandle, hBuffer, ref pBufferBase, ref pHandleBase);
                    gchImageBuffer.Free();
                    break;
                }
                AquBufferList.Add(gchImageBuffer);
                AquBufferIDList.Add(hBuffer);
                m_iValidBuffers++;
            }
            catch (OutOfMemoryException)  // Out of memory error code
            {
                break;
            }
        }

        return m_iValidBuffers;
    }

    /// Free the memory of queued buffers. allow DataStream object to dispose allocated buffer.
    /// <returns>Returns true for success and false for fail.</returns>
    private bool UnPrepareBuffer()
    {
        Elvimex_FactoryWrapper.EFactoryError Result = Elvimex_FactoryWrapper.EFactoryError.Success;
        IntPtr pBufferBase = IntPtr.Zero;
        IntPtr pHandleBase = IntPtr.Zero;

        // Pending buffers are first moved to the output queue and then discarded, so no buffer is
        // still queued when it is revoked.
        Result = Elvimex_FactoryWrapper.J_DataStream_FlushQueue(StreamHandle, Elvimex_FactoryWrapper.EAcqQueueType.INPUT_TO_OUTPUT);

        Result = Elvimex_FactoryWrapper.J_DataStream_FlushQueue(StreamHandle, Elvimex_FactoryWrapper.EAcqQueueType.OUTPUT_DISCARD);

        // AquBufferList and AquBufferIDList are filled in step, so index i refers to the same
        // buffer in both lists.
        for (int i = 0; i < m_iValidBuffers; i++)
        {

            Result = Elvimex_FactoryWrapper.J_DataStream_RevokeBuffer(StreamHandle, AquBufferIDList[i], ref pBufferBase, ref pHandleBase);
            GCHandle GCH = AquBufferList[i];
            if (GCH.IsAllocated == true)
                GCH.Free();
        }

        AquBufferList.Clear();
        AquBufferIDList.Clear();

        // Cleanup of heap collateral damage.
        System.GC.Collect();

        // Resetting the count lets the next PrepareBuffer allocate again.
        m_iValidBuffers = 0;

        return true;
    }


    /// \brief Stop image aquisition.
    /// This function calls StopImageAcquisitionEx and
    /// ignores any return value.
    public void StopImageAcquisition()
    {
        StopImageAcquisitionEx();
    }

    /// <summary>
    /// Stops the acquisition, terminates the stream thread and closes the view windows.
    /// The position and size of the live video window are stored before it is closed.
    /// </summary>
    /// <returns>EFactoryError value of the last performed close down step</returns>
    public Elvimex_FactoryWrapper.EFactoryError StopImageAcquisitionEx()
    {
        Elvimex_FactoryWrapper.EFactoryError FError = Elvimex_FactoryWrapper.EFactoryError.Success;

        // Terminate the thread running the acquisition loop
        FError = StopAcquisition();

            if (StreamHandle != IntPtr.Zero)
        {
            TerminateStreamThread();
        }

        if (WindowHandle != IntPtr.Zero)
        {
            // The window position is saved only for a top-level live window and only when
            // restoring it is enabled.
            if (_ChildWindowHandle == IntPtr.Zero && _RestoreLiveVideoWindow)
            {
                Elvimex_FactoryWrapper.RECT rect = new Elvimex_FactoryWrapper.RECT();
                FError = Elvimex_FactoryWrapper.J_Image_GetFrameWindowRect(WindowHandle, ref rect);
                if (FError == Elvimex_FactoryWrapper.EFactoryError.Success)
                {
                    // A rectangle with a zero or negative left or top edge is not saved, so the
                    // previously stored position is kept.
                    if (rect.Left > 0 && rect.Top > 0)
                    {
                        _LiveVideoWindowRectangle.X = rect.Left;
                        _LiveVideoWindowRectangle.Y = rect.Top;
                        // Width and height grow by how much the frame window changed since it was
                        // last read, so any size the user applied is kept relative to the stored
                        // rectangle.
                        _LiveVideoWindowRectangle.Width += (rect.Width - frameWindowReadFromVL.Width);
                        _LiveVideoWindowRectangle.Height += (rect.Height - frameWindowReadFromVL.Height);
                        frameWindowReadFromVL = rect;
                        SaveFrameWindow();
                    }
                }
                else
                {
                    // On failure the method returns early, so the windows stay open and
                    // _IsAcquisitionRunning stays unchanged.
                    return FError;
                }
            }

            // close live video active in the main view window
            FError = Elvimex_FactoryWrapper.J_Image_CloseViewWindow(WindowHandle);
            if (FError == Elvimex_FactoryWrapper.EFactoryError.Success)
            {
                // The handle is cleared only on success, so a failed close can be tried again.
                WindowHandle = IntPtr.Zero;
            }
            else
            {
                return FError;
            }
        }

        if (WindowHandle_AlphaChannel != IntPtr.Zero)
        {
            FError = Elvimex_FactoryWrapper.J_Image_CloseViewWindow(WindowHandle_AlphaChannel);
            if (FError == Elvimex_FactoryWrapper.EFactoryError.Success)
            {
                WindowHandle_AlphaChannel = IntPtr.Zero;
            }
            else
            {
                return FError;
            }
        }

        _IsAcquisitionRunning = false;

        // The result is that of the last step performed, so a failure in StopAcquisition is
        // overwritten by the window steps that follow.
        return FError;
    }
  }
}
