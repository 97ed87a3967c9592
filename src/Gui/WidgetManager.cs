/*
 * Declares attributes that mark GUI entry-point classes and widgets creatable from markup, the
 * exception for failed widget creation, and an abstract manager for a widget tree. The manager
 * owns the context's sprite batch, the input tracker and a root ScreenWidget, which the
 * constructor adds as its first child. Each Update processes input, then updates every top-level
 * child from back to front between NewFrame and FinishFrame. Render draws the same children in the
 * same order.
 */
using System;
using System.Collections.Generic;
using Brivizo.NativePal;

namespace Brivizo.Gui
{
    /// <summary>
    /// Defines an entry point in the GUI
    /// </summary>
    /// <remarks>
    /// Classes marked with this attribute will be considered "scripts"
    /// that can be binded (attached) to events.
    /// </remarks>
    [AttributeUsage(AttributeTargets.Class, Inherited = false, AllowMultiple = false)]
    public class GuiEntryPointAttribute : Attribute
    {
        public GuiEntryPointAttribute()
        {
        }
    }

    //Defines a widget that can be created through markup, with an optional local name
    [AttributeUsage(AttributeTargets.Class, Inherited = false, AllowMultiple = true)]
    public class WidgetAttribute : Attribute
    {
        private readonly string name;

        public WidgetAttribute(string name = null)
        {
            this.name = name;
        }

        public string Name { get { return name; } }
    }

    /// <summary>
    /// Thrown when a widget cannot be created
    /// </summary>
    public class WidgetCreationException : Exception
    {
        public WidgetCreationException()
        {
        }

        public WidgetCreationException(string message) : base(message)
        {
        }

        public WidgetCreationException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }

    /// <summary>
    /// Handles creation, rendering and input of a Brivizo GUI
    /// </summary>
    public abstract class WidgetManager<T> : IWidgetManager, IGameComponent, IGameObserver, IDisposable where T : IGuiContext
    {
        private bool disposed;
        private T context; //window, etc
        private ChildCollection children;
        private SpriteBatch batch;

        private GuiInput input;
        private ScreenWidget screen;

        private double width, height;
        /// <summary>
        /// When true, Width and Height track the backbuffer size. Switching it off copies the
        /// current backbuffer size into the stored width and height, so for example a 1280 by 720
        /// backbuffer stays 1280 by 720 afterwards.
        /// </summary>
        private bool autoResize = true;
        public bool AutoResize
        {
            get { return autoResize; }
            set
            {
                if (autoResize != value)
                {
                    autoResize = value;
                    if (!autoResize)
                    {
                        Width = GraphicsDevice.Current.BackbufferWidth;
                        Height = GraphicsDevice.Current.BackbufferHeight;
                    }
                }
            }
        }
        public double X { get; set; }
        public double Y { get; set; }
        public double Width
        {
            get { return AutoResize ? GraphicsDevice.Current.BackbufferWidth : width; }
            set { width = value; }
        }
        public double Height
        {
            get { return AutoResize ? GraphicsDevice.Current.BackbufferHeight : height; }
            set { height = value; }
        }
        public GraphicsDevice GraphicsDevice { get { return context.GraphicsDevice; } }
        public SpriteBatch Batch { get { return batch; } }
        public GuiInput Input { get { return input; } protected set { input = value; } }
        public Rectangle Viewport { get { return GraphicsDevice.Viewport; } }
        public ContentManager Content { get { return context.Content; } }
        public ScreenWidget Screen { get { return screen; } }
        public ChildCollection Children { get { return children; } }
        public T Context { get { return context; } }

        public WidgetManager(T context)
        {
            this.context = context;
            children = new ChildCollection();
            // The sprite batch needs GraphicsDevice, which comes from the context, so the context
            // must be stored first.
            batch = new SpriteBatch(GraphicsDevice);
            input = new GuiInput(this, context.Input);
            AutoResize = true;
            // The screen is created after the input tracker exists, initialized, and then added,
            // so AddChild gives it this manager.
            screen = new ScreenWidget(this);
            screen.Initialize();
            AddChild(screen);
        }

        public virtual void Update(TimeSpan gameTime, TimeSpan elapsed)
        {
            // Input events are worked out and dispatched before the widgets update. Widget
            // updates, which confirm input zones, run between NewFrame and FinishFrame.
            screen.UpdateInputState();
            input.DetermineEvents(gameTime);
            input.DispatchEvents();
            screen.ProcessBinds(gameTime);
            input.Handler.SetImeState();
            input.NewFrame();
            foreach (var child in children.BackToFront())
            {
                child.Update(context);
            }
            input.FinishFrame();
        }

        public virtual void Render(TimeSpan gameTime, TimeSpan elapsed)
        {
            // Clears only depth and stencil. The colour buffer is left as it is.
            GraphicsDevice.Clear(ClearOptions.DepthStencil);
            var r = GraphicsDevice.Viewport;
            foreach (var child in children.BackToFront())
            {
                child.Render(context);
                // Restores the viewport after each top-level child, so one child's viewport change
                // cannot affect the next.
                if (GraphicsDevice.Viewport != r)
                {
                    GraphicsDevice.Viewport = r;
                }
            }
        }

        public void AddChild(IWidget widget)
        {
            // Manager is set before Initialize and Layout, so during those calls the widget can
            // already reach Input, Content and its screen position.
            widget.Manager = this;
            children.Add(widget);
            widget.Initialize();
            widget.Layout(context);
        }

        public void RemoveChild(IWidget widget)
        {
            // Clears the widget's Manager, so it no longer reaches this manager's Input or
            // Content.
            widget.Manager = null;
            children.Remove(widget);
        }

        public virtual void Clear()
        {
            // SafeEnumerate is used because the loop removes from the same collection. The
            // ScreenWidget is kept.
            foreach (var child in children.SafeEnumerate())
            {
                if (child is ScreenWidget) continue;
                RemoveChild(child);
            }
        }
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // Repeated Dispose calls do nothing. The batch is disposed only on an explicit
            // Dispose, not from the finalizer, which passes false.
            if (disposed) return;
            if (disposing)
            {
                if (batch != null)
                    batch.Dispose();
            }
            disposed = true;
        }

        ~WidgetManager()
        {
            Dispose(false);
        }
    }
}
