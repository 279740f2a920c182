/*
 * Lists the card-book groups whose grade went up. Each entry of emblemPathList gets one row with
 * its emblem and the grade sprite at the same index of gradeList.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Ext.Unity3D.Cdn;
using Ext.Unity3D.UI;
using com.quaretra.project.app.view.sub;

namespace com.quaretra.project.app.view.popup
{
	/// <summary>
	/// カードブックのグレードアップ. 上がったグループごとにエンブレムと新しいグレードを並べる.
	/// </summary>
	public class CardBookGradeupPopup : Popup
	{
		public class Params : Popup.Params
		{
			public List<WWWFile.DownloadPath> emblemPathList;
			/// <summary>
			/// emblemPathList と同じ順のグレード.
			/// </summary>
			public List<int> gradeList;
		}

		[SerializeField] private SpritesComponent gradeSprites;
		[SerializeField] private Emblem emblemTemplate;
		[SerializeField] private Image gradeTemplate;
		[SerializeField] private float itemHeight = 140;

		private List<Emblem> emblems = new List<Emblem>();
		private List<Image> grades = new List<Image>();

		protected override void OnBuild()
		{
			base.OnBuild();

			Params p = (Params)paramBuffer;

			// A null emblemPathList gives no rows. gradeList must have at least as many entries,
			// or indexing it throws.
			int count = (null != p.emblemPathList ? p.emblemPathList.Count : 0);
			for (int i = 0; i < count; i++)
			{
				ListRows.Row(emblemTemplate, emblems, i, itemHeight).UpdateEmblem(p.emblemPathList[i], Emblem.DIRECTION.Center);
				ListRows.Row(gradeTemplate, grades, i, itemHeight).sprite = gradeSprites.GetSprite(p.gradeList[i]);
			}
			// The row lists live on across builds, so rows left over from a longer earlier list
			// are passed to HideFrom from index count.
			ListRows.HideFrom(emblems, count);
			ListRows.HideFrom(grades, count);
		}
	}
}
