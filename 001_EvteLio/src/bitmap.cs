/*
 * Wraps a row-major pixel array with its width and height. Pixel lookups clamp coordinates to the
 * nearest edge.
 */
using UnityEngine;

internal class BitString  {

	public int len;
	public int val;
}

public class BitmapData {

	public BitmapData(UnityEngine.Color[] _pixels, int _width, int _height){
		height = _height;
		width = _width;
		pixels = _pixels;
	}
	
	public BitmapData(Texture2D texture){
		height = texture.height;
		width = texture.width;
		pixels = texture.GetPixels();
	}
	
	public Color getPixelColor(int x, int y) {

		// Clamping example: on a 4x3 bitmap, (5,-1) becomes (3,0), which is index 3.
		if (x >= width) x = width - 1;
		if (y >= height) y = height - 1;
		if (x < 0) x = 0;
		if (y < 0) y = 0;


		return pixels[y * width + x];
	}
	private Color[] pixels;
	public int width;
	public int height;

}
