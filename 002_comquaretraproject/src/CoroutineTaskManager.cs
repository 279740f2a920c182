using System.Collections;
using UnityEngine;

/// <summary>
/// 코루틴을 MonoBehaviour 가 아닌 코드에서 실행한다. 하나뿐인 숨은 게임 오브젝트가 태스크를 돌린다.
/// </summary>
public class CoroutineTaskManager : MonoBehaviour
{
	static CoroutineTaskManager instance;

	static CoroutineTaskManager Instance
	{
		get
		{
			if (null == instance)
			{
				GameObject go = new GameObject("CoroutineTaskManager");
				DontDestroyOnLoad(go);
				instance = go.AddComponent<CoroutineTaskManager>();
			}
			return instance;
		}
	}

	public static Coroutine AddTask(IEnumerator task)
	{
		return Instance.StartCoroutine(task);
	}

	public static void RemoveTask(Coroutine task)
	{
		if (null != task)
			Instance.StopCoroutine(task);
	}
}
