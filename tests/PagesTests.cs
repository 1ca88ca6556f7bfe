/*
 * Starts a FastCGI Mono server and nginx on the site root once for the test class, waits until
 * qrcode.aspx answers, then fetches the barcode and QR pages over HTTP and decodes the returned
 * images with ZXing. The tests check image size, decoded format and text, and whether a red logo
 * file written beside the site appears at the image centre.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Net;
using System.Threading;
using Xunit;
using ZXing;

public class Site : IDisposable
{
    public static readonly string Root = Path.GetFullPath("../../../..");
    readonly Process fastcgi = Process.Start("fastcgi-mono-server4", "/applications=/:" + Root + " /socket=tcp:127.0.0.1:9000");
    readonly Process nginx = Process.Start("nginx", "-p " + Root + " -c nginx.conf");

    public Site()
    {
        // The page is retried once a second, and the filter lets the WebException escape only once
        // i reaches 60, so startup gets about a minute before the fixture fails.
        for (int i = 0; ; i++)
        {
            try { Get("qrcode.aspx"); return; }
            catch (WebException) when (i < 60) { Thread.Sleep(1000); }
        }
    }

    /// <summary>
    /// A response that is not an image makes the Bitmap constructor throw, which fails the test.
    /// </summary>
    public static Bitmap Get(string query) => new Bitmap(new MemoryStream(new WebClient().DownloadData("http://127.0.0.1:8080/" + query)));

    public void Dispose() { fastcgi.Kill(); nginx.Kill(); }
}

public class PagesTests : IClassFixture<Site>
{
    static Result Read(Bitmap image) => new BarcodeReader().Decode(image);

    static int Centre(Bitmap image) => image.GetPixel(image.Width / 2, image.Height / 2).ToArgb();

    /// <summary>
    /// Writes a solid red 40x40 image at the given path under the site root and requests the page
    /// with that path as the logo. The file is deleted even if the request throws.
    /// </summary>
    static Bitmap WithLogo(string query, string logo)
    {
        string path = Path.Combine(Site.Root, logo);
        Bitmap image = new Bitmap(40, 40);
        Graphics.FromImage(image).Clear(Color.Red);
        image.Save(path);
        try { return Site.Get(query + "&logo=" + logo); }
        finally { File.Delete(path); }
    }

    [Fact]
    public void BarcodeDrawsContentInFormatAndSize()
    {
        Bitmap image = Site.Get("barcode.aspx?content=5901234123457&type=ean_13&width=300&height=100");
        Assert.Equal(new Size(300, 100), image.Size);
        Result result = Read(image);
        Assert.Equal(BarcodeFormat.EAN_13, result.BarcodeFormat);
        Assert.Equal("5901234123457", result.Text);
    }

    [Fact]
    public void QrcodeDrawsContentWithLogo()
    {
        Bitmap image = WithLogo("qrcode.aspx?width=300&content=" + Uri.EscapeDataString("二维码 ü"), "test-logo.png");
        Assert.Equal("二维码 ü", Read(image).Text);
        Assert.Equal(Color.Red.ToArgb(), Centre(image));
    }

    [Fact]
    public void QrcodeLeavesOutsideLogoAndEmptyContent()
    {
        // This logo path points one folder above the site root, so a red centre would mean the
        // page drew a file from outside the site.
        Assert.NotEqual(Color.Red.ToArgb(), Centre(WithLogo("qrcode.aspx?content=x", "../test-logo.png")));
        Bitmap blank = Site.Get("qrcode.aspx");
        Assert.Equal(new Size(200, 200), blank.Size);
        Assert.Null(Read(blank));
    }
}
