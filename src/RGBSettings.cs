/*
 * Holds red, green and blue gain values, each 4096 by default, and reads or writes them as XML
 * through XmlSerializer. Unlike the device settings, the file name is used exactly as given.
 */
using System;
using System.Xml.Serialization;
using System.IO;

namespace VeldaRio
{
    public class RGBSettings
    {
        private UInt32      m_RGain;
        private UInt32      m_GGain;
        private UInt32      m_BGain;               
        
        public RGBSettings()
        {
            m_RGain = 4096;
            m_GGain = 4096;
            m_BGain = 4096;
        }

        public RGBSettings(RGBSettings SourceSettings)
        {
            m_RGain = SourceSettings.m_RGain;
            m_GGain = SourceSettings.m_GGain;
            m_BGain = SourceSettings.m_BGain;
        }    

        /// <summary>
        /// On any failure to open or parse the file, defaults are written to Filename and the
        /// destination keeps its values.
        /// </summary>
        public static void LoadSettings(ref RGBSettings DesinationSettings, string Filename)
        {
            FileStream fs = null;
            RGBSettings Settings = new RGBSettings();
            XmlSerializer xsObject = new XmlSerializer(typeof(RGBSettings));
                        
            try
            {
                // The stream is closed by the explicit Close, the using block and the finally
                // block; closing a FileStream more than once is harmless.
                using (fs = new FileStream(Filename, FileMode.Open))
                {
                    Settings = (RGBSettings)xsObject.Deserialize(fs);

                    DesinationSettings.m_RGain = Settings.m_RGain;                   
                    DesinationSettings.m_GGain = Settings.m_GGain;
                    DesinationSettings.m_BGain = Settings.m_BGain;

                    fs.Close();
                }
            }
            catch (Exception)
            {
                 SaveSettings(ref Settings, Filename);
            }
            finally
            {
                if (fs != null)
                    fs.Close();
            }
        }

        public static void SaveSettings(ref RGBSettings SourceSettings, string Filename)
        {
            XmlSerializer xsObject = new XmlSerializer(typeof(RGBSettings));

            using (StreamWriter sw = new StreamWriter(Filename))
            {
                 xsObject.Serialize(sw, SourceSettings);
                 sw.Close();
            }
        }

        /// <summary>
        /// XmlSerializer skips private fields, so these public read-write properties are what is
        /// saved and loaded for each gain.
        /// </summary>
        public UInt32 RGain
        {
            get { return m_RGain; }
            set { m_RGain = value; }
        }

        public UInt32 GGain
        {
            get { return m_GGain; }
            set { m_GGain = value; }
        }

        public UInt32 BGain
        {
            get { return m_BGain; }
            set { m_BGain = value; }
        }
    }
}
