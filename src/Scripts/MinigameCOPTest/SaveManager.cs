/*
 * For each entry of ImageRenderInfos in turn, a clone of its panel is put in its container, the
 * coroutine waits for the end of the frame so the clone can be drawn, and the entry's
 * RenderTexture is then read back into a Texture2D. The picture is optionally flattened on white
 * and cropped to its non-white area, then written as a PNG into a Results folder under
 * persistentDataPath. onSaved runs once, after the last entry is written.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using I2.Loc;
using UnityEngine;
using LorreNix;

namespace MCT
{
    /// <summary>
    /// Saves the result pictures (rendered clones of the result panels) as PNG files
    /// </summary>
    public class SaveManager : Singleton<SaveManager>
    {
        public List<ImageRenderInfo> ImageRenderInfos;

        public void SaveImageResults(Action onSaved)
        {
            StartCoroutine(SaveImages(onSaved));
        }

        private IEnumerator SaveImages(Action onSaved)
        {
            string folder = Path.Combine(Application.persistentDataPath, "Results");
            // Does nothing when the folder is already there.
            Directory.CreateDirectory(folder);

            foreach (ImageRenderInfo info in ImageRenderInfos)
            {
                GameObject clone = Instantiate(info.ObjectToClone, info.Container.transform);

                // Without this wait the texture would be read before the clone is drawn.
                yield return new WaitForEndOfFrame();

                Texture2D texture = new Texture2D(info.RenderTexture.width, info.RenderTexture.height);
                // ReadPixels copies from the active render texture, so it is set first and cleared
                // after.
                RenderTexture.active = info.RenderTexture;
                texture.ReadPixels(new Rect(0, 0, texture.width, texture.height), 0, 0);
                RenderTexture.active = null;

                if (info.WhiteBackground)
                    PutOnWhite(texture);
                if (info.DeleteWhiteEdges)
                    texture = DeleteWhiteEdges(texture);

                // Only "French" picks FrenchName; any other language gets EnglishName.
                string name = LocalizationManager.CurrentLanguage == "French" ? info.FrenchName : info.EnglishName;
                File.WriteAllBytes(Path.Combine(folder, name + ".png"), texture.EncodeToPNG());
                // Destroys the cropped texture when DeleteWhiteEdges ran, since that call already
                // destroyed the original.
                Destroy(texture);

                Destroy(clone);
            }

            onSaved();
        }

        private static void PutOnWhite(Texture2D texture)
        {
            Color[] pixels = texture.GetPixels();

            for (int i = 0; i < pixels.Length; i++)
            {
                Color c = pixels[i];
                // Blends each pixel over white by its alpha: red (1, 0, 0) at alpha .5 gives (1,
                // .5, .5, 1).
                pixels[i] = new Color(c.r * c.a + 1 - c.a, c.g * c.a + 1 - c.a, c.b * c.a + 1 - c.a, 1);
            }

            texture.SetPixels(pixels);
        }

        /// <summary>
        /// Cuts the white rows and columns around the picture (an all white picture is kept as it is)
        /// </summary>
        private static Texture2D DeleteWhiteEdges(Texture2D texture)
        {
            // The bounds start inverted so the first non-white pixel sets them; maxX stays -1 when
            // none is found.
            int minX = texture.width, minY = texture.height, maxX = -1, maxY = -1;

            for (int x = 0; x < texture.width; x++)
                for (int y = 0; y < texture.height; y++)
                {
                    Color c = texture.GetPixel(x, y);
                    // Alpha is not checked here; any channel below 1 counts as non-white.
                    if (c.r < 1 || c.g < 1 || c.b < 1)
                    {
                        minX = Mathf.Min(minX, x);
                        maxX = Mathf.Max(maxX, x);
                        minY = Mathf.Min(minY, y);
                        maxY = Mathf.Max(maxY, y);
                    }
                }

            if (maxX < 0)
                return texture;

            // Bounds are inclusive: non-white columns 10 to 19 give a width of 10.
            Texture2D cropped = new Texture2D(maxX - minX + 1, maxY - minY + 1);

            for (int x = 0; x < cropped.width; x++)
                for (int y = 0; y < cropped.height; y++)
                    cropped.SetPixel(x, y, texture.GetPixel(minX + x, minY + y));

            cropped.Apply();
            Destroy(texture);
            return cropped;
        }
    }
}
