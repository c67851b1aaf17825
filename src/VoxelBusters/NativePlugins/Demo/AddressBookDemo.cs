/*
 * Declares the state of an address-book demo screen on an NPDisabledFeatureDemo base: row sizing,
 * a cap of 50 contacts to draw, contact records with pictures, and a scroll view.
 */
using UnityEngine;
using UnityEngine.UI;

namespace VoxelBusters.NativePlugins.Demo
{
    /// <summary>
    /// Demonstrates how to work with Address Book plugin.
    /// </summary>
    public class AddressBookDemo : NPDisabledFeatureDemo
    {
        #region Fields

        /// <summary>
        /// Has no initializer, so it is 0 until assigned.
        /// </summary>
        private     float                   m_eachColumnWidth;

        private     float                   m_eachRowHeight  = 150f;

        private     int                     m_maxContactsToRender    = 50;

        private     AddressBookContact[]    m_contactsInfo;

        private     Texture[]               m_contactPictures;

        private     Utility.GUIScrollView   m_contactsScrollView;

        #endregion

    }
}
