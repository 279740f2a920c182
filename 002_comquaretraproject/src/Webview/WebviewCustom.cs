/*
 * Webview customization that adds nothing to WebviewSuperStar; WebviewRoot creates one in Awake.
 */
using UnityEngine;

namespace Webview
{
    public class WebviewCustom : WebviewSuperStar
    {
        public WebviewCustom()
        {
        }
    }
}
