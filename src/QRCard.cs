/*
 * Encodes a URL as a 256-by-256 QR matrix with ZXing, paints each cell as a black or white pixel
 * of a texture, and shows that texture as the card's sprite; Close destroys the card.
 */
using UnityEngine;
using UnityEngine.UI;
using ZXing;
using ZXing.Common;
using ZXing.QrCode;

/// <summary>
/// Modal card with the QR code of the room invite.
/// </summary>
public class QRCard : MonoBehaviour
{
    public Image qrImage;

    private int size = 256;

    public void UpdateCard(string url)
    {
        BitMatrix matrix = new QRCodeWriter().encode(url, BarcodeFormat.QR_CODE, size, size);
        Texture2D texture = new Texture2D(size, size);

        for (int x = 0; x < size; x++)
        {
            for (int y = 0; y < size; y++)
            {
                texture.SetPixel(x, y, matrix[x, y] ? Color.black : Color.white);
            }
        }

        texture.Apply();
        qrImage.sprite = Sprite.Create(texture, new Rect(0, 0, size, size), new Vector2(0.5f, 0.5f));
    }

    public void Close()
    {
        Destroy(this.gameObject);
    }
}
