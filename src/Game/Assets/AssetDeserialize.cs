/*
 * Decodes image bytes into a texture; the 2×2 size is only a starting point, since LoadImage
 * replaces the texture's size and pixels with the image's.
 */
using UnityEngine;

namespace Game.Assets
{
    public static class AssetDeserialize
    {
        public static class ResourceCreater
        {
            public static Texture2D CreaterTexture2D(byte[] bytes)
            {
                Texture2D texture = new Texture2D(2, 2);
                texture.LoadImage(bytes);
                return texture;
            }
        }
    }
}
