/*
 * Tests frame acquisition on simulated cameras: frame size and format, frame counts and stream
 * statistics, frame rate and pausing, buffer-count errors, the generic device, chunk data, device
 * reset and GigE Vision events. Each test runs inside WithCamera. It opens a camera from a
 * simulated factory, shrinks the image to 160x120 and records every frame the handler sees in a
 * shared list. Whatever the test does, it then stops acquisition, restores the named features and
 * closes camera and factory. Frames are added from the acquisition side, so tests count them under
 * the list's lock and wait on conditions with Sim.WaitFor. Any feature a test changes must be
 * named in keep so it is put back for the next test.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using Xunit;
using static VeldaRio.Elvimex_FactoryWrapper;

namespace VeldaRio.Tests
{
    public class AcquisitionTests
    {
        /// <summary>
        /// Holds one delivered frame: the info struct as handed over, a copy of its pixel bytes,
        /// and the chunk values perFrame read while that frame's callback ran (null when no
        /// perFrame is given).
        /// </summary>
        class Frame { public ImageInfo Info; public byte[] Data; public long[] Chunk; }

        /// <summary>Opens a camera with a 160x120 image, runs the test (which collects every frame the camera hands on),
        /// then stops acquisition, puts the changed features back and closes camera and factory.</summary>
        static void WithCamera(string model, string[] keep, Action<CCamera, List<Frame>> test, Func<CCamera, long[]> perFrame = null)
        {
            // Width and Height are always saved and restored, because this helper changes them
            // itself; the test's own feature names follow them.
            keep = new[] { "Width", "Height" }.Concat(keep).ToArray();
            var f = Sim.Factory();
            var cam = Sim.Camera(f, model);
            var frames = new List<Frame>();
            try
            {
                Assert.Equal(EFactoryError.Success, cam.Open());
                // The values are read right after Open and before anything is changed, so the
                // restore puts the camera back as it was found.
                var saved = keep.Select(n => cam.GetNode(n).Value).ToArray();
                Set(cam, "Width", 160L); Set(cam, "Height", 120L);
                cam.NewImageDelegate += (ref ImageInfo i) =>
                {
                    // ImageSize bytes are copied out of the callback's buffer so each Frame keeps
                    // its own data after the handler returns; a 160x120 Mono8 frame gives 19200
                    // bytes.
                    var data = new byte[i.ImageSize];
                    Marshal.Copy(i.ImageBuffer, data, 0, data.Length);
                    // perFrame runs inside the callback, so chunk features read there describe the
                    // frame being delivered.
                    var fr = new Frame { Info = i, Data = data, Chunk = perFrame?.Invoke(cam) };
                    lock (frames) frames.Add(fr);
                };
                try { test(cam, frames); }
                finally
                {
                    // Stopping comes first, so the features are written back while the stream is
                    // halted.
                    cam.StopImageAcquisition();
                    // Restores in the reverse order of keep, so the test's own features go back
                    // first and Width and Height go back last.
                    for (int k = keep.Length - 1; k >= 0; k--) cam.GetNode(keep[k]).Value = saved[k];
                }
            }
            finally { cam.Close(); f.Close(); }
        }

        /// <summary>
        /// The handler adds frames under the same lock, so the count is consistent with additions
        /// made on the acquisition side.
        /// </summary>
        static int Count(List<Frame> frames) { lock (frames) return frames.Count; }

        /// <summary>
        /// The value is typed object, so callers pass a long, double, bool or string to match the
        /// feature.
        /// </summary>
        static void Set(CCamera cam, string name, object value) => cam.GetNode(name).Value = value;

        [Fact]
        public void FramesComeInTheSetSizeAndFormatAndStopAfterTheCount()
        {
            // PixelFormat is kept because the test switches it to Mono12.
            WithCamera(Sim.Mono, new[] { "PixelFormat" }, (cam, frames) =>
            {
                Set(cam, "PixelFormat", "Mono12");
                // a slow first frame lets more frames pile up than the count allows
                cam.NewImageDelegate += (ref ImageInfo i) => { if (cam.FrameCounter == 0) Thread.Sleep(400); };
                // The count is 5 while 8 buffers are in use, so more frames can be filled than the
                // count lets through to the handlers.
                cam.AcquisitionCount = 5;
                Assert.Equal(EFactoryError.Success, cam.StartImageAcquisition(false, 8));
                Assert.True(cam.IsGrabbing);
                Assert.True(Sim.WaitFor(() => Count(frames) >= 5));
                // The extra wait gives any frame beyond the count time to arrive before the exact
                // count of five is checked.
                Thread.Sleep(300);
                Assert.Equal(5, frames.Count);
                foreach (var fr in frames)
                {
                    // Mono12 is carried in two bytes per pixel: 160 × 120 × 2 = 38400 bytes.
                    Assert.Equal(new uint[] { 160, 120, 160 * 120 * 2 }, new[] { fr.Info.SizeX, fr.Info.SizeY, fr.Info.ImageSize });
                    Assert.Equal(EPixelFormatType.GVSP_PIX_MONO12, fr.Info.PixelFormat);
                    // the simulated ramp at pixel 0 moves 3 levels per block: the data belongs to this frame's block id
                    Assert.Equal((3 * fr.Info.BlockID & 255) * 4 * 4095 / 1020, (ulong)BitConverter.ToUInt16(fr.Data, 0));
                }
                for (int k = 1; k < 5; k++)
                {
                    // Consecutive block ids, rising timestamps and differing data show that the
                    // handler saw successive blocks in order.
                    Assert.Equal(frames[k - 1].Info.BlockID + 1, frames[k].Info.BlockID);
                    Assert.True(frames[k].Info.TimeStamp > frames[k - 1].Info.TimeStamp);
                    Assert.NotEqual(frames[k - 1].Data, frames[k].Data);
                }
                var last = frames[4].Info;
                // After the last frame, the camera's own properties match that frame: its size,
                // block id and timestamp, a frame counter of 5 and no missing packets.
                Assert.Equal(new ulong[] { 160, 120, 160 * 120 * 2, last.BlockID, last.TimeStamp, 5, 0 },
                             new ulong[] { cam.SizeX, cam.SizeY, cam.ImageSize, cam.BlockId, cam.TimeStamp, cam.FrameCounter, cam.MissingPackets });
                // All 8 requested buffers are announced and queued again, with none waiting for
                // delivery and none corrupt.
                Assert.Equal(new ulong[] { 8, 8, 0, 0 }, new[] { cam.NumBuffersAnnounced, cam.NumFramesQueued, cam.NumFramesAwaitingDelivery, cam.NumFramesCorruptOnDelivery });
                // The test expects more than five frames delivered to the stream, only five at the
                // handler, and a lost count above zero.
                Assert.True(cam.NumFramesDelivered > 5);
                Assert.True(cam.NumFramesLost > 0);
                // Stopping through the Ex variant reports Success and ends grabbing.
                Assert.Equal(EFactoryError.Success, cam.StopImageAcquisitionEx());
                Assert.False(cam.IsGrabbing);
            });
        }

        [Fact]
        public void FrameRateIsMeasuredAndStopAcquisitionPausesTheCamera()
        {
            // The frame rate is kept so that the 20 fps setting is undone afterwards.
            WithCamera(Sim.Mono, new[] { "AcquisitionFrameRate" }, (cam, frames) =>
            {
                Set(cam, "AcquisitionFrameRate", 20.0);
                Assert.Equal(EFactoryError.Success, cam.StartImageAcquisition(false, 4));
                Thread.Sleep(1300);
                // After 1.3 s at 20 fps, the measured rate must lie within 20 % of the set value,
                // which is 16 to 24.
                Assert.InRange(cam.FramesPerSecond, 16, 24);
                // StopAcquisition halts frames but leaves the stream set up. After 150 ms for
                // frames already in flight, the count must stay fixed for 300 ms while IsGrabbing
                // is still true.
                Assert.Equal(EFactoryError.Success, cam.StopAcquisition());
                Thread.Sleep(150);
                int n = Count(frames);
                Thread.Sleep(300);
                Assert.Equal(n, Count(frames));
                Assert.True(cam.IsGrabbing);
                // StartAcquisition resumes the same stream, and at least three more frames must
                // then follow.
                Assert.Equal(EFactoryError.Success, cam.StartAcquisition());
                Assert.True(Sim.WaitFor(() => Count(frames) > n + 2));
            });
        }

        [Fact]
        public void ZeroBuffersGivesErrorAndTheCameraStillAcquires()
        {
            WithCamera(Sim.Mono, new string[0], (cam, frames) =>
            {
                // Zero buffers is rejected with Error and nothing starts grabbing; a later start
                // with 2 buffers must still succeed.
                Assert.Equal(EFactoryError.Error, cam.StartImageAcquisition(false, 0));
                Assert.False(cam.IsGrabbing);
                cam.AcquisitionCount = 2;
                Assert.Equal(EFactoryError.Success, cam.StartImageAcquisition(false, 2));
                // With a count of 2, the wait needs exactly two frames.
                Assert.True(Sim.WaitFor(() => Count(frames) == 2));
            });
        }

        [Fact]
        public void GenericDeviceDeliversFrames()
        {
            // Both features this test changes on the generic device are kept so they can be
            // restored.
            WithCamera(Sim.Generic, new[] { "PixelFormat", "ChunkModeActive" }, (cam, frames) =>
            {
                Set(cam, "PixelFormat", "Mono16");
                cam.AcquisitionCount = 3;
                Assert.Equal(EFactoryError.Success, cam.StartImageAcquisition(false, 3));
                Assert.True(Sim.WaitFor(() => Count(frames) >= 3));
                Thread.Sleep(300);
                Assert.Equal(3, frames.Count);
                // Mono16 also takes two bytes per pixel, which is 38400 bytes at 160x120.
                Assert.All(frames, fr => Assert.Equal(new ulong[] { 160, 120, 160 * 120 * 2, (ulong)EPixelFormatType.GVSP_PIX_MONO16 },
                                                     new ulong[] { fr.Info.SizeX, fr.Info.SizeY, fr.Info.ImageSize, (ulong)fr.Info.PixelFormat }));
                // The three frames are consecutive blocks, so the third id is the first plus two.
                Assert.Equal(frames[0].Info.BlockID + 2, frames[2].Info.BlockID);
                Assert.NotEqual(frames[0].Data, frames[1].Data);
                Assert.Equal(3UL, cam.FrameCounter);

                // chunk mode switched off while the stream runs: the frames go on, without chunks
                cam.StopImageAcquisition();
                // uint.MaxValue lifts the earlier count of 3, so the restarted stream runs until
                // the commands stop it.
                cam.AcquisitionCount = uint.MaxValue;
                Set(cam, "ChunkModeActive", true);
                Assert.Equal(EFactoryError.Success, cam.StartImageAcquisition(false, 3));
                Assert.True(Sim.WaitFor(() => Count(frames) > 4));
                // The AcquisitionStop and AcquisitionStart commands pause and resume the camera
                // while the stream and its 3 buffers stay in place, so chunk mode is changed in
                // between.
                cam.GetNode("AcquisitionStop").ExecuteCommand();
                Set(cam, "ChunkModeActive", false);
                int n = Count(frames);
                cam.GetNode("AcquisitionStart").ExecuteCommand();
                Assert.True(Sim.WaitFor(() => Count(frames) > n + 4));   // past the 3 buffers filled before the switch
                // Frame n + 4 lies past the three buffers filled before the switch, so it was
                // taken with chunk mode off and must still have the full 160x120 16-bit size.
                Assert.Equal(new ulong[] { 160, 120, 160 * 120 * 2 }, new ulong[] { frames[n + 4].Info.SizeX, frames[n + 4].Info.SizeY, frames[n + 4].Info.ImageSize });
            });
        }

        [Fact]
        public void ChunkFeaturesDescribeEachFrame()
        {
            // These are the chunk features read for each frame, in the order the expected array
            // lists them.
            string[] names = { "ChunkWidth", "ChunkHeight", "ChunkPixelFormat", "ChunkTimestamp", "ChunkFrameID" };
            WithCamera(Sim.Mono, new[] { "ChunkModeActive" }, (cam, frames) =>
            {
                Set(cam, "ChunkModeActive", true);
                cam.AcquisitionCount = 3;
                Assert.Equal(EFactoryError.Success, cam.StartImageAcquisition(false, 3));
                Assert.True(Sim.WaitFor(() => Count(frames) == 3));
                foreach (var fr in frames)
                {
                    // Each frame's chunk values must equal its own width and height, Mono8, and
                    // the timestamp and block id in its info.
                    Assert.Equal(new long[] { 160, 120, (long)EPixelFormatType.GVSP_PIX_MONO8, (long)fr.Info.TimeStamp, (long)fr.Info.BlockID }, fr.Chunk);
                    // Mono8 takes one byte per pixel: 160 × 120 = 19200 bytes.
                    Assert.Equal(new uint[] { 160, 120, 160 * 120 }, new[] { fr.Info.SizeX, fr.Info.SizeY, fr.Info.ImageSize });
                }
                Assert.Equal(frames[0].Info.BlockID + 2, frames[2].Info.BlockID);
            }, cam => names.Select(n => (long)cam.GetNode(n).Value).ToArray());
        }

        [Fact]
        public void DeviceResetReportsDisconnectThenConnectAndAcquisitionGoesOn()
        {
            var seen = new List<string>();
            WithCamera(Sim.Mono, new string[0], (cam, frames) =>
            {
                // Each entry pairs the status the event reports with the camera's ConnectionStatus
                // read inside the handler, so the two must agree.
                cam.NewConnectionStatusDelegate += (c, s) => { lock (seen) seen.Add(s + "/" + c.ConnectionStatus); };
                Thread.Sleep(300);   // the connection thread registers itself after Open
                Assert.Equal(EFactoryError.Success, cam.StartImageAcquisition(false, 4));
                Assert.True(Sim.WaitFor(() => Count(frames) > 0));
                // The reset must produce exactly two events, a disconnect followed by a connect.
                // After that, the still-running stream must deliver at least three more frames.
                cam.GetNode("DeviceReset").ExecuteCommand();
                Assert.True(Sim.WaitFor(() => { lock (seen) return seen.Count == 2; }));
                Assert.Equal(new[] { "Disconnected/Disconnected", "Connected/Connected" }, seen);
                Assert.Equal(EDeviceConnectionType.Connected, cam.ConnectionStatus);
                int n = Count(frames);
                Assert.True(Sim.WaitFor(() => Count(frames) > n + 2));
            });
        }

        [Fact]
        public void GigEVisionEventsCarryIdBlockTimestampAndFrameId()
        {
            // Each entry keeps the id, channel, block id, timestamp and payload as they were
            // passed to the handler.
            var events = new List<(ushort id, ushort ch, ushort blk, ulong ts, byte[] data)>();
            WithCamera(Sim.Mono, new[] { "EventSelector" }, (cam, frames) =>
            {
                cam.GEVEventDelegate += (c, id, ch, blk, ts, data) => { lock (events) events.Add((id, ch, blk, ts, data)); };
                try
                {
                    // Notification is switched on for both selectors. Only EventSelector is in
                    // keep, so the finally turns notification off for each selector again.
                    foreach (var ev in new[] { "AcquisitionStart", "FrameStart" })
                    {
                        Set(cam, "EventSelector", ev); Set(cam, "EventNotification", "On");
                    }
                    Thread.Sleep(300);   // the event thread registers itself after Open
                    cam.AcquisitionCount = 2;
                    Assert.Equal(EFactoryError.Success, cam.StartImageAcquisition(false, 3));
                    // The wait expects two frames and three events: one for the acquisition start
                    // and one for each of the two frame starts.
                    Assert.True(Sim.WaitFor(() => { lock (events) return Count(frames) == 2 && events.Count == 3; }));
                }
                finally
                {
                    foreach (var ev in new[] { "AcquisitionStart", "FrameStart" })
                    {
                        Set(cam, "EventSelector", ev); Set(cam, "EventNotification", "Off");
                    }
                }
                // BitConverter gives host byte order, and reversing it on a little-endian host
                // gives big-endian; block 5 becomes seven zero bytes followed by 5.
                Func<ulong, byte[]> be = v => BitConverter.GetBytes(v).Reverse().ToArray();
                Assert.Equal(0x9000, events[0].id);
                Assert.Equal(be(frames[0].Info.BlockID), events[0].data);
                for (int k = 0; k < 2; k++)
                {
                    var e = events[k + 1];
                    // The event's block field is 16 bits, so the frame's block id is cut to ushort
                    // for the comparison, and the channel is 0 for both events.
                    Assert.Equal(((ushort)0x9002, (ushort)0, (ushort)frames[k].Info.BlockID, frames[k].Info.TimeStamp), (e.id, e.ch, e.blk, e.ts));
                    Assert.Equal(be(frames[k].Info.BlockID), e.data);
                }
            });
        }
    }
}
