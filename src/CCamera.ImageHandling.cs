/*
 * Reads acquisition-stream statistics from the driver, runs a one-shot auto white balance, and
 * processes each acquired frame. HandleImage is the per-frame path. It hands the frame to
 * NewImageDelegate. If display is enabled, it then serves a pending white balance or save request,
 * relabels Bayer formats as mono when interpolation is off, records a copy, keeps a pinned raw
 * copy, applies LUT, rotation and flips, and draws the frame. Last it updates the counters.
 * ExecuteWhiteBalance and HandleImage share bProcessWhiteBalance and the AWB region fields: the
 * caller sets them and polls, and the frame thread measures one frame and clears the flag.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;
using System.Collections;
using System.Diagnostics;
using System.ComponentModel;
using static VeldaRio.Elvimex_FactoryWrapper;
using System.Reflection.Emit;
using log4net;
using log4net.Config;


namespace VeldaRio
{
    public partial class CCamera : ITaggedObject,IDisposable
    {
        #region Private Variables

        /// <summary>
        /// When true, the next frame that passes through the display branch of HandleImage is
        /// converted into ConvertedImageInfo with the current interpolation algorithm and gains,
        /// and the flag is then cleared, so one request yields one conversion. Frames handled while
        /// display during acquisition is off do not consume it.
        /// </summary>
        private bool SaveNextImage = false;




        #endregion

        #region Public Properties

        /// <summary>
        /// This flag is indicates if the acquisition engine is currently running?
        /// </summary>
        /// 
        [CategoryAttribute("Data Stream Info"),
        DisplayName("Data stream grabbing?"),
        DescriptionAttribute("This flag indicates if the acquisition engine is currently running?")]
        public bool IsGrabbing
        {
            get
            {
                // A zero StreamHandle means no data stream is open, and the property reports false
                // without calling the driver. Otherwise the status of the query is passed to
                // ThrowFactoryException before the field is read.
                if (StreamHandle != IntPtr.Zero)
                {
                    Elvimex_FactoryWrapper.StreamInfoStruct StreamInfo = new Elvimex_FactoryWrapper.StreamInfoStruct();
                    // The info size is given as the 8 bytes of a UInt64. Every counter below
                    // passes the same size except NumFramesQueued.
                    UInt32 InfoSize = sizeof(UInt64);
                    EFactoryError Status = J_DataStream_GetStreamInfo(StreamHandle, EStreamInfoCmd.ISGRABBING, ref StreamInfo, ref InfoSize);
                    ThrowFactoryException(Status);
                    return StreamInfo.IsGrabbing;
                }
                return false;
            }
        }

        /// <summary>
        /// This is the number of acquired frames since the last acquisition start.
        /// </summary>
        /// 
        [DisplayName("Number of frames delivered"),
        DescriptionAttribute("This is the number of acquired frames since the last acquisition start."),
        CategoryAttribute("Data Stream Info")]
        public UInt64 NumFramesDelivered
        {
            get
            {
                // Same pattern as IsGrabbing. With no stream the result is 0; otherwise the
                // NUMBER_OF_FRAMES_DELIVERED command fills a fresh StreamInfoStruct, and only its
                // matching field is returned.
                if (StreamHandle != IntPtr.Zero)
                {
                    Elvimex_FactoryWrapper.StreamInfoStruct StreamInfo = new Elvimex_FactoryWrapper.StreamInfoStruct();
                    UInt32 InfoSize = sizeof(UInt64);
                    EFactoryError Status = J_DataStream_GetStreamInfo(StreamHandle, EStreamInfoCmd.NUMBER_OF_FRAMES_DELIVERED, ref StreamInfo, ref InfoSize);
                    ThrowFactoryException(Status);
                    return StreamInfo.NumOfFramesDelivered;
                }
                return 0;
            }
        }


        /// <summary>
        /// This is the number of lost frames due to a queue under-run.
        /// If the application is not emptying the acquisition queue
        /// as fast as the queue gets filled then the newly acquired
        /// frames will be dropped and this value will be increased by 1.
        /// </summary>
        /// 
        [DescriptionAttribute("This is the number of lost frames due to a queue under-run. If the application is not emptying the acquisition queue as fast as the queue gets filled then the newly acquired frames will be dropped and this value will be increased by 1."),
        DisplayName("Number of frames lost"),
        CategoryAttribute("Data Stream Info")]
        public UInt64 NumFramesLost
        {
            get
            {
                // Frames lost to queue underrun are read the same way, and the result is 0 when no
                // stream is open.
                if (StreamHandle != IntPtr.Zero)
                {
                    Elvimex_FactoryWrapper.StreamInfoStruct StreamInfo = new Elvimex_FactoryWrapper.StreamInfoStruct();
                    UInt32 InfoSize = sizeof(UInt64);
                    EFactoryError Status = J_DataStream_GetStreamInfo(StreamHandle, EStreamInfoCmd.NUM_UNDERRUN, ref StreamInfo, ref InfoSize);
                    ThrowFactoryException(Status);
                    return StreamInfo.NumOfFramesLostQueueUnderrun;
                }
                return 0;

            }
        }

        /// <summary>
        ///  This is the number of frame buffers that have been announced to the acquisition engine using J_DataStream_AnnounceBuffer().
        ///  This will be the maximum number of frame buffers in the system at any point in time.
        /// </summary>
        /// 
        [DescriptionAttribute("This is the number of frame buffers that have been announced to the acquisition engine using J_DataStream_AnnounceBuffer(). This will be the maximum number of frame buffers in the system at any point in time."),
        CategoryAttribute("Data Stream Info"),
        DisplayName("Number of buffers announced")]
        public UInt64 NumBuffersAnnounced
        {
            get
            {
                // The announced-buffer count comes from the same struct and command pattern, and
                // the result is 0 without a stream.
                if (StreamHandle != IntPtr.Zero)
                {
                    Elvimex_FactoryWrapper.StreamInfoStruct StreamInfo = new Elvimex_FactoryWrapper.StreamInfoStruct();
                    UInt32 InfoSize = sizeof(UInt64);
                    EFactoryError Status = J_DataStream_GetStreamInfo(StreamHandle, EStreamInfoCmd.NUMBER_OF_FRAMES_ANNOUNCED, ref StreamInfo, ref InfoSize);
                    ThrowFactoryException(Status);
                    return StreamInfo.NumOfBuffersAnnounced;
                }
                return 0;

            }
        }


        /// <summary>
        ///  Number of frames queued for acquisition
        /// </summary>
        ///
        [CategoryAttribute("Data Stream Info"),
        DisplayName("Number of frames queued"),
        DescriptionAttribute("This is the number of frame buffers available and ready for image acquisition. When a new frame is acquired then it will be moved from this queue into the delivery queue and this value will be decreased by 1. The application can return the frame buffer to this queue using J_DataStream_QueueBuffer() after handling the new image delivery.")]
        public UInt64 NumFramesQueued
        {
            get
            {
                if (StreamHandle != IntPtr.Zero)
                {
                    Elvimex_FactoryWrapper.StreamInfoStruct StreamInfo = new Elvimex_FactoryWrapper.StreamInfoStruct();
                    // This query gives the pointer size as the info size: 8 bytes in a 64-bit
                    // process and 4 in a 32-bit one.
                    UInt32 InfoSize = (UInt32)IntPtr.Size;
                    EFactoryError Status = J_DataStream_GetStreamInfo(StreamHandle, EStreamInfoCmd.NUMBER_OF_FRAMES_QUEUED, ref StreamInfo, ref InfoSize);
                    // A failed query here is logged as a warning and reported as 0, instead of
                    // being passed to ThrowFactoryException as the counters above do.
                    if (Status != EFactoryError.Success)
                    {
                        log.Warn("Error with StreamInfo.NumOfFramesAwaitingDelivery.");
                        return 0;
                    }

                    return StreamInfo.NumOfFramesQueued;

                }
                return 0;
            }
        }


        /// <summary>
        ///  This is the number of frames that have been put into the delivery queue and are ready to be read and processed by the application.
        ///  When the application gets the image using J_Event_GetData() then the frame buffer will automatically be removed from this delivery queue
        ///  and the application then have to manually call J_DataStream_QueueBuffer() to return the buffer to the acquisition queue again.
        /// </summary>
        /// 
        [CategoryAttribute("Data Stream Info"),
        DescriptionAttribute("This is the number of frames that have been put into the delivery queue and are ready to be read and processed by the application. When the application gets the image using J_Event_GetData() then the frame buffer will automatically be removed from this delivery queue and the application then have to manually call J_DataStream_QueueBuffer() to return the buffer to the acquisition queue again."),
        DisplayName("Number of frames awaiting delivery")]
        public UInt64 NumFramesAwaitingDelivery
        {
            get
            {
                if (StreamHandle != IntPtr.Zero)
                {
                    Elvimex_FactoryWrapper.StreamInfoStruct StreamInfo = new Elvimex_FactoryWrapper.StreamInfoStruct();
                    UInt32 InfoSize = sizeof(UInt64);
                    EFactoryError Status = J_DataStream_GetStreamInfo(StreamHandle, EStreamInfoCmd.NUMBER_OF_FRAMES_AWAIT_DELIVERY, ref StreamInfo, ref InfoSize);
                    // A failed query is tried once more with the same arguments. Only if the
                    // second call also fails is a warning logged and 0 returned. HandleImage reads
                    // this property for every displayed frame when SkipImageDisplayWhenBusy is
                    // set, so a double failure there yields 0 and the frame is shown.
                    if (Status != EFactoryError.Success)
                    {
                        Status = J_DataStream_GetStreamInfo(StreamHandle, EStreamInfoCmd.NUMBER_OF_FRAMES_AWAIT_DELIVERY, ref StreamInfo, ref InfoSize);
                        if (Status != EFactoryError.Success)
                        {
                            log.Warn("Error with StreamInfo.NumOfFramesAwaitingDelivery.");
                            return 0;
                        }
                    }
                    return StreamInfo.NumOfFramesAwaitingDelivery;

                }
                return 0;
            }
        }

        /// <summary>
        /// This is the number of frames which have been added to the delivery queue despite the fact that they are missing one or more packets. 
        /// This will only happen if the EDataStreamParamCmd.PassCorruptFrames parameter has been set to true using J_DataStream_SetStreamParam().
        /// </summary>
        /// 
        [DescriptionAttribute("This is the number of frames which have been added to the delivery queue despite the fact that they are missing one or more packets. This will only happen if the EDataStreamParamCmd.PassCorruptFrames parameter has been set to true using J_DataStream_SetStreamParam()."),
        DisplayName("Number of frames corrupt on delivery"),
        CategoryAttribute("Data Stream Info")]
        public UInt64 NumFramesCorruptOnDelivery
        {
            get
            {
                // A generic camera (IsGeneric) is never asked for this counter and reports 0, as
                // does a closed stream.
                if (StreamHandle != IntPtr.Zero && !IsGeneric)
                {
                    Elvimex_FactoryWrapper.StreamInfoStruct StreamInfo = new Elvimex_FactoryWrapper.StreamInfoStruct();
                    UInt32 InfoSize = sizeof(UInt64);
                    EFactoryError Status = J_DataStream_GetStreamInfo(StreamHandle, EStreamInfoCmd.NUMBER_OF_FRAMES_CORRUPT_ON_DELIEVRY, ref StreamInfo, ref InfoSize);
                    // The query is retried once. When both calls fail, an error is logged and the
                    // NumOfFramesCorruptOnDelivery field is returned as it stands after the calls.
                    if (Status != EFactoryError.Success)
                    {
                        Status = J_DataStream_GetStreamInfo(StreamHandle, EStreamInfoCmd.NUMBER_OF_FRAMES_CORRUPT_ON_DELIEVRY, ref StreamInfo, ref InfoSize);
                        if (Status != EFactoryError.Success)
                        {
                            log.Error("Error with StreamInfo.NumOfFramesCorruptOnDelivery.");
                        }
                    }
                    return StreamInfo.NumOfFramesCorruptOnDelivery;
                }
                return 0;
            }
        }


        #endregion


        #region White Balancing

        /// <summary>
        /// Set by ExecuteWhiteBalance on the caller's thread and cleared by HandleImage after one
        /// frame has been measured; the two methods coordinate through this flag.
        /// </summary>
        private bool bProcessWhiteBalance = false;
        /// <summary>
        /// Region for the white-balance average, in pixels. The offsets give the top-left corner,
        /// and width and height extend right and down from it.
        /// </summary>
        private int AWB_XOffset;
        private int AWB_YOffset;
        private int AWB_Width;
        private int AWB_Height;

        /// <summary>
        /// Sets the red, green and blue gains and stores them for Bayer cameras.
        /// </summary>
        public void SetGain(uint redGain, uint greenGain, uint blueGain)
        {
            // HandleImage reads rgbSetting on every displayed or saved frame, so new gains take
            // effect from the next frame.
            rgbSetting.RGain = redGain;
            rgbSetting.GGain = greenGain;
            rgbSetting.BGain = blueGain;

            if (_IsBayerCamera)
            {
                // Gains are written to disk only for Bayer cameras. There is one XML file per
                // camera, keyed by MAC address, in the folder named by the ELVIMEX_SDK_DATA
                // environment variable.
                RGBSettings.SaveSettings(ref rgbSetting, Environment.GetEnvironmentVariable("ELVIMEX_SDK_DATA") + "\\RGB_" + _MACAddress + ".xml");
            }
        }

        /// <summary>
        /// Gets the current red, green and blue gains.
        /// </summary>
        public void GetGain(ref uint redGain, ref uint greenGain, ref uint blueGain)
        {
            // Returns the values held in rgbSetting, whether they came from SetGain or from
            // ProcessWhiteBalance. Nothing is read back from the settings file here.
            redGain = rgbSetting.RGain;
            greenGain = rgbSetting.GGain;
            blueGain = rgbSetting.BGain;
        }
        
        // ACTUAL AWB FUNCTION; 
        private bool ProcessWhiteBalance(ref ImageInfo ImageInfo)
        {
            ImageInfo ConvertedImageInfo = new ImageInfo();
            // RECT takes left, top, right and bottom, so the right and bottom edges are offset
            // plus size. Offsets 100 and 50 with width 200 and height 100 give (100, 50, 300,
            // 150).
            RECT AOI = new RECT(AWB_XOffset, AWB_YOffset, (AWB_XOffset+AWB_Width), (AWB_YOffset+AWB_Height));
            PixelValue AverageColor = new PixelValue();
            
            // Malloc for RGB image buffer;
            if (EFactoryError.Success != J_Image_Malloc(ref ImageInfo, ref ConvertedImageInfo))
            {
                // Only a failed allocation returns false. Nothing has been allocated at that
                // point, so there is nothing to free.
                return false;
            }

            // The raw frame is converted with equal gains of 4096 for red, green and blue, so the
            // averages are measured without the gains currently in rgbSetting.
            if (EFactoryError.Success == J_Image_FromRawToImage(ref ImageInfo, ref ConvertedImageInfo,
                                                                 EColorInterpolationAlgorithm.BayerStandard,
                                                                 4096, 4096, 4096) &&
                EFactoryError.Success == J_Image_GetAverage(ref ConvertedImageInfo, ref AOI, ref AverageColor) &&
                0 != AverageColor.BGR48_R && 0 != AverageColor.BGR48_B)
            {
                // Green is the reference and is kept at 4096. Red and blue are scaled to match it.
                // For example, with a green average of 1000 and a red average of 800, the red gain
                // is 1000*4096/800 = 5120. A region with no red or no blue leaves the gains as
                // they are.
                SetGain((uint)((AverageColor.BGR48_G * 4096) / AverageColor.BGR48_R),
                        4096,
                        (uint)((AverageColor.BGR48_G * 4096) / AverageColor.BGR48_B));
            }

            // The converted buffer is released whether or not conversion and averaging succeeded,
            // and true is returned in both cases. HandleImage ignores the result and clears the
            // request either way.
            J_Image_Free(ref ConvertedImageInfo);
            return true;
        }
        

        /// <summary>
        /// Requests a white balance over the given region and blocks the calling thread until the
        /// acquisition thread has measured one frame or five seconds pass. When acquisition is not
        /// running, it returns at once and does not store the region.
        /// </summary>
        public void ExecuteWhiteBalance(int AWBXOffset, int AWBYOffset, int AWBWidth, int AWBHeight)
        {
            if (!_IsAcquisitionRunning) return;

            this.AWB_XOffset = AWBXOffset;
            this.AWB_YOffset = AWBYOffset;
            this.AWB_Width = AWBWidth;
            this.AWB_Height = AWBHeight;

            // The request is raised after the region is stored. HandleImage reads the region when
            // it sees this flag.
            this.bProcessWhiteBalance = true;

            Stopwatch WaitStopwatch = new Stopwatch();
            WaitStopwatch.Start();

            // Polls every 10 ms. HandleImage clears the flag only inside its display branch, so if
            // display during acquisition is disabled or no frames arrive, this loop ends on the
            // 5000 ms limit and the flag stays set for a later frame.
            while (this.bProcessWhiteBalance && WaitStopwatch.ElapsedMilliseconds < 5000)
            {
                Thread.Sleep(10);
            }

        } //Execute white balance


        #endregion

        #region Event related procedures

        public event ConnectionStatusCallBack NewConnectionStatusDelegate;

        /// <summary>
        /// This is the event handler used when new images are acquired.
        /// </summary>
        // This function is responsible for dealing with an image after the camera has acquired it.
        private void HandleImage(ref ImageInfo ImageInfo)
        {
            bool bAlphaChannel = false;

            // The frame goes to NewImageDelegate first, by reference, before any relabelling, LUT,
            // rotation or flip. A handler therefore sees the image as delivered, and any change it
            // makes to ImageInfo carries into the steps below.
            if (this.NewImageDelegate != null)
                this.NewImageDelegate(ref ImageInfo);

            // Everything from white balance to display runs only when display during acquisition
            // is enabled. With it off, a frame only updates the counters at the end: recording,
            // the last raw copy, and pending white balance or save requests are not served.
            if (m_bEnableDisplayDuringAcquisition)
            {
                #region Check AlphaChannel and White Balance
                // Formats with an alpha channel are noted here so that the multispectral display
                // further down can extract that channel and show it in its own window.
                switch (ImageInfo.PixelFormat)
                {
                    case EPixelFormatType.PFNC_PIX_RGBa8:
                    case EPixelFormatType.PFNC_PIX_BGRa8:
                    case EPixelFormatType.PFNC_PIX_RGBA10_PACKED:
                    case EPixelFormatType.PFNC_PIX_RGBA12_PACKED:
                    case EPixelFormatType.PFNC_PIX_RGBa10:
                    case EPixelFormatType.PFNC_PIX_RGBa12:
                    case EPixelFormatType.PFNC_PIX_RGBa14:
                    case EPixelFormatType.PFNC_PIX_RGBa16:
                        bAlphaChannel = true;
                        break;

                    default:
                        break;
                }

                // White balance is measured on this frame before the Bayer-to-mono relabelling
                // below, so the conversion still sees the Bayer format. The flag is cleared even
                // when ProcessWhiteBalance returns false, which ends the wait in
                // ExecuteWhiteBalance.
                if (bProcessWhiteBalance)
                {
                    this.ProcessWhiteBalance(ref ImageInfo);
                    this.bProcessWhiteBalance = false;
                }

                #region Raw Changes

                // With colour interpolation off, Bayer formats are relabelled as mono of the same
                // bit depth and packing; for example, BAYRG12_PACKED becomes MONO12_PACKED, so the
                // mosaic is shown as a grey image. Only the format field changes and the pixel
                // bytes are untouched. Recording, the raw copy, the display and LastImageInfo all
                // see the new format.
                if (!b_ColorInterpolate)
                {
                    switch (ImageInfo.PixelFormat)
                    {
                        case EPixelFormatType.PFNC_PIX_BAYGR8:
                        case EPixelFormatType.PFNC_PIX_BAYRG8:
                        case EPixelFormatType.PFNC_PIX_BAYGB8:
                        case EPixelFormatType.PFNC_PIX_BAYBG8:
                        case EPixelFormatType.ELVIMEX_PIX_BAYGR8:
                        case EPixelFormatType.ELVIMEX_PIX_BAYRG8:
                        case EPixelFormatType.ELVIMEX_PIX_BAYGB8:
                        case EPixelFormatType.ELVIMEX_PIX_BAYBG8:
                            ImageInfo.PixelFormat = EPixelFormatType.ELVIMEX_PIX_MONO8;
                            break;

                        case EPixelFormatType.PFNC_PIX_BAYGR10:
                        case EPixelFormatType.PFNC_PIX_BAYRG10:
                        case EPixelFormatType.PFNC_PIX_BAYGB10:
                        case EPixelFormatType.PFNC_PIX_BAYBG10:
                        case EPixelFormatType.ELVIMEX_PIX_BAYGR10:
                        case EPixelFormatType.ELVIMEX_PIX_BAYRG10:
                        case EPixelFormatType.ELVIMEX_PIX_BAYGB10:
                        case EPixelFormatType.ELVIMEX_PIX_BAYBG10:
                            ImageInfo.PixelFormat = EPixelFormatType.ELVIMEX_PIX_MONO10;
                            break;

                        // The PFNC 10P names and all 10-bit PACKED names map to MONO10_PACKED;
                        // only the ELVIMEX 10P names map to MONO10P. The 12-bit cases below follow
                        // the same split.
                        case EPixelFormatType.PFNC_PIX_BAYBG10P:
                        case EPixelFormatType.PFNC_PIX_BAYGB10P:
                        case EPixelFormatType.PFNC_PIX_BAYGR10P:
                        case EPixelFormatType.PFNC_PIX_BAYRG10P:
                        case EPixelFormatType.PFNC_PIX_BAYGR10_PACKED:
                        case EPixelFormatType.PFNC_PIX_BAYRG10_PACKED:
                        case EPixelFormatType.PFNC_PIX_BAYGB10_PACKED:
                        case EPixelFormatType.PFNC_PIX_BAYBG10_PACKED:
                        case EPixelFormatType.ELVIMEX_PIX_BAYGR10_PACKED:
                        case EPixelFormatType.ELVIMEX_PIX_BAYRG10_PACKED:
                        case EPixelFormatType.ELVIMEX_PIX_BAYGB10_PACKED:
                        case EPixelFormatType.ELVIMEX_PIX_BAYBG10_PACKED:
                            ImageInfo.PixelFormat = EPixelFormatType.ELVIMEX_PIX_MONO10_PACKED;
                            break;

                        case EPixelFormatType.ELVIMEX_PIX_BAYBG10P:
                        case EPixelFormatType.ELVIMEX_PIX_BAYGB10P:
                        case EPixelFormatType.ELVIMEX_PIX_BAYGR10P:
                        case EPixelFormatType.ELVIMEX_PIX_BAYRG10P:
                            ImageInfo.PixelFormat = EPixelFormatType.ELVIMEX_PIX_MONO10P;
                            break;

                        case EPixelFormatType.PFNC_PIX_BAYGR12:
                        case EPixelFormatType.PFNC_PIX_BAYRG12:
                        case EPixelFormatType.PFNC_PIX_BAYGB12:
                        case EPixelFormatType.PFNC_PIX_BAYBG12:
                        case EPixelFormatType.ELVIMEX_PIX_BAYGR12:
                        case EPixelFormatType.ELVIMEX_PIX_BAYRG12:
                        case EPixelFormatType.ELVIMEX_PIX_BAYGB12:
                        case EPixelFormatType.ELVIMEX_PIX_BAYBG12:
                            ImageInfo.PixelFormat = EPixelFormatType.ELVIMEX_PIX_MONO12;
                            break;

                        case EPixelFormatType.PFNC_PIX_BAYGR12_PACKED:
                        case EPixelFormatType.PFNC_PIX_BAYRG12_PACKED:
                        case EPixelFormatType.PFNC_PIX_BAYGB12_PACKED:
                        case EPixelFormatType.PFNC_PIX_BAYBG12_PACKED:
                        case EPixelFormatType.PFNC_PIX_BAYBG12P:
                        case EPixelFormatType.PFNC_PIX_BAYGB12P:
                        case EPixelFormatType.PFNC_PIX_BAYGR12P:
                        case EPixelFormatType.PFNC_PIX_BAYRG12P:
                        case EPixelFormatType.ELVIMEX_PIX_BAYGR12_PACKED:
                        case EPixelFormatType.ELVIMEX_PIX_BAYRG12_PACKED:
                        case EPixelFormatType.ELVIMEX_PIX_BAYGB12_PACKED:
                        case EPixelFormatType.ELVIMEX_PIX_BAYBG12_PACKED:
                            ImageInfo.PixelFormat = EPixelFormatType.ELVIMEX_PIX_MONO12_PACKED;
                            break;

                        case EPixelFormatType.ELVIMEX_PIX_BAYBG12P:
                        case EPixelFormatType.ELVIMEX_PIX_BAYGB12P:
                        case EPixelFormatType.ELVIMEX_PIX_BAYGR12P:
                        case EPixelFormatType.ELVIMEX_PIX_BAYRG12P:
                            ImageInfo.PixelFormat = EPixelFormatType.ELVIMEX_PIX_MONO12P;
                            break;

                        case EPixelFormatType.PFNC_PIX_BAYGR16:
                        case EPixelFormatType.PFNC_PIX_BAYRG16:
                        case EPixelFormatType.PFNC_PIX_BAYGB16:
                        case EPixelFormatType.PFNC_PIX_BAYBG16:
                        case EPixelFormatType.ELVIMEX_PIX_BAYGR16:
                        case EPixelFormatType.ELVIMEX_PIX_BAYRG16:
                        case EPixelFormatType.ELVIMEX_PIX_BAYGB16:
                        case EPixelFormatType.ELVIMEX_PIX_BAYBG16:
                            ImageInfo.PixelFormat = EPixelFormatType.ELVIMEX_PIX_MONO16;
                            break;

                        // Non-Bayer formats, and any Bayer format not listed, keep their pixel
                        // format.
                        default:
                            break;
                    }
                }

                #endregion //Raw Changes

                #endregion //Whitebalance and RawtoRGB

                #region SaveNextImage

                if (SaveNextImage)
                {
                    // The buffer for ConvertedImageInfo is allocated from this frame's size and
                    // format, and the frame is then converted into it with the display's
                    // interpolation algorithm and gains.
                    J_Image_Malloc(ref ImageInfo, ref ConvertedImageInfo);
                    J_Image_FromRawToImage(ref ImageInfo, ref ConvertedImageInfo, myColorInterpolationAlgorithm, rgbSetting.RGain, rgbSetting.GGain, rgbSetting.BGain);
                    SaveNextImage = false;
                }

                #endregion //SaveNextImage

                #region Start of Image Recording Check

                // Recording state, _RecordedImageList and its parallel list of GC handles are
                // changed only under _RecordedImagesLock. Other code that takes the same lock sees
                // both lists change together.
                lock (this._RecordedImagesLock)
                {
                    if (this._ImageRecordingRunning == true)
                    {
                        bool bypassRecording = false;

                        // With _ImagesSkipCount = 2, the skip counter goes from 0 to 1 (skip) and
                        // from 1 to 2 (skip). On the next frame it resets to 0 and that frame is
                        // recorded, so every third frame is kept.
                        if (_ImagesSkipCount > 0)
                        {
                            if (_ImagesSkippedCount < _ImagesSkipCount)
                            {
                                bypassRecording = true;
                                _ImagesSkippedCount++;
                            }
                            else
                            {
                                _ImagesSkippedCount = 0;
                            }
                        }

                        if (bypassRecording == false)
                        {
                            // Only the metadata is copied here, field by field. The recorded entry
                            // gets its own copy of the pixels below instead of sharing ImageBuffer
                            // with the incoming frame.
                            ImageInfo RecordedImageInfo = new ImageInfo();

                            RecordedImageInfo.PixelFormat = ImageInfo.PixelFormat;
                            RecordedImageInfo.SizeX = ImageInfo.SizeX;
                            RecordedImageInfo.SizeY = ImageInfo.SizeY;
                            RecordedImageInfo.ImageSize = ImageInfo.ImageSize;
                            RecordedImageInfo.OffsetX = ImageInfo.OffsetX;
                            RecordedImageInfo.OffsetY = ImageInfo.OffsetY;
                            RecordedImageInfo.PaddingX = ImageInfo.PaddingX;
                            RecordedImageInfo.ImageStatus = ImageInfo.ImageStatus;
                            RecordedImageInfo.TimeStamp = ImageInfo.TimeStamp;
                            RecordedImageInfo.MissingPackets = ImageInfo.MissingPackets;
                            RecordedImageInfo.AwaitDelivery = ImageInfo.AwaitDelivery;
                            RecordedImageInfo.BlockID = ImageInfo.BlockID;

                            byte[] ImageDataArray = null;
                            try
                            {
                                // When the array for a frame cannot be allocated, recording ends.
                                // The target count is lowered to the number already stored, and
                                // the done callback below is raised.
                                ImageDataArray = new byte[ImageInfo.ImageSize];
                            }
                            catch (OutOfMemoryException)
                            {
                                this._ImagesToBeRecordedCount = this._TotalRecordedImageCount;
                                this._ImageRecordingRunning = false;
                                ImageDataArray = null;
                            }
                            // The array is pinned so its address stays fixed while
                            // RecordedImageInfo.ImageBuffer points into it. The handle is stored
                            // alongside the image so it can be freed later, which unpins the array
                            // and lets the collector reclaim it.
                            if (ImageDataArray != null)
                            {
                                // copy image to array...
                                Marshal.Copy(ImageInfo.ImageBuffer, ImageDataArray, 0, Convert.ToInt32(ImageInfo.ImageSize));

                                // allocated the GC handle in a way that we can access it later
                                GCHandle gch = GCHandle.Alloc(ImageDataArray, GCHandleType.Pinned);

                                // assign adress of array to image object
                                RecordedImageInfo.ImageBuffer = gch.AddrOfPinnedObject();

                                switch (this._AsyncImageRecordingMode)
                                {
                                    // List mode appends every recorded frame and counts it toward
                                    // _ImagesToBeRecordedCount.
                                    case AsyncImageRecordingMode.List:
                                        this._RecordedImageList.Add(RecordedImageInfo);
                                        this._RecordedImageListGCHandles.Add(gch);
                                        this._TotalRecordedImageCount += 1;
                                        break;

                                    case AsyncImageRecordingMode.CyclicBuffer:
                                        // Cyclic mode appends until the list holds
                                        // _ImagesToBeRecordedCount entries. After that, each new
                                        // frame drops the oldest entry and frees its handle, so
                                        // both lists keep the same length and order. With a target
                                        // of 3, frames 1 to 3 are appended, and frame 4 removes
                                        // frame 1, leaving 2, 3, 4. _TotalRecordedImageCount stops
                                        // growing once the buffer is full.
                                        if (_ImagesToBeRecordedCount > _RecordedImageList.Count)
                                        {
                                            this._RecordedImageList.Add(RecordedImageInfo);
                                            this._RecordedImageListGCHandles.Add(gch);
                                            this._TotalRecordedImageCount += 1;
                                        }
                                        else
                                        {
                                            this._RecordedImageList.RemoveAt(0);
                                            this._RecordedImageList.Add(RecordedImageInfo);
                                            GCHandle rgch = this._RecordedImageListGCHandles[0];
                                            rgch.Free();
                                            this._RecordedImageListGCHandles.RemoveAt(0);
                                            this._RecordedImageListGCHandles.Add(gch);
                                        }
                                        break;

                                    default:
                                        break;
                                }
                            }
                            else
                            {
                                this._ImagesToBeRecordedCount = this._TotalRecordedImageCount;
                                this._ImageRecordingRunning = false;
                            }
                        }

                        // Only List mode ends recording by count. Cyclic mode keeps running until
                        // _ImageRecordingRunning is cleared, for example by an allocation failure
                        // above.
                        if ((_AsyncImageRecordingMode == AsyncImageRecordingMode.List) &&
                            (this._ImagesToBeRecordedCount == this._TotalRecordedImageCount))
                        {
                            this._ImageRecordingRunning = false;
                        }

                        // The done callback is raised when recording has stopped, with the number
                        // of frames stored. After that the recording block is not entered again,
                        // so it fires once per stop. BeginInvoke runs it asynchronously, so the
                        // handler does not run inside _RecordedImagesLock on the acquisition path.
                        if (this.myAsyncImageRecordingDoneDelegate != null)
                        {
                            if (!this._ImageRecordingRunning) // only notify if recording end is reached
                                this.myAsyncImageRecordingDoneDelegate.BeginInvoke(this._TotalRecordedImageCount, null, null);
                        }
                    }
                }
                #endregion //Start of Image Recording

                #region Keep copy of last raw image

                // An allocation failure is swallowed. Because the new array is allocated before
                // the old handle is freed, the previous copy is left as it was.
                try
                {
                    // LastRawImageInfo holds a pinned copy of the latest frame, taken after any
                    // mono relabelling but before LUT, rotation and flip. A new array is allocated
                    // only on the first frame or when the image size changes, and the old handle
                    // is freed first so that only one array stays pinned. Otherwise the bytes go
                    // into the existing pinned array, reached through LastRawImageInfoGch.Target.
                    if (LastRawImageInfo.ImageBuffer == IntPtr.Zero || LastRawImageInfo.ImageSize != ImageInfo.ImageSize)
                    {
                        ImageInfo RawImageInfo = new ImageInfo();
                        byte[] RawImageData = new byte[ImageInfo.ImageSize];
                        Marshal.Copy(ImageInfo.ImageBuffer, RawImageData, 0, Convert.ToInt32(ImageInfo.ImageSize));

                        if (LastRawImageInfoGch.IsAllocated)
                            LastRawImageInfoGch.Free();

                        LastRawImageInfoGch = GCHandle.Alloc(RawImageData, GCHandleType.Pinned);

                        RawImageInfo.ImageBuffer = LastRawImageInfoGch.AddrOfPinnedObject();
                        RawImageInfo.ImageSize = ImageInfo.ImageSize;
                        RawImageInfo.SizeX = ImageInfo.SizeX;
                        RawImageInfo.SizeY = ImageInfo.SizeY;
                        RawImageInfo.OffsetX = ImageInfo.OffsetX;
                        RawImageInfo.OffsetY = ImageInfo.OffsetY;
                        RawImageInfo.PaddingX = ImageInfo.PaddingX;
                        RawImageInfo.ImageStatus = ImageInfo.ImageStatus;
                        RawImageInfo.PixelFormat = ImageInfo.PixelFormat;
                        RawImageInfo.BlockID = ImageInfo.BlockID;

                        LastRawImageInfo = RawImageInfo;
                    }
                    else
                    {
                        LastRawImageInfo.ImageSize = ImageInfo.ImageSize;
                        LastRawImageInfo.SizeX = ImageInfo.SizeX;
                        LastRawImageInfo.SizeY = ImageInfo.SizeY;
                        LastRawImageInfo.OffsetX = ImageInfo.OffsetX;
                        LastRawImageInfo.OffsetY = ImageInfo.OffsetY;
                        LastRawImageInfo.PaddingX = ImageInfo.PaddingX;
                        LastRawImageInfo.ImageStatus = ImageInfo.ImageStatus;
                        LastRawImageInfo.PixelFormat = ImageInfo.PixelFormat;
                        LastRawImageInfo.BlockID = ImageInfo.BlockID;

                        Marshal.Copy(ImageInfo.ImageBuffer, (byte[])LastRawImageInfoGch.Target, 0, Convert.ToInt32(ImageInfo.ImageSize));
                    }
                }
                catch (OutOfMemoryException)
                {
                }

                #endregion

                #region LUT, rotation and flipping

                // LUT, rotation and flips are applied in place in the order LUT, rotate,
                // horizontal flip, vertical flip. They affect what is displayed and what
                // LastImageInfo holds, but not recorded frames or the raw copy above. The work is
                // serialised with any other code that takes _LutMonitorObject.
                Monitor.Enter(_LutMonitorObject);

                // The LUT is applied only when it is enabled and its red table pointer is set, so
                // enabling it before a table is loaded has no effect.
                if (_bEnableLUT && _LUT.LutR != IntPtr.Zero)
                    J_Image_LUT(ref ImageInfo, ref _LUT);

                if (_bRotateImage)
                    J_Image_Rotate(ref ImageInfo, _ImageRotateType);

                if (_bFlipImageHorizontally)
                    J_Image_Flip(ref ImageInfo, EFlipType.FlipHorizontally);

                if (_bFlipImageVertically)
                    J_Image_Flip(ref ImageInfo, EFlipType.FlipVertically);

                Monitor.Exit(_LutMonitorObject);

                #endregion

                #region Show Image and Frame Counters

                if (this.WindowHandle != IntPtr.Zero)
                {
                    // When SkipImageDisplayWhenBusy is set, a frame is shown only if fewer than
                    // two frames are waiting for delivery. Busy frames are counted, and the
                    // MAX_BUSY_COUNT-th busy frame in a row is shown anyway and resets the count,
                    // so the window still updates under sustained load.
                    bool bShowImage = SkipImageDisplayWhenBusy ? (NumFramesAwaitingDelivery < 2) : true;

                    if (!bShowImage)
                    {
                        _BusySkipCount++;
                        if (_BusySkipCount >= MAX_BUSY_COUNT)
                        {
                            bShowImage = true;
                            _BusySkipCount = 0;
                        }
                    }
                    else
                    {
                        _BusySkipCount = 0;
                    }

                    // TryEnter makes the acquisition thread skip drawing rather than wait when
                    // another thread holds displayLock. Such a frame is neither shown nor counted
                    // in FramesDisplayed.
                    if (bShowImage && Monitor.TryEnter(this.displayLock))
                    {
                        J_Image_ShowImage(this.WindowHandle, ref ImageInfo, myColorInterpolationAlgorithm, rgbSetting.RGain, rgbSetting.GGain, rgbSetting.BGain);

                        if (m_bEnableMultiSpectralDisplay)
                        {
                            if (bAlphaChannel && AllowAlphaDisplay)
                            {
                                // The alpha buffer is allocated from the first alpha frame and
                                // reused after that. If allocation fails, AllowAlphaDisplay is
                                // turned off so later frames stop trying.
                                if (IntPtr.Zero == ImageInfoAlphaChannel.ImageBuffer)
                                {
                                    if (J_Image_Malloc(ref ImageInfo, ref ImageInfoAlphaChannel, EColorConversionPixelFormat.PF_EXTRACT_ALPHA) != EFactoryError.Success)
                                        AllowAlphaDisplay = false;

                                    if (IntPtr.Zero == ImageInfoAlphaChannel.ImageBuffer)
                                        AllowAlphaDisplay = false;
                                }

                                // The alpha plane is drawn in the second window only when
                                // extraction into the existing buffer succeeds. It uses the same
                                // interpolation and gains as the main image.
                                if (IntPtr.Zero != ImageInfoAlphaChannel.ImageBuffer &&
                                    J_Image_ConvertImage(ref ImageInfo, ref ImageInfoAlphaChannel, EColorConversionPixelFormat.PF_EXTRACT_ALPHA) == EFactoryError.Success)
                                {
                                    J_Image_ShowImage(this.WindowHandle_AlphaChannel, ref ImageInfoAlphaChannel, myColorInterpolationAlgorithm, rgbSetting.RGain, rgbSetting.GGain, rgbSetting.BGain);
                                }
                            }
                        }

                        Monitor.Exit(this.displayLock);

                        // FramesDisplayed and FramesCounted are changed only while
                        // myFrameCounterTimer is locked, so code that reads them under the same
                        // lock sees consistent values.
                        lock (myFrameCounterTimer)
                        {
                            FramesDisplayed++;
                        }
                    }
                }
                #endregion //Show Image

            } //EnableDisplayDuringAcquisition

            #region Frame/Data Counter

            // Runs for every frame, whether or not display is enabled. Missing packets accumulate
            // in _TotalMissingPackets; the other fields hold values from this frame only.
            lock (this.myFrameCounterTimer)
            {
                FramesCounted++;
            }
            this._FrameCounter += 1;

            this._TimeStamp = ImageInfo.TimeStamp;

            this._MissingPackets = ImageInfo.MissingPackets;
            this._TotalMissingPackets += this._MissingPackets;

            this._BlockId = ImageInfo.BlockID;

            this._ImageSize = ImageInfo.ImageSize;
            this._SizeX = ImageInfo.SizeX;
            this._SizeY = ImageInfo.SizeY;
            this._OffsetX = ImageInfo.OffsetX;
            this._OffsetY = ImageInfo.OffsetY;
            this._PaddingX = ImageInfo.PaddingX;

            this._ImageStatus = (uint)ImageInfo.ImageStatus;

            // LastImageInfo keeps this frame's metadata after the transforms above. Its
            // ImageBuffer is whatever the incoming ImageInfo holds after those calls, not a copy,
            // unlike LastRawImageInfo.
            this.LastImageInfo = ImageInfo;

            // Set last, after all the last-frame fields for this frame have been written.
            this._IsLastFrameAvailable = true;
            #endregion

        }


        #endregion

    }
}
