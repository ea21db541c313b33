/*
 * Checks how photos flow through a project line's data entry: images taken with the camera or
 * picked from files are turned upright by their EXIF orientation, fitted, listed, deleted or
 * discarded, and then uploaded as attachments of the chosen line, which the records service then
 * holds. The test images are generated JPEGs with a red top-left quarter, so checking a pixel
 * reveals any rotation. They are written to temporary files that the phone's file commands open.
 * The page's private resizer is also called directly, through reflection, on a page built without
 * its constructor.
 */
using System.Reflection;
using System.Runtime.CompilerServices;
using GarraBex.Views;
using SkiaSharp;
using Xunit;

public class PhotoTests
{
    /// <summary>A JPEG whose top-left quarter is red and the rest blue, with an EXIF orientation tag when orientation > 0.</summary>
    private static byte[] Jpeg(int width, int height, int orientation = 0)
    {
        using var bitmap = new SKBitmap(width, height);
        using (var canvas = new SKCanvas(bitmap))
        {
            canvas.Clear(SKColors.Blue);
            canvas.DrawRect(0, 0, width / 4, height / 4, new SKPaint { Color = SKColors.Red });
        }
        var jpeg = SKImage.FromBitmap(bitmap).Encode(SKEncodedImageFormat.Jpeg, 90).ToArray();
        if (orientation == 0)
            return jpeg;
        byte[] exif = { 0xFF, 0xE1, 0, 34, (byte)'E', (byte)'x', (byte)'i', (byte)'f', 0, 0, (byte)'M', (byte)'M', 0, 42, 0, 0, 0, 8,
            0, 1, 0x01, 0x12, 0, 3, 0, 0, 0, 1, 0, (byte)orientation, 0, 0, 0, 0, 0, 0 };
        // Inserts the segment right after the two-byte JPEG start-of-image marker, so it comes
        // before the encoder's own segments.
        return jpeg.Take(2).Concat(exif).Concat(jpeg.Skip(2)).ToArray();
    }

    private static string Saved(byte[] bytes)
    {
        // A new GUID on each call gives each photo its own file name.
        var path = Path.Combine(Path.GetTempPath(), $"garrabex-photo-{Guid.NewGuid():N}.jpg");
        File.WriteAllBytes(path, bytes);
        return path;
    }

    /// <summary>
    /// The thresholds are loose because JPEG compression shifts pure colours.
    /// </summary>
    private static bool IsRed(SKColor c) => c.Red > 200 && c.Blue < 80;

    private static byte[] Resized(byte[] input)
    {
        // Built without running its constructor, so no UI is needed to reach the instance method.
        var page = (ProjectDetailPage)RuntimeHelpers.GetUninitializedObject(typeof(ProjectDetailPage));
        var resize = typeof(ProjectDetailPage).GetMethod("ResizeAndCompressImageAsync", BindingFlags.Instance | BindingFlags.NonPublic)!;
        // Blocks on the returned task; the two 1600 arguments are the bounds the fitted-size
        // assertions below expect.
        using var output = ((Task<Stream>)resize.Invoke(page, new object[] { new MemoryStream(input), 1600, 1600, 85 })!).GetAwaiter().GetResult();
        using var bytes = new MemoryStream();
        output.CopyTo(bytes);
        return bytes.ToArray();
    }

    private static void TakePicture(TestPhone phone, byte[] photo)
    {
        phone.Tap("Images");
        phone.Tap("Take Picture");
        phone.Do(Saved(photo));
    }

    /// <summary>A new phone with line 1 of project 102 tapped, so Data Entry shows it.</summary>
    private static TestPhone TapFirstLine()
    {
        var phone = new TestPhone();
        phone.Do("go ProjectDetailPage?projectId=102&mode=inventory");
        phone.Pick("tabs", 1);
        phone.Pick("list", 0);
        return phone;
    }

    /// <summary>Opens Images for line 1 of project 102 and takes the photo with the camera.</summary>
    private static TestPhone TakePictureForFirstLine(byte[] photo)
    {
        var phone = TapFirstLine();
        TakePicture(phone, photo);
        return phone;
    }

    [Fact]
    public void Images_TakenAndPickedForALine_AreResizedAndUploadedForIt()
    {
        using var phone = TakePictureForFirstLine(Jpeg(400, 200, orientation: 6));
        phone.Tap("Select Images");
        // The picker takes several file paths in one command, separated by semicolons; together
        // with the camera photo this makes three images.
        var picked = phone.Do(Saved(Jpeg(3000, 2000)) + ";" + Saved(Jpeg(50, 50)));
        Assert.Contains("3 image(s)", picked);
        // Taps the element four past the first Delete; the attachments stored afterwards show that
        // this removed the 50 by 50 pick, leaving the camera photo and the large one.
        Assert.Contains("2 image(s)", phone.Do($"tap {phone.Number("(Delete)") + 4}"));

        phone.Tap("Save Images");
        Assert.Contains("Room 1\nForklift\nPhotos: 2", phone.Pick("tabs", 1));
        var line = TestPhone.Stored(102).AppraisalLines[0];
        using var upright = SKBitmap.Decode(line.AppraisalAttachments[0].Data);
        // Orientation 6 turns the 400 by 200 photo a quarter turn clockwise to 200 by 400, which
        // carries the red top-left quarter to the top right, hence red at x 190 and not at x 10.
        Assert.Equal((200, 400), (upright.Width, upright.Height));
        Assert.True(IsRed(upright.GetPixel(190, 10)) && !IsRed(upright.GetPixel(10, 10)));
        using var fitted = SKBitmap.Decode(line.AppraisalAttachments[1].Data);
        // 3000 by 2000 scaled by 1600/3000 gives 1600 by 1066.67, which ends up as 1066.
        Assert.Equal((1600, 1066), (fitted.Width, fitted.Height));
    }

    [Fact]
    public void Images_ClosedOrTappedAway_UploadNothing()
    {
        using var phone = TakePictureForFirstLine(Jpeg(40, 40));
        Assert.Contains("*Data Entry*", phone.Tap("Close"));
        phone.Tap("Images");
        // Tapping the backdrop outside the images view also dismisses it without saving.
        Assert.Contains("*Data Entry*", phone.Tap("tap area BoxView"));
        Assert.Contains("Forklift\nPhotos: 0", phone.Pick("tabs", 1));
    }

    [Fact]
    public void SaveLine_AfterSavingPhotos_KeepsTheLinesFieldsAndItsPhotos()
    {
        using var phone = TakePictureForFirstLine(Jpeg(40, 40));
        phone.Tap("Save Images");
        phone.Tap("Save Line");
        var line = TestPhone.Stored(102).AppraisalLines[0];
        Assert.Equal(("Room 1", "Forklift", 1), (line.Location, line.Description, line.AppraisalAttachments.Count));
    }

    [Fact]
    public void Images_InAProjectWithNoLineChosen_AreRefusedRatherThanSentToTheLastTappedLine()
    {
        using var phone = TapFirstLine();
        // Leaves the project and opens another without tapping any line, so the line tapped
        // earlier in 102 must not receive the upload.
        phone.Do("back");
        phone.Do("go ProjectDetailPage?projectId=101&mode=resale");
        phone.Pick("tabs", 2);
        TakePicture(phone, Jpeg(40, 40));
        Assert.Contains("Upload failed", phone.Tap("Save Images"));
        Assert.All(TestPhone.Stored(102).AppraisalLines, l => Assert.Empty(l.AppraisalAttachments));
    }

    [Fact]
    public void Resize_TurnsByExifOrientation_FitsLargePhotos_KeepsSmallOnes_AndPassesOtherBytes()
    {
        using (var turned = SKBitmap.Decode(Resized(Jpeg(40, 20, orientation: 8))))
        {
            Assert.Equal((20, 40), (turned.Width, turned.Height));
            // Orientation 8 turns 40 by 20 a quarter turn counter-clockwise to 20 by 40, moving
            // the red corner to the bottom left.
            Assert.True(IsRed(turned.GetPixel(2, 38)));
        }
        // 2000 by 4000 scaled by 1600/4000, which is 0.4, gives 800 by 1600.
        using (var fitted = SKBitmap.Decode(Resized(Jpeg(2000, 4000))))
            Assert.Equal((800, 1600), (fitted.Width, fitted.Height));
        using (var small = SKBitmap.Decode(Resized(Jpeg(120, 90))))
            Assert.Equal((120, 90), (small.Width, small.Height));
        var notAnImage = "just text"u8.ToArray();
        // Bytes that do not decode as an image come back unchanged.
        Assert.Equal(notAnImage, Resized(notAnImage));
    }
}
