/*
 * Integration tests for CCamera's feature nodes and its script engine, run against the Sim.Mono
 * and Sim.Bayer cameras. With opens a camera and runs the test body. It then waits until no script
 * is running, writes back the listed feature values and closes the camera and its factory. Set and
 * Get read and write features by name; Get turns enum entries into their names so results compare
 * as plain values. Cmds builds an in-memory Script from name/value pairs, which the script tests
 * run, validate or compare against settings scripts that the cameras create.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;
using static VeldaRio.CCamera;
using static VeldaRio.Elvimex_FactoryWrapper;

namespace VeldaRio.Tests
{
    public class NodeScriptTests
    {
        // The stand-in keeps device values across tests: restore lists the values to put back.
        static void With(string model, Action<CCamera> body, params object[] restore)
        {
            var f = Sim.Factory();
            CCamera cam = Sim.Camera(f, model);
            try
            {
                // The body runs only after Open succeeds; a failed Open goes straight to cleanup.
                Assert.Equal(EFactoryError.Success, cam.Open());
                body(cam);
            }
            finally
            {
                // Progress -1 means no script is running, so the restore writes below cannot be
                // overtaken by commands the body left queued.
                Sim.WaitFor(() => cam.GetScriptProgress() == -1);
                // The restore goes through the camera's nodes, so it is attempted only while the
                // camera is open.
                if (cam.IsOpen) Set(cam, restore);
                // The camera is closed before the factory that made it.
                cam.Close(); f.Close();
            }
        }

        static void Set(CCamera cam, params object[] pairs)
        {
            // Arguments are consumed as name then value, so the count must be even. A string
            // written to an enum node such as PixelFormat selects the entry by name.
            for (int i = 0; i < pairs.Length; i += 2) cam.GetNode((string)pairs[i]).Value = pairs[i + 1];
        }

        /// <summary>
        /// An enum node returns an IEnumValue, which is replaced by its Name; other types are read
        /// a second time and returned as they are. Unknown names give null.
        /// </summary>
        static object[] Get(CCamera cam, params string[] names) =>
            names.Select(n => cam.GetNodeValue(n) is CNode.IEnumValue e ? e.Name : cam.GetNodeValue(n)).ToArray();

        static Script Cmds(params string[] pairs)
        {
            var s = new Script();
            // Commands run in the order they are added.
            for (int i = 0; i < pairs.Length; i += 2) s.CommandList.Add(new Command(pairs[i], pairs[i + 1]));
            return s;
        }

        [Fact]
        public void FeatureValuesRoundTripPerNodeType()
        {
            byte[] oldReg = null;
            With(Sim.Mono, cam =>
            {
                CNode pf = cam.GetNode("PixelFormat"), reg = cam.GetNode("UserRegister");
                // The register bytes are saved so that the partial write below can be checked
                // against them and undone.
                oldReg = (byte[])reg.Value;
                // One value per node type: integer as long, float as double, enum by name, boolean
                // and string.
                Set(cam, "Width", 640L, "ExposureTime", 2500.5, "PixelFormat", "Mono12", "ReverseX", true, "DeviceUserID", "Bench");
                Assert.Equal(new object[] { 640L, 2500.5, "Mono12", true, "Bench" }, Get(cam, "Width", "ExposureTime", "PixelFormat", "ReverseX", "DeviceUserID"));
                // An enum can also be set from a found IEnumValue or from its raw long value;
                // 0x01100003 is expected to select Mono10.
                pf.Value = pf.FindEnumValue("Mono16", true);
                Assert.Equal("Mono16", Get(cam, "PixelFormat")[0]);
                pf.Value = 0x01100003L;
                Assert.Equal("Mono10", Get(cam, "PixelFormat")[0]);
                reg.Value = new byte[] { 1, 2, 3, 4 };   // writes only the 4 bytes given
                // The first four bytes change and the rest of the register keeps its old contents.
                Assert.Equal(new byte[] { 1, 2, 3, 4 }.Concat(oldReg.Skip(4)), (byte[])cam.GetNodeValue("UserRegister"));
                // commands: AcquisitionStart locks Width, AcquisitionStop frees it
                cam.GetNode("AcquisitionStart").ExecuteCommand();
                Assert.Equal(EConfAccessMode.RO, cam.GetNode("Width").AccessMode);
                cam.GetNode("AcquisitionStop").ExecuteCommand();
                Assert.Equal(EConfAccessMode.RW, cam.GetNode("Width").AccessMode);
                // Byte arrays are not in the restore list, so the register is put back here by
                // hand.
                reg.Value = oldReg;
                CNode floats = cam.GetNode("UserFloats");   // a 16-byte float register: two doubles
                floats.Value = new[] { 1.5, -2.25 };
                Assert.Equal(new[] { 1.5, -2.25 }, (double[])floats.Value);
                // The float register is zeroed by hand for the same reason.
                floats.Value = new double[2];
            }, "Width", 1280L, "ExposureTime", 10000.0, "PixelFormat", "Mono8", "ReverseX", false, "DeviceUserID", "MonoCam");
        }

        [Fact]
        public void LimitsEntriesAccessAndErrorsComeFromTheNode()
        {
            With(Sim.Mono, cam =>
            {
                CNode width = cam.GetNode("Width"), gain = cam.GetNode("Gain"), pf = cam.GetNode("PixelFormat");
                // Integer limits come back boxed as long and float limits as double; Width runs
                // from 16 to 1280 in steps of 8.
                Assert.Equal(new object[] { 16L, 1280L, 8L }, new[] { width.Min, width.Max, width.Inc });
                Assert.Equal(new object[] { 0.0, 24.0, 0.1 }, new[] { gain.Min, gain.Max, gain.Inc });
                Assert.Equal(1.0, cam.GetNode("ExposureTime").Inc);   // a float without increment
                Assert.Equal(new[] { "Mono8", "Mono10", "Mono12", "Mono16" }, pf.EnumValues.Select(e => e.Name));
                // The second argument acts as case sensitivity: lower-case "mono16" is found with
                // false and gives null with true.
                Assert.Equal(0x01100007L, pf.FindEnumValue("mono16", false).Value);
                Assert.Null(pf.FindEnumValue("mono16", true));

                // 2000 is above Max 1280, so the write throws, and the exception message names the
                // node.
                var ex = Assert.Throws<FactoryErrorException>(() => width.Value = 2000L);
                Assert.Contains("Node='Width'", ex.Message);
                // An unknown feature gives null from both GetNode and GetNodeValue instead of
                // throwing.
                Assert.True(cam.GetNode("NoSuchFeature") == null && cam.GetNodeValue("NoSuchFeature") == null);

                CNode ox = cam.GetNode("OffsetX");
                Assert.Equal(EConfVisibility.Expert, ox.Visibility);
                ox.ImposeVisibility(EConfVisibility.Guru);
                Assert.Equal(EConfVisibility.Guru, ox.Visibility);
                // After RO is imposed, IsWritable turns false and a write is dropped without an
                // exception, as the unchanged 1280 below shows.
                Assert.Equal(EFactoryError.Success, width.ImposeAccessMode(EConfAccessMode.RO));
                Assert.False(width.IsWritable);
                width.Value = 320L;                                    // not writable: nothing is sent
                Assert.Equal(1280L, cam.GetNodeValue("Width"));
            });
        }

        [Fact]
        public void SelectorChoosesWhichGainIsSet()
        {
            With(Sim.Bayer, cam =>
            {
                CNode sel = cam.GetNode("GainSelector"), gain = cam.GetNode("Gain");
                // The selector lists Gain as its selected node, and Gain names GainSelector as its
                // selector; joined, the two lists give both names.
                Assert.Equal(new[] { "Gain", "GainSelector" }, sel.SelectedNodes.Select(n => n.Name).Concat(gain.SelectingNodeNames));
                // Gain holds one value per selector entry: Red gets 6.0 and Blue 3.5, and a read
                // returns the value for the entry now selected; All still reads 0.0.
                Set(cam, "GainSelector", "Red", "Gain", 6.0, "GainSelector", "Blue", "Gain", 3.5);
                Assert.Equal(3.5, gain.Value);
                sel.Value = "Red";
                Assert.Equal(6.0, gain.Value);
                sel.Value = "All";
                Assert.Equal(0.0, gain.Value);
            }, "GainSelector", "Red", "Gain", 0.0, "GainSelector", "Blue", "Gain", 0.0, "GainSelector", "All");
        }

        static void Walk(CCamera cam, string parent, List<string> names)
        {
            // Categories are recursed into and only leaf features are collected, so the list holds
            // no category names.
            foreach (CNode n in cam.GetSubFeatures(parent))
                if (n.NodeType == EConfNodeType.ICategory) Walk(cam, n.Name, names); else names.Add(n.Name);
        }

        [Fact]
        public void FeatureTreeAndLocalDeviceAreWalked()
        {
            With(Sim.Mono, cam =>
            {
                var names = new List<string>();
                Walk(cam, "Root", names);
                // Except leaves the expected names that were not found; an empty result means all
                // four appear somewhere under Root.
                Assert.Empty(new[] { "Width", "GainSelector", "DeviceUserID", "EventAcquisitionStartFrameID" }.Except(names));

                // LocalDevice is its own node tree, read through the static CNodeHandler: its Root
                // holds only DeviceID and DeviceType, and camera features such as Width are
                // absent.
                IntPtr dev = cam.LocalDevice;
                Assert.Equal(new[] { "DeviceID", "DeviceType" }, CNodeHandler.GetSubFeatures(dev, "Root").Select(n => n.Name));
                Assert.Equal("GigEVision", ((CNode.IEnumValue)CNodeHandler.GetNodeValue(dev, dev, "DeviceType")).Name);
                Assert.Equal("VR-M1280-GE_M1280-0117", CNodeHandler.GetNode(dev, "DeviceID").Value);
                Assert.Null(CNodeHandler.GetNode(dev, "Width"));
            });
        }

        [Fact]
        public void NodeEventHandsOverTheEventDataNodes()
        {
            With(Sim.Mono, cam =>
            {
                var got = new List<string>();
                long frameId = -1;
                // The handler is locked and the test polls with WaitFor because the events may
                // arrive on another thread after StopAcquisition returns.
                cam.NodeEventDelegate += n =>
                {
                    lock (got) got.Add(n.Name);
                    if (n.Name == "EventAcquisitionStartFrameID") frameId = (long)n.Value;
                };
                cam.StartAcquisition(); cam.StopAcquisition();
                Assert.Empty(got);                                     // notification is off
                // Notification is switched on for the AcquisitionStart entry only, so the next
                // start delivers the event node and its two data nodes.
                Set(cam, "EventSelector", "AcquisitionStart", "EventNotification", "On");
                cam.StartAcquisition(); cam.StopAcquisition();
                Assert.True(Sim.WaitFor(() => got.Count >= 3, 2000));
                // The three nodes may arrive in any order, so they are sorted before comparing.
                Assert.Equal(new[] { "EventAcquisitionStart", "EventAcquisitionStartFrameID", "EventAcquisitionStartTimestamp" }, got.OrderBy(s => s));
                // The frame ID seen in the callback must be positive and equal to the value the
                // node still holds afterwards.
                Assert.True(frameId > 0 && frameId.Equals(cam.GetNodeValue("EventAcquisitionStartFrameID")));
            }, "EventSelector", "AcquisitionStart", "EventNotification", "Off");
        }

        [Fact]
        public void ScriptFromFileSetsFeaturesAndReportsProgress()
        {
            string file = Path.Combine(Sim.NewSdkData(), "s.xml");
            var script = Cmds("Width", "512", "#Sleep", "400", "PixelFormat", "Mono12", "ReverseX", "TRUE", "ExposureTime", "1234.5");
            Script.SaveScript(file, script);
            With(Sim.Mono, cam =>
            {
                // A missing file fails at once, and the error text names the path.
                Assert.Equal(RunScriptResult.UnableToLoadScript, cam.RunScript(file + ".missing"));
                Assert.Contains(file + ".missing", cam.GetScriptErrorString());
                Assert.Equal(RunScriptResult.Success, cam.RunScript(file));
                // Progress is the share of finished commands in percent: after Width, 1 of 5 gives
                // 20, and the 400 ms #Sleep holds it there long enough to be seen.
                Assert.True(Sim.WaitFor(() => cam.GetScriptProgress() == 20));   // 1 of 5 done, sleeping
                Assert.Equal("Width", cam.GetScriptLastCommand().FeatureName);
                // A second script is refused while one runs, not queued.
                Assert.Equal(RunScriptResult.ScriptAlreadyRunning, cam.RunScript(script));
                Assert.True(Sim.WaitFor(() => cam.GetScriptProgress() == -1));
                // The text values were converted per node type: "512" to long, "Mono12" to the
                // enum entry, "TRUE" to boolean and "1234.5" to double.
                Assert.Equal(new object[] { 512L, "Mono12", true, 1234.5 }, Get(cam, "Width", "PixelFormat", "ReverseX", "ExposureTime"));

                var bad = Cmds("PixelFormat", "Mono99", "Wibble", "1", "Width", "abc");
                // Validation collects every problem in one error string instead of stopping at the
                // first: an unknown enum entry, an unknown feature and a non-numeric integer.
                Assert.False(cam.ValidateScript(bad));
                string err = cam.GetScriptErrorString();
                Assert.True(err.Contains("'Mono99'") && err.Contains("'Wibble'") && err.Contains("'abc'"), err);
                // RunScript validates first and does not start a script that fails validation.
                Assert.Equal(RunScriptResult.ValidationError, cam.RunScript(bad));
                Assert.True(cam.ValidateScript(Cmds("ExposureTime", "5")));       // below the minimum: only a warning
                Assert.Contains("Warning: Feature 'ExposureTime'", cam.GetScriptErrorString());

                // The script starts and stops acquisition itself, so when progress is back at -1
                // acquisition must be off and frames must have been counted.
                var grab = Cmds("#StartImageAcquisition", "False,4", "#Sleep", "300", "#StopImageAcquisition", "");
                Assert.Equal(RunScriptResult.Success, cam.RunScript(grab));
                Assert.True(Sim.WaitFor(() => cam.GetScriptProgress() == -1));
                Assert.True(!cam.IsAcquisitionRunning && cam.FrameCounter > 0);
            }, "Width", 1280L, "PixelFormat", "Mono8", "ReverseX", false, "ExposureTime", 10000.0);
        }

        static object Notification(CCamera cam, string ev)
        {
            // Reads EventNotification for one event entry, then resets the selector to
            // AcquisitionStart even if the read throws, since the later Sets and restore lists
            // assume that entry.
            Set(cam, "EventSelector", ev);
            try { return Get(cam, "EventNotification")[0]; } finally { Set(cam, "EventSelector", "AcquisitionStart"); }
        }

        [Fact]
        public void SettingsScriptOfOneCameraReplaysOnTheOther()
        {
            With(Sim.Bayer, bayer =>
            {
                // The Bayer camera's current settings are captured as a script before the Mono
                // camera's settings overwrite them.
                Script backup = bayer.CreateSettingsScript();
                try
                {
                    // In the nested With, the Mono camera is restored when its body ends, after
                    // its script has already been handed to the Bayer camera.
                    With(Sim.Mono, mono =>
                    {
                        Set(mono, "Width", 512L, "Height", 384L, "ExposureTime", 4321.0,
                            "EventSelector", "FrameStart", "EventNotification", "On", "EventSelector", "AcquisitionStart");   // a value behind a selector
                        // A settings script made on one camera runs on the other, carrying over
                        // Mono8 and the user ID MonoCam as well as the sizes.
                        Assert.Equal(RunScriptResult.Success, bayer.RunScript(mono.CreateSettingsScript()));
                    }, "Width", 1280L, "Height", 1024L, "ExposureTime", 10000.0,
                       "EventSelector", "FrameStart", "EventNotification", "Off", "EventSelector", "AcquisitionStart");
                    Assert.True(Sim.WaitFor(() => bayer.GetScriptProgress() == -1));
                    // FrameStart comes across as On while AcquisitionStart stays Off, so the
                    // settings script records each selector entry's value separately.
                    Assert.Equal(new object[] { 512L, 384L, 4321.0, "Mono8", "MonoCam", "On", "Off" },
                        Get(bayer, "Width", "Height", "ExposureTime", "PixelFormat", "DeviceUserID").Concat(new[] { Notification(bayer, "FrameStart"), Notification(bayer, "AcquisitionStart") }));
                }
                finally { Assert.Equal(RunScriptResult.Success, bayer.RunScript(backup)); }
                // the Bayer camera's own settings script brings it back
                Assert.True(Sim.WaitFor(() => bayer.GetScriptProgress() == -1));
                // Replaying the backup restores the Bayer camera's size, format, user ID and frame
                // rate, and its FrameStart notification is back to Off.
                Assert.Equal(new object[] { 1024L, 768L, "BayerRG8", "ColorCam", 25.0, "Off" },
                    Get(bayer, "Width", "Height", "PixelFormat", "DeviceUserID", "AcquisitionFrameRate").Append(Notification(bayer, "FrameStart")));
            });
        }
    }
}
