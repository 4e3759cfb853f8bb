/*
 * Checks that frames from a simulated camera, opened through the factory, are saved to BMP, TIFF,
 * raw, Elvimex and JPEG files with the same pixels the camera reports. It also checks that Bayer
 * frames are saved in colour with the gains applied, and that asynchronous recording in list and
 * cyclic modes keeps the expected frames. All four tests run inside WithCamera, which sets a
 * 160x120 frame at 100 fps and writes the old feature values back afterwards. Small readers parse
 * the written files directly, so the checks do not rely on the code under test. Pixels are
 * compared with the diagonal ramp that AssertRamp derives from each frame's block id.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using Xunit;
using static VeldaRio.Elvimex_FactoryWrapper;
using Mode = VeldaRio.CCamera.AsyncImageRecordingMode;

namespace VeldaRio.Tests
{
    public class SaveRecordTests
    {
        /// <summary>
        /// Every helper assumes this frame size: the file parsers assert that their headers match
        /// it, and AssertRamp expects exactly W*H bytes.
        /// </summary>
        const int W = 160, H = 120;

        /// <summary>Runs the test on the camera at 160x120 and 100 fps, then puts the features back
        /// (the simulated camera keeps them) and closes everything.</summary>
        static void WithCamera(string model, Action<CCamera, string> test)
        {
            // The fresh data folder also serves as the output folder for every file a test saves.
            string dir = Sim.NewSdkData();
            var f = Sim.Factory();
            var cam = Sim.Camera(f, model);
            string[] names = { "Width", "Height", "AcquisitionFrameRate" };
            try
            {
                Assert.Equal(EFactoryError.Success, cam.Open());
                // The current values are read before anything is changed, so the inner finally can
                // write them back even if the test throws.
                object[] saved = names.Select(n => cam.GetNode(n).Value).ToArray();
                try
                {
                    cam.GetNode("Width").Value = W;
                    cam.GetNode("Height").Value = H;
                    cam.GetNode("AcquisitionFrameRate").Value = 100.0;
                    test(cam, dir);
                }
                finally
                {
                    // Acquisition is stopped whether or not the test already stopped it, then each
                    // saved value is restored by index, which relies on names and saved sharing
                    // one order.
                    cam.StopImageAcquisition();
                    for (int k = 0; k < names.Length; k++) cam.GetNode(names[k]).Value = saved[k];
                }
            }
            finally { cam.Close(); f.Close(); }
        }

        /// <summary>A simulated Mono8 frame is a diagonal ramp; it starts at 3 x block id.</summary>
        static void AssertRamp(byte[] px, int start, bool flipped = false)
        {
            // The expected byte at row y, column x is start + y + x, wrapped by the byte cast;
            // with flipped the column is mirrored, so x = 0 expects start + y + 159.
            Assert.Equal(W * H, px.Length);
            for (int y = 0; y < H; y++)
                for (int x = 0; x < W; x++)
                    Assert.Equal((byte)(start + y + (flipped ? W - 1 - x : x)), px[y * W + x]);
        }

        /// <summary>
        /// These are little-endian reads: U32 joins two U16 halves, and the bytes 0xA0 0x00 give
        /// 160.
        /// </summary>
        static int U16(byte[] b, int o) => b[o] | b[o + 1] << 8;
        static int U32(byte[] b, int o) => U16(b, o) | U16(b, o + 2) << 16;

        /// <summary>The pixels of an 8-bit grey BMP, top row first.</summary>
        static byte[] BmpPixels(string file)
        {
            byte[] b = File.ReadAllBytes(file);
            Assert.Equal("BM", "" + (char)b[0] + (char)b[1]);
            // In the BMP header the pixel data offset is at byte 10, the width at 18, the height
            // at 22 and the bits per pixel at 28.
            Assert.Equal(new[] { W, H, 8 }, new[] { U32(b, 18), U32(b, 22), U16(b, 28) });
            int off = U32(b, 10);
            // A positive BMP height stores rows bottom-up, so output index i reads file row
            // H-1-i/W; i = 0 comes from the last stored row. No row padding is skipped, and none
            // is needed because 160 is a multiple of four.
            return Enumerable.Range(0, W * H).Select(i => b[off + (H - 1 - i / W) * W + i % W]).ToArray();
        }

        /// <summary>The pixels of a one-strip 8-bit TIFF.</summary>
        static byte[] TiffPixels(string file)
        {
            byte[] b = File.ReadAllBytes(file);
            // "II" marks a little-endian TIFF, the only byte order U16 and U32 read.
            Assert.Equal("II", "" + (char)b[0] + (char)b[1]);
            // Offset 4 holds the offset of the first IFD, whose first two bytes count the 12-byte
            // entries that follow.
            int ifd = U32(b, 4), n = U16(b, ifd);
            // Entries of type 3 (SHORT) take their value as 16 bits at entry + 8, and all other
            // types as 32 bits; a repeated tag would make ToDictionary throw.
            var tag = Enumerable.Range(0, n).Select(i => ifd + 2 + 12 * i)
                .ToDictionary(e => U16(b, e), e => U16(b, e + 2) == 3 ? U16(b, e + 8) : U32(b, e + 8));
            // Tags 256 and 257 are width and height, 258 is bits per sample and 279 is the strip
            // byte count; the single strip is read from the offset in tag 273.
            Assert.Equal(new[] { W, H, 8, W * H }, new[] { tag[256], tag[257], tag[258], tag[279] });
            return b.Skip(tag[273]).Take(W * H).ToArray();
        }

        [Fact]
        public void SavedFilesHoldTheFramePixels()
        {
            WithCamera(Sim.Mono, (cam, dir) =>
            {
                string F(string n) => Path.Combine(dir, n);
                // Before any acquisition both saves report NoData, the buffer pointer is zero,
                // SaveNextFrame returns Error and no file is created.
                Assert.Equal(EFactoryError.NoData, cam.SaveLastFrame(F("none.bmp")));
                Assert.Equal(EFactoryError.NoData, cam.SaveLastRawFrameRaw(F("none.raw")));
                Assert.Equal(IntPtr.Zero, cam.LastFrameCopy.ImageBuffer);
                Assert.Equal(EFactoryError.Error, cam.SaveNextFrame(F("none.bmp")));
                Assert.False(File.Exists(F("none.bmp")) || File.Exists(F("none.raw")));

                cam.FlipImageHorizontally = true;   // the last frame is mirrored, the raw frame is not
                Assert.Equal(EFactoryError.Success, cam.StartImageAcquisition(false, 8));
                Assert.True(Sim.WaitFor(() => cam.FrameCounter >= 2));
                // The block id of the next frame is not known here, so its ramp is checked from
                // the file's own first pixel.
                Assert.Equal(EFactoryError.Success, cam.SaveNextFrame(F("next.bmp")));
                byte[] next = BmpPixels(F("next.bmp"));
                AssertRamp(next, next[0]);
                cam.StopImageAcquisition();

                // Once acquisition has stopped, the raw and processed copies come from one frame,
                // as the equal block ids confirm; only the processed copy is mirrored.
                ImageInfo raw = cam.LastRawFrameCopy;
                byte[] rawPx = Sim.Bytes(raw);
                AssertRamp(rawPx, 3 * (int)raw.BlockID);
                ImageInfo last = cam.LastFrameCopy;
                byte[] lastPx = Sim.Bytes(last);
                Assert.Equal(raw.BlockID, last.BlockID);
                AssertRamp(lastPx, 3 * (int)last.BlockID, flipped: true);

                // Each save is read back by this file's own parsers, and the formats are crossed:
                // processed frames go to BMP and TIFF, raw frames to TIFF and BMP.
                Assert.Equal(EFactoryError.Success, cam.SaveLastFrame(F("last.bmp")));
                Assert.Equal(lastPx, BmpPixels(F("last.bmp")));
                Assert.Equal(EFactoryError.Success, cam.SaveLastRawFrame(F("raw.tif")));
                Assert.Equal(rawPx, TiffPixels(F("raw.tif")));
                Assert.Equal(EFactoryError.Success, cam.SaveLastFrame(F("last2.tif"), ESaveFileFormat.Tiff, 0));
                Assert.Equal(lastPx, TiffPixels(F("last2.tif")));
                Assert.Equal(EFactoryError.Success, cam.SaveLastRawFrame(F("raw2.bmp"), ESaveFileFormat.Bmp, 0));
                Assert.Equal(rawPx, BmpPixels(F("raw2.bmp")));
                // Only a non-success result is required here, while the later format-aware save
                // into a missing path expects FileIO exactly.
                Assert.NotEqual(EFactoryError.Success, cam.SaveLastRawFrame(F("missing/raw3.bmp"), ESaveFileFormat.Bmp, 0));   // no such folder
                // Raw files hold the buffer bytes with no header, both from the Raw-named methods
                // and from the RAW format.
                Assert.Equal(EFactoryError.Success, cam.SaveLastFrameRaw(F("last.raw")));
                Assert.Equal(lastPx, File.ReadAllBytes(F("last.raw")));
                Assert.Equal(EFactoryError.Success, cam.SaveLastRawFrameRaw(F("raw.raw")));
                Assert.Equal(rawPx, File.ReadAllBytes(F("raw.raw")));
                Assert.Equal(EFactoryError.Success, cam.SaveLastFrame(F("last.rw"), ESaveFileFormat.RAW, 0));
                Assert.Equal(lastPx, File.ReadAllBytes(F("last.rw")));

                // Elvimex: a 64-byte header with format, size and block id, then the buffer as is
                Assert.Equal(EFactoryError.Success, cam.SaveLastRawFrame(F("raw.elv"), ESaveFileFormat.Elvimex, 0));
                byte[] elv = File.ReadAllBytes(F("raw.elv"));
                // The header values are read as 32-bit little-endian numbers at offsets 12, 16,
                // 20, 24 and 52, and are compared with a fixed code, W, H, W*H and the block id.
                Assert.Equal(new[] { 0x01080001, W, H, W * H, (int)raw.BlockID }, new[] { 12, 16, 20, 24, 52 }.Select(o => U32(elv, o)));
                Assert.Equal(rawPx, elv.Skip(64));
                Assert.Equal(EFactoryError.Success, cam.SaveLastFrame(F("last.elv"), ESaveFileFormat.Elvimex, 0));
                Assert.Equal(lastPx, File.ReadAllBytes(F("last.elv")).Skip(64));

                // JPEG: the start marker and the frame size from the SOF0 segment
                Assert.Equal(EFactoryError.Success, cam.SaveLastFrame(F("last.jpg"), ESaveFileFormat.Jpeg, 90));
                byte[] jpg = File.ReadAllBytes(F("last.jpg"));
                Assert.Equal(new byte[] { 0xFF, 0xD8 }, jpg.Take(2));
                // The range stops early enough that sof + 8 stays inside the array; SOF0 stores
                // the height at +5..+6 and the width at +7..+8, big-endian.
                int sof = Enumerable.Range(2, jpg.Length - 10).First(i => jpg[i] == 0xFF && jpg[i + 1] == 0xC0);
                Assert.Equal(new[] { H, W }, new[] { jpg[sof + 5] << 8 | jpg[sof + 6], jpg[sof + 7] << 8 | jpg[sof + 8] });

                // a native failure comes back from the format-aware save
                Assert.Equal(EFactoryError.FileIO, cam.SaveLastFrame(F("no/such/dir.bmp"), ESaveFileFormat.Bmp, 0));
            });
        }

        [Fact]
        public void BayerFramesAreSavedInColourWithTheGains()
        {
            WithCamera(Sim.Bayer, (cam, dir) =>
            {
                // The checks below expect 8192 to double red and 4096 to leave blue unchanged.
                cam.SetGain(8192, 4096, 4096);   // red doubled, blue kept
                Assert.Equal(EFactoryError.Success, cam.StartImageAcquisition(false, 4));
                Assert.True(Sim.WaitFor(() => cam.FrameCounter >= 1));
                cam.StopImageAcquisition();
                byte[] raw = Sim.Bytes(cam.LastRawFrameCopy);   // RGGB mosaic
                string file = Path.Combine(dir, "colour.bmp");
                Assert.Equal(EFactoryError.Success, cam.SaveLastFrame(file, ESaveFileFormat.Bmp, 0));
                byte[] b = File.ReadAllBytes(file);
                // A 24-bit BMP stores three bytes per pixel in blue, green, red order.
                Assert.Equal(24, U16(b, 28));
                int off = U32(b, 10);
                // In each 2x2 RGGB cell the top-left site is red and the bottom-right is blue. Red
                // is expected doubled and clipped, so raw 100 gives 200 and raw 200 gives 255. Row
                // y lies at file row H-1-y, where byte +2 is red, and row y+1 lies at H-2-y, where
                // byte +0 is blue.
                for (int y = 0; y < H; y += 2)
                    for (int x = 0; x < W; x += 2)
                    {
                        Assert.Equal(Math.Min(255, 2 * raw[y * W + x]), b[off + ((H - 1 - y) * W + x) * 3 + 2]);   // red site
                        Assert.Equal(raw[(y + 1) * W + x + 1], b[off + ((H - 2 - y) * W + x + 1) * 3]);   // blue site
                    }
            });
        }

        /// <summary>
        /// Returns the block ids in the order the recording returns its images.
        /// </summary>
        static ulong[] Blocks(CCamera cam) => cam.GetAsyncRecordedImages().Select(i => i.BlockID).ToArray();

        [Fact]
        public void ListRecordingKeepsOneFrameInThreeAndSignalsTheEnd()
        {
            WithCamera(Sim.Mono, (cam, dir) =>
            {
                int done = -1;
                var fired = new ManualResetEventSlim();
                cam.AsyncImageRecordingDoneEvent += n => { done = n; fired.Set(); };
                var seen = new List<ulong>();
                var started = EFactoryError.NotImplemented;
                // started from a frame's own callback, so that frame is the first one the recording sees
                cam.NewImageDelegate += (ref ImageInfo i) =>
                {
                    // The lock keeps the list safe from the test thread reading it. Only the first
                    // frame starts the recording: three images in List mode, skipping two frames
                    // between the ones kept.
                    lock (seen) { seen.Add(i.BlockID); if (seen.Count == 1) started = cam.StartAsyncImageRecording(3, Mode.List, 2); }
                };
                Assert.Equal(EFactoryError.Success, cam.StartImageAcquisition(false, 4));
                Assert.True(fired.Wait(5000));
                Assert.Equal(EFactoryError.Success, started);
                Assert.Equal(3, done);
                Assert.Equal(3, cam.TotalAsyncImagesRecordedCount);
                Assert.False(cam.IsAsyncImageRecordingRunning);
                // The recording stopped itself after three images, so the entries kept are those
                // at positions 0, 3 and 6 of seen.
                lock (seen) Assert.Equal(new[] { seen[0], seen[3], seen[6] }, Blocks(cam));   // skip 2: frames 1, 4, 7
                foreach (ImageInfo i in cam.GetAsyncRecordedImages()) AssertRamp(Sim.Bytes(i), 3 * (int)i.BlockID);
                var img = new ImageInfo();
                // Valid indices run from 0 to count - 1, so 3 and -1 are both rejected.
                Assert.Equal(EFactoryError.Success, cam.GetAsyncRecordedImage(2, ref img));
                Assert.Equal(Blocks(cam)[2], img.BlockID);
                Assert.Equal(EFactoryError.InvalidParameter, cam.GetAsyncRecordedImage(3, ref img));
                Assert.Equal(EFactoryError.InvalidParameter, cam.GetAsyncRecordedImage(-1, ref img));
                cam.FreeAsyncRecordedImages();
                Assert.Empty(cam.GetAsyncRecordedImages());

                Assert.Equal(EFactoryError.Success, cam.StartAsyncImageRecording(1000, Mode.List, 0));
                // A start while a recording is still running returns Error; acquisition is still
                // streaming frames here.
                Assert.Equal(EFactoryError.Error, cam.StartAsyncImageRecording(5, Mode.List, 0));
                Assert.True(Sim.WaitFor(() => cam.TotalAsyncImagesRecordedCount > 0));
                Assert.Equal(EFactoryError.Success, cam.StartAsyncImageRecording(0, Mode.List, 0));   // count 0 clears
                Assert.Equal(0, cam.TotalAsyncImagesRecordedCount);
                Assert.False(cam.IsAsyncImageRecordingRunning);
            });
        }

        [Fact]
        public void CyclicRecordingKeepsTheNewestFramesAndSignalsOnStop()
        {
            WithCamera(Sim.Mono, (cam, dir) =>
            {
                int done = -1;
                var fired = new ManualResetEventSlim();
                cam.AsyncImageRecordingDoneEvent += n => { done = n; fired.Set(); };
                var seen = new List<ulong>();
                cam.NewImageDelegate += (ref ImageInfo i) => { lock (seen) seen.Add(i.BlockID); };
                Assert.Equal(EFactoryError.Success, cam.StartImageAcquisition(false, 4));
                // The recording starts after acquisition, so from marks the frames that arrived
                // before it.
                Assert.Equal(EFactoryError.Success, cam.StartAsyncImageRecording(3, Mode.CyclicBuffer, 0));
                int from = seen.Count;
                // Eight more frames overwrite the three-slot buffer more than once before
                // acquisition stops.
                Assert.True(Sim.WaitFor(() => seen.Count >= from + 8));
                cam.StopImageAcquisition();
                Assert.False(fired.IsSet);   // a cyclic recording runs until it is stopped
                Assert.Equal(seen.Skip(seen.Count - 3), Blocks(cam));   // the newest three frames
                // Only this explicit stop fires the done event, and it reports the three images
                // held.
                Assert.Equal(EFactoryError.Success, cam.StopAsyncImageRecording());
                Assert.True(fired.Wait(5000));
                Assert.Equal(3, done);
            });
        }
    }
}
