/*
 * Tests factory and camera operations on the simulated SDK: opening and closing the factory,
 * listing transports, interfaces and cameras, action commands, access modes, local device
 * settings, register access, inter-packet delay estimates and releasing layers. Most tests get an
 * opened factory from Sim.Factory, where Any lists the entries of every driver, and pick cameras
 * with Sim.Camera. Cameras are closed by the test or by disposing the factory. Most features and
 * registers a test changes are set back before it ends, because the simulated camera keeps them.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using Xunit;
using static VeldaRio.Elvimex_FactoryWrapper;

namespace VeldaRio.Tests
{
    public class FactoryCameraTests
    {
        /// <summary>
        /// Short names for the driver filters; Undefined serves both as "every driver" when listing
        /// and as the generic device's driver type.
        /// </summary>
        const CFactory.EDriverType FD = CFactory.EDriverType.FilterDriver, SD = CFactory.EDriverType.SocketDriver, Any = CFactory.EDriverType.Undefined;

        static void Ok(EFactoryError e) => Assert.Equal(EFactoryError.Success, e);

        [Fact]
        public void FactoryOpensReportsItsInfoAndCloses()
        {
            var f = new CFactory();
            // Open takes a registry file name here, and the version and manufacturer strings
            // identify the simulated SDK.
            Ok(f.Open("registry.xml"));
            Assert.Equal(new[] { "1.0.0 (simulated)", "Elvimex (simulated SDK and cameras)" }, new[] { f.Version, f.Manufacturer });
            // The build date is a three-letter month, a two-character day padded with a space or
            // digit, and a four-digit year; the build time is hh:mm:ss.
            Assert.Matches(@"^[A-Z][a-z]{2} [ \d]\d \d{4}$", f.BuildDate);
            Assert.Matches(@"^\d\d:\d\d:\d\d$", f.BuildTime);
            Ok(f.Close());
            Assert.Equal(IntPtr.Zero, f.FactoryHandle);

            var g = Sim.Factory();
            CCamera cam = Sim.Camera(g, Sim.Mono);
            Ok(cam.Open());
            // Disposing the factory closes cameras still open on it and empties both of its lists.
            g.Dispose();
            Assert.False(cam.IsOpen);
            Assert.Equal(new[] { 0, 0 }, new[] { g.CameraList.Count, g.TransportList.Count });
        }

        [Fact]
        public void DiscoveryListsEveryDeviceWithItsIdentity()
        {
            using var f = Sim.Factory(Any);
            // Five entries in all: each of the two GigE cameras once through the filter driver and
            // once through the socket driver, plus the generic device on the virtual transport.
            Assert.Equal(5u, f.NumOfCameras);
            Assert.Equal(new[] { "ElvimexGevTL", "ElvimexVirtualTL" }, f.TransportList.Select(t => t.Name));
            Assert.Equal(new[] { "FD::eth0", "SD::eth0" }, f.TransportList[0].InterfaceList.Select(i => i.Name));
            var listed = f.TransportList.SelectMany(t => t.InterfaceList).SelectMany(i => i.CameraList).ToList();
            // Walking transports, then interfaces, then cameras gives the same cameras, in the
            // same order, as the factory's flat list.
            Assert.Equal(f.CameraList, listed);

            CCamera m = listed[0], g = listed[4];   // FD mono, generic
            // CameraID joins the transport, interface and device names in the form "TL=>… , INT=>…
            // , DEV=>…".
            Assert.Equal(new[] { "TL=>ElvimexGevTL , INT=>FD::eth0 , DEV=>VR-M1280-GE_M1280-0117", "VR-M1280-GE_M1280-0117", "Elvimex", Sim.Mono,
                                 "192.168.10.21", "02-56-52-0A-00-15", "M1280-0117", "MonoCam", "FD::eth0" },
                         new[] { m.CameraID, m.Name, m.Manufacturer, m.ModelName, m.IPAddress, m.MACAddress, m.SerialNumber, m.UserName, m.InterfaceID });
            Assert.Equal(new[] { FD, FD, SD, SD, Any }, listed.Select(c => c.DriverType).ToArray());
            // The virtual-transport device has no IP or MAC address, so both come back empty.
            Assert.Equal(new[] { "U640-0051", "GenericCam", "Elvimex_VirtualIF", "", "" }, new[] { g.SerialNumber, g.UserName, g.InterfaceID, g.IPAddress, g.MACAddress });

            // a preferred driver keeps one entry per MAC address
            Assert.False(f.UpdateDeviceList(FD));
            // After preferring FD, only the FD entries of the two GigE cameras remain, alongside
            // the generic device; the call returns false here.
            Assert.Equal(new[] { FD, FD, Any }, f.CameraList.Select(c => c.DriverType).ToArray());
            f.UpdateCameraList(SD);
            Assert.Equal(new[] { SD, SD, Any }, f.CameraList.Select(c => c.DriverType).ToArray());
            // The GigE transport then holds a single interface, the SD one, carrying the first two
            // cameras.
            CInterfaceLayer gev = f.TransportList[0].InterfaceList.Single();
            Assert.Equal("SD::eth0", gev.Name);
            Assert.Equal(f.CameraList.Take(2), gev.CameraList);

            var never = new CFactory();   // not opened
            // Without Open, the update returns false and no cameras are counted.
            Assert.False(never.UpdateDeviceList(Any));
            Assert.Equal(0u, never.NumOfCameras);
        }

        /// <summary>
        /// Sets a camera's action device key, group key and group mask through its features.
        /// </summary>
        static void Keys(CCamera c, long device, long group, long mask)
        {
            c.GetNode("ActionDeviceKey").Value = device;
            c.GetNode("ActionGroupKey").Value = group;
            c.GetNode("ActionGroupMask").Value = mask;
        }

        [Fact]
        public void ActionCommandIsAckedByTheCamerasWhoseKeysMatch()
        {
            var f = Sim.Factory();
            CCamera mono = Sim.Camera(f, Sim.Mono), bayer = Sim.Camera(f, Sim.Bayer);
            ActionCommandAck[] acks = null;
            // Sends with device key 0x1234, collects up to n acknowledgements into acks and
            // returns the IP address of each acknowledgement.
            string[] Send(uint group, uint mask, uint n)
            {
                Ok(f.SendActionCommand(0x1234, group, mask, ref acks, n));
                return acks.Select(a => new IPAddress(a.IPAddress).ToString()).ToArray();
            }
            try
            {
                Ok(mono.Open());
                Ok(bayer.Open());
                Keys(mono, 0x1234, 0x10, 0x3);
                Keys(bayer, 0x1234, 0x20, 0x3);
                // Only the Bayer camera answers: its group key is 0x20 and mask 0x2 shares a bit
                // with its 0x3, while mono's group 0x10 does not match.
                Assert.Equal(new[] { "192.168.10.22" }, Send(0x20, 0x2, 4));
                // The ack ID arrives in network byte order and is swapped to host order before the
                // comparison.
                int id = IPAddress.NetworkToHostOrder((short)acks[0].ID);
                Ok(f.SendActionCommand(0x1234, 0x10, 0x1));   // sent without collecting acks
                Assert.Equal(new[] { "192.168.10.21" }, Send(0x10, 0x1, 4));
                // The ID rises by 2 because the send without acks in between used one as well.
                Assert.Equal(id + 2, IPAddress.NetworkToHostOrder((short)acks[0].ID));
                // Mask 0x4 shares no bit with mono's 0x3, so nothing answers.
                Assert.Empty(Send(0x10, 0x4, 4));
                Keys(bayer, 0x1234, 0x10, 0x1);
                // With the Bayer camera moved to group 0x10 and mask 0x1, both cameras
                // acknowledge.
                Assert.Equal(2, Send(0x10, 0x1, 4).Length);
                // The keys go back to zero so later tests start without matching keys.
                Keys(mono, 0, 0, 0);
                Keys(bayer, 0, 0, 0);
            }
            finally { f.Close(); }
            var kept = acks;
            // Once the factory is closed, the send fails with InvalidHandle and leaves the
            // previous acks array in place.
            Assert.Equal(EFactoryError.InvalidHandle, f.SendActionCommand(0x1234, 0x10, 0x1, ref acks, 4));
            Assert.Same(kept, acks);
        }

        [Fact]
        public void OpenReadsTheCameraConfigurationAndCloseReleasesIt()
        {
            using var f = Sim.Factory();
            CCamera mono = Sim.Camera(f, Sim.Mono), bayer = Sim.Camera(f, Sim.Bayer);
            Ok(mono.Open());
            Assert.True(mono.IsOpen);
            Assert.False(mono.IsReadOnly);
            // These configuration values are read from the camera at Open.
            Assert.Equal(new[] { Sim.Mono, "Elvimex", "Simulated monochrome GigE Vision camera", "GEV", "1.4.2" },
                         new[] { mono.ConfigModelName, mono.ConfigVendorName, mono.ConfigToolTip, mono.ConfigStandardNameSpace, mono.ConfigDeviceVersion });
            Assert.False(mono.IsBayerCamera);
            Assert.Equal(CCamera.EDeviceClass.Transmitter, mono.DeviceClass);
            Assert.Equal(1u, mono.NumOfDataStreams);
            Assert.Equal(EDeviceConnectionType.Connected, mono.ConnectionStatus);
            Ok(mono.Close());
            Assert.False(mono.IsOpen);
            Assert.Equal(EFactoryError.Error, mono.StartImageAcquisition(false, 4));   // no data stream once closed
            // After Close, the connection reads as Disconnected and the config model name becomes
            // a fixed placeholder.
            Assert.Equal(EDeviceConnectionType.Disconnected, mono.ConnectionStatus);
            Assert.Equal("Camera Connection Not Open", mono.ConfigModelName);

            Assert.Equal(EFactoryError.InvalidParameter, bayer.OpenEx(EDeviceAccessFlags.Control, 0, 1));   // no second URL
            Ok(bayer.OpenEx(EDeviceAccessFlags.Control, 0, 0));
            Assert.True(bayer.IsBayerCamera);
            // Dispose closes an open camera just as Close does.
            bayer.Dispose();
            Assert.False(bayer.IsOpen);

            // A camera made directly, without a factory, cannot open and returns NotInitialized.
            Assert.Equal(EFactoryError.NotInitialized, new CCamera().Open());
        }

        [Fact]
        public void SecondHolderGetsReadOnlyAccessUntilControlIsFree()
        {
            using var f = Sim.Factory(Any);
            // With Any, the same mono camera is listed twice, once per driver, and the two entries
            // compete for access.
            var both = f.CameraList.FindAll(c => c.ModelName == Sim.Mono);
            CCamera owner = both[0], other = both[1];
            Ok(owner.Open());
            Ok(other.Open());
            // The second opener gets read-only access, so register writes are refused with
            // AccessDenied.
            Assert.True(other.IsReadOnly);
            Assert.Equal(EFactoryError.AccessDenied, other.WriteRegister(0xB000, 1u));
            other.Close(); owner.Close();
            // With the owner closed, the other entry gets full control.
            Ok(other.Open());
            Assert.False(other.IsReadOnly);
            other.Close();
            // Exclusive access shuts the other entry out completely until the owner closes.
            Ok(owner.Open(EDeviceAccessFlags.Exclusive, 0));
            Assert.Equal(EFactoryError.AccessDenied, other.Open());
            owner.Close();
            Ok(other.Open());
            Assert.False(other.IsReadOnly);
            other.Close();
            // a read-only connection can't start the camera, and both starts say so
            Ok(other.Open(EDeviceAccessFlags.ReadOnly, 0));
            Assert.Equal(EFactoryError.GenICamError, other.StartImageAcquisition(false, 2));
            Assert.Equal(EFactoryError.GenICamError, other.StartImageAcquisition(false, 2, 0u));
            Assert.False(other.IsGrabbing);
        }

        [Fact]
        public void LocalDeviceSettingsAreLoadedAtOpenAndSavedAtClose()
        {
            GC.Collect(); GC.WaitForPendingFinalizers();   // finalized local devices save their settings
            string dir = Sim.NewSdkData();
            using var f = Sim.Factory();
            CCamera cam = Sim.Camera(f, Sim.Mono), gen = Sim.Camera(f, Sim.Generic);
            // The settings file of the local device, named from the camera's display name in the
            // SDK data folder.
            string file = Path.Combine(dir, "LocalCam_" + cam.DisplayName + ".xml");
            var s = new CLocalDeviceSettings { m_AcquisitionBufferCount = 9 };
            // It is written before Open, so the buffer count of 9 can only come from this file.
            CLocalDeviceSettings.SaveSettings(ref s, file);
            Ok(cam.Open());
            CLocalDevice local = cam.m_ParentLocalDevice;
            Assert.Equal(9u, cam.AcquisitionBufferCount);
            // The mono camera reports big-endian order as DeviceEndianess 1; the generic device
            // below reports 0.
            Assert.Equal(1, local.DeviceEndianess);
            Assert.True(cam.IsBigEndian);
            // A buffer count of zero is refused with ArgumentOutOfRangeException.
            Assert.Throws<ArgumentOutOfRangeException>(() => local.AcquisitionBufferCount = 0);

            // Values set on the local device show through on the camera.
            local.AcquisitionBufferCount = 12;
            Assert.Equal(12u, cam.AcquisitionBufferCount);
            local.ManifestEntrySelector = 2;
            Assert.Equal(2u, cam.ManifestEntrySelector);
            local.ManifestEntrySelector = 1;
            // Close writes the local settings back to the file, which is checked by loading it
            // into a new struct.
            cam.Close();
            var saved = new CLocalDeviceSettings();
            CLocalDeviceSettings.LoadSettings(ref saved, file);
            Assert.Equal(12u, saved.m_AcquisitionBufferCount);
            // A count set on the camera while it is closed does not survive Open, which reloads 12
            // from the file.
            cam.AcquisitionBufferCount = 3;
            Ok(cam.Open());
            Assert.Equal(12u, cam.AcquisitionBufferCount);
            local.AcquisitionBufferCount = cam.m_ParentLocalDevice.AcquisitionBufferCount = 5;   // finalizers save these too
            local.RemoteCamera = null;   // detached: its settings no longer reach the camera
            local.AcquisitionBufferCount = 7;
            // The detached device's 7 no longer reaches the camera, which keeps 5.
            Assert.Equal(5u, cam.AcquisitionBufferCount);

            Ok(gen.Open());
            Assert.Equal(0, gen.m_ParentLocalDevice.DeviceEndianess);
            Assert.False(gen.IsBigEndian);
        }

        [Fact]
        public void RegistersRoundTripInBothByteOrders()
        {
            using var f = Sim.Factory();
            CCamera cam = Sim.Camera(f, Sim.Mono), gen = Sim.Camera(f, Sim.Generic);
            uint u = 0; ulong l = 0;
            // Both local functions read into the shared u and l and assert success.
            uint R32(CCamera c, bool big) { Ok(c.ReadRegister(0xB000, ref u, big)); return u; }
            ulong R64(bool big) { Ok(cam.ReadRegister(0xB008, ref l, big)); return l; }
            Ok(cam.Open());
            // Register 0xD04 reads back the 3000 set through the packet size feature, and the
            // feature goes back to 1500 afterwards.
            cam.GetNode("GevSCPSPacketSize").Value = 3000;
            Ok(cam.ReadRegister(0xD04, ref u));
            cam.GetNode("GevSCPSPacketSize").Value = 1500;
            Assert.Equal(3000u, u);

            // On this big-endian camera the plain overloads round-trip the value, while reading
            // with big false returns its four bytes reversed.
            Ok(cam.WriteRegister(0xB000, 0x11223344u));
            Ok(cam.ReadRegister(0xB000, ref u));
            Assert.Equal(new[] { 0x11223344u, 0x44332211u }, new[] { u, R32(cam, false) });
            // Passing true for both the write and the read also round-trips.
            cam.WriteRegister(0xB000, 0x11223344u, true);
            Assert.Equal(0x11223344u, R32(cam, true));

            // The 64-bit register behaves the same way: a plain write equals a big-endian write,
            // and a little-endian read reverses all eight bytes.
            Ok(cam.WriteRegister(0xB008, 0x0102030405060708UL));
            Assert.Equal(new[] { 0x0102030405060708UL, 0x0807060504030201UL }, new[] { R64(true), R64(false) });
            cam.WriteRegister(0xB008, 0x0102030405060708UL, true);
            Assert.Equal(0x0807060504030201UL, R64(false));

            Assert.Equal(EFactoryError.AccessDenied, cam.WriteRegister(0x24, 0u));   // bootstrap IP address is read-only

            Ok(gen.Open());   // little-endian device: the plain overloads keep host order
            gen.WriteRegister(0xB000, 0x11223344u);
            // On the little-endian generic device, a plain write read back with big true comes out
            // reversed.
            Assert.Equal(0x44332211u, R32(gen, true));
            // The scratch registers are cleared so that later tests read zero.
            cam.WriteRegister(0xB000, 0UL); cam.WriteRegister(0xB008, 0UL); gen.WriteRegister(0xB000, 0UL);
        }

        [Fact]
        public void InterPacketDelayFollowsPacketSizeAndFrameRate()
        {
            using var f = Sim.Factory();
            CCamera cam = Sim.Camera(f, Sim.Mono);
            // A closed camera gives 0.
            Assert.Equal(0, cam.EstimatedInterPacketDelay(30));   // closed
            Ok(cam.Open());
            // 1280x1024 Mono8 in 1464-byte packets: 898 packets; 1 Gbit/s link; 125 MHz delay unit
            Assert.Equal(2894, cam.EstimatedInterPacketDelay(30));
            Assert.Equal(806, cam.EstimatedInterPacketDelay(30, 50));
            Assert.Equal(0, cam.EstimatedInterPacketDelay(100));      // over the link: GevSCPD minimum
            Assert.Equal(100000, cam.EstimatedInterPacketDelay(1));   // clamped to GevSCPD maximum
            // A 9000-byte packet means fewer packets per frame, so the delay per packet grows to
            // 17715.
            cam.GetNode("GevSCPSPacketSize").Value = 9000;
            Assert.Equal(17715, cam.EstimatedInterPacketDelay(30));
            cam.GetNode("GevSCPSPacketSize").Value = 1500;
            // 1024x768 Bayer in 540 packets over a 2.5 Gbit/s link
            CCamera bayer = Sim.Camera(f, Sim.Bayer);
            Ok(bayer.Open());
            Assert.Equal(6726, bayer.EstimatedInterPacketDelay(30));
        }

        [Fact]
        public void ReleasingLayersClosesTheirInterfacesAndCameras()
        {
            using var f = Sim.Factory(Any);
            CTransportLayer gev = f.TransportList[0];
            var ifs = gev.InterfaceList.ToList();
            CCamera cam = ifs[1].CameraList[0];
            Ok(cam.Open());
            // Close(false) leaves both interfaces listed and the camera open.
            Ok(gev.Close(false));
            Assert.Equal(2, gev.InterfaceList.Count);
            Assert.True(cam.IsOpen);
            // Dispose closes the camera reached through this transport and empties its interface
            // list.
            gev.Dispose();
            Assert.False(cam.IsOpen);
            Assert.Empty(gev.InterfaceList);

            CInterfaceLayer virt = f.TransportList[1].InterfaceList[0];
            CCamera gen = virt.CameraList[0];
            Ok(gen.Open());
            // Closing an interface closes its cameras.
            Ok(virt.Close());
            Assert.False(gen.IsOpen);
            // Every interface released in either way ends with both handles at zero.
            Assert.All(ifs.Append(virt), i => Assert.Equal(new[] { IntPtr.Zero, IntPtr.Zero }, new[] { i.ItemHandle, i.TransportHandle }));
        }
    }
}
