/*
 * Lets a WinForms form register with the Windows shell as a desktop toolbar through
 * SHAppBarMessage, reserving a strip of a monitor along one edge. Setting Edge to a docked value
 * calls NewBar, which registers the window with its own callback message; sizeAppBar then asks the
 * shell for a rectangle, reserves it and moves the form. Setting Edge back to Float unregisters
 * the bar and restores the saved floating bounds. While registered, an application message filter
 * forwards the form's shell notifications, activation and position changes to the shell.
 * SizeChanged re-reserves the strip, and FormClosing disposes, which unregisters.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace ShellLib {

public class AppBar : IMessageFilter, IDisposable {

#region enums
  /// <summary>
  /// Flags, because GetTaskbarState casts the raw shell result straight to this type and callers
  /// test single bits.
  /// </summary>
  [Flags]
  public enum States : int {
    AutoHide    = 0x01,
    AlwaysOnTop = 0x02
  }
  /// <summary>
  /// Values 0 to 3 are passed as uEdge. Float marks the undocked state: the Edge setter unregisters
  /// the bar instead of reserving space.
  /// </summary>
  public enum Edges : int {
    Left = 0,
    Top = 1,
    Right = 2,
    Bottom = 3,
    Float = 4
  }
  /// <summary>
  /// Implicitly numbered from 0 and compared against WParam of the callback message.
  /// </summary>
  public enum Notifications : int {
    StateChange,
    PosChanged,
    FullScreenApp,
    WindowArrange
  }
  /// <summary>
  /// Passed as the message argument of SHAppBarMessage.
  /// </summary>
  public enum Messages : int {
    New = 0,
    Remove = 1,
    QueryPos = 2,
    SetPos = 3,
    GetState = 4,
    GetTaskBarPos = 5,
    Activate = 6,
    GetAutoHideBar = 7,
    SetAutoHideBar = 8,
    WindowPosChanged = 9,
    SetState = 10
  }
  public enum WM : int {
    ACTIVATE = 0x0006,
    WINDOWPOSCHANGED = 0x0047,
    NCHITTEST = 132,
  }
  public enum MousePositionCodes {
    HTERROR = (-2),
    HTTRANSPARENT = (-1),
    HTNOWHERE = 0,
    HTCLIENT = 1,
    HTCAPTION = 2,
    HTSYSMENU = 3,
    HTGROWBOX = 4,
    HTSIZE = HTGROWBOX,
    HTMENU = 5,
    HTHSCROLL = 6,
    HTVSCROLL = 7,
    HTMINBUTTON = 8,
    HTMAXBUTTON = 9,
    HTLEFT = 10,
    HTRIGHT = 11,
    HTTOP = 12,
    HTTOPLEFT = 13,
    HTTOPRIGHT = 14,
    HTBOTTOM = 15,
    HTBOTTOMLEFT = 16,
    HTBOTTOMRIGHT = 17,
    HTBORDER = 18,
    HTREDUCE = HTMINBUTTON,
    HTZOOM = HTMAXBUTTON,
    HTSIZEFIRST = HTLEFT,
    HTSIZELAST = HTBOTTOMRIGHT,
    HTOBJECT = 19,
    HTCLOSE = 20,
    HTHELP = 21,
  }
#endregion

//form we get passed to us
private Form        _f;
/// <summary>
/// Rectangle last granted by SetPos in sizeAppBar, updated even when NeverApplyFormBounds stops the
/// form from moving.
/// </summary>
public Rectangle    DesiredFormRect;
/// <summary>
/// Reentrancy guard: moving the form inside sizeAppBar raises SizeChanged, which would call
/// sizeAppBar again.
/// </summary>
private bool        _inSizeAppBar;
/// <summary>
/// Thickness used instead of _prevSize when UseEdgesSize is set.
/// </summary>
public Size         EdgesSize;
/// <summary>
/// When true, neither docking nor returning to Float moves the form; callers read DesiredFormRect
/// themselves.
/// </summary>
public bool         NeverApplyFormBounds;
public bool         UseEdgesSize;

/// <summary>
/// Zero means registration failed, and the constructor throws.
/// </summary>
private readonly uint _callbackMessageID;
private bool   _isAppbarMode;
private Edges  _edge = Edges.Float;
/// <summary>
/// Floating bounds captured at Load or NewBar. The size also serves as the docked thickness, and
/// f_SizeChanged updates its thickness dimension.
/// </summary>
private Size   _prevSize;
private Point  _prevLocation;
private bool    _inSetPos;
/// <summary>
/// If the form is already created and visible, Load will not fire again, so f_Load runs directly to
/// capture the current bounds.
/// </summary>
public AppBar(Form f) {
    _f = f;
    // system will send notifications to this message
    _callbackMessageID = registerCallbackMessage();
    //callbackMessageID was 0
    if (_callbackMessageID == 0)
        throw new Exception("RegisterCallbackMessage failed");

    f.Load += new EventHandler(f_Load);
    if (f.Created && f.Visible)
        f_Load(null, null);

    f.SizeChanged += new EventHandler(f_SizeChanged);
    f.FormClosing += new FormClosingEventHandler(f_FormClosing);

    // intercept WM_ACTIVATE and WM_WINDOWPOSCHANGED messages
    Application.AddMessageFilter(this);
}

private System.IntPtr Handle { get { return _f.Handle; } }

/// <summary>
/// Switching between two docked edges, for example Left to Top, makes NewBar return early because
/// the bar is already registered. sizeAppBar then re-queries with the new edge.
/// </summary>
public Edges Edge {
    get { return _edge; }
    set {
        if (_edge == value)
            return;
        _edge = value;
        if (value == Edges.Float) {
            Rectangle lastFloatRect;
            RemoveBar(out lastFloatRect);
            if (!NeverApplyFormBounds)
                _f.Bounds = lastFloatRect;
        }
        else
            NewBar(_f.Bounds);

        if (_isAppbarMode)
            sizeAppBar();
    }
}

/// <summary>
/// Clearing _f makes a second call return at once. Removing freshly created delegates works because
/// delegate equality compares target and method.
/// </summary>
public void Dispose() {
    if (_f == null)
        return;

    _f.Load -= new EventHandler(f_Load);
    _f.SizeChanged -= new EventHandler(f_SizeChanged);
    _f.FormClosing -= new FormClosingEventHandler(f_FormClosing);

    Rectangle lastFloatRect;
    RemoveBar(out lastFloatRect);

    Application.RemoveMessageFilter(this);

    _f = null;
}

//Intercepting appbar callback, activation and position messages of the form
public bool PreFilterMessage(ref Message m) {
    // Always returns false, so the form still receives every message. Messages for other windows,
    // or any message while not docked, are ignored.
    if (!_isAppbarMode || m.HWnd != _f.Handle)
        return false;
    else if (m.Msg == _callbackMessageID) {
        OnAppbarNotification(ref m);
    }
    else if (m.Msg == (int)WM.ACTIVATE) {
        Activate();
    }
    else if (m.Msg == (int)WM.WINDOWPOSCHANGED) {
        WindowPosChanged();
    }
    return false;
}

#region private functions
private void f_FormClosing(object sender, FormClosingEventArgs e) {
    this.Dispose();
}

/// <summary>
/// Only the thickness dimension counts. A top bar whose width changes from 800 to 900 but keeps its
/// height returns here without resizing.
/// </summary>
private void f_SizeChanged(object sender, EventArgs e) {
    if (!_isAppbarMode)
        return;
    if (_edge == Edges.Top || _edge == Edges.Bottom) {
        if (_prevSize.Height == _f.Size.Height)
            return;
        _prevSize.Height = _f.Size.Height; //to prevent recursive calls
    }
    else {
        if (_prevSize.Width == _f.Size.Width)
            return;
        _prevSize.Width = _f.Size.Width; //to prevent recursive calls
    }
    sizeAppBar();
}

private void f_Load(object sender, EventArgs e) {
    _prevSize = _f.Size;
    _prevLocation = _f.Location;
}

private static uint registerCallbackMessage() {
    // A fresh GUID string gives each instance a distinct registered message, so callbacks for
    // separate bars never mix.
    string messageName = System.Guid.NewGuid().ToString();
    return ShellApi.RegisterWindowMessage(messageName);
}

private void sizeAppBar() {
    if (_inSizeAppBar)
        return;
    _inSizeAppBar = true;
    ShellApi.RECT appRect = new ShellApi.RECT();
    Size formSize = _prevSize;
    if (UseEdgesSize)
        formSize = EdgesSize;

    //get current taskbar full monitors Rectangle
    Screen mon = Screen.PrimaryScreen;
    // Only a ticker.ScrollerForm can choose a monitor. Any other form docks on the primary screen.
    var sf = _f as ticker.ScrollerForm;
    if (sf != null) {
        if (sf.AtMonitorNumber >= 0 && sf.AtMonitorNumber < Screen.AllScreens.Length) {
            // AtMonitorNumber indexes Screen.AllScreens directly. A negative value, or one not
            // below the current screen count, falls back to the primary screen.
            mon = Screen.AllScreens[sf.AtMonitorNumber];
        }
    }
    appRect.top = mon.Bounds.Top;
    appRect.bottom = mon.Bounds.Bottom;
    appRect.left = mon.Bounds.Left;
    appRect.right = mon.Bounds.Right;

    //expand toward the set appbar dockingside (get xprected Rect to reserve space of taskbar)
    if (_edge == Edges.Left || _edge == Edges.Right) {
        if (_edge == Edges.Left)
            appRect.right = appRect.left + formSize.Width;
        else
            appRect.left = appRect.right - formSize.Width;
    }
    else if (_edge == Edges.Top)
        appRect.bottom = appRect.top + formSize.Height;
    else
        appRect.top = appRect.bottom - formSize.Height;

    //query for suggested position for reserverd space, possibly changing values of expectedReservedRect
    QueryPos(ref appRect);

    //now add front
    switch (_edge) {
        case Edges.Left: appRect.right = appRect.left + formSize.Width; break;
        case Edges.Right: appRect.left = appRect.right - formSize.Width; break;
        case Edges.Top: appRect.bottom = appRect.top + formSize.Height; break;
        case Edges.Bottom: appRect.top = appRect.bottom - formSize.Height; break;
    }

    //actually and reserve space to taskbar
    SetPos(ref appRect);
    DesiredFormRect = new Rectangle(new Point(appRect.left, appRect.top), new Size(appRect.right - appRect.left, appRect.bottom - appRect.top));

    //actually move window
    if (!NeverApplyFormBounds) {
        _f.Location = DesiredFormRect.Location;
        _f.Size = DesiredFormRect.Size;
    }
    _inSizeAppBar = false;
}

private void OnAppbarNotification(ref Message msg) {
    // WParam selects the notification, and unknown values are ignored.
    switch (msg.WParam.ToInt32()) {
        default: return;
        case (int)AppBar.Notifications.PosChanged: sizeAppBar(); break;
        // The form's z-order follows the taskbar's AlwaysOnTop bit.
        case (int)AppBar.Notifications.StateChange: {
            if ((this.GetTaskbarState() & AppBar.States.AlwaysOnTop) != 0) {
                _f.TopMost = true;
                _f.BringToFront();
            }
            else {
                _f.TopMost = false;
                _f.SendToBack();
            }
            break;
        }
        case (int)AppBar.Notifications.FullScreenApp: {
            // A nonzero LParam means a full-screen window opened, so the bar steps back. Zero
            // restores the order set by the taskbar state.
            if (msg.LParam.ToInt32() != 0) {
                _f.TopMost = false;
                _f.SendToBack();
            }
            else {
                if ((this.GetTaskbarState() & AppBar.States.AlwaysOnTop) != 0) {
                    _f.TopMost = true;
                    _f.BringToFront();
                }
                else {
                    _f.TopMost = false;
                    _f.SendToBack();
                }
            }
            break;
        }
        case (int)AppBar.Notifications.WindowArrange: {
            // A nonzero LParam hides the form, and zero shows it again.
            bool hideMe = msg.LParam != IntPtr.Zero;
            _f.Visible = !hideMe;
            break;
        }
    }
}

#endregion

#region public functions
/// <summary>
/// floatBounds is recorded so RemoveBar can restore it later. A zero result from the New message
/// leaves appbar mode off, and the method returns false without sizing.
/// </summary>
public bool NewBar(Rectangle floatBounds) {
    if (_callbackMessageID == 0)
        throw new Exception("CallbackMessageID is 0");

    if (_isAppbarMode)
        return true;

    _prevSize = floatBounds.Size;
    _prevLocation = floatBounds.Location;

    ShellApi.APPBARDATA abd = new ShellApi.APPBARDATA();
    abd.cbSize = (uint)Marshal.SizeOf(abd);
    abd.hWnd = this.Handle;
    abd.uCallbackMessage = _callbackMessageID;
    uint result = ShellApi.SHAppBarMessage((uint)AppBar.Messages.New, ref abd);
    _isAppbarMode = result != 0;
    if (_isAppbarMode)
        sizeAppBar();
    return _isAppbarMode;
}

/// <summary>
/// Appbar mode is cleared whatever the shell returns, so the filter and SizeChanged stop acting.
/// The returned rectangle is the saved floating location and size.
/// </summary>
public bool RemoveBar(out Rectangle lastFloatRect) {
    ShellApi.APPBARDATA abd = new ShellApi.APPBARDATA();
    abd.cbSize = (uint)Marshal.SizeOf(abd);
    abd.hWnd = this.Handle;
    uint result = ShellApi.SHAppBarMessage((uint)AppBar.Messages.Remove, ref abd);
    _isAppbarMode = false;
    lastFloatRect = new Rectangle(this._prevLocation, this._prevSize);
    return result != 0;
}

/// <summary>
/// Sends the current edge and a proposed rectangle, and receives the shell's adjusted rectangle in
/// place.
/// </summary>
public void QueryPos(ref ShellApi.RECT appRect) {
    ShellApi.APPBARDATA abd = new ShellApi.APPBARDATA();
    abd.cbSize = (uint)Marshal.SizeOf(abd);
    abd.hWnd = this.Handle;
    abd.uEdge = (uint)_edge;
    abd.rc = appRect;
    ShellApi.SHAppBarMessage((uint)AppBar.Messages.QueryPos, ref abd);
    appRect = abd.rc;
}

public void SetPos(ref ShellApi.RECT appRect) {
    // A guard so a nested call made while the shell is processing this message is skipped.
    if (_inSetPos)
        return;
    _inSetPos = true;
    ShellApi.APPBARDATA abd = new ShellApi.APPBARDATA();
    abd.cbSize = (uint)Marshal.SizeOf(abd);
    abd.hWnd = this.Handle;
    abd.uEdge = (uint)_edge;
    abd.rc = appRect;
    ShellApi.SHAppBarMessage((uint)AppBar.Messages.SetPos, ref abd);
    appRect = abd.rc;
    _inSetPos = false;
}

/// <summary>
/// Called from the filter on WM_ACTIVATE for the form.
/// </summary>
public void Activate() {
    ShellApi.APPBARDATA abd = new ShellApi.APPBARDATA();
    abd.cbSize = (uint)Marshal.SizeOf(abd);
    abd.hWnd = this.Handle;
    ShellApi.SHAppBarMessage((uint)AppBar.Messages.Activate, ref abd);
}

//notifies the shell that the appbar window position changed
public void WindowPosChanged() {
    ShellApi.APPBARDATA abd = new ShellApi.APPBARDATA();
    abd.cbSize = (uint)Marshal.SizeOf(abd);
    abd.hWnd = this.Handle;
    ShellApi.SHAppBarMessage((uint)AppBar.Messages.WindowPosChanged, ref abd);
}

public bool SetAutoHideBar(bool hideValue) {
    ShellApi.APPBARDATA abd = new ShellApi.APPBARDATA();
    abd.cbSize = (uint)Marshal.SizeOf(abd);
    abd.hWnd = this.Handle;
    abd.uEdge = (uint)_edge;
    // LParam 1 requests auto-hide on the current edge, and 0 releases it. The result is true when
    // the shell returns nonzero.
    abd.lParam = hideValue ? 1 : 0;
    return ShellApi.SHAppBarMessage((uint)AppBar.Messages.SetAutoHideBar, ref abd) != 0;
}

public IntPtr GetAutoHideBar(AppBar.Edges edge) {
    ShellApi.APPBARDATA abd = new ShellApi.APPBARDATA();
    abd.cbSize = (uint)Marshal.SizeOf(abd);
    abd.uEdge = (uint)edge;
    // No window handle is set; only the edge is queried. The unsigned result is widened through
    // long before becoming an IntPtr.
    return (IntPtr)(long)ShellApi.SHAppBarMessage((uint)AppBar.Messages.GetAutoHideBar, ref abd);
}

public AppBar.States GetTaskbarState() {
    ShellApi.APPBARDATA abd = new ShellApi.APPBARDATA();
    abd.cbSize = (uint)Marshal.SizeOf(abd);
    // The raw result is cast to States. OnAppbarNotification tests its AlwaysOnTop bit.
    return (AppBar.States)ShellApi.SHAppBarMessage((uint)AppBar.Messages.GetState, ref abd);
}

public void SetTaskbarState(AppBar.States state) {
    ShellApi.APPBARDATA abd = new ShellApi.APPBARDATA();
    abd.cbSize = (uint)Marshal.SizeOf(abd);
    // The state flags travel in lParam.
    abd.lParam = (int)state;
    ShellApi.SHAppBarMessage((uint)AppBar.Messages.SetState, ref abd);
}

public void GetTaskbarPos(out ShellApi.RECT taskRect) {
    ShellApi.APPBARDATA abd = new ShellApi.APPBARDATA();
    abd.cbSize = (uint)Marshal.SizeOf(abd);
    // Only cbSize is filled in. The rectangle comes back in rc.
    ShellApi.SHAppBarMessage((uint)AppBar.Messages.GetTaskBarPos, ref abd);
    taskRect = abd.rc;
}
#endregion
} // class AppBar


} // namespace
