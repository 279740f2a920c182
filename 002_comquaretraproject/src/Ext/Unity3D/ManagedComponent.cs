using UnityEngine;

namespace Ext.Unity3D
{
	/// <summary>
	/// 게임의 컴포넌트들이 딛는 바탕.
	/// </summary>
	public class ManagedComponent : MonoBehaviour
	{
	}
}
