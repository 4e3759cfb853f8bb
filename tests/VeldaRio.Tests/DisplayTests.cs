/*
 * Tests the live display windows, image processing and the per-camera files stored for display and
 * colour on simulated cameras, using Windows Forms controls as hosts. Each test first calls
 * Sim.NewSdkData, and the folder it returns is where the window and gain files appear. With opens
 * a camera at 160x120, optionally in single-frame mode, and runs the body. It then stops
 * acquisition and sets width, height and acquisition mode back, since the simulated camera keeps
 * them. ZoomEvents subscribes a recorder of zoom position callbacks whose list the display tests
 * compare with expected strings. Some tests open a second factory afterwards to check that what a
 * camera stored is read back at the next Open.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Xunit;
using static VeldaRio.Elvimex_FactoryWrapper;

namespace VeldaRio.Tests
{
    public class DisplayTests
    {
        /// <summary>The camera, open, at 160x120 so frames are quick.</summary>
        static CCamera Open(CFactory f, string model, bool singleFrame = false)
        {
            CCamera cam = Sim.Camera(f, model);
            Assert.Equal(EFactoryError.Success, cam.Open());
            cam.GetNode("Width").Value = 160L;
            cam.GetNode("Height").Value = 120L;
            // Single-frame mode ends after one frame, so a test waiting for FrameCounter == 1 gets
            // one fixed frame.
            if (singleFrame) cam.GetNode("AcquisitionMode").Value = "SingleFrame";
            return cam;
        }

        /// <summary>Runs body on the open camera, then stops it and undoes what Open set (the simulated camera keeps it).</summary>
        static void With(string model, Action<CFactory, CCamera> body, bool singleFrame = false)
        {
            using (var f = Sim.Factory())
            {
                CCamera cam = Open(f, model, singleFrame);
                try { body(f, cam); }
                finally
                {
                    cam.StopImageAcquisition();
                    // Width and Height go back to each node's maximum rather than to a value saved
                    // before Open.
                    cam.GetNode("Width").Value = cam.GetNode("Width").Max;
                    cam.GetNode("Height").Value = cam.GetNode("Height").Max;
                    cam.GetNode("AcquisitionMode").Value = "Continuous";
                }
            }
        }

        /// <summary>Each ZOOM_POS event the caller gets, as "x,y@zoomX/zoomY".</summary>
        static List<string> ZoomEvents(CCamera cam)
        {
            var events = new List<string>();
            // The value union is read for every callback type, but only zoom position callbacks
            // are recorded, each addition taking the list's lock.
            cam.ViewWindowEventDelegate += (CCamera c, EIVWCallbackType type, ref IVWCallbackValue v) =>
            {
                ZoomPos z = v.ZoomPosValue;
                if (type == EIVWCallbackType.J_IVW_CB_ZOOM_POS)
                    lock (events) events.Add(z.Offset.X + "," + z.Offset.Y + "@" + z.ZoomRatioX + "/" + z.ZoomRatioY);
            };
            return events;
        }

        [Fact]
        public void LiveWindowShowsFramesAndReportsZoomAndPan()
        {
            Sim.NewSdkData();
            With(Sim.Mono, (f, cam) =>
            {
                List<string> events = ZoomEvents(cam);
                // Before any display window exists, zooming reports NoData and adds no event.
                Assert.Equal(EFactoryError.NoData, cam.ZoomIn()); // no window yet
                // The first argument, true, opens the live display window together with the
                // stream.
                Assert.Equal(EFactoryError.Success, cam.StartImageAcquisition(true, 4));
                // A displayed-frame rate above zero shows that the window is drawing.
                Assert.True(Sim.WaitFor(() => cam.FramesDisplayedPerSecond > 0));
                // the window holds the 1280x1024 sensor-size buffer; zooming keeps the centre
                Assert.Equal(EFactoryError.Success, cam.ZoomIn(10));
                Assert.Equal(EFactoryError.Success, cam.ZoomOut(5));
                Assert.Equal(EFactoryError.Success, cam.ZoomDirect(50));
                // NavigateLeft(20) moves x from 320 to 300, and NavigateUp(300) would pass the top
                // edge, so y stops at 0.
                Assert.Equal(EFactoryError.Success, cam.NavigateLeft(20));
                Assert.Equal(EFactoryError.Success, cam.NavigateUp(300));
                // Out-of-range steps are rejected with InvalidParameter and leave no event.
                Assert.Equal(EFactoryError.InvalidParameter, cam.ZoomDirect(101));
                Assert.Equal(EFactoryError.InvalidParameter, cam.ZoomIn(0));
                cam.StopImageAcquisition();
                // With the window gone, navigation gives NoData.
                Assert.Equal(EFactoryError.NoData, cam.NavigateCenter());
                // a new window gets the last zoom and pan
                Assert.Equal(EFactoryError.Success, cam.StartImageAcquisition(true, 4));
                // The reopened window first reports the kept 300,0 at 50 %, and the reset then
                // reports 0,0 at 100 %.
                Assert.Equal(EFactoryError.Success, cam.ZoomReset());
                // With stretching off, the test expects zooming to give NoData even though the
                // window is open.
                cam.StretchLiveVideo = false;
                Assert.Equal(EFactoryError.NoData, cam.ZoomIn());
                Assert.Equal(new[] { "64,52@90/90", "32,26@95/95", "320,256@50/50", "300,256@50/50", "300,0@50/50",
                                     "300,0@50/50", "0,0@100/100" }, events);
            });
        }

        [Fact]
        public void ChildControlAndMulticastWindowsShowFrames()
        {
            string dir = Sim.NewSdkData();
            using (var form = new Form())
            With(Sim.Mono, (f, cam) =>
            {
                // CreateControl forces the panel's native handle to exist before that handle is
                // passed as the display's parent.
                var panel = new Panel { Size = new Size(320, 240) };
                form.Controls.Add(panel);
                panel.CreateControl();
                // This is the file the display stores a top-level window's rectangle in, named
                // after the camera's MAC address.
                string file = Path.Combine(dir, "FrameWindow_" + cam.MACAddress + ".xml");
                List<string> events = ZoomEvents(cam);
                int frames = 0;
                cam.NewImageDelegate += (ref ImageInfo info) => frames++;

                // The panel's handle as third argument makes the display window a child of the
                // panel.
                Assert.Equal(EFactoryError.Success, cam.StartImageAcquisition(true, 4, panel.Handle));
                Assert.True(Sim.WaitFor(() => cam.FramesDisplayedPerSecond > 0));
                Assert.Equal(EFactoryError.Success, cam.ZoomDirect(50));
                cam.StopImageAcquisition();
                Assert.False(File.Exists(file)); // a child window's place is the host's

                // With a uint in place of a handle, the window opened here is the one the later
                // check calls multicast, and at least three more frames must reach the handler
                // while it runs.
                Assert.Equal(EFactoryError.Success, cam.StartImageAcquisition(true, 4, 0xEF000001u));
                int before = frames;
                Assert.True(Sim.WaitFor(() => frames > before + 2));
                cam.StopImageAcquisition();
                Assert.Equal(new[] { "320,256@50/50", "320,256@50/50" }, events); // the multicast window got the zoom too
                // a top-level window with no stored rectangle fits the image and is stored at 0,0
                Rectangle r = cam.LiveVideoWindowRectangle;
                Assert.True(File.Exists(file));
                Assert.Equal(Point.Empty, r.Location);
                // The fitted window is at least 1 pixel and no larger than the 1280x1024 image in
                // each direction.
                Assert.InRange(r.Width, 1, 1280);
                Assert.InRange(r.Height, 1, 1024);
            });
        }

        [Fact]
        public void AlphaWindowShowsTheAlphaPlaneTopLevelAndInAChildControl()
        {
            Sim.NewSdkData();
            // Reflection reads the camera's non-public ImageInfoAlphaChannel field to see what the
            // alpha window holds.
            var alphaImage = typeof(CCamera).GetField("ImageInfoAlphaChannel", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
            using (var form = new Form())
            With(Sim.Bayer, (f, cam) =>
            {
                var panel = new Panel { Size = new Size(320, 240) };
                form.Controls.Add(panel);
                panel.CreateControl();
                byte[] raw = null;
                // raw keeps the latest frame's bytes as Sim.Bytes returns them.
                cam.NewImageDelegate += (ref ImageInfo info) => raw = Sim.Bytes(info);
                Func<bool> alphaShown = () =>
                {
                    var alpha = (ImageInfo)alphaImage.GetValue(cam);
                    // raw is replaced from the callback, so it is read once into r and the whole
                    // check uses that one frame.
                    byte[] r = raw;
                    return alpha.ImageBuffer != IntPtr.Zero && r != null &&
                           Sim.Bytes(alpha).SequenceEqual(Enumerable.Range(0, r.Length / 4).Select(i => r[4 * i + 3]));
                };
                // RGBa8 carries an alpha byte per pixel, and the finally puts BayerRG8 back.
                cam.GetNode("PixelFormat").Value = "RGBa8";
                try
                {
                    // The loop opens first a top-level alpha window (no parent) and then one
                    // inside the panel. Each must get a handle when the stream starts, and the
                    // handle must drop to zero when the stream stops.
                    foreach (IntPtr parent in new[] { IntPtr.Zero, panel.Handle })
                    {
                        Assert.Equal(EFactoryError.Success, cam.StartImageAcquisition(true, 4, 0u, parent));
                        Assert.NotEqual(IntPtr.Zero, cam.WindowHandle_AlphaChannel);
                        Assert.True(Sim.WaitFor(alphaShown));
                        cam.StopImageAcquisition();
                        Assert.Equal(IntPtr.Zero, cam.WindowHandle_AlphaChannel);
                    }
                }
                finally { cam.StopImageAcquisition(); cam.GetNode("PixelFormat").Value = "BayerRG8"; }
            });
        }

        [Fact]
        public void WindowRectangleIsTakenFromTheWindowAtStopAndReadAtNextOpen()
        {
            string dir = Sim.NewSdkData();
            // The mono camera opens its window at left 50 and the Bayer camera at left 0; both
            // then get a second rectangle while the window is open.
            foreach (var (model, left) in new[] { (Sim.Mono, 50), (Sim.Bayer, 0) })
                With(model, (f, cam) =>
                {
                    cam.LiveVideoWindowRectangle = new Rectangle(left, 40, 200, 150);
                    Assert.Equal(EFactoryError.Success, cam.StartImageAcquisition(true, 4));
                    cam.LiveVideoWindowRectangle = new Rectangle(10, 10, 300, 200); // the window stays where it opened
                    cam.StopImageAcquisition();
                });
            // A fresh factory opens both cameras again, so the rectangles below are the ones read
            // back at Open.
            using (var f = Sim.Factory())
            {
                CCamera mono = Sim.Camera(f, Sim.Mono), bayer = Sim.Camera(f, Sim.Bayer);
                Assert.Equal(EFactoryError.Success, mono.Open());
                Assert.Equal(EFactoryError.Success, bayer.Open());
                // The location 50,40 comes from where the window opened, while the size 300x200
                // comes from the rectangle set while it was open.
                Assert.Equal(new Rectangle(50, 40, 300, 200), mono.LiveVideoWindowRectangle); // place from the window
                // Where the window stood at left 0, the rectangle set while it was open comes back
                // whole.
                Assert.Equal(new Rectangle(10, 10, 300, 200), bayer.LiveVideoWindowRectangle); // left edge 0: not taken
                Assert.True(File.Exists(Path.Combine(dir, "FrameWindow_" + mono.MACAddress + ".xml")));
            }
        }

        [Fact]
        public void ProcessingAppliesLutRotationAndFlipsToTheFrame()
        {
            Sim.NewSdkData();
            // An unmanaged table of 256 32-bit entries holding 255 − v, so the LUT inverts each
            // 8-bit value: 0 becomes 255 and 200 becomes 55.
            IntPtr table = Marshal.AllocHGlobal(256 * 4);
            for (int v = 0; v < 256; v++) Marshal.WriteInt32(table, v * 4, 255 - v);
            byte[] raw = null;
            EPixelFormatType rawFormat = 0;
            With(Sim.Bayer, (f, cam) =>
            {
                cam.NewImageDelegate += (ref ImageInfo info) => { rawFormat = info.PixelFormat; raw = Sim.Bytes(info); };
                // With colour interpolation off, the processed frame stays one-channel, so a
                // single LUT plane (Colors = 1, LutR) is given.
                cam.EnableColorInterpolation = false;
                cam.LUT = new LUTInfo { LUTEntries = 256, PixelDepth = 8, Colors = 1, LutR = table };
                cam.EnableLUT = true;
                cam.RotateImage = true;
                cam.ImageRotateType = ERotateType.Rotate90DegCw;
                cam.FlipImageHorizontally = true;
                cam.FlipImageVertically = true;
                Assert.Equal(EFactoryError.Success, cam.StartImageAcquisition(false, 4));
                // In single-frame mode the counter stops at 1, so the handler's raw bytes and the
                // camera's last frames come from the same frame.
                Assert.True(Sim.WaitFor(() => cam.FrameCounter == 1));

                Assert.Equal(EPixelFormatType.GVSP_PIX_BAYRG8, rawFormat);
                ImageInfo last = cam.LastFrameCopy, lastRaw = cam.LastRawFrameCopy;
                Assert.Equal(EPixelFormatType.ELVIMEX_PIX_MONO8, last.PixelFormat); // the mosaic shown as grey
                // LastRawFrameCopy holds the frame as delivered, before the LUT and rotation.
                Assert.Equal(raw, Sim.Bytes(lastRaw));
                // The 90° rotation swaps the sides, so the processed frame and the camera's size
                // both report 120 wide and 160 high.
                Assert.Equal(new uint[] { 120, 160, 120, 160 }, new[] { last.SizeX, last.SizeY, cam.SizeX, cam.SizeY });
                // For example, shown(0,0) is 255 minus raw[159], the pixel at column 159 of raw
                // row 0, which is the raw top-right pixel.
                byte[] shown = Sim.Bytes(last);
                // LUT, then 90° clockwise, then both flips: shown(x, y) = 255 - raw(159 - y, x)
                for (int y = 0; y < 160; y++)
                    for (int x = 0; x < 120; x++)
                        Assert.Equal(255 - raw[x * 160 + 159 - y], shown[y * 120 + x]);
            }, singleFrame: true);
            Marshal.FreeHGlobal(table); // the camera, closed, no longer holds it
        }

        [Fact]
        public void WhiteBalanceSetsGainsFromTheImageAndKeepsThem()
        {
            string dir = Sim.NewSdkData();
            uint r = 0, g = 0, b = 0;
            With(Sim.Bayer, (f, cam) =>
            {
                cam.ExecuteWhiteBalance(0, 0, 160, 120); // not acquiring: ignored
                // All three gains start at 4096; after balancing, green stays at 4096 and red and
                // blue are scaled against it.
                cam.GetGain(ref r, ref g, ref b);
                Assert.Equal(new uint[] { 4096, 4096, 4096 }, new[] { r, g, b });

                Assert.Equal(EFactoryError.Success, cam.StartImageAcquisition(false, 4));
                Assert.True(Sim.WaitFor(() => cam.FrameCounter >= 2));
                // Balances over the whole 160x120 frame while frames are arriving.
                cam.ExecuteWhiteBalance(0, 0, 160, 120);
                ImageInfo raw = cam.LastRawFrameCopy;
                cam.StopImageAcquisition();
                Assert.Equal(EPixelFormatType.GVSP_PIX_BAYRG8, raw.PixelFormat); // interpolation on: kept as Bayer
                // RGGB mosaic: the mean of each colour's sites, green the reference
                byte[] px = Sim.Bytes(raw);
                // Averages one colour's sites over the 60x80 grid of 2x2 cells, where cell i lies
                // at row 2·(i / 80) and column 2·(i % 80), offset by dy and dx. For example, i =
                // 81 with blue (1,1) reads pixel (3,3), which is index 3 · 160 + 3 = 483.
                Func<int, int, double> mean = (dy, dx) =>
                    Enumerable.Range(0, 60 * 80).Average(i => (double)px[(2 * (i / 80) + dy) * 160 + 2 * (i % 80) + dx]);
                double red = mean(0, 0), green = mean(0, 1), blue = mean(1, 1);
                cam.GetGain(ref r, ref g, ref b);
                Assert.Equal(4096u, g);
                // Red's gain must be 4096 · green / red within 2 %; with means of 120 for green
                // and 60 for red, it would be about 8192.
                Assert.InRange(r / (green * 4096 / red), 0.98, 1.02);
                Assert.InRange(b / (green * 4096 / blue), 0.98, 1.02);

                // over a black image (shortest exposure) the gains stay and the frames go on
                cam.GetNode("ExposureTime").Value = 10.0;
                try
                {
                    ulong k = cam.FrameCounter;
                    Assert.Equal(EFactoryError.Success, cam.StartImageAcquisition(false, 4));
                    Assert.True(Sim.WaitFor(() => cam.FrameCounter >= k + 5));   // past the frames taken before
                    cam.ExecuteWhiteBalance(0, 0, 160, 120);
                    // The raw frame is all zeros, so balancing has no colour to measure, and three
                    // more frames must still follow.
                    Assert.Equal(0, Sim.Bytes(cam.LastRawFrameCopy).Max());
                    Assert.True(Sim.WaitFor(() => cam.FrameCounter >= k + 8));
                    cam.StopImageAcquisition();
                }
                finally { cam.GetNode("ExposureTime").Value = 10000.0; }
                // The gains after the black-image run must equal the ones the first balance set.
                uint r1 = 0, g1 = 0, b1 = 0;
                cam.GetGain(ref r1, ref g1, ref b1);
                Assert.Equal(new[] { r, g, b }, new[] { r1, g1, b1 });

                CCamera mono = Sim.Camera(f, Sim.Mono);
                Assert.Equal(EFactoryError.Success, mono.Open());
                mono.SetGain(1, 2, 3);
                Assert.False(File.Exists(Path.Combine(dir, "RGB_" + mono.MACAddress + ".xml"))); // only Bayer cameras keep gains
            });
            // A new factory and a fresh Open must bring the balanced gains back from the RGB file
            // written for the Bayer camera.
            using (var f = Sim.Factory())
            {
                CCamera cam = Sim.Camera(f, Sim.Bayer);
                Assert.Equal(EFactoryError.Success, cam.Open());
                uint r2 = 0, g2 = 0, b2 = 0;
                cam.GetGain(ref r2, ref g2, ref b2);
                Assert.Equal(new[] { r, g, b }, new[] { r2, g2, b2 });
                Assert.True(File.Exists(Path.Combine(dir, "RGB_" + cam.MACAddress + ".xml")));
            }
        }
    }
}
