/*
 * Wraps a COM control, identified by its class id, as a Windows Forms control so that forms can
 * use its properties, methods and its single Request event. AxHost calls AttachInterfaces to fetch
 * the control's _DWebLink interface into ocx. Every property and method checks ocx and then passes
 * the call straight to it. CreateSink links an AxWebLinkEventMulticaster to the control's event
 * connection point, and each Request callback it receives is wrapped in a
 * _DWebLinkEvents_RequestEvent and raised through the wrapper's Request event. DetachSink cuts
 * that link using the saved cookie.
 */
namespace AxGaldaRo
{
    using System;
    using System.ComponentModel;
    using System.Runtime.InteropServices;
    using System.Windows.Forms;

    /// <summary>
    /// The class id here must match the string given to the base constructor, since both name the
    /// same COM class that AxHost creates.
    /// </summary>
    [System.Windows.Forms.AxHost.ClsidAttribute("{b3bc60f3-e967-11cf-8543-00805f0c9e07}")]
    [System.ComponentModel.DefaultEvent("Request")]
    [System.ComponentModel.DesignTimeVisible(true)]
    public class AxWebLink : System.Windows.Forms.AxHost
    {
        /// <summary>
        /// Stays null until AttachInterfaces succeeds. If the cast there fails, the exception is
        /// swallowed and every member below throws InvalidActiveXStateException.
        /// </summary>
        private GaldaRo._DWebLink ocx = null;
        private AxWebLinkEventMulticaster eventMulticaster = null;
        /// <summary>
        /// Stays null if CreateSink fails. DetachSink needs it to disconnect the event sink.
        /// </summary>
        private System.Windows.Forms.AxHost.ConnectionPointCookie cookie;
        
        public AxWebLink () : 
                base("b3bc60f3-e967-11cf-8543-00805f0c9e07")
        {
            // Registers AboutBox with AxHost as the handler for the control's about box, so the
            // designer can show it.
            this.SetAboutBoxDelegate(new System.Windows.Forms.AxHost.AboutBoxDelegate(this.AboutBox));
        }
        /// <summary>
        /// Hidden keeps the designer from writing this property into form code, because reading it
        /// needs a live ActiveX control. DispId 1 is its dispatch id on the COM interface.
        /// </summary>
        [System.ComponentModel.DesignerSerializationVisibilityAttribute(System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        [System.Runtime.InteropServices.DispIdAttribute(1)]
        public virtual string LocalIp
        {
            get
            {
                if ((this.ocx == null))
                {
                    throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("LocalIp", System.Windows.Forms.AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return this.ocx.LocalIp;
            }
            set
            {
                if ((this.ocx == null))
                {
                    throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("LocalIp", System.Windows.Forms.AxHost.ActiveXInvokeKind.PropertySet);
                }
                this.ocx.LocalIp = value;
            }
        }
        /// <summary>
        /// Hidden for the same reason as LocalIp. Dispatch id 2.
        /// </summary>
        [System.ComponentModel.DesignerSerializationVisibilityAttribute(System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        [System.Runtime.InteropServices.DispIdAttribute(2)]
        public virtual int MapPort
        {
            get
            {
                if ((this.ocx == null))
                {
                    throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("MapPort", System.Windows.Forms.AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return this.ocx.MapPort;
            }
            set
            {
                if ((this.ocx == null))
                {
                    throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("MapPort", System.Windows.Forms.AxHost.ActiveXInvokeKind.PropertySet);
                }
                this.ocx.MapPort = value;
            }
        }
        
        #region Events
        /// <summary>
        /// Raised only through RaiseOnRequest, which the multicaster calls when the COM control
        /// fires its Request callback.
        /// </summary>
        public event _DWebLinkEvents_RequestEventHandler Request;
        #endregion

        #region Methods
        public virtual void Stop()
        {
            if ((this.ocx == null))
            {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("Stop", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            this.ocx.Stop();
        }
        
        public virtual bool Start()
        {
            if ((this.ocx == null))
            {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("Start", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            return this.ocx.Start();
        }
        
        public virtual bool WriteFile(string filename)
        {
            if ((this.ocx == null))
            {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("WriteFile", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            return this.ocx.WriteFile(filename);
        }
        
        public virtual bool WriteString(string text)
        {
            if ((this.ocx == null))
            {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("WriteString", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            return this.ocx.WriteString(text);
        }
        
        public virtual bool BMP2GIF(string filename, bool interleaved)
        {
            if ((this.ocx == null))
            {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("BMP2GIF", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            return this.ocx.BMP2GIF(filename, interleaved);
        }
        
        public virtual bool WriteResponseHeader(string header)
        {
            if ((this.ocx == null))
            {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("WriteResponseHeader", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            return this.ocx.WriteResponseHeader(header);
        }
        
        public virtual bool BMP2JPEG(string filename)
        {
            if ((this.ocx == null))
            {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("BMP2JPEG", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            // The two trailing slots hold Missing.Value so COM interop treats quality and
            // progressive as omitted, and the control applies its own defaults for them.
            object[] paramsArray = new object[3];
            paramsArray[0] = filename;
            paramsArray[1] = System.Reflection.Missing.Value;
            paramsArray[2] = System.Reflection.Missing.Value;
            // The interface method is called through reflection because a direct call would
            // require values for the two optional parameters. Any exception the control throws
            // arrives wrapped in TargetInvocationException.
            System.Reflection.MethodInfo method = typeof(GaldaRo._DWebLink).GetMethod("BMP2JPEG");
            // The boxed result of Invoke is unboxed to bool.
            return (bool)method.Invoke(this.ocx, paramsArray);
        }
        
        /// <summary>
        /// The caller supplies quality and progressive, so this overload calls the interface
        /// directly.
        /// </summary>
        public virtual bool BMP2JPEG(string filename, object quality, object progressive)
        {
            if ((this.ocx == null))
            {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("BMP2JPEG", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            return this.ocx.BMP2JPEG(filename, quality, progressive);
        }
        
        public virtual void EnableGIF(string licenseCode)
        {
            if ((this.ocx == null))
            {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("EnableGIF", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            this.ocx.EnableGIF(licenseCode);
        }
        
        public virtual void AboutBox()
        {
            if ((this.ocx == null))
            {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("AboutBox", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            this.ocx.AboutBox();
        }
        #endregion
        
        /// <summary>
        /// Reads ocx, so it relies on AttachInterfaces having already set it. Any failure is
        /// swallowed, which leaves the control without events and leaves cookie null.
        /// </summary>
        protected override void CreateSink()
        {
            try
            {
                this.eventMulticaster = new AxWebLinkEventMulticaster(this);
                // ConnectionPointCookie advises the control's _DWebLinkEvents connection point
                // with the multicaster. The cookie is kept so DetachSink can later disconnect it.
                this.cookie = new System.Windows.Forms.AxHost.ConnectionPointCookie(this.ocx, this.eventMulticaster, typeof(GaldaRo._DWebLinkEvents));
            }
            catch (Exception)
            {
            }
        }
        
        protected override void DetachSink()
        {
            try
            {
                // If CreateSink never set cookie, this throws, and the catch below swallows the
                // exception.
                this.cookie.Disconnect();
            }
            catch (Exception)
            {
            }
        }
        
        protected override void AttachInterfaces()
        {
            try
            {
                // GetOcx returns the underlying COM object. Casting it to _DWebLink gets the
                // interface that every wrapper member calls.
                this.ocx = ((GaldaRo._DWebLink)(this.GetOcx()));
            }
            catch (Exception)
            {
            }
        }
        internal void RaiseOnRequest(object sender, _DWebLinkEvents_RequestEvent e)
        {
            // The null check skips raising the event when no handler is subscribed.
            if ((this.Request != null))
            {
                this.Request(sender, e);
            }
        }
    }

    #region Event delegates
    public delegate void _DWebLinkEvents_RequestEventHandler(object sender, _DWebLinkEvents_RequestEvent e);
    #endregion

    #region Event class
    /// <summary>
    /// Carries the two values from the COM Request callback unchanged, as untyped objects in public
    /// fields.
    /// </summary>
    public class _DWebLinkEvents_RequestEvent
    {
        
        public object arguments;
        
        public object values;
        
        public _DWebLinkEvents_RequestEvent(object arguments, object values)
        {
            this.arguments = arguments;
            this.values = values;
        }
    }

    #endregion

    #region Event multicaster class
    /// <summary>
    /// ClassInterfaceType.None means COM sees only the _DWebLinkEvents interface this class
    /// implements, so the connection point can call it as an event sink.
    /// </summary>
    [System.Runtime.InteropServices.ClassInterfaceAttribute(System.Runtime.InteropServices.ClassInterfaceType.None)]
    public class AxWebLinkEventMulticaster : GaldaRo._DWebLinkEvents
    {
        /// <summary>
        /// Set once in the constructor. It is the control whose Request event gets raised.
        /// </summary>
        private AxWebLink parent;
        
        public AxWebLinkEventMulticaster(AxWebLink parent)
        {
            this.parent = parent;
        }
        
        /// <summary>
        /// The COM control calls this through the connection point. The event is raised with the
        /// parent control as sender, not the multicaster.
        /// </summary>
        public virtual void Request(object arguments, object values)
        {
            _DWebLinkEvents_RequestEvent e = new _DWebLinkEvents_RequestEvent(arguments, values);
            this.parent.RaiseOnRequest(this.parent, e);
        }
    }

    #endregion
}
