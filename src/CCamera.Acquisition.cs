/*
 * Starts and stops image streaming for a camera and manages the live view windows.
 * StartImageAcquisition works out the frame size and bytes per pixel from the camera's nodes. It
 * can open a main view window and, in the overload taking McIP, a second alpha-channel window for
 * RGBA formats. It then creates the stream thread with buffers sized from PayloadSize and calls
 * StartAcquisition, which resets the frame-rate statistics and executes the camera's
 * AcquisitionStart command. StopAcquisition executes AcquisitionStop. ViewWindowCallBackFunc
 * stores zoom and pan into shared fields, which the start methods write back to stretched windows.
 * No start or stop command is sent for Receiver or Peripheral devices or in read-only mode.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.ComponentModel;
using System.Timers;
using log4net;

namespace VeldaRio
{
	public partial class CCamera : IDisposable, ITaggedObject
	{
		/// <summary>
		/// Handles view-window events for the main and alpha windows. On a zoom/pan event it copies
		/// the window's current offset and zoom ratios into the shared ImageOffset, ZoomRatioX and
		/// ZoomRatioY fields. StartImageAcquisition later writes those back to stretched windows,
		/// so a restart keeps the user's view.
		/// </summary>
		private void ViewWindowCallBackFunc(IntPtr WindowHandle, Elvimex_FactoryWrapper.EIVWCallbackType Type, ref Elvimex_FactoryWrapper.IVWCallbackValue CallbackValue)
		{
			switch (Type)
			{
			// User may handle zooming and panning of the image.
			// J_Image_GetImageOffsetEx() gets the current offset and zoom ratios.
			case Elvimex_FactoryWrapper.EIVWCallbackType.J_IVW_CB_ZOOM_POS:
				// The first query reads the window that raised the event.
				Elvimex_FactoryWrapper.J_Image_GetImageOffsetEx(WindowHandle, ref ImageOffset, ref ZoomRatioX, ref ZoomRatioY);
				if (IntPtr.Zero != WindowHandle_AlphaChannel)
				{
					// When an alpha-channel window exists it is queried second, so its offset and
					// zoom are what remain in the shared fields, whichever window fired.
					Elvimex_FactoryWrapper.J_Image_GetImageOffsetEx(WindowHandle_AlphaChannel, ref ImageOffset, ref ZoomRatioX, ref ZoomRatioY);
				}
				break;
			}
			// ViewWindowEventDelegate is called for every callback type, not just zoom. A null
			// ViewWindowEventDelegate means nobody subscribed and the event is dropped.
			if (null != ViewWindowEventDelegate)
			{
				ViewWindowEventDelegate(this, Type, ref CallbackValue);
			}
		}

		/// <summary>
		/// Resets the frame statistics and, unless read-only, executes the camera's
		/// AcquisitionStart command node. Receiver and Peripheral devices get Success at once, with
		/// counters untouched. The return value is the first non-zero library result from node
		/// lookup or execution, or zero.
		/// </summary>
		public Elvimex_FactoryWrapper.EFactoryError StartAcquisition()
		{
			if (DeviceClass == EDeviceClass.Receiver || DeviceClass == EDeviceClass.Peripheral)
			{
				return Elvimex_FactoryWrapper.EFactoryError.Success;
			}

			lock (myFrameCounterTimer)
			{
				// The timer is switched off while the counters and averages are zeroed and
				// switched back on afterwards. The lock serialises this reset with any other code
				// that locks the same timer object.
				myFrameCounterTimer.Enabled = false;
				myAverageCounter.Reset();
				FramesCounted = 0;
				myAverageDisplayCounter.Reset();
				FramesDisplayed = 0;
				_FramesPerSecond = 0.0;
				_FramesDisplayedPerSecond = 0.0;
				// SkipFirst is set back to true at every start, together with the zeroed rates.
				SkipFirst = true;
				myFrameCounterTimer.Enabled = true;
				currentClockTimeSpan = new System.TimeSpan(0);
				previousClockTimeSpan = new System.TimeSpan(0);
				// Stopwatch.Start resumes timing without clearing the elapsed time.
				// StopAcquisition stops it, but nothing here resets it.
				stopWatch.Start();
			}

			// In read-only mode the statistics are still reset, but no command is sent and
			// _IsAcquisitionStartedInCamera keeps its previous value.
			if (bReadOnly)
			{
				return Elvimex_FactoryWrapper.EFactoryError.Success;
			}

			Elvimex_FactoryWrapper.EFactoryError e = Elvimex_FactoryWrapper.EFactoryError.Success;

			IntPtr hNode;
			// The command is looked up by node name. A zero result from the lookup gates
			// execution, and the started flag is set only when both calls return zero.
			e = Elvimex_FactoryWrapper.J_Camera_GetNodeByName(CameraHandle, "AcquisitionStart", out hNode);
			if (e == 0)
			{
				e = Elvimex_FactoryWrapper.J_Node_ExecuteCommand(hNode);
				if (e == 0)
				{
					_IsAcquisitionStartedInCamera = true;
				}
			}
			return e;
		}
		/// <summary>
		/// Stops the stopwatch first, for every device class and mode. It sends AcquisitionStop
		/// only when not read-only, a camera handle exists, and the device is neither Receiver nor
		/// Peripheral; every early exit returns Success.
		/// </summary>
		public Elvimex_FactoryWrapper.EFactoryError StopAcquisition()
		{
			if (stopWatch.IsRunning)
			{
				stopWatch.Stop();
			}
			
			if (bReadOnly)
			{
				return Elvimex_FactoryWrapper.EFactoryError.Success;
			}
			if (CameraHandle == IntPtr.Zero)
			{
				return Elvimex_FactoryWrapper.EFactoryError.Success;
			}
			if (DeviceClass == EDeviceClass.Receiver || DeviceClass == EDeviceClass.Peripheral)
			{
				return Elvimex_FactoryWrapper.EFactoryError.Success;
			}

			Elvimex_FactoryWrapper.EFactoryError e = Elvimex_FactoryWrapper.EFactoryError.Success;

			IntPtr hNode;
			e = Elvimex_FactoryWrapper.J_Camera_GetNodeByName(CameraHandle, "AcquisitionStop", out hNode);
			if (e == 0)
			{
				e = Elvimex_FactoryWrapper.J_Node_ExecuteCommand(hNode);
			}
			// The flag is cleared once the command path is reached, even if the lookup or the
			// command failed. The early returns above leave it unchanged.
			_IsAcquisitionStartedInCamera = false;
			return e;
		}

		[Category("Image Acquisition"), DisplayName("Number of frames to be captured"), Description("Number of frames to capture before automatic stop of acquisition")]
		public uint AcquisitionCount
		{
			get { return _AcquisitionCount; }
			set { _AcquisitionCount = value; }
		}
	    [Category("GigE Image Acquisition"), DisplayName("Enable packet-resend?"), Description("Enable Image Packet Resend")]
		public bool EnablePacketResend
		{
			get { return _EnablePacketResend; }
			set { _EnablePacketResend = value; }
		}
	    [Category("GigE Image Acquisition"), DisplayName("Pass corrupt frames from driver?"), Description("Pass Corrupt Frames from Driver")]
		public bool PassCorruptFrames
		{
			get { return _PassCorruptFrames; }
			set { _PassCorruptFrames = value; }
		}
        [Category("GigE Image Acquisition"), DisplayName("Number of resends requested"), Description("Number of requests made for missing packets.")]
        public uint NumberOfResendsRequested
        {
            // Queries the stream driver's count of resend requests. It returns 0 when there is no
            // open stream, for a generic device, or when two queries in a row fail; the last case
            // also logs a warning.
            get
            {
                if (StreamHandle != IntPtr.Zero && IsGeneric == false)
                {
                    Elvimex_FactoryWrapper.StreamInfoStruct StreamInfo = new Elvimex_FactoryWrapper.StreamInfoStruct();
                    // The size argument is passed by reference as 4 bytes, the size of the uint
                    // count being read.
                    uint iSyze = 4;
                    Elvimex_FactoryWrapper.EFactoryError error = Elvimex_FactoryWrapper.J_DataStream_GetStreamInfo(StreamHandle, Elvimex_FactoryWrapper.EStreamInfoCmd.STREAM_INFO_NUMBER_OF_RESENDS_REQUESTED_COUNT, ref StreamInfo, ref iSyze);
                    if(error != Elvimex_FactoryWrapper.EFactoryError.Success)
                    {
                        // A failed first query is repeated once with the same arguments before the
                        // getter gives up.
                        error = Elvimex_FactoryWrapper.J_DataStream_GetStreamInfo(StreamHandle, Elvimex_FactoryWrapper.EStreamInfoCmd.STREAM_INFO_NUMBER_OF_RESENDS_REQUESTED_COUNT, ref StreamInfo, ref iSyze);
                        if(error != Elvimex_FactoryWrapper.EFactoryError.Success)
                        {
                            log.Warn("Error with StreamInfo.NumberOfResendsRequested.");
                            return 0;
                        }
                    }
                    return StreamInfo.NumberOfResendsRequested;                    
                }
                return 0;
            }
        }

        /// <summary>
        /// Passes a zero child handle, so any window opened by the full overload is a top-level
        /// window rather than one embedded in a host control.
        /// </summary>
        public Elvimex_FactoryWrapper.EFactoryError StartImageAcquisition(bool ShowWindow, uint BufferCount)
        {
            return StartImageAcquisition(ShowWindow, BufferCount, IntPtr.Zero);
        }

		/// <summary>
		/// Validates the device, sizes the frame and pixel memory, and optionally opens the view
		/// window. It then creates the stream thread and finally sends the start command. It
		/// returns Error without touching anything when there are no data streams or the device is
		/// a Receiver or Peripheral. Failures after window setup go through StopImageAcquisition.
		/// </summary>
		public Elvimex_FactoryWrapper.EFactoryError StartImageAcquisition(bool ShowWindow, uint BufferCount, IntPtr ChildWindowHandle)
		{
			Elvimex_FactoryWrapper.EFactoryError error = Elvimex_FactoryWrapper.EFactoryError.Success;

			// The handle is stored before the checks below, so it is recorded even when the method
			// returns early.
			_ChildWindowHandle = ChildWindowHandle;

			if (_NumOfDataStreams == 0)
			{
				return Elvimex_FactoryWrapper.EFactoryError.Error;
			}
			if (DeviceClass == EDeviceClass.Receiver || DeviceClass == EDeviceClass.Peripheral)
			{
				return Elvimex_FactoryWrapper.EFactoryError.Error;
			}


			if (bReadOnly)
			{
				// In read-only mode the camera's nodes are invalidated before Width, Height,
				// PayloadSize and PixelFormat are read below.
				Elvimex_FactoryWrapper.J_Camera_InvalidateNodes(CameraHandle);
			}

			int imageX = 0;
			int imageY = 0;

            CNode hWidth = GetNode("Width");
		    CNode hHeight = GetNode("Height");
		    CNode hPayloadSize = GetNode("PayloadSize");
            try
            {
                // The frame size is the sensor maximum unless the maxima look open-ended (both at
                // least 16383, or either at least 65535); in that case the current Width and
                // Height are used. For example, maxima of 2048 x 1536 give 2048 x 1536 even with a
                // 640 x 480 region, while maxima of 65535 x 65535 give the current region.
                if( Convert.ToInt32(hWidth.Max) >= 16383 && Convert.ToInt32(hHeight.Max) >= 16383 ||
                    (Convert.ToInt32(hWidth.Max) >= 65535 || Convert.ToInt32(hHeight.Max) >= 65535) )
                {
                    imageX = Convert.ToInt32(hWidth.Value);
                    imageY = Convert.ToInt32(hHeight.Value);
                }
                else
                {
                    imageX = Convert.ToInt32(hWidth.Max);
                    imageY = Convert.ToInt32(hHeight.Max);
                }
            }
            catch (OverflowException)
            {
                // A maximum too large for int makes Convert.ToInt32 throw, and the current values
                // are used instead.
                imageX = Convert.ToInt32(hWidth.Value);
                imageY = Convert.ToInt32(hHeight.Value);
            }

			// AcquisitionSize keeps the size chosen above, which also sizes the view window and
			// the fallback buffer.
			AcquisitionSize.Width = imageX;
			AcquisitionSize.Height = imageY;

			// Work Out Memory Size:
			uint PixelTypeMemSize = 4;	// RGB

			// Get PixelTypeFormat for "Opening" the View window
			UInt64 PixelTypeValue = (UInt64)Elvimex_FactoryWrapper.EPixelFormatType.GVSP_PIX_MONO8;

			// When PixelFormat exists, the library translates the camera's enum value into its
			// pixel type and then into bytes per pixel. Without the node, the defaults of 4 bytes
			// and MONO8 stay in force and error stays Success.
			CNode hPix = GetNode("PixelFormat");
			if (hPix != null)
			{
				try
				{
                    ulong CameraPixelTypeValue;

                    // A Value that is not an IEnumValue throws here, and the catch below turns
                    // that into Error.
                    CameraPixelTypeValue = (ulong)((CNode.IEnumValue)hPix.Value).Value;
					
					error = Elvimex_FactoryWrapper.J_Image_Get_PixelFormat(CameraHandle, CameraPixelTypeValue, ref PixelTypeValue);
					if (error != Elvimex_FactoryWrapper.EFactoryError.Success)
					{
						return error;
					}

					PixelTypeMemSize = Elvimex_FactoryWrapper.GetPixelTypeMemorySize((Elvimex_FactoryWrapper.EPixelFormatType)PixelTypeValue);
				}
				catch (Exception)
				{
					return Elvimex_FactoryWrapper.EFactoryError.Error;
				}
			}
			Elvimex_FactoryWrapper.SIZE myimagesize = new Elvimex_FactoryWrapper.SIZE(imageX, imageY);

			Elvimex_FactoryWrapper.IVWOptionValue IVWVal = new Elvimex_FactoryWrapper.IVWOptionValue();

			// A window is set up only when the caller asks for one and display during acquisition
			// is enabled. Otherwise WindowHandle is set to zero, which also skips the zoom restore
			// at the end.
			if (ShowWindow && m_bEnableDisplayDuringAcquisition)
			{
				// Open ViewWindow if not open already
				if (IntPtr.Zero == WindowHandle)
				{
					// An already open window is reused as it is, and none of the sizing, option or
					// callback setup runs again. A new window's title is the model name, followed
					// by a dash and the user name when that is non-empty.
					String WindowTitle = ModelName;
					if (!UserName.Equals(""))
					{
						// only append if not empty
						WindowTitle += " - " + UserName;
					}

					int WindowSizeX = 0;
					int WindowSizeY = 0;
					// Create the Rectangle, which will hold for the window size
					Elvimex_FactoryWrapper.RECT AVT_WinRect = new Elvimex_FactoryWrapper.RECT(0, 0, 100, 100);
					// Without a child handle a top-level window is opened. Because && binds
					// tighter than ||, the saved _LiveVideoWindowRectangle is used only when
					// restoring is enabled and the saved size is not 0 x 0.
					if (ChildWindowHandle == IntPtr.Zero)
					{
						// Open Viewer and start acquistion if no Child Window Handle was sent to StartImageAcquisition

						if ((0 == _LiveVideoWindowRectangle.Width) &&
							(0 == _LiveVideoWindowRectangle.Height) ||
							(false == _RestoreLiveVideoWindow))
						{
							// Do not attempt to fit the image into a window small than what the image needs.
							if (imageX + (2 * SystemInformation.Border3DSize.Width) > Screen.PrimaryScreen.WorkingArea.Width)
							{        // We don't fit horisontally
								// Set window size to the width of the screen (maintain borders)
								WindowSizeX = Screen.PrimaryScreen.WorkingArea.Width - (2 * SystemInformation.Border3DSize.Width);
							}
							else
							{
								// Example: an image 2048 wide, a 3D border of 2 and a working
								// width of 1920 give 2048 + 4 > 1920, so the window becomes 1916
								// wide. A 1280-wide image keeps its own width.
								WindowSizeX = imageX;
							}

							// Vertically the border is counted once plus the caption. With image
							// height 1536, border 2, caption 23 and working height 1040, 1561 >
							// 1040, so the window becomes 1040 - 25 = 1015 high.
							if (imageY + SystemInformation.Border3DSize.Height + SystemInformation.CaptionHeight > Screen.PrimaryScreen.WorkingArea.Height)
							{
								// We don't fit vertically
								// Set window size to the height of the screen (maintain caption height and borders)
								WindowSizeY = Screen.PrimaryScreen.WorkingArea.Height - SystemInformation.Border3DSize.Height - SystemInformation.CaptionHeight;
							}
							else
							{
								WindowSizeY = imageY;
							}
							// Setup Window sizes:
							AVT_WinRect = new Elvimex_FactoryWrapper.RECT(0, 0, WindowSizeX, WindowSizeY);
							// With restoring on, the computed size is saved at origin 0,0 through
							// SaveFrameWindow. The next start then finds a non-zero saved size and
							// reuses it instead of recomputing.
							if (true == RestoreLiveVideoWindow)
							{
								this._LiveVideoWindowRectangle.X = 0;
								this._LiveVideoWindowRectangle.Y = 0;
								this._LiveVideoWindowRectangle.Width = WindowSizeX;
								this._LiveVideoWindowRectangle.Height = WindowSizeY;
								SaveFrameWindow();
							}
						}
						else
						{
							// Use width and height from RestoreLiveVideoWindow
							AVT_WinRect = new Elvimex_FactoryWrapper.RECT(
															_LiveVideoWindowRectangle.X,
															_LiveVideoWindowRectangle.Y,
															_LiveVideoWindowRectangle.X + _LiveVideoWindowRectangle.Width,
															_LiveVideoWindowRectangle.Y + _LiveVideoWindowRectangle.Height
														);
						}

						// The stretch setting picks a stretched or a plain overlapped window. In
						// both cases the image size passed is the acquisition size, not the window
						// size.
						if (true == _StretchLiveVideo)
						{
							error = Elvimex_FactoryWrapper.J_Image_OpenViewWindowEx(Elvimex_FactoryWrapper.EIVWWindowType.OverlappedStretch, WindowTitle, ref AVT_WinRect, ref myimagesize, IntPtr.Zero, out WindowHandle);
						}
						else
						{
							error = Elvimex_FactoryWrapper.J_Image_OpenViewWindowEx(Elvimex_FactoryWrapper.EIVWWindowType.Overlapped, WindowTitle, ref AVT_WinRect, ref myimagesize, IntPtr.Zero, out WindowHandle);
						}
						if (0 != error)
						{
							return error;
                        }

                        // Mouse zoom and cursor display follow the camera's settings, and the
                        // view-window callback delegate is attached so that zoom changes reach
                        // ViewWindowCallBackFunc.
                        IVWVal.BooleanValue = _EnableMouseZoom;
                        error = Elvimex_FactoryWrapper.J_Image_SetViewWindowOption(WindowHandle, Elvimex_FactoryWrapper.EIVWOptionType.MouseZoom, ref IVWVal);
                        IVWVal.BooleanValue = _EnableMouseCursorDisplay;
                        error = Elvimex_FactoryWrapper.J_Image_SetViewWindowOption(WindowHandle, Elvimex_FactoryWrapper.EIVWOptionType.MouseCursor, ref IVWVal);
						error = Elvimex_FactoryWrapper.J_Image_SetViewWindowCallback(WindowHandle, IntPtr.Zero, myViewWindowEventDelegate);

                        // We must notify the SDK of the final windowsize otherwise default is 320x240 stretched to a larger view when using auto-open window
                        error = Elvimex_FactoryWrapper.J_Image_GetFrameWindowRect(WindowHandle, ref this.frameWindowReadFromVL);
                        if (0 != error)
                        {
                            return error;
                        }

					}
					else
					{
						// Create a C# Control for the ChildWindow, which we use to get hte size of the container window.
						Control control = Control.FromChildHandle(ChildWindowHandle);

						// In child mode the window rectangle is the host control's current width
						// and height at origin 0,0. The saved rectangle and the screen-fit logic
						// are not used.
						AVT_WinRect = new Elvimex_FactoryWrapper.RECT(0, 0, control.Width, control.Height);
						if (true == _StretchLiveVideo)
						{
							error = Elvimex_FactoryWrapper.J_Image_OpenViewWindowEx(Elvimex_FactoryWrapper.EIVWWindowType.ChildStretch, WindowTitle, ref AVT_WinRect, ref myimagesize, ChildWindowHandle, out WindowHandle);
						}
						else
						{
							error = Elvimex_FactoryWrapper.J_Image_OpenViewWindowEx(Elvimex_FactoryWrapper.EIVWWindowType.Child, WindowTitle, ref AVT_WinRect, ref myimagesize, ChildWindowHandle, out WindowHandle);
						}

						if (0 != error)
						{
							return error;
						}

                        IVWVal.BooleanValue = _EnableMouseZoom;
                        error = Elvimex_FactoryWrapper.J_Image_SetViewWindowOption(WindowHandle, Elvimex_FactoryWrapper.EIVWOptionType.MouseZoom, ref IVWVal);
                        IVWVal.BooleanValue = _EnableMouseCursorDisplay;
                        error = Elvimex_FactoryWrapper.J_Image_SetViewWindowOption(WindowHandle, Elvimex_FactoryWrapper.EIVWOptionType.MouseCursor, ref IVWVal);
						error = Elvimex_FactoryWrapper.J_Image_SetViewWindowCallback(WindowHandle, IntPtr.Zero, myViewWindowEventDelegate);
						if (0 != error)
						{
							return error;
						}
					}
				}
			}
			else
			{
				WindowHandle = IntPtr.Zero;
			}
			// Open Datastream and start acquisition (in this case open Memory Mode stream)
			if (Elvimex_FactoryWrapper.EFactoryError.Success == error)
			{
				// The default buffer is width x height x bytes per pixel, for example 2048 x 1536
				// x 4 = 12,582,912 bytes. When the camera has a PayloadSize node, its value
				// replaces this.
				uint BufferSize = (uint)imageX * (uint)imageY * PixelTypeMemSize;
				if (hPayloadSize != null)
				{
					BufferSize = Convert.ToUInt32(hPayloadSize.Value);
				}

				// The camera is started only after the stream thread and its buffers exist, so
				// early frames have somewhere to land. If thread creation or the start command
				// fails, everything opened so far is torn down.
				if (CreateStreamThread(0, BufferSize, BufferCount, 0))
				{
					error = StartAcquisition();
					if (Elvimex_FactoryWrapper.EFactoryError.Success != error)
					{
						StopImageAcquisition();
						return error;
					}
					// _IsAcquisitionRunning is set only after both the stream thread and the
					// camera start command have succeeded.
					_IsAcquisitionRunning = true;
				}
				else
				{

					StopImageAcquisition();
					return Elvimex_FactoryWrapper.EFactoryError.Error;
				}
			}
			else
			{
				// A non-success code left from window setup also goes through StopImageAcquisition
				// and is reported as the generic Error, not the original code.
				StopImageAcquisition();
				return Elvimex_FactoryWrapper.EFactoryError.Error;
			}
			// The zoom and pan last recorded by ViewWindowCallBackFunc are written back only to a
			// stretched window. The result of that call becomes the return value.
			if ((IntPtr.Zero != WindowHandle) && (true == _StretchLiveVideo))
			{
				// Set Zooming parameters
				error = Elvimex_FactoryWrapper.J_Image_SetImageOffsetEx(WindowHandle, ref ImageOffset, ZoomRatioX, ZoomRatioY);
			}
			return error;
		}

        /// <summary>
        /// Passes McIP through unchanged with a zero child handle, so any window opened is a
        /// top-level window.
        /// </summary>
        public Elvimex_FactoryWrapper.EFactoryError StartImageAcquisition(bool ShowWindow, uint BufferCount, uint McIP)
        {
            return StartImageAcquisition(ShowWindow, BufferCount, McIP, IntPtr.Zero);
        }

		/// <summary>
		/// Does the same work as the overload without McIP, with three differences. It passes McIP
		/// to CreateStreamThread and does not invalidate nodes in read-only mode. It can also open
		/// a second alpha-channel window, with the same type, size and options as the main one,
		/// when the pixel format carries an alpha channel.
		/// </summary>
		public Elvimex_FactoryWrapper.EFactoryError StartImageAcquisition(bool ShowWindow, uint BufferCount, uint McIP, IntPtr ChildWindowHandle)
		{
			Elvimex_FactoryWrapper.EFactoryError error = Elvimex_FactoryWrapper.EFactoryError.Success;

			_ChildWindowHandle = ChildWindowHandle;

			if (_NumOfDataStreams == 0)
			{
				return Elvimex_FactoryWrapper.EFactoryError.Error;
			}
			if (DeviceClass == EDeviceClass.Receiver || DeviceClass == EDeviceClass.Peripheral)
			{
				return Elvimex_FactoryWrapper.EFactoryError.Error;
			}
			int imageX = 0;
			int imageY = 0;
            
            CNode hWidth = GetNode("Width");
            CNode hHeight = GetNode("Height");
            CNode hPayloadSize = GetNode("PayloadSize");
            try
            {
                // Same size rule as the other overload: the maxima are used unless both reach
                // 16383 or either reaches 65535, and the current values are used when a maximum
                // overflows int.
                if( Convert.ToInt32(hWidth.Max) >= 16383 && Convert.ToInt32(hHeight.Max) >= 16383 ||
                    (Convert.ToInt32(hWidth.Max) >= 65535 || Convert.ToInt32(hHeight.Max) >= 65535) )
                {
                    imageX = Convert.ToInt32(hWidth.Value);
                    imageY = Convert.ToInt32(hHeight.Value);
                }
                else
                {
                    imageX = Convert.ToInt32(hWidth.Max);
                    imageY = Convert.ToInt32(hHeight.Max);
                }
            }
            catch (OverflowException)
            {
                imageX = Convert.ToInt32(hWidth.Value);
                imageY = Convert.ToInt32(hHeight.Value);
            }

			AcquisitionSize.Width = imageX;
			AcquisitionSize.Height = imageY;

			// Work Out Memory Size:
			uint PixelTypeMemSize = 4;	// RGB

			// Get PixelTypeFormat for "Opening" the View window
			UInt64 PixelTypeValue = (UInt64)Elvimex_FactoryWrapper.EPixelFormatType.GVSP_PIX_MONO8;

			// The pixel-format translation and its failures behave exactly as in the other
			// overload: a failed translation returns its code and any exception returns Error.
			CNode hPix = GetNode("PixelFormat");
			if (hPix != null)
			{
				try
				{
                    ulong CameraPixelTypeValue;

                    CameraPixelTypeValue = (ulong)((CNode.IEnumValue)hPix.Value).Value;

					error = Elvimex_FactoryWrapper.J_Image_Get_PixelFormat(CameraHandle, CameraPixelTypeValue, ref PixelTypeValue);
					if (error != Elvimex_FactoryWrapper.EFactoryError.Success)
					{
						return error;
					}

					PixelTypeMemSize = Elvimex_FactoryWrapper.GetPixelTypeMemorySize((Elvimex_FactoryWrapper.EPixelFormatType)PixelTypeValue);
				}
				catch (Exception)
				{
					return Elvimex_FactoryWrapper.EFactoryError.Error;
				}
			}
			Elvimex_FactoryWrapper.SIZE myimagesize = new Elvimex_FactoryWrapper.SIZE(imageX, imageY);

			Elvimex_FactoryWrapper.IVWOptionValue IVWVal = new Elvimex_FactoryWrapper.IVWOptionValue();

			// Becomes true only when multispectral display is enabled, the pixel format
			// translates, no alpha window is open yet, and the format is one of the eight RGBA or
			// BGRA variants below. It then drives every alpha-window step.
			bool EnableMultiSpectralDisplayRun = false;

			// Work out if we need to display the window
			if (ShowWindow && m_bEnableDisplayDuringAcquisition)
			{
				// Title to display in Window
				String WindowTitle = ModelName;
				if (!UserName.Equals(""))
				{
					// only append if not empty
					WindowTitle += " - " + UserName;
				}

				int WindowSizeX = 0;
				int WindowSizeY = 0;
				// Create the Rectangle, which will hold for the window size
				Elvimex_FactoryWrapper.RECT AVT_WinRect = new Elvimex_FactoryWrapper.RECT(0, 0, 100, 100);
				Elvimex_FactoryWrapper.RECT AVT_WinRect_Alpha = new Elvimex_FactoryWrapper.RECT(0, 0, 100, 100);

				// Work out if we need to display the multispectral stream as well
				if (m_bEnableMultiSpectralDisplay)
				{
					// Get PixelTypeFormat for "Opening" the View window
					ulong pixelDesc;

					CNode hPix2 = GetNode("PixelFormat");
					UInt64 MultiSpectralPixelType = (UInt64)Elvimex_FactoryWrapper.EPixelFormatType.GVSP_PIX_MONO8;
					if (hPix2 != null)
					{
						try
						{
							// Exceptions in this probe are swallowed and only leave the alpha
							// window disabled; they do not stop acquisition.
							pixelDesc = (ulong)((CNode.IEnumValue)hPix2.Value).Value;

							if (Elvimex_FactoryWrapper.EFactoryError.Success == Elvimex_FactoryWrapper.J_Image_Get_PixelFormat(CameraHandle, pixelDesc, ref MultiSpectralPixelType))
							{
								// An alpha window that is already open keeps the flag false, so
								// none of the alpha setup below runs again and that window is left
								// as it is.
								if (IntPtr.Zero == WindowHandle_AlphaChannel)
								{
									Elvimex_FactoryWrapper.EPixelFormatType pixelFormat = (Elvimex_FactoryWrapper.EPixelFormatType)MultiSpectralPixelType;
									switch (pixelFormat)
									{
											case Elvimex_FactoryWrapper.EPixelFormatType.PFNC_PIX_RGBa8:
											case Elvimex_FactoryWrapper.EPixelFormatType.PFNC_PIX_BGRa8:
											case Elvimex_FactoryWrapper.EPixelFormatType.PFNC_PIX_RGBA10_PACKED:
											case Elvimex_FactoryWrapper.EPixelFormatType.PFNC_PIX_RGBA12_PACKED:
											case Elvimex_FactoryWrapper.EPixelFormatType.PFNC_PIX_RGBa10:
											case Elvimex_FactoryWrapper.EPixelFormatType.PFNC_PIX_RGBa12:
											case Elvimex_FactoryWrapper.EPixelFormatType.PFNC_PIX_RGBa14:
											case Elvimex_FactoryWrapper.EPixelFormatType.PFNC_PIX_RGBa16:
										{
											EnableMultiSpectralDisplayRun = true;
											break;
										}
									}
								}
							}
						}
						catch (Exception)
						{
						}
					}
				}

				// Open ViewWindow if not open already
				if (IntPtr.Zero == WindowHandle)
				{
					// The rectangle rules match the other overload. The alpha window receives an
					// identical rectangle, so both windows open at the same place and size.
					if (IntPtr.Zero == ChildWindowHandle)
					{
						// Open Viewer and start acquistion if no Child Window Handle was sent to StartImageAcquisition
						if ((0 == _LiveVideoWindowRectangle.Width) &&
							(0 == _LiveVideoWindowRectangle.Height) ||
							(false == _RestoreLiveVideoWindow))
						{
							// Do not attempt to fit the image into a window small than what the image needs.
							if (imageX + (2 * SystemInformation.Border3DSize.Width) > Screen.PrimaryScreen.WorkingArea.Width)
							{        // We don't fit horisontally
								// Set window size to the width of the screen (maintain borders)
								WindowSizeX = Screen.PrimaryScreen.WorkingArea.Width - (2 * SystemInformation.Border3DSize.Width);
							}
							else
							{
								WindowSizeX = imageX;
							}

							if (imageY + SystemInformation.Border3DSize.Height + SystemInformation.CaptionHeight > Screen.PrimaryScreen.WorkingArea.Height)
							{
								// We don't fit vertically
								// Set window size to the height of the screen (maintain caption height and borders)
								WindowSizeY = Screen.PrimaryScreen.WorkingArea.Height - SystemInformation.Border3DSize.Height - SystemInformation.CaptionHeight;
							}
							else
							{
								WindowSizeY = imageY;
							}

							// Setup Window sizes:
							AVT_WinRect = new Elvimex_FactoryWrapper.RECT(0, 0, WindowSizeX, WindowSizeY);
							if (EnableMultiSpectralDisplayRun)
							{
								AVT_WinRect_Alpha = new Elvimex_FactoryWrapper.RECT(0, 0, WindowSizeX, WindowSizeY);
							}
							if (true == _RestoreLiveVideoWindow)
							{
								this._LiveVideoWindowRectangle.X = 0;
								this._LiveVideoWindowRectangle.Y = 0;
								this._LiveVideoWindowRectangle.Width = WindowSizeX;
								this._LiveVideoWindowRectangle.Height = WindowSizeY;
								SaveFrameWindow();
							}
						}
						else
						{
							// Use width and height from RestoreLiveVideoWindow
							AVT_WinRect = new Elvimex_FactoryWrapper.RECT(
															_LiveVideoWindowRectangle.X,
															_LiveVideoWindowRectangle.Y,
															_LiveVideoWindowRectangle.X + _LiveVideoWindowRectangle.Width,
															_LiveVideoWindowRectangle.Y + _LiveVideoWindowRectangle.Height
														);
							if (EnableMultiSpectralDisplayRun)
							{
								AVT_WinRect_Alpha = new Elvimex_FactoryWrapper.RECT(
																		_LiveVideoWindowRectangle.X,
																		_LiveVideoWindowRectangle.Y,
																		_LiveVideoWindowRectangle.X + _LiveVideoWindowRectangle.Width,
																		_LiveVideoWindowRectangle.Y + _LiveVideoWindowRectangle.Height
																	);
							}
						}

						if (true == _StretchLiveVideo)
						{
							// The main window is opened and checked first, and the alpha window
							// follows with the same window type. In the stretched case the alpha
							// window's title also gets an " (Alpha Chan.)" suffix.
							error = Elvimex_FactoryWrapper.J_Image_OpenViewWindowEx(Elvimex_FactoryWrapper.EIVWWindowType.OverlappedStretch, WindowTitle, ref AVT_WinRect, ref myimagesize, IntPtr.Zero, out WindowHandle);
							if (0 != error)
							{
								return error;
							}
							if (EnableMultiSpectralDisplayRun)
							{
								error = Elvimex_FactoryWrapper.J_Image_OpenViewWindowEx(Elvimex_FactoryWrapper.EIVWWindowType.OverlappedStretch, WindowTitle + " (Alpha Chan.)", ref AVT_WinRect_Alpha, ref myimagesize, IntPtr.Zero, out WindowHandle_AlphaChannel);
							}
						}
						else
						{
							error = Elvimex_FactoryWrapper.J_Image_OpenViewWindowEx(Elvimex_FactoryWrapper.EIVWWindowType.Overlapped, WindowTitle, ref AVT_WinRect, ref myimagesize, IntPtr.Zero, out WindowHandle);
							if (0 != error)
							{
								return error;
							}
							if (EnableMultiSpectralDisplayRun)
							{
								error = Elvimex_FactoryWrapper.J_Image_OpenViewWindowEx(Elvimex_FactoryWrapper.EIVWWindowType.Overlapped, WindowTitle, ref AVT_WinRect_Alpha, ref myimagesize, IntPtr.Zero, out WindowHandle_AlphaChannel);
							}
						}
						// This check covers the alpha-window result, since a failure to open the
						// main window has already returned.
						if (0 != error)
						{
							return error;
						}

                        // Each option is applied to the main window and, when present, to the
                        // alpha window with the same IVWVal value, so both windows zoom and show
                        // the cursor alike.
                        IVWVal.BooleanValue = _EnableMouseZoom;
                        error = Elvimex_FactoryWrapper.J_Image_SetViewWindowOption(WindowHandle, Elvimex_FactoryWrapper.EIVWOptionType.MouseZoom, ref IVWVal);
						if (EnableMultiSpectralDisplayRun)
						{
                            error = Elvimex_FactoryWrapper.J_Image_SetViewWindowOption(WindowHandle_AlphaChannel, Elvimex_FactoryWrapper.EIVWOptionType.MouseZoom, ref IVWVal);
						}

                        IVWVal.BooleanValue = _EnableMouseCursorDisplay;
                        error = Elvimex_FactoryWrapper.J_Image_SetViewWindowOption(WindowHandle, Elvimex_FactoryWrapper.EIVWOptionType.MouseCursor, ref IVWVal);
						if (EnableMultiSpectralDisplayRun)
						{
                            error = Elvimex_FactoryWrapper.J_Image_SetViewWindowOption(WindowHandle_AlphaChannel, Elvimex_FactoryWrapper.EIVWOptionType.MouseCursor, ref IVWVal);
						}
						// The same callback delegate is attached to both windows, which is why
						// ViewWindowCallBackFunc also queries the alpha window on zoom events.
						error = Elvimex_FactoryWrapper.J_Image_SetViewWindowCallback(WindowHandle, IntPtr.Zero, myViewWindowEventDelegate);
						if (EnableMultiSpectralDisplayRun)
						{
							error = Elvimex_FactoryWrapper.J_Image_SetViewWindowCallback(WindowHandle_AlphaChannel, IntPtr.Zero, myViewWindowEventDelegate);
						}


						// We must notify the SDK of the final windowsize otherwise default is 320x240 stretched to a larger view when using auto-open window
						error = Elvimex_FactoryWrapper.J_Image_GetFrameWindowRect(WindowHandle, ref this.frameWindowReadFromVL);
						if (0 != error)
						{
							return error;
						}
						// Both windows write into the same frameWindowReadFromVL field, so after
						// this block it holds the alpha window's rectangle when one was opened.
						if (EnableMultiSpectralDisplayRun)
						{
							error = Elvimex_FactoryWrapper.J_Image_GetFrameWindowRect(WindowHandle_AlphaChannel, ref this.frameWindowReadFromVL);
							if (0 != error)
							{
								return error;
							}
						}
					}
					else
					{
						// Open Viewer and start acquistion if Child Window Handle was sent to StartImageAcquisition

						// Create a C# Control for the ChildHandle, which we use to get hte size of the container window.
						Control control = Control.FromChildHandle(ChildWindowHandle);

						// In child mode both windows are created inside the same host control and
						// are sized from it.
						AVT_WinRect = new Elvimex_FactoryWrapper.RECT(0, 0, control.Width, control.Height);
						if (EnableMultiSpectralDisplayRun)
						{
							AVT_WinRect_Alpha = new Elvimex_FactoryWrapper.RECT(0, 0, control.Width, control.Height);
						}
						if (true == this._StretchLiveVideo)
						{
							error = Elvimex_FactoryWrapper.J_Image_OpenViewWindowEx(Elvimex_FactoryWrapper.EIVWWindowType.ChildStretch, WindowTitle, ref AVT_WinRect, ref myimagesize, ChildWindowHandle, out WindowHandle);
							if (EnableMultiSpectralDisplayRun)
							{
								error = Elvimex_FactoryWrapper.J_Image_OpenViewWindowEx(Elvimex_FactoryWrapper.EIVWWindowType.ChildStretch, WindowTitle, ref AVT_WinRect_Alpha, ref myimagesize, ChildWindowHandle, out WindowHandle_AlphaChannel);
							}
						}
						else
						{
							error = Elvimex_FactoryWrapper.J_Image_OpenViewWindowEx(Elvimex_FactoryWrapper.EIVWWindowType.Child, WindowTitle, ref AVT_WinRect, ref myimagesize, ChildWindowHandle, out WindowHandle);
							if (EnableMultiSpectralDisplayRun)
							{
								error = Elvimex_FactoryWrapper.J_Image_OpenViewWindowEx(Elvimex_FactoryWrapper.EIVWWindowType.Child, WindowTitle, ref AVT_WinRect_Alpha, ref myimagesize, ChildWindowHandle, out WindowHandle_AlphaChannel);
							}
						}

                        IVWVal.BooleanValue = _EnableMouseZoom;
                        error = Elvimex_FactoryWrapper.J_Image_SetViewWindowOption(WindowHandle, Elvimex_FactoryWrapper.EIVWOptionType.MouseZoom, ref IVWVal);
						if (EnableMultiSpectralDisplayRun)
						{
                            error = Elvimex_FactoryWrapper.J_Image_SetViewWindowOption(WindowHandle_AlphaChannel, Elvimex_FactoryWrapper.EIVWOptionType.MouseZoom, ref IVWVal);
						}

                        IVWVal.BooleanValue = _EnableMouseCursorDisplay;
                        error = Elvimex_FactoryWrapper.J_Image_SetViewWindowOption(WindowHandle, Elvimex_FactoryWrapper.EIVWOptionType.MouseCursor, ref IVWVal);
						if (EnableMultiSpectralDisplayRun)
						{
                            error = Elvimex_FactoryWrapper.J_Image_SetViewWindowOption(WindowHandle_AlphaChannel, Elvimex_FactoryWrapper.EIVWOptionType.MouseCursor, ref IVWVal);
						}
						error = Elvimex_FactoryWrapper.J_Image_SetViewWindowCallback(WindowHandle, IntPtr.Zero, myViewWindowEventDelegate);
						if (0 != error)
						{
							return error;
						}
						if (EnableMultiSpectralDisplayRun)
						{
							error = Elvimex_FactoryWrapper.J_Image_SetViewWindowCallback(WindowHandle_AlphaChannel, IntPtr.Zero, myViewWindowEventDelegate);
							if (0 != error)
							{
								return error;
							}
						}
					}
				}
			}
			else
			{
				WindowHandle = IntPtr.Zero;
			}
			// Open Datastream and start acquisition (in this case open Memory Mode stream)
			if (Elvimex_FactoryWrapper.EFactoryError.Success == error)
			{
                // Here PayloadSize takes precedence, and the computed size is only a fallback.
                // Convert.ToUInt32 throws OverflowException when the product is negative or larger
                // than the uint range.
                uint BufferSize = 0;
				if (hPayloadSize != null)
				{
					BufferSize = Convert.ToUInt32(hPayloadSize.Value);
				}
				else
				{
					BufferSize = Convert.ToUInt32(imageX * imageY * PixelTypeMemSize);
				}

				// Check whether or not the stream thread was created.
				if (CreateStreamThread(0, BufferSize, BufferCount, McIP))
				{
					error = StartAcquisition();
					if (Elvimex_FactoryWrapper.EFactoryError.Success != error)
					{
						StopImageAcquisition();
						return error;
					}
					_IsAcquisitionRunning = true;
				}
				else
				{
					StopImageAcquisition();
					return Elvimex_FactoryWrapper.EFactoryError.Error;
				}
			}
			else
			{
				// As in the other overload, a leftover non-success code is replaced by the generic
				// Error after StopImageAcquisition runs.
				StopImageAcquisition();
				return Elvimex_FactoryWrapper.EFactoryError.Error;
			}
			if ((IntPtr.Zero != WindowHandle) && (true == _StretchLiveVideo))
			{
				// Set Zooming parameters
				error = Elvimex_FactoryWrapper.J_Image_SetImageOffsetEx(WindowHandle, ref ImageOffset, ZoomRatioX, ZoomRatioY);
			}
			// The alpha window gets the stored offset and zoom only if it was opened during this
			// call. A window left open from an earlier call is not updated.
			if ((true == EnableMultiSpectralDisplayRun) && (IntPtr.Zero != WindowHandle_AlphaChannel) && (true == _StretchLiveVideo))
			{
				// Set Zooming parameters
				error = Elvimex_FactoryWrapper.J_Image_SetImageOffsetEx(WindowHandle_AlphaChannel, ref ImageOffset, ZoomRatioX, ZoomRatioY);
			}
			// Returns the result of the last zoom call, or Success from the start sequence when no
			// zoom was applied.
			return error;
		}
    }
}
