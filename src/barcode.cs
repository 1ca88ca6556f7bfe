/*
 * Serves a barcode as a PNG image. OnInit reads width, height, content and type from the request
 * and has FPCode.CreateBarCode draw the image. It then encodes the image into a memory buffer and
 * writes those bytes as the response body.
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
    /// 功能：图片条形码
    /// </summary>
    public class barcode : Page
    {
        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            int width = FPRequest.GetInt("width");
            int height = FPRequest.GetInt("height");
            string content = FPRequest.GetString("content");
            string type = FPRequest.GetString("type");

            Image img = FPCode.CreateBarCode(content, type, width, height);
            MemoryStream ms = new MemoryStream();
            img.Save(ms, ImageFormat.Png);
            img.Dispose();
            byte[] result = ms.ToArray();
            // Clears any content already buffered so the PNG bytes are the only body.
            Response.ClearContent();
            Response.ContentType = "image/png";
            Response.BinaryWrite(result);
        }


    }
}
