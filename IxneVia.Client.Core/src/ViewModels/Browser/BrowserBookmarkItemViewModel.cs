/*
 * Base for bookmark item view models: holds a bindable Title and the id of the model it was built
 * from, and leaves cleanup to each subclass through Dispose.
 */
using IxneVia.Client.BL;
using IxneVia.Client.Core.Browser;
using IxneVia.Client.Core.Commands;
using IxneVia.Client.BL.BrowserPlaces;
using System;
using System.Windows;
using IxneVia.Client.Core.Data;

namespace IxneVia.Client.Core.ViewModels.Browser
{
	public abstract class BrowserBookmarkItemViewModel : DependencyObject, IDisposable
	{
        private static readonly Type s_ThisType = typeof(BrowserBookmarkItemViewModel);

        #region dependency properties

        public static readonly DependencyProperty TitleProperty =
                DependencyProperty.Register(
                    "Title",
                    typeof(string),
                    s_ThisType);

        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }

        #endregion
        /// <summary>
        /// Copied from the model once in the constructor; the tree looks items up by this id.
        /// </summary>
        public string ModelId { get; set; }

        public BrowserBookmarkItemViewModel(BrowserBookmarkItem i_Model)
        {
            this.ModelId = i_Model.Id;
        }

        public abstract void Dispose();
    }
}
