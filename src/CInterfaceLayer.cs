using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Collections.Generic;
using static VeldaRio.Elvimex_FactoryWrapper;

namespace VeldaRio
{
    /// <summary>
    /// Interface layer class used for controlling a GenTL Interface layer.
    /// </summary>
    public class CInterfaceLayer : IDisposable, ITaggedObject
    {
        private bool disposed = false;

        /// <summary>
        /// Member object for implementation of the ITaggedObject interface
        /// </summary>
        private object m_Tag = new object();
        
        /// <summary>
        /// List of camera objects that reside at this interface
        /// </summary>
        public List<VeldaRio.CCamera> CameraList = new List<VeldaRio.CCamera>();
        
        /// <summary>
        /// Name of the Interface Layer
        /// </summary>
        private string m_Name = "";


        /// <summary>
        /// Handle to underlying interface layer object.
        /// </summary>
        private IntPtr m_hIF = IntPtr.Zero;
        
        /// <summary>
        /// Handle to underlying transport layer object.
        /// </summary>
        private IntPtr m_hTL = IntPtr.Zero;
        
        /// <summary>
        /// Stores both handles as given; the handles are not opened or checked here.
        /// </summary>
        public CInterfaceLayer(string name, IntPtr hTL, IntPtr hIF)
        {
            m_Name = name;
            m_hIF = hIF;
            m_hTL = hTL;
        }


        /// <summary>
        /// The finalizer only clears the interface handle field and makes no SDK call, so a layer
        /// that is never disposed or closed is not closed through the SDK.
        /// </summary>
        ~CInterfaceLayer()
        {
            if (ItemHandle != IntPtr.Zero)
            {
                ItemHandle = IntPtr.Zero;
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
            get
            {
                return m_Tag;
            }
        }
        /// <summary>Name of the interface layer.</summary>
        [DisplayName("Name"), Category("Interface Layer"), Description("Name of the interface layer")]
        public string Name
        {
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
        /// Handle to underlying interface layer.
        /// </summary>
        [DisplayName("ItemHandle"), Category("Interface Layer"), Description("Handle to underlying interface layer")]
        public IntPtr ItemHandle
        {
            get { return m_hIF; }
            set { m_hIF = value; }
        }
        /// <summary>
        /// Handle to underlying transport layer.
        /// </summary>
        [DisplayName("ItemHandle"), Category("Transport Layer"), Description("Handle to underlying transport layer")]
        public IntPtr TransportHandle
        {
            get { return m_hTL; }
            set { m_hTL = value; }
        }


        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Close runs only on an explicit Dispose, never from the finalizer. The disposed flag is
        /// set either way, so a second Dispose does nothing.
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
        /// Close the Interface Layer.
        /// </summary>
        /// <returns>EFactoryError</returns>
        public EFactoryError Close()
        {
            // Only cameras that report IsOpen are closed here. A null or empty list skips straight
            // to closing the interface.
            if (CameraList != null && CameraList.Count > 0)
            {
                foreach (CCamera camera in CameraList)
                {
                    if (camera.IsOpen)
                    {
                        camera.Close();
                    }
                }
            }
            // The cameras are closed before the interface because they reside at it. Close
            // reports the SDK result.
            EFactoryError result = Elvimex_FactoryWrapper.J_GenTL_IFClose(TransportHandle, ItemHandle);
            // Both handles are cleared after the close, so later calls on this object pass zero
            // handles.
            ItemHandle = IntPtr.Zero;
            TransportHandle = IntPtr.Zero;
            return result;
        }
    }


}
