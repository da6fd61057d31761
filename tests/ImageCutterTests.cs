/*
 * Checks the ImageCutter control hosted in a shown 200x100 form, and the GeomHelper geometry
 * routines. The test picture is 400x200 at 300 dpi with a red left half and blue right half, so a
 * pixel's colour tells which half of the image a point came from. ClipRect is expressed as
 * fractions of the image, with 0,0,1,1 meaning the whole picture.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Forms;
using ALVITIA.Common.ImageCutter;
using Xunit;

namespace ALVITIA.Tests
{
    public class ImageCutterTests
    {
        // 400x200 at 300 dpi: red left half, blue right half
        private static Bitmap Picture()
        {
            var bmp = new Bitmap(400, 200);
            // 300 dpi lets the cut image be checked for keeping the source resolution.
            bmp.SetResolution(300, 300);
            using (var g = Graphics.FromImage(bmp))
            {
                g.FillRectangle(Brushes.Red, 0, 0, 200, 200);
                g.FillRectangle(Brushes.Blue, 200, 0, 200, 200);
            }
            return bmp;
        }

        private static void InForm(Action<ImageCutter> test)
        {
            // The 200x100 client area has the picture's 2:1 aspect, so the thumbnail fills it at
            // half scale.
            using (var form = new Form { ClientSize = new Size(200, 100) })
            {
                var cutter = new ImageCutter { Dock = DockStyle.Fill };
                form.Controls.Add(cutter);
                form.Show();
                test(cutter);
            }
        }

        [Fact]
        public void CutterShowsThumbnailAndCutsAtImageResolution()
        {
            InForm(cutter =>
            {
                // Mono's libgdiplus reads BMP and JPEG at 0 dpi and cannot copy a PNG's properties: a GIF here
                var file = Path.GetTempFileName() + ".gif";
                Picture().Save(file, ImageFormat.Gif);
                // Loading a file sets Image and resets the clip to the whole picture.
                cutter.ImageFile = file;
                Assert.Equal(new Size(400, 200), cutter.Image.Size);
                Assert.Equal(new RectangleF(0, 0, 1, 1), cutter.ClipRect);

                var shot = new Bitmap(200, 100);
                cutter.DrawToBitmap(shot, new Rectangle(0, 0, 200, 100));
                var image = (Bitmap)cutter.Image;
                // At half scale a control point maps to twice its coordinates: (50,50) to
                // (100,100) in the red half, (150,50) to (300,100) in the blue.
                Assert.Equal(image.GetPixel(100, 100), shot.GetPixel(50, 50));
                Assert.Equal(image.GetPixel(300, 100), shot.GetPixel(150, 50));
                // Makes sure the two samples differ, so matching them above proves something was
                // drawn.
                Assert.NotEqual(image.GetPixel(100, 100), image.GetPixel(300, 100));
                // the clip rectangle's upper-left marker
                Assert.Equal(Color.Red.ToArgb(), shot.GetPixel(3, 3).ToArgb());
                // a resize keeps the file the image came from
                cutter.FindForm().ClientSize = new Size(100, 50);
                // Shrinking and restoring the form makes the control redo its thumbnail; ImageFile
                // must survive that.
                cutter.FindForm().ClientSize = new Size(200, 100);
                Assert.Equal(file, cutter.ImageFile);

                cutter.Image = Picture();
                // Right half and top half: x from 0.5, width 0.5, height 0.5 of the image.
                cutter.ClipRect = new RectangleF(0.5f, 0, 0.5f, 0.5f);
                Assert.Equal(new RectangleF(0.5f, 0, 0.5f, 0.5f), cutter.ClipRect);
                var cut = (Bitmap)cutter.CuttedImage;
                // 0.5 of 400 by 0.5 of 200 gives 200x100.
                Assert.Equal(new Size(200, 100), cut.Size);
                Assert.Equal(300, cut.HorizontalResolution);
                // Pixel (100,50) of the cut lies at (300,50) in the source, inside the blue half.
                Assert.Equal(Color.Blue.ToArgb(), cut.GetPixel(100, 50).ToArgb());

                cutter.ClipAspect = 1;
                var clip = cutter.ClipRect;
                // Aspect 1 is square in image pixels, so width fraction times 400 equals height
                // fraction times 200; both sides are halved here.
                Assert.Equal(clip.Width * 200, clip.Height * 100, 0);
                // the designer saves a set aspect of 0.75
                cutter.ClipAspect = 0.75;
                // ShouldSerializeValue true means the designer would write the property out.
                Assert.True(TypeDescriptor.GetProperties(cutter)["ClipAspect"].ShouldSerializeValue(cutter));
            });
        }

        [Fact]
        public void MissingOrEmptyImageFileIsRefused()
        {
            InForm(cutter =>
            {
                // A path that does not exist is refused with FileNotFoundException.
                Assert.Throws<FileNotFoundException>(() => cutter.ImageFile = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".png"));
                // GetTempFileName creates an empty file, which is no image, so setting it throws
                // IOException.
                Assert.Throws<IOException>(() => cutter.ImageFile = Path.GetTempFileName());
                cutter.ImageFile = null;
                // With no image there is nothing to cut.
                Assert.Throws<InvalidOperationException>(() => cutter.CuttedImage);
            });
        }

        [Fact]
        public void GeomHelperFitsAndTranslatesRectangles()
        {
            // Zoom fits the first size into the second keeping its aspect: 100x50 in 40x40 gives
            // 40x20; with false a smaller size stays as is, with true it is enlarged, and a zero
            // side throws.
            Assert.Equal(new Size(40, 20), GeomHelper.Zoom(new Size(100, 50), new Size(40, 40), false));
            Assert.Equal(new Size(10, 5), GeomHelper.Zoom(new Size(10, 5), new Size(40, 40), false));
            Assert.Equal(new Size(40, 20), GeomHelper.Zoom(new Size(10, 5), new Size(40, 40), true));
            Assert.Throws<NotSupportedException>(() => GeomHelper.Zoom(new Size(0, 5), new Size(40, 40), true));

            // CutForAspect keeps the origin and trims the longer side: aspect 1 gives 50x50,
            // aspect 4 as width over height gives 100x25.
            Assert.Equal(new Rectangle(0, 0, 50, 50), GeomHelper.CutForAspect(new Rectangle(0, 0, 100, 50), 1));
            Assert.Equal(new Rectangle(0, 0, 100, 25), GeomHelper.CutForAspect(new Rectangle(0, 0, 100, 50), 4));

            // InscribeRect shifts a rectangle back inside the bounds: 90+20 overruns 100, so it
            // moves to 80; a minimum size first grows it to 30x30, giving 70; a minimum larger
            // than the bounds throws.
            Assert.Equal(new Rectangle(80, 80, 20, 20), GeomHelper.InscribeRect(new Rectangle(90, 90, 20, 20), new Rectangle(0, 0, 100, 100), Size.Empty));
            Assert.Equal(new Rectangle(70, 70, 30, 30), GeomHelper.InscribeRect(new Rectangle(90, 90, 20, 20), new Rectangle(0, 0, 100, 100), new Size(30, 30)));
            Assert.Throws<ArgumentException>(() => GeomHelper.InscribeRect(new Rectangle(0, 0, 20, 20), new Rectangle(0, 0, 10, 10), new Size(30, 30)));

            var area = new Rectangle(10, 10, 100, 50);
            // TransRect maps between pixels and fractions of an area: (60-10)/100, (35-10)/50,
            // 50/100 and 25/50 are all 0.5, and the reverse call gives the pixels back.
            Assert.Equal(new RectangleF(0.5f, 0.5f, 0.5f, 0.5f), GeomHelper.TransRect(new Rectangle(60, 35, 50, 25), area));
            Assert.Equal(new Rectangle(60, 35, 50, 25), GeomHelper.TransRect(new RectangleF(0.5f, 0.5f, 0.5f, 0.5f), area));

            // GetPointOnEdge gives where the line from the rectangle's centre (50,50) to an
            // outside point crosses the edge, and null for a point inside.
            Assert.Equal(new Point(100, 50), GeomHelper.GetPointOnEdge(new Point(200, 50), new Rectangle(0, 0, 100, 100)));
            Assert.Equal(new Point(50, 0), GeomHelper.GetPointOnEdge(new Point(50, -70), new Rectangle(0, 0, 100, 100)));
            Assert.Null(GeomHelper.GetPointOnEdge(new Point(60, 50), new Rectangle(0, 0, 100, 100)));
        }
    }
}
