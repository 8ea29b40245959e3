using System;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.Win32;

/// <summary>
/// Custom high contrast control for Widget Reserved Space.
/// </summary>
public class HighContrastButton : Button
{
    /// <summary>
    /// Set hoveding button flag.
    /// </summary>
    private bool _isHovered = false;

    /// <summary>
    /// Set pressed button flag.
    /// </summary>
    private bool _isPressed = false;

    /// <summary>
    /// Initializes a new instance of the <see cref="HighContrastButton"/> class.
    /// </summary>
    public HighContrastButton()
    {
        SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
        FlatStyle = FlatStyle.Flat;
    }

    /// <summary>
    /// Set button to be high contrast mode or not.
    /// </summary>
    private bool IsHighContrast => SystemInformation.HighContrast;

    /// <summary>
    /// Override OnPaint.
    /// </summary>
    /// <param name="e">PaintEventArgs.</param>
    protected override void OnPaint(PaintEventArgs e)
    {
        if (!this.IsHighContrast || e.Graphics == null)
        {
            base.OnPaint(e);
            return;
        }

        Color backColor = this.GetSystemButtonColor(this._isHovered, this._isPressed);
        Color borderColor = this._isHovered ? SystemColors.ActiveBorder : SystemColors.InactiveBorder;
        Color textColor = this.GetSystemButtonTextColor(this._isHovered, this._isPressed);
        TextFormatFlags flags = TextFormatFlags.EndEllipsis | TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter;

        using (SolidBrush backBrush = new SolidBrush(backColor))
        {
            e.Graphics.FillRectangle(backBrush, this.ClientRectangle);
        }

        using (Pen borderPen = new Pen(borderColor, 1))
        {
            e.Graphics.DrawRectangle(borderPen, 0, 0, this.Width - 1, this.Height - 1);
        }

        TextRenderer.DrawText(
            e.Graphics, this.Text, this.Font, this.ClientRectangle, textColor, flags);

        if (this.Focused)
        {
            ControlPaint.DrawFocusRectangle(e.Graphics, this.ClientRectangle);
        }
    }

    /// <summary>
    /// Override OnMouseEnter.
    /// </summary>
    /// <param name="e">Event Arg.</param>
    protected override void OnMouseEnter(EventArgs e)
    {
        this._isHovered = true;
        this.Invalidate();
        base.OnMouseEnter(e);
    }

    /// <summary>
    /// Override OnMouseLeave.
    /// </summary>
    /// <param name="e">Event Arg.</param>
    protected override void OnMouseLeave(EventArgs e)
    {
        this._isHovered = false;
        this.Invalidate();
        base.OnMouseLeave(e);
    }

    /// <summary>
    /// Override OnMouseDown.
    /// </summary>
    /// <param name="e">Event Arg.</param>
    protected override void OnMouseDown(MouseEventArgs e)
    {
        this._isPressed = true;
        this.Invalidate();
        base.OnMouseDown(e);
    }

    /// <summary>
    /// Override OnMouseUp.
    /// </summary>
    /// <param name="e">Event Arg.</param>
    protected override void OnMouseUp(MouseEventArgs e)
    {
        this._isPressed = false;
        this.Invalidate();
        base.OnMouseUp(e);
    }

    /// <summary>
    /// Override OnHandleCreated.
    /// </summary>
    /// <param name="e">Event Arg.</param>
    protected override void OnHandleCreated(EventArgs e)
    {
        base.OnHandleCreated(e);
        SystemEvents.UserPreferenceChanged += this.OnSystemThemeChanged;
    }

    /// <summary>
    /// Override OnHandleDestroyed.
    /// </summary>
    /// <param name="e">Event Arg.</param>
    protected override void OnHandleDestroyed(EventArgs e)
    {
        SystemEvents.UserPreferenceChanged -= this.OnSystemThemeChanged;
        base.OnHandleDestroyed(e);
    }

    private void OnSystemThemeChanged(object sender, UserPreferenceChangedEventArgs e)
    {
        if (e.Category == UserPreferenceCategory.Color)
        {
            this.Invalidate();
        }
    }

    /// <summary>
    /// Get the button color by state and system color theme.
    /// </summary>
    /// <param name="isHovered">Is button hoveding or not.</param>
    /// <param name="isPressed">Is button pressed or not.</param>
    /// <returns>Color for button.</returns>
    private Color GetSystemButtonColor(bool isHovered, bool isPressed)
    {
        if (!this.IsHighContrast)
        {
            return Color.Empty;
        }

        if (isPressed)
        {
            return SystemColors.HotTrack;
        }

        if (isHovered)
        {
            return SystemColors.Highlight;
        }

        return SystemColors.ButtonFace;
    }

    /// <summary>
    /// Get the button's text color by state and system color theme.
    /// </summary>
    /// <param name="isHovered">Is button hoveding or not.</param>
    /// <param name="isPressed">Is button pressed or not.</param>
    /// <returns>Color for test in button.</returns>
    private Color GetSystemButtonTextColor(bool isHovered, bool isPressed)
    {
        if (!this.IsHighContrast)
        {
            return this.Enabled ? SystemColors.ControlText : SystemColors.GrayText;
        }

        if (isPressed)
        {
            return SystemColors.HighlightText;
        }

        if (isHovered)
        {
            return SystemColors.HighlightText;
        }

        return this.Enabled ? SystemColors.ControlText : SystemColors.GrayText;
    }
}
