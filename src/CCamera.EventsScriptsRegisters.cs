/// <summary>
/// This class is the .NET interface of the VeldaRio.dll.
/// This .Net DLL wraps the Elvimex_Factory.dll in a more traditional .Net
/// coding environment. For instance the CCamera and CNode objects on this DLL
/// makes it possible to set up callback functions and handling same in a more
/// traditional .Net way.
/// </summary>
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading;

namespace VeldaRio
{
    public partial class CCamera : IDisposable, ITaggedObject
    {
        #region Connection status Thread handling
        /// <summary>
        /// Starts the background thread that watches connection status. It returns false when a
        /// thread already exists, so calling it twice does not start a second watcher.
        /// </summary>
        private bool CreateConnectionStatusThread()
        {
            if (m_connectionThread != null)
            {
                return false;
            }

            if (this.ConnectionEvent == null)
            {
                this.ConnectionEvent = new AutoResetEvent(false);
            }
            else
            {
                // The completion event is reused across restarts. Resetting it clears a signal
                // left from an earlier shutdown, so the next wait in Terminate does not return at
                // once.
                this.ConnectionEvent.Reset();
            }

            //Create and start the connection thread
            m_ConnectionStatusWork = new ConnectionStatusWork();
            // EnableThread must be set before Start, or the worker loop could see false and leave
            // straight away.
            m_ConnectionStatusWork.EnableThread = true;
            m_ConnectionStatusWork.camera = this;
            ThreadStart starter = new ThreadStart(m_ConnectionStatusWork.ConnectionStatusThread);

            m_connectionThread = new Thread(starter);

            if (m_connectionThread != null)
            {
                m_connectionThread.Start();
            }
            else
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// It returns false only if no worker was ever created. It returns true even when the
        /// worker had already been stopped.
        /// </summary>
        private bool TerminateConnectionStatusThread()
        {
            if (m_ConnectionStatusWork == null)
            {
                return false;
            }

            // The EnableThread check makes a second Terminate call do nothing, so the exit
            // condition is not signalled twice.
            if (m_ConnectionStatusWork.EnableThread)
            {
                //Signal the thread that it has to stop working
                m_ConnectionStatusWork.EnableThread = false;

                //...by signaling the condition it's waiting on
                Elvimex_FactoryWrapper.J_Event_ExitCondition(m_ConnectionStatusWork.ConnectionCondition);

                //Wait for the thread to end (max 15 second)
                if (this.ConnectionEvent.WaitOne(15000) == false)
                {
                    //If thread does not terminate safely, then
                    //unregister the event manually before breaking the thread
                    Elvimex_FactoryWrapper.J_Camera_UnRegisterEvent(this.CameraHandle, Elvimex_FactoryWrapper.EDeviceEventType.CONNECTION);
                }

                // The thread reference is cleared even when the 15-second wait times out. That
                // lets Create start a new watcher while the old thread may still be running.
                m_connectionThread = null;
                m_ConnectionStatusWork.ConnectionCondition = IntPtr.Zero;
            }

            return true;
        }

        /// <summary>
        /// Status is stored before subscribers are called, so a handler that reads
        /// _ConnectionStatus sees the new value.
        /// </summary>
        private void HandleConnectionStatus(CCamera camera, Elvimex_FactoryWrapper.EDeviceConnectionType connectionStatus)
        {
            _ConnectionStatus = connectionStatus;
            if (NewConnectionStatusDelegate != null)
            {
                NewConnectionStatusDelegate.Invoke(camera, _ConnectionStatus);
            }
        }
        #endregion

        #region GEV Event Thread handling
        /// <summary>
        /// The add and remove accessors are Synchronized, so subscribing from several threads
        /// cannot lose a handler in the += and -= on myGEVEventDelegate.
        /// </summary>
        public event Elvimex_FactoryWrapper.GEVEventCallBack GEVEventDelegate
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                myGEVEventDelegate += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                myGEVEventDelegate -= value;
            }
        }

        /// <summary>
        /// Mirrors CreateConnectionStatusThread, using the GEV event work object and its own
        /// completion event.
        /// </summary>
        private bool CreateGEVEventThread()
        {
            if (m_GEVEventThread != null)
            {
                return false;
            }

            if (this.GEVEventEvent == null)
            {
                this.GEVEventEvent = new AutoResetEvent(false);
            }
            else
            {
                this.GEVEventEvent.Reset();
            }

            //Create and start the GEV event thread
            m_GEVEventWork = new GEVEventWork();
            m_GEVEventWork.EnableThread = true;
            m_GEVEventWork.camera = this;
            ThreadStart starter = new ThreadStart(m_GEVEventWork.GEVEventThread);

            m_GEVEventThread = new Thread(starter);

            if (m_GEVEventThread != null)
            {
                m_GEVEventThread.Start();
            }
            else
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns true whether or not a worker existed, unlike TerminateConnectionStatusThread.
        /// </summary>
        private bool TerminateGEVEventThread()
        {
            if (m_GEVEventWork != null)
            {
                if (m_GEVEventWork.EnableThread)
                {
                    //Signal the thread that it has to stop working
                    m_GEVEventWork.EnableThread = false;

                    //...by signaling the condition it's waiting on
                    Elvimex_FactoryWrapper.J_Event_ExitCondition(m_GEVEventWork.GEVEventCondition);

                    //Wait for the thread to end (max 15 seconds)
                    if (this.GEVEventEvent.WaitOne(15000) == false)
                    {
                        //If thread does not terminate safely, then
                        //unregister the event manually before breaking the thread
                        Elvimex_FactoryWrapper.J_Camera_UnRegisterEvent(this.CameraHandle, Elvimex_FactoryWrapper.EDeviceEventType.GEV_EVENT_CMD);
                    }

                    // Cleared even after a timed-out wait, so a later Create can start a new
                    // thread.
                    m_GEVEventThread = null;
                    m_GEVEventWork.GEVEventCondition = IntPtr.Zero;
                }
            }

            return true;
        }

        internal void HandleGEVEvent(CCamera camera, UInt16 EventID, UInt16 StreamChannelIndex, UInt16 BlockID, UInt64 Timestamp, byte[] EventData)
        {
            // The delegate is read once, so a remove running on another thread can't leave it null
            // between the check and the Invoke.
            Elvimex_FactoryWrapper.GEVEventCallBack handler = myGEVEventDelegate;
            if (handler != null)
            {
                handler.Invoke(camera, EventID, StreamChannelIndex, BlockID, Timestamp, EventData);
            }
        }
        #endregion

        #region Node Event Thread handling
        public event Elvimex_FactoryWrapper.NodeEventCallBack NodeEventDelegate
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                myNodeEventDelegate += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                myNodeEventDelegate -= value;
            }
        }

        /// <summary>
        /// Every entry in _NodeEventList with a matching handle raises the event, so a node listed
        /// twice notifies subscribers twice. It always returns true.
        /// </summary>
        private bool myNodeEventFunction(IntPtr nodeHandle)
        {
            foreach (CNode camNode in _NodeEventList)
            {
                if (camNode.NodeHandle == nodeHandle)
                {
                    if (this.myNodeEventDelegate != null)
                    {
                        //Invoke any node callbacks
                        myNodeEventDelegate.Invoke(camNode);
                    }
                }
            }
            return true;
        }
        #endregion

        #region Script Engine
        /// <summary>
        /// The method generates a test script that can easily be run in
        /// our graphical interface to test if the program is working.
        /// This method i so far only handy for testing puzoses, but
        /// might in the future be changed to a SaveSettingsScriptToFile()
        /// method
        /// </summary>
        /// <returns></returns>
        private bool GenerateTestScript(string filename)
        {
            // The script is fixed: gain goes from 0 to 50 in steps of 10, with a 1000 ms sleep
            // between steps, and is written to filename.
            Script TestScript = new Script();

            //Add some rows...
            TestScript.CommandList.Add(new Command("GainRaw", "0"));
            TestScript.CommandList.Add(new Command("#Sleep", "1000"));	//Sleep 1000 ms
            TestScript.CommandList.Add(new Command("GainRaw", "10"));
            TestScript.CommandList.Add(new Command("#Sleep", "1000"));	//Sleep 1000 ms
            TestScript.CommandList.Add(new Command("GainRaw", "20"));
            TestScript.CommandList.Add(new Command("#Sleep", "1000"));	//Sleep 1000 ms
            TestScript.CommandList.Add(new Command("GainRaw", "30"));
            TestScript.CommandList.Add(new Command("#Sleep", "1000"));	//Sleep 1000 ms
            TestScript.CommandList.Add(new Command("GainRaw", "40"));
            TestScript.CommandList.Add(new Command("#Sleep", "1000"));	//Sleep 1000 ms
            TestScript.CommandList.Add(new Command("GainRaw", "50"));
            Script.SaveScript(filename, TestScript);

            return true;
        }

        /// <summary>
        /// This method gets the feedback string for running scripts.
        /// A script validation failure can be reported by using this
        /// method instead of GetLastError(). This functions returns
        /// a string with details about why a script might fail to run.
        ///
        /// The function should only be used when the script engine
        /// returns a runtime condition of ValidationError.
        /// You can use the VeldaRio.CCamera.ValidateScript()
        /// method explicitly to check the same thing.
        /// </summary>
        /// <returns>string with validation error messages</returns>
        public String GetScriptErrorString()
        {
            return m_ScriptErrorString;
        }

        /// <summary>
        /// Method to validate a script.
        /// This method returns true if the script can be executed on this
        /// camera, else false and in the last case error info can be collected
        /// with the GetScriptErrorString() method.
        /// </summary>
        /// <param name="script"></param>
        /// <returns></returns>
        public bool ValidateScript(Script script)
        {
            bool bOK = true;
            bool bWarning = false;
            String error = "Script Validation Error:";
            // The index starts at -1 and is incremented first thing in each pass, so error
            // messages report zero-based command positions.
            int index = -1;

            CNode node = null;
            foreach (Command command in script.CommandList)
            {
                index++;

                // Pseudo-commands are matched without regard to case and never looked up as camera
                // nodes.
                if (command.FeatureName.ToUpper().Equals("#SLEEP"))
                {
                    //Check if specified Sleep time is correct
                    try
                    {
                        Int32 intValue = Int32.Parse(command.FeatureValue);
                    }
                    catch (Exception)
                    {
                        error = error + "\nError: #Sleep value '" + command.FeatureValue + "' at index=" + index.ToString() + " is an incorrect integer value!";
                        bOK = false;
                    }
                    continue;
                }
                else if (command.FeatureName.ToUpper().Equals("#STARTIMAGEACQUISITION"))
                {
                    //Check if specified #StartImageAquisition command is correctly formated
                    try
                    {
                        String[] Values = command.FeatureValue.Split(new Char[] { ',' });
                        // A value that does not split into exactly two parts is not checked at all
                        // and passes validation.
                        if (Values.Length == 2)
                        {
                            // Bool value
                            Boolean uploadImage = Boolean.Parse(Values[0]);

                            //int value
                            UInt32 timeoutValue = UInt32.Parse(Values[1]);
                        }
                    }
                    catch (Exception)
                    {
                        error = error + "\nError: #StartImageAquisition value '" + command.FeatureValue + "' at index=" + index.ToString() + " is an incorrect value!";
                        bOK = false;
                    }
                    continue;
                }
                else if (command.FeatureName.ToUpper().Equals("#STOPIMAGEACQUISITION"))
                {
                    continue;
                }

                //Get the feature from camera and see if it is present and valid...
                node = GetNode(command.FeatureName);
                if (node != null)
                {
                    Elvimex_FactoryWrapper.EConfNodeType nodeType = node.NodeType;
                    Boolean found;
                    Int64 found_value;
                    double dvalue;
                    switch (nodeType)
                    {
                        case Elvimex_FactoryWrapper.EConfNodeType.IInteger:
                            try
                            {
                                Int64 intValue = Int64.Parse(command.FeatureValue);
                                // Out-of-range integers only raise a warning. bOK stays true, so
                                // the script can still run, and the message is kept in
                                // m_ScriptErrorString.
                                if ((intValue < Convert.ToInt64(node.Min)) || (intValue > Convert.ToInt64(node.Max)))
                                {
                                    error = error + "\nWarning: Feature '" + command.FeatureName + "' with value '" + command.FeatureValue + "' at index=" + index.ToString() + " is outside the legal range of the feature [" + node.Min.ToString() + "-" + node.Max.ToString() + "]!";
                                    bWarning = true;
                                }
                            }
                            catch (Exception)
                            {
                                error = String.Concat(new String[] { error, "\nError: Feature '", command.FeatureName, "' with value '", command.FeatureValue, "' at index=", index.ToString(), " is not recognized as an integer value!" });
                                bOK = false;
                            }

                            // Validation writes selector values to the camera. Later commands are
                            // then checked against the node state that the selector selects, in
                            // script order.
                            if (node.IsSelector)
                            {
                                node.Value = command.FeatureValue;
                            }
                            break;
                        case Elvimex_FactoryWrapper.EConfNodeType.IEnumeration:
                        case Elvimex_FactoryWrapper.EConfNodeType.ISelector:
                            //Is this a valid value?
                            found = false;
                            // An enumeration value may be given by its Name, its DisplayName, or
                            // its numeric value. Example: "Off", its display text, or "0" if that
                            // entry's value is 0.
                            foreach (CNode.IEnumValue enumval in node.EnumValues)
                            {
                                if (enumval.Name.Equals(command.FeatureValue))
                                {
                                    found = true;
                                    break;
                                }
                                else if (enumval.DisplayName.Equals(command.FeatureValue))
                                {
                                    found = true;
                                    break;
                                }
                            }

                            if (!found)
                            {
                                //Check if the value is a integer
                                try
                                {
                                    found_value = long.Parse(command.FeatureValue);
                                    foreach (CNode.IEnumValue enumval in node.EnumValues)
                                    {
                                        if (enumval.Value == found_value)
                                        {
                                            found = true;
                                            break;
                                        }
                                    }
                                }
                                catch (Exception)
                                {
                                    bOK = false;
                                }

                            }
                            if (!found)
                            {
                                bOK = false;
                                error = error + "\nError: Feature '" + command.FeatureName + "' with value '" + command.FeatureValue + "' at index=" + index.ToString() + " is not recognized as a legal enumeration value!";
                            }

                            if (node.IsSelector)
                            {
                                node.Value = command.FeatureValue;
                            }
                            break;
                        case Elvimex_FactoryWrapper.EConfNodeType.IFloat:
                            try
                            {
                                dvalue = double.Parse(command.FeatureValue);
                                if ((dvalue < Convert.ToDouble(node.Min)) || (dvalue > Convert.ToDouble(node.Max)))
                                {
                                    error = error + "\nWarning: Feature '" + command.FeatureName + "' with value '" + command.FeatureValue + "' at index=" + index.ToString() + " is outside the legal range of the feature [" + Convert.ToDouble(node.Min).ToString("G17") + "-" + Convert.ToDouble(node.Max).ToString("G17") + "]!";
                                    bWarning = true;
                                }
                            }
                            catch (Exception)
                            {
                                error = String.Concat(new String[] { error, "\nError: Feature '", command.FeatureName, "' with value '", command.FeatureValue, "' at index=", index.ToString(), " is not recognized as an double value!" });
                                bOK = false;
                            }
                            break;
                        case Elvimex_FactoryWrapper.EConfNodeType.IBoolean:
                            //Is this boolean or not?
                            if (!(((command.FeatureValue.Equals("1")) || (command.FeatureValue.Equals("0"))) || ((command.FeatureValue.ToUpper().Equals("TRUE")) || (command.FeatureValue.ToUpper().Equals("FALSE")))))
                            {
                                error = String.Concat(new String[] { error, "\nError: Feature '", command.FeatureName, "' with value '", command.FeatureValue, "' at index=", index.ToString(), " is not recognized as a boolean value '0', '1', 'TRUE' or 'FALSE'!" });
                                bOK = false;
                            }
                            else if (command.FeatureValue.ToUpper().Equals("TRUE"))
                            {
                                command.FeatureValue = "1";	//Making it simpler when writing to this feature.
                            }
                            else if (command.FeatureValue.ToUpper().Equals("FALSE"))
                            {
                                command.FeatureValue = "0";	//Making it simpler when writing to this feature.
                            }
                            break;
                        // Command and string-register nodes are accepted without checking their
                        // value.
                        case Elvimex_FactoryWrapper.EConfNodeType.ICommand:
                        case Elvimex_FactoryWrapper.EConfNodeType.IStringReg:
                            break;
                    }
                }
                else
                {
                    error = error + "\nError: Feature '" + command.FeatureName + "' at index=" + index.ToString() + " is not found in this camera!";
                    bOK = false;
                }
            }
            // The error text is kept when there are warnings even though the method returns true.
            // That way GetScriptErrorString can report range warnings after a successful
            // validation.
            if ((bOK == false) || (bWarning == true))
            {
                m_ScriptErrorString = error;
            }
            else
            {
                m_ScriptErrorString = "";
            }
            return bOK;
        }

        /// <summary>
        /// This method gets the progress of the script engine on running the script.
        /// If the progress is 100% then the script has been fully executed and has
        /// completed. As the script engine now runs in a separate thread is is not
        /// always as straight forward to tell when the scripting has completed.
        /// </summary>
        /// <returns>progress in percent</returns>
        public int GetScriptProgress()
        {
            // Returns -1 when no script thread exists or it has finished, so 100 is only seen
            // while the thread is still alive.
            if (m_ScriptThread != null)
            {
                if (m_ScriptThread.IsAlive)
                {
                    return m_ScriptWork.Progress;
                }
            }
            return -1;
        }

        /// <summary>
        /// This methods allows you to get information about what command that
        /// is currently being executed in the running script.
        ///
        /// A script command can for instance be a GainRaw = 10 or a #Sleep = 1500
        ///
        /// This function can be quite helpful when trying to debug the
        /// script execution.
        /// </summary>
        /// <returns>last command currently being executed or null</returns>
        public Command GetScriptLastCommand()
        {
            Command lastCommand = null;

            if (m_ScriptThread != null)
            {
                if (m_ScriptThread.IsAlive)
                {
                    // The lock keeps this read in step with the worker's updates of LastCommand.
                    lock (m_ScriptWork.LastCommandLockObject)
                    {
                        if (m_ScriptWork.LastCommand != null)
                        {
                            lastCommand = m_ScriptWork.LastCommand;
                        }
                    }
                }
            }
            return lastCommand;
        }

        /// <summary>
        /// Method to run a script.
        /// The method loads the script file from an open and existing file
        /// and sets up a custom thread to deal with script execution.
        /// This allows the option to pause, stop, and gets various status
        /// information about the running script.
        /// The script format is .XML based.
        /// </summary>
        /// <param name="filename">filename of script to run</param>
        /// <returns>
        /// RunScriptResult.Success or description why script could not be run
        /// </returns>
        public RunScriptResult RunScript(String filename)
        {
            // The error string is cleared first, so a successful run leaves it empty unless
            // validation produced warnings.
            m_ScriptErrorString = "";

            if (!this.IsOpen)
            {
                m_ScriptErrorString = "Script Error: Camera connection is not Open. Please open connection before running any scripts!";
                return RunScriptResult.CameraNotOpen;
            }
            if (this.IsReadOnly)
            {
                m_ScriptErrorString = "Script Error: Camera is connected in Read Only mode!\nPlease connect to the camera in Control mode instead before running any scripts!";
                return RunScriptResult.CameraReadOnly;
            }

            // Only one script may run at a time. A finished thread is simply replaced.
            if ((m_ScriptThread != null) && (m_ScriptThread.IsAlive))
            {
                m_ScriptErrorString = "Script Error: Another script is already running! Please wait for it to finish before running the next script!";
                return RunScriptResult.ScriptAlreadyRunning;
            }

            try
            {
                Script myScript = Script.LoadScript(filename);
                if (myScript == null)
                {
                    m_ScriptErrorString = "Script Error: Unable to load the script file '" + filename + "'. This might be cause by a wrong XML syntax in the script file! Please select another script file.";
                    return RunScriptResult.UnableToLoadScript;
                }

                // Validation comes before the worker is created, so an invalid script never
                // touches m_ScriptWork. It can still write selector values while it checks.
                if (ValidateScript(myScript))
                {
                    m_ScriptWork = new ScriptWork();
                    m_ScriptWork.EnableThread = true;
                    m_ScriptWork.camera = this;
                    m_ScriptWork.script = myScript;
                    ThreadStart jobThread = new ThreadStart(m_ScriptWork.ScriptThread);
                    m_ScriptThread = new Thread(jobThread);

                    if (m_ScriptThread != null)
                    {
                        //Start script
                        m_ScriptThread.Start();
                    }
                    else
                    {
                        m_ScriptErrorString = "Script Error: Unable to create the script processing thread.";
                        return RunScriptResult.ScriptCreateError;
                    }
                }
                else
                {
                    return RunScriptResult.ValidationError;
                }
            }
            catch (Exception)
            {
                m_ScriptErrorString = "Script Error: Unable to load the script file '" + filename + "'. This might be cause by a wrong XML syntax in the script file! Please select another script file.";
                return RunScriptResult.UnableToLoadScript;
            }

            //Great success!
            return RunScriptResult.Success;
        }

        /// <summary>
        /// This is an overload of the RunScript(string filename) that makes
        /// it possible to run a CCamera.Script object over the camera.
        /// The function performs the same operations as RunScript() and
        /// loads the script object, validate it for the camera and runs it.
        /// Return values are self explanetory.
        /// </summary>
        /// <param name="script"></param>
        /// <returns>
        /// RunScriptResult.Success or description why script could not be run
        /// </returns>
        public RunScriptResult RunScript(Script script)
        {
            m_ScriptErrorString = "";

            if (!this.IsOpen)
            {
                m_ScriptErrorString = "Script Error: Camera connection is not Open. Please open connection before running any scripts!";
                return RunScriptResult.CameraNotOpen;
            }
            if (this.IsReadOnly)
            {
                m_ScriptErrorString = "Script Error: Camera is connected in Read Only mode!\nPlease connect to the camera in Control mode instead before running any scripts!";
                return RunScriptResult.CameraReadOnly;
            }

            if ((m_ScriptThread != null) && (m_ScriptThread.IsAlive))
            {
                m_ScriptErrorString = "Script Error: Another script is already running! Please wait for it to finish before running the next script!";
                return RunScriptResult.ScriptAlreadyRunning;
            }

            if (ValidateScript(script))
            {
                m_ScriptWork = new ScriptWork();
                m_ScriptWork.EnableThread = true;
                m_ScriptWork.camera = this;
                m_ScriptWork.script = script;
                ThreadStart jobThread = new ThreadStart(m_ScriptWork.ScriptThread);
                m_ScriptThread = new Thread(jobThread);

                if (m_ScriptThread != null)
                {
                    //Start script
                    m_ScriptThread.Start();
                }
                else
                {
                    m_ScriptErrorString = "Script Error: Unable to create the script processing thread.";
                    return RunScriptResult.ScriptCreateError;
                }
            }
            else
            {
                return RunScriptResult.ValidationError;
            }

            //Great success!
            return RunScriptResult.Success;
        }

        /// <summary>
        /// This is a prototype function that allows you to save all the camera
        /// settings to a script file.
        /// (Function is still in alpha phase)
        ///
        /// The script created can be run to restore the stored settings at
        /// a later stage for instance. The function is so far tested on
        /// the ElvimexCam_LineScan program with promising results.
        /// </summary>
        /// <returns></returns>
        public Script CreateSettingsScript()
        {
            // Walks the feature tree from "Root" and records writable values. Selectors are
            // expanded for each selectable value.
            List<CNode> rootNodeList = GetSubFeatures("Root");

            //Find out if the camera uses the IsStreamable flag...
            bool useStreamableFlag = IsStreamableFlagUsed(rootNodeList);

            Script SettingsScript = new Script();
            int level = 0;
            AddNodeListToScript(rootNodeList, SettingsScript, ref level, useStreamableFlag);

            return SettingsScript;
        }

        /// <summary>
        /// level is incremented on entry and decremented on exit to track nesting depth. It has no
        /// other effect here.
        /// </summary>
        private void AddNodeListToScript(List<CNode> rootNodeList, Script SettingsScript, ref int level, bool useStreamableFlag)
        {
            level = level + 1;

            foreach (CNode node in rootNodeList)
            {
                if ((node.IsImplemented) && (node.IsAvailable))
                {
                    if (node.NodeType == Elvimex_FactoryWrapper.EConfNodeType.ICategory)
                    {
                        List<CNode> subNodeList = GetSubFeatures(node.Name);
                        AddNodeListToScript(subNodeList, SettingsScript, ref level, useStreamableFlag);
                    }
                    else if (node.IsSelector == true) //Implicitly also tests true for IEnumeration features, et.c.
                    {
                        // The current selector value is saved first, because the loops below
                        // change the camera's selector to reach every dependent node.
                        object value = node.Value;

                        switch (node.NodeType)
                        {
                            case Elvimex_FactoryWrapper.EConfNodeType.IInteger:
                                //For each value in this Integer (or MMWIntegerReg) we have to explore other cases...
                                for (Int64 i = Convert.ToInt64(node.Min); i <= Convert.ToInt64(node.Max); i = i + Convert.ToInt64(node.Inc))
                                {
                                    node.Value = i;
                                    if (useStreamableFlag == true)
                                    {
                                        if (((node.IsStreamable == true) && (node.IsWritable == true)) && (node.IsReadable == true))
                                        {
                                            SettingsScript.CommandList.Add(new Command(node.Name, i.ToString()));
                                        }
                                    }
                                    else
                                    {
                                        if ((node.IsWritable == true) && (node.IsReadable == true))
                                        {
                                            SettingsScript.CommandList.Add(new Command(node.Name, i.ToString()));
                                        }
                                    }
                                    AddNodeListToScript(node.SelectedNodes, SettingsScript, ref level, useStreamableFlag);
                                }
                                break;
                            case Elvimex_FactoryWrapper.EConfNodeType.IEnumeration:
                                //For each value in the Enumeration we have to explore other cases
                                foreach (CNode.IEnumValue val in node.EnumValues)
                                {
                                    if (val.IsAvailable)
                                    {
                                        node.Value = val.Name;
                                        if (useStreamableFlag == true)
                                        {
                                            if (((node.IsStreamable == true) && (node.IsWritable == true)) && (node.IsReadable == true))
                                            {
                                                SettingsScript.CommandList.Add(new Command(node.Name, val.Name));
                                            }
                                        }
                                        else
                                        {
                                            if ((node.IsWritable == true) && (node.IsReadable == true))
                                            {
                                                SettingsScript.CommandList.Add(new Command(node.Name, val.Name));
                                            }
                                        }
                                        AddNodeListToScript(node.SelectedNodes, SettingsScript, ref level, useStreamableFlag);
                                    }
                                }
                                break;
                        }

                        // The original selector value is written back and recorded last, so
                        // replaying the script ends in the state the camera started in.
                        node.Value = value;
                        if (useStreamableFlag == true)
                        {
                            if (((node.IsStreamable == true) && (node.IsWritable == true)) && (node.IsReadable == true))
                            {
                                SettingsScript.CommandList.Add(new Command(node.Name, value.ToString()));
                            }
                        }
                        else
                        {
                            if ((node.IsWritable == true) && (node.IsReadable == true))
                            {
                                SettingsScript.CommandList.Add(new Command(node.Name, value.ToString()));
                            }
                        }
                    }
                    else if ((node.NodeType == Elvimex_FactoryWrapper.EConfNodeType.IInteger)
                            || (node.NodeType == Elvimex_FactoryWrapper.EConfNodeType.IIntReg)
                            || (node.NodeType == Elvimex_FactoryWrapper.EConfNodeType.IEnumeration)
                            || (node.NodeType == Elvimex_FactoryWrapper.EConfNodeType.IBoolean)
                            || (node.NodeType == Elvimex_FactoryWrapper.EConfNodeType.IStringReg)
                            || (node.NodeType == Elvimex_FactoryWrapper.EConfNodeType.IIntConverter))
                    {
                        if (useStreamableFlag == true)
                        {
                            if (((node.IsStreamable == true) && (node.IsWritable == true)) && (node.IsReadable == true))
                            {
                                SettingsScript.CommandList.Add(new Command(node.Name, node.Value.ToString()));
                            }
                        }
                        else
                        {
                            if ((node.IsWritable == true) && (node.IsReadable == true))
                            {
                                SettingsScript.CommandList.Add(new Command(node.Name, node.Value.ToString()));
                            }
                        }
                    }
                    else if ((node.NodeType == Elvimex_FactoryWrapper.EConfNodeType.IFloat)
                            || (node.NodeType == Elvimex_FactoryWrapper.EConfNodeType.IFloatReg)
                            || (node.NodeType == Elvimex_FactoryWrapper.EConfNodeType.IConverter))
                    {
                        if (useStreamableFlag == true)
                        {
                            if (((node.IsStreamable == true) && (node.IsWritable == true)) && (node.IsReadable == true))
                            {
                                // "G17" writes enough digits that the double reads back as exactly
                                // the same value.
                                SettingsScript.CommandList.Add(new Command(node.Name, Convert.ToDouble(node.Value).ToString("G17")));
                            }
                        }
                        else
                        {
                            if ((node.IsWritable == true) && (node.IsReadable == true))
                            {
                                SettingsScript.CommandList.Add(new Command(node.Name, Convert.ToDouble(node.Value).ToString("G17")));
                            }
                        }
                    }
                }
            }

            level = level - 1;
        }

        /// <summary>
        /// Returns true as soon as any implemented and available node, at any depth under the
        /// categories, reports IsStreamable.
        /// </summary>
        private bool IsStreamableFlagUsed(List<CNode> rootNodeList)
        {
            bool streamableFlag = false;

            foreach (CNode node in rootNodeList)
            {
                if ((node.IsImplemented == true) && (node.IsAvailable))
                {
                    if (node.NodeType == Elvimex_FactoryWrapper.EConfNodeType.ICategory)
                    {
                        List<CNode> subNodeList = GetSubFeatures(node.Name);
                        streamableFlag = IsStreamableFlagUsed(subNodeList);
                        if (streamableFlag == true)
                        {
                            return true;
                        }
                    }
                    else if (node.IsStreamable == true)
                    {
                        streamableFlag = true;
                        return true;
                    }
                }
            }

            return streamableFlag;
        }

        #endregion

        #region Memory access
        /// <summary>
        /// This method allows a user to write a 32 bit integer value
        /// to a absolute memory location of the attached Camera.
        /// </summary>
        /// <param name="address">uint64 absolute address for memory access</param>
        /// <param name="value">32 bit unsigned integer value</param>
        /// <returns>EFactoryError enumeration value</returns>
        public Elvimex_FactoryWrapper.EFactoryError WriteRegister(Int64 address, UInt32 value)
        {
            Elvimex_FactoryWrapper.EFactoryError Result = Elvimex_FactoryWrapper.EFactoryError.Success;

            UInt32 Value = value;
            if (m_IsBigEndian)
            {
                // The swap happens before pinning so that the bytes the SDK copies already have
                // the camera's byte order. Example: 0x11223344 is sent as bytes 11 22 33 44
                // instead of 44 33 22 11.
                Value = (UInt32)System.Net.IPAddress.HostToNetworkOrder((Int32)value);
            }

            // Pinning boxes a copy of Value, and the SDK reads from that copy. The handle has to
            // be freed after the call on every path, or the pinned object leaks.
            GCHandle ptrUnmanagedData = GCHandle.Alloc(Value, System.Runtime.InteropServices.GCHandleType.Pinned);
            IntPtr ptrData = ptrUnmanagedData.AddrOfPinnedObject();
            // Length is passed by ref, so the SDK can report how many bytes it actually handled.
            // That count is not checked here.
            UInt32 Length = 4; //always 4 byte

            Result = Elvimex_FactoryWrapper.J_Camera_WriteData(this.CameraHandle, address, ptrData, ref Length);

            ptrUnmanagedData.Free();

            return Result;
        }

        /// <summary>
        /// This method allows a user to write a 64 bit integer value
        /// to a absolute memory location of the attached Camera.
        /// </summary>
        /// <param name="address">uint64 absolute address for memory access</param>
        /// <param name="value">64 bit integer value</param>
        /// <returns>EFactoryError enumeration value</returns>
        public Elvimex_FactoryWrapper.EFactoryError WriteRegister(Int64 address, UInt64 value)
        {
            Elvimex_FactoryWrapper.EFactoryError Result = Elvimex_FactoryWrapper.EFactoryError.Success;

            UInt64 Value = value;
            if (m_IsBigEndian)
            {
                Value = (UInt64)System.Net.IPAddress.HostToNetworkOrder((Int64)value);
            }

            GCHandle ptrUnmanagedData = GCHandle.Alloc(Value, System.Runtime.InteropServices.GCHandleType.Pinned);
            IntPtr ptrData = ptrUnmanagedData.AddrOfPinnedObject();
            UInt32 Length = 8; //always 8 byte
            Result = Elvimex_FactoryWrapper.J_Camera_WriteData(this.CameraHandle, address, ptrData, ref Length);

            //Free allocated memory
            ptrUnmanagedData.Free();

            return Result;
        }

        /// <summary>
        /// This method allows a user to write a 32 bit integer value
        /// to a absolute memory location of the attached Camera and lets
        /// the user specify endianness.
        /// </summary>
        /// <param name="address">uint64 absolute address for memory access</param>
        /// <param name="value">32 bit unsigned integer value</param>
        /// <returns>EFactoryError enumeration value</returns>
        public Elvimex_FactoryWrapper.EFactoryError WriteRegister(Int64 address, UInt32 value, bool bIsBigEndian)
        {
            // Unlike the overload without a flag, this one ignores m_IsBigEndian and uses only the
            // caller's flag.
            UInt32 Value = 0;
            if (bIsBigEndian)
            {
                Value = (UInt32)System.Net.IPAddress.HostToNetworkOrder((Int32)value);
            }
            else
            {
                Value = value;
            }

            GCHandle ptrUnmanagedData = GCHandle.Alloc(Value, System.Runtime.InteropServices.GCHandleType.Pinned);
            IntPtr ptrData = ptrUnmanagedData.AddrOfPinnedObject();
            UInt32 Length = 4; //always 4 byte

            Elvimex_FactoryWrapper.EFactoryError Result = Elvimex_FactoryWrapper.J_Camera_WriteData(this.CameraHandle, address, ptrData, ref Length);

            ptrUnmanagedData.Free();

            return Result;
        }

        /// <summary>
        /// This method allows a user to read a 32 bit integer value
        /// to a absolute memory location of the attached Camera.
        /// </summary>
        /// <param name="address">uint64 absolute address for memory access</param>
        /// <param name="value">32 bit unsigned integer value</param>
        /// <returns>EFactoryError enumeration value</returns>
        public Elvimex_FactoryWrapper.EFactoryError ReadRegister(Int64 address, ref UInt32 value)
        {
            Elvimex_FactoryWrapper.EFactoryError Result = Elvimex_FactoryWrapper.EFactoryError.Success;

            //Register size is always 4 byte
            byte[] dataBytes = new byte[4];

            //Get the address
            GCHandle ptrUnmanagedData = GCHandle.Alloc(dataBytes, GCHandleType.Pinned);
            IntPtr ptrData = ptrUnmanagedData.AddrOfPinnedObject();
            UInt32 Length = 4; //always 4 byte

            Result = Elvimex_FactoryWrapper.J_Camera_ReadData(CameraHandle, address, ptrData, ref Length);
            if (Result == Elvimex_FactoryWrapper.EFactoryError.Success)
            {
                if (m_IsBigEndian)
                {
                    // Converting with HostToNetworkOrder also reverses network order to host order
                    // on a little-endian host, because the swap is its own inverse.
                    value = (UInt32)System.Net.IPAddress.HostToNetworkOrder(System.Runtime.InteropServices.Marshal.ReadInt32(ptrData));
                }
                else
                {
                    value = (UInt32)System.Runtime.InteropServices.Marshal.ReadInt32(ptrData);
                }
            }
            ptrUnmanagedData.Free();

            return Result;
        }

        /// <summary>
        /// This method allows a user to read a 32 bit integer value
        /// to a absolute memory location of the attached Camera.
        /// </summary>
        /// <param name="address">uint64 absolute address for memory access</param>
        /// <param name="value">32 bit unsigned integer value</param>
        /// <returns>EFactoryError enumeration value</returns>
        public Elvimex_FactoryWrapper.EFactoryError ReadRegister(Int64 address, ref UInt32 value, bool bIsBigEndian)
        {
            //Register size is always 4 byte
            byte[] dataBytes = new byte[4];

            //Get the address
            GCHandle ptrUnmanagedData = GCHandle.Alloc(dataBytes, GCHandleType.Pinned);
            IntPtr ptrData = ptrUnmanagedData.AddrOfPinnedObject();
            UInt32 Length = 4; //always 4 byte

            Elvimex_FactoryWrapper.EFactoryError Result = Elvimex_FactoryWrapper.J_Camera_ReadData(CameraHandle, address, ptrData, ref Length);
            if (Result == Elvimex_FactoryWrapper.EFactoryError.Success)
            {
                if (bIsBigEndian)
                {
                    value = (UInt32)System.Net.IPAddress.HostToNetworkOrder(System.Runtime.InteropServices.Marshal.ReadInt32(ptrData));
                }
                else
                {
                    value = (UInt32)System.Runtime.InteropServices.Marshal.ReadInt32(ptrData);
                }
            }
            ptrUnmanagedData.Free();

            return Result;
        }

        public Elvimex_FactoryWrapper.EFactoryError ReadRegister(Int64 address, ref UInt64 value, bool bIsBigEndian)
        {
            //Register size is always 8 byte
            byte[] dataBytes = new byte[8];

            //Get the address
            GCHandle ptrUnmanagedData = GCHandle.Alloc(dataBytes, GCHandleType.Pinned);
            IntPtr ptrData = ptrUnmanagedData.AddrOfPinnedObject();
            UInt32 Length = 8; //always 8 byte

            Elvimex_FactoryWrapper.EFactoryError Result = Elvimex_FactoryWrapper.J_Camera_ReadData(CameraHandle, address, ptrData, ref Length);
            if (Result == Elvimex_FactoryWrapper.EFactoryError.Success)
            {
                if (bIsBigEndian)
                {
                    // Reverses all 8 bytes as a single 64-bit value. Example: bytes 00..07 read as
                    // 0x0001020304050607 on a big-endian device.
                    value = (UInt64)System.Net.IPAddress.HostToNetworkOrder(System.Runtime.InteropServices.Marshal.ReadInt64(ptrData));
                }
                else
                {
                    value = (UInt64)System.Runtime.InteropServices.Marshal.ReadInt64(ptrData);
                }
            }
            ptrUnmanagedData.Free();

            return Result;
        }

        public Elvimex_FactoryWrapper.EFactoryError WriteRegister(Int64 address, UInt64 value, bool bIsBigEndian)
        {
            UInt64 Value = 0;
            if (bIsBigEndian)
            {
                Value = (UInt64)System.Net.IPAddress.HostToNetworkOrder((Int64)value);
            }
            else
            {
                Value = value;
            }

            GCHandle ptrUnmanagedData = GCHandle.Alloc(Value, System.Runtime.InteropServices.GCHandleType.Pinned);
            IntPtr ptrData = ptrUnmanagedData.AddrOfPinnedObject();
            UInt32 Length = 8; //always 8 byte
            Elvimex_FactoryWrapper.EFactoryError Result = Elvimex_FactoryWrapper.J_Camera_WriteData(this.CameraHandle, address, ptrData, ref Length);

            //Free allocated memory
            ptrUnmanagedData.Free();
            
            return Result;
        }

        public object GetNodeValue(string nodeName)
        {
            IntPtr nodeHandle;
            Elvimex_FactoryWrapper.EFactoryError Result = Elvimex_FactoryWrapper.EFactoryError.Success;

            // A null result means the name could not be resolved, not that the node's value is
            // null.
            Result = Elvimex_FactoryWrapper.J_Camera_GetNodeByName(CameraHandle, nodeName, out nodeHandle);
            if (Result == Elvimex_FactoryWrapper.EFactoryError.Success)
            {
                CNode node = new CNode(nodeHandle);
                return node.Value;
            }
            else return null;
        }

        public CNode GetNode(string nodeName)
        {
            IntPtr nodeHandle;
            Elvimex_FactoryWrapper.EFactoryError Result = Elvimex_FactoryWrapper.EFactoryError.Success;

            Result = Elvimex_FactoryWrapper.J_Camera_GetNodeByName(CameraHandle, nodeName, out nodeHandle);
            if (Result == Elvimex_FactoryWrapper.EFactoryError.Success)
            {
                return new CNode(nodeHandle);
            }
            else return null;
        }

        public List<CNode> GetSubFeatures(String ParentFeatureName)
        {
            UInt32 numSubFeatures = 0;
            // The result of the count query is not checked. If it fails, numSubFeatures stays 0
            // and the list comes back empty.
            Elvimex_FactoryWrapper.EFactoryError Result = Elvimex_FactoryWrapper.J_Camera_GetNumOfSubFeatures(CameraHandle, ParentFeatureName, ref numSubFeatures);

            //Get the subfeatures...
            List<CNode> nodeList = new List<CNode>();

            for (UInt32 i = 0; i < numSubFeatures; i++)
            {
                IntPtr featHandle;
                // Each handle is wrapped without checking the result of the index lookup.
                Result = Elvimex_FactoryWrapper.J_Camera_GetSubFeatureByIndex(CameraHandle, ParentFeatureName, i, out featHandle);
                nodeList.Add(new CNode(featHandle));
            }
            return nodeList;
        }
        #endregion
    }
}
