/*
 * Shared helpers for the safe-area components. They read the screen's safe-area insets, or a
 * tester's simulated ones, and rescale them into a transform's local units. They also map
 * RectTransform rects to world space and draw gizmo outlines plus diagonal hatching between an
 * outer and an inner rect. DrawSafeAreaGrid cuts each hatch line with LineCollision, a
 * Liang–Barsky clip, first to the outer rect and then around the inner one.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ZSafeAreaHelper
{
    public static class Utils
    {
        /// <summary>
        /// Builds a label such as "Spacer (left, top)" from the enabled sides in left, right,
        /// bottom, top order; with no side enabled the prefix is returned unchanged.
        /// </summary>
        public static string GenerateName(string prefix, bool left, bool right, bool bottom, bool top)
        {
            var side = new List<string>();
            if (left)
            {
                side.Add("left");
            }
            if (right)
            {
                side.Add("right");
            }
            if (bottom)
            {
                side.Add("bottom");
            }
            if (top)
            {
                side.Add("top");
            }

            var name = prefix;
            if (side.Count > 0)
            {
                name = $"{name} ({String.Join(", ", side)})";
            }

            return name;
        }

        /// <summary>
        /// Pixel insets of Screen.safeArea from each screen edge, floored at zero. For example,
        /// width 1000 with safe xMin 44 and xMax 966 gives left 44 and right 34. While an active,
        /// enabled SafeAreaTester is in the scene, its simulated offsets are returned instead, in
        /// root canvas units (the screen's pixels for an overlay canvas).
        /// </summary>
        public static SafeAreaOffsets GetSafeAreaOffsets()
        {
            // If several testers are active, the first one FindObjectsOfType returns is used.
            foreach (var tester in UnityEngine.Object.FindObjectsOfType<SafeAreaTester>())
            {
                if (tester.isActiveAndEnabled)
                {
                    return tester.safeAreaOffsets;
                }
            }

            var safeArea = Screen.safeArea;
            var full = new Rect(0, 0, Screen.width, Screen.height);
            return new SafeAreaOffsets(0, 0, 0, 0)
            {
                left = Mathf.Max(safeArea.xMin - full.xMin, 0),
                right = Mathf.Max(full.xMax - safeArea.xMax, 0),
                bottom = Mathf.Max(safeArea.yMin - full.yMin, 0),
                top = Mathf.Max(full.yMax - safeArea.yMax, 0),
            };
        }

        /// <summary>
        /// Divides the insets by the transform's scale relative to the root canvas times the
        /// canvas's pixel-to-screen ratio on its smaller axis. E.g. a canvas covering the screen
        /// and a transform at half the root's scale give scale 0.5 and unscale 2, so a 40 inset
        /// becomes 80 local units. rootCanvas must not be null.
        /// </summary>
        public static SafeAreaOffsets GetScaledSafeAreaOffsets(Transform transform, Canvas rootCanvas) 
        {
            var offsets = GetSafeAreaOffsets();
            var rootCanvasPixelRect = rootCanvas.pixelRect;
            var canvasScaleFactor = Mathf.Min(rootCanvasPixelRect.width / Screen.width, rootCanvasPixelRect.height / Screen.height);
            var local = (Vector2)transform.lossyScale;
            var global = (Vector2)rootCanvas.transform.lossyScale;

            var scale = local / global * canvasScaleFactor;
            // A zero scale gives zero insets rather than an infinite value.
            var unscale = new Vector2(scale.x != 0 ? 1 / scale.x : 0, scale.y != 0 ? 1 / scale.y : 0);

            offsets.left *= unscale.x;
            offsets.right *= unscale.x;
            offsets.top *= unscale.y;
            offsets.bottom *= unscale.y;

            return offsets;
        }

        /// <summary>
        /// Only the bottom-left and top-right corners are transformed to world space, so a rotated
        /// rect is reduced to the box those two points span.
        /// </summary>
        public static Rect GetScreenRect(RectTransform transform)
        {
            var rect = transform.rect;
            var min = rect.min;
            var max = rect.max;
            min = transform.TransformPoint(min);
            max = transform.TransformPoint(max);
            return new Rect(min, max - min);
        }

        /// <summary>
        /// Same, but the local rect is first inset by offsets given in local units, as
        /// GetScaledSafeAreaOffsets returns them.
        /// </summary>
        public static Rect GetScreenRect(RectTransform transform, SafeAreaOffsets offsets)
        {
            var rect = transform.rect;
            var min = rect.min;
            var max = rect.max;
            min.x += offsets.left;
            min.y += offsets.bottom;
            max.x -= offsets.right;
            max.y -= offsets.top;
            min = transform.TransformPoint(min);
            max = transform.TransformPoint(max);
            return new Rect(min, max - min);
        }

        /// <summary>
        /// Outline in the XY plane at z = 0.
        /// </summary>
        public static void DrawRect(Rect rect)
        {
            Gizmos.DrawLine(new Vector2(rect.xMin, rect.yMin), new Vector2(rect.xMax, rect.yMin));
            Gizmos.DrawLine(new Vector2(rect.xMax, rect.yMin), new Vector2(rect.xMax, rect.yMax));
            Gizmos.DrawLine(new Vector2(rect.xMax, rect.yMax), new Vector2(rect.xMin, rect.yMax));
            Gizmos.DrawLine(new Vector2(rect.xMin, rect.yMax), new Vector2(rect.xMin, rect.yMin));
        }

        public static void DrawSafeAreaWithBorders(Rect fullScreen, Rect safeArea) 
        {
            // Hatch goes first so the outlines are drawn on top of it.
            Gizmos.color = new Color(1, 0, 0, 0.5f);
            DrawSafeAreaGrid(fullScreen, safeArea, 45);

            Gizmos.color = Color.red;
            DrawRect(fullScreen);

            Gizmos.color = Color.green;
            DrawRect(safeArea);
        }

        /// <summary>
        /// Hatches the band between fullScreen and safeArea with parallel lines at rotation
        /// degrees.
        /// </summary>
        public static void DrawSafeAreaGrid(Rect fullScreen, Rect safeArea, float rotation)
        {
            var fromPoint = fullScreen.min;

            // 1. Calculate direction in rotation space
            var direction = (Vector2)(Quaternion.Euler(0, 0, rotation) * Vector2.right);
            // Hatch lines run along direction and are stepped apart along this perpendicular.
            var perpendicular = new Vector2(-direction.y, direction.x);

            // 2. Calculate size in screen space
            var fullSizePoints = new Vector2[]
            {
                new Vector2(fullScreen.xMin, fullScreen.yMin),
                new Vector2(fullScreen.xMax, fullScreen.yMin),
                new Vector2(fullScreen.xMax, fullScreen.yMax),
                new Vector2(fullScreen.xMin, fullScreen.yMax),
            };
            var count = fullSizePoints.Length;
            // Rotating the corners by -rotation puts direction along x, so each rotated y is the
            // corner's position along perpendicular.
            var unrotation = Quaternion.Euler(0, 0, -rotation);
            var rotatedPoints = new Vector2[count];
            for (var i = 0; i < count; i++)
            {
                rotatedPoints[i] = (Vector2)(unrotation * fullSizePoints[i]);
            }

            var min = 0f;
            var max = 0f;
            // Every rect point is within one diagonal of fromPoint, so segments reaching this far
            // both ways from each origin span the rect's full chord.
            var size = fullScreen.size.magnitude;
            for (var i = 0; i < count; i++)
            {
                var rotatedPoint = rotatedPoints[i];
                var point = fullSizePoints[i];

                if (i == 0)
                {
                    min = rotatedPoint.y;
                    max = rotatedPoint.y;
                    // fromPoint ends as the corner with the smallest position along perpendicular,
                    // and lines start there and step across.
                    fromPoint = point;
                }
                else
                {
                    if (min > rotatedPoint.y)
                    {
                        min = rotatedPoint.y;
                        fromPoint = point;
                    }
                    if (max < rotatedPoint.y)
                    {
                        max = rotatedPoint.y;
                    }
                }
            }
            // Width of the rect measured across the lines.
            var sizeDelta = max - min;

            // 3. Drawing
            var meanInset = (
                    Mathf.Abs(fullScreen.xMin - safeArea.xMin)
                    + Mathf.Abs(fullScreen.xMax - safeArea.xMax)
                    + Mathf.Abs(fullScreen.yMin - safeArea.yMin)
                    + Mathf.Abs(fullScreen.yMax - safeArea.yMax)
                ) * 0.25f;
            // Mean edge gap between the two rects; when they coincide there is no band and nothing
            // is drawn.
            if (meanInset <= 0)
            {
                return;
            }

            var lineSpacing = meanInset / 3;
            // Aims for a third of the mean inset between lines, clamps the count to 100..500, then
            // spreads lines evenly. E.g. width 1000 with inset 30 gives spacing 10 and 100 lines;
            // inset 3 gives 1000, clamped to 500, so spacing 2.
            var linesCount = Mathf.CeilToInt(Mathf.Clamp(sizeDelta / lineSpacing, 100, 500));
            lineSpacing = sizeDelta / linesCount;
            for (var i = 0; i <= linesCount; i++)
            {
                // The half-step offset keeps the first line off the starting corner.
                var origin = fromPoint + perpendicular * (i + 0.5f) * lineSpacing;
                var screenStart = origin - direction * size;
                var screenEnd = origin + direction * size;

                if (LineCollision(fullScreen, ref screenStart, ref screenEnd))
                {
                    var safeStart = screenStart;
                    var safeEnd = screenEnd;
                    // Clipping keeps point order, so the parts outside safeArea run start to
                    // safeStart and safeEnd to end; a line missing safeArea is drawn whole.
                    if (LineCollision(safeArea, ref safeStart, ref safeEnd))
                    {
                        Gizmos.DrawLine(screenStart, safeStart);
                        Gizmos.DrawLine(safeEnd, screenEnd);
                    }
                    else
                    {
                        Gizmos.DrawLine(screenStart, screenEnd);
                    }
                }
            }
        }

        /// <summary>
        /// Clips a line, in unity space, with the rectangle, keeping ln in the rectangle.
        /// </summary>
        /// <param name="a">The first point of the line segment.</param>
        /// <param name="b">The second point of the line segment, always referencing to the original point.</param>
        /// <returns>true if a line segment of the line is inside the rectangle, false if not, in which case a and b are undefined.</returns>
        private static bool LineCollision(Rect rect, ref Vector2 a, ref Vector2 b)
        {
            // The line is a + t·delta, and [min, max] is the range of t within 0..1 that lies
            // inside every edge checked so far.
            float min = 0;
            float max = 1;
            float p1 = 0;
            float p2 = 0;
            float q = 0;

            var delta = b - a;

            for (var edge = 0; edge < 4; edge++) // Traverse through left, right, bottom, top edges.
            {
                if (edge == 0)
                {
                    p1 = -delta.x;
                    p2 = -(rect.xMin - a.x);
                }
                if (edge == 1)
                {
                    p1 = delta.x;
                    p2 = (rect.xMax - a.x);
                }
                if (edge == 2)
                {
                    p1 = -delta.y;
                    p2 = -(rect.yMin - a.y);
                }
                if (edge == 3)
                {
                    p1 = delta.y;
                    p2 = (rect.yMax - a.y);
                }

                // For each edge, p1 is delta's component pointing outward and p2 the distance of a
                // inside it, so q is the t where the line crosses. Dividing by zero gives an
                // infinity or NaN without throwing, and q is not used when p1 is 0.
                q = p2 / p1;
                if (p1 == 0 && p2 < 0)
                {
                    return false; // Don't draw line at all. (parallel line outside)
                }

                // p1 < 0 means the line enters across this edge, so q can only raise the entry t;
                // p1 > 0 means it leaves, so q can only lower the exit t. If they would cross, no
                // part is inside.
                if (p1 < 0)
                {
                    if (q > max)
                        return false; // Don't draw line at all.
                    else if (q > min)
                        min = q;
                }
                else if (p1 > 0)
                {
                    if (q < min)
                        return false; // Don't draw line at all.
                    else if (q < max)
                        max = q;
                }
            }

            // Example: rect 0..10 on both axes with a (-5,5) and b (15,5): the left edge gives min
            // 0.25 and the right max 0.75, so a becomes (0,5) and b (10,5). a and b are written
            // only here, after every edge has passed.
            var orig = a;
            a.x = orig.x + min * delta.x;
            a.y = orig.y + min * delta.y;
            b.x = orig.x + max * delta.x;
            b.y = orig.y + max * delta.y;
            return true;
        }
    }
}
