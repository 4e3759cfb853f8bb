/*
 * Wraps one local device handle together with acquisition and transport settings that are kept in
 * fields, stored in an XML file and copied onto an attached remote camera. The constructor fills
 * the fields with defaults and works out the byte order from the device's DeviceType node.
 * LoadSettings then replaces the defaults from "LocalCam_<name>.xml" in the ELVIMEX_SDK_DATA
 * directory, and SaveSettings or the finalizer write them back through the shared
 * localDeviceSetings object. Setters of the shared settings pass each new value on to RemoteCamera
 * when one is attached, and Close closes every listed camera and clears the handle.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using static VeldaRio.Elvimex_FactoryWrapper;
using UIEditors;
using VeldaRio;

namespace VeldaRio
{
    /// <summary>
    /// Summary description for CLocalDevice.
    /// </summary>
    /// Used for controlling a Local Camera.
    public class CLocalDevice : IDisposable,ITaggedObject
    {
        /// <summary>
        /// Camera that receives the shared settings; it stays null until RemoteCamera is assigned.
        /// </summary>
        private CCamera m_Camera;
        /// <summary>
        /// One settings object reused as the transfer buffer for every load and save; its fields
        /// are copied to and from the m_ fields below.
        /// </summary>
        private CLocalDeviceSettings localDeviceSetings = new CLocalDeviceSettings();
        private bool m_EnableMulticasting;
        private UInt32 m_MulticastAddress;
        /// <summary>
        /// Buffers per camera; the default is 5, and the property setter rejects 0.
        /// </summary>
        private UInt32 m_AcquisitionBufferCount;
        private bool m_EnablePacketResend;
        private bool m_PassCorruptFrames;
        private UInt32 m_ReadWriteAckTimeout;
        private UInt32 m_ReadWriteRetryTimeout;
        private UInt32 m_GevControlTimeout;
        private UInt32 m_GevControlRetryCount;
        private UInt32 m_ManifestEntrySelector;
        /// <summary>
        /// -1 while the byte order is unknown; 1 or 0 once the constructor has recognised the
        /// device type.
        /// </summary>
        private Int32 m_DeviceEndianess;
        private UInt32 m_NumberOfResendsRequested;
        private bool m_EnableWireSharkMode;

        /// <summary>
        /// Set by the first Dispose call, so Close runs at most once through Dispose.
        /// </summary>
        private bool disposed = false;

        /// <summary>
        /// Member object for implementation of the ITaggedObject interface
        /// </summary>
        private object m_Tag = new object();
        /// <summary>
        /// List of cameras connected to the local device
        /// </summary>
        public List<VeldaRio.CCamera> CameraList = new List<VeldaRio.CCamera>();
        /// <summary>
        /// Local device object name
        /// </summary>
        private string m_Name = "";
        /// <summary>
        /// Handle to device 
        /// </summary>
        private IntPtr m_hDev = IntPtr.Zero;
        /// <summary>
        /// The handle is stored before the DeviceType node is read, because the lookup uses m_hDev.
        /// The defaults set here stay in force until LoadSettings is called.
        /// </summary>
        public CLocalDevice(string name, IntPtr hDev)
        {
            m_Name = name;
            m_hDev = hDev;
            m_EnableMulticasting = false;
            m_MulticastAddress = 0u;
            m_AcquisitionBufferCount = 5u;
            m_EnablePacketResend = true;
            m_PassCorruptFrames = true;
            m_ReadWriteAckTimeout = 200u;
            m_ReadWriteRetryTimeout = 2u;
            m_GevControlTimeout = 1000u;
            m_GevControlRetryCount = 0u;
            m_ManifestEntrySelector = 1u;
            m_DeviceEndianess = -1;
            // Matches the DefaultValue on NumberOfResendsRequested.
            m_NumberOfResendsRequested = UInt32.MaxValue;
            this.m_EnableWireSharkMode = false;
            // Any failure while reading the node is swallowed, which leaves the byte order at -1.
            try
            {
                CNode t_CNode = CNodeHandler.GetNode(this.m_hDev, "DeviceType");
                if (t_CNode != null)
                {
                    string sType = t_CNode.Value.ToString();
                    // Upper-casing makes every comparison below case-insensitive, e.g.
                    // "GigEVision" becomes "GIGEVISION" and matches the "GIGE" test.
                    sType = sType.ToUpperInvariant();
                    // GigE and USB types are matched by substring, while the Camera Link and
                    // CoaXPress types match only on the exact text.
                    if (sType.Contains("GIGE") || sType.Contains("GEV"))
                    {
                        this.m_DeviceEndianess = 1;
                    }
                    else
                    {
                        if (sType == "CAMERALINK" || sType == "CL")
                        {
                            this.m_DeviceEndianess = 1;
                        }
                        else
                        {
                            if (sType == "CAMERALINKHS" || sType == "CLHS")
                            {
                                this.m_DeviceEndianess = 1;
                            }
                            else
                            {
                                if (sType == "COAXPRESS" || sType == "CXP")
                                {
                                    this.m_DeviceEndianess = 1;
                                }
                                else
                                {
                                    // Only names containing USB or U3V map to 0; any type not
                                    // matched by a branch leaves the value at -1.
                                    if (sType.Contains("USB") || sType.Contains("U3V"))
                                    {
                                        this.m_DeviceEndianess = 0;
                                    }
                                }
                            }
                        }
                    }
                }
                else
                {
                    // Without a DeviceType node the byte order stays unknown.
                    this.m_DeviceEndianess = -1;
                }
            }
            catch (Exception)
            {
            }
        }
        
        /// <summary>
        /// Writes the current settings to "LocalCam_&lt;Name&gt;.xml" under the ELVIMEX_SDK_DATA
        /// directory when the object is finalized. Unlike SaveSettings, the name is used here
        /// without character replacement. Every exception is swallowed because a finalizer must not
        /// throw.
        /// </summary>
        ~CLocalDevice()
        {
            // The handle is only zeroed; no native call is made with it.
            if (ItemHandle != IntPtr.Zero)
            {
                ItemHandle = IntPtr.Zero;
            }
            try
            {
                localDeviceSetings.m_EnableMulticasting = m_EnableMulticasting;
                localDeviceSetings.m_MulticastAddress = m_MulticastAddress;
                localDeviceSetings.m_AcquisitionBufferCount = m_AcquisitionBufferCount;
                localDeviceSetings.m_EnablePacketResend = m_EnablePacketResend;
                localDeviceSetings.m_PassCorruptFrames = m_PassCorruptFrames;
                localDeviceSetings.m_ReadWriteAckTimeout = m_ReadWriteAckTimeout;
                localDeviceSetings.m_ReadWriteRetryTimeout = m_ReadWriteRetryTimeout;
                localDeviceSetings.m_GevControlTimeout = m_GevControlTimeout;
                localDeviceSetings.m_GevControlRetryCount = m_GevControlRetryCount;
                localDeviceSetings.m_ManifestEntrySelector = m_ManifestEntrySelector;
                localDeviceSetings.m_DeviceEndianess = m_DeviceEndianess;
                localDeviceSetings.m_NumberOfResendsRequested = m_NumberOfResendsRequested;
                localDeviceSetings.m_EnableWireSharkMode = m_EnableWireSharkMode;
                // If ELVIMEX_SDK_DATA is not set, Path.Combine throws on the null directory and
                // the catch below skips the save.
                String sEnv = Environment.GetEnvironmentVariable("ELVIMEX_SDK_DATA");
                String sFile = System.IO.Path.Combine(sEnv, "LocalCam_" + m_Name + ".xml");
                CLocalDeviceSettings.SaveSettings(ref localDeviceSetings, sFile);
            }
            catch
            {
            }
        }
        /// <summary>
        /// Load the local device settings from its settings file.
        /// </summary>
        public void LoadSettings()
        {
            // Every exception is swallowed. Because fields are copied back only after
            // CLocalDeviceSettings.LoadSettings returns, a missing environment variable or a
            // failed load leaves all fields at their previous values.
            try
            {
                System.Text.StringBuilder sFileName = new System.Text.StringBuilder(512);
                sFileName.Append(m_Name);
                // Invalid path characters are deleted, which shortens the name, while the
                // characters listed below are replaced with '_' in place.
                char[] invalidPathChars = System.IO.Path.GetInvalidPathChars();
                foreach (char c in invalidPathChars)
                {
                    int nIndex = sFileName.ToString().IndexOf(c);
                    while (nIndex >= 0)
                    {
                        sFileName.Remove(nIndex, 1);
                        nIndex = sFileName.ToString().IndexOf(c);
                    }
                }
                // Each listed character is replaced until no occurrence remains, e.g. the name
                // "Cam:1,2" becomes "Cam_1_2" and the file "LocalCam_Cam_1_2.xml".
                List<char> replacedChars = new List<char>();
                replacedChars.Add(':');
                replacedChars.Add('>');
                replacedChars.Add('{');
                replacedChars.Add('}');
                replacedChars.Add(',');
                foreach (char c in replacedChars)
                {
                    int nIndex = sFileName.ToString().IndexOf(c);
                    while (nIndex >= 0)
                    {
                        sFileName[nIndex] = '_';
                        nIndex = sFileName.ToString().IndexOf(c);
                    }
                }
                // Path.Combine throws on a null directory, so without ELVIMEX_SDK_DATA nothing is
                // loaded.
                String sEnv = Environment.GetEnvironmentVariable("ELVIMEX_SDK_DATA");
                String sFile = System.IO.Path.Combine(sEnv, "LocalCam_" + sFileName.ToString() + ".xml");
                CLocalDeviceSettings.LoadSettings(ref localDeviceSetings, sFile);
                // Fields are assigned directly instead of through the properties, so a loaded
                // value is not passed to RemoteCamera and the zero check of AcquisitionBufferCount
                // is not applied.
                m_EnableMulticasting = localDeviceSetings.m_EnableMulticasting;
                m_MulticastAddress = localDeviceSetings.m_MulticastAddress;
                m_AcquisitionBufferCount = localDeviceSetings.m_AcquisitionBufferCount;
                m_EnablePacketResend = localDeviceSetings.m_EnablePacketResend;
                m_PassCorruptFrames = localDeviceSetings.m_PassCorruptFrames;
                m_ReadWriteAckTimeout = localDeviceSetings.m_ReadWriteAckTimeout;
                m_ReadWriteRetryTimeout = localDeviceSetings.m_ReadWriteRetryTimeout;
                m_GevControlTimeout = localDeviceSetings.m_GevControlTimeout;
                m_GevControlRetryCount = localDeviceSetings.m_GevControlRetryCount;
                // m_DeviceEndianess is not copied back, so the value detected in the constructor
                // is kept even though SaveSettings writes it to the file.
                m_ManifestEntrySelector = localDeviceSetings.m_ManifestEntrySelector;
                m_NumberOfResendsRequested = localDeviceSetings.m_NumberOfResendsRequested;
                m_EnableWireSharkMode = localDeviceSetings.m_EnableWireSharkMode;
            }
            catch
            {
            }
        }
        /// <summary>
        /// Save the local device settings to its settings file.
        /// </summary>
        public void SaveSettings()
        {
            try
            {
                // The current fields are copied into the shared settings object before the file
                // name is built.
                localDeviceSetings.m_EnableMulticasting = m_EnableMulticasting;
                localDeviceSetings.m_MulticastAddress = m_MulticastAddress;
                localDeviceSetings.m_AcquisitionBufferCount = m_AcquisitionBufferCount;
                localDeviceSetings.m_EnablePacketResend = m_EnablePacketResend;
                localDeviceSetings.m_PassCorruptFrames = m_PassCorruptFrames;
                localDeviceSetings.m_ReadWriteAckTimeout = m_ReadWriteAckTimeout;
                localDeviceSetings.m_ReadWriteRetryTimeout = m_ReadWriteRetryTimeout;
                localDeviceSetings.m_GevControlTimeout = m_GevControlTimeout;
                localDeviceSetings.m_GevControlRetryCount = m_GevControlRetryCount;
                localDeviceSetings.m_ManifestEntrySelector = m_ManifestEntrySelector;
                localDeviceSetings.m_DeviceEndianess = m_DeviceEndianess;
                localDeviceSetings.m_NumberOfResendsRequested = m_NumberOfResendsRequested;
                localDeviceSetings.m_EnableWireSharkMode = m_EnableWireSharkMode;
                // The same name cleaning as in LoadSettings; the two must stay identical or a
                // saved file would not be found on load.
                System.Text.StringBuilder sFileName = new System.Text.StringBuilder(512);
                sFileName.Append(m_Name);
                char[] invalidPathChars = System.IO.Path.GetInvalidPathChars();
                foreach (char c in invalidPathChars)
                {
                    int nIndex = sFileName.ToString().IndexOf(c);
                    while (nIndex >= 0)
                    {
                        sFileName.Remove(nIndex, 1);
                        nIndex = sFileName.ToString().IndexOf(c);
                    }
                }
                List<char> replacedChars = new List<char>();
                replacedChars.Add(':');
                replacedChars.Add('>');
                replacedChars.Add('{');
                replacedChars.Add('}');
                replacedChars.Add(',');
                foreach (char c in replacedChars)
                {
                    int nIndex = sFileName.ToString().IndexOf(c);
                    while (nIndex >= 0)
                    {
                        sFileName[nIndex] = '_';
                        nIndex = sFileName.ToString().IndexOf(c);
                    }
                }
                String sEnv = Environment.GetEnvironmentVariable("ELVIMEX_SDK_DATA");
                String sFile = System.IO.Path.Combine(sEnv, "LocalCam_" + sFileName.ToString() + ".xml");
                // Errors from writing the file are swallowed like every other failure in this
                // method.
                CLocalDeviceSettings.SaveSettings(ref localDeviceSetings, sFile);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Member object for implementation of the ITaggedObject interface
        /// </summary>
        [DisplayName("Tag"), Description("Member object as Tag"), Browsable(false)]
        public object Tag
        {
            set
            {
                m_Tag = value;
            }
            // m_Tag starts as a fresh object, so Tag is not null until null is assigned.
            get
            {
                return m_Tag;
            }
        }
        /// <summary>
        /// Name of the local device
        /// </summary>
        [DisplayName("Name"), Category("Local device Layer"), Description("Name of the local device layer")]
        public string Name
        {
            // Changing the name changes the file that later LoadSettings and SaveSettings calls
            // use.
            set
            {
                m_Name = value;
            }
            get
            {
                return m_Name;
            }
        }
        /// <summary>
        /// Handle to the underlying device.
        /// </summary>
        [DisplayName("ItemHandle"), Category("Local device Layer"), Description("Handle to underlying interface layer")]
        public IntPtr ItemHandle
        {
            get { return m_hDev; }
            set { m_hDev = value; }
        }

        /// <summary>
        /// After Close, GC.SuppressFinalize stops the finalizer, so the automatic save to the
        /// settings file does not happen for a disposed object; call SaveSettings first if the
        /// values must persist.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only called with true here; a second call finds disposed set and does nothing.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (!this.disposed)
            {
                if (disposing)
                {
                    this.Close();
                }
            }
            this.disposed = true;
        }

        /// <summary>
        /// Close the cameras of the local device and release its handle.
        /// </summary>
        /// <returns>EFactoryError</returns>
        public EFactoryError Close()
        {
            // Every listed camera is closed whether or not it reports itself as open, and the list
            // itself is not cleared.
            if (CameraList != null && CameraList.Count > 0)
            {
                foreach (CCamera camera in CameraList)
                {
                    camera.Close();
                }
            }
            // Only the managed handle is cleared; no SDK call is made, and the result is always
            // Success.
            ItemHandle = IntPtr.Zero;
            return EFactoryError.Success;
        }

        /// <summary>Describe the read-write property RemoteCamera.</summary>
        [Description("Set the remote CCamera object and set the settings it has in common with this class."),
        Category("Camera"), DisplayName("Remote Camera")]
        public CCamera RemoteCamera
        {
            get { return m_Camera; }
            // Assigning null only detaches the camera. A new camera immediately gets this
            // device's shared acquisition settings.
            set 
            { 
                m_Camera = value; 
                if (m_Camera == null)
                    return;
                //apply all shared camera settings 
                m_Camera.EnableMulticasting     = m_EnableMulticasting;
                m_Camera.MulticastIPAddress     = m_MulticastAddress;
                m_Camera.AcquisitionBufferCount = m_AcquisitionBufferCount;
                m_Camera.EnablePacketResend     = m_EnablePacketResend;
                m_Camera.PassCorruptFrames      = m_PassCorruptFrames;
                m_Camera.ManifestEntrySelector  = m_ManifestEntrySelector;
                // The timeout, retry and resend-count settings are not sent to the camera; they
                // live only in this object and its settings file.
                m_Camera.EnableWireSharkMode    = EnableWireSharkMode;
            }
        }
        [DefaultValue(false), DisplayName("Enable Multicasting"), Category("Image Acquisition"), Description("Enable or disable multi-casting")]
        public bool EnableMulticasting
        {
            get { return m_EnableMulticasting; }
            // Each shared setter stores the value first and then passes it on, so with no camera
            // attached the value is applied later, when RemoteCamera is assigned.
            set
            {
                m_EnableMulticasting = value;
                if (RemoteCamera != null)
                {
                    RemoteCamera.EnableMulticasting = m_EnableMulticasting;
                }
            }
        }
        [DefaultValue(typeof(UInt32), "0"), DisplayName("MulticastIPAddress"), Category("Image Acquisition"), Description("Multi-cast IP address")]
        public UInt32 MulticastIPAddress
        {
            get { return m_MulticastAddress; }
            set
            {
                m_MulticastAddress = value;
                if (RemoteCamera != null)
                {
                    RemoteCamera.MulticastIPAddress = m_MulticastAddress;
                }
            }
        }
        [DefaultValue(typeof(UInt32), "5"), DisplayName("Buffer Count"), Category("Image Acquisition"), Description("Number of buffers allocated for the Image Acquisition (per camera). The number of buffers should not be set too high since this will require a lot of memory to be allocated.")]
        public UInt32 AcquisitionBufferCount
        {
            get { return m_AcquisitionBufferCount; }
            set
            {
                // A UInt32 cannot be negative, so only 0 is rejected; the exception is thrown
                // before the field or the camera changes.
                if (value <= 0)
                {
                    throw (new ArgumentOutOfRangeException("Acquisition Buffer Count", "Acquisition Buffer Count greater than 0 required"));
                }
                m_AcquisitionBufferCount = value;
                if (RemoteCamera != null)
                {
                    RemoteCamera.AcquisitionBufferCount = m_AcquisitionBufferCount;
                }
            }
        }

        [DefaultValue(true), DisplayName("Enable Packet Resend"), Category("Image Acquisition"), Description("Enable Packet Resend.")]
        public bool EnablePacketResend
        {
            get { return m_EnablePacketResend; }
            set 
            { 
                m_EnablePacketResend = value;
                if (RemoteCamera != null)
                {
                    RemoteCamera.EnablePacketResend = m_EnablePacketResend;
                }
            }
        }

        [DefaultValue(true), DisplayName("Pass Corrupt Frames"), Category("Image Acquisition"), Description("Pass Corrupt Frames.")]
        public bool PassCorruptFrames
        {
            get { return m_PassCorruptFrames; }
            set
            {
                m_PassCorruptFrames = value;
                if (RemoteCamera != null)
                {
                    RemoteCamera.PassCorruptFrames = m_PassCorruptFrames;
                }
            }
        }
        
        [DefaultValue(typeof(UInt32), "200"), DisplayName("Read Write Ack Timeout"), Category("Image Acquisition"), Description("Read Write Ack Timeout")]
        public UInt32 ReadWriteAckTimeout
        {
            get { return m_ReadWriteAckTimeout; }
            // Stored and saved to the settings file only; not passed to RemoteCamera.
            set
            {
                m_ReadWriteAckTimeout = value;
            }
        }
        
        [DefaultValue(typeof(UInt32), "2"), DisplayName("Read Write Retry Timeout"), Category("Image Acquisition"), Description("Read Write Retry Timeout")]
        public UInt32 ReadWriteRetryTimeout
        {
            get { return m_ReadWriteRetryTimeout; }
            set
            {
                m_ReadWriteRetryTimeout = value;
            }
        }
        [DefaultValue(typeof(UInt32), "1000"), DisplayName("Pending Timeout"), Category("Image Acquisition"), Description("Pending Timeout")]
        public UInt32 GevControlTimeout
        {
            get { return m_GevControlTimeout; }
            set
            {
                m_GevControlTimeout = value;
            }
        }
        [DefaultValue(typeof(UInt32), "1000"), DisplayName("Retry Count"), Category("Image Acquisition"), Description("Retry Count")]
        public UInt32 GevControlRetryCount
        {
            get { return m_GevControlRetryCount; }
            set
            {
                m_GevControlRetryCount = value;
            }
        }
        [DefaultValue(typeof(UInt32), "1"), DisplayName("Manifest Entry Selector"), Category("Image Acquisition"), Description("Manifest Entry Selector")]
        public UInt32 ManifestEntrySelector
        {
            get { return m_ManifestEntrySelector; }
            set
            {
                m_ManifestEntrySelector = value;
                if (RemoteCamera != null)
                {
                    RemoteCamera.ManifestEntrySelector = m_ManifestEntrySelector;
                }
            }
        }

        /// <summary>
        /// Read-only: set by the constructor from DeviceType, with -1 for an unrecognised or
        /// unreadable type.
        /// </summary>
        [DefaultValue(typeof(UInt32), "1"), DisplayName("Device Endianess"), Category("Device Info"), Description("Device Endianess.")]
        public Int32 DeviceEndianess
        {
            get { return m_DeviceEndianess; }
        }

        /// <summary>
        /// Read-only; it starts at UInt32.MaxValue (4294967295) and changes only through
        /// LoadSettings.
        /// </summary>
        [DefaultValue(4294967295L), DisplayName("Number of GVSP Packet Resends requested"), Category("Device Info"), Description("Number of requests made for missing packets from GigE Vision devices.")]
        public UInt32 NumberOfResendsRequested
        {
            get { return m_NumberOfResendsRequested; }
        }
        [DefaultValue(false), DisplayName("Enable Wireshark Pass-through mode"), Category("Device Info"), Description("Enable WireShark Mode. This will pass through all GVSP packets in the GigE Vision Filter Driver but will increase the processor load.")]
        public bool EnableWireSharkMode
        {
            get { return m_EnableWireSharkMode; }
            set
            {
                m_EnableWireSharkMode = value;
                if (RemoteCamera != null)
                {
                    RemoteCamera.EnableWireSharkMode = m_EnableWireSharkMode;
                }

            }
        }

    }
}
