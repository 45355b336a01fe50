/*
 * Turns per-room daylight results into a single PNG. It first gathers world bounds from the valid
 * DF samples and the floor polygons, then picks a pixel scale. It then paints layers in order onto
 * one transparent canvas, so later layers sit on top: DF cells, room outlines, window and door
 * shapes, and the 1 % contour unless the standard is "NO". Every drawing step uses the same
 * toPx/toPy closures, which map metres to pixels from those bounds and that scale. Rooms without
 * valid pixels still add outlines and openings, but no colour and no contour.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SkiaSharp;
using LUX.Models;

namespace LUX.Core.Reports
{
    /// <summary>
    /// Renders the analysis heatmap to a PNG byte array using SkiaSharp.
    ///
    /// Shows:
    ///   - DF pixel color field (gradient from blue at 0 DF to pale yellow at 10+)
    ///   - Window bounding boxes (green fill, darker outline)
    ///   - Door bounding boxes (purple fill, darker outline)
    ///   - Room floor polygons (outline)
    ///   - 1% compliance contour when a standard is selected
    /// </summary>
    internal static class HeatmapImageRenderer
    {
        // DF colormap gradient stops
        private static readonly (double df, byte r, byte g, byte b)[] GradientStops =
        {
            (0.0,  0,   0,   255),
            (0.5,  53,  0,   202),
            (1.0,  107, 0,   148),
            (1.5,  160, 0,   95),
            (2.0,  214, 0,   41),
            (2.5,  255, 12,  0),
            (3.0,  255, 66,  0),
            (3.5,  255, 119, 0),
            (4.0,  255, 173, 0),
            (4.5,  255, 226, 0),
            (5.0,  255, 255, 0),
            (6.0,  255, 255, 50),
            (7.0,  255, 255, 100),
            (8.0,  255, 255, 150),
            (9.0,  255, 255, 200),
            (10.0, 255, 255, 250)
        };

        /// <summary>
        /// Outline colour for room floors; the window and door colours below serve as fills and,
        /// passed through Darken, as their outlines.
        /// </summary>
        private static readonly SKColor RoomOutlineColor = new SKColor(174, 159, 188);
        private static readonly SKColor WindowColor      = new SKColor(0, 214, 122);
        private static readonly SKColor DoorColor        = new SKColor(78, 55, 138);

        /// <summary>
        /// DF value in percent that the contour traces; it is also the split point for the
        /// marching-squares corner codes.
        /// </summary>
        private const double ComplianceThresholdPct = 1.0;

        /// <summary>
        /// Returns null when no room has at least one valid pixel, so callers must handle a missing
        /// image. standard is only compared with "NO"; any other value, null included, turns the
        /// contour on.
        /// </summary>
        public static byte[] Render(IReadOnlyList<RoomAnalysisResult> rooms, string standard)
        {
            var successful = rooms.Where(r => r.DaylightResult?.ValidPixels != null
                                           && r.DaylightResult.ValidPixels.Count > 0).ToList();
            if (successful.Count == 0) return null;

            // ── Bounds in world space (metres) ──────────────────────────────
            double minX = double.MaxValue, minY = double.MaxValue;
            // Bounds start inverted so that the first sample sets both the minimum and the
            // maximum.
            double maxX = double.MinValue, maxY = double.MinValue;

            foreach (var r in successful)
            {
                foreach (var p in r.DaylightResult.ValidPixels)
                {
                    if (p.X_m < minX) minX = p.X_m;
                    if (p.X_m > maxX) maxX = p.X_m;
                    if (p.Y_m < minY) minY = p.Y_m;
                    if (p.Y_m > maxY) maxY = p.Y_m;
                }
            }
            // also include floor polygons for framing
            foreach (var r in rooms)
            {
                // Loops over all rooms, not just the successful ones, so failed rooms still fit in
                // the frame; points with fewer than two coordinates are skipped.
                var poly = r.ViewerPayload?.FloorPolygon;
                if (poly == null) continue;
                foreach (var pt in poly)
                {
                    if (pt.Length < 2) continue;
                    if (pt[0] < minX) minX = pt[0]; if (pt[0] > maxX) maxX = pt[0];
                    if (pt[1] < minY) minY = pt[1]; if (pt[1] > maxY) maxY = pt[1];
                }
            }

            // small padding
            double pad = 0.05 + 0.25; // pixel half + 25cm margin
            // Applied to every side, so a 1 m × 1 m extent becomes 1.6 m × 1.6 m.
            minX -= pad; minY -= pad; maxX += pad; maxY += pad;

            double wm = Math.Max(maxX - minX, 0.1);
            double hm = Math.Max(maxY - minY, 0.1);

            // Scale: aim for ~80px/m, cap at 2000px on longest side
            double scale = 80.0;
            double maxDim = Math.Max(wm, hm) * scale;
            // Shrinks the scale so the longer side lands at 2000 px. A 30 m × 12 m extent gives
            // 2400 px at 80 px/m, so scale becomes 80 × 2000/2400 ≈ 66.7 and the image is 2000 ×
            // 800.
            if (maxDim > 2000) scale *= 2000.0 / maxDim;

            // Ceiling keeps the far edge inside the bitmap, and Max(1, …) ensures the bitmap is
            // never empty.
            int imgW = Math.Max(1, (int)Math.Ceiling(wm * scale));
            int imgH = Math.Max(1, (int)Math.Ceiling(hm * scale));

            // world→pixel helpers (Y is flipped: larger Y = higher on screen)
            float toPx(double x) => (float)((x - minX) * scale);
            // Both closures read minX, maxY and scale when called, so these must not change after
            // this point; a point at maxY maps to pixel row 0.
            float toPy(double y) => (float)((maxY - y)   * scale);

            using var bmp    = new SKBitmap(imgW, imgH, SKColorType.Rgba8888, SKAlphaType.Premul);
            using var canvas = new SKCanvas(bmp);
            // Areas with no samples stay transparent in the PNG.
            canvas.Clear(SKColors.Transparent);

            // ── DF pixel cells ───────────────────────────────────────────────
            using var cellPaint = new SKPaint { Style = SKPaintStyle.Fill, IsAntialias = false };
            foreach (var r in successful)
            {
                foreach (var p in r.DaylightResult.ValidPixels)
                {
                    // Each cell is a fixed 0.1 m square coloured from the DF gradient;
                    // antialiasing is off, so cells have hard edges.
                    cellPaint.Color = GradientColor(p.DaylightFactor);
                    // Cell centred on the pixel, 0.05 m half-size
                    float left   = toPx(p.X_m - 0.05);
                    float top    = toPy(p.Y_m + 0.05);
                    float right  = toPx(p.X_m + 0.05);
                    // Because toPy flips Y, Y + 0.05 gives the smaller screen coordinate (top) and
                    // Y − 0.05 the larger (bottom), which keeps the rectangle height positive.
                    float bottom = toPy(p.Y_m - 0.05);
                    canvas.DrawRect(left, top, right - left, bottom - top, cellPaint);
                }
            }

            // ── Room floor outlines ──────────────────────────────────────────
            using var outlinePaint = new SKPaint
            {
                Style = SKPaintStyle.Stroke, Color = RoomOutlineColor,
                StrokeWidth = Math.Max(1f, (float)(scale * 0.02)), IsAntialias = true,
                StrokeJoin = SKStrokeJoin.Round
            };

            // At 80 px/m the outline is 1.6 px wide (scale × 0.02, with a floor of 1).
            foreach (var r in rooms)
            {
                var poly = r.ViewerPayload?.FloorPolygon;
                // A polygon needs at least two points; the path is closed back to the first point,
                // so the last vertex need not repeat it.
                if (poly == null || poly.Count < 2) continue;
                using var path = new SKPath();
                path.MoveTo(toPx(poly[0][0]), toPy(poly[0][1]));
                for (int i = 1; i < poly.Count; i++)
                    path.LineTo(toPx(poly[i][0]), toPy(poly[i][1]));
                path.Close();
                canvas.DrawPath(path, outlinePaint);
            }

            // ── Window / door bounding boxes ─────────────────────────────────
            float strokeWidth = Math.Max(2f, (float)(scale * 0.06));
            float fallbackW   = Math.Max(0.75f, (float)(scale * 0.012));

            foreach (var r in rooms)
            {
                var viewer = r.ViewerPayload;
                if (viewer == null) continue;

                // Windows are drawn before doors, so where the two overlap the door covers the
                // window.
                DrawOpenings(canvas, viewer.Windows.Select(w => (w.ObbCorners, w.P1, w.P2)),
                             WindowColor, strokeWidth, fallbackW, toPx, toPy);
                DrawOpenings(canvas, viewer.Doors.Select(d => (d.ObbCorners, d.P1, d.P2)),
                             DoorColor,   strokeWidth, fallbackW, toPx, toPy);
            }

            // ── 1% compliance contours ───────────────────────────────────────
            if (standard != "NO")
            {
                // 2.4 px at 80 px/m; DrawComplianceContour adds 2.4 px to this for its halo.
                float contourStroke = Math.Max(1.8f, (float)(scale * 0.03));
                // Only rooms with valid pixels get a contour, and each room builds its own grid
                // from its own DaylightResult.
                foreach (var r in successful)
                    DrawComplianceContour(canvas, r.DaylightResult, contourStroke, toPx, toPy);
            }

            // The order of the layers above is the paint order, so contours end up on top of
            // everything else.
            using var image = SKImage.FromBitmap(bmp);
            // ToArray copies the encoded bytes out, so the result outlives the disposed SKData.
            using var data  = image.Encode(SKEncodedImageFormat.Png, 100);
            return data.ToArray();
        }

        // ── helpers ──────────────────────────────────────────────────────────

        private static void DrawOpenings(
            SKCanvas canvas,
            IEnumerable<(List<double[]> obb, double[] p1, double[] p2)> openings,
            SKColor color, float strokeWidth, float fallbackWidth,
            Func<double, float> toPx, Func<double, float> toPy)
        {
            using var fill = new SKPaint { Style = SKPaintStyle.Fill, Color = color, IsAntialias = true };
            // The outline is the base colour at 65 %; for the window colour (0, 214, 122) that
            // gives (0, 139, 79).
            using var stroke = new SKPaint
            {
                Style = SKPaintStyle.Stroke, Color = Darken(color, 0.65f),
                StrokeWidth = strokeWidth, StrokeJoin = SKStrokeJoin.Round, IsAntialias = true
            };
            using var fallback = new SKPaint
            {
                Style = SKPaintStyle.Stroke, Color = color,
                StrokeWidth = fallbackWidth, StrokeCap = SKStrokeCap.Round, IsAntialias = true
            };

            foreach (var (obb, p1, p2) in openings)
            {
                // An opening is drawn as a quadrilateral only when its OBB has 8 corners and
                // corners 0, 1, 5 and 4 all have X and Y; these are traced in that order and any
                // further coordinates are ignored. Otherwise the P1–P2 segment is drawn instead,
                // when both points are present.
                if (obb != null && obb.Count == 8 && HasXY(obb[0], obb[1], obb[5], obb[4]))
                {
                    using var path = new SKPath();
                    path.MoveTo(toPx(obb[0][0]), toPy(obb[0][1]));
                    path.LineTo(toPx(obb[1][0]), toPy(obb[1][1]));
                    path.LineTo(toPx(obb[5][0]), toPy(obb[5][1]));
                    path.LineTo(toPx(obb[4][0]), toPy(obb[4][1]));
                    path.Close();
                    canvas.DrawPath(path, fill);
                    // Fill comes before stroke so the darker outline stays visible on top.
                    canvas.DrawPath(path, stroke);
                    // Skips the fallback, so no opening is drawn both ways.
                    continue;
                }
                // 2D fallback segment
                if (p1 != null && p2 != null && p1.Length >= 2 && p2.Length >= 2)
                    canvas.DrawLine(toPx(p1[0]), toPy(p1[1]), toPx(p2[0]), toPy(p2[1]), fallback);
            }
        }

        /// <summary>
        /// Returns false as soon as any point is null or has fewer than two values; with no points
        /// it returns true.
        /// </summary>
        private static bool HasXY(params double[][] points)
        {
            foreach (var p in points)
                if (p == null || p.Length < 2) return false;
            return true;
        }

        /// <summary>
        /// Each channel is scaled and truncated toward zero, and the result is fully opaque.
        /// </summary>
        private static SKColor Darken(SKColor c, float factor)
            => new SKColor((byte)(c.Red * factor), (byte)(c.Green * factor), (byte)(c.Blue * factor));

        // ── 1% daylight iso-contour ─────────────────────────────────────────

        /// <summary>
        /// Draws a contour line at DF 1 % over the sampled DF grid, using a
        /// marching-squares pass with linear interpolation along each pixel-cell edge.
        /// Only cells whose four corners are all valid samples contribute.
        /// </summary>
        private static void DrawComplianceContour(
            SKCanvas canvas, DaylightResult dl, float strokeWidth,
            Func<double, float> toPx, Func<double, float> toPy)
        {
            // The grid must be at least 2 × 2 with a positive pixel size, because each
            // marching-squares cell spans two rows and two columns.
            int cols = dl.GridWidth, rows = dl.GridHeight;
            double px = dl.PixelSize_m;
            if (cols < 2 || rows < 2 || px <= 0) return;

            double minX = dl.MinX_m, maxY = dl.MaxY_m;
            var grid = new double[rows, cols];
            var valid = new bool[rows, cols];
            foreach (var p in dl.ValidPixels)
            {
                // Inverts the cell-centre formula of ax/ay: with minX 0 and 0.1 m pixels, X = 0.15
                // gives 1.5 − 0.5 = 1, column 1, and rows count downward from maxY. Samples
                // outside the grid are dropped, and a later sample in the same cell overwrites an
                // earlier one.
                int c = (int)Math.Round((p.X_m - minX) / px - 0.5);
                int r = (int)Math.Round((maxY - p.Y_m) / px - 0.5);
                if (r < 0 || r >= rows || c < 0 || c >= cols) continue;
                grid[r, c] = p.DaylightFactor;
                valid[r, c] = true;
            }

            // Map grid indices back to world cell centres, matching the positions used to fill the
            // grid.
            Func<int, double> ax = col => minX + (col + 0.5) * px;
            Func<int, double> ay = row => maxY - (row + 0.5) * px;

            static (float, float) Interpolate(
                double vA, double vB,
                double prA, double prB, double pcA, double pcB,
                Func<double, float> toPx2, Func<double, float> toPy2)
            {
                // t is the fraction along the edge where the value reaches 1 %; for example, vA
                // 0.6 and vB 1.4 give t = 0.5, the edge midpoint. Only edges whose two ends lie on
                // opposite sides of the threshold are passed in, so vB − vA is never zero.
                double t = (ComplianceThresholdPct - vA) / (vB - vA);
                double wx = pcA + t * (pcB - pcA);
                double wy = prA + t * (prB - prA);
                return (toPx2(wx), toPy2(wy));
            }

            using var path = new SKPath();

            for (int row = 0; row < rows - 1; row++)
            {
                for (int col = 0; col < cols - 1; col++)
                {
                    // Cells with any missing corner are skipped, so contours stop at the edge of
                    // the sampled area and never span gaps.
                    if (!valid[row, col] || !valid[row, col + 1] ||
                        !valid[row + 1, col] || !valid[row + 1, col + 1])
                        continue;

                    double tl = grid[row,     col    ];
                    double tr = grid[row,     col + 1];
                    double bl = grid[row + 1, col    ];
                    double br = grid[row + 1, col + 1];

                    // The corner bits are top-left 8, top-right 4, bottom-right 2 and bottom-left
                    // 1, each set when that corner is at or above 1 %; for example, only the
                    // bottom row lit gives 3.
                    int code =
                        (tl >= ComplianceThresholdPct ? 8 : 0) |
                        (tr >= ComplianceThresholdPct ? 4 : 0) |
                        (br >= ComplianceThresholdPct ? 2 : 0) |
                        (bl >= ComplianceThresholdPct ? 1 : 0);

                    // Codes 0 and 15 mean all four corners are on the same side, so no line
                    // crosses the cell.
                    if (code == 0 || code == 15) continue;

                    (float, float) topEdge() => Interpolate(
                        tl, tr, ay(row), ay(row), ax(col), ax(col + 1), toPx, toPy);
                    (float, float) rightEdge() => Interpolate(
                        tr, br, ay(row), ay(row + 1), ax(col + 1), ax(col + 1), toPx, toPy);
                    (float, float) bottomEdge() => Interpolate(
                        bl, br, ay(row + 1), ay(row + 1), ax(col), ax(col + 1), toPx, toPy);
                    (float, float) leftEdge() => Interpolate(
                        tl, bl, ay(row), ay(row + 1), ax(col), ax(col), toPx, toPy);

                    // Each segment is its own subpath; segments from neighbouring cells share
                    // endpoints but are not joined into one line.
                    void seg((float x, float y) a, (float x, float y) b)
                    {
                        path.MoveTo(a.x, a.y);
                        path.LineTo(b.x, b.y);
                    }

                    // Each code and its complement cross the same two edges, so they share a case.
                    switch (code)
                    {
                        case 1:  case 14: seg(leftEdge(),  bottomEdge()); break;
                        case 2:  case 13: seg(bottomEdge(), rightEdge()); break;
                        case 3:  case 12: seg(leftEdge(),  rightEdge()); break;
                        case 4:  case 11: seg(topEdge(),   rightEdge()); break;
                        case 6:  case 9:  seg(topEdge(),   bottomEdge()); break;
                        case 7:  case 8:  seg(topEdge(),   leftEdge()); break;
                        // In the saddle cells 5 and 10, opposite corners are lit. The two segments
                        // always cut off the two corners below 1 %, so the lit corners connect
                        // diagonally through the cell.
                        case 5:
                            seg(topEdge(), leftEdge());
                            seg(bottomEdge(), rightEdge());
                            break;
                        case 10:
                            seg(topEdge(), rightEdge());
                            seg(bottomEdge(), leftEdge());
                            break;
                    }
                }
            }

            // Nothing is drawn when the room never crosses 1 % or has no complete cells.
            if (path.IsEmpty) return;

            // Wider translucent halo under the line so the contour reads against
            // any heatmap colour.
            using var halo = new SKPaint
            {
                Style = SKPaintStyle.Stroke,
                Color = new SKColor(255, 255, 255, 0x96),
                StrokeWidth = strokeWidth + 2.4f,
                IsAntialias = true,
                StrokeCap = SKStrokeCap.Round,
                StrokeJoin = SKStrokeJoin.Round
            };
            using var ink = new SKPaint
            {
                Style = SKPaintStyle.Stroke,
                Color = SKColors.White,
                StrokeWidth = strokeWidth,
                IsAntialias = true,
                StrokeCap = SKStrokeCap.Round,
                StrokeJoin = SKStrokeJoin.Round
            };
            // The wide halo goes down first, then the narrower white line over it.
            canvas.DrawPath(path, halo);
            canvas.DrawPath(path, ink);
        }

        /// <summary>
        /// Clamps below the first stop and at or above the last; otherwise it blends linearly
        /// between the two surrounding stops. DF 1.2 lies between 1.0 and 1.5 with t = 0.4, giving
        /// red 107 + 53 × 0.4 = 128.2 → 128 and blue 148 − 53 × 0.4 = 126.8 → 127.
        /// </summary>
        private static SKColor GradientColor(double df)
        {
            if (df <= GradientStops[0].df)
            {
                var s = GradientStops[0];
                return new SKColor(s.r, s.g, s.b);
            }
            var last = GradientStops[GradientStops.Length - 1];
            if (df >= last.df) return new SKColor(last.r, last.g, last.b);

            for (int i = 0; i < GradientStops.Length - 1; i++)
            {
                var a = GradientStops[i];
                var b = GradientStops[i + 1];
                if (df >= a.df && df <= b.df)
                {
                    double t = (df - a.df) / (b.df - a.df);
                    return new SKColor(
                        (byte)Math.Round(a.r + (b.r - a.r) * t),
                        (byte)Math.Round(a.g + (b.g - a.g) * t),
                        (byte)Math.Round(a.b + (b.b - a.b) * t));
                }
            }
            // Reached only when no interval matched, for example a NaN DF, which then gets the
            // last stop's colour.
            return new SKColor(last.r, last.g, last.b);
        }
    }
}
