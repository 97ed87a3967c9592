/*
 * Keeps a stack of flow items, each with a widget shown through the widget manager, and moves
 * between them by named actions. Action pops on "back" or "return", pushes a view or dialog built
 * from the current item's action, or runs a function and then clears the whole flow. Push and Pop
 * first send the top widget a view-change event, and a widget that sets PreventDefault cancels the
 * move. After a move the new top gets a view-enter event. A pushed view detaches the widget below
 * it, while a dialog is added over the view beneath it. Create finds a generated type by name
 * through reflection and calls its static Initialize with the new state and context.
 */
using Brivizo;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Brivizo.Gui.FlowLang
{
    /**
     * The state of a flow.
     **/
    public class FlowState
    {
        /// <summary>
        /// Items in push order; the last element is the top, and a dialog sits above the view it
        /// opened over.
        /// </summary>
        private List<FlowItem> stack;
        private object context;
        private IWidgetManager gui;
        private JsonValue globalState = null;

        public FlowState(IWidgetManager gui, object context)
        {
            this.gui = gui;
            this.context = context;
            this.stack = new List<FlowItem>();
        }

        /// <summary>
        /// "back" and "return" are matched case-insensitively and never reach the current item's
        /// actions. Throws on an empty stack and on an unknown action type.
        /// </summary>
        public void Action(string name)
        {
            if (Current == null)
                throw new InvalidOperationException("Cannot perform action '" + name + "' on FlowState: stack is empty");
            if (name.ToLowerInvariant() == "back" || name.ToLowerInvariant() == "return")
            {
                Pop();
                return;
            }
            var flowAction = Current.GetAction(name);
            switch (flowAction.Type)
            {
                case FlowActionType.View:
                case FlowActionType.Dialog:
                    FlowItem item = flowAction.CreateView(this, context);
                    Push(item);
                    break;
                case FlowActionType.Func:
                    // The function runs only if the current widget allows leaving. Afterwards
                    // Clear empties the stack and the global dictionary, so the flow must be
                    // started again with a new push.
                    if (InvokeOnViewChange(Current))
                    {
                        flowAction.Func(this, context);
                        Clear();
                    }
                    break;
                default:
                    throw new NotImplementedException("Unknown FlowAction action type '" + flowAction.Type.GetName() + "'");
            }
        }

        public void Clear()
        {
            for (int i = 0; i < stack.Count; i++)
                gui.RemoveChild(stack[i].Widget);
            stack.Clear();
            Global.Clear();
        }

        /// <summary>
        /// Runs after the new item is added, so index Count - 2 is the item that was on top before
        /// the push.
        /// </summary>
        private void RemovePrevious()
        {
            if (Count > 1)
                gui.RemoveChild(this[stack.Count - 2].Widget);
        }

        /**
         * Push a new flow item onto the stack.
         **/
        public void Push(FlowItem item)
        {
            // An open dialog is closed before anything else is pushed; if its widget refuses, the
            // push is dropped silently.
            if (Current != null && Current.IsDialog)
            {
                if (InvokeOnViewChange(Current))
                    Pop();
                else
                    return;
            }
            // Asks whatever is on top now, so after a dialog closes the view beneath it can also
            // refuse, and one push can send two view-change events. On an empty stack the check
            // passes.
            if (InvokeOnViewChange(Current))
            {
                stack.Add(item);
                gui.AddChild(item.Widget);
                if (!item.IsDialog)
                    RemovePrevious();
                if (Current != null)
                    InvokeOnViewEnter(Current);
                return;
            }
            return;
        }

        /**
         * Pop an item off the stack.
         **/
        public FlowItem Pop()
        {
            // Returns the top item even when its widget refuses. In that case the stack is
            // unchanged and the item gets another view-enter event. On an empty stack it returns
            // null.
            var item = Current;
            if (item != null && InvokeOnViewChange(item))
            {
                var wasDialog = Current.IsDialog;
                gui.RemoveChild(Current.Widget);
                stack.RemoveAt(stack.Count - 1);
                // A view under a removed view was detached when the removed one was pushed, so it
                // is reattached; a view under a dialog was never detached.
                if (!wasDialog && Count > 0)
                    gui.AddChild(Current.Widget);
            }
            if (Current != null)
                InvokeOnViewEnter(Current);
            return item;
        }

        /// <summary>
        /// A null item or one without a widget always allows the move.
        /// </summary>
        private bool InvokeOnViewChange(FlowItem item)
        {
            if (item != null && item.Widget != null)
            {
                var evt = new FlowEvent();
                item.Widget.StateViewChange(evt);
                return !evt.PreventDefault;
            }
            return true;
        }

        private void InvokeOnViewEnter(FlowItem item)
        {
            if (item != null && item.Widget != null)
            {
                var evt = new FlowEvent();
                item.Widget.StateViewEnter(evt);
            }
        }

        public T Attribute<T>(string name)
        {
            return Attr<T>(name);
        }

        public T Attr<T>(string name)
        {
            if (Current == null) return default(T);
            return Current.Attr<T>(name);
        }

        public FlowItem Current
        {
            get
            {
                if (stack.Count <= 0) return null;
                return stack[stack.Count - 1];
            }
        }

        public FlowItem Previous
        {
            get
            {
                if (stack.Count <= 1) return null;
                return stack[stack.Count - 2];
            }
        }

        public int Count
        {
            get
            {
                return stack.Count;
            }
        }
        
        /// <summary>
        /// Negative indexes count from the top: with three items, -1 is stack[2] (Current) and -3
        /// is stack[0], while 3 and -4 throw.
        /// </summary>
        public FlowItem this[int index]
        {
            get
            {
                if (index >= stack.Count || index < -stack.Count)
                    throw new ArgumentOutOfRangeException("FlowState index out of range");
                if (index >= 0)
                    return stack[index];
                return stack[stack.Count + index];
            }
        }
        
        public JsonValue this[string attributeName]
        {
            get
            {
                if (Current == null) return JsonValue.Null;
                return Current[attributeName];
            }
        }

        public JsonValue Global
        {
            get
            {
                if (globalState != null) return globalState;
                globalState = JsonValue.Dict;
                return globalState;
            }
        }

        /// <summary>
        /// Set by the first successful scan in Create and then used for every later flow.
        /// </summary>
        public static Assembly Assembly { get; set; } = null;

        public static FlowState Create(IWidgetManager gui, object context, string flowName)
        {
            // Without a cached assembly, takes the first type whose full name starts with
            // "FlowLang.Generated" and whose simple name is flowName. With one cached, only that
            // assembly is searched, by the exact name "FlowLang.Generated." + flowName.
            Type type = null;
            if (Assembly == null)
            {
                foreach (var assembly in Platform.GetAssemblies())
                {
                    type = assembly
                        .DefinedTypes()
                        .Where(t => t.FullName.StartsWith("FlowLang.Generated") && t.Name == flowName)
                        .FirstOrDefault();
                    if (type != null)
                    {
                        Assembly = assembly;
                        break;
                    }
                }
            }
            else
            {
                type = Assembly.GetType("FlowLang.Generated." + flowName);
            }
            
            if (type == null) throw new TypeReflectionException("Couldn't create FlowState for flow '" + flowName + "': type " + flowName + " not found");

            var state = new FlowState(gui, context);
            try
            {
                // GetMethod without binding flags finds public methods only, and the null target
                // requires Initialize to be static. If none exists the call throws on null.
                // Reflection wraps exceptions thrown inside Initialize, and every failure is
                // rethrown as TypeReflectionException with the original as the inner exception.
                type.GetMethod("Initialize").Invoke(null, new object[] {
                    state,
                    context
                });
            }
            catch (Exception e)
            {
                throw new TypeReflectionException("Couldn't create FlowState for flow '" + flowName + "': " + e.Message, e);
            }
            return state;
        }
    }
}
