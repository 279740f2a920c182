using System;
using System.Collections;
using UnityEngine;
using Ext.Event;

namespace com.quaretra.project.app.view
{
	/// <summary>
	/// 화면 전체의 페이드. Out 은 화면을 색으로 덮고 덮인 채로 두며, In 은 덮은 색을 걷어 낸다. Close 는 곧바로 걷는다.
	/// 덮개가 있는 동안(IsActive) 화면이 잠긴다(7772). 새 페이드는 진행 중인 페이드를 대신하며, 대신된 페이드의 콜백은 불리지 않는다.
	/// 그리는 것이 없으므로 색과 그리는 순서(depth)는 두지 않는다.
	/// </summary>
	public static class Fade
	{
		private const int SCREEN_LOCK = 7772;

		private static float alpha;
		private static int generation;

		public static bool IsActive { get; private set; }

		public static void Out(Color color, float sec, Action done, float depth = 0f)
		{
			Begin(1f, sec, done);
		}

		public static void In(Color color, float sec, Action done, float depth = 0f)
		{
			Begin(0f, sec, done);
		}

		public static void Close()
		{
			++generation;
			alpha = 0f;
			SetActive(false);
		}

		private static void Begin(float to, float sec, Action done)
		{
			SetActive(true);
			CoroutineTaskManager.AddTask(Run(++generation, to, sec, done));
		}

		private static IEnumerator Run(int gen, float to, float sec, Action done)
		{
			float from = alpha;
			float start = Time.time;
			do
			{
				yield return null;

				if (gen != generation)
				{
					yield break;
				}
				float t = (0f < sec ? (Time.time - start) / sec : 1f);
				alpha = Mathf.Lerp(from, to, Mathf.Clamp01(t));
			}
			while (alpha != to);
			if (0f == to)
			{
				SetActive(false);
			}
			if (null != done)
			{
				done();
			}
		}

		private static void SetActive(bool value)
		{
			if (IsActive != value)
			{
				IsActive = value;
				BroadcastTunnel<int, bool>.Notify(SCREEN_LOCK, value);
			}
		}
	}
}
