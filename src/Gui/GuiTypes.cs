using System;
using System.Collections.Generic;

namespace Brivizo.Gui
{
    /// <summary>
    /// What the GUI needs from the game: its graphics device, content and input. GameContainer
    /// implements it.
    /// </summary>
    public interface IGuiContext
    {
        /// <summary>The device the GUI draws with.</summary>
        GraphicsDevice GraphicsDevice { get; }

        /// <summary>The content manager fonts and images load through.</summary>
        ContentManager Content { get; }

        /// <summary>The input handler the GUI reads and pumps.</summary>
        InputHandler Input { get; }
    }

    /// <summary>
    /// Something the game updates and renders each frame; a GUI's entry point returns one.
    /// </summary>
    public interface IGameObserver : IDisposable
    {
        /// <summary>Called once per frame before rendering.</summary>
        void Update(TimeSpan gameTime, TimeSpan elapsed);

        /// <summary>Called once per frame to draw.</summary>
        void Render(TimeSpan gameTime, TimeSpan elapsed);
    }

    /// <summary>
    /// A node of the widget tree.
    /// </summary>
    public interface IWidget
    {
        /// <summary>Runs Init once, then initializes the children.</summary>
        void Initialize();

        /// <summary>Layout, PostLayout and ConfirmZone for one frame.</summary>
        void Update(IGuiContext context);

        /// <summary>Lays out this widget, then its children.</summary>
        void Layout(IGuiContext context);

        /// <summary>Runs after the whole tree has been laid out.</summary>
        void PostLayout(IGuiContext context);

        /// <summary>Registers this widget's input zone for the frame.</summary>
        void ConfirmZone(IGuiContext context);

        /// <summary>Draws this widget and its children.</summary>
        void Render(IGuiContext context);

        /// <summary>The widget's ID, or its nearest ancestor's.</summary>
        IncrementalID ID { get; }

        /// <summary>X on the screen.</summary>
        double ScreenX { get; }

        /// <summary>Y on the screen.</summary>
        double ScreenY { get; }

        /// <summary>The visibly rendered area, clipped by the ancestors.</summary>
        RectangleF ClipBounds { get; }

        /// <summary>False if this widget or an ancestor is hidden.</summary>
        bool Visible { get; }

        /// <summary>True if this widget or an ancestor lets the mouse through.</summary>
        bool ClickThrough { get; }

        /// <summary>The manager the widget is attached to.</summary>
        IWidgetManager Manager { get; set; }

        /// <summary>The screen flow the widget is a view of.</summary>
        FlowLang.FlowState State { get; set; }

        /// <summary>Raised before the flow leaves this view; PreventDefault vetoes it.</summary>
        void StateViewChange(FlowLang.FlowEvent e);

        /// <summary>Raised when the flow shows this view.</summary>
        void StateViewEnter(FlowLang.FlowEvent e);
    }

    /// <summary>
    /// The root of a widget tree: input, content, drawing and the top-level widgets.
    /// </summary>
    public interface IWidgetManager
    {
        /// <summary>The GUI's input router.</summary>
        GuiInput Input { get; }

        /// <summary>The content manager of the game.</summary>
        ContentManager Content { get; }

        /// <summary>The root screen widget.</summary>
        ScreenWidget Screen { get; }

        /// <summary>Left of the GUI area.</summary>
        double X { get; }

        /// <summary>Top of the GUI area.</summary>
        double Y { get; }

        /// <summary>Width of the GUI area.</summary>
        double Width { get; }

        /// <summary>Height of the GUI area.</summary>
        double Height { get; }

        /// <summary>The batch widgets draw with.</summary>
        SpriteBatch Batch { get; }

        /// <summary>Adds a top-level widget.</summary>
        void AddChild(IWidget widget);

        /// <summary>Removes a top-level widget.</summary>
        void RemoveChild(IWidget widget);
    }

    /// <summary>
    /// The callbacks generated GUI code attaches to widgets.
    /// </summary>
    public interface ICodeGeneratedWidget
    {
        /// <summary>Runs the callback after LayoutSelf, before the children lay out.</summary>
        void AddLayoutCallback(DelegateWrapper<Action<IGuiContext>> callback);

        /// <summary>Runs the callback after RenderSelf, before the children render.</summary>
        void AddRenderCallback(DelegateWrapper<Action<IGuiContext>> callback);

        /// <summary>Drops the layout callbacks registered for target.</summary>
        void RemoveLayoutCallbacksFor(IWidget target);

        /// <summary>Drops the render callbacks registered for target.</summary>
        void RemoveRenderCallbacksFor(IWidget target);
    }

    /// <summary>
    /// The top-level widgets of a manager, in the order they were added; those marked
    /// AlwaysOnTop come last.
    /// </summary>
    public class ChildCollection
    {
        private List<IWidget> items = new List<IWidget>();

        /// <summary>Adds a widget at the front.</summary>
        public void Add(IWidget widget)
        {
            items.Add(widget);
        }

        /// <summary>Removes a widget.</summary>
        public void Remove(IWidget widget)
        {
            items.Remove(widget);
        }

        /// <summary>The widgets from the back to the front, the AlwaysOnTop ones last.</summary>
        public IEnumerable<IWidget> BackToFront()
        {
            foreach (var item in SafeEnumerate())
                if (!(item is Widget w && w.AlwaysOnTop))
                    yield return item;
            foreach (var item in SafeEnumerate())
                if (item is Widget w && w.AlwaysOnTop)
                    yield return item;
        }

        /// <summary>A snapshot, so widgets can be added or removed while it is walked.</summary>
        public IWidget[] SafeEnumerate()
        {
            return items.ToArray();
        }
    }

    /// <summary>
    /// A mouse or keyboard event delivered to a widget.
    /// </summary>
    public class GuiEvent
    {
        /// <summary>
        /// An event at the given time from the given device, with the modifier keys of that frame.
        /// </summary>
        public GuiEvent(TimeSpan time, InputDevice device, Mouse mouse, bool shift, bool control, bool alt)
        {
            BaseEvent = new InputEvent(time, device, -1, -1, mouse, null, shift, control, alt, null, null, null);
        }

        /// <summary>Time, device, mouse and modifier keys.</summary>
        public InputEvent BaseEvent { get; }

        /// <summary>Set by a handler to stop the widget's own default action.</summary>
        public bool PreventDefault { get; set; }

        /// <summary>The key of a keyboard event.</summary>
        public KeyboardButton Key { get; set; }

        /// <summary>The button of a mouse event.</summary>
        public MouseButton Button { get; set; }

        /// <summary>Mouse X in the widget's own (scrolled) coordinates.</summary>
        public double X { get; set; }

        /// <summary>Mouse Y in the widget's own (scrolled) coordinates.</summary>
        public double Y { get; set; }
    }

    /// <summary>Handles a click.</summary>
    public delegate void ClickHandler(GuiEvent e);

    /// <summary>Handles mouse movement.</summary>
    public delegate void MouseMoveHandler(GuiEvent e);

    /// <summary>Handles a mouse button event.</summary>
    public delegate void MouseButtonHandler(GuiEvent e);

    /// <summary>Handles a key event.</summary>
    public delegate void KeyEventHandler(GuiEvent e);

    /// <summary>Returns true to take the key.</summary>
    public delegate bool CaptureKeyHandler(KeyCaptureEvent e);

    /// <summary>Told when focus is gained (true) or lost (false).</summary>
    public delegate void FocusChangeHandler(bool focused);

    /// <summary>Returns the text to copy or cut, or null for none.</summary>
    public delegate string CopyHandler(bool cut);

    /// <summary>Handles a click as the platform delivers it.</summary>
    public delegate void NativeClickHandler();

    /// <summary>Runs after a widget's layout.</summary>
    public delegate void LayoutHandler(Widget sender);

    /// <summary>Runs before a widget draws.</summary>
    public delegate void BeginRenderHandler(Widget sender);

    /// <summary>Runs after a widget and its children have drawn.</summary>
    public delegate void RenderHandler(Widget sender);

    /// <summary>Handles a screen flow changing or entering a view.</summary>
    public delegate void ViewChangeHandler(FlowLang.FlowEvent e);

    /// <summary>Told when a text selection changes.</summary>
    public delegate void TextSelectionChangedHandler(TextSelection selection);

    /// <summary>Reports a failed GUI compile.</summary>
    public delegate void GuiCompileErrorHandler(Exception e);

    /// <summary>Raised by a GuiLoader around a (re)load.</summary>
    public delegate void GuiReloadedHandler<T>(GuiLoader<T> loader) where T : class, IGameObserver;

    /// <summary>Raised by a GuiLoader around a (re)load.</summary>
    public delegate void GuiReloadingHandler<T>(GuiLoader<T> loader) where T : class, IGameObserver;

    /// <summary>
    /// Which sides of a label follow the size of its text.
    /// </summary>
    public enum AutoSizing
    {
        None,
        Width,
        Height,
        Both,
    }

    /// <summary>
    /// Where the caret is drawn for a text index: the index, its position relative to the text
    /// origin (on the baseline) and its line.
    /// </summary>
    public readonly struct CaretPosition
    {
        /// <summary>The text index.</summary>
        public readonly int Index;

        /// <summary>The position of the caret.</summary>
        public readonly Vector2 Position;

        /// <summary>The line the caret is on.</summary>
        public readonly int Line;

        /// <summary>A caret at index on the given line.</summary>
        public CaretPosition(int index, Vector2 position, int line)
        {
            Index = index;
            Position = position;
            Line = line;
        }

        /// <summary>True if Line is one of lines.</summary>
        public bool ValidLine(List<StringLine> lines)
        {
            return Line >= 0 && Line < lines.Count;
        }
    }

    /// <summary>
    /// Something a TextSelection reads its text from.
    /// </summary>
    public interface ITextSelectionSource
    {
        /// <summary>The current text.</summary>
        string GetText();
    }
}

namespace Brivizo.NativePal
{
    /// <summary>
    /// Marks an object the game drives each frame.
    /// </summary>
    public interface IGameComponent
    {
    }
}
