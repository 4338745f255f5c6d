// Stand-in for the QR scanner asset's decode controller. Scan(text) stands in for the camera:
// it raises onQRScanFinished with the text a real scan would have read.
using UnityEngine;

public class QRCodeDecodeController : MonoBehaviour
{
    public delegate void QRScanFinished(string str);
    public event QRScanFinished onQRScanFinished;

    public void Scan(string text)
    {
        if (onQRScanFinished != null) onQRScanFinished(text);
    }
}
