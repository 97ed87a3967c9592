namespace Brivizo.Gui.FlowLang
{
    /// <summary>
    /// What a FlowAction does. Change and View are two names for the same value: a plain change of
    /// view.
    /// </summary>
    public enum FlowActionType
    {
        Change,
        View = Change,
        Dialog,
        Func,
    }

    /// <summary>
    /// Passed to a view when the flow changes or enters it.
    /// </summary>
    public class FlowEvent
    {
        /// <summary>Set in OnViewChange to keep the flow on this view.</summary>
        public bool PreventDefault { get; set; }
    }
}
