/*
 * Converts RGBA hex values, given as a number or as a hex string, into Unity Colors.
 */
using System;
using System.Globalization;
using UnityEngine;

namespace Webview
{
	public static class WebviewExtention
	{
		public static Color HexToColor(uint hex)
		{
            const float INV255 = 1.0f / 255.0f;

			Color c = Color.black;
			// Bytes are read as RRGGBBAA: 0xFF8000FF gives r 1, g 128/255 ≈ 0.5, b 0, a 1.
			c.r = INV255 * ((hex >> 24) & 0xFF);
			c.g = INV255 * ((hex >> 16) & 0xFF);
			c.b = INV255 * ((hex >> 8) & 0xFF);
			c.a = INV255 * ((hex >> 0) & 0xFF);

            return c;
        }

        public static Color HexToColor(string hex)
        {
			uint val = 0;
			try
			{
                val = uint.Parse(hex, NumberStyles.HexNumber);
			}
			catch (Exception)
			{
                // On a parse failure val stays 0, giving transparent black. A six-digit string
                // such as "FF8000" parses as 0x00FF8000, so its alpha is 0 too.
                Debug.LogWarningFormat("uint.Parse Error : {0}", hex);
			}

            return HexToColor(val);
        }
    }
}
