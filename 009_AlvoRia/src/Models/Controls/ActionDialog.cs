using System;

namespace AlvoRia.Models.Controls.ActionDialog
{
    /// <summary>
    /// One entry of an action dialog: its text, an optional icon name and what a tap does.
    /// </summary>
    public class ActionDialogOption
    {
        public string Title { get; set; }
        public string Icon { get; set; }
        public Action Action { get; set; }
    }

    public class ActionDialogResult
    {
        /// <summary>
        /// False when the negative button closed the dialog.
        /// </summary>
        public bool Ok { get; set; }
        public ActionDialogOption Value { get; set; }
    }
}

namespace AlvoRia.Models.Controls.PickerDialog
{
    public class PickerDialogResult
    {
        public bool Ok { get; set; }
        public int Index { get; set; }
    }
}
