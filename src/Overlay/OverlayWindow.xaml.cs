/*
 * Runs a full-screen, click-through WPF overlay that draws cursor highlights: a ring that follows
 * the pointer, a magnifier lens while Ctrl is held, a tinted spotlight with a hole around the
 * cursor while Shift is held, and expanding ripples on mouse clicks. StartRendering hooks WPF's
 * per-frame Rendering event. On each tick the overlay reads the modifier state, converts the
 * physical cursor position to window-local device-independent units, and then updates every effect
 * in turn. Settings are read afresh on each tick, so ApplySettings shows on the next frame.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.Windows.Interop;
using System.Windows.Controls;
using MouseFocusPro.Native;
using MouseFocusPro.Models;
using MouseFocusPro.Services;
using static MouseFocusPro.Native.NativeMethods;

namespace MouseFocusPro.Overlay
{
    public partial class OverlayWindow : Window
    {
        /// <summary>
        /// Every render tick reads this for the Ctrl and Shift state, and Cleanup disposes it.
        /// </summary>
        private readonly KeyboardStateTracker _keyboardTracker;
        /// <summary>
        /// ApplySettings replaces this reference without copying it, so edits made to the same
        /// object elsewhere also show on the next tick.
        /// </summary>
        private AppSettings _settings;

        /// <summary>
        /// Stays zero until SourceInitialized fires, so every native call that uses it first checks
        /// for zero.
        /// </summary>
        private IntPtr _hwnd = IntPtr.Zero;    // cached for the per-tick SetWindowPos call

        // Ring state
        private double _ringX, _ringY;
        /// <summary>
        /// Stays false until the ring first becomes visible, so that first frame places the ring on
        /// the cursor instead of gliding it in from the origin.
        /// </summary>
        private bool _ringInitialized;
        /// <summary>
        /// Works separately from Ring.Enabled: the ring is hidden if either one is false.
        /// </summary>
        private bool _ringVisibleOverride = true;

        // Edge-triggered key/button state, so effects only start on press, not hold
        private bool _ctrlWasDown, _shiftWasDown, _leftWasDown, _rightWasDown;
        /// <summary>
        /// Holds the last position that counted as movement, which is updated only when the cursor
        /// moves more than half a unit.
        /// </summary>
        private Point _lastCursorPos;

        // Rendering started flag
        private bool _isRendering = false;

        // Diagnostic: log render-tick gaps + Ctrl/Shift state changes only, so the
        // file stays small and only records info useful for diagnosing input/render issues.
        private readonly string? _renderLogPath = InitRenderLog();

        // Track when the user last moved the cursor (for ring auto-hide).
        private DateTime _lastMoveTime = DateTime.Now;

        // Last logged Ctrl/Shift state and tick time, used by LogRenderTick.
        private bool _lastLoggedCtrl, _lastLoggedShift;
        /// <summary>
        /// MinValue marks that no tick has happened yet, so the first logged gap is 0.
        /// </summary>
        private DateTime _lastTickTimestamp = DateTime.MinValue;

        // Zoom magnifier redraws only this often. Capturing the screen region and
        // converting it to a BitmapSource is slow enough to lower the frame rate if
        // done on every render tick; the ring/spotlight/effects are just canvas
        // shapes and run every tick.
        private static readonly TimeSpan ZoomCaptureInterval = TimeSpan.FromMilliseconds(50);
        /// <summary>
        /// MinValue makes the first Ctrl press capture the screen on its very first tick.
        /// </summary>
        private DateTime _lastZoomCaptureTime = DateTime.MinValue;
        /// <summary>
        /// Holds the last successful capture and is cleared when Ctrl is released.
        /// </summary>
        private BitmapSource? _cachedZoomBitmap;

        /// <summary>
        /// Keeps the settings by reference and sizes the overlay to the virtual screen. The bounds
        /// are set again whenever display settings change.
        /// </summary>
        public OverlayWindow(AppSettings settings)
        {
            InitializeComponent();

            _settings = settings;
            _keyboardTracker = new KeyboardStateTracker();

            // Cover the full virtual screen (all monitors).
            Left = SystemParameters.VirtualScreenLeft;
            Top = SystemParameters.VirtualScreenTop;
            Width = SystemParameters.VirtualScreenWidth;
            Height = SystemParameters.VirtualScreenHeight;
            // The canvas gets the same size, so shapes on any monitor fall inside it.
            RootCanvas.Width = Width;
            RootCanvas.Height = Height;

            // The native handle exists only after the source is initialized, so the click-through
            // styles and the cached handle are set here instead of in the constructor.
            SourceInitialized += (_, _) =>
            {
                NativeMethods.MakeClickThrough(this);
                _hwnd = new WindowInteropHelper(this).Handle;
            };

            SystemEvents_DisplaySettingsChanged();
            Microsoft.Win32.SystemEvents.DisplaySettingsChanged += (_, _) => SystemEvents_DisplaySettingsChanged();
        }

        /// <summary>
        /// Adapts the method to the Rendering event's signature. The event fires once per frame on
        /// the UI thread while this is subscribed.
        /// </summary>
        private void OnCompositionRendering(object? sender, EventArgs e)
        {
            RenderTick(sender, e);
        }

        private void SystemEvents_DisplaySettingsChanged()
        {
            // Invoke runs the update synchronously on the window's thread, whichever thread raised
            // the display event.
            Dispatcher.Invoke(() =>
            {
                Left = SystemParameters.VirtualScreenLeft;
                Top = SystemParameters.VirtualScreenTop;
                Width = SystemParameters.VirtualScreenWidth;
                Height = SystemParameters.VirtualScreenHeight;
                RootCanvas.Width = Width;
                RootCanvas.Height = Height;
            });
        }

        /// <summary>
        /// Only swaps the reference and redraws nothing; the next tick reads the new values.
        /// </summary>
        public void ApplySettings(AppSettings settings)
        {
            _settings = settings;
        }

        public void StartRendering()
        {
            // The flag stops a second call from subscribing twice, which would run RenderTick
            // twice per frame.
            if (_isRendering) return;
            _isRendering = true;
            // Hook into WPF's per-frame composition callback.
            CompositionTarget.Rendering += OnCompositionRendering;
        }

        public void StopRendering()
        {
            // Unsubscribes only when subscribed, so a second call returns at once.
            if (!_isRendering) return;
            _isRendering = false;
            CompositionTarget.Rendering -= OnCompositionRendering;
        }

        /// <summary>Temporarily shows/hides the ring while preserving its saved
        /// enabled setting.</summary>
        public void SetRingVisibleOverride(bool visible)
        {
            // Checked on each tick alongside Ring.Enabled. Passing false hides the ring without
            // changing the saved setting.
            _ringVisibleOverride = visible;
        }

        /// <summary>
        /// Whether Ctrl/Shift is currently detected down by the keyboard tracker.
        /// Exposed instead of making _keyboardTracker public.
        /// </summary>
        public bool IsCtrlDetected => _keyboardTracker.IsCtrlDown;
        public bool IsShiftDetected => _keyboardTracker.IsShiftDown;

        /// <summary>
        /// Disposes the keyboard tracker but does not stop rendering.
        /// </summary>
        public void Cleanup() => _keyboardTracker.Dispose();

        /// <summary>
        /// Creates or truncates render-debug.log next to the executable, or in the app base
        /// directory when the module path is not available, and returns its path. Any failure
        /// returns null, which turns logging off.
        /// </summary>
        private static string? InitRenderLog()
        {
            try
            {
                string dir = System.IO.Path.GetDirectoryName(System.Diagnostics.Process.GetCurrentProcess().MainModule?.FileName)
                             ?? AppContext.BaseDirectory;
                string path = System.IO.Path.Combine(dir, "render-debug.log");
                System.IO.File.WriteAllText(path, $"=== render loop debug log started {DateTime.Now:O} ===\r\n");
                return path;
            }
            catch { return null; }
        }
        /// <summary>
        /// Writes a line only when Ctrl or Shift changed since the last call or the gap since the
        /// previous tick is over 60 ms. For example, ticks at 10.000 s and 10.080 s give gap=80
        /// with a STALL mark. The tick time is recorded on every call, whether or not a line is
        /// written, so each gap is measured from the previous tick.
        /// </summary>
        private void LogRenderTick(bool ctrlDown, bool shiftDown)
        {
            if (_renderLogPath == null) return;
            DateTime now = DateTime.Now;
            double gapMs = _lastTickTimestamp == DateTime.MinValue ? 0 : (now - _lastTickTimestamp).TotalMilliseconds;
            _lastTickTimestamp = now;

            bool ctrlChanged = ctrlDown != _lastLoggedCtrl;
            bool shiftChanged = shiftDown != _lastLoggedShift;
            bool stalled = gapMs > 60;

            if (ctrlChanged || shiftChanged || stalled)
            {
                try
                {
                    System.IO.File.AppendAllText(_renderLogPath,
                        $"{now:HH:mm:ss.fff}  gap={gapMs:F0}ms  ctrl={ctrlDown}  shift={shiftDown}"
                        + (stalled ? "  <-- STALL (tick loop paused)" : "")
                        + (ctrlChanged ? "  [ctrl changed]" : "")
                        + (shiftChanged ? "  [shift changed]" : "")
                        + "\r\n");
                }
                catch { }
            }
            // Updated after the write, so the next tick compares against this one.
            _lastLoggedCtrl = ctrlDown;
            _lastLoggedShift = shiftDown;
        }

        // Runs every composition frame. Ctrl/Shift state is read from
        // KeyboardStateTracker's fields, so nothing here blocks; every part
        // (ring, zoom, spotlight, click ripples) is updated once per tick.
        private void RenderTick(object? sender, EventArgs e)
        {
            // Read once here for logging and for the ring decision; UpdateZoom and UpdateSpotlight
            // read the tracker again themselves.
            bool ctrlHeld = _keyboardTracker.IsCtrlDown;
            bool shiftHeld = _keyboardTracker.IsShiftDown;

            LogRenderTick(ctrlHeld, shiftHeld);

            // GetCursorPos returns physical pixels. Dividing by the DPI scale gives
            // device-independent units, and subtracting Left and Top makes them window-local. At
            // 150% scaling, pixel X 1500 becomes 1000, and with Left = 0 the local X is 1000. The
            // raw pixel point is kept for the screen capture.
            GetCursorPos(out POINT pt);
            DpiScale dpi = VisualTreeHelper.GetDpi(this);
            Point cursorScreen = new Point(pt.X, pt.Y);
            Point cursorScreenDip = new Point(cursorScreen.X / dpi.DpiScaleX, cursorScreen.Y / dpi.DpiScaleY);
            Point cursorLocal = new Point(cursorScreenDip.X - Left, cursorScreenDip.Y - Top);

            bool ctrlZoomActive = _settings.Zoom.Enabled && ctrlHeld;
            bool shiftSpotlightActive = _settings.Spotlight.Enabled && shiftHeld;

            // Idle tracking runs before the ring update so that the ring sees this tick's
            // movement.
            UpdateIdleTracking(cursorLocal);
            // Passing true hides the ring while the lens or spotlight is showing.
            UpdateRing(cursorLocal, ctrlZoomActive || shiftSpotlightActive);
            UpdateZoom(cursorLocal, cursorScreen);
            UpdateSpotlight(cursorLocal);
            UpdateClickRipples(cursorLocal);

            // Settle pending position/visibility changes once per tick.
            UpdateLayout();

            // Nudge the window with SWP_FRAMECHANGED every tick; position, size,
            // z-order and activation stay as they are.
            if (_hwnd != IntPtr.Zero) SetWindowPos(_hwnd, IntPtr.Zero, 0, 0, 0, 0, SWP_NOMOVE | SWP_NOSIZE | SWP_NOZORDER | SWP_NOACTIVATE | SWP_FRAMECHANGED);
        }

        private void UpdateIdleTracking(Point cursorLocal)
        {
            // Compares against the last recorded movement point rather than the previous tick, so
            // slow drift adds up until it passes 0.5 units.
            if ((cursorLocal - _lastCursorPos).Length > 0.5)
            {
                _lastMoveTime = DateTime.Now;
                _lastCursorPos = cursorLocal;
            }
        }

        /// <summary>
        /// Hides the ring when it is disabled, overridden, idle, or another mode is active.
        /// Otherwise it moves the ring toward the cursor and applies its style again on every tick.
        /// </summary>
        private void UpdateRing(Point cursor, bool hideForOtherMode)
        {
            RingSettings r = _settings.Ring;
            // With HideWhenIdle on and the default 2000 ms, the ring disappears two seconds after
            // the last movement and comes back on the next move.
            bool idle = r.HideWhenIdle && (DateTime.Now - _lastMoveTime).TotalMilliseconds > r.IdleTimeoutMs;
            if (!r.Enabled || !_ringVisibleOverride || idle || hideForOtherMode)
            {
                // Hiding by opacity leaves _ringX and _ringY untouched, so with smoothing on the
                // ring glides from its old spot when it reappears.
                MouseRing.Opacity = 0;
                return;
            }

            MouseRing.Opacity = 1;

            if (!_ringInitialized)
            {
                _ringX = cursor.X;
                _ringY = cursor.Y;
                _ringInitialized = true;
            }
            else if (r.SmoothFollow)
            {
                // Per-tick lerp towards the cursor.
                double alpha = 1.0 - Math.Clamp(r.Smoothness, 0, 0.95);
                // alpha is 1 − Smoothness clamped to 0–0.95. The default 0.25 gives 0.75, so a
                // ring at 0 with the cursor at 100 moves to 75, then to 93.75. The clamp keeps
                // alpha at 0.05 or more, so the ring always closes in; a Smoothness of 0 or less
                // makes it snap to the cursor.
                _ringX += (cursor.X - _ringX) * alpha;
                _ringY += (cursor.Y - _ringY) * alpha;
            }
            else
            {
                _ringX = cursor.X;
                _ringY = cursor.Y;
            }

            // Size, stroke and glow are applied again on every tick, so changed settings show at
            // once.
            double d = r.Diameter;

            MouseRing.Width = d;
            MouseRing.Height = d;
            MouseRing.StrokeThickness = r.Thickness;
            MouseRing.Stroke = BrushFromHex(r.Color, r.Opacity);
            if (r.GlowEnabled)
            {
                // BlurRadius starts at 12 for zero intensity, and the default 0.4 gives 20 with a
                // shadow opacity of 0.4. Intensities above 1 keep widening the blur, but the
                // opacity stays at 1.
                MouseRing.Effect = new System.Windows.Media.Effects.DropShadowEffect
                {
                    Color = ColorFromHex(r.Color),
                    BlurRadius = 12.0 + r.GlowIntensity * 20.0,
                    ShadowDepth = 0,
                    // GlowIntensity also drives the drop shadow's opacity.
                    Opacity = Math.Clamp(r.GlowIntensity, 0, 1),
                };
            }
            else
            {
                MouseRing.Effect = null;
            }

            // Canvas positions are top-left corners, so half the diameter is subtracted to center
            // the ring on the smoothed point. The default diameter of 70 gives an offset of 35.
            Canvas.SetLeft(MouseRing, _ringX - d / 2);
            Canvas.SetTop(MouseRing, _ringY - d / 2);
        }

        /// <summary>
        /// Shows the magnifier while Zoom is enabled and Ctrl is down. The lens and border follow
        /// the cursor on every tick, while the image inside is refreshed at most every 50 ms.
        /// </summary>
        private void UpdateZoom(Point cursorLocal, Point cursorScreen)
        {
            ZoomSettings z = _settings.Zoom;
            bool active = z.Enabled && _keyboardTracker.IsCtrlDown;
            if (!active)
            {
                ZoomLens.Opacity = 0;
                ZoomLensBorder.Opacity = 0;
                ZoomCrosshair.Opacity = 0;
                _ctrlWasDown = false;
                // Clearing the cache on release stops the old image from being applied to the lens
                // again until a new capture succeeds.
                _cachedZoomBitmap = null;
                return;
            }

            _ctrlWasDown = true;

            double bubbleDiameter = z.Diameter;
            // Factors under 1 are raised to 1, so the captured square is never larger than the
            // lens.
            double desiredFactor = Math.Max(1.0, z.Factor);

            // Only redraw the magnifier contents (not the bubble/border/crosshair geometry,
            // which is cheap and stays current every tick) at ZoomCaptureInterval — capturing
            // the screen region and converting it to a WPF BitmapSource is the expensive part.
            // GetCursorPos runs every tick regardless, so re-pinning when the mouse actually
            // moves is unaffected.
            if (DateTime.Now - _lastZoomCaptureTime >= ZoomCaptureInterval)
            {
                // The source square's side is in screen pixels. A 120 lens at factor 2 gives a
                // side of 60, centered by subtracting 30 (integer halving), so cursor pixel (500,
                // 300) captures from (470, 270). Very large factors are held at a minimum of 4
                // pixels: 120 / 50 = 2.4 is raised to 4.
                int zoomedWidth = Math.Max(4, (int)(bubbleDiameter / desiredFactor));
                int captureX = (int)(cursorScreen.X - zoomedWidth / 2);
                int captureY = (int)(cursorScreen.Y - zoomedWidth / 2);

                // Exclude this overlay from the capture so the magnifier shows what is
                // beneath it rather than the overlay itself.
                if (_hwnd != IntPtr.Zero) SetWindowDisplayAffinity(_hwnd, WDA_EXCLUDEFROMCAPTURE);
                BitmapSource? liveCapture = CaptureScreenRegion(captureX, captureY, zoomedWidth, zoomedWidth);
                // Affinity returns to normal right after the capture, so the overlay is excluded
                // only while the copy is taken.
                if (_hwnd != IntPtr.Zero) SetWindowDisplayAffinity(_hwnd, WDA_NONE);

                // A null capture means the capture failed for this frame; keeping the
                // last good capture beats clearing the lens to transparent.
                if (liveCapture != null) _cachedZoomBitmap = liveCapture;
                // The timestamp advances even when the capture fails, so a failing capture is
                // retried at most every 50 ms.
                _lastZoomCaptureTime = DateTime.Now;
            }

            // Keep `_cachedZoomBitmap` across ticks (not just for the tick it was captured
            // on), so the lens stays filled on the ticks where the re-capture is skipped.
            if (_cachedZoomBitmap != null)
            {
                // UniformToFill stretches the small square capture over the whole lens, which is
                // what creates the magnification. A new brush is built from the cached bitmap on
                // every tick.
                ZoomLens.Fill = new ImageBrush(_cachedZoomBitmap) { Stretch = Stretch.UniformToFill };
            }

            ZoomLens.Width = bubbleDiameter;
            ZoomLens.Height = bubbleDiameter;
            ZoomLens.Opacity = 1;
            Canvas.SetLeft(ZoomLens, cursorLocal.X - bubbleDiameter / 2);
            Canvas.SetTop(ZoomLens, cursorLocal.Y - bubbleDiameter / 2);

            ZoomLensBorder.Width = bubbleDiameter;
            ZoomLensBorder.Height = bubbleDiameter;
            // The lens border uses the ring's color at full opacity with a fixed 2-unit stroke.
            ZoomLensBorder.Stroke = BrushFromHex(_settings.Ring.Color, 1.0);
            ZoomLensBorder.StrokeThickness = 2;
            ZoomLensBorder.Opacity = 1;
            Canvas.SetLeft(ZoomLensBorder, cursorLocal.X - bubbleDiameter / 2);
            Canvas.SetTop(ZoomLensBorder, cursorLocal.Y - bubbleDiameter / 2);

            if (z.ShowCrosshair)
            {
                // Draws two lines through the cursor, each as long as the lens diameter, and
                // rebuilds them on every tick because they move with the cursor.
                GeometryGroup crosshair = new GeometryGroup();
                double half = bubbleDiameter / 2;
                crosshair.Children.Add(new LineGeometry(new Point(cursorLocal.X - half, cursorLocal.Y), new Point(cursorLocal.X + half, cursorLocal.Y)));
                crosshair.Children.Add(new LineGeometry(new Point(cursorLocal.X, cursorLocal.Y - half), new Point(cursorLocal.X, cursorLocal.Y + half)));
                ZoomCrosshair.Data = crosshair;
                ZoomCrosshair.Stroke = Brushes.White;
                ZoomCrosshair.StrokeThickness = 1;
                ZoomCrosshair.Opacity = 1;
            }
            else
            {
                ZoomCrosshair.Opacity = 0;
            }
        }

        /// <summary>
        /// Copies a screen rectangle into a GDI+ bitmap, then passes its locked pixels to
        /// BitmapSource.Create. Format32bppArgb is stored in memory as blue, green, red, alpha,
        /// which matches Bgra32. Any exception, such as an invalid size or a failed screen copy,
        /// returns null, and the caller keeps its previous image.
        /// </summary>
        private static BitmapSource? CaptureScreenRegion(int x, int y, int width, int height)
        {
            try
            {
                using System.Drawing.Bitmap bmp = new System.Drawing.Bitmap(width, height, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
                using (System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(bmp))
                {
                    g.CopyFromScreen(x, y, 0, 0, new System.Drawing.Size(width, height), System.Drawing.CopyPixelOperation.SourceCopy);
                }

                System.Drawing.Imaging.BitmapData data = bmp.LockBits(new System.Drawing.Rectangle(0, 0, bmp.Width, bmp.Height), System.Drawing.Imaging.ImageLockMode.ReadOnly, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
                var source = BitmapSource.Create(
                    data.Width,
                    data.Height,
                    dpiX: 96,
                    dpiY: 96,
                    pixelFormat: PixelFormats.Bgra32,
                    palette: null,
                    buffer: data.Scan0,
                    bufferSize: data.Stride * data.Height,
                    stride: data.Stride);

                // Unlocked only after Create has read from Scan0. Freezing makes the result
                // unchangeable, so it can be held across ticks.
                bmp.UnlockBits(data);
                source.Freeze();
                return source;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// While Spotlight is enabled and Shift is down, tints the whole overlay except for a
        /// circle around the cursor.
        /// </summary>
        private void UpdateSpotlight(Point cursorLocal)
        {
            SpotlightSettings s = _settings.Spotlight;
            bool active = s.Enabled && _keyboardTracker.IsShiftDown;
            if (!active)
            {
                SpotlightPath.Opacity = 0;
                SpotlightBorder.Opacity = 0;
                _shiftWasDown = false;
                return;
            }

            _shiftWasDown = true;

            double holeDiameter = s.Diameter;

            // Full-window rectangle with a circular hole around the cursor.
            RectangleGeometry screenRect = new RectangleGeometry(new Rect(0, 0, Width, Height));
            EllipseGeometry hole = new EllipseGeometry(cursorLocal, holeDiameter / 2, holeDiameter / 2);
            // EvenOdd leaves unfilled the area covered by both the rectangle and the circle, which
            // cuts the hole. The default Diameter of 180 gives a radius of 90.
            GeometryGroup spotlight = new GeometryGroup { FillRule = FillRule.EvenOdd };
            spotlight.Children.Add(screenRect);
            spotlight.Children.Add(hole);
            SpotlightPath.Data = spotlight;
            // The tint's alpha comes from Spotlight.Opacity, so 0.5 gives byte 127.
            SpotlightPath.Fill = BrushFromHex(s.Color, s.Opacity);
            SpotlightPath.Opacity = 1;

            if (s.ShowBorder)
            {
                SpotlightBorder.Width = holeDiameter;
                SpotlightBorder.Height = holeDiameter;
                // The border uses the tint color at 0.9 opacity and is centered on the hole in the
                // same way as the ring.
                SpotlightBorder.Stroke = BrushFromHex(s.Color, 0.9);
                SpotlightBorder.StrokeThickness = s.BorderThickness;
                SpotlightBorder.Opacity = 1;
                Canvas.SetLeft(SpotlightBorder, cursorLocal.X - holeDiameter / 2);
                Canvas.SetTop(SpotlightBorder, cursorLocal.Y - holeDiameter / 2);
            }
            else
            {
                SpotlightBorder.Opacity = 0;
            }
        }

        /// <summary>
        /// Starts a ripple on each press edge of the left or right button, then animates each
        /// active ripple from its own start time.
        /// </summary>
        private void UpdateClickRipples(Point cursorLocal)
        {
            ClickEffectsSettings c = _settings.ClickEffects;
            // Uses the high bit of GetAsyncKeyState, which reports whether the button is down
            // right now.
            bool leftDown = IsKeyDown(VK_LBUTTON);
            bool rightDown = IsKeyDown(VK_RBUTTON);

            // Edge-triggered, so holding the button doesn't keep restarting the
            // ripple every frame.
            if (c.LeftClickRipple && leftDown && !_leftWasDown)
            {
                _leftRippleActive = true;
                _leftRippleStart = DateTime.Now;
            }
            // Updated whether or not ripples are enabled, so turning the setting on during a hold
            // fires nothing until the next press.
            _leftWasDown = leftDown;

            if (c.RightClickRipple && rightDown && !_rightWasDown)
            {
                _rightRippleActive = true;
                _rightRippleStart = DateTime.Now;
            }
            _rightWasDown = rightDown;

            // Left-click: single 300ms ripple.
            if (_leftRippleActive)
            {
                // t runs from 0 to 1 over 300 ms while the radius grows to 40 and the alpha fades
                // from full. At 150 ms, t = 0.5 gives radius 20, width 40 and alpha 127.
                double t = (DateTime.Now - _leftRippleStart).TotalMilliseconds / 300.0;
                if (t >= 1.0)
                {
                    // Once t reaches 1, the ripple is hidden and marked inactive.
                    _leftRippleActive = false;
                    LeftClickRipple.Opacity = 0;
                }
                else
                {
                    double r = 40.0 * t;
                    LeftClickRipple.Width = r * 2;
                    LeftClickRipple.Height = r * 2;
                    LeftClickRipple.Stroke = BrushFromHex(_settings.Ring.Color, 1.0 - t);
                    LeftClickRipple.StrokeThickness = 2;
                    LeftClickRipple.Opacity = 1;
                    Canvas.SetLeft(LeftClickRipple, cursorLocal.X - r);
                    Canvas.SetTop(LeftClickRipple, cursorLocal.Y - r);
                }
            }

            // Right-click: dashed 300ms ripple for visual distinction.
            if (_rightRippleActive)
            {
                // Uses the same timing as the left ripple; only the 2-on, 2-off dash pattern is
                // different.
                double t = (DateTime.Now - _rightRippleStart).TotalMilliseconds / 300.0;
                if (t >= 1.0)
                {
                    _rightRippleActive = false;
                    RightClickRipple.Opacity = 0;
                }
                else
                {
                    double r = 40.0 * t;
                    RightClickRipple.Width = r * 2;
                    RightClickRipple.Height = r * 2;
                    RightClickRipple.StrokeDashArray = new DoubleCollection { 2, 2 };
                    RightClickRipple.Stroke = BrushFromHex(_settings.Ring.Color, 1.0 - t);
                    RightClickRipple.StrokeThickness = 2;
                    RightClickRipple.Opacity = 1;
                    Canvas.SetLeft(RightClickRipple, cursorLocal.X - r);
                    Canvas.SetTop(RightClickRipple, cursorLocal.Y - r);
                }
            }
        }

        /// <summary>
        /// Holds the ripple animation state, which is set on a press edge and cleared when the 300
        /// ms run ends.
        /// </summary>
        private bool _leftRippleActive;
        private bool _rightRippleActive;
        private DateTime _leftRippleStart;
        private DateTime _rightRippleStart;

        /// <summary>
        /// Parses any string that WPF's ColorConverter accepts, such as #RRGGBB, and falls back to
        /// purple if parsing fails.
        /// </summary>
        private static Color ColorFromHex(string hex)
        {
            try { return (Color)ColorConverter.ConvertFromString(hex); }
            catch { return Colors.Purple; }
        }

        /// <summary>
        /// Replaces the parsed alpha with the given opacity scaled to 0–255 and clamped, so 1.2
        /// becomes 255 and 0.5 becomes 127. The brush is frozen because nothing changes it after
        /// creation.
        /// </summary>
        private static Brush BrushFromHex(string hex, double opacity)
        {
            Color c = ColorFromHex(hex);
            c.A = (byte)Math.Clamp(opacity * 255, 0, 255);
            SolidColorBrush brush = new SolidColorBrush(c);
            brush.Freeze();
            return brush;
        }
    }
}
