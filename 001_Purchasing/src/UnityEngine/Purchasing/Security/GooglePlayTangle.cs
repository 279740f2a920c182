/*
 * Same arrangement as AppleTangle, with its own Base64 blob, order table and key. Data passes the
 * three static fields to the decoding helper on every call and returns its result.
 */
namespace UnityEngine.Purchasing.Security {
    public class GooglePlayTangle
    {
        private static byte[] data = System.Convert.FromBase64String("b5zJ1Bg8MhQK2bAXInUoIW2kZck2yIovty6NPCX3NDpYjs/atVA5oRJpXQ5KPJsXBWEEnH0dzPzUYunuWtDmCJUkylZUyzPuvvtNuV9a1XBO3o/+77yu0s/51owBN8er8j98KELBz8DwQsHKwkLBwcBfua1GaQd1dTUwA7D54PESMvna7wPptSxWKqK7pk00N4NVtLs1kJjjPy9JzLOcgAOv2d2FgMJtrPWb3Bc1CWSSM9hSkJ3JUWT+n8Rpn06VRxhb2kteNH3wQsHi8M3GyepGiEY3zcHBwcXAw4r9BalUyBp8fopvs3bPaFU5rSpNCTEcU+7iIBEW8YUSP7uweiG1rm78Acbv2Qf6WjG63uvVbeKO1SC+qXorSr8bvl/YNcLDwcDB");
        private static int[] order = new int[] { 3,2,9,11,8,9,8,12,9,13,11,13,13,13,14 };
        private static int key = 192;

        public static byte[] Data() {
            return Obfuscator.DeObfuscate(data, order, key);
        }
    }
}
