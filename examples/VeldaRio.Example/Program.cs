// Example caller of VeldaRio: lists the cameras, opens one, grabs a few frames and saves the last as BMP.
// Usage: VeldaRio.Example.exe <output folder> [camera model or serial] [Feature=value]
using System;
using System.IO;
using System.Threading;
using VeldaRio;
using static VeldaRio.Elvimex_FactoryWrapper;

/// <summary>
/// Receives the messages the log appender passes to its static form and prints each one on the
/// console as "[type] text".
/// </summary>
class ConsoleLog : ILoggingForm
{
    public void LogMessage(ElvimexLog4netAppender.LogType logtype, string strText) { Console.WriteLine("[" + logtype + "] " + strText); }
}

static class Program
{
    static int Main(string[] args)
    {
        string folder = args.Length > 0 ? args[0] : ".";
        // The appender hands its messages to this static form, so giving it the console logger
        // makes library log messages print through LogMessage.
        ElvimexLog4netAppender.m_Form = new ConsoleLog();
        // With the threshold at Warn, only warnings and worse get through, and the pattern puts
        // the logger name before each message.
        var appender = new ElvimexLog4netAppender { Layout = new log4net.Layout.PatternLayout("%logger: %message"), Threshold = log4net.Core.Level.Warn };
        // This configures the log4net repository of the library's assembly rather than this
        // program's, so logging done inside the library reaches the appender.
        log4net.Config.BasicConfigurator.Configure(log4net.LogManager.GetRepository(typeof(CFactory).Assembly), appender);

        using (var factory = new CFactory())
        {
            EFactoryError err = factory.Open();
            // GetFactoryErrorString turns the error code into readable text, and exit code 1 marks
            // each failure path.
            if (err != EFactoryError.Success) { Console.WriteLine("Factory open failed: " + GetFactoryErrorString(err)); return 1; }
            Console.WriteLine("SDK " + factory.Version + " by " + factory.Manufacturer);
            factory.UpdateDeviceList(CFactory.EDriverType.FilterDriver);
            foreach (CCamera c in factory.CameraList)
                Console.WriteLine("Camera " + c.ModelName + " serial " + c.SerialNumber + " IP " + c.IPAddress + " MAC " + c.MACAddress + " driver " + c.DriverType);
            // With no second argument the predicate is true for every camera, so the first listed
            // camera is taken. Otherwise the argument must exactly equal a model name or a serial
            // number, and Find returns null when nothing matches.
            CCamera camera = factory.CameraList.Find(c => args.Length < 2 || c.ModelName == args[1] || c.SerialNumber == args[1]);
            if (camera == null) { Console.WriteLine("No camera found"); return 1; }
            err = camera.Open();
            if (err != EFactoryError.Success) { Console.WriteLine("Open failed: " + GetFactoryErrorString(err)); return 1; }
            try
            {
                if (args.Length > 2)
                {
                    // A setting such as "Width=640" splits into a feature name and a value. The
                    // value is parsed as a double for float features and as a long for all others.
                    string[] kv = args[2].Split('=');
                    CNode node = camera.GetNode(kv[0]);
                    if (node == null) Console.WriteLine("No feature " + kv[0]);
                    else node.Value = node.NodeType == EConfNodeType.IFloat ? (object)double.Parse(kv[1]) : long.Parse(kv[1]);
                }
                Console.WriteLine("Width " + camera.GetNodeValue("Width") + " Height " + camera.GetNodeValue("Height") + " PixelFormat " + camera.GetNode("PixelFormat").Value);
                int frames = 0;
                // The handler runs as frames arrive, apart from the main thread, so the counter is
                // raised with Interlocked.
                camera.NewImageDelegate += (ref ImageInfo info) =>
                {
                    Console.WriteLine("Frame " + info.BlockID + ": " + info.SizeX + "x" + info.SizeY + " " + info.PixelFormat);
                    Interlocked.Increment(ref frames);
                };
                err = camera.StartImageAcquisition(false, 5);
                if (err != EFactoryError.Success) { Console.WriteLine("Acquisition failed: " + GetFactoryErrorString(err)); return 1; }
                // Polls every 100 ms until five frames have come or 50 polls (about five seconds)
                // have passed, whichever comes first.
                for (int i = 0; i < 50 && frames < 5; i++) Thread.Sleep(100);
                string file = Path.Combine(folder, "last.bmp");
                // The BMP is written into the folder given as the first argument, or into the
                // working directory when none was given.
                err = camera.SaveLastFrame(file, ESaveFileFormat.Bmp, 0);
                Console.WriteLine(err == EFactoryError.Success ? "Saved " + file : "Save failed: " + GetFactoryErrorString(err));
                camera.StopImageAcquisition();
            }
            catch (FactoryErrorException e) { Console.WriteLine("Camera error: " + e.Message); }
            finally { camera.Close(); }
        }
        return 0;
    }
}
