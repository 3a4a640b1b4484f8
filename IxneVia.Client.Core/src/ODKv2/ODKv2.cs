/*
 * Exposes a scripting API to a browser view, one object per area (windows, log, streaming,
 * settings, games, media, extensions, profile, utils). The root object builds every area object
 * from the same browser view and app name, then hands each a parent through SetParent, and later
 * disposes all of them before itself. A second class answers an extension's requests for its own
 * manifest and for named extra objects, always through a callback. Each request ends in exactly
 * one callback call, carrying either an object with an error property or the requested data.
 */
using Ixnevia.Cef;
using IxneVia.BL.Interfaces.Web;
using IxneVia.Client.BL.ODKAdapters;
using IxneVia.Client.CommonUtils;
using IxneVia.Client.CommonUtils.Utils;
using IxneVia.Client.Core.Controls;
using IxneVia.Client.Core.Utils;
using IxneVia.Client.Core.Windows;
using IxneviaBrowser;
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Interop;

namespace IxneVia.Client.Core.ODKv2
{
    internal class ODKv2APIImpl : ODKv2APILocalHelper, ODKv2API.IIxneviaAPI
    {
        private IxneviaWindows        m_Windows;
        private IxneviaLog            m_Log;
        private IxneviaStreaming      m_Streaming;
        private IxneviaSettings       m_Settings;
        private IxneviaGames          m_Games;
        private IxneviaMedia          m_Media;
        private IxneviaAudio          m_Audio;
        private ODKv2Extensions        m_Extensions;
        private IxneviaProfile        m_Profile;
        private IxneviaUtils          m_Utils;

        internal ODKv2APIImpl( IBrowserView i_BrowserView, string i_AppUID, string i_AppName, Extension i_Extension ) : base( i_BrowserView, i_AppName )
        {
            initMembers( i_BrowserView, i_AppUID, i_AppName, i_Extension );
        }

        /// <summary>
        /// Creation comes before any SetParent call, because m_Audio is taken from m_Media.audio
        /// and must exist before it can be parented. Only windows, streaming and extensions also
        /// receive the app UID and the extension.
        /// </summary>
        private void initMembers( IBrowserView i_BrowserView, string i_AppUID, string i_AppName, Extension i_Extension )
        {
            m_Windows       = new IxneviaWindows      ( i_BrowserView, i_AppName, i_AppUID, i_Extension as ExtensionWebApp );
            m_Streaming     = new IxneviaStreaming    ( i_BrowserView, i_AppName, i_AppUID, i_Extension as ExtensionWebApp );
            m_Settings      = new IxneviaSettings     ( i_BrowserView, i_AppName );
            m_Log           = new IxneviaLog          ( i_BrowserView, i_AppName );
            m_Games         = new IxneviaGames        ( i_BrowserView, i_AppName );
            m_Media         = new IxneviaMedia        ( i_BrowserView, i_AppName );
            // Audio is not built here; it is the object the media API already holds, cast to the
            // concrete type.
            m_Audio         = (IxneviaAudio) m_Media.audio;
            m_Extensions    = new ODKv2Extensions      ( i_BrowserView, i_AppName, i_AppUID, i_Extension );
            m_Profile       = new IxneviaProfile      ( i_BrowserView, i_AppName );
            m_Utils         = new IxneviaUtils        ( i_BrowserView, i_AppName );
            
            
            m_Windows       .SetParent( this );
            m_Log           .SetParent( this );
            m_Streaming     .SetParent( this );
            m_Settings      .SetParent( this );
            m_Games         .SetParent( this );
            m_Media         .SetParent( this );
            // Audio hangs under media rather than under the root, unlike every other area.
            m_Audio         .SetParent( m_Media );		
            // Extensions is the only area given an explicit name when parented.
            m_Extensions    .SetParent( this, "extensions" );
            m_Profile       .SetParent( this );
            m_Utils         .SetParent( this );		
        }

        protected override string Name { get { return "ixnevia"; } }

        public ODKv2API.IIxneviaWindows    windows     { get { return m_Windows; } }
        public ODKv2API.IIxneviaLog        log         { get { return m_Log; } }
        public ODKv2API.IIxneviaStreaming  streaming   { get { return m_Streaming; } }
        public ODKv2API.IIxneviaSettings   settings    { get { return m_Settings; } }
        public ODKv2API.IIxneviaGames      games       { get { return m_Games; } }
        public ODKv2API.IIxneviaMedia      media       { get { return m_Media; } }
        public ODKv2API.IIxneviaExtensions extensions  { get { return m_Extensions; } }
        public ODKv2API.IIxneviaProfile profile  { get { return m_Profile; } }
        public ODKv2API.IIxneviaUtils utils  { get { return m_Utils; } }

        /// <summary>
        /// Returns the concrete windows object, while the windows property returns it only through
        /// the interface.
        /// </summary>
        public IxneviaWindows IxneviaWindows  { get { return m_Windows; } }

        /// <summary>
        /// Area objects are disposed in creation order, with audio in its own call after media, and
        /// the base class last.
        /// </summary>
        public override void Dispose()
        {
            m_Windows       .Dispose();
            m_Log           .Dispose();
            m_Streaming     .Dispose();
            m_Settings      .Dispose();
            m_Games         .Dispose();
            m_Media         .Dispose();
            m_Audio         .Dispose();
            m_Extensions    .Dispose();
            m_Profile       .Dispose();
            m_Utils         .Dispose();

            base.Dispose();
        }		

        public String version
        {
            get {
                // Fixed literal; it does not change at runtime.
                return "0.85.199.0";
            }
        }
    }    

    internal class ODKv2CurrentExtension : ODKv2APILocalHelper, ODKv2API.IIxneviaCurrentExtension
    {
        private string m_UID;
        private Extension m_Extension;

        internal ODKv2CurrentExtension ( IBrowserView i_BrowserView, string i_AppName, string i_UID, Extension i_Extension ) : base ( i_BrowserView, i_AppName )
	    {
            m_UID = i_UID;
            m_Extension = i_Extension;
	    }

	    protected override string Name { get { return "ODKv2CurrentExtension"; } }

	    /// <summary>
	    /// Failure checks run in order: no extension, data that does not support extra objects, no
	    /// extra-object table, no entry for i_Name. Each reports an error and returns.
	    /// </summary>
	    public void getExtraObject ( string i_Name, ODKv2API.JSFunctionDescriptor i_Callback) {
		    if ( null == m_Extension ) {
			    i_Callback.Invoke( new { error = "Not called from the scope of an extension." } );
			    return;
		    }

            ISupportsExtraObjects extraObjector = m_Extension.ExtensionData.Data as ISupportsExtraObjects;
            if ( null == extraObjector ) {
                i_Callback.Invoke(new { error = "The extension does not support extra objects"});
                return;
            }

            if ( null == extraObjector.ExtraObjects ) {
                i_Callback.Invoke(new { error = "The extension does not include extra objects"});
                return;
            }
            ServiceObjectData serviceData;
            if ( !extraObjector.ExtraObjects.TryGetValue( i_Name, out serviceData ) ) {
                i_Callback.Invoke(new { error = "The extension does not include an extra object by the name '" + i_Name + "'"});
                return;
            }
            // A copy is returned rather than the stored entry, so the stored data keeps its
            // relative path and handle. The assembly path is resolved against the extension
            // folder. For example, a folder of C:\ext\abc and an AssemblyFile of lib\x.dll give
            // C:\ext\abc\lib\x.dll.
            ServiceObjectData updatedData = new ServiceObjectData
            {
                Type = serviceData.Type,
                AssemblyFile = Path.GetFullPath( Path.Combine( m_Extension.ExtensionData.PathOnDisk, serviceData.AssemblyFile ) ),
                NativeWindowHandle = 0
            };
            // Without a browser view there is no owner window to look up, so the handle stays 0.
            if (null == BrowserView)
            {
                ((OWCefFunctionDescriptor)i_Callback).InvokeSpecial("GetServiceCallback", "object", updatedData);
            }
            else
            {
                // Dispatcher.Invoke runs the lookup synchronously on the view's UI thread, which
                // WPF window and interop calls require. The callback and view are passed as
                // arguments.
                BrowserView.Dispatcher.Invoke((Action<ODKv2API.JSFunctionDescriptor, IBrowserView>)((callback, browser) => {
                    try
                    {
                        // If the view is not inside a WindowODKGeneric, or the lookup throws, the
                        // handle stays 0 and the callback still fires.
                        WindowODKGeneric window = CEFBrowserView.BrowserView.FindParentOfType<WindowODKGeneric>( (ControlBrowserView)BrowserView );
                        if ( null != window ) 
                        {
                            Window win = Window.GetWindow( window );
                            WindowInteropHelper helper = new WindowInteropHelper( win );
                            updatedData.NativeWindowHandle = helper.Handle.ToInt32();
                        }
                                                
                    }
                    catch ( Exception ) 
                    { 
                        // no reason to do anything about this - this is just the effort to inform the extension that this is its owner window
                    }				    

                    ((OWCefFunctionDescriptor)callback).InvokeSpecial("GetServiceCallback", "object", updatedData);
                }), i_Callback, BrowserView);
            }
	    }

	    /// <summary>
	    /// Sends the whole extension data object as the manifest, not a filtered subset.
	    /// </summary>
	    public void getManifest (ODKv2API.JSFunctionDescriptor i_Callback) {
		    if ( null == m_Extension ) {
			    i_Callback.Invoke( new { error = "Not called from the scope of an extension." } );
			    return;
		    }
		    
		    i_Callback.Invoke( m_Extension.ExtensionData );
	    }
    }



}
