/*
 * Builds a gradient skybox from the gradient field and installs it as the scene skybox.
 * GenerateSky, run from the context menu or by other code, makes a "Mobile/Skybox" material, gives
 * its four sides one shared vertical gradient texture and its up and down faces the gradient's end
 * colours, then assigns it to RenderSettings.skybox.
 */
using UnityEngine;

namespace BrameRel.Environment
{
    public class GradientSky : MonoBehaviour
    {
        /// <summary>
        /// Stays null until GenerateSky runs; each run replaces it with a new material.
        /// </summary>
        private Material skyMaterial = null;

        public Material SkyMaterial
        {
            get
            {
                return skyMaterial;
            }
        }

        public Gradient gradient = null;
        
        private void Start()
        {
        }

        [ContextMenu("Generate Sky")]
        public void GenerateSky()
        {
            var skyboxShader = Shader.Find("Mobile/Skybox");
            skyMaterial = new Material(skyboxShader);
            
            // The gradient field must be assigned first, since each texture below reads it.
            Texture[] textures = new Texture[3];
            textures[0] = CreateGradientTexture(2, 1024, gradient); // sides
            // Gradient time 0 goes up and 1 goes down, matching the side texture's top and bottom
            // rows.
            textures[1] = CreateSolidTexture(16, 16, gradient.Evaluate(0)); // up
            textures[2] = CreateSolidTexture(16, 16, gradient.Evaluate(1)); // down

            
            skyMaterial.SetTexture("_FrontTex" , textures[0] );
            skyMaterial.SetTexture("_BackTex"  , textures[0] );
            skyMaterial.SetTexture("_LeftTex"  , textures[0] );
            skyMaterial.SetTexture("_RightTex" , textures[0] );
            skyMaterial.SetTexture("_UpTex"    , textures[1] );
            skyMaterial.SetTexture("_DownTex"  , textures[2] );
            
            RenderSettings.skybox = skyMaterial;
        }

        private static Texture2D CreateSolidTexture(int w, int h, Color color)
        {
            var texture = new Texture2D(w,h, TextureFormat.RGB24, false);
            texture.wrapMode = TextureWrapMode.Clamp;
            texture.filterMode = FilterMode.Point;
            Color[] pixels = new Color[w*h];
            for(int i=0; i < w*h; i++)
            {
                pixels[i] = color;
            }
            texture.SetPixels(pixels);
            texture.Apply();
            return texture;
        }

        private static Texture2D CreateGradientTexture(int w, int h, Gradient gradient)
        {
            var texture = new Texture2D(w, h, TextureFormat.RGB24, false);
            texture.wrapMode = TextureWrapMode.Clamp; 
            texture.filterMode = FilterMode.Point;
            texture.anisoLevel = 1;
            Color[] pixels = new Color[w * h]; 
            for (int j = 0; j < h; j++)
            {
                // SetPixels fills rows bottom to top, so with h = 1024 row 0 gets t = 1 and top
                // row 1023 gets t ≈ 0.001.
                float t = 1.0f - ((float) j / (float) h);
                Color color = gradient.Evaluate(t);
                for (int i = 0; i < w; i++)
                {
                    // A row's w pixels share one colour, so the texture varies only vertically.
                    pixels[i + (j * w)] = color;
                }
            }
            texture.SetPixels(pixels);
            texture.Apply();
            return texture;
        }
    }
}
