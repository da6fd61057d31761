/*
 * Integer rectangle arithmetic on System.Drawing types for placing and cropping image regions. It
 * centres a size on a point or rectangle, pushes a rectangle inside a bound, and crops or scales
 * to an aspect ratio. It also converts between pixel rectangles and fractions of an area, and
 * finds where a line from a rectangle's centre leaves it. ZoomAndCenter combines Zoom with
 * SetRectCenter, InscribeRect relies on MoveIn, and GetPointOnEdge tries GetIntersection on each
 * side. Each double-to-int conversion uses Math.Round, which rounds halves to the even neighbour.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace ALVITIA.Common.ImageCutter
{
    public static class GeomHelper
    {
        // Размещает переданный размер ректагнла для перемещения целевого так, чтобы его центр совпал с центром якоря
        public static Rectangle SetRectCenter(Size rectToMove, Rectangle anchor)
        {
            return SetRectCenter(rectToMove, GetCenter(anchor));
        }

        /// <summary>
        /// Subtracts the rounded half-size from the anchor: a 10x6 size on anchor (50,40) gets
        /// location (45,37).
        /// </summary>
        public static Rectangle SetRectCenter(Size rectToMove, Point anchor)
        {
            Point initCtr = GetCenter(rectToMove);
            Point newLoc = new Point(anchor.X - initCtr.X, anchor.Y - initCtr.Y);
            return new Rectangle(newLoc, rectToMove);
        }

        public static Point GetCenter(Rectangle rectToMove)
        {
            return GetCenter(rectToMove.Size) + (Size)rectToMove.Location;
        }

        /// <summary>
        /// Halves round to even, so width 5 gives 2 but width 7 gives 4.
        /// </summary>
        public static Point GetCenter(Size rectToMove)
        {
            return new Point()
                                  {
                                      X = (int)Math.Round(rectToMove.Width / 2.0),
                                      Y = (int)Math.Round(rectToMove.Height / 2.0)
                                  };
        }

        /// <summary>
        /// Keeps lesser's size and shifts it inside bigger: left and top first, then right and
        /// bottom. With bigger (0,0,100,100), lesser (90,-5,20,20) becomes (80,0,20,20). A lesser
        /// wider or taller than bigger ends aligned to bigger's right or bottom edge, with its left
        /// or top outside.
        /// </summary>
        public static Rectangle MoveIn(Rectangle lesser, Rectangle bigger)
        {
            Rectangle resultRect = lesser; // Инициализация, иначе не комлилируется

            resultRect.X = Math.Max(bigger.X, resultRect.X); // Клипуем слева, если нужно
            resultRect.Y = Math.Max(bigger.Y, resultRect.Y);

            // Right is read after X was updated above, so the already shifted edge is used.
            resultRect.X = Math.Min(bigger.Right, resultRect.Right) - lesser.Width; // Клипуем справа, если нужно
            resultRect.Y = Math.Min(bigger.Bottom, resultRect.Bottom) - lesser.Height;

            return resultRect;
        }

        /// <summary>
        /// Aspect is width over height. The top-left corner stays put and one side shrinks: 200x100
        /// cut to 1.0 gives 100x100 at the same location.
        /// </summary>
        public static Rectangle CutForAspect(Rectangle source, double aspect)
        {
            double origAspect = GetAspect(source);
            if (origAspect == aspect)
                return source;

            Rectangle resultR;
            if (origAspect > aspect)
            {
                // нужно сузить
                int newWidth = (int)Math.Round(source.Height * aspect);
                resultR = new Rectangle(source.X, source.Y, newWidth, source.Height);
            }
            else
            {
                // нужно сжать
                int newHeight = (int)Math.Round(source.Width / aspect);
                resultR = new Rectangle(source.X, source.Y, source.Width, newHeight);
            }

            return resultR;
        }

        public static double GetAspect(Rectangle source)
        {
            return GetAspect(source.Size);
        }

        public static double GetAspect(RectangleF source)
        {
            return GetAspect(source.Size);
        }

        public static double GetAspect(Size source)
        {
            // A zero height yields an infinite or NaN ratio, not an exception.
            return (double)source.Width / source.Height;
        }

        public static double GetAspect(SizeF source)
        {
            return (double)source.Width / source.Height;
        }

        /// <summary>
        /// Fits lesser inside bigger with its aspect kept, so one side fills bigger exactly:
        /// 400x200 into 300x300 gives 300x150. With enlarge false, a lesser that already fits is
        /// returned unchanged, but one that does not fit is still shrunk.
        /// </summary>
        public static Size Zoom(Size lesser, Size bigger, bool enlarge)
        {
            if ((lesser.Width <= 0)
                || (lesser.Height <= 0)
                || (bigger.Width <= 0)
                || (bigger.Height <= 0)
                )
            {
                throw new NotSupportedException("Поддерживаются только положительные значения");
            }

            if (enlarge == false
                &&
                lesser.Width <= bigger.Width && lesser.Height <= bigger.Height)
            {
                return lesser;
            }


            var lesserAspect = GetAspect(lesser);
            var biggerAspect = GetAspect(bigger);

            if (lesserAspect > biggerAspect)
            {
                return new Size(bigger.Width, (int)Math.Round(bigger.Width / lesserAspect));
            }

            return new Size((int)Math.Round(bigger.Height * lesserAspect), bigger.Height);
        }

        /// <summary>
        /// Always scales until the size meets bigger on at least one side, then centres it.
        /// </summary>
        public static Rectangle ZoomAndCenter(Size lesser, Rectangle bigger)
        {
            var newLesserSize = Zoom(lesser, bigger.Size, true);
            return SetRectCenter(newLesserSize, bigger);
        }

        public static Rectangle InscribeRect(Rectangle lesser, Rectangle bigger, Size lesserMinimum)
        {
            if (lesser.Width < 0)
                throw new ArgumentException("lesser c отрицательной шириной");
            if (lesser.Height < 0)
                throw new ArgumentException("lesser c отрицательной высотой");

            if (bigger.Width < 0)
                throw new ArgumentException("bigger c отрицательной шириной");
            if (bigger.Height < 0)
                throw new ArgumentException("bigger c отрицательной высотой");

            if (lesserMinimum.Width < 0)
                throw new ArgumentException("lesserMinimum c отрицательной шириной");
            if (lesserMinimum.Height < 0)
                throw new ArgumentException("lesserMinimum c отрицательной высотой");

            if (lesserMinimum.Width > bigger.Width)
                throw new ArgumentException("lesserMinimum шире bigger");
            if (lesserMinimum.Height > bigger.Height)
                throw new ArgumentException("lesserMinimum выше bigger");


            // Делов-то:) Ужимаем по одной оси
            Rectangle movedIn = MoveIn(lesser, bigger);
            // After MoveIn, a rectangle larger than bigger still sticks out, and the intersection
            // trims it to bigger.
            Rectangle intersect = Rectangle.Intersect(movedIn, bigger);

            // Size.Empty means no minimum. Growth keeps the location, so the rectangle extends
            // right and down, and MoveIn pulls it back inside bigger.
            if (lesserMinimum != Size.Empty)
            {
                intersect.Width = Math.Max(intersect.Width, lesserMinimum.Width);
                intersect.Height = Math.Max(intersect.Height, lesserMinimum.Height);
                intersect = MoveIn(intersect, bigger);
            }

            return intersect;
        }

        // Переводит прямоугольник в координаты, относительные к заданной области
        public static RectangleF TransRect(Rectangle initRect, Rectangle area)
        {
            // With area (100,50,200,100), rect (150,75,50,25) becomes (0.25,0.25,0.25,0.25). A
            // zero-sized area gives infinite or NaN values.
            return new RectangleF()
            {
                Location = TransCoords(initRect.Location, area),
                Width = (float)((double)initRect.Width / area.Width),
                Height = (float)((double)initRect.Height / area.Height)
            };
        }

        /// <summary>
        /// Inverse of the overload above: (0.25,0.25,0.25,0.25) in area (100,50,200,100) gives
        /// (150,75,50,25). Rounding can shift a round trip by a pixel.
        /// </summary>
        public static Rectangle TransRect(RectangleF relRect, Rectangle area)
        {
            return new Rectangle()
                                    {
                                        Location = TransCoords(relRect.Location, area),
                                        Width = (int)Math.Round(relRect.Width * area.Width),
                                        Height = (int)Math.Round(relRect.Height * area.Height)
                                    };
        }

        private static PointF TransCoords(Point point, Rectangle area)
        {
            Point transPoint = point;
            transPoint.X -= area.X;
            transPoint.Y -= area.Y;

            return new PointF()
                                  {
                                      X = (float)((double)transPoint.X / area.Width),
                                      Y = (float)((double)transPoint.Y / area.Height)
                                  };
        }

        private static Point TransCoords(PointF point, Rectangle area)
        {
            Point retPoint = new Point()
                            {
                                X = (int)Math.Round(point.X * area.Width),
                                Y = (int)Math.Round(point.Y * area.Height)
                            };
                        
            retPoint.X += area.X;
            retPoint.Y += area.Y;

            return retPoint;
        }


      // Вычисляет точку, лежащую на краю прямоугольника.
      // Точка определяется как пересечение сторон прямоугольника с отрезком, идущим из его центра в заданную точку.
      // Стороны перебираются по очереди, пока не будет найдено пересечение.
      // Возвращает null если точка внутри прямоугольника и расчет невозможен.  
      public static Point? GetPointOnEdge(Point pt, Rectangle rect)
      {
        // Sides are tried top, right, bottom, left, so a line through a corner takes its point
        // from the earlier side.
        var center = GetCenter(rect);
        return
       GetIntersection(rect.Location, new Point(rect.Right, rect.Top), center, pt)
       ?? GetIntersection(new Point(rect.Right, rect.Top), new Point(rect.Right, rect.Bottom), center, pt)
       ?? GetIntersection(new Point(rect.Right, rect.Bottom), new Point(rect.Left, rect.Bottom), center, pt)
       ?? GetIntersection(new Point(rect.Left, rect.Bottom), new Point(rect.Left, rect.Top), center, pt);
      }

      // Находит пересечение двух отрезков (каждый определен двумя точками) и возвращает точку пересечения.
      // если отрезки параллельны или не пересекаются, то метод возвращает null
      public static Point? GetIntersection(Point line1P1, Point line1P2, Point line2P1, Point line2P2)
      {
          // denom is the cross product of the two directions, and ua = u/denom is the crossing's
          // position along the first segment, from 0 at line1P1 to 1 at line1P2. Example: edge
          // (0,0)-(10,0) and segment (5,5)-(5,-5) give denom -100, u -50, ua 0.5.
          double denom = ((double)line1P2.X - line1P1.X) * ((double)line2P2.Y - line2P1.Y) - ((double)line1P2.Y - line1P1.Y) * ((double)line2P2.X - line2P1.X);
          double u = ((double)line1P1.Y - line2P1.Y) * ((double)line2P2.X - line2P1.X) - ((double)line1P1.X - line2P1.X) * ((double)line2P2.Y - line2P1.Y);

          // Parallel, collinear or zero-length segments give zero and return null.
          if (denom == 0)
          {
              return null;
          }

          double ua = u / denom;
          double ub;
          // ub, the position along the second segment, is solved from x. When that segment is
          // vertical, y is used instead. A nonzero denom then makes the first segment non-vertical
          // and the second of nonzero height, so both divisions are defined. In the example t is
          // 0.5, y is 0 and ub is 0.5.
          if (line2P2.X != line2P1.X)
              ub = ((double)line1P1.X - line2P1.X + ua * ((double)line1P2.X - line1P1.X)) / ((double)line2P2.X - line2P1.X);
          else
          {
              var t = ((double)line2P1.X - line1P1.X) / ((double)line1P2.X - line1P1.X);
              var y = line1P1.Y + t * ((double)line1P2.Y - line1P1.Y);
              ub = (y - line2P1.Y) / (line2P2.Y - line2P1.Y);
          }

          // точка пересечения должна лежать на обоих отрезках
          if ((ua >= 0 && ua <= 1) && (ub >= 0 && ub <= 1))
          {
              double intersectX = line1P1.X + ua * ((double)line1P2.X - line1P1.X);
              double intersectY = line1P1.Y + ua * ((double)line1P2.Y - line1P1.Y);

              return new Point() { X = (int)Math.Round(intersectX), Y = (int)Math.Round(intersectY) };
          }
          return null;
      }

    }
}
