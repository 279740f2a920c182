/*
 * Shows one count through a NumberBox, casting the int to uint on Refresh.
 */
using Ext.Unity3D.UI;

using UnityEngine;

namespace com.quaretra.project.app.view.sub
{
    public class NoteCount : View
    {
        [SerializeField]
        private NumberBox number = null;

        public void Refresh( int number)
        {
            this.number.Value = ( uint)number;
        }
    }
}
