namespace GoogleMobileAds.Common
{
    using System;
    using GoogleMobileAds.Api;
    using UnityEngine;

    internal class Utils
    {
#if UNITY_IPHONE || UNITY_ANDROID
        /// <summary> Convert the byte array into a texture.
        /// </summary>
        /// <param name="img">Image byte array</param>
        /// <returns> Image as texture.</returns>
        public static Texture2D GetTexture2DFromByteArray(byte[] img)
        {
            Texture2D texture2D = new Texture2D(1, 1);

            if (!texture2D.LoadImage(img))
            {
                throw new InvalidOperationException(
                        "Could not load custom native template\n                        image asset as texture");
            }

            return texture2D;
        }
#endif
    }
}
