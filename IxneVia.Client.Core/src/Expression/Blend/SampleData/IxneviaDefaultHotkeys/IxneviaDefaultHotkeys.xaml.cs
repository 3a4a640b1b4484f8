namespace Expression.Blend.SampleData.IxneviaDefaultHotkeys
{
  
	using System;
	using System.ComponentModel;
	using System.Windows;

	// To significantly reduce the sample data footprint in your production application, you can set
	// the DISABLE_SAMPLE_DATA conditional compilation constant and disable sample data at runtime.
	#if DISABLE_SAMPLE_DATA
	#else

public class IxneviaDefaultHotkeys : INotifyPropertyChanged
{
    private PropertyChangedEventHandler _propertyChangedEventHandler;
    public event PropertyChangedEventHandler PropertyChanged
    {
        add
        {
            PropertyChangedEventHandler handler = _propertyChangedEventHandler;
            PropertyChangedEventHandler PropertyChangedPrev;
            do
            {
                PropertyChangedPrev = handler;
                PropertyChangedEventHandler propertyChangedNext = (PropertyChangedEventHandler)Delegate.Combine(PropertyChangedPrev, value);
                handler = System.Threading.Interlocked.CompareExchange(ref _propertyChangedEventHandler, propertyChangedNext, PropertyChangedPrev);
            } while (handler != PropertyChangedPrev);
        }
        remove
        {
            PropertyChangedEventHandler handler = _propertyChangedEventHandler;
            PropertyChangedEventHandler PropertyChangedPrev;
            do
            {
                PropertyChangedPrev = handler;
                PropertyChangedEventHandler propertyChangedNext = (PropertyChangedEventHandler)Delegate.Remove(PropertyChangedPrev, value);
                handler = System.Threading.Interlocked.CompareExchange(ref _propertyChangedEventHandler, propertyChangedNext, PropertyChangedPrev);
            } while (handler != PropertyChangedPrev);
        }
    }

    protected virtual void OnPropertyChanged(string propertyName)
    {
        if (this._propertyChangedEventHandler != null)
        {
            _propertyChangedEventHandler(this, new PropertyChangedEventArgs(propertyName));
        }
    }


    private IxneviaDefaultHotKeys1 _IxneviaDefaultHotKeys = new IxneviaDefaultHotKeys1();
    private Uri xaml = new Uri("/IxneVia.Client.Core;component/SampleData/IxneviaDefaultHotkeys/IxneviaDefaultHotkeys.xaml", UriKind.Relative);

    public IxneviaDefaultHotkeys()
    {
        try 
		{
        if (Application.GetResourceStream(xaml) != null)
        {
            Application.LoadComponent(this, xaml);
        }
        }
        catch (Exception)
        {
            // XAML failed to load - the object state may not be correctly initialized for use.
            // This can happen if the sample data assembly has been newly added to a project and
            // this class is accessed (from XAML) before the InitializeComponent call returns.
        }
    }

	public IxneviaDefaultHotKeys1 IxneviaDefaultHotKeys
	{
		get
		{
            return this._IxneviaDefaultHotKeys;
		}
	}
} 

	public class IxneviaDefaultHotKeys1 : System.Collections.ObjectModel.ObservableCollection<IxneviaDefaultHotKeysItem>
	{        
	}


 	public class IxneviaDefaultHotKeysItem : INotifyPropertyChanged
	{
		private string _HotKeyTitle  = string.Empty;
	
        private PropertyChangedEventHandler _propertyChangedEventHandler;
        public event PropertyChangedEventHandler PropertyChanged
        {
            add
            {
                PropertyChangedEventHandler handler = _propertyChangedEventHandler;
                PropertyChangedEventHandler PropertyChangedPrev;
                do
                {
                    PropertyChangedPrev = handler;
                    PropertyChangedEventHandler propertyChangedNext = (PropertyChangedEventHandler)Delegate.Combine(PropertyChangedPrev, value);
                    handler = System.Threading.Interlocked.CompareExchange(ref _propertyChangedEventHandler, propertyChangedNext, PropertyChangedPrev);
                } while (handler != PropertyChangedPrev);
            }
            remove
            {
                PropertyChangedEventHandler handler = _propertyChangedEventHandler;
                PropertyChangedEventHandler PropertyChangedPrev;
                do
                {
                    PropertyChangedPrev = handler;
                    PropertyChangedEventHandler propertyChangedNext = (PropertyChangedEventHandler)Delegate.Remove(PropertyChangedPrev, value);
                    handler = System.Threading.Interlocked.CompareExchange(ref _propertyChangedEventHandler, propertyChangedNext, PropertyChangedPrev);
                } while (handler != PropertyChangedPrev);
            }
        }

        protected virtual void OnPropertyChanged(string propertyName)
        {
            if (this._propertyChangedEventHandler != null)
            {
                _propertyChangedEventHandler(this, new PropertyChangedEventArgs(propertyName));
            }
        }


	    public string HotKeyTitle
		{
			get
			{
				return this._HotKeyTitle;
			}

			set
            {
                if (this._HotKeyTitle != value)
                {
                    this._HotKeyTitle = value;
                    this.OnPropertyChanged("HotKeyTitle");
                }
            }

		}

	    private bool _Id = false; 
    
	    public bool Id
	    {
	        get
	        {
	            return this._Id;
	        }
	
	        set
	        {
	            if(this._Id != value)
	            {
	                this._Id = value;
	                this.OnPropertyChanged("Id");
	            }
	        }

	    }



	}    
	#endif
}
