/*
 * Holds an encoded byte blob together with an order table and an integer key, and exposes the
 * decoded bytes through Data. The blob is parsed from Base64 once, when the class's static fields
 * are initialised. On every call, Data passes the three fields to a static decoding helper and
 * returns whatever that helper produces.
 */
namespace UnityEngine.Purchasing.Security {
    public class AppleTangle
    {
        /// <summary>
        /// Convert.FromBase64String throws FormatException on malformed input, which would surface
        /// as a TypeInitializationException on first use of the class.
        /// </summary>
        private static byte[] data = System.Convert.FromBase64String("K4chD964jrZbk4Eq0QDC/1TXHIuDGR8ZhwWh26tuNQfcErBILQyOREWq410byUU7BSWu3mdESe0C4j3OvN/drB6dvqyRmpW2GtQaa5GdnZ0enZyalbYa1Bpr//iZnawdbqy2mqG6+7wWr/ZrkR5TQnc/s2XP9sf48vi8//Py+PXo9fPy77zz+rzp7/ktrMRwxpiuEPQvE4FC+e9j+8L5IJtw4aUfF8+8T6RYLSMG05b3Y7dgNz/tDtvPyV0zs90vZGd/7FF6P9C6rLian8mYl4+B3ezs8Pm83/nu6JGalbYa1BprkZ2dmZmcnx6dnZzA6PTz7vXo5a2KrIian8mYn4+R3eyDDUeC28x3mXHC5Rixd6o+y9DJcLC8//nu6PX69f/96Pm87PPw9f/luH53TSvsQ5PZfbtWbfHkcXspi4sppjFok5KcDpctvYqy6EmgkUf+iu79/+j1//m87+j96Pnx+fLo77Ks6+uy/ezs8Pmy//Pxs/3s7PD5//0iaO8Hck74k1fl06hEPqJl5GP3VOasHp3qrJKan8mBk52dY5iYn56dr6rGrP6tl6yVmp/JmJqPnsnPrY/w+bzV8v+yrbqsuJqfyZiXj4Hd7NVE6gOviPk96whVsZ6fnZydPx6dHIi3TPXbCOqVYmj3EbLcOmvb0eOUt5qdmZmbnp2KgvTo6OzvprOz67zz+rzp9Pm86PT58rz97Ozw9f/9+Km/ideJxYEvCGtqAAJTzCZdxMyUwqwenY2an8mBvJgenZSsHp2YrBPvHfxah8eVsw4uZNjUbPykAolpXP+v62umm7DKd0aTvZJGJu+F0ynZ4oPQ98wK3RVY6P6XjB/dG68WHeW8/e/v6fH577z9///57Oj98v/5mJqPnsnPrY+sjZqfyZiWj5bd7Ozs8Pm83/nu6PX69f/96PXz8rzd6ePdNARlTVb6ALj3jUw/J3iHtl+Dqa6tqKyvqsaLka+prK6spa6tqKysjZqfyZiWj5bd7Ozw+bzV8v+yrZqfyYGSmIqYiLdM9dsI6pViaPcR6PX69f/96Pm8/uW8/fLlvOz97ugXhRVCZdfwaZs3vqyedISiZMyVT8U7mZXgi9zKjYLoTysXv6fbP0nzVYXuacGSSePDB265nybJE9HBkW37E5QovGtXMLC88+wqo52sECvfU+zw+bzO8/PovN/drIKLkayqrKiustw6a9vR45TCrIOan8mBv5iErIr+8Pm87+j98vj97vi86Pnu8e+8/aoF0LHkK3EQB0Bv6wdu6k7rrNNdmqyTmp/JgY+dnWOYmayfnZ1jrIGKrIian8mYn4+R3ezs8Pm8zvPz6DRA4r6pVrlJRZNK90g+uL+Naz0ws6wdX5qUt5qdmZmbnp6sHSqGHS+8/fL4vP/57uj1+vX//ej18/K87KwemCesHp8/PJ+enZ6enZ6skZqVmZyfHp2TnKwenZaeHp2dnHgNNZWTAaFvt9W0hlRiUiklkkXCgEpXoQkC5pA42xfHSIqrr1dYk9FSiPVNzvnw9f3y//m88/K86PT177z/+e62GtQaa5GdnZmZnKz+rZeslZqfyfX69f/96PXz8rzd6ej08+716OWtzDYWSUZ4YEyVm6ss6em9");
        /// <summary>
        /// Passed to the decoding helper together with data and key; this class does not read it
        /// itself.
        /// </summary>
        private static int[] order = new int[] { 59,49,58,13,34,56,43,26,51,24,10,47,56,15,44,53,23,46,36,50,28,51,53,27,32,35,41,28,33,55,57,35,40,58,34,46,41,40,57,39,58,52,50,51,51,46,50,48,55,56,54,58,54,59,58,59,58,57,58,59,60 };
        private static int key = 156;

        /// <summary>
        /// Each call runs the helper again on the same three fields. Callers that need the bytes
        /// repeatedly can keep the returned array instead of calling Data again.
        /// </summary>
        public static byte[] Data() {
            return Obfuscator.DeObfuscate(data, order, key);
        }
    }
}
