/*
 * Fulfils a purchased product by its id. The one recognised id logs a reward message, and any
 * other id, including null, is logged as unrecognised through the switch's default branch.
 */
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.Purchasing;

namespace UnityEngine.Purchasing
{
    /// <summary>
    /// Demo inventory handling the fulfillment of products.
    /// </summary>
    [AddComponentMenu("")]
    public class DemoInventory : MonoBehaviour
    {
        private static Dictionary<string, int> ht;

        public void Fulfill(string productId)
        {
            switch (productId)
            {
                case "100.gold.coins":
                    Debug.Log("You Got Money!");
                    break;
                default:
                    Debug.Log(string.Format("Unrecognized productId \"{0}\"", productId));
                    break;
            }
        }

    }
}
