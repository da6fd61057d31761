/*
 * Shows a picture scaled into the control and lets the user drag a frame over it to choose the
 * part to cut out. Setting Image or ImageFile runs SetUpCutting, which builds a RezThumbnail (a
 * scaled bitmap plus its drawing offset) and a RezClipRect (the frame in control pixels with two
 * square markers). If a frame already existed, its relative position is carried over. The mouse
 * handlers share the MovingCondition state: dragging the lower-right marker resizes the frame, and
 * dragging the upper-left marker or the interior moves it. After each drag step PositionClipRect
 * refits the frame to the thumbnail. ClipRect exchanges the frame in relative coordinates, and
 * CuttedImage scales those coordinates by the full image's width and height to copy out the
 * selected pixels.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;
using System.IO;
using System.Drawing.Design;
using System.Windows.Forms.Design;
using ALVITIA.Common.Properties;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;

namespace ALVITIA.Common.ImageCutter
{
    [ToolboxBitmap(typeof (Resources), "RezakIcon")]
    public class ImageCutter : Control
    {
        #region Private Consts

        /// <summary>
        /// Fill colour for both markers. OnPaint passes it to RezClipRect.DrawOn.
        /// </summary>
        private static readonly Color _markerColor = Color.Red;
        #endregion

        #region Private Structures

        /// <summary>
        /// Drag state. OnMouseDown sets it, OnMouseMove and OnPaint read it, and OnMouseUp clears
        /// IsMoving. It is a struct kept by value in the _moving field, so its members are assigned
        /// directly on that field.
        /// </summary>
        struct MovingCondition
        {
            public bool IsMoving;
            /// <summary>
            /// Frame as it was at the press. A move is computed from this value plus the pointer's
            /// offset from LastDownPoint, so every step is measured from the start of the drag and
            /// not from the previous step.
            /// </summary>
            public Rectangle ClipRectOnDown;
            public Point LastDownPoint;
            /// <summary>
            /// True when the press hit the upper-left marker or the interior, which means the frame
            /// is moved. False when it hit the lower-right marker, which means the frame is
            /// resized.
            /// </summary>
            public bool MovingUl;
        }
        #endregion

        #region Private Class

        // класс-обёртка для прямоугольника отсечения с маркерами
        class RezClipRect
        {
            private const int DefaultMarkersSize =10;
            Rectangle _mainRect;
            private int _markersSize = DefaultMarkersSize;

            /// <summary>
            /// Goes through the MarkerSize setter so that both marker rectangles get their square
            /// size. The field initializer alone would leave them zero-sized.
            /// </summary>
            public RezClipRect()
            {
                MarkerSize = DefaultMarkersSize;
            }

            /// <summary>
            /// The setter rebuilds both markers with the new edge length and then re-centres them
            /// on the frame's corners.
            /// </summary>
            int MarkerSize
            {
                get { return _markersSize; }
                set
                {
                    _markersSize = value;
                    ULMarker = new Rectangle(ULMarker.Location, new Size(MarkerSize, MarkerSize));
                    DRMarker = new Rectangle(DRMarker.Location, new Size(MarkerSize, MarkerSize));
                    SetMarkersPos();
                }
            }

            /// <summary>
            /// Rejects a negative width or height but accepts zero. Every assignment re-centres the
            /// markers, so they always follow the frame.
            /// </summary>
            public Rectangle MainRect
            {
                get { return _mainRect; }
                set
                {
                    if (value.Width < 0 || value.Height < 0)
                        throw new ArgumentException("Высота и ширина прямоугольника для отрезки должны быть положительными");
                    _mainRect = value;
                    SetMarkersPos();
                }
            }

            Rectangle DRMarker { get; set; }
            Rectangle ULMarker { get; set; }

            /// <summary>
            /// Centres each marker on a corner. For example, with MarkerSize 10 and a frame at
            /// (20,30) of size 100x50, UL is at (15,25) and DR is at (115,75), because Right is 120
            /// and Bottom is 80. The integer division rounds down for odd sizes.
            /// </summary>
            private void SetMarkersPos()
            {
                Point curPoint = new Point();
                curPoint.Y = _mainRect.Top - MarkerSize/2;
                curPoint.X = _mainRect.Left - MarkerSize/2;
                ULMarker = new Rectangle(curPoint, ULMarker.Size);
                curPoint = new Point();
                curPoint.Y = _mainRect.Bottom - MarkerSize/2;
                curPoint.X = _mainRect.Right - MarkerSize/2;
                DRMarker = new Rectangle(curPoint, DRMarker.Size);
            }


            /// <summary>
            /// Order matters: the markers overlap the frame's interior, so they are tested first.
            /// When a small frame makes both markers overlap, the lower-right marker wins.
            /// </summary>
            public ClipRectPointTypes DeterminePoint(Point pt)
            {
                if (DRMarker.Contains(pt))
                    return ClipRectPointTypes.OnDRMarker;

                if (ULMarker.Contains(pt))
                    return ClipRectPointTypes.OnULMarker;
                if (_mainRect.Contains(pt))
                    return ClipRectPointTypes.InsideClipRect;
                return ClipRectPointTypes.OusideClipRect;
            }

            /// <summary>
            /// The pen belongs to the caller, while the marker brush is created and disposed here
            /// for each call.
            /// </summary>
            public void DrawOn(Graphics g, Color markerColor, Pen p)
            {
                using (Brush markerBrush = new SolidBrush(markerColor))
                {
                    g.DrawRectangle(p, _mainRect);
                    g.FillRectangle(markerBrush, ULMarker);
                    g.FillRectangle(markerBrush, DRMarker);
                }
            }
        }

        /// <summary>
        /// Owns the scaled bitmap, so it must be disposed; SetUpCutting disposes the old one before
        /// replacing it.
        /// </summary>
        class RezThumbnail:IDisposable
        {
            private readonly Point _delta;
            private readonly Bitmap _thumbnail;

            public RezThumbnail(Image source, Rectangle target)
            {
                // The size of the rectangle returned here becomes the bitmap's size, and its
                // location becomes the offset the bitmap is drawn at.
                Rectangle zoomAndCenter = GeomHelper.ZoomAndCenter(source.Size, target);
                _thumbnail = new Bitmap(source, zoomAndCenter.Size);
                _delta = zoomAndCenter.Location;
            }

            /// <summary>
            /// The thumbnail's area in control coordinates. It is the reference rectangle for every
            /// coordinate conversion and for clamping the pointer.
            /// </summary>
            public Rectangle ThumbRect
            {
                get
                {
                    return new Rectangle{Location = _delta, Size = _thumbnail.Size};
                }
            }

            public void Dispose()
            {
                if (_thumbnail != null)
                    _thumbnail.Dispose();
            }

            public void DrawOn(Graphics g)
            {
                g.DrawImageUnscaled(_thumbnail, _delta);
            }

            /// <summary>
            /// Clamps the pointer for drags. A point inside the thumbnail is returned unchanged;
            /// otherwise GeomHelper supplies a point on its edge. A null result throws
            /// ArithmeticException, which would escape from OnMouseMove.
            /// </summary>
            public Point AssertPointInThumb(Point pt)
            {
                Rectangle thumbRect = ThumbRect;
                if (thumbRect.Contains(pt))
                    return pt;
                var pointOnEdge = GeomHelper.GetPointOnEdge(pt, thumbRect);
                if (!pointOnEdge.HasValue)
                    throw new ArithmeticException("Пересечение должно было быть, но его не оказалось");
                return pointOnEdge.Value;
            }

            /// <summary>
            /// The two TransRect overloads convert between pixel frames and frames relative to
            /// ThumbRect. This pair lets the frame survive a rebuild of the thumbnail at another
            /// size.
            /// </summary>
            public RectangleF TransRect(Rectangle initRect)
            {
                return GeomHelper.TransRect(initRect, ThumbRect);
            }

            public Rectangle TransRect(RectangleF relRect)
            {
                return GeomHelper.TransRect(relRect, ThumbRect);
            }
        }
        #endregion

        #region Private Fields

        /// <summary>
        /// Stays null until an image is set on a control with a non-zero client area; a new
        /// instance is created on every SetUpCutting that has an image.
        /// </summary>
        RezClipRect _clipRect;
        /// <summary>
        /// Zero means the aspect ratio is free; any other value is width divided by height.
        /// </summary>
        double _clipAspect;
        Image _curImage;
        string _curImageFile;
        bool _isClipRectShown = true;
        MovingCondition _moving;
        /// <summary>
        /// Null when no image is shown; OnPaint checks this to decide whether to draw anything.
        /// </summary>
        RezThumbnail _thumb;

        #endregion

        #region Constructors

        /// <summary>
        /// Double buffering keeps repaints during drags from flickering. MinimumSize also serves as
        /// the smallest allowed frame and as the smallest area the thumbnail is built for.
        /// </summary>
        public ImageCutter()
        {
            _moving.IsMoving = false;
            _moving.MovingUl = false;
            SetStyle(ControlStyles.DoubleBuffer, true);
            MinimumSize = new Size(10, 10);
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Минимальный размер визуального объекта для отображения и резки фотографий
        /// </summary>
        public sealed override Size MinimumSize
        {
            // Sealed, so the assignment in the constructor cannot run an override in a derived
            // class.
            get { return base.MinimumSize; }
            set { base.MinimumSize = value; }
        }


        /// <summary>
        /// Фотография, предназначенная для вырезки.
        /// </summary>
        [RefreshProperties(RefreshProperties.All)]
        public Image Image
        {
            get { return _curImage; }
            set
            {
                // Clears the file name and passes the caller's image on as it is. Unlike
                // ImageFile, this path does not copy the image.
                _curImageFile = null;
                SetUpCutting(value);
            }
        }

        /// <summary>
        /// Имя файла, из которого загружается фотография. Если имя сбрасывается (null или Empty), то фотография убирается.
        /// </summary>
        [Description("Путь к файлу изображения для обрезки")]
        [Editor(typeof (FileNameEditor), typeof (UITypeEditor))]
        [RefreshProperties(RefreshProperties.All)]
        [DefaultValue(null)]
        public string ImageFile
        {
            get { return _curImageFile; }
            set
            {
                _curImageFile = value;
                // A null or empty name removes the picture.
                if (string.IsNullOrEmpty(ImageFile))
                {
                    SetUpCutting(null);
                    return;
                }

                // A missing file throws FileNotFoundException and a zero-length file throws
                // IOException, both before any loading is attempted.
                var info = new FileInfo(value);
                if (!info.Exists)
                {
                    throw new FileNotFoundException("Не найден файл " + value);
                }

                if (info.Length == 0)
                {
                    throw new IOException(String.Format("Файл '{0}' - пустой", value));
                }

                Bitmap img;
                // Image.FromFile keeps the file open until the image is disposed, so the pixels
                // are copied into a separate Bitmap and the loaded image is released.
                using (Image loaded = Image.FromFile(ImageFile))
                {
                    img = GetBitmapCopy(loaded);
                }
                SetUpCutting(img);
            }
        }

        /// <summary>
        /// Показывать ли рамку для обрезки фотографии. Если рамка отключена юзер не сможет менять её.
        /// </summary>
        [Description(
            "Показывать ли рамку для обрезки фотографии. Если рамка отключена юзер не сможет менять её.")]
        [RefreshProperties(RefreshProperties.All)]
        public bool IsClipRectShown
        {
            get { return _isClipRectShown; }
            set
            {
                _isClipRectShown = value;
                Invalidate();
            }
        }

        /// <summary>
        /// Прямоугольник для отсечения в относительных координатах
        /// </summary>
        [Description("Область для отсечения, заданная в относительных координатах.")]
        [Browsable(false)]
        [RefreshProperties(RefreshProperties.All)]
        public RectangleF ClipRect
        {
            get
            {
                // Without an image this returns an empty RectangleF.
                if (_curImage != null)
                    return _thumb.TransRect(_clipRect.MainRect);
                else
                    return new RectangleF();
            }
            set
            {
                // Ignored when there is no image. Otherwise the value is converted to pixels,
                // refitted by PositionClipRect and repainted.
                if (_curImage != null)
                {
                    _clipRect.MainRect = _thumb.TransRect(value);
                    PositionClipRect();
                    Invalidate();
                }
            }
        }

        /// <summary>
        /// Обрезанная фотография.
        /// </summary>
        [Description("Обрезанное изображение")]
        [Browsable(false)]
        [DefaultValue(null)]
        public Image CuttedImage
        {
            get
            {
                if (Image == null)
                    throw new InvalidOperationException("Изображение для вырезки не загружено");
                // Example: a relative rectangle of (0.25, 0.1, 0.5, 0.5) on an 800x600 image gives
                // (200, 60, 400, 300). The int casts truncate.
                RectangleF relRect = _thumb.TransRect(_clipRect.MainRect);
                var absRect = new Rectangle();
                absRect.X = (int) (relRect.X*_curImage.Width);
                absRect.Y = (int) (relRect.Y*_curImage.Height);
                absRect.Width = (int) (relRect.Width*_curImage.Width);
                absRect.Height = (int) (relRect.Height*_curImage.Height);
                // If the rounded size is zero, or the frame covers the whole thumbnail, a copy of
                // the entire image is returned.
                if (absRect.Width == 0 || absRect.Height == 0 || _clipRect.MainRect == _thumb.ThumbRect)
                {
                    return GetBitmapCopy(_curImage);
                }
                // A region that runs past the right or bottom edge of the image throws instead of
                // being cropped.
                if (absRect.X + absRect.Width > _curImage.Width
                    || absRect.Y + absRect.Height > _curImage.Height)
                {
                    throw new InvalidOperationException(String.Format("Выбран неправильный регион:{0} ({1}, {2})",
                                                                      absRect, _curImage.Width, _curImage.Height));
                }
                // Each get creates a new bitmap that the caller owns. It receives the source's
                // resolution and metadata and then the selected pixels.
                var bmp = new Bitmap(absRect.Size.Width, absRect.Size.Height);
                CopyProps(_curImage, bmp);
                Graphics gr = Graphics.FromImage(bmp);
                var target = new Rectangle(Point.Empty, bmp.Size);
                gr.DrawImage(_curImage, target, absRect, GraphicsUnit.Pixel);
                gr.Dispose();
                return bmp;
            }
        }

        /// <summary>
        /// Соотношение сторон "выбранной" области фотографии. Рамка для обрезки будет фиксированного размера, соответствующего этому соотношению.
        /// </summary>
        [RefreshProperties(RefreshProperties.All)]
        [Description(
            "Отношение сторон (ширина/высота) отсекающего прямоугольника. Присвойте значение 0, чтобы отключить фиксированное отношение сторон"
            )]
        [DefaultValue(0d)]
        public double ClipAspect
        {
            get { return _clipAspect; }
            set
            {
                // The value is stored even without an image, and SetUpCutting applies it when an
                // image arrives.
                _clipAspect = value;
                if (_curImage == null)
                    return;
                if (ClipAspect != 0)
                {
                    // Keeps the height and sets the width to aspect times height. For example, a
                    // height of 90 with an aspect of 1.5 gives a width of 135; PositionClipRect
                    // then refits the result.
                    _clipRect.MainRect = new Rectangle(_clipRect.MainRect.Location,
                                                       new Size((int) (ClipAspect*_clipRect.MainRect.Height), _clipRect.MainRect.Height));
                }
                PositionClipRect();
                Invalidate();
            }
        }
        #endregion

        #region Private and protected methods

        /// <summary>
        /// Rebuilds the thumbnail and the frame. Image, ImageFile and OnResize all call it.
        /// </summary>
        void SetUpCutting(Image img)
        {
            // With zero client width or height it returns before storing img, so Image keeps its
            // previous value.
            if (ClientRectangle.Width * ClientRectangle.Height == 0)
                return;
            _curImage = img;
            // The old frame is saved relative to the old thumbnail before that thumbnail is
            // disposed, so it can be placed at the same relative spot on the new one.
            RectangleF? oldClipRect = null;
            if (_thumb != null)
            {
                oldClipRect = _thumb.TransRect(_clipRect.MainRect);
                _thumb.Dispose();
            }

            if (img == null)
            {
                _thumb = null;
                Invalidate();
                return;
            }
            // The union with a MinimumSize rectangle at the origin enlarges a small client area.
            // For example, a 5x50 client area with a 10x10 minimum becomes 10x50.
            Rectangle target = Rectangle.Union(ClientRectangle, new Rectangle(Point.Empty, MinimumSize));
            _thumb = new RezThumbnail(img, target);
            Rectangle thumbRect = _thumb.ThumbRect;
            _clipRect = new RezClipRect();
            // With a fixed aspect, only the size is derived from the old frame or the whole
            // thumbnail. The cut frame is then centred on the thumbnail, so the old position is
            // not kept.
            if (ClipAspect != 0)
            {
                Rectangle rect;
                if (oldClipRect.HasValue)
                    rect = _thumb.TransRect(oldClipRect.Value);
                else
                    rect = thumbRect;
                Rectangle cutForAspect = GeomHelper.CutForAspect(rect, ClipAspect);
                cutForAspect = GeomHelper.SetRectCenter(cutForAspect.Size, _thumb.ThumbRect);
                _clipRect.MainRect = cutForAspect;
            }
            else
                if (oldClipRect == null)
                    _clipRect.MainRect = thumbRect;
                else
                {
                    // With a free aspect, the old frame is restored at its previous relative
                    // position.
                    _clipRect.MainRect = _thumb.TransRect(oldClipRect.Value);
                }

            PositionClipRect();

            Invalidate();
        }


        /// <summary>
        /// Refits the frame and needs _thumb to be non-null. On each axis the minimum size is the
        /// smaller of MinimumSize and the thumbnail; for example, a 8x200 thumbnail with a 10x10
        /// minimum gives 8x10. A nonzero ClipAspect is re-applied last.
        /// </summary>
        void PositionClipRect()
        {
            var minimumSize = new Size();
            minimumSize.Width = Math.Min(MinimumSize.Width, _thumb.ThumbRect.Width);
            minimumSize.Height = Math.Min(MinimumSize.Height, _thumb.ThumbRect.Height);
            Rectangle target = GeomHelper.InscribeRect(_clipRect.MainRect, _thumb.ThumbRect, minimumSize);
            if (ClipAspect != 0)
            {
                target = GeomHelper.CutForAspect(target, ClipAspect);
            }
            _clipRect.MainRect = target;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            // Without a thumbnail, nothing is drawn, not even the background.
            if (_thumb == null) return;
            Graphics g = e.Graphics;
            g.Clear(BackColor);
            _thumb.DrawOn(g);
            if (!IsClipRectShown)
                return;
            // The frame is drawn as a dashed lime line when idle, magenta while being moved, and
            // light yellow while being resized.
            using (var movePen = new Pen(Color.Lime, 2) {DashStyle = DashStyle.Dash})
            {
                if (_moving.IsMoving)
                {
                    if (_moving.MovingUl)
                        movePen.Color = Color.Magenta;
                    else
                        movePen.Color = Color.LightYellow;
                }

                _clipRect.DrawOn(g, _markerColor, movePen);
            }
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            if (_clipRect == null)
                return;
            bool toInvalidate = false;

            ClipRectPointTypes pointType = _clipRect.DeterminePoint(e.Location);
            // A hidden frame is treated as outside, so the cursor stays Default over it.
            if (!IsClipRectShown)
                pointType = ClipRectPointTypes.OusideClipRect;

            switch (pointType)
            {
                case ClipRectPointTypes.OnDRMarker:
                    Cursor = Cursors.SizeNWSE;
                    break;
                case ClipRectPointTypes.InsideClipRect:
                case ClipRectPointTypes.OnULMarker:
                    Cursor = Cursors.SizeAll;
                    break;
                default:
                    Cursor = Cursors.Default;
                    break;
            }
            if (_moving.IsMoving)
                toInvalidate = true;


            if ((e.Button & MouseButtons.Left) == MouseButtons.Left && _moving.IsMoving)
            {
                // A resize keeps the top-left corner fixed and moves the bottom-right corner to
                // the clamped pointer. Negative sizes become 0 because MainRect throws on them;
                // for example, a frame at (20,30) with the pointer at (10,50) becomes 0 wide and
                // 20 high.
                if (_moving.MovingUl == false)
                {
                    Point pt = _thumb.AssertPointInThumb(e.Location);

                    Rectangle curClipRect = _clipRect.MainRect;
                    curClipRect.Height = pt.Y - _clipRect.MainRect.Y;
                    curClipRect.Width = pt.X - _clipRect.MainRect.X;
                    curClipRect.Width = Math.Max(0, curClipRect.Width);
                    curClipRect.Height = Math.Max(0, curClipRect.Height);
                    _clipRect.MainRect = curClipRect;
                    toInvalidate = true;
                }
                else
                {
                    Point pt = _thumb.AssertPointInThumb(e.Location);
                    Rectangle curClipRect = _clipRect.MainRect;
                    // Example: the press was at (100,100) with the frame at (40,40). With the
                    // pointer now at (130,90), the frame moves to (70,30). The pointer is clamped
                    // first, which limits the offset to the thumbnail's edges.
                    curClipRect.X = _moving.ClipRectOnDown.X + (pt.X - _moving.LastDownPoint.X);
                    curClipRect.Y = _moving.ClipRectOnDown.Y + (pt.Y - _moving.LastDownPoint.Y);
                    _clipRect.MainRect = curClipRect;
                    toInvalidate = true;
                }


                // After every drag step the frame is refitted, which keeps its minimum size and
                // aspect.
                PositionClipRect();
            }
            if (toInvalidate)
                Invalidate();
            base.OnMouseMove(e);
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            if (_curImage == null)
                return;
            ClipRectPointTypes typ = _clipRect.DeterminePoint(e.Location);
            // A press outside the frame and its markers starts no drag and returns early.
            if (typ != ClipRectPointTypes.OnDRMarker
                && typ != ClipRectPointTypes.OnULMarker
                && typ != ClipRectPointTypes.InsideClipRect)
                return;
            _moving.IsMoving = true;
            _moving.MovingUl = typ == ClipRectPointTypes.OnULMarker
                               || typ == ClipRectPointTypes.InsideClipRect;
            _moving.LastDownPoint = e.Location;
            _moving.ClipRectOnDown = _clipRect.MainRect;
            Invalidate();
            base.OnMouseDown(e);
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            // Any button release ends the drag.
            _moving.IsMoving = false;
            Invalidate();
            base.OnMouseUp(e);
        }

        protected override void OnResize(EventArgs e)
        {
            if (_curImage != null)
            {
                // Passing the current image back rebuilds the thumbnail for the new size while
                // keeping the relative frame.
                SetUpCutting(_curImage); // Пересчёт превью при изменении размера
            }
            base.OnResize(e);
        }


        #endregion

        #region Private static Methods

        /// <summary>
        /// new Bitmap(img) copies the pixels, and CopyProps adds the resolution and metadata. A
        /// null image throws ArgumentNullException.
        /// </summary>
        static Bitmap GetBitmapCopy(Image img)
        {
            if (img == null)
                throw new ArgumentNullException("img");
            var nBmp = new Bitmap(img);
            CopyProps(img, nBmp);
            return nBmp;
        }

        /// <summary>
        /// Copies the resolution and every metadata property item from src onto tgt.
        /// </summary>
        static void CopyProps(Image src, Bitmap tgt)
        {
            tgt.SetResolution(src.HorizontalResolution, src.VerticalResolution);
            foreach (PropertyItem pItem in src.PropertyItems)
                tgt.SetPropertyItem(pItem);
        }

        #endregion
    }
}
