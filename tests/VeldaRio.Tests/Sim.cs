using System;
using System.IO;
using System.Threading;
using Xunit;

namespace VeldaRio.Tests
{
    /// <summary>The simulated devices of the SDK stand-in in stubs/, reached the way a caller reaches them.</summary>
    static class Sim
    {
        public const string Mono = "VR-M1280-GE", Bayer = "VR-C1024-GE", Generic = "VR-M640-U3";

        /// <summary>A fresh ELVIMEX_SDK_DATA folder for each test that asks, so settings files start empty.</summary>
        public static string NewSdkData()
        {
            string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "veldario-" + Guid.NewGuid().ToString("N"))).FullName;
            Environment.SetEnvironmentVariable("ELVIMEX_SDK_DATA", dir);
            return dir;
        }

        /// <summary>An open factory with its device list built for the given driver preference.</summary>
        public static CFactory Factory(CFactory.EDriverType driver = CFactory.EDriverType.FilterDriver)
        {
            if (Environment.GetEnvironmentVariable("ELVIMEX_SDK_DATA") == null) NewSdkData();
            var f = new CFactory();
            Assert.Equal(Elvimex_FactoryWrapper.EFactoryError.Success, f.Open());
            f.UpdateDeviceList(driver);
            return f;
        }

        public static CCamera Camera(CFactory f, string model) => f.CameraList.Find(c => c.ModelName == model);

        /// <summary>The pixel bytes of an image.</summary>
        public static byte[] Bytes(Elvimex_FactoryWrapper.ImageInfo info)
        {
            var b = new byte[info.ImageSize];
            System.Runtime.InteropServices.Marshal.Copy(info.ImageBuffer, b, 0, b.Length);
            return b;
        }

        /// <summary>Polls until the condition holds or the timeout passes.</summary>
        public static bool WaitFor(Func<bool> condition, int ms = 5000)
        {
            for (int t = 0; t < ms && !condition(); t += 20) Thread.Sleep(20);
            return condition();
        }
    }
}
