using System;
using System.Runtime.CompilerServices;
using System.Windows;
using IxneVia.Client.BL.OverlayAdapters;

namespace IxneVia.Client.BL.Managers
{
    /// <summary>The effective resolution after a change.</summary>
    public class ResolutionManagerChangeEventArgs : EventArgs
    {
        public double Width { get; set; }
        public double Height { get; set; }
    }

    /// <summary>
    /// Knows the desktop's and the running game's resolutions. The effective resolution is the
    /// game's (its logical size) while the game is in the foreground, and the desktop's (in WPF
    /// units) otherwise; EffectiveResolutionChanged is raised when it changes.
    /// </summary>
    public class ResolutionManager
    {
        private double? m_DesktopWidth;
        private double? m_DesktopHeight;
        private bool m_GameInForeground;
        private ResolutionChangeEventArgs m_Game;

        public event EventHandler<ResolutionManagerChangeEventArgs> EffectiveResolutionChanged;

        /// <summary>The primary screen's size in pixels.</summary>
        public static int NativeResolutionWidth => System.Windows.Forms.Screen.PrimaryScreen.Bounds.Width;

        public static int NativeResolutionHeight => System.Windows.Forms.Screen.PrimaryScreen.Bounds.Height;

        /// <summary>The primary screen's size in WPF units.</summary>
        public double PrimaryScreenWidth => m_DesktopWidth ?? SystemScreenSize().Width;

        public double PrimaryScreenHeight => m_DesktopHeight ?? SystemScreenSize().Height;

        /// <summary>Kept apart so WPF is loaded only when the desktop size was not reported.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static Size SystemScreenSize()
        {
            return new Size(SystemParameters.PrimaryScreenWidth, SystemParameters.PrimaryScreenHeight);
        }

        /// <summary>Pixels per WPF unit on the primary screen (1.25 at 120 DPI).</summary>
        public double PrimaryScreenDPI => NativeResolutionWidth / PrimaryScreenWidth;

        public uint GameWidth => m_Game?.Width ?? 0;

        public uint GameHeight => m_Game?.Height ?? 0;

        public uint GameLogicalWidth => m_Game?.GameLogicalWidth ?? 0;

        public uint GameLogicalHeight => m_Game?.GameLogicalHeight ?? 0;

        public bool IsFullscreen => m_Game?.IsFullscreen ?? false;

        public IntPtr GameWindowHandle => m_Game?.GameWindowHandle ?? IntPtr.Zero;

        public IntPtr GameWindowMontiorHandle => m_Game?.MonitorHandle ?? IntPtr.Zero;

        public double EffectiveWidth => GameIsEffective ? GameLogicalWidth : PrimaryScreenWidth;

        public double EffectiveHeight => GameIsEffective ? GameLogicalHeight : PrimaryScreenHeight;

        public string EffectiveResoltuionString => EffectiveWidth + "x" + EffectiveHeight;

        private bool GameIsEffective => m_GameInForeground && m_Game != null;

        public void NotifyDesktopResolutionChanged(double i_Width, double i_Height)
        {
            Change(() =>
            {
                m_DesktopWidth = i_Width;
                m_DesktopHeight = i_Height;
            });
        }

        public void NotifyGameResolutionChanged(ResolutionChangeEventArgs i_Game)
        {
            Change(() => m_Game = i_Game);
        }

        public void NotifyForegroundChange(bool i_GameInForeground)
        {
            Change(() => m_GameInForeground = i_GameInForeground);
        }

        public void GameTerminated()
        {
            Change(() =>
            {
                m_Game = null;
                m_GameInForeground = false;
            });
        }

        private void Change(Action i_Change)
        {
            lock (this)
            {
                var before = KnownEffectiveSize();
                i_Change();
                if (KnownEffectiveSize().Equals(before))
                {
                    return;
                }
            }
            EffectiveResolutionChanged?.Invoke(this, new ResolutionManagerChangeEventArgs { Width = EffectiveWidth, Height = EffectiveHeight });
        }

        /// <summary>The effective size as far as it was reported (the desktop's may not be yet).</summary>
        private Tuple<double?, double?> KnownEffectiveSize()
        {
            return GameIsEffective
                ? Tuple.Create<double?, double?>(GameLogicalWidth, GameLogicalHeight)
                : Tuple.Create(m_DesktopWidth, m_DesktopHeight);
        }
    }
}
