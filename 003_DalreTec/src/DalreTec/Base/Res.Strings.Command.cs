/*
 * Exposes command labels as static read-only properties of Res.Command, and each one passes its
 * "Command."-prefixed key to Get on every read. Nothing is cached, so a label read after
 * SetLanguage comes back in the new language. A key with no resource text shows up as the key
 * itself, for example "Command.Save".
 */
namespace DalreTec.Base;

public static partial class Res
{
    /// <summary>
    /// General commands.
    /// </summary>
    public static class Command
    {
        /// <summary>
        /// The key literal decides the lookup, not the property name. Renaming a property keeps its
        /// text, but editing the string needs a matching resource entry.
        /// </summary>
        public static string Aborted => Get("Command.Aborted");

        public static string Accept => Get("Command.Accept");

        public static string Add => Get("Command.Add");

        /// <summary>
        /// Add2 reads its own key, separate from "Command.Add", so the two can carry different text
        /// in each language.
        /// </summary>
        public static string Add2 => Get("Command.Add2");

        public static string AddEntry => Get("Command.AddEntry");

        public static string AddFile => Get("Command.AddFile");

        public static string AddHyperlink => Get("Command.AddHyperlink");

        public static string AddItem => Get("Command.AddItem");

        public static string AddItem2 => Get("Command.AddItem2");

        public static string Addresses => Get("Command.Addresses");

        public static string Apply => Get("Command.Apply");

        public static string AssignExistingContact => Get("Command.AssignExistingContact");

        public static string Book => Get("Command.Book");

        public static string BookCommitment => Get("Command.BookCommitment");

        public static string BookStock => Get("Command.BookStock");

        /// <summary>
        /// Command.Cancel is a different key from Term.Cancel, so changing one translation leaves
        /// the other as it was.
        /// </summary>
        public static string Cancel => Get("Command.Cancel");

        public static string ChangeLayout => Get("Command.ChangeLayout");

        public static string ChangeNumber => Get("Command.ChangeNumber");

        public static string ChangeSupplier => Get("Command.ChangeSupplier");

        public static string CheckForUpdatesNow => Get("Command.CheckForUpdatesNow");

        public static string Close => Get("Command.Close");

        public static string CloseItem => Get("Command.CloseItem");

        public static string CollapseAll => Get("Command.CollapseAll");

        public static string Comment => Get("Command.Comment");

        public static string Completed => Get("Command.Completed");

        public static string ConfirmBooking => Get("Command.ConfirmBooking");

        public static string ConfirmShipping => Get("Command.ConfirmShipping");

        public static string Create => Get("Command.Create");

        public static string CreateDeliveryNote => Get("Command.CreateDeliveryNote");

        public static string CreateRevisionFrom => Get("Command.CreateRevisionFrom");

        public static string Deactivate => Get("Command.Deactivate");

        public static string Delete => Get("Command.Delete");

        public static string DeleteTemplate => Get("Command.DeleteTemplate");

        public static string Disciplines => Get("Command.Disciplines");

        public static string Download => Get("Command.Download");

        public static string Duplicate => Get("Command.Duplicate");

        public static string Edit => Get("Command.Edit");

        /// <summary>
        /// Edit, Edit2 and Edit3 are three independent keys. Callers pick one through the property
        /// they read, and none of them falls back to another when its entry is missing.
        /// </summary>
        public static string Edit2 => Get("Command.Edit2");

        public static string Edit3 => Get("Command.Edit3");

        public static string EditItem => Get("Command.EditItem");

        public static string Execute => Get("Command.Execute");

        public static string Export => Get("Command.Export");

        public static string Forward => Get("Command.Forward");

        public static string Import => Get("Command.Import");

        public static string ImportItems => Get("Command.ImportItems");

        public static string Inspect => Get("Command.Inspect");

        public static string Inspections => Get("Command.Inspections");

        public static string Internal => Get("Command.Internal");

        public static string Load => Get("Command.Load");

        public static string Load2 => Get("Command.Load2");

        public static string LogBook => Get("Command.LogBook");

        public static string New => Get("Command.New");

        /// <summary>
        /// Command.No is separate from Term.No. A missing "Command.No" entry shows the raw key, not
        /// the Term text.
        /// </summary>
        public static string No => Get("Command.No");

        /// <summary>
        /// Command.OK also differs from Term.OK and Term.Ok, which are two keys of their own.
        /// </summary>
        public static string OK => Get("Command.OK");

        public static string Paste => Get("Command.Paste");

        public static string RecordReceipt => Get("Command.RecordReceipt");

        public static string Refresh => Get("Command.Refresh");

        public static string Rejected => Get("Command.Rejected");

        public static string RemoveFromQuarantine => Get("Command.RemoveFromQuarantine");

        public static string Rename => Get("Command.Rename");

        public static string Replace => Get("Command.Replace");

        public static string Reports => Get("Command.Reports");

        public static string ReverseBooking => Get("Command.ReverseBooking");

        public static string Save => Get("Command.Save");

        public static string SaveAs => Get("Command.SaveAs");

        public static string SaveAsTemplate => Get("Command.SaveAsTemplate");

        public static string Select => Get("Command.Select");

        /// <summary>
        /// Select2 and Select3 follow the same pattern as Select, and each resolves only its own
        /// key.
        /// </summary>
        public static string Select2 => Get("Command.Select2");

        public static string Select3 => Get("Command.Select3");

        public static string Settings => Get("Command.Settings");

        /// <summary>
        /// Settings2 is distinct from Settings here and from Term.Settings, so there are three
        /// separate entries.
        /// </summary>
        public static string Settings2 => Get("Command.Settings2");

        public static string SupplierRating => Get("Command.SupplierRating");

        public static string Use => Get("Command.Use");

        public static string VideoCompressor => Get("Command.VideoCompressor");

        /// <summary>
        /// Like every property in this class, Yes is evaluated at each access. Storing its value in
        /// a field would fix the text to the language active at that moment.
        /// </summary>
        public static string Yes => Get("Command.Yes");
    }
}
