using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms.Design;
using System.Windows.Forms;

namespace VeldaRio
{
    public class CTransportLayer : IDisposable, ITaggedObject
    {
        #region Private Data
        bool disposed = false;
        /// <summary>
        /// The tag starts as a new object rather than null, so reading Tag never returns null
        /// unless a caller assigns null.
        /// </summary>
        object m_Tag = new object();
        /// <summary>
        /// Interfaces added here are closed and removed by Close(true).
        /// </summary>
        public List<CInterfaceLayer> InterfaceList = new List<CInterfaceLayer>();
        private string m_Name = "";
        private IntPtr m_hTL = new IntPtr();

        #endregion

        #region Construction/Destruction
        public CTransportLayer(string name, IntPtr hTL)
        {
            m_Name = name;
            m_hTL = hTL;
        }
        /// <summary>
        /// The finalizer does nothing; Dispose suppresses it anyway.
        /// </summary>
        ~CTransportLayer()
        {
        }
        #endregion 

        #region Properties
        [Browsable(false)]
        [Description("Member object as Tag")]
        [DisplayName("Tag")]
        public object Tag
        {
            get { return m_Tag; }
            set { m_Tag = value; }
        }

        [Description("Name of the transport layer")]
        [DisplayName("Name")]
        [Category("Transport Layer")]
        public string Name
        {
            get { return m_Name; }
            set { m_Name = value; }
        }

        [Description("Handle to underlying transport layer")]
        [DisplayName("ItemHandle")]
        [Category("Transport Layer")]
        public IntPtr ItemHandle
        {
            get { return m_hTL; }
            set { m_hTL = value; }
        }
        #endregion 

        #region Member functions
        /// <summary>
        /// Implementing IDisposable implemeted in accordance to
        /// http://msdn2.microsoft.com/en-us/library/b1yfkh5e(en-US,vs.71).aspx
        /// 
        /// Public implementation of Dispose pattern callable by consumers. 
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            System.GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Protected implementation of Dispose pattern. 
        /// </summary>
        /// <param name="disposing">if object is disposed of if true, else called from finalize</param>
        void Dispose(bool disposing)
        {
            //check if disposed is already true.
            if (!this.disposed)
            { 
                if (disposing)
                    Close(true);
            }
            // dispose is now done
            this.disposed = true;
        }
        /// <summary>
        /// Tell transport layer to close any/all interface layers
        /// </summary>
        public Elvimex_FactoryWrapper.EFactoryError Close(bool bCloseInterfaces)
        {
            // When false, the interface list and its items are left untouched.
            if(bCloseInterfaces)
            {
                // Every interface is closed before the list is cleared, so closed items never stay
                // in the list.
                foreach(CInterfaceLayer item in InterfaceList)
                {
                    item.Close();
                }
                InterfaceList.Clear();
            }
            // Always reports success; failures from item.Close() are not collected.
            return Elvimex_FactoryWrapper.EFactoryError.Success;
        }
        #endregion 
    }
}
