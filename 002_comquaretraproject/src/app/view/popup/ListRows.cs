/*
 * Helpers for list popups. Row clones the template until the requested index exists, then shows
 * that row. HideFrom hides every row from a count onward. Rows are never destroyed, so one list of
 * rows is reused across builds.
 */
using System.Collections.Generic;
using UnityEngine;

namespace com.quaretra.project.app.view.popup
{
	/// <summary>
	/// 一覧の行: 雛形(非表示)の複製を雛形と同じ親の下に上から rowHeight おきに並べ、番号を名前にする. 作った行は使い回す.
	/// </summary>
	internal static class ListRows
	{
		/// <summary>
		/// index 番目の行(なければ作る)を表示して返す.
		/// </summary>
		public static T Row<T>(T template, List<T> rows, int index, float rowHeight) where T : Component
		{
			// The template is hidden on every call so it never shows as an extra row. Clones copy
			// its inactive state until activated below.
			template.gameObject.SetActive(false);
			while (rows.Count <= index)
			{
				GameObject go = Object.Instantiate(template.gameObject);
				go.transform.SetParent(template.transform.parent, false);
				go.transform.localScale = Vector3.one;
				// Each new row goes below the template by its list position times rowHeight. With
				// rowHeight 120, rows 0, 1 and 2 sit at 0, -120 and -240 relative to the template.
				go.transform.localPosition = new Vector3(template.transform.localPosition.x, template.transform.localPosition.y - rows.Count * rowHeight, 0);
				go.name = rows.Count.ToString();
				rows.Add(go.GetComponent<T>());
			}
			T row = rows[index];
			row.gameObject.SetActive(true);
			return row;
		}

		/// <summary>
		/// count 番目から後ろの行を隠す.
		/// </summary>
		public static void HideFrom<T>(List<T> rows, int count) where T : Component
		{
			for (int i = count; i < rows.Count; i++)
			{
				rows[i].gameObject.SetActive(false);
			}
		}
	}
}
