/*
 * Shows a single message text for when there is no card to display.
 */
using UnityEngine;
using UnityEngine.UI;
using Ext.Unity3D.UI;

namespace com.quaretra.project.app.view.sub
{
	public class InvenCardNoneView : View
	{
		#region refresh

		[SerializeField] private Text none;

		public void Refresh(string text)
		{
			none.text = text;
		}

		#endregion
	}
}
