using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace IxneVia.Client.Core.Controls
{
	/// <summary>
	/// A control that is actually a simple Image control and inherits all its properties but plays image sequences.
	/// </summary>
	public class ControlImageSequencesViewer : Image
	{
		static Type s_ThisType = typeof(ControlImageSequencesViewer);
		public static readonly DependencyProperty PositionProperty = DependencyProperty.Register("Position", typeof(double), s_ThisType, new UIPropertyMetadata((double)0 , new PropertyChangedCallback(PositionChangedCallback)));

		private List<ImageSequence> m_ImageSequencesSortedByFrom;
		private ObservableCollection<ImageSequence> m_ImageSequences;
		public ObservableCollection<ImageSequence> ImageSequences
		{
			get { return m_ImageSequences; }
		}

		/// <summary>
		/// Raised with the index into the containing sequence's ImageSources, not a global frame
		/// number.
		/// </summary>
		public delegate void FrameChangedEventHandler(int i_FrameIndex, ImageSequence i_ContainingSequence);
		public event FrameChangedEventHandler FrameChanged;

		// A double value between and including the limits of From and To of each image sequence, indicating the position of the viewer
		public double Position
		{
			get { return (double)this.GetValue(PositionProperty); }
			set { this.SetValue(PositionProperty, value); }
		}

		// Method for the Position Property
		private static void PositionChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			ControlImageSequencesViewer thisSequencesViewer = (ControlImageSequencesViewer)d;
			thisSequencesViewer.updateCurrentFrame();
		}

		private static void IsEnabledChangedCallback(object i_Sender, EventArgs i_EventArgs)
		{
			ControlImageSequencesViewer sequencesViewer = (ControlImageSequencesViewer)i_Sender;
			sequencesViewer.prepareSequences();
			sequencesViewer.updateCurrentFrame();
		}

		public ControlImageSequencesViewer()
		{
			// IsEnabled is watched through the IsEnabledChanged event of the control itself.
			// Re-enabling rebuilds the snapshot before drawing.
			IsEnabledChanged += (sender, args) => IsEnabledChangedCallback(sender, EventArgs.Empty);

			m_ImageSequences = new ObservableCollection<ImageSequence>();
			m_ImageSequences.CollectionChanged += m_ImageSequences_CollectionChanged;
		}

		/// <summary>
		/// Each sequence's ImageSources is watched so that replacing a whole list redraws the
		/// viewer. Changing items inside the same list raises nothing here.
		/// </summary>
		private void m_ImageSequences_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			// Remove the ImageSources listener from the invalidated image sequences
			if (e.OldItems != null)
			{
				foreach (ImageSequence invalidatedImageSequence in e.OldItems)
				{
					DependencyPropertyDescriptor imageSourcesPropertyDescriptor = DependencyPropertyDescriptor.FromProperty(ImageSequence.ImageSourcesProperty, typeof(ImageSequence));
					imageSourcesPropertyDescriptor.RemoveValueChanged(invalidatedImageSequence, ImageSourcesChangedCallback);
				}
			}

			// Add the ImageSources listener to the new image sequences
			if (e.NewItems != null)
			{
				foreach (ImageSequence newImageSequence in e.NewItems)
				{
					DependencyPropertyDescriptor imageSourcesPropertyDescriptor = DependencyPropertyDescriptor.FromProperty(ImageSequence.ImageSourcesProperty, typeof(ImageSequence));
					imageSourcesPropertyDescriptor.AddValueChanged(newImageSequence, ImageSourcesChangedCallback);
				}
			}

			// Runs on every add, remove or reset, so a refill by repeated Add re-sorts and redraws
			// once per item.
			onImagesChanged();
		}

		private void ImageSourcesChangedCallback(object i_Sender, EventArgs i_EventArgs)
		{
			onImagesChanged();
		}

		private void onImagesChanged()
		{
			prepareSequences();
			updateCurrentFrame();
		}

		private void prepareSequences()
		{
			// While disabled the sorted list is dropped, which makes updateCurrentFrame show
			// nothing until IsEnabled turns true again.
			if (!IsEnabled)
			{
				m_ImageSequencesSortedByFrom = null;
				return;
			}

			// A sorted snapshot is taken, so changes to From or To after this point are only seen
			// when the collection, the images or IsEnabled change again.
			m_ImageSequencesSortedByFrom = new List<ImageSequence>(m_ImageSequences);
			m_ImageSequencesSortedByFrom = m_ImageSequencesSortedByFrom.OrderBy(item => item.From).ToList();
		}

		private void updateCurrentFrame()
		{
			if (!IsEnabled || m_ImageSequencesSortedByFrom == null)
			{
				Source = null;
				return;
			}

			// Find the relevant image sequence according to the current position
			ImageSequence relevantImageSequence = null;
			// The list is sorted by From, so where ranges overlap, the sequence with the lowest
			// From wins. Both limits are inclusive.
			foreach (ImageSequence imageSequence in m_ImageSequencesSortedByFrom)
			{
				if (Position >= imageSequence.From && Position <= imageSequence.To)
				{
					relevantImageSequence = imageSequence;
					break;
				}
			}
			// A gap between ranges, or a sequence without images, clears the image instead of
			// keeping the last frame.
			if (relevantImageSequence == null || relevantImageSequence.ImageSources == null || relevantImageSequence.ImageSources.Count == 0)
			{
				Source = null;
				return;
			}

			// Compute the frame index from the current position
			double frameAsDouble = (Position - relevantImageSequence.From) / (relevantImageSequence.To - relevantImageSequence.From);
			if (Double.IsNaN(frameAsDouble)) // The From and to limits are equal - this is a Constant Image
				frameAsDouble = 0;
			// Math.Round rounds halves to even, so Position 6.25 in that example gives 2.5, which
			// becomes frame 2 rather than 3.
			int frameIndex = (int)Math.Round(frameAsDouble * (relevantImageSequence.ImageSources.Count - 1));
			// Source and FrameChanged are touched only when the frame's image actually differs, so
			// small moves in Position within one frame stay silent.
			if (Source != relevantImageSequence.ImageSources[frameIndex])
			{
				Source = relevantImageSequence.ImageSources[frameIndex];

				if (FrameChanged != null)
					FrameChanged(frameIndex, relevantImageSequence);
			}
		}
	}

	/// <summary>
	/// An image sequence with its source images as DependencyProperty
	/// </summary>
	public class ImageSequence : DependencyObject
	{
		private static Type s_ThisType = typeof(ImageSequence);
		public static readonly DependencyProperty ImageSourcesProperty = DependencyProperty.Register("ImageSources", typeof(List<ImageSource>), s_ThisType);

		public double From { get; set; }
		public double To { get; set; }
		public string Name { get; set; }

		public List<ImageSource> ImageSources
		{
			get { return (List<ImageSource>)this.GetValue(ImageSourcesProperty); }
			set { this.SetValue(ImageSourcesProperty, value); }
		}
	}

	/// <summary>
	/// A control that is actually a ControlImageSequencesViewer control with an alternative notion
	/// </summary>
	public class ControlImageSequencesViewerWithAlternative : ControlImageSequencesViewer
	{
		private ObservableCollection<ImageSequence> m_DefaultImageSequences;
		public ObservableCollection<ImageSequence> DefaultImageSequences
		{
			get { return m_DefaultImageSequences; }
		}

		private ObservableCollection<ImageSequence> m_AlternativeImageSequences;
		public ObservableCollection<ImageSequence> AlternativeImageSequences
		{
			get { return m_AlternativeImageSequences; }
		}

		static Type s_ThisType = typeof(ControlImageSequencesViewerWithAlternative);
		public static readonly DependencyProperty IsAlternativeAvailableProperty = DependencyProperty.Register("IsAlternativeAvailable", typeof(bool), s_ThisType, new PropertyMetadata(new PropertyChangedCallback(IsAlternativeAvailableChangedCallback)));
		public static readonly DependencyProperty ShouldUseAlternativeIfAvailableProperty = DependencyProperty.Register("ShouldUseAlternativeIfAvailable", typeof(bool), s_ThisType, new PropertyMetadata(new PropertyChangedCallback(ShouldUseAlternativeIfAvailableChangedCallback)));

		// The indication if the alternative version is available - the owner of the control should set it accordinly
		public bool IsAlternativeAvailable
		{
			get { return (bool)this.GetValue(IsAlternativeAvailableProperty); }
			set { this.SetValue(IsAlternativeAvailableProperty, value); }
		}

		// Method for the IsAlternativeAvailable Property
		private static void IsAlternativeAvailableChangedCallback(DependencyObject i_Sender, DependencyPropertyChangedEventArgs i_EventArgs)
		{
			ControlImageSequencesViewerWithAlternative thisSequencesViewer = (ControlImageSequencesViewerWithAlternative)i_Sender;
			thisSequencesViewer.updateIsUsingAlternative();
		}

		// The indication if the user wants to use the alternative version if its available - a check-box can be bound to this property
		public bool ShouldUseAlternativeIfAvailable
		{
			get { return (bool)this.GetValue(ShouldUseAlternativeIfAvailableProperty); }
			set { this.SetValue(ShouldUseAlternativeIfAvailableProperty, value); }
		}

		// Method for the ShouldUseAlternativeIfAvailable Property
		private static void ShouldUseAlternativeIfAvailableChangedCallback(DependencyObject i_Sender, DependencyPropertyChangedEventArgs i_EventArgs)
		{
			ControlImageSequencesViewerWithAlternative thisSequencesViewer = (ControlImageSequencesViewerWithAlternative)i_Sender;
			thisSequencesViewer.updateIsUsingAlternative();
		}

		public ControlImageSequencesViewerWithAlternative() : base()
		{
			m_DefaultImageSequences = new ObservableCollection<ImageSequence>();
			m_AlternativeImageSequences = new ObservableCollection<ImageSequence>();

			m_DefaultImageSequences.CollectionChanged += m_DefaultImageSequences_CollectionChanged;
			m_AlternativeImageSequences.CollectionChanged += m_AlternativeImageSequences_CollectionChanged;
		}

		/// <summary>
		/// Edits to either source collection rebuild the shown set, even edits to the one that is
		/// not in use.
		/// </summary>
		private void m_DefaultImageSequences_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			refreshImageSequences();
		}

		private void m_AlternativeImageSequences_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			refreshImageSequences();
		}

		// Update the image sequences collection to use the alternative or the default according to the current properties values
		private void updateIsUsingAlternative()
		{
			// The alternative is used only when both flags are true. Turning either one off falls
			// back to the defaults.
			if (IsAlternativeAvailable && ShouldUseAlternativeIfAvailable)
			{
				setIsUsingAlternative(true);
				return;
			}

			setIsUsingAlternative(false);
		}

		/// <summary>
		/// Starts false, matching the default of both flags, so the defaults are shown without any
		/// property being set.
		/// </summary>
		private bool m_IsUsingAlternative;
		private void setIsUsingAlternative(bool i_IsUsingAlternative)
		{
			// Skips the rebuild when the effective choice is unchanged, e.g. when
			// ShouldUseAlternativeIfAvailable flips while no alternative is available.
			if (m_IsUsingAlternative != i_IsUsingAlternative)
			{
				m_IsUsingAlternative = i_IsUsingAlternative;
				refreshImageSequences();
			}
		}

		// Set the image sequences collection according to the current settings
		private void refreshImageSequences()
		{
			// Removing followed by Add raises one change per step, so the viewer briefly holds an
			// empty set before the chosen sequences are added back.
			while (ImageSequences.Count > 0)
				ImageSequences.RemoveAt(ImageSequences.Count - 1);

			foreach (ImageSequence imageSequence in m_IsUsingAlternative ? m_AlternativeImageSequences : m_DefaultImageSequences)
			{
				ImageSequences.Add(imageSequence);
			}
		}
	}
}
