// Stand-in for the maker's tray icon library (Tvt.Notification), written from its callers over the
// Windows Forms tray icon.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Tvt.Notification
{
	/// <summary>
	/// A tray icon with a context menu that shows balloon messages.
	/// </summary>
	public class NotificationIcon : IDisposable
	{
		/// <summary>
		/// The icon shown in a balloon (the values of ToolTipIcon).
		/// </summary>
		public enum NotifyInfoFlags
		{
			None,
			Info,
			Warning,
			Error
		}

		private NotifyIcon icon = new NotifyIcon();

		/// <summary>
		/// An icon left undisposed goes with the process: its finalizer would touch the display
		/// connection that Mono has already closed when the process exits.
		/// </summary>
		public NotificationIcon()
		{
			GC.SuppressFinalize(icon);
		}

		/// <summary>
		/// A click on the icon.
		/// </summary>
		public event EventHandler Click
		{
			add { icon.Click += value; }
			remove { icon.Click -= value; }
		}

		/// <summary>
		/// A double click on the icon.
		/// </summary>
		public event EventHandler DoubleClick
		{
			add { icon.DoubleClick += value; }
			remove { icon.DoubleClick -= value; }
		}

		/// <summary>
		/// A click on the balloon.
		/// </summary>
		public event EventHandler BalloonClick
		{
			add { icon.BalloonTipClicked += value; }
			remove { icon.BalloonTipClicked -= value; }
		}

		/// <summary>
		/// The icon's menu.
		/// </summary>
		public ContextMenu ContextMenu
		{
			get { return icon.ContextMenu; }
			set { icon.ContextMenu = value; }
		}

		/// <summary>
		/// The icon's tooltip.
		/// </summary>
		public string Text
		{
			get { return icon.Text; }
			set { icon.Text = value; }
		}

		/// <summary>
		/// The image in the tray.
		/// </summary>
		public Icon Icon
		{
			get { return icon.Icon; }
			set { icon.Icon = value; }
		}

		/// <summary>
		/// Whether the icon shows in the tray.
		/// </summary>
		public bool Visible
		{
			get { return icon.Visible; }
			set { icon.Visible = value; }
		}

		/// <summary>
		/// Shows a balloon with the title and text for the given milliseconds.
		/// </summary>
		public void ShowBalloon(string title, string text, NotifyInfoFlags type, int timeout)
		{
			icon.ShowBalloonTip(timeout, title, text, (ToolTipIcon)type);
		}

		/// <summary>
		/// Removes the icon from the tray.
		/// </summary>
		public void Dispose()
		{
			icon.Dispose();
		}
	}
}
