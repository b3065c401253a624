// Writes a Gartezo sign, a dynamic Gartezo image and a QR code into a folder.
// Usage: ImageExample <hex-payload> <qr-text> <output-folder>
using System;
using System.IO;
using TorsaRel.Image.Exceptions;
using TorsaRel.Image.Generators;

if (args.Length != 3)
{
    Console.Error.WriteLine("usage: ImageExample <hex-payload> <qr-text> <output-folder>");
    return 2;
}

Directory.CreateDirectory(args[2]);
var sdk = new ImageGeneratorSDK();
try
{
    // Only the sign gets its input cut to the first 200 characters, while the dynamic image below
    // gets the full payload. Both use a square size of 8.
    using (var sign = sdk.GenerateGartezoSign(8, args[0].Length <= 200 ? args[0] : args[0].Substring(0, 200)))
    {
        sign.SaveImage(Path.Combine(args[2], "sign.png"));
    }
    using (var dynamic = sdk.GenerateDynamicGartezoImage(8, args[0], true))
    {
        dynamic.SaveImage(Path.Combine(args[2], "dynamic.png"));
    }
    // 400 is passed as the image size and 2 as the error-correction level.
    using (var qrCode = sdk.GenerateBWQRCode(400, args[1], 2))
    {
        qrCode.SaveImage(Path.Combine(args[2], "qrcode.png"));
    }
}
catch (ImageGeneratorSDKException e)
{
    // The first SDK failure skips any images not yet written, prints its error code and exits with
    // 1. Files already saved stay in the folder.
    Console.Error.WriteLine("error " + e.ErrorCode);
    return 1;
}

Console.WriteLine("wrote sign.png, dynamic.png and qrcode.png to " + args[2]);
return 0;
