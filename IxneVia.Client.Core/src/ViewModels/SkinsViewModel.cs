/*
 * Mirrors the skin manager's current skin into bindable WPF objects. The singleton SkinsViewModel
 * starts from the placeholder skin and subscribes to the manager's refresh and skin-change events.
 * On each skin change it rebuilds a dictionary keyed by element name, whose values hold
 * per-property view models produced by the CreateByModel factory. Skin changes are moved onto the
 * UI dispatcher before the new dictionary is assigned. A change the user made directly also opens
 * the dock and plays the skin's load sound, and a non-empty list of bad-DPI image paths raises an
 * error message.
 */
using IxneVia.Client.BL;
using IxneVia.Client.BL.Framework.Logging;
using IxneVia.Client.BL.Managers;
using IxneVia.Client.Core.Managers;
using IxneVia.Client.CommonUtils.SharedFramework;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Media;

namespace IxneVia.Client.Core.ViewModels
{
    public class SkinsViewModel : DependencyObject
    {
        //singleton
        //---------
        private SkinsViewModel()
        {
            // Sets a skin before subscribing, so SkinElements is already a non-null dictionary
            // when bindings first read it or when the first event arrives; this needs
            // LoginSession.Instance.SkinsManager to exist when the singleton is first built.
            setSkin(SkinsManager.s_PlaceholderSkin);

            LoginSession.Instance.SkinsManager.IsRefreshingChanged += SkinsManager_IsRefreshingChanged;

            LoginSession.Instance.SkinsManager.CurrentSkinChanged += SkinsManager_CurrentSkinChanged;
        }

        /// <summary>
        /// Copies the manager's refresh flag straight into the dependency property without the
        /// dispatcher, so it assumes the event is raised on the thread that owns this object, as
        /// SetValue on a DependencyObject requires.
        /// </summary>
        private void SkinsManager_IsRefreshingChanged(bool i_NewValue)
        {
            IsRefreshing = i_NewValue;
        }

        /// <summary>
        /// Invoke runs synchronously, so the manager's caller is blocked until the view models are
        /// rebuilt and any sound or error window has been started.
        /// </summary>
        private void SkinsManager_CurrentSkinChanged(bool i_WasDirectlySetByUser, List<string> i_BadDpiImagePaths)
        {
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                Skin newSkin = LoginSession.Instance.SkinsManager.CurrentSkin;

                // Rebuilding comes first so the dock and error window, shown next, already bind to
                // the new skin's values.
                setSkin(newSkin);

                if (i_WasDirectlySetByUser)
                {
                    AppCenter.Instance.StartShowDock(true);
                    playSkinLoadedSound(newSkin);
                }

                // The bad-DPI list is read without a null check, so callers must pass an empty
                // list when there is nothing to report.
                if (i_BadDpiImagePaths.Count > 0)
                {
                    WindowsManager.Instance.MessageAndErrorWindowsManagerObj.ShowErrorMessage_SkinContainsImagesWithBadDPI(i_BadDpiImagePaths);
                }
            }));
        }

        /// <summary>
        /// Walks General element, then SkinLoadedSound property, then its byte list; a missing step
        /// at any level ends silently with no sound and no error.
        /// </summary>
        private void playSkinLoadedSound(Skin i_Skin)
        {
            SkinElement generalSkinElement = i_Skin.SkinElements.FirstOrDefault(x => x.Name == "General");

            if (generalSkinElement != null)
            {
                // The as cast also yields null when a property with this name exists but is not an
                // Mp3BytesSkinProperty, which takes the same silent path.
                Mp3BytesSkinProperty loadSoundProperty = generalSkinElement.SkinProperties.FirstOrDefault(x => x.Name == "SkinLoadedSound") as Mp3BytesSkinProperty;

                if (loadSoundProperty != null)
                {
                    List<byte> soundBytesList = loadSoundProperty.Mp3SoundBytes;

                    if (soundBytesList != null)
                    {
                        AppCenter.Instance.SoundManager.PlayMp3SoundBytesFromNewThread(soundBytesList.ToArray());
                    }
                }
            }
        }

        /// <summary>
        /// Assigning a whole new dictionary, rather than changing the existing one, is what makes
        /// the dependency property raise a change so bindings re-read every element.
        /// </summary>
        private void setSkin(Skin i_Skin)
        {
            SkinElements = generateViewModelsFromSkin(i_Skin);
        }

        /// <summary>
        /// Always returns a dictionary, empty for a null skin, with one entry per element name and,
        /// inside it, one entry per property name; a repeated name within either level makes Add
        /// throw and the whole rebuild fails.
        /// </summary>
        private Dictionary<string, SkinElementViewModel> generateViewModelsFromSkin(Skin i_Skin)
        {
            Dictionary<string, SkinElementViewModel> skinElements = new Dictionary<string, SkinElementViewModel>();

            if (i_Skin != null)
            {
                foreach (SkinElement skinElement in i_Skin.SkinElements)
                {
                    Dictionary<string, SkinPropertyViewModel> skinProperties = new Dictionary<string, SkinPropertyViewModel>();

                    foreach (SkinProperty skinProperty in skinElement.SkinProperties)
                    {
                        skinProperties.Add(skinProperty.Name, SkinPropertyViewModel.CreateByModel(skinProperty));
                    }

                    SkinElementViewModel skinElementViewModel = new SkinElementViewModel(skinProperties);

                    // Placeholder elements keep their property view models but are marked
                    // disabled; every other element keeps the default true from
                    // IsEnabledProperty's metadata.
                    if (skinElement is PlaceholderSkinElement)
                    {
                        skinElementViewModel.IsEnabled = false;
                    }

                    skinElements.Add(skinElement.Name, skinElementViewModel);
                }
            }

            return skinElements;
        }


        //binding
        //-------
        static Type s_ThisType = typeof(SkinsViewModel);


        /// <summary>
        /// No default is given, so the value would be null; the constructor replaces it with a
        /// dictionary before the instance is handed out.
        /// </summary>
        public static readonly DependencyProperty SkinElementsProperty = DependencyProperty.Register(
            "SkinElements", typeof(Dictionary<string, SkinElementViewModel>), s_ThisType);
        public Dictionary<string, SkinElementViewModel> SkinElements
        {
            get
            {
                return (Dictionary<string, SkinElementViewModel>)GetValue(SkinElementsProperty);
            }
            set
            {
                SetValue(SkinElementsProperty, value);
            }
        }


        public static readonly DependencyProperty IsRefreshingProperty = DependencyProperty.Register(
            "IsRefreshing", typeof(bool), s_ThisType);
        public bool IsRefreshing
        {
            get
            {
                return (bool)GetValue(IsRefreshingProperty);
            }
            set
            {
                SetValue(IsRefreshingProperty, value);
            }
        }


        //singleton
        //---------
        public static SkinsViewModel Instance
        {
            get
            {
                return Singleton<SkinsViewModel>.Instance;
            }
        }
    }

    /// <summary>
    /// Groups one skin element's property view models by name; the dictionary is fixed at
    /// construction and exposed as a plain property, so only IsEnabled raises change notifications.
    /// </summary>
    public class SkinElementViewModel : DependencyObject
    {
        private Dictionary<string, SkinPropertyViewModel> m_SkinProperties;


        public SkinElementViewModel(Dictionary<string, SkinPropertyViewModel> i_SkinProperties)
        {
            m_SkinProperties = i_SkinProperties;
        }


        //binding
        //-------
        static Type s_ThisType = typeof(SkinElementViewModel);


        /// <summary>
        /// Defaults to true, so only elements explicitly switched off, which here means placeholder
        /// elements, report false.
        /// </summary>
        public static readonly DependencyProperty IsEnabledProperty = DependencyProperty.Register(
            "IsEnabled", typeof(bool), s_ThisType, new PropertyMetadata(true));
        public bool IsEnabled
        {
            get
            {
                return (bool)GetValue(IsEnabledProperty);
            }
            set
            {
                SetValue(IsEnabledProperty, value);
            }
        }

        public Dictionary<string, SkinPropertyViewModel> SkinProperties
        {
            get
            {
                return m_SkinProperties;
            }
        }
    }

    public abstract class SkinPropertyViewModel : DependencyObject
    {
        /// <summary>
        /// Maps each model property type to its view model by testing types in order, so the first
        /// matching branch wins; any other type throws, which aborts the whole skin rebuild.
        /// </summary>
        public static SkinPropertyViewModel CreateByModel(SkinProperty i_SkinProperty)
        {
            if (i_SkinProperty is ImageSkinProperty)
            {
                return new ImageSkinPropertyViewModel()
                {
                    ImageSource = ((ImageSkinProperty)i_SkinProperty).ImageSource
                };
            }
            else if (i_SkinProperty is StringSkinProperty)
            {
                return new StringSkinPropertyViewModel()
                {
                    StringValue = ((StringSkinProperty)i_SkinProperty).StringValue
                };
            }
            else if (i_SkinProperty is ColorSkinProperty)
            {
                return new ColorSkinPropertyViewModel()
                {
                    ColorValue = ((ColorSkinProperty)i_SkinProperty).Color
                };
            }
            else if (i_SkinProperty is ImageSequenceProperty)
            {
                // The sorted sources are copied into a new list, so changes made to this view
                // model's list do not alter the list object held by the model.
                return new ImageSequenceViewModel()
                {
                    SortedImageSources = new List<ImageSource>(((ImageSequenceProperty)i_SkinProperty).SortedImageSources)
                };
            }
            else if (i_SkinProperty is ImageMatrixProperty)
            {
                // The two-dimensional image array is flattened into string keys here so bindings
                // can address single cells by name.
                return new ImageMatrixViewModel(((ImageMatrixProperty)i_SkinProperty).ImageSourceMatrix);
            }
            else if (i_SkinProperty is Mp3BytesSkinProperty)
            {
                return new Mp3BytesPropertyViewModel()
                {
                    Mp3SoundBytes = ((Mp3BytesSkinProperty)i_SkinProperty).Mp3SoundBytes
                };
            }
            else if (i_SkinProperty is PlaceholderSkinProperty)
            {
                return new PlaceholderSkinPropertyViewModel();
            }
            else
            {
                throw new Exception("Unexpected SkinProperty Type");
            }
        }
    }

    public class ImageSkinPropertyViewModel : SkinPropertyViewModel
    {
        static Type s_ThisType = typeof(ImageSkinPropertyViewModel);

        public static readonly DependencyProperty ImageSourceProperty = DependencyProperty.Register(
            "ImageSource", typeof(ImageSource), s_ThisType);
        public ImageSource ImageSource
        {
            get
            {
                return (ImageSource)GetValue(ImageSourceProperty);
            }
            set
            {
                SetValue(ImageSourceProperty, value);
            }
        }
    }

    public class Mp3BytesPropertyViewModel : SkinPropertyViewModel
    {
        static Type s_ThisType = typeof(Mp3BytesPropertyViewModel);

        public static readonly DependencyProperty Mp3SoundBytesProperty = DependencyProperty.Register(
            "Mp3SoundBytes", typeof(List<Byte>), s_ThisType);
        public List<Byte> Mp3SoundBytes
        {
            get
            {
                return (List<Byte>)GetValue(Mp3SoundBytesProperty);
            }
            set
            {
                SetValue(Mp3SoundBytesProperty, value);
            }
        }
    }

    public class StringSkinPropertyViewModel : SkinPropertyViewModel
    {
        static Type s_ThisType = typeof(StringSkinPropertyViewModel);

        public static readonly DependencyProperty StringValueProperty = DependencyProperty.Register(
            "StringValue", typeof(string), s_ThisType);
        public string StringValue
        {
            get
            {
                return (string)GetValue(StringValueProperty);
            }
            set
            {
                SetValue(StringValueProperty, value);
            }
        }
    }

    public class ColorSkinPropertyViewModel : SkinPropertyViewModel
    {
        static Type s_ThisType = typeof(ColorSkinPropertyViewModel);

        /// <summary>
        /// Nullable so a color property with no value can be bound as null instead of a default
        /// color.
        /// </summary>
        public static readonly DependencyProperty ColorValueProperty = DependencyProperty.Register(
            "ColorValue", typeof(Color?), s_ThisType);
        public Color? ColorValue
        {
            get
            {
                return (Color?)GetValue(ColorValueProperty);
            }
            set
            {
                SetValue(ColorValueProperty, value);
            }
        }
    }

    /// <summary>
    /// Plain auto-property without a dependency property, so replacing the list raises no change
    /// notification; it is set once by CreateByModel.
    /// </summary>
    public class ImageSequenceViewModel : SkinPropertyViewModel
    {
        static Type s_ThisType = typeof(ImageSequenceViewModel);

        public List<ImageSource> SortedImageSources { get; set; }
    }

    public class ImageMatrixViewModel : SkinPropertyViewModel
    {
        static Type s_ThisType = typeof(ImageMatrixViewModel);

        public Dictionary<string, ImageSource> ImageSourceMatrix { get; set; }

        public ImageMatrixViewModel(ImageSource[,] i_ImageSourceMatrix)
        {
            ImageSourceMatrix = convertMultidimensionalArrayToDictionary(i_ImageSourceMatrix);
        }

        /// <summary>
        /// Keys are "row_column" from zero, in row-major order; a 2 by 3 array gives the six keys
        /// 0_0, 0_1, 0_2, 1_0, 1_1 and 1_2, and an array with either length zero gives an empty
        /// dictionary.
        /// </summary>
        static Dictionary<string, T> convertMultidimensionalArrayToDictionary<T>(T[,] i_MultidimensionalArray)
        {
            Dictionary<string, T> dictionary = new Dictionary<string, T>();
            // GetLength(0) is the first index, used as the row number in each key, and
            // GetLength(1) is the second index, used as the column number.
            int firstDimensionLength = i_MultidimensionalArray.GetLength(0);
            int secondDimensionLength = i_MultidimensionalArray.GetLength(1);

            for (int i = 0; i < firstDimensionLength; i++)
            {
                for (int j = 0; j < secondDimensionLength; j++)
                {
                    dictionary.Add(string.Format("{0}_{1}", i, j), i_MultidimensionalArray[i, j]);
                }
            }

            return dictionary;
        }
    }

    /// <summary>
    /// Offers every property name used by the other view models, each returning null, so a binding
    /// written for any property kind still resolves on a placeholder, just to a null value.
    /// </summary>
    public class PlaceholderSkinPropertyViewModel : SkinPropertyViewModel
    {
        static Type s_ThisType = typeof(PlaceholderSkinPropertyViewModel);

        public ImageSource ImageSource { get { return null; } }
        public string StringValue { get { return null; } }
        public string ColorValue { get { return null; } }
        public List<ImageSource> SortedImageSources { get { return null; } }
        public Dictionary<string, ImageSource> ImageSourceMatrix { get { return null; } }
        public List<byte> Mp3SoundBytes { get { return null; } }
    }
}
