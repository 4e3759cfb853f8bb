/*
 * Unit tests for the wrapper's static helpers and their supporting classes: pixel-format lookups,
 * factory error texts, the log4net appender that forwards events to a form, the IP, MAC and
 * enum-entry type converters, and the XML settings files of RGBSettings and CLocalDeviceSettings.
 * Each test builds its own inputs and checks the results against fixed values. The appender test
 * sets the static ElvimexLog4netAppender.m_Form and clears it again before it ends. The settings
 * test writes into a new Guid-named temporary directory.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using log4net;
using log4net.Core;
using UIEditors;
using Xunit;
using static VeldaRio.Elvimex_FactoryWrapper;

namespace VeldaRio.Tests
{
    public class HelperTests
    {
        [Fact]
        public void PixelTypeHelpersReadColourClassAndBytesPerPixel()
        {
            // A 12-bit Bayer format is expected to report Monochrome, while packed BGR8 reports
            // RGB.
            Assert.Equal(EPixelTypeColorInfo.Monochrome, GetPixelTypeColorInfo(EPixelFormatType.GVSP_PIX_BAYRG12));
            Assert.Equal(EPixelTypeColorInfo.RGB, GetPixelTypeColorInfo(EPixelFormatType.GVSP_PIX_BGR8_PACKED));
            // Bytes per pixel: 8-bit mono takes 1, 12-bit mono takes 2, packed 8-bit RGB takes 3
            // and RGBa8 takes 4; ProcessingTests sizes its buffers as width * height * this value.
            Assert.Equal(1u, GetPixelTypeMemorySize(EPixelFormatType.ELVIMEX_PIX_MONO8));
            Assert.Equal(2u, GetPixelTypeMemorySize(EPixelFormatType.GVSP_PIX_MONO12));
            Assert.Equal(3u, GetPixelTypeMemorySize(EPixelFormatType.GVSP_PIX_RGB8_PACKED));
            Assert.Equal(4u, GetPixelTypeMemorySize(EPixelFormatType.PFNC_PIX_RGBa8));
        }

        [Fact]
        public void FactoryErrorsGiveTheirText()
        {
            Assert.Equal("Access Denied", GetFactoryErrorString(EFactoryError.AccessDenied));
            // NotImplemented is expected to fall back to the generic unknown-error text instead of
            // a message of its own.
            Assert.Equal("Unknown ELVIMEX SDK Factory error!", GetFactoryErrorString(EFactoryError.NotImplemented));
            Assert.Equal("File I/O Error", GetFactoryErrorString(EFactoryError.FileIO));
        }

        /// <summary>
        /// Records each message the appender hands over as "LogType:text"; the list is locked
        /// because logging can happen on any thread.
        /// </summary>
        class Form : ILoggingForm
        {
            public readonly List<string> Lines = new List<string>();
            public void LogMessage(ElvimexLog4netAppender.LogType logtype, string strText) { lock (Lines) Lines.Add(logtype + ":" + strText); }
        }

        [Fact]
        public void AppenderDeliversEachLevelToTheForm()
        {
            var form = new Form();
            // m_Form is static, so every appender instance delivers to this one form until it is
            // reset.
            ElvimexLog4netAppender.m_Form = form;
            // The bare %message layout keeps the expected strings down to the level name and the
            // text.
            var appender = new ElvimexLog4netAppender { Layout = new log4net.Layout.PatternLayout("%message") };
            // A separately named repository keeps this setup out of the default log4net
            // repository; the name can only be created once per process.
            var repo = LogManager.CreateRepository("appender-test");
            log4net.Config.BasicConfigurator.Configure(repo, appender);
            ILog log = LogManager.GetLogger("appender-test", "t");
            log.Info("one"); log.Warn("two"); log.Error("three"); log.Debug("four");
            ElvimexLog4netAppender.m_Form = null;
            // With m_Form null the appender has nowhere to deliver, so this Error must not reach
            // the list.
            log.Error("dropped");
            // The appender is expected to map Warn to Warning and Debug to Info.
            Assert.Equal(new[] { "Info:one", "Warning:two", "Error:three", "Info:four" }, form.Lines);
        }

        [Fact]
        public void ConvertersTurnTextIntoValuesAndBack()
        {
            var ip = new IPAddressTypeConverter();
            // The dotted quad is packed big-endian into a uint: 192, 168, 1, 20 become the bytes
            // C0, A8, 01, 14, giving 0xC0A80114.
            uint v = (uint)ip.ConvertFrom("192.168.1.20");
            Assert.Equal(0xC0A80114u, v);
            // The value is passed back as a long, so ConvertTo has to accept a long as well as the
            // uint that ConvertFrom returned.
            Assert.Equal("192.168.1.20", ip.ConvertTo(null, null, (long)v, typeof(string)));
            Assert.ThrowsAny<FormatException>(() => ip.ConvertFrom("192.168.1.x"));

            var mac = new MAC_HexConverter();
            // The six MAC bytes land in the low 48 bits of a long, with or without dashes between
            // them.
            Assert.Equal(0x0011223344ABL, mac.ConvertFrom("00-11-22-33-44-AB"));
            Assert.Equal(0x0011223344ABL, mac.ConvertFrom("0011223344AB"));
            Assert.Equal("00-11-22-33-44-AB", mac.ConvertTo(0x0011223344ABL, typeof(string)));
            // Too few bytes yield 0 rather than an exception, unlike the IP converter's
            // FormatException.
            Assert.Equal(0L, mac.ConvertFrom("00-11"));

            var entry = new CNode.IEnumValue("Mono8", "Mono 8", "8 bit", 0x01080001, EConfAccessMode.RO);
            // The converter for an enum entry shows its display name, the second constructor
            // argument, not its symbolic name.
            Assert.Equal("Mono 8", TypeDescriptor.GetConverter(entry).ConvertToString(entry));
        }

        [Fact]
        public void SettingsFilesRoundTrip()
        {
            string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "veldario-settings-" + Guid.NewGuid())).FullName;
            var rgb = new RGBSettings { RGain = 5000, GGain = 4096, BGain = 3000 };
            RGBSettings.SaveSettings(ref rgb, Path.Combine(dir, "RGB_x.xml"));
            var back = new RGBSettings();
            RGBSettings.LoadSettings(ref back, Path.Combine(dir, "RGB_x.xml"));
            Assert.Equal(new uint[] { 5000, 4096, 3000 }, new[] { back.RGain, back.GGain, back.BGain });

            var missing = new RGBSettings { RGain = 1 };
            // Loading a file that does not exist leaves the object unchanged and creates the file
            // with its current values.
            RGBSettings.LoadSettings(ref missing, Path.Combine(dir, "RGB_none.xml"));
            Assert.Equal(1u, missing.RGain);
            Assert.True(File.Exists(Path.Combine(dir, "RGB_none.xml")));

            var local = new CLocalDeviceSettings { m_AcquisitionBufferCount = 9, m_EnableMulticasting = true, m_DeviceEndianess = 0 };
            CLocalDeviceSettings.SaveSettings(ref local, Path.Combine(dir, "LocalCam_a_b.xml"));
            var loaded = new CLocalDeviceSettings();
            // The settings are saved under "a_b" and loaded under "a,b", and the load is expected
            // to reach the same file.
            CLocalDeviceSettings.LoadSettings(ref loaded, Path.Combine(dir, "LocalCam_a,b.xml"));
            Assert.Equal(9u, loaded.m_AcquisitionBufferCount);
            Assert.True(loaded.m_EnableMulticasting);
            Assert.Equal(0, loaded.m_DeviceEndianess);

            File.WriteAllText(Path.Combine(dir, "LocalCam_bad.xml"), "not xml");   // rewritten with the defaults
            // The first load meets unparsable XML and rewrites the file. The second load reads
            // that file back, so its buffer count of 0 becomes the default 5.
            CLocalDeviceSettings.LoadSettings(ref loaded, Path.Combine(dir, "LocalCam_bad.xml"));
            var defaults = new CLocalDeviceSettings { m_AcquisitionBufferCount = 0 };
            CLocalDeviceSettings.LoadSettings(ref defaults, Path.Combine(dir, "LocalCam_bad.xml"));
            Assert.Equal(5u, defaults.m_AcquisitionBufferCount);
        }
    }
}
