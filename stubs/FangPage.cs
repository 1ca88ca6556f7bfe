// Stand-in for the FangPage framework, only the called members; ZXing.Net draws.
using System;
using System.Drawing;
using System.IO;
using System.Web;
using ZXing;
using ZXing.Common;
using ZXing.QrCode;
using ZXing.QrCode.Internal;

namespace FangPage.Common
{
    public class FPRequest
    {
        public static string GetString(string name)
        {
            return HttpContext.Current.Request.QueryString[name] ?? "";
        }

        public static int GetInt(string name, int defaultValue = 0)
        {
            int value;
            return int.TryParse(GetString(name), out value) ? value : defaultValue;
        }
    }

    public class FPFile
    {
        public static string GetMapPath(string path)
        {
            return Path.Combine(HttpContext.Current.Request.PhysicalApplicationPath, path.TrimStart('/', '\\'));
        }
    }
}

namespace FangPage.MVC
{
    public class FPCode
    {
        public static Image CreateBarCode(string content, string type, int width, int height)
        {
            BarcodeFormat format;
            if (!Enum.TryParse(type, true, out format))
            {
                format = BarcodeFormat.CODE_128;
            }
            return new BarcodeWriter { Format = format, Options = new EncodingOptions { Width = width, Height = height > 0 ? height : 60 } }.Write(content);
        }

        public static Image CreateQRCode(string content, string logo, int width, int height, int margin, int logoop)
        {
            width = width > 0 ? width : height > 0 ? height : 200;
            bool hasLogo = File.Exists(logo);
            QrCodeEncodingOptions options = new QrCodeEncodingOptions { CharacterSet = "UTF-8", Width = width, Height = height > 0 ? height : width };
            if (margin >= 0)
            {
                options.Margin = margin;
            }
            options.ErrorCorrection = hasLogo ? ErrorCorrectionLevel.H : ErrorCorrectionLevel.L;
            Bitmap code = new BarcodeWriter { Format = BarcodeFormat.QR_CODE, Options = options }.Write(content);
            if (hasLogo)
            {
                int side = Math.Min(code.Width, code.Height) / 5;
                using (Image source = Image.FromFile(logo))
                using (Bitmap mark = new Bitmap(source, side, side))
                using (Graphics g = Graphics.FromImage(code))
                {
                    // libgdiplus ignores a ColorMatrix's alpha: set the pixels' own.
                    for (int x = 0; logoop > 0 && logoop < 100 && x < side; x++)
                    {
                        for (int y = 0; y < side; y++)
                        {
                            Color c = mark.GetPixel(x, y);
                            mark.SetPixel(x, y, Color.FromArgb(c.A * logoop / 100, c));
                        }
                    }
                    g.DrawImage(mark, (code.Width - side) / 2, (code.Height - side) / 2, side, side);
                }
            }
            return code;
        }
    }
}
