/*
 * Holds per-device transport settings as public fields with defaults and persists them as XML
 * through XmlSerializer. LoadSettings and SaveSettings clean the file name in the same way before
 * using it, so a file saved under a name is found again when loading with that name. LoadSettings
 * copies the loaded values into the caller's existing object; if opening or deserializing the file
 * fails, it writes a file holding the default values and leaves the destination unchanged.
 */
using System;
using System.IO;
using System.Text;
using System.Xml.Serialization;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace VeldaRio
{
    /// <summary>
    /// All values are public fields, so XmlSerializer writes and reads each of them without
    /// property wrappers.
    /// </summary>
    public class CLocalDeviceSettings
    {
        public bool m_EnableMulticasting;
        public UInt32 m_MulticastAddress;
        public UInt32 m_AcquisitionBufferCount;
        public bool m_EnablePacketResend;
        public bool m_PassCorruptFrames;
        public UInt32 m_ReadWriteAckTimeout;
        public UInt32 m_ReadWriteRetryTimeout;
        public UInt32 m_GevControlTimeout;
        public UInt32 m_GevControlRetryCount;
        public UInt32 m_ManifestEntrySelector;
        public Int32 m_DeviceEndianess;
        public UInt32 m_NumberOfResendsRequested;
        public bool m_EnableWireSharkMode;

        public CLocalDeviceSettings()
        {
            m_EnableMulticasting = false;
            m_MulticastAddress = 0;
            m_AcquisitionBufferCount = 5;
            m_EnablePacketResend = true;
            m_PassCorruptFrames = true;
            // the gev timeouts determine how long to wait for a response to commands sent to the device
            // micro seconds
            m_ReadWriteAckTimeout = 200;
            // mili seconds
            m_ReadWriteRetryTimeout = 2;
            // mili seconds - the gevcontrol timeout determines how long to wait for acquisition stream to start.
            m_GevControlTimeout = 1000;
            // the gevcontrol retry count determines how many tries after the request the status of the acquisition stream.
            m_GevControlRetryCount = 10;
            m_ManifestEntrySelector = 1;
            m_DeviceEndianess = 1;
            m_NumberOfResendsRequested = 0xFFFFFFFF;
            m_EnableWireSharkMode = false;
        }

        /// <summary>
        /// Copies each field; a field added to the class must also be added here and to the copy
        /// list in LoadSettings, or it is silently lost.
        /// </summary>
        public CLocalDeviceSettings(CLocalDeviceSettings SourceSettings)
        {
            m_EnableMulticasting = SourceSettings.m_EnableMulticasting;
            m_MulticastAddress = SourceSettings.m_MulticastAddress;
            m_AcquisitionBufferCount = SourceSettings.m_AcquisitionBufferCount;
            m_EnablePacketResend = SourceSettings.m_EnablePacketResend;
            m_PassCorruptFrames = SourceSettings.m_PassCorruptFrames;
            m_ReadWriteAckTimeout = SourceSettings.m_ReadWriteAckTimeout;
            m_ReadWriteRetryTimeout = SourceSettings.m_ReadWriteRetryTimeout;
            m_GevControlTimeout = SourceSettings.m_GevControlTimeout;
            m_GevControlRetryCount = SourceSettings.m_GevControlRetryCount;
            m_ManifestEntrySelector = SourceSettings.m_ManifestEntrySelector;
            m_DeviceEndianess = SourceSettings.m_DeviceEndianess;
            m_NumberOfResendsRequested = SourceSettings.m_NumberOfResendsRequested;
            m_EnableWireSharkMode = SourceSettings.m_EnableWireSharkMode;
        }    

        /// <summary>
        /// Only the fields of DesinationSettings are written, so the caller keeps the same object
        /// and it must not be null.
        /// </summary>
        public static void LoadSettings(ref CLocalDeviceSettings DesinationSettings, string Filename)
        {
            FileStream fs = null;
            CLocalDeviceSettings Settings = new CLocalDeviceSettings();
            StringBuilder FinalString = new StringBuilder(512);
            // create the filename
            FinalString.Append(Filename);
            //
            // For the path windows also
            // has a special set of invalid
            // characters.
            //
            char[] invalidForPathArray = Path.GetInvalidPathChars();
            // IndexOf finds only the first occurrence of each invalid character, so a name holding
            // the same invalid character twice keeps the second one.
            foreach (char c in invalidForPathArray)
            {
                int charIndex = FinalString.ToString().IndexOf(c);
                if (charIndex >= 0)
                    FinalString.Remove(charIndex, 1);
            }

            List<char> invalidList = new List<char>();
            invalidList.Add('>');
            invalidList.Add('{');
            invalidList.Add('}');
            invalidList.Add(',');
            int index;
            // Also handles only the first occurrence: "cam>a>b" becomes "cam_a>b".
            foreach (char c in invalidList)
            {
                index = FinalString.ToString().IndexOf(c);
                if (index >= 0)
                    FinalString[index] = '_';
            }
            string CleanedFilename = FinalString.ToString();

            XmlSerializer xsObject = new XmlSerializer(typeof(CLocalDeviceSettings));
                        
            try
            {
                // FileMode.Open throws when the file does not exist, which leads into the catch
                // block and the writing of defaults.
                fs = new FileStream(CleanedFilename, FileMode.Open);
                
                Settings = (CLocalDeviceSettings)xsObject.Deserialize(fs);

                DesinationSettings.m_EnableMulticasting = Settings.m_EnableMulticasting;
                DesinationSettings.m_MulticastAddress = Settings.m_MulticastAddress;
                DesinationSettings.m_AcquisitionBufferCount = Settings.m_AcquisitionBufferCount;
                DesinationSettings.m_EnablePacketResend = Settings.m_EnablePacketResend;
                DesinationSettings.m_PassCorruptFrames = Settings.m_PassCorruptFrames;
                DesinationSettings.m_ReadWriteAckTimeout = Settings.m_ReadWriteAckTimeout;
                DesinationSettings.m_ReadWriteRetryTimeout = Settings.m_ReadWriteRetryTimeout;
                DesinationSettings.m_GevControlTimeout = Settings.m_GevControlTimeout;
                DesinationSettings.m_GevControlRetryCount = Settings.m_GevControlRetryCount;
                DesinationSettings.m_ManifestEntrySelector = Settings.m_ManifestEntrySelector;
                DesinationSettings.m_DeviceEndianess = Settings.m_DeviceEndianess;
                DesinationSettings.m_NumberOfResendsRequested = Settings.m_NumberOfResendsRequested;
                DesinationSettings.m_EnableWireSharkMode = Settings.m_EnableWireSharkMode;

                fs.Close();
            }
            catch (Exception)
            {
                 // Any exception, a malformed XML file included, ends with that file replaced by
                 // one holding default values.
                 if (fs != null)
                     fs.Close();
                 // SaveSettings cleans the given name the same way, so the file is saved under the
                 // name the next load will look for.
                 SaveSettings(ref Settings, Filename);
            }
            finally
            {
                if (fs != null)
                    fs.Close();
            }
        }

        /// <summary>
        /// Uses the same cleaning steps as LoadSettings; the two must stay alike or saved files
        /// will not be found on load.
        /// </summary>
        public static void SaveSettings(ref CLocalDeviceSettings SourceSettings, string Filename)
        {
            StringBuilder FinalString = new StringBuilder(512);
            // create the filename
            FinalString.Append(Filename);
            //
            // For the path windows also
            // has a special set of invalid
            // characters.
            //
            char[] invalidForPathArray = Path.GetInvalidPathChars();
            foreach (char c in invalidForPathArray)
            {
                int charIndex = FinalString.ToString().IndexOf(c);
                if (charIndex >= 0)
                    FinalString.Remove(charIndex, 1);
            }

            // Now replace the characters that don't fit into the GenICam standard
            // i.e. ">", "{", "}", ","
            List<char> invalidList = new List<char>();
            invalidList.Add('>');
            invalidList.Add('{');
            invalidList.Add('}');
            invalidList.Add(',');
            int index;
            foreach (char c in invalidList)
            {
                index = FinalString.ToString().IndexOf(c);
                if (index >= 0)
                    FinalString[index] = '_';
            }
            Filename = FinalString.ToString();

            XmlSerializer xsObject = new XmlSerializer(typeof(CLocalDeviceSettings));

            // StreamWriter creates the file or overwrites an existing one.
            using (StreamWriter sw = new StreamWriter(Filename))
                xsObject.Serialize(sw, SourceSettings);
        }
    }
}
