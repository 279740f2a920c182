using UnityEngine;

#if UNITY_ANDROID && !UNITY_EDITOR
namespace TapjoyUnity.Internal
{
    public sealed class TapjoyUnityInit : MonoBehaviour
    {
        void Awake()
        {
            ApiBindingAndroid.Install();
        }
    }
}
#endif
