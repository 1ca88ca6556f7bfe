/*
 * Serves a QR code, optionally with a logo, as a PNG. OnInit maps the requested logo path and
 * checks it against the application root. It then draws the code with FPCode.CreateQRCode and
 * writes the PNG bytes.
 */
using System;
using System.IO;
using System.Web.UI;
using System.Drawing;
using System.Drawing.Imaging;

using FangPage.MVC;
using FangPage.Common;

namespace FP_Code.Controller
{
    /// <summary>
    /// 功能：图片二维码
    /// </summary>
    public class qrcode : Page
    {
        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            int width = FPRequest.GetInt("width");
            int height = FPRequest.GetInt("height");
            string content = FPRequest.GetString("content");
            string logo = FPFile.GetMapPath(FPRequest.GetString("logo"));
            // A logo path that resolves outside the application folder is replaced by the mapped
            // empty path.
            if (!IsInApplication(logo))
            {
                logo = FPFile.GetMapPath("");
            }
            int margin = FPRequest.GetInt("margin", -1);
            int logoop = FPRequest.GetInt("logoop");
            Image img;
            if (content != "")
            {
                img = FPCode.CreateQRCode(content, logo, width, height, margin, logoop);
            }
            else
            {
                // Empty content gives a blank 200x200 bitmap instead of calling CreateQRCode.
                img = new Bitmap(200, 200);
            }
            MemoryStream ms = new MemoryStream();
            img.Save(ms, ImageFormat.Png);
            img.Dispose();
            byte[] result = ms.ToArray();
            Response.ClearContent();
            Response.ContentType = "image/png";
            Response.BinaryWrite(result);
        }

        private bool IsInApplication(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return true;
            }
            try
            {
                string root = Path.GetFullPath(Request.PhysicalApplicationPath);
                // The trailing separator stops sibling folders from matching: root C:\site becomes
                // C:\site\, so C:\site2\a.png fails the prefix test.
                if (!root.EndsWith(Path.DirectorySeparatorChar.ToString()))
                {
                    root += Path.DirectorySeparatorChar;
                }
                string full = Path.GetFullPath(path);
                return full.StartsWith(root, StringComparison.OrdinalIgnoreCase);
            }
            catch (Exception)
            {
                // Any path that Path.GetFullPath cannot resolve is rejected.
                return false;
            }
        }


    }
}
