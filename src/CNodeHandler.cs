/*
 * Static helpers that look up GenTL nodes by port handle and name through the Elvimex factory
 * wrapper, wrapping each node handle they find in a CNode. A single lookup returns null when the
 * wrapper reports anything other than Success. The sub-feature helper first asks for a count, then
 * fetches each child by index.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms.Design;
using System.Windows.Forms;

namespace VeldaRio
{
    public class CNodeHandler
    {
        #region Static member functionss
        /// <summary>
        /// Get value for node feature 
        /// </summary>
        public static object GetNodeValue(IntPtr hPort, IntPtr hHandle, string nodeName)
        {
            IntPtr hNode = IntPtr.Zero;
            Elvimex_FactoryWrapper.EFactoryError res = Elvimex_FactoryWrapper.EFactoryError.Success;
            // A missing name or any other non-Success result makes the method return null rather
            // than throw.
            res = Elvimex_FactoryWrapper.J_GenTL_GetNodeByName(hPort, nodeName, out hNode);

            if (res == Elvimex_FactoryWrapper.EFactoryError.Success)
            {
                CNode node = new CNode(hNode);
                return node.Value;
            }
            return null;
        }
        /// <summary>
        /// Gets CNode object for given nodeName
        /// </summary>
        /// <returns></returns>
        public static CNode GetNode(IntPtr hPort, string nodeName)
        {
            IntPtr hNode = IntPtr.Zero;
            Elvimex_FactoryWrapper.EFactoryError res = Elvimex_FactoryWrapper.EFactoryError.Success;
            res = Elvimex_FactoryWrapper.J_GenTL_GetNodeByName(hPort, nodeName, out hNode);

            if (res == Elvimex_FactoryWrapper.EFactoryError.Success)
            {
                return new CNode(hNode);
            }
            return null;
        }
        /// <summary>
        /// Returns "selector" dependent node list
        /// </summary>
        public static List<CNode> GetSubFeatures(IntPtr hPort, string ParentFeatureName)
        {
            uint numofSubFeatures = 0;
            // The return code is ignored; if the wrapper leaves the count at 0, the loop never
            // runs and an empty list is returned.
            Elvimex_FactoryWrapper.J_GenTL_GetNumOfSubFeatures(hPort, ParentFeatureName, ref numofSubFeatures);
            List<CNode> list = new List<CNode>();
            for (uint i = 0; i < numofSubFeatures; i++)
            {
                IntPtr hchildNode = IntPtr.Zero;
                // Failed indexes are skipped, so the list can be shorter than the reported count
                // and positions need not match wrapper indexes.
                if (Elvimex_FactoryWrapper.J_GenTL_GetSubFeatureByIndex(hPort, ParentFeatureName, i, ref hchildNode) == Elvimex_FactoryWrapper.EFactoryError.Success)
                    list.Add(new CNode(hchildNode));
            }
            return list;


        }

        #endregion
    }
}
