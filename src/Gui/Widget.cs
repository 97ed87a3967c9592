/*
 * Keeps a tree of widgets: each widget stores named children in the order they were added, and
 * every traversal walks that order. Each frame, Update runs three depth-first passes over the
 * tree: Layout, then PostLayout, then ConfirmZone. Render draws visible widgets parent first, then
 * children on top. While a clipping widget and its descendants draw, BeginRender narrows the
 * graphics viewport to that widget's clip area, and PostRender restores it. Positions are relative
 * to the parent, and screen coordinates add up along the parent chain to the manager's origin. The
 * Zone property copies the current event handlers into an InputZone for the input system, and
 * static factory methods build widgets by reflection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Brivizo;
using Brivizo.Gui;
using Brivizo.Gui.Documentation;
using Brivizo.Gui.FlowLang;

namespace Brivizo.Gui
{
    /// <summary>
    /// A visible GUI element with a rectangular hierarchy
    /// </summary>
    [WidgetAttribute(null)]
    public class Widget : IWidget, ICodeGeneratedWidget
    {
        /// <summary>
        /// When true, ClipBounds uses this widget's screen bounds. BeginRender also narrows the
        /// viewport to them while this widget and its descendants render.
        /// </summary>
        [GenerateDocs]
        public bool ClipContents { get; set; }
        [GenerateDocs]
        public FlowLang.FlowState State { get; set; }
        /// <summary>
        /// Read-only lower-case alias that returns the same value as State.
        /// </summary>
        protected FlowLang.FlowState state { get { return State;} }
        [GenerateDocs]
        public virtual Color Color
        {
            get { return color; }
            set { color = value; }
        }

        /// <summary>
        /// Maps each child name to its widget. Every traversal walks childOrder and looks each name
        /// up here, so AddChild and RemoveChild always update both collections together.
        /// </summary>
        private Dictionary<string, IWidget> children;
        private List<string> childOrder;
        /// <summary>
        /// Created lazily the first time AddChild receives a null name, and used only to build
        /// generated child names.
        /// </summary>
        private IDGenerator childNameIDGen;

        private Color color = Color.White;
        private bool visible = true;

        /// <summary>
        /// Creates a widget with a parent widget
        /// </summary>
        /// <param name="parent"></param>
        public Widget(IWidget parent)
        {
            // The constructor only records the parent. It does not add this widget to the parent's
            // children, so adding it is a separate AddChild call on the parent.
            children = new Dictionary<string, IWidget>();
            childOrder = new List<string>();
            this.parent = parent;
        }

        private bool initialized;
        public virtual void Initialize()
        {
            // The flag makes Initialize run at most once per widget. Children added after the
            // first call are not initialized by this method.
            if (!initialized)
            {
                // The flag is set before Init runs, so a nested Initialize call made from inside
                // Init returns at once.
                initialized = true;
                Init();
                foreach (var child in children.Values)
                {
                    child.Initialize();
                }
            }
        }

        protected virtual void Init()
        {
        }

        /// <summary>
        /// Called each frame to update input trackers
        /// </summary>
        /// <param name="context"></param>
        public virtual void Update(IGuiContext context)
        {
            // Layout and PostLayout finish before ConfirmZone. This way the zone passed to Input
            // is built from this frame's positions and sizes.
            Layout(context);
            PostLayout(context);
            ConfirmZone(context);
        }

        public virtual void Layout(IGuiContext context)
        {
            // The widget lays itself out first, then runs the code-generated layout callbacks, and
            // then lays out its children in insertion order. A child's layout therefore sees its
            // parent's updated bounds.
            LayoutSelf(context);
            foreach (var callback in layoutCallbacks)
                callback.Delegate(context);
            foreach (var name in childOrder)
            {
                IWidget child;
                // Names with no entry in the dictionary are skipped rather than causing an error.
                if (children.TryGetValue(name, out child))
                    child.Layout(context);
            }
        }
        public virtual void LayoutSelf(IGuiContext context)
        {
        }

        public virtual void PostLayout(IGuiContext context)
        {
            // OnLayout fires on the parent before its children, and only after the whole Layout
            // pass has finished.
            if (OnLayout != null) OnLayout(this);
            foreach (var name in childOrder)
            {
                IWidget child;
                if (children.TryGetValue(name, out child))
                    child.PostLayout(context);
            }
        }

        public virtual void ConfirmZone(IGuiContext context)
        {
            // Visible is false under any hidden ancestor. In that case this widget and its whole
            // subtree confirm no input zone this frame.
            if (Visible)
            {
                // Input comes from Manager, so this call needs a manager reachable through this
                // widget or one of its ancestors.
                Input.ConfirmZone(Zone);
                foreach (var name in childOrder)
                {
                    IWidget child;
                    if (children.TryGetValue(name, out child))
                        child.ConfirmZone(context);
                }
            }
        }

        public virtual void Render(IGuiContext context)
        {
            if (Visible)
            {
                // Draw order is clip setup, own drawing, render callbacks, then children, then
                // PostRender. Children draw after their parent, so they appear over it, and
                // later-added siblings appear over earlier ones.
                BeginRender(context);
                RenderSelf(context);
                foreach (var callback in renderCallbacks)
                    callback.Delegate(context);
                foreach (var name in childOrder)
                {
                    IWidget child;
                    if (children.TryGetValue(name, out child))
                        child.Render(context);
                }
                PostRender(context);
            }
        }

        public virtual void BeginRender(IGuiContext context)
        {
            if (ClipContents)
            {
                // The float clip rectangle is widened outward to whole pixels. For example, left
                // 10.4, top 5.6, right 100.2 and bottom 50.1 become FromLTRB(10, 5, 101, 51).
                // Intersecting with the current viewport means a nested clipping widget can only
                // shrink the area an ancestor already set.
                var clip = ClipBounds;
                var newViewport = Rectangle.Intersect(context.GraphicsDevice.Viewport,
                    Rectangle.FromLTRB(Calc.Floor(clip.Left), Calc.Floor(clip.Top), Calc.Ceiling(clip.Right),
                        Calc.Ceiling(clip.Bottom)));
                // Each clipping widget saves the viewport it started with. This lets PostRender
                // restore exactly what was active before this widget's subtree drew.
                prevViewport = context.GraphicsDevice.Viewport;
                // The device viewport is assigned only when it actually changes.
                if (newViewport != prevViewport)
                {
                    context.GraphicsDevice.Viewport = newViewport;
                }
            }
            var handler = OnBeginRender;
            if (handler != null) handler(this);
        }

        public virtual void RenderSelf(IGuiContext context)
        {
        }

        public virtual void PostRender(IGuiContext context)
        {
            // Restores the saved viewport only for clipping widgets, and only when the current
            // viewport differs from it.
            if (ClipContents && context.GraphicsDevice.Viewport != prevViewport)
            {
                context.GraphicsDevice.Viewport = prevViewport;
            }
            // OnRender fires after the widget and all its children have drawn.
            var handler = OnRender;
            if (handler != null) handler(this);
        }

        public void AddChild(IWidget widget)
        {
            AddChild(null, widget);
        }

        public void AddChild(string name, IWidget widget)
        {
            // A null name becomes "__unnamed" followed by an ID from this widget's own generator,
            // so unnamed children don't need names from the caller.
            if (name == null)
            {
                if (childNameIDGen == null) childNameIDGen = new IDGenerator();
                name = "__unnamed" + childNameIDGen.GetID();
            }
            // A name may hold only one child. Reusing a name throws instead of replacing the
            // existing child.
            if (children.ContainsKey(name))
                throw new DuplicateItemException(string.Format(
                    "Cannot add child widget to '{0}': child with name {1} already exists.", this, name));

            // The same widget cannot be added twice under different names. This check scans every
            // existing child.
            if (children.Values.Contains(widget))
                throw new DuplicateItemException(string.Format(
                    "Cannot add child widget to '{0}': child already added.", this));

            // AddChild only records the child. It does not set the child's parent, call Initialize
            // or run layout.
            children[name] = widget;
            // New names go to the end of the order, so the newest child is laid out last and drawn
            // on top.
            childOrder.Add(name);
        }

        public void RemoveChild(string name)
        {
            IWidget widget;
            // Before detaching the child, this removes from the child's own layout and render
            // callback lists every callback whose Target is this widget.
            if (children.TryGetValue(name, out widget))
            {
                var callbackProvider = widget as ICodeGeneratedWidget;
                if (callbackProvider != null)
                {
                    callbackProvider.RemoveLayoutCallbacksFor(this);
                    callbackProvider.RemoveRenderCallbacksFor(this);
                }
            }
            // Removing a name that is not present changes neither collection.
            childOrder.Remove(name);
            children.Remove(name);
        }

        #region Generated Callback Accumulators
        [GenerateDocs]
        public ViewChangeHandler OnViewChange { get; set; }
        [GenerateDocs]
        public ViewChangeHandler OnViewEnter { get; set; }

        public void StateViewChange(FlowEvent e)
        {
            var handler = OnViewChange;
            // The view-change handler receives the flow event unchanged.
            if (handler != null) OnViewChange(e);
            if (e.PreventDefault) return;
        }
        public void StateViewEnter(FlowEvent e)
        {
            var handler = OnViewEnter;
            // The view-enter handler receives the flow event unchanged.
            if (handler != null) OnViewEnter(e);
            if (e.PreventDefault) return;
        }
        #endregion
        [GenerateDocs]
        public ClickHandler OnClick { get; set; }
        [GenerateDocs]
        public ClickHandler OnRightClick { get; set; }
        [GenerateDocs]
        public MouseMoveHandler OnMouseMove { get; set; }
        [GenerateDocs]
        public MouseButtonHandler OnMouseDown { get; set; }
        [GenerateDocs]
        public MouseButtonHandler OnMouseUp { get; set; }

        [GenerateDocs]
        public MouseButtonHandler OnMouseHoldDown { get; set; }

        [GenerateDocs]
        public MouseButtonHandler OnMouseHoldUp { get; set; }

        [GenerateDocs]
        public CaptureKeyHandler OnCaptureKey { get; set; }

        [GenerateDocs]
        public KeyEventHandler OnKeyDown { get; set; }
        [GenerateDocs]
        public KeyEventHandler OnKeyUp { get; set; }
        [GenerateDocs]
        public KeyEventHandler OnKeyHoldDown { get; set; }
        [GenerateDocs]
        public FocusChangeHandler OnFocus { get; set; }
        [GenerateDocs]
        public CopyHandler OnCopy { get; set; }

        [GenerateDocs]
        public LayoutHandler OnLayout { get; set; }
        [GenerateDocs]
        public BeginRenderHandler OnBeginRender { get; set; }
        [GenerateDocs]
        public RenderHandler OnRender { get; set; }
        [GenerateDocs]
        public NativeClickHandler OnNativeClick { get; set; }
        [GenerateDocs]
        public bool CanCaptureKeys { get; set; }

        protected virtual void Click(GuiEvent e, ClickHandler handler)
        {
            // The handler here is the OnClick value captured when Zone was built. A new OnClick
            // assignment therefore takes effect with the next Zone that is built, not through an
            // already confirmed one.
            if (handler != null) handler(e);
            if (e.PreventDefault) return;
        }

        protected virtual void RightClick(GuiEvent e, ClickHandler handler)
        {
            if (handler != null) handler(e);
            if (e.PreventDefault) return;
        }

        protected virtual void MouseMove(GuiEvent e, MouseMoveHandler handler)
        {
            if (handler != null) handler(e);
            if (e.PreventDefault) return;
        }

        protected virtual void MouseDown(GuiEvent e, MouseButtonHandler handler)
        {
            if (handler != null) handler(e);
            if (e.PreventDefault) return;
        }

        protected virtual void MouseUp(GuiEvent e, MouseButtonHandler handler)
        {
            if (handler != null) handler(e);
            if (e.PreventDefault) return;
        }

        protected virtual void MouseHoldDown(GuiEvent e, MouseButtonHandler handler)
        {
            if (handler != null) handler(e);
            if (e.PreventDefault) return;
        }

        protected virtual void MouseHoldUp(GuiEvent e, MouseButtonHandler handler)
        {
            if (handler != null) handler(e);
            if (e.PreventDefault) return;
        }

        /// <summary>
        /// Attempt to capture a key press
        /// </summary>
        /// <param name="e">Event information for the capture attempt</param>
        /// <param name="handler">Write your processing code in here</param>
        protected virtual bool CaptureKey(KeyCaptureEvent e, CaptureKeyHandler handler)
        {
            // With no handler this returns false. Otherwise the handler's return value decides
            // whether the key is captured.
            return handler != null && handler(e);
        }

        protected virtual void KeyDown(GuiEvent e, KeyEventHandler handler)
        {
            if (handler != null) handler(e);
            if (e.PreventDefault) return;
        }

        protected virtual void KeyUp(GuiEvent e, KeyEventHandler handler)
        {
            if (handler != null) handler(e);
            if (e.PreventDefault) return;
        }

        protected virtual void KeyHoldDown(GuiEvent e, KeyEventHandler handler)
        {
            if (handler != null) handler(e);
            if (e.PreventDefault) return;
        }

        protected virtual void Focus(bool value, FocusChangeHandler handler)
        {
            // Passes the new focus state, true or false, to the handler captured when the zone was
            // built.
            if (handler != null) handler(value);
        }

        protected virtual string Copy(bool cut, CopyHandler handler)
        {
            // Returns the handler's text for a copy, or for a cut when cut is true. Returns null
            // when no handler is set.
            if (handler != null) return handler(cut);
            return null;
        }

        protected virtual void NativeClick()
        {
            // Unlike the other handlers, OnNativeClick is read when the call happens, not taken
            // from the zone snapshot.
            if (OnNativeClick != null) OnNativeClick();
        }

        [GenerateDocs]
        public Dictionary<string, IWidget> Children
        {
            // Returns the live dictionary. Entries added directly to it are missing from
            // childOrder, so layout, zone and render passes skip them. AddChild keeps both in
            // step.
            get { return children; }
        }

        [GenerateDocs]
        public double ViewX
        {
            // View offset subtracted in DrawX and DrawY and in the click-through zone.
            get { return viewX; }
            set { viewX = value; }
        }
        [GenerateDocs]
        public double ViewY
        {
            get { return viewY; }
            set { viewY = value; }
        }
        [GenerateDocs]
        public virtual Vector2 ViewPosition
        {
            // Combines ViewX and ViewY into a vector. The setter writes both backing fields.
            get { return new Vector2(viewX, viewY); }
            set
            {
                viewX = value.X;
                viewY = value.Y;
            }
        }

        [GenerateDocs]
        public virtual bool AlwaysOnTop
        {
            // Only stores the flag; this class does not read it.
            get { return alwaysOnTop; }
            set { alwaysOnTop = value; }
        }
        [GenerateDocs]
        public virtual double X //min x
        {
            // Relative to the parent: ScreenX adds this value to the parent's screen position.
            get { return x; }
            set { x = value; }
        }
        [GenerateDocs]
        public virtual double Y //min y
        {
            get { return y; }
            set { y = value; }
        }
        [GenerateDocs]
        public virtual double Right //max x
        {
            // Derived from X and Width. Setting it moves X and keeps Width, so with Width 50,
            // setting Right to 200 makes X 150.
            get { return X + Width; }
            set { X = value - Width; }
        }
        [GenerateDocs]
        public virtual double Bottom //max y
        {
            // Setting Bottom moves Y by Height the same way Right moves X.
            get { return Y + Height; }
            set { Y = value - Height; }
        }
        [GenerateDocs]
        public virtual double ScreenX
        {
            get
            {
                // A root widget offsets from Manager.X, so it needs a manager. For example, with
                // parent.ScreenX 100 and X 20, the result is 120.
                if (parent == null)
                    return Manager.X + X;
                return parent.ScreenX + X;
            }
        }
        [GenerateDocs]
        public virtual double ScreenY
        {
            get
            {
                // Same chain as ScreenX: it sums Y values up to the root, then adds Manager.Y.
                if (parent == null)
                    return Manager.Y + Y;
                return parent.ScreenY + Y;
            }
        }
        /// <summary>
        /// Screen X, adjusted for drawing through transformation offset.
        /// </summary>
        [GenerateDocs]
        public virtual double DrawX
        {
            // Converts to coordinates inside the current viewport, which a clipping ancestor may
            // have moved, and subtracts this widget's ViewX. For example, ScreenX 120, viewport
            // left 100 and ViewX 5 give 15.
            get { return ScreenX - GraphicsDevice.Current.Viewport.Left - ViewX; }
        }
        /// <summary>
        /// Screen Y, adjusted for drawing through transformation offset.
        /// </summary>
        [GenerateDocs]
        public virtual double DrawY
        {
            // Vertical counterpart of DrawX, using the viewport's top edge and ViewY.
            get { return ScreenY - GraphicsDevice.Current.Viewport.Top - ViewY; }
        }

        [GenerateDocs]
        public virtual double Width
        {
            get { return width; }
            set { width = value; }
        }
        [GenerateDocs]
        public virtual double Height
        {
            get { return height; }
            set { height = value; }
        }

        /// <summary>
        /// X and Y as a point
        /// </summary>
        [GenerateDocs]
        public PointF Position
        {
            // Position and Bounds are parent-relative, while ScreenPos and ScreenBounds are
            // absolute.
            get { return new PointF(X, Y); }
            set
            {
                X = value.X;
                Y = value.Y;
            }
        }

        /// <summary>
        /// ScreenX and ScreenY as a point
        /// </summary>
        [GenerateDocs]
        public PointF ScreenPos
        {
            get { return new PointF(ScreenX, ScreenY); }
        }

        /// <summary>
        /// DrawX and DrawY as a point
        /// </summary>
        [GenerateDocs]
        public PointF DrawPos
        {
            get { return new PointF(DrawX, DrawY); }
        }

        /// <summary>
        /// Algorithm-adjusted screen position
        /// </summary>
        [GenerateDocs]
        public RectangleF ScreenBounds
        {
            get
            {
                // Absolute screen rectangle, combining ScreenX, ScreenY, Width and Height.
                return new RectangleF(ScreenPos, Size);
            }
        }

        /// <summary>
        /// Algorithm-adjusted screen position, for drawing in Draw methods.
        /// </summary>
        [GenerateDocs]
        public RectangleF DrawBounds
        {
            get
            {
                // Same size as ScreenBounds, placed relative to the current viewport for drawing.
                return new RectangleF(DrawPos, Size);
            }
        }

        /// <summary>
        /// Width and height as a size
        /// </summary>
        [GenerateDocs]
        public SizeF Size
        {
            // Setting Size writes Width and Height through their virtual setters, so overrides
            // still apply.
            get { return new SizeF(Width, Height); }
            set
            {
                Width = value.Width;
                Height = value.Height;
            }
        }

        /// <summary>
        /// X, Y, Width, and Height as a rectangle.
        /// </summary>
        [GenerateDocs]
        public RectangleF Bounds
        {
            get { return new RectangleF(X, Y, Width, Height); }
            set
            {
                // Setting Bounds assigns X, Y, Width and Height one at a time through their
                // virtual setters.
                X = value.Left;
                Y = value.Top;
                Width = value.Width;
                Height = value.Height;
            }
        }

        /// <summary>
        /// Whether to store a session ID for saving attribute state
        /// </summary>
        [GenerateDocs]
        public virtual bool HasID
        {
            get { return id.HasValue; }
            set
            {
                if (value)
                {
                    // Setting true takes an ID from the shared static generator only when none is
                    // held, so an existing ID is kept. Setting false discards it.
                    if (!id.HasValue) id = IDGenerator.GetID();
                }
                else
                {
                    id = null;
                }
            }
        }

        /// <summary>
        /// Unique ID
        /// </summary>
        [GenerateDocs]
        public virtual IncrementalID ID
        {
            get
            {
                // A widget without its own ID reports its nearest ancestor's ID, or 0 at a root.
                // Several widgets can therefore report the same ID.
                if (!HasID)
                {
                    return (parent != null) ? parent.ID : (IncrementalID)0;
                }
                return id.Value;
            }
            set { id = value; }
        }

        /// <summary>
        /// Shared by all widgets for HasID. The static constructor creates the default instance,
        /// and the setter can replace it.
        /// </summary>
        public static IDGenerator IDGenerator { get; set; }

        static Widget()
        {
            IDGenerator = new IDGenerator();
        }

        /// <summary>
        /// The visibly rendered area of the widget, clipped by its parent.
        /// </summary>
        public RectangleF ClipBounds
        {
            get
            {
                // A widget that doesn't clip uses a very large rectangle, from -65535 to 65535 on
                // both axes, so it never narrows the result. Intersecting with the parent's
                // ClipBounds folds in the clipping of every ancestor. For example, a parent clip
                // of (0,0,100,100) and child bounds of (50,50,100,100) give (50,50,50,50).
                var b = ClipContents ? ScreenBounds : new RectangleF(-65535, -65535, 131070, 131070);
                if (Parent != null)
                    return RectangleF.Intersect(b, Parent.ClipBounds);
                return b;
            }
        }

        public virtual InputZone Zone
        {
            get
            {
                // The handlers are copied into locals, so the lambdas below call the handlers set
                // when this zone was built, even if the properties change later.
                var c = OnClick;
                var rc = OnRightClick;
                var mm = OnMouseMove;
                var md = OnMouseDown;
                var mu = OnMouseUp;
                var mhd = OnMouseHoldDown;
                var mhu = OnMouseHoldUp;
                var ck = OnCaptureKey;
                var kd = OnKeyDown;
                var ku = OnKeyUp;
                var khd = OnKeyHoldDown;
                var f = OnFocus;
                var cp = OnCopy;
                // A click-through widget gets a zero-width, zero-height rectangle. Otherwise the
                // zone is the visible part of its screen bounds after ancestor clipping.
                var z = !ClickThrough ? RectangleF.Intersect(ClipBounds, ScreenBounds) : new RectangleF(X - ViewX, Y - ViewY, 0, 0);
                // A new InputZone is built on every access, including every IsMouseOver, IsPressed
                // and HasFocus read.
                return new InputZone(
                    this,
                    z,
                    ID,
                    ViewPosition,
                    Visible,
                    e => { Click(e, c); },
                    e => { RightClick(e, rc); },
                    e => { MouseMove(e, mm); },
                    e => { MouseDown(e, md); },
                    e => { MouseUp(e, mu); },
                    e => { MouseHoldDown(e, mhd); },
                    e => { MouseHoldUp(e, mhu); },
                    CanCaptureKeys ? (KeyCaptureEvent e) => { return CaptureKey(e, ck); } : (CaptureKeyHandler)null,
                    e => { KeyDown(e, kd); },
                    e => { KeyUp(e, ku); },
                    e => { KeyHoldDown(e, khd); },
                    CanFocus,
                    e => { Focus(e, f); },
                    e => { return Copy(e, cp); },
                    NativeClick
                    );
            }
        }

        [GenerateDocs]
        public bool IsMouseOver
        {
            // Asks Input about a freshly built Zone, so this needs a reachable manager.
            get { return Input.IsMouseOver(Zone); }
        }
        [GenerateDocs]
        public bool IsPressed
        {
            get { return Input.IsPressed(Zone); }
        }
        [GenerateDocs]
        public bool HasFocus
        {
            // A hidden widget never reports focus, whatever Input reports.
            get { return Visible && Input.HasFocus(Zone); }
        }

        [GenerateDocs]
        public bool CanFocus
        {
            get { return canFocus; }
            set { canFocus = value; }
        }
        [GenerateDocs]
        public bool Visible
        {
            get
            {
                // Visibility is inherited. Setting Visible to true has no effect while any
                // ancestor is hidden.
                if (Parent != null && !Parent.Visible)
                    return false;
                return visible;
            }
            set { visible = value; }
        }

        [GenerateDocs]
        public bool ClickThrough
        {
            get
            {
                // Click-through is inherited the other way round: any click-through ancestor makes
                // this widget click-through, whatever its own flag says.
                if (Parent != null && Parent.ClickThrough)
                    return true;
                return clickThrough;
            }
            set { clickThrough = value; }
        }

        [GenerateDocs]
        public IWidget Parent
        {
            get { return parent; }
        }
        public IWidgetManager Manager
        {
            get
            {
                // Uses this widget's own manager if set, otherwise searches up the parent chain.
                // Returns null when no widget in the chain has one.
                var man = manager;
                if (man == null)
                {
                    if (parent == null)
                        return null;
                    man = parent.Manager;
                }
                return man;
            }
            set { manager = value; }
        }

        public GuiInput Input
        {
            get
            {
                var m = Manager;
                if (m == null)
                    return null;
                return m.Input;
            }
        }

        public ContentManager Content
        {
            get
            {
                var m = Manager;
                if (m == null) return null;
                // Null when no manager is reachable.
                return m.Content;
            }
        }

        [GenerateDocs]
        public ScreenWidget Screen
        {
            get
            {
                var m = Manager;
                if (m == null)
                    return null;
                // Null when no manager is reachable.
                return m.Screen;
            }
        }

        private IWidgetManager manager;
        private IWidget parent;
        private double x, y, width, height;
        private bool alwaysOnTop;

        private IncrementalID? id;
        private bool canFocus;
        private bool clickThrough;

        /// <summary>
        /// Viewport saved by BeginRender and restored by PostRender. It is meaningful only while
        /// ClipContents is true.
        /// </summary>
        private Rectangle prevViewport;

        private double viewX, viewY;

        #region Code-Generation Callbacks
        private List<DelegateWrapper<Action<IGuiContext>>> _layoutCallbacks;
        private List<DelegateWrapper<Action<IGuiContext>>> _renderCallbacks;

        private List<DelegateWrapper<Action<IGuiContext>>> layoutCallbacks
        {
            get
            {
                // Created on first access with capacity 0, so widgets with no callbacks allocate
                // only an empty list.
                if (_layoutCallbacks != null) return _layoutCallbacks;
                _layoutCallbacks = new List<DelegateWrapper<Action<IGuiContext>>>(0);
                return _layoutCallbacks;
            }
        }

        private List<DelegateWrapper<Action<IGuiContext>>> renderCallbacks
        {
            get
            {
                if (_renderCallbacks != null) return _renderCallbacks;
                _renderCallbacks = new List<DelegateWrapper<Action<IGuiContext>>>(0);
                return _renderCallbacks;
            }
        }

        void ICodeGeneratedWidget.AddLayoutCallback(DelegateWrapper<Action<IGuiContext>> callback)
        {
            layoutCallbacks.Add(callback);
        }
        void ICodeGeneratedWidget.RemoveLayoutCallbacksFor(IWidget target)
        {
            // Iterates backwards so that RemoveAt does not shift entries not yet checked. Target
            // is compared by reference.
            for (var i = layoutCallbacks.Count - 1; i >= 0; --i)
            {
                if (layoutCallbacks[i].Target == target)
                    layoutCallbacks.RemoveAt(i);
            }
        }

        void ICodeGeneratedWidget.AddRenderCallback(DelegateWrapper<Action<IGuiContext>> callback)
        {
            renderCallbacks.Add(callback);
        }

        void ICodeGeneratedWidget.RemoveRenderCallbacksFor(IWidget target)
        {
            // Same backward removal as for layout callbacks, applied to the render list.
            for (var i = renderCallbacks.Count - 1; i >= 0; --i)
            {
                if (renderCallbacks[i].Target == target)
                    renderCallbacks.RemoveAt(i);
            }
        }
        #endregion
        #region Assembly
        /// <summary>
        /// The assembly containing all the widget classes.  This is used to create them 
        /// from their fullnames.
        /// This should be set during loading.
        /// </summary>
        public static Assembly GuiAssembly { get; set; }

        /// <summary>
        /// Create a widget of a given fullname with the given parent, using the GuiAssembly.
        /// </summary>
        /// <param name="fullName"></param>
        /// <param name="parent"></param>
        /// <returns></returns>
        public static IWidget Create(string fullName, IWidget parent)
        {
            return CreateArgs(fullName, new object[] { parent });
        }

        /// <summary>
        /// Create a widget of a given type with the given parent; does not need the GuiAssembly.
        /// </summary>
        /// <param name="type"></param>
        /// <param name="parent"></param>
        /// <returns></returns>
        public static IWidget Create(Type type, IWidget parent)
        {
            return CreateArgs(type, new object[] { parent });
        }

        /// <summary>
        /// Create a widget of a given fullname with the given arguments, using the GuiAssembly.
        /// </summary>
        /// <param name="fullName"></param>
        /// <param name="args"></param>
        /// <returns></returns>
        public static IWidget CreateArgs(string fullName, object[] args)
        {
            var asm = GuiAssembly;
            if (asm == null) throw new WidgetCreationException(String.Format(
                "Couldn't create widget from name '{0}': gui assembly not found because Widget.GuiAssembly was null", fullName));
            // Looks up the full type name only in GuiAssembly. Both an unset assembly and an
            // unknown name throw WidgetCreationException.
            var t = asm.GetType(fullName);
            if (t == null) throw new WidgetCreationException(String.Format(
                "Couldn't create widget from name '{0}': type not found", fullName));
            return CreateArgs(t, args);
        }

        /// <summary>
        /// Create a widget of a given type with the given arguments; does not need the GuiAssembly.
        /// </summary>
        /// <param name="type"></param>
        /// <param name="args"></param>
        /// <returns></returns>
        public static IWidget CreateArgs(Type type, object[] args)
        {
            if (type == null) throw new ArgumentNullException("type", "Couldn't create widget: type was null");
            try
            {
                // Activator chooses the constructor that matches args. A failure there, or a type
                // that does not implement IWidget, is wrapped with the type name, and the original
                // is kept as the inner exception.
                return ((IWidget)Activator.CreateInstance(type, args));
            }
            catch (Exception e)
            {
                throw new WidgetCreationException(String.Format(
                    "Couldn't create widget '{0}': {1}", type.FullName, e.Message), e);
            }
        }
        #endregion
    }
}
