/*
 * Shows the image of the currently highlighted blueprint on a material and records its Data and
 * validity, which the picker reads on confirm.
 */
using UnityEngine;
using System.IO;

namespace Brivenex.UserInterface.Blueprint.Preview
{
    public class Preview : MonoBehaviour
    {
        [SerializeField]
        public Blueprint Blueprint;
        [SerializeField]
        public Renderer PreviewRenderer;
        [SerializeField]
        public Material PreviewMaterial;
        [SerializeField]
        public Data Data;
        [SerializeField]
        public bool Valid;

        private Texture2D loadedTexture;

        public void Display(Data data, bool valid)
        {
            Data = data;

            // The new texture is assigned to the material before the old one is destroyed, so the
            // material never points at a destroyed texture. If the file is missing, the previous
            // image stays while Data and Valid still update.
            if (File.Exists(data.Path_Image))
            {
                byte[] bytes = File.ReadAllBytes(data.Path_Image);
                Texture2D texture = new Texture2D(2, 2);
                texture.LoadImage(bytes);
                PreviewMaterial.mainTexture = texture;
                if (loadedTexture != null)
                {
                    Destroy(loadedTexture);
                }
                loadedTexture = texture;
            }

            Valid = valid;
        }
    }
}
