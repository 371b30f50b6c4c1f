/*
 * Builds a material for a 92 by 46 number plate that shows a race number as two digits. The
 * texture is first filled with a colour sampled from the font sheet. Then two glyph blocks are
 * copied from the sheet row picked by fontIndex, tens digit on the left and units on the right.
 */
using UnityEngine;

public class NumberPlateGenerator
{
    private const string numbersTexturePath = "PaintShop/NumberPlates/Numbers";
	private const string defaultShader = "Mobile/Diffuse";

	private const int texSize = 92;
	private const int texSizeV = 46;

	public static Material GenerateNumberPlateMaterial(int raceNumber, int fontIndex) {
		const int letterWidth = texSizeV;
		const int letterHeight = 42;
		// Clamping keeps exactly two digits, so 7 is drawn as 0 then 7.
		raceNumber = Mathf.Clamp(raceNumber, 0, 99);

		//Create material
		Material plateMaterial = new Material(Shader.Find(defaultShader));
		Texture2D generatedTexture = new Texture2D(texSize, texSizeV, TextureFormat.RGB24, true);
		generatedTexture.anisoLevel = 4;
		generatedTexture.filterMode = FilterMode.Trilinear;

		Texture2D fontTexture = Resources.Load<Texture>(numbersTexturePath) as Texture2D;
		//Find erasure color.
		Color numberPlateGreen = fontTexture.GetPixel(1, fontTexture.height - (fontIndex * letterHeight + 30));

		//Prepare canvas
		for (int y = 0; y < texSizeV; y++) {
			for (int x = 0; x < texSize; x++) {
				generatedTexture.SetPixel(x, y, numberPlateGreen); //set full canvas
			}
		}

		//Split 
		int[] digits = new int[] { Mathf.FloorToInt(raceNumber / 10), raceNumber - Mathf.FloorToInt(raceNumber / 10) * 10 };

		int destX = generatedTexture.width / 2 - letterWidth;
		int destY = generatedTexture.height / 2 - letterHeight / 2;

		//Paint both numbers
		foreach (int digit in digits) {
			// Font rows are counted down from the top because pixel y starts at the bottom. For
			// fontIndex 1, the block starts at height - 84.
			Color[] letter = fontTexture.GetPixels(1 + (letterWidth * digit), fontTexture.height - (fontIndex * letterHeight) - letterHeight, letterWidth - 1, letterHeight);
			generatedTexture.SetPixels(destX, destY, letterWidth - 1, letterHeight, letter);

			destX = generatedTexture.width / 2;
		}

		generatedTexture.Apply();

		plateMaterial.mainTexture = generatedTexture;
		return plateMaterial;
	}
}
