/*
 * Adds to the camera class the calls that write frames to disk, move and scale the stretched live
 * view, estimate an inter-packet delay from device registers, and start or stop asynchronous image
 * recording. Saving either waits for the next converted frame through the SaveNextImage flag and
 * ConvertedImageInfo, converts a stored frame into a temporary image that is allocated, filled,
 * saved and freed in that order, or writes the stored buffer unchanged. Zoom and navigation share
 * ImageOffset, ZoomRatioX and ZoomRatioY: each call updates them, pushes them to the native view
 * with J_Image_SetImageOffsetEx, then redraws the last frame only if displayLock is free at that
 * moment. Once their parameters pass, these calls act only when a window handle is set and live
 * video is stretched, and otherwise return NoData. Recording start and stop share
 * _RecordedImagesLock and the _ImageRecordingRunning flag.
 */
using System;
using static VeldaRio.Elvimex_FactoryWrapper;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Drawing;
using System.Net;
using System.Diagnostics;
using System.Threading;

namespace VeldaRio
{
    public partial class CCamera : IDisposable, ITaggedObject
    {
        #region Public method calls

        /// <summary>
        /// Requests the next frame and blocks the calling thread until SaveNextImage is cleared or
        /// 10 000 ms pass. This method only sets the flag; it treats a cleared flag as meaning
        /// ConvertedImageInfo now holds a frame to save and free. Returns Error when acquisition is
        /// not running, Timeout when the flag is still set at the deadline, and Success otherwise,
        /// whatever J_Image_SaveFile reports.
        /// </summary>
        public EFactoryError SaveNextFrame(string FileName)
        {
            if (!_IsAcquisitionRunning)
                return EFactoryError.Error;

            SaveNextImage = true;

            Stopwatch SaveTimeout = new Stopwatch();
            SaveTimeout.Start();
            // Polls every 10 ms; the stopwatch caps the total wait at 10 000 ms, so a stalled
            // acquisition makes the call return Timeout instead of blocking forever.
            while (SaveNextImage && SaveTimeout.ElapsedMilliseconds < 10000)
            {
                Thread.Sleep(10);
            }

            if(!SaveNextImage)
            {  
                J_Image_SaveFile(ref ConvertedImageInfo, FileName);
                // ConvertedImageInfo is released right after the save, so its buffer is not valid
                // again until the next request fills it.
                J_Image_Free(ref ConvertedImageInfo);
            }
            else
            {
                // On timeout SaveNextImage is left true and nothing is freed.
                Console.Out.WriteLine("Timeout occured in getting next image!");
                return EFactoryError.Timeout;
            }

            return EFactoryError.Success;
        }
        /// <summary>
        /// Same request, wait and timeout sequence as the overload above, but the frame is written
        /// by J_Image_SaveFileEx in the given format with EncoderParameter passed through
        /// unchanged.
        /// </summary>
        public EFactoryError SaveNextFrame(string FileName, ESaveFileFormat FileFormat, byte EncoderParameter)
        {
            if (!_IsAcquisitionRunning)
                return EFactoryError.Error;

            SaveNextImage = true;

            Stopwatch SaveTimeout = new Stopwatch();
            SaveTimeout.Start();
            while (SaveNextImage && SaveTimeout.ElapsedMilliseconds < 10000)
            {
                Thread.Sleep(10);
            }

            if (!SaveNextImage)
            {
                J_Image_SaveFileEx(ref ConvertedImageInfo, FileName, FileFormat, EncoderParameter);
                J_Image_Free(ref ConvertedImageInfo);
            }
            else
            {
                Console.Out.WriteLine("Timeout occured in getting next image!");
                return EFactoryError.Timeout;
            }

            return EFactoryError.Success;
        }

        /// <summary>
        /// Saves the frame held in LastImageInfo after converting it into a temporary image with
        /// the current interpolation algorithm and RGB gains, so a change to rgbSetting affects the
        /// next saved file. Returns NoData when no frame buffer exists; otherwise Success, as the
        /// native calls' return values are not read.
        /// </summary>
        public EFactoryError SaveLastFrame(string FileName)
        {
            if (LastImageInfo.ImageBuffer != IntPtr.Zero)
            {
                // Starts empty; J_Image_Malloc fills it from the source frame before the
                // conversion writes pixels into it.
                ImageInfo tempImageInfo = new ImageInfo();

                // Allocate memory for ELVIMEX image structure an data buffer
                J_Image_Malloc(ref LastImageInfo, ref tempImageInfo);

                // Convert raw image to image data
                // Uses global color interpolation algorithem settings of factory object
                J_Image_FromRawToImage(ref LastImageInfo, ref tempImageInfo, myColorInterpolationAlgorithm, rgbSetting.RGain, rgbSetting.GGain, rgbSetting.BGain);

                J_Image_SaveFile(ref tempImageInfo, FileName);

                // Releases what J_Image_Malloc allocated; without it each call would keep one more
                // image buffer alive.
                J_Image_Free(ref tempImageInfo);

                return EFactoryError.Success;
            }
            else
                return EFactoryError.NoData;
        }

        /// <summary>
        /// Same steps as SaveLastFrame but reading LastRawImageInfo; the raw-to-image conversion
        /// still runs, so the file holds converted pixels rather than the stored buffer.
        /// </summary>
        public EFactoryError SaveLastRawFrame(string FileName)
        {
            if (LastRawImageInfo.ImageBuffer != IntPtr.Zero)
            {
                ImageInfo tempImageInfo = new ImageInfo();

                // Allocate memory for ELVIMEX image structure an data buffer
                J_Image_Malloc(ref LastRawImageInfo, ref tempImageInfo);

                // Convert raw image to image data
                // Uses global color interpolation algorithem settings of factory object
                J_Image_FromRawToImage(ref LastRawImageInfo, ref tempImageInfo, myColorInterpolationAlgorithm, rgbSetting.RGain, rgbSetting.GGain, rgbSetting.BGain);

                J_Image_SaveFile(ref tempImageInfo, FileName);

                J_Image_Free(ref tempImageInfo);

                return EFactoryError.Success;
            }
            else
                return EFactoryError.NoData;
        }

        public EFactoryError SaveLastFrame(string FileName, ESaveFileFormat FileFormat, byte EncoderParameter)
        {
            EFactoryError status = EFactoryError.Success;
            // A zero buffer pointer means no frame has been stored yet, and the call returns
            // NoData without allocating anything.
            if (LastImageInfo.ImageBuffer != IntPtr.Zero)
            {
               
                // The Elvimex format is written straight from the stored frame, with no conversion
                // and no temporary buffer.
                if (FileFormat == ESaveFileFormat.Elvimex)
                {
                    return J_Image_SaveFileEx(ref LastImageInfo, FileName, FileFormat, EncoderParameter);
                }

                ImageInfo tempImageInfo = new ImageInfo();

                // Allocate memory for ELVIMEX image structure an data buffer
                status = J_Image_Malloc(ref LastImageInfo,ref tempImageInfo);
                // On failure from here on the method returns at once, freeing the temporary image
                // once it was allocated.
                if (status != EFactoryError.Success)
                    return status;

                // Convert raw image to image data
                // Uses global color interpolation algorithem settings of factory object
                status = J_Image_FromRawToImage(ref LastImageInfo,ref tempImageInfo,myColorInterpolationAlgorithm, rgbSetting.RGain, rgbSetting.GGain, rgbSetting.BGain);
                if (status != EFactoryError.Success)
                {
                    J_Image_Free(ref tempImageInfo);
                    return status;
                }

                //If Bayer conversion is active, always save the full RGB image
                status = J_Image_SaveFileEx(ref tempImageInfo, FileName, FileFormat, EncoderParameter);
                if (status != EFactoryError.Success)
                {
                    J_Image_Free(ref tempImageInfo);
                    return status;
                }

                // When every earlier step succeeded the caller gets the result of J_Image_Free, so
                // a failed free is reported even though the file was written.
                return J_Image_Free(ref tempImageInfo);
            }
            else
            {
                return EFactoryError.NoData;
            }
        }

        /// <summary>
        /// Raw-frame counterpart of the format-aware SaveLastFrame. The Elvimex format is again
        /// written unconverted. The other formats are converted, saved and freed, and the method
        /// reports the result of the save.
        /// </summary>
        public EFactoryError SaveLastRawFrame(string FileName, ESaveFileFormat FileFormat, byte EncoderParameter)
        {
            EFactoryError status = EFactoryError.Success;
            if (LastRawImageInfo.ImageBuffer != IntPtr.Zero)
            {
                if (FileFormat == ESaveFileFormat.Elvimex)
                {
                    return J_Image_SaveFileEx(ref LastRawImageInfo, FileName, FileFormat, EncoderParameter);
                }


                // Same allocate, convert, save and free path as the format-aware SaveLastFrame,
                // run on LastRawImageInfo.
                ImageInfo tempImageInfo = new ImageInfo();

                // Allocate memory for ELVIMEX image structure an data buffer
                status = J_Image_Malloc(ref LastRawImageInfo,ref tempImageInfo);

                // Convert raw image to image data
                // Uses global color interpolation algorithem settings of factory object
                status = J_Image_FromRawToImage(ref LastRawImageInfo, ref tempImageInfo, myColorInterpolationAlgorithm, rgbSetting.RGain, rgbSetting.GGain, rgbSetting.BGain);

                status = J_Image_SaveFileEx(ref tempImageInfo, FileName, FileFormat, EncoderParameter);

                J_Image_Free(ref tempImageInfo);

                return status;
            }
            else
            {
                return EFactoryError.NoData;
            }
        }

        /// <summary>
        /// Writes LastImageInfo's buffer as stored, with no conversion or temporary image, and
        /// returns the status of J_Image_SaveFileRaw, or NoData when nothing is stored.
        /// </summary>
        public EFactoryError SaveLastFrameRaw(string FileName)
        {
            if (LastImageInfo.ImageBuffer != IntPtr.Zero)
            {
                return J_Image_SaveFileRaw(ref LastImageInfo, FileName);
            }
            else
                return EFactoryError.NoData;
        }

        /// <summary>
        /// Same no-conversion path as SaveLastFrameRaw, reading LastRawImageInfo.
        /// </summary>
        public EFactoryError SaveLastRawFrameRaw(string FileName)
        {
            if (LastRawImageInfo.ImageBuffer != IntPtr.Zero)
            {
                return J_Image_SaveFileRaw(ref LastRawImageInfo, FileName);
            }
            else
                return EFactoryError.NoData;
        }

        /// <summary>
        /// Zoom In
        /// </summary>
        public EFactoryError ZoomIn()
        {
            // A speed of 1 lowers the ratio by one percentage point per call.
            return ZoomIn(1);
        }

        /// <summary>
        /// Zoom in with speed
        /// </summary>
        /// <param name="zoomSpeed">Zoom speed (1-100)</param>
        /// <returns>Status of the operation</returns>
        public EFactoryError ZoomIn(int zoomSpeed)
        {
            // zoomSpeed must be in 1..100, the same range the zoom ratio is held in.
            if (zoomSpeed < 1 || zoomSpeed > 100)
            {
                return EFactoryError.InvalidParameter;
            }

            EFactoryError status = EFactoryError.Success;
            // Zoom acts only on a stretched live view in an open window; otherwise nothing changes
            // and NoData is returned.
            if (WindowHandle != IntPtr.Zero && _StretchLiveVideo)
            {
                // The centre is taken from the old ratio and offset before the ratio changes, so
                // after AdjustImageOffset the view stays on the same point. Computing it
                // afterwards would leave the offset unchanged and anchor the view at its top-left
                // corner instead.
                Point centerPosition = CalculateCenter();

                // In the offset math here the ratio is the view size as a percentage of the
                // acquisition size, so zooming in lowers it. Example: ratio 20 and speed 30 give
                // -10, clamped to 1, the smallest view.
                ZoomRatioX -= Convert.ToDouble(zoomSpeed);
                if (ZoomRatioX < 1)
                {
                    ZoomRatioX = 1;
                }
                ZoomRatioY -= Convert.ToDouble(zoomSpeed);
                if (ZoomRatioY < 1)
                {
                    ZoomRatioY = 1;
                }

                AdjustImageOffset(centerPosition);
                // status holds the offset call's result; if a redraw happens below, its result
                // replaces this one.
                status =J_Image_SetImageOffsetEx(WindowHandle, ref ImageOffset, ZoomRatioX, ZoomRatioY);

                // TryEnter does not wait: if another thread holds displayLock the redraw is
                // skipped and only the new offset and ratio are applied. Monitor.Exit is reached
                // only when the lock was taken.
                if (Monitor.TryEnter(displayLock))
                {
                    if (LastImageInfo.ImageBuffer != IntPtr.Zero)
                    {
                        // Redraws the stored frame with the current interpolation and gains so the
                        // new view shows that frame at once.
                        status = J_Image_ShowImage(WindowHandle, ref LastImageInfo, myColorInterpolationAlgorithm, rgbSetting.RGain, rgbSetting.GGain, rgbSetting.BGain);
                    }

                    Monitor.Exit(displayLock);
                }
                return status;
            }
            return EFactoryError.NoData;
        }

        /// <summary>
        /// Adjust image offset
        /// </summary>
        /// <param name="centerPosition"></param>
        private void AdjustImageOffset(System.Drawing.Point centerPosition)
        {
            // The ratio is rounded to an integer, multiplied by the width, and only then divided,
            // which keeps integer precision. Example: a ratio of 50 and a width of 1000 give a
            // half-view of 50*1000/100/2 = 250. A centre X of 400 then gives an offset of 150.
            ImageOffset.X = centerPosition.X - Convert.ToInt32(ZoomRatioX) * AcquisitionSize.Width / 100 / 2;
            // Both axes are clamped to 0 through the full acquisition size. Near an edge this
            // moves the view off-centre: a centre X of 100 with a half-view of 250 gives -150,
            // which becomes 0.
            if (ImageOffset.X < 0)
            {
                ImageOffset.X = 0;
            }
            if (ImageOffset.X > AcquisitionSize.Width)
            {
                ImageOffset.X = AcquisitionSize.Width;
            }
            // Y follows the same rule with AcquisitionSize.Height and ZoomRatioY.
            ImageOffset.Y = centerPosition.Y - Convert.ToInt32(ZoomRatioY) * AcquisitionSize.Height / 100 / 2;
            if (ImageOffset.Y < 0)
            {
                ImageOffset.Y = 0;
            }
            if (ImageOffset.Y > AcquisitionSize.Height)
            {
                ImageOffset.Y = AcquisitionSize.Height;
            }
        }

        /// <summary>
        /// Return center position of the acquired image
        /// </summary>
        /// <returns>Center position</returns>
        private System.Drawing.Point CalculateCenter()
        {
            // Inverse of AdjustImageOffset: offset plus half the view. Example: ratio 50, width
            // 1000 and offset X 150 give 50*1000/100/2 + 150 = 400. Convert.ToInt32 rounds the
            // double ratio to the nearest integer, ties to even, before the integer math, so any
            // fractional part of the ratio is lost.
            return new System.Drawing.Point
            {
                X = Convert.ToInt32(ZoomRatioX) * AcquisitionSize.Width / 100 / 2 + ImageOffset.X,
                Y = Convert.ToInt32(ZoomRatioY) * AcquisitionSize.Height / 100 / 2 + ImageOffset.Y
            };
        }

        /// <summary>
        /// Zoom out
        /// </summary>
        public EFactoryError ZoomOut()
        {
            // A speed of 1 raises the ratio by one percentage point per call.
            return ZoomOut(1);
        }

        /// <summary>
        /// Zoom out with speed
        /// </summary>
        /// <param name="zoomSpeed">Zoom speed (1-100)</param>
        /// <returns>Status of the operation</returns>
        public EFactoryError ZoomOut(int zoomSpeed)
        {
            if (zoomSpeed < 1 || zoomSpeed > 100)
            {
                return EFactoryError.InvalidParameter;
            }

            EFactoryError status = EFactoryError.Success;
            if (WindowHandle != IntPtr.Zero && _StretchLiveVideo)
            {
                // As in ZoomIn, the centre must be read before the ratio changes so the view keeps
                // the same point.
                Point centerPosition = CalculateCenter();

                // Zooming out raises the share toward 100, the whole acquisition; e.g. ratio 95
                // and speed 10 give 105, clamped to 100.
                ZoomRatioX += Convert.ToDouble(zoomSpeed);
                if (ZoomRatioX > 100)
                {
                    ZoomRatioX = 100;
                }
                ZoomRatioY += Convert.ToDouble(zoomSpeed);
                if (ZoomRatioY > 100)
                {
                    ZoomRatioY = 100;
                }

                AdjustImageOffset(centerPosition);
                status = J_Image_SetImageOffsetEx(WindowHandle, ref ImageOffset, ZoomRatioX, ZoomRatioY);

                if (Monitor.TryEnter(displayLock))
                {
                    if (LastImageInfo.ImageBuffer != IntPtr.Zero)
                    {
                        status = J_Image_ShowImage(WindowHandle, ref LastImageInfo, myColorInterpolationAlgorithm, rgbSetting.RGain, rgbSetting.GGain, rgbSetting.BGain);
                    }

                    Monitor.Exit(displayLock);
                }
                return status;
            }
            return EFactoryError.NoData;
        }

        /// <summary>
        /// Reset zoom
        /// </summary>
        public EFactoryError ZoomReset()
        {
            // A ratio of 100 is the full acquisition size, so the half-view becomes half the
            // width; e.g. a centre X of 400 with width 1000 gives 400-500, clamped to an offset of
            // 0.
            return ZoomDirect(100);
        }


        /// <summary>
        /// Zoom directly to a position
        /// </summary>
        /// <param name="zoomPosition">New zoom position</param>
        /// <returns>Status of the operation</returns>
        public EFactoryError ZoomDirect(int zoomPosition)
        {
            // zoomPosition becomes both ratios directly and must be in 1..100.
            if (zoomPosition < 1 || zoomPosition > 100)
            {
                return EFactoryError.InvalidParameter;
            }

            EFactoryError status = EFactoryError.Success;
            if (WindowHandle != IntPtr.Zero && _StretchLiveVideo)
            {
                Point centerPosition = CalculateCenter();

                // Both axes get the same ratio, so any earlier difference between X and Y is
                // dropped.
                ZoomRatioX = Convert.ToDouble(zoomPosition);
                ZoomRatioY = Convert.ToDouble(zoomPosition);

                AdjustImageOffset(centerPosition);
                status = J_Image_SetImageOffsetEx(WindowHandle, ref ImageOffset, ZoomRatioX, ZoomRatioY);

                if (Monitor.TryEnter(displayLock))
                {
                    if (LastImageInfo.ImageBuffer != IntPtr.Zero)
                    {
                        status = J_Image_ShowImage(WindowHandle, ref LastImageInfo, myColorInterpolationAlgorithm, rgbSetting.RGain, rgbSetting.GGain, rgbSetting.BGain);
                    }

                    Monitor.Exit(displayLock);
                }
                return status;
            }
            return EFactoryError.NoData;
        }

        /// <summary>
        /// Navigate to left/up without changing the zoom
        /// </summary>
        public EFactoryError NavigateLeftUp()
        {
            // Default step of one pixel on each axis.
            return NavigateLeftUp(1);
        }

        /// <summary>
        /// Navigate to left/up without changing the zoom
        /// </summary>
        public EFactoryError NavigateLeftUp(int stepSize)
        {
            EFactoryError status = EFactoryError.Success;
            if (WindowHandle != IntPtr.Zero && _StretchLiveVideo)
            {
                // Moves the visible region by stepSize pixels at the current zoom; the ratio is
                // passed on unchanged. stepSize is not range-checked, so a negative value moves
                // the view the other way, where no upper cap is applied.
                ImageOffset.X -= stepSize;
                if (ImageOffset.X < 0)
                {
                    ImageOffset.X = 0;
                }

                ImageOffset.Y -= stepSize;
                if (ImageOffset.Y < 0)
                {
                    ImageOffset.Y = 0;
                }

                // Same push-then-redraw sequence as the zoom calls; the redraw is skipped if
                // displayLock is busy.
                status = J_Image_SetImageOffsetEx(WindowHandle, ref ImageOffset, ZoomRatioX, ZoomRatioY);

                if (Monitor.TryEnter(displayLock))
                {
                    if (LastImageInfo.ImageBuffer != IntPtr.Zero)
                    {
                        status = J_Image_ShowImage(WindowHandle, ref LastImageInfo, myColorInterpolationAlgorithm, rgbSetting.RGain, rgbSetting.GGain, rgbSetting.BGain);
                    }

                    Monitor.Exit(displayLock);
                }
                return status;
            }
            return EFactoryError.NoData;
        }

        /// <summary>
        /// Navigate up
        /// </summary>
        public EFactoryError NavigateUp()
        {
            // Default step of one pixel.
            return NavigateUp(1);
        }

        /// <summary>
        /// Navigate up
        /// </summary>
        public EFactoryError NavigateUp(int stepSize)
        {
            EFactoryError status = EFactoryError.Success;
            if (WindowHandle != IntPtr.Zero && _StretchLiveVideo)
            {
                // Only Y changes; it stops at 0.
                ImageOffset.Y -= stepSize;
                if (ImageOffset.Y < 0)
                {
                    ImageOffset.Y = 0;
                }

                status = J_Image_SetImageOffsetEx(WindowHandle, ref ImageOffset, ZoomRatioX, ZoomRatioY);

                if (Monitor.TryEnter(displayLock))
                {
                    if (LastImageInfo.ImageBuffer != IntPtr.Zero)
                    {
                        status = J_Image_ShowImage(WindowHandle, ref LastImageInfo, myColorInterpolationAlgorithm, rgbSetting.RGain, rgbSetting.GGain, rgbSetting.BGain);
                    }

                    Monitor.Exit(displayLock);
                }
                return status;
            }
            return EFactoryError.NoData;
        }

        /// <summary>
        /// Navigate to right/up
        /// </summary>
        public EFactoryError NavigateRightUp()
        {
            // Default step of one pixel on each axis.
            return NavigateRightUp(1);
        }

        /// <summary>
        /// Navigate to right/up
        /// </summary>
        public EFactoryError NavigateRightUp(int stepSize)
        {
            EFactoryError status = EFactoryError.Success;
            if (WindowHandle != IntPtr.Zero && _StretchLiveVideo)
            {
                // Moving right is capped at the acquisition width by Math.Min, while moving up
                // stops at 0 through the check below.
                ImageOffset.X = Math.Min(ImageOffset.X + stepSize, AcquisitionSize.Width);
                ImageOffset.Y -= stepSize;
                if (ImageOffset.Y < 0)
                {
                    ImageOffset.Y = 0;
                }

                status = J_Image_SetImageOffsetEx(WindowHandle, ref ImageOffset, ZoomRatioX, ZoomRatioY);

                if (Monitor.TryEnter(displayLock))
                {
                    if (LastImageInfo.ImageBuffer != IntPtr.Zero)
                    {
                        status = J_Image_ShowImage(WindowHandle, ref LastImageInfo, myColorInterpolationAlgorithm, rgbSetting.RGain, rgbSetting.GGain, rgbSetting.BGain);
                    }

                    Monitor.Exit(displayLock);
                }
                return status;
            }
            return EFactoryError.NoData;
        }

        /// <summary>
        /// Navigate to left
        /// </summary>
        public EFactoryError NavigateLeft()
        {
            // Default step of one pixel.
            return NavigateLeft(1);
        }

        /// <summary>
        /// Navigate to left
        /// </summary>
        public EFactoryError NavigateLeft(int stepSize)
        {
            EFactoryError status = EFactoryError.Success;
            if (WindowHandle != IntPtr.Zero && _StretchLiveVideo)
            {
                // Only X changes; it stops at 0.
                ImageOffset.X -= stepSize;
                if (ImageOffset.X < 0)
                {
                    ImageOffset.X = 0;
                }

                status = J_Image_SetImageOffsetEx(WindowHandle, ref ImageOffset, ZoomRatioX, ZoomRatioY);

                if (Monitor.TryEnter(displayLock))
                {
                    if (LastImageInfo.ImageBuffer != IntPtr.Zero)
                    {
                        status = J_Image_ShowImage(WindowHandle, ref LastImageInfo, myColorInterpolationAlgorithm, rgbSetting.RGain, rgbSetting.GGain, rgbSetting.BGain);
                    }

                    Monitor.Exit(displayLock);
                }
                return status;
            }
            return EFactoryError.NoData;
        }

        /// <summary>
        /// Navigate to center
        /// </summary>
        public EFactoryError NavigateCenter()
        {
            EFactoryError status = EFactoryError.Success;
            if (WindowHandle != IntPtr.Zero && _StretchLiveVideo)
            {
                // Centres on the middle of the acquisition at the current zoom; e.g. width 1000
                // and ratio 50 give 500 minus a half-view of 250, an offset X of 250.
                AdjustImageOffset(new Point(AcquisitionSize.Width / 2, AcquisitionSize.Height / 2));

                status = J_Image_SetImageOffsetEx(WindowHandle, ref ImageOffset, ZoomRatioX, ZoomRatioY);

                if (Monitor.TryEnter(displayLock))
                {
                    if (LastImageInfo.ImageBuffer != IntPtr.Zero)
                    {
                        status = J_Image_ShowImage(WindowHandle, ref LastImageInfo, myColorInterpolationAlgorithm, rgbSetting.RGain, rgbSetting.GGain, rgbSetting.BGain);
                    }

                    Monitor.Exit(displayLock);
                }
                return status;
            }
            return EFactoryError.NoData;
        }

        /// <summary>
        /// Navigate right
        /// </summary>
        public EFactoryError NavigateRight()
        {
            // Default step of one pixel.
            return NavigateRight(1);
        }

        /// <summary>
        /// Navigate right
        /// </summary>
        public EFactoryError NavigateRight(int stepSize)
        {
            EFactoryError status = EFactoryError.Success;
            if (WindowHandle != IntPtr.Zero && _StretchLiveVideo)
            {
                ImageOffset.X = Math.Min(ImageOffset.X + stepSize, AcquisitionSize.Width);
                // This lower check only matters for a negative stepSize, which would otherwise
                // push the offset below 0.
                if (ImageOffset.X < 0)
                {
                    ImageOffset.X = 0;
                }

                status = J_Image_SetImageOffsetEx(WindowHandle, ref ImageOffset, ZoomRatioX, ZoomRatioY);

                if (Monitor.TryEnter(displayLock))
                {
                    if (LastImageInfo.ImageBuffer != IntPtr.Zero)
                    {
                        status = J_Image_ShowImage(WindowHandle, ref LastImageInfo, myColorInterpolationAlgorithm, rgbSetting.RGain, rgbSetting.GGain, rgbSetting.BGain);
                    }

                    Monitor.Exit(displayLock);
                }
                return status;
            }
            return EFactoryError.NoData;
        }


        /// <summary>
        /// Navigate to left/down
        /// </summary>
        public EFactoryError NavigateLeftDown()
        {
            // Default step of one pixel on each axis.
            return NavigateLeftDown(1);
        }

        /// <summary>
        /// Navigate to left/down
        /// </summary>
        public EFactoryError NavigateLeftDown(int stepSize)
        {
            EFactoryError status = EFactoryError.Success;
            if (WindowHandle != IntPtr.Zero && _StretchLiveVideo)
            {
                ImageOffset.X -= stepSize;
                if (ImageOffset.X < 0)
                {
                    ImageOffset.X = 0;
                }
                // Down is capped at the acquisition height, while left stops at 0 through the
                // check above.
                ImageOffset.Y = Math.Min(ImageOffset.Y + stepSize, AcquisitionSize.Height);

                status = J_Image_SetImageOffsetEx(WindowHandle, ref ImageOffset, ZoomRatioX, ZoomRatioY);

                if (Monitor.TryEnter(displayLock))
                {
                    if (LastImageInfo.ImageBuffer != IntPtr.Zero)
                    {
                        status = J_Image_ShowImage(WindowHandle, ref LastImageInfo, myColorInterpolationAlgorithm, rgbSetting.RGain, rgbSetting.GGain, rgbSetting.BGain);
                    }

                    Monitor.Exit(displayLock);
                }
                return status;
            }
            return EFactoryError.NoData;
        }

        /// <summary>
        /// Navigate down
        /// </summary>
        public EFactoryError NavigateDown()
        {
            // Default step of one pixel.
            return NavigateDown(1);
        }

        /// <summary>
        /// Navigate down
        /// </summary>
        public EFactoryError NavigateDown(int stepSize)
        {
            EFactoryError status = EFactoryError.Success;
            if (WindowHandle != IntPtr.Zero && _StretchLiveVideo)
            {
                // Capped at the height; e.g. height 1000, offset Y 995 and step 10 give 1000.
                ImageOffset.Y = Math.Min(ImageOffset.Y + stepSize, AcquisitionSize.Height);

                status = J_Image_SetImageOffsetEx(WindowHandle, ref ImageOffset, ZoomRatioX, ZoomRatioY);

                if (Monitor.TryEnter(displayLock))
                {
                    if (LastImageInfo.ImageBuffer != IntPtr.Zero)
                    {
                        status = J_Image_ShowImage(WindowHandle, ref LastImageInfo, myColorInterpolationAlgorithm, rgbSetting.RGain, rgbSetting.GGain, rgbSetting.BGain);
                    }

                    Monitor.Exit(displayLock);
                }
                return status;
            }
            return EFactoryError.NoData;
        }

        /// <summary>
        /// Navigate to right/down
        /// </summary>
        public EFactoryError NavigateRightDown()
        {
            // Default step of one pixel on each axis.
            return NavigateRightDown(1);
        }

        /// <summary>
        /// Navigate to right/down
        /// </summary>
        public EFactoryError NavigateRightDown(int stepSize)
        {
            EFactoryError status = EFactoryError.Success;
            if (WindowHandle != IntPtr.Zero && _StretchLiveVideo)
            {
                // Both axes grow, each capped at its acquisition size; neither has a lower check.
                ImageOffset.X = Math.Min(ImageOffset.X + stepSize, AcquisitionSize.Width);
                ImageOffset.Y = Math.Min(ImageOffset.Y + stepSize, AcquisitionSize.Height);

                status = J_Image_SetImageOffsetEx(WindowHandle, ref ImageOffset, ZoomRatioX, ZoomRatioY);

                if (Monitor.TryEnter(displayLock))
                {
                    if (LastImageInfo.ImageBuffer != IntPtr.Zero)
                    {
                        status = J_Image_ShowImage(WindowHandle, ref LastImageInfo, myColorInterpolationAlgorithm, rgbSetting.RGain, rgbSetting.GGain, rgbSetting.BGain);
                    }

                    Monitor.Exit(displayLock);
                }
                return status;
            }
            return EFactoryError.NoData;
        }

        /// <summary>
        /// Calculate estimated packet delay
        /// </summary>
        /// <param name="maxFramesPerSecond">Maximum frames per second</param>
        /// <returns>Estimated packet delay</returns>
        public int EstimatedInterPacketDelay(double maxFramesPerSecond)
        {
            // assume we can use 95% of bandwidth by default
            return EstimatedInterPacketDelay(maxFramesPerSecond, 95);
        }

        /// <summary>
        /// Calculate estimated packet delay
        /// </summary>
        /// <param name="maxFramesPerSecond">Maximum frames per second</param>
        /// <param name="expectedBandWidthUsagePercentage">Expected bandwidth usage in percent</param>
        /// <returns>Estimated packet delay</returns>
        public int EstimatedInterPacketDelay(double maxFramesPerSecond, double expectedBandWidthUsagePercentage)
        {
            int estimatedPacketDelay = 0;

            int payloadSize = 0;
            int packetSize = 0;
            int numberOfPackets = 0;
            long interPacketDelayBaseUnit = 0;
            int headerSize = 0;
            int bytesPerFrame = 0;
            int bandwidthToUsePerSecond = 125000000; // default: 1Gb- default value
            double percentageOfBandwidthUsed = 0; // default: no. of frames per second * bandwidthUsedPerFrame
            int defaultMinimumPacketDelay = 0;
            long defaultMaximumPacketDelay = Int32.MaxValue;
            double unusedBandwidth = 0;
            double reqReductionPercentage = 0;


            // Without an open camera no registers are read and 0 is returned.
            if (!IsOpen)
            {
                return 0;
            }

            //check the mandatory registers
            object nodeValue = null;

            //payload
            nodeValue = GetNodeValue("PayloadSize");
            if (nodeValue != null)
            {
                // A value that fails to convert is ignored, leaving payloadSize at 0.
                try
                {
                    payloadSize = Convert.ToInt32(nodeValue);
                }
                catch (Exception)
                {
                }
            }

            //Packet size
            nodeValue = GetNodeValue("GevSCPSPacketSize");
            if (nodeValue != null)
            {
                // A value that fails to convert is ignored, leaving packetSize at 0.
                try
                {
                    packetSize = Convert.ToInt32(nodeValue);
                }
                catch (Exception)
                {
                }
            }
            else
            {
                // When the node is missing, 4 bytes are read from a fixed device address into a
                // pinned array, so the native call writes to a stable address; the handle is freed
                // after the read.
                byte[] bufferscps = new byte[4];
                GCHandle h_scps = GCHandle.Alloc(bufferscps, GCHandleType.Pinned);
                IntPtr b_scps = h_scps.AddrOfPinnedObject();
                uint sizescps = 4;
                J_Camera_ReadData(CameraHandle, 3332, b_scps, ref sizescps);
                // HostToNetworkOrder reverses the byte order on little-endian hosts, and the mask
                // keeps the low 16 bits as the packet size.
                packetSize = System.Net.IPAddress.HostToNetworkOrder(Marshal.ReadInt32(b_scps)) & 0xffff;
                h_scps.Free();
            }

            //Link speed
            nodeValue = GetNodeValue("GevLinkSpeed");
            if (nodeValue != null)//check for null, though it should be fine as this is in basic registers (mandatory register)
            {
                int linkSpeed;
                try
                {
                    //link speed is in Mbps
                    linkSpeed = Convert.ToInt32(nodeValue);
                    // Mbps times 125 000 gives bytes per second; 1000 gives 125 000 000, the same
                    // as the default above. The product is an int, so link speeds above 17 179
                    // Mbps exceed the Int32 range.
                    bandwidthToUsePerSecond = linkSpeed * (1000000 / 8);//bytes per second
                }
                catch (Exception)
                {
                }
            }
            
            //calculate the number of packets per frame
            int dataBytesPerPacket = packetSize - 36;
            // Example: payload 1 000 000 and packet size 1500 give 1464 data bytes, 683 full
            // packets plus 2, and one more for the 88-byte remainder, 686 in all. A packet size of
            // 36 makes the divisor 0 and throws DivideByZeroException.
            numberOfPackets = (payloadSize / dataBytesPerPacket) + 2;
            if (payloadSize % dataBytesPerPacket != 0)
                numberOfPackets++;


            byte[] bufTickFrq = new byte[8];
            GCHandle gchTickFrq = GCHandle.Alloc(bufTickFrq, GCHandleType.Pinned);
            IntPtr ptrTickFrq = gchTickFrq.AddrOfPinnedObject();
            uint sizeTickFrq = 8;
            // Eight bytes from a fixed address are read into a pinned array and byte-swapped as a
            // 64-bit value; the result scales the per-packet delay at the end.
            J_Camera_ReadData(CameraHandle, 2364, ptrTickFrq, ref sizeTickFrq);
            interPacketDelayBaseUnit = System.Net.IPAddress.HostToNetworkOrder(Marshal.ReadInt64(ptrTickFrq));
            gchTickFrq.Free();

            //Header size
            headerSize = numberOfPackets * 54 + 36 + 8; //8 more bytes required for footer
            // Continuing the example: 686*54 + 36 + 8 = 37 088 header bytes, so bytesPerFrame is 1
            // 037 088.
            bytesPerFrame = payloadSize + headerSize;


            //usage
            reqReductionPercentage = (double)bytesPerFrame / bandwidthToUsePerSecond;

            //get the inter packet delay and limits
            CNode pdNode = GetNode("GevSCPD"); //optional device speicific node
            // Delay limits come from the first node found, GevSCPD and then PacketDelay; with
            // neither, the range 0 through Int32.MaxValue applies.
            if (pdNode == null)
            {
                pdNode = GetNode("PacketDelay");
                if (pdNode == null)
                {
                    byte[] bufferTmp = new byte[4];
                    GCHandle hTmp = GCHandle.Alloc(bufferTmp, GCHandleType.Pinned);
                    IntPtr bTmp = hTmp.AddrOfPinnedObject();
                    uint sizeTmp = 4;
                    J_Camera_ReadData(CameraHandle, 3332, bTmp, ref sizeTmp);
                    Int32 psc = System.Net.IPAddress.HostToNetworkOrder(Marshal.ReadInt32(bTmp));
                    defaultMinimumPacketDelay = 0;
                    defaultMaximumPacketDelay = Int32.MaxValue;
                    hTmp.Free();
                }
                else
                {
                    Int32 value = Convert.ToInt32(pdNode.Value);
                    defaultMinimumPacketDelay = Convert.ToInt32(pdNode.Min);
                    defaultMaximumPacketDelay = Convert.ToInt64(pdNode.Max);
                }
            }
            else
            {
                Int32 value = Convert.ToInt32(pdNode.Value);
                defaultMinimumPacketDelay = Convert.ToInt32(pdNode.Min);
                defaultMaximumPacketDelay = Convert.ToInt64(pdNode.Max);
            }

            //check to see if what is required is within the limits, so we calculate the
            //bandwidth required with a the default inter packet delay...just to be sure
            percentageOfBandwidthUsed = maxFramesPerSecond * bytesPerFrame / bandwidthToUsePerSecond;
            // Share of one second the frames need at maxFramesPerSecond, subtracted from the
            // expected share. Example: 30 * 1 037 088 / 125 000 000 is about 0.2489, and with 95
            // percent expected usage unusedBandwidth is about 0.7011.
            unusedBandwidth = ((expectedBandWidthUsagePercentage / 100) - percentageOfBandwidthUsed);

            // When the frames alone exceed the expected share, no idle time is left to add and the
            // minimum delay is returned.
            if (unusedBandwidth < 0)
            {
                string.Format("The calculated transmission time is too long!\nEither the number of frames per second ({0} fps) has to be lowered or the expected bandwidth usage ({1} %) has to be increased!",
                                maxFramesPerSecond.ToString(), expectedBandWidthUsagePercentage.ToString());
                estimatedPacketDelay = defaultMinimumPacketDelay;
            }
            else
            {
                //calculate the required fraction of percentage reduction
                double requiredReduction = unusedBandwidth / ((double)numberOfPackets * maxFramesPerSecond);

                // Adding 0.5 before truncation rounds a positive value half up; with a base value
                // of 1 000 000 000 the example gives 34 067.
                estimatedPacketDelay = (int)Math.Truncate(requiredReduction * interPacketDelayBaseUnit + 0.5);//integer truncation
                
                // The result is then clamped into the node's minimum and maximum, first from
                // below, then from above.
                if (estimatedPacketDelay < defaultMinimumPacketDelay)
                {
                    string.Format("The calculated Inter Packet Delay {0} is smaller than allowed minimum value {1}!\nThe value is forced to the minimum value automatically!",
                                   estimatedPacketDelay, defaultMinimumPacketDelay);
                    estimatedPacketDelay = defaultMinimumPacketDelay;
                }

                if (estimatedPacketDelay > defaultMaximumPacketDelay)
                {
                    string.Format("The calculated Inter Packet Delay {0} is greate than allowed maximum value {1}!\nThe value is forced to the maximum value automatically!",
                                   estimatedPacketDelay, defaultMaximumPacketDelay);
                    estimatedPacketDelay = Convert.ToInt32(defaultMaximumPacketDelay);
                }

            }

            return estimatedPacketDelay;
        }

        public  EFactoryError StartAsyncImageRecording(int count, AsyncImageRecordingMode mode, int skipCount)
        {
            //We are already recording, return Error
            if(_ImageRecordingRunning)
            {
                //Check if we want to clear the image buffer of recorded images?
                if(count == 0)
                {
                    FreeAsyncRecordedImages();

                    return EFactoryError.Success;
                }

                return EFactoryError.Error;
            }

            // Earlier images are freed before the new settings are stored, under the same lock
            // StopAsyncImageRecording takes, so a stop cannot run in the middle of this reset.
            lock(_RecordedImagesLock)
            {
                FreeAsyncRecordedImages();

                //Let's start with a new image recording
                _AsyncImageRecordingMode = mode;
                _ImagesToBeRecordedCount = count;
                _ImagesSkipCount = skipCount;
                // Both skip counters start at skipCount, and the total count restarts at 0 for the
                // new run.
                _ImagesSkippedCount = skipCount;
                _TotalRecordedImageCount = 0;
                // Set last, so the flag turns on only after the counters for this run are in
                // place.
                _ImageRecordingRunning = true;
            }

            return EFactoryError.Success;
        }

        public EFactoryError StopAsyncImageRecording()
        {
            // Stopping when no recording runs changes nothing and still returns Success.
            lock(_RecordedImagesLock)
            {
                if(_ImageRecordingRunning)
                {
                    _ImageRecordingRunning = false;
                    if(myAsyncImageRecordingDoneDelegate != null && _TotalRecordedImageCount > 0)
                    {
                        // BeginInvoke runs the callback asynchronously with the final count, so
                        // the caller does not wait for it; it is skipped when no callback is
                        // registered or no image was recorded.
                        myAsyncImageRecordingDoneDelegate.BeginInvoke(_TotalRecordedImageCount, null, null);
                    }
                }
            }

            return EFactoryError.Success;
        }


        #endregion
    }
}
