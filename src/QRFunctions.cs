/*
 * Renders text as a QR code texture using ZXing and shows it on a UI RawImage.
 */
using UnityEngine;
using ZXing;
using ZXing.QrCode;
using UnityEngine.UI;

public class QRFunctions : MonoBehaviour {

	// Start is called before the first frame update
	void Start() {

	}

	/// <summary>
	/// The writer returns one Color32 per pixel, width times height entries in total.
	/// </summary>
	private static Color32[] Encode(string textForEncoding, int width, int height) {
		var writer = new BarcodeWriter {
			Format = BarcodeFormat.QR_CODE,
			Options = new QrCodeEncodingOptions {
				Height = height,
				Width = width
			}
		};
		return writer.Write(textForEncoding);
	}

	public Texture2D generateQR(string text) {
		// The texture size must match the encoded size, since SetPixels32 needs exactly 256 times
		// 256 pixels, which is 65536. Apply then uploads the pixels.
		var encoded = new Texture2D(256, 256, TextureFormat.RGBA32, false);
		var color32 = Encode(text, 256, 256);
		encoded.SetPixels32(color32);
		encoded.Apply();
		return encoded;
	}

	/// <summary>
	/// Each call builds a new texture and assigns it to the image.
	/// </summary>
	public void GenerateQRForScore(string scoreIdCallback, ref RawImage qr) {
		Texture2D tx = generateQR(scoreIdCallback);
		qr.texture = tx;
	}
}
