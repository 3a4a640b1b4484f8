/*
 * Plays an embedded sound through a WPF control driven by two dependency properties. Setting
 * SoundResourceName creates a sound player from the resource stream of that name and starts
 * loading it in the background; a later change of PlaySound to true plays it. Both static change
 * callbacks share the instance's m_SoundPlayer field, so the name must be set before PlaySound
 * turns true.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace IxneVia.Client.Core.Controls
{
    public class ControlSoundPlayer : Control
    {
        private System.Media.SoundPlayer m_SoundPlayer;
        private static Type s_ThisType = typeof( ControlSoundPlayer );

        public string SoundResourceName
        {
            get { return (string)GetValue( SoundResourceNameProperty ); }
            set { SetValue( SoundResourceNameProperty, value ); }
        }

        public static readonly DependencyProperty SoundResourceNameProperty = DependencyProperty.Register(
            "SoundResourceName",
            typeof( string ),
            s_ThisType,
            new PropertyMetadata( Source_PropertyChanged ) );

        private static void Source_PropertyChanged( DependencyObject d, DependencyPropertyChangedEventArgs e )
        {
            // A null or empty name leaves any earlier player in place rather than clearing it.
            if ( !string.IsNullOrEmpty( (string)e.NewValue ) )
            {
                var thisobject = d as ControlSoundPlayer;
                thisobject.m_SoundPlayer = new System.Media.SoundPlayer( IxneVia.Client.Core.Properties.Resources.ResourceManager.GetStream( thisobject.SoundResourceName ) );
                // LoadAsync returns at once and loads on a background thread; if Play is called
                // first, it loads the sound before playing.
                thisobject.m_SoundPlayer.LoadAsync();
            }
        }

        public bool PlaySound
        {
            get { return (bool)GetValue( PlaySoundProperty ); }
            set { SetValue( PlaySoundProperty, value ); }
        }

        public static readonly DependencyProperty PlaySoundProperty = DependencyProperty.Register(
            "PlaySound",
            typeof( bool ),
            s_ThisType,
            new PropertyMetadata( PlaySound_PropertyChanged ) );

        /// <summary>
        /// Runs only when the value actually changes, so setting true twice in a row plays once. To
        /// replay, set false and then true again. Setting true before any player exists plays
        /// nothing, and a name set afterwards does not trigger playback.
        /// </summary>
        private static void PlaySound_PropertyChanged( DependencyObject d, DependencyPropertyChangedEventArgs e )
        {
            var thisobject = d as ControlSoundPlayer;
            if ( thisobject.PlaySound && thisobject.m_SoundPlayer != null )
            {
                thisobject.m_SoundPlayer.Play();
            }
        }
    }
}
