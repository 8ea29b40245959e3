using Evritra.VantageService.Utilities.LogUtil;
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using WidgetShared.Utilities;

namespace DraneVo.Utilities
{
    /// <summary>
    /// Size and place of the widget window: the page asks for a size in its own pixels, which is
    /// scaled by the screen's ratio; the window is kept inside the working area of its screen.
    /// Also joins the window to the host-control commands (ReloadUI, Quit).
    /// </summary>
    public static class WindowHelper
    {
        private const int DefaultMargin = 16;

        private static WidgetForm _form;
        private static Point? _smallSizeWindowPosition;

        /// <summary>
        /// Window size in screen pixels, as last set by the page.
        /// </summary>
        public static int WindowWidth { get; private set; }

        public static int WindowHeight { get; private set; }

        public static void Initialize(WidgetForm form)
        {
            _form = form;
            var dispatcher = new VantageUiDispatcher(form);
            WidgetHostContracthandler.Instance.UiDispatcher = dispatcher;
            WidgetHostContracthandler.Instance.RegisterReloadUIHandler(() => form.ReloadUI());
            WidgetHostContracthandler.Instance.RegisterQuitHandler(() => Application.Exit());
        }

        /// <summary>
        /// Screen DPI over 96 for the window's screen; 1 before the window exists.
        /// </summary>
        public static double GetScreenScaleRatio()
        {
            try
            {
                using (var graphics = _form != null && _form.IsHandleCreated ? _form.CreateGraphics() : Graphics.FromHwnd(IntPtr.Zero))
                {
                    return graphics.DpiX / 96.0;
                }
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Error("GetScreenScaleRatio error: " + ex.Message);
            }

            return 1;
        }

        public static int GetCurrentScreenHeight()
        {
            return CurrentScreen().WorkingArea.Height;
        }

        public static bool IsInPrimaryScreen()
        {
            return CurrentScreen().Primary;
        }

        public static void SetWindowSize(int width, int height)
        {
            SetWindowSizeWithoutAutoAdjust(width, height);
            AutoAdjustWindowPos(false);
        }

        public static void SetWindowSizeWithoutAutoAdjust(int width, int height)
        {
            var ratio = GetScreenScaleRatio();
            WindowWidth = (int)(width * ratio);
            WindowHeight = (int)(height * ratio);
            if (_form != null)
            {
                _form.Size = new Size(WindowWidth, WindowHeight);
            }
        }

        /// <summary>
        /// A window taller than its screen's working area is shrunk to fit, keeping its ratio of
        /// width to height.
        /// </summary>
        public static void CorrectAspectRatio()
        {
            if (_form == null || WindowWidth <= 0 || WindowHeight <= 0)
            {
                return;
            }

            var maxHeight = GetCurrentScreenHeight();
            if (WindowHeight > maxHeight)
            {
                WindowWidth = (int)((long)WindowWidth * maxHeight / WindowHeight);
                WindowHeight = maxHeight;
                _form.Size = new Size(WindowWidth, WindowHeight);
            }

            AutoAdjustWindowPos(false);
        }

        /// <summary>
        /// Keeps the window inside the working area of its screen; toDefaultPosition (or a window
        /// that lies on no screen) puts it at the bottom right corner of that area.
        /// </summary>
        public static void AutoAdjustWindowPos(bool toDefaultPosition)
        {
            if (_form == null)
            {
                return;
            }

            var area = CurrentScreen().WorkingArea;
            if (toDefaultPosition || !IsOnAnyScreen(_form.Bounds))
            {
                _form.Location = new Point(area.Right - _form.Width - DefaultMargin, area.Bottom - _form.Height - DefaultMargin);
            }

            _form.Location = Clamp(_form.Bounds, area);
        }

        /// <summary>
        /// Keeps the window inside the working area of its screen; a window that lies on no screen
        /// is kept inside the screen that holds pt.
        /// </summary>
        public static void AutoAdjustWindowPos(Point pt)
        {
            if (_form == null)
            {
                return;
            }

            var screen = IsOnAnyScreen(_form.Bounds) ? CurrentScreen() : Screen.FromPoint(pt);
            _form.Location = Clamp(_form.Bounds, screen.WorkingArea);
        }

        public static void SaveSmallSizeWindowPosition()
        {
            _smallSizeWindowPosition = _form?.Location;
        }

        public static void RestoreSmallSizeWindowPosition()
        {
            if (_form != null && _smallSizeWindowPosition.HasValue)
            {
                _form.Location = _smallSizeWindowPosition.Value;
                AutoAdjustWindowPos(false);
            }
        }

        public static void DeleteSmallSizeWindowPosition()
        {
            _smallSizeWindowPosition = null;
        }

        public static bool IsWebUpdateReady()
        {
            return _form?.IsWebUpdateReady() ?? false;
        }

        public static void Reload()
        {
            _form?.ReloadUI();
        }

        public static void HideWidget()
        {
            _form?.HideWidget();
        }

        internal static Point Clamp(Rectangle window, Rectangle area)
        {
            var x = Math.Max(area.Left, Math.Min(window.Left, area.Right - window.Width));
            var y = Math.Max(area.Top, Math.Min(window.Top, area.Bottom - window.Height));
            return new Point(x, y);
        }

        private static bool IsOnAnyScreen(Rectangle bounds)
        {
            return Screen.AllScreens.Any(screen => screen.WorkingArea.IntersectsWith(bounds));
        }

        private static Screen CurrentScreen()
        {
            return _form != null ? Screen.FromControl(_form) : Screen.PrimaryScreen;
        }
    }
}
