/*
 * FlowAction describes what a named action in a flow does: switch to a view type, open that view
 * as a dialog, or run a callback. CreateView builds the view from its type, marks dialogs, hands
 * the widget the flow state and then lets the optional attribute callback adjust the new item.
 * FlowItem pairs a name and widget with its action table and a loose attribute bag. Attributes are
 * read typed through Attr, which converts and falls back to the default, or as JsonValue through
 * the indexer.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace Brivizo.Gui.FlowLang
{
    public class FlowAction
    {
        public readonly Type View;
        public readonly Action<FlowState, object> Func;
        public readonly FlowItem Dialog;
        public readonly FlowActionType Type;
        public readonly Action<FlowItem, FlowState, object> AttrFunc;
        /// <summary>
        /// isDialog chooses between Dialog and Change; Func stays null, and attrFunc may be null.
        /// </summary>
        public FlowAction(Type view, bool isDialog, Action<FlowItem, FlowState, object> attrFunc = null)
        {
            if (view == null) { throw new ArgumentNullException(nameof(view)); }
            View = view;
            Type = isDialog ? FlowActionType.Dialog : FlowActionType.Change;
            AttrFunc = attrFunc;
        }
        /// <summary>
        /// View stays null here, so CreateView refuses actions built this way.
        /// </summary>
        public FlowAction(Action<FlowState, object> func)
        {
            if (func == null) { throw new ArgumentNullException(nameof(func)); }
            Func = func;
            Type = FlowActionType.Func;
        }
        public FlowItem CreateView(FlowState state, object context)
        {
            // Only Change and Dialog actions carry a view type; Func actions throw.
            if (Type != FlowActionType.Change && Type != FlowActionType.Dialog) { throw new InvalidOperationException("Can't create FlowItem view for FlowAction of type '" + this.Type.GetName<FlowActionType>() + "'"); }
            FlowItem item;
            try
            {
                // Needs a parameterless constructor; a missing one or a throwing constructor is
                // rethrown as TypeReflectionException with the cause as inner exception. A type
                // that is not a FlowItem yields null rather than throwing, which the next check
                // turns into an error.
                item = Activator.CreateInstance(View) as FlowItem;
            }
            catch (Exception e)
            {
                throw new TypeReflectionException("Can't create FlowItem view for FlowAction: " + e.Message, e);
            }
            if (item == null) { throw new TypeReflectionException("Can't create FlowItem view for FlowAction: Type " + View.FullName + " was not a FlowItem"); }
            if (Type == FlowActionType.Dialog)
            {
                item.IsDialog = true;
            }
            // AttrFunc runs last, so it already sees IsDialog and the widget's flow state.
            item.Widget.State = state;
            if (AttrFunc != null)
            {
                AttrFunc(item, state, context);
            }
            return item;
        }
    }
    public class FlowItem
    {
        public readonly struct CastTypes : IEquatable<CastTypes>
        {
            public readonly Type Lhs, Rhs;
            public CastTypes(Type lhs, Type rhs)
            {
                this.Lhs = lhs;
                this.Rhs = rhs;
            }
            public override bool Equals(object obj)
            {
                if (obj == null) { return false; }
                var b = obj as CastTypes?;
                if (b == null) { return false; }
                return b.Value.Lhs == this.Lhs && b.Value.Rhs == this.Rhs;
            }
            public bool Equals(CastTypes b)
            {
                return b.Lhs == this.Lhs && b.Rhs == this.Rhs;
            }
            public override int GetHashCode()
            {
                // XOR makes (A, B) and (B, A) hash alike, and any pair of equal types hashes to
                // zero; Equals still tells the order apart.
                return Lhs.GetHashCode() ^ Rhs.GetHashCode();
            }
            public static bool operator ==(CastTypes lhs, CastTypes rhs)
            {
                return lhs.Equals(rhs);
            }
            public static bool operator !=(CastTypes lhs, CastTypes rhs)
            {
                return !lhs.Equals(rhs);
            }
        }
        public bool IsDialog
        {
            get;
            set;
        }
        public readonly string Name;
        public readonly Dictionary<string, FlowAction> Actions;
        public readonly IWidget Widget;
        public FlowItem(string name, IWidget widget)
        {
            Name = name;
            Widget = widget;
            Actions = new Dictionary<string, FlowAction>();
            Attributes = new Dictionary<string, object>();
        }
        public FlowItem(string name, IWidget widget, Dictionary<string, FlowAction> actions)
        {
            Name = name;
            Widget = widget;
            // A given dictionary is stored by reference, so later changes through either side are
            // shared.
            Actions = actions ?? new Dictionary<string, FlowAction>();
            Attributes = new Dictionary<string, object>();
        }
        public FlowAction GetAction(string action)
        {
            FlowAction item;
            // Unlike attribute lookups, a missing action is an error rather than a default.
            if (!Actions.TryGetValue(action, out item)) { throw new KeyNotFoundException("Action '" + action + "' not found in FlowItem '" + Name + "'"); }
            return item;
        }
        public readonly Dictionary<string, object> Attributes;
        public T Attribute<T>(string name)
        {
            return Attr<T>(name);
        }
        public T Attr<T>(string name)
        {
            object value;
            // Missing and null values both give default(T): 0 for an int, null for a reference
            // type.
            if (!Attributes.TryGetValue(name, out value)) { return default(T); }
            if (value == null) { return default(T); }
            // A value already of type T, or of a type deriving from it, is returned without
            // conversion.
            if (value is T) { return (T)value; }
            // Every value is converted on its own: a failure for one value says nothing about
            // another value of the same type.
            T result;
            try
            {
                // A string "5" read as int reaches here; if the conversion throws, the caller gets
                // 0.
                result = TypeHelper.Convert<T>(value);
            }
            catch
            {
                result = default(T);
            }
            return result;
        }
        public JsonValue this[string attributeName]
        {
            get
            {
                object value;
                // A missing key and a value TryConvertValue rejects both give JsonValue.Null, so
                // callers cannot tell them apart.
                if (!Attributes.TryGetValue(attributeName, out value)) { return JsonValue.Null; }
                object res;
                if (JsonValue.TryConvertValue(value, out res))
                {
                    return new JsonValue(res, copy: false);
                }
                return JsonValue.Null;
            }
        }
    }
}
