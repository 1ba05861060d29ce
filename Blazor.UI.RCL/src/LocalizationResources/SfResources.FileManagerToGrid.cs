/*
 * Exposes user-interface text for the file manager, Gantt and grid controls as read-only static
 * string properties, each of which looks up one named entry through SfResources.ResourceManager
 * for SfResources.resourceCulture. No property stores its result: every read calls GetString
 * again, so a change to resourceCulture applies to the next read of any property. The properties
 * share only those two static members, never call one another and need no order of calls. In every
 * property the key passed to GetString is spelled exactly like the property name, and the entries
 * run in case-insensitive alphabetical order of key through the three prefixes FileManager_,
 * Gantt_ and Grid_.
 */
namespace Blazor.UI.RCL.LocalizationResources {
    internal partial class SfResources {
        
        /// <summary>
        /// Returns the entry stored under the key "FileManager_SearchKey", resolved for
        /// SfResources.resourceCulture. When that field is null, ResourceManager resolves against
        /// the current thread's UI culture instead, so the same read can yield different text on
        /// threads running under different UI cultures.
        /// </summary>
        internal static string FileManager_SearchKey {
            get {
                // GetString returns null rather than throwing when no resource set along the
                // culture fallback chain holds this key, so a caller that concatenates, measures
                // or compares the text has to allow for null.
                return SfResources.ResourceManager.GetString("FileManager_SearchKey", SfResources.resourceCulture);
            }
        }
        
        /// <summary>
        /// Kept apart from FileManager_TooltipSelectAll further down: the two read different keys,
        /// so editing the translation of one leaves the other unchanged.
        /// </summary>
        internal static string FileManager_SelectAll {
            get {
                return SfResources.ResourceManager.GetString("FileManager_SelectAll", SfResources.resourceCulture);
            }
        }
        
        /// <summary>
        /// The key literal is checked only at run time. If the entry in the resource file is
        /// renamed but this string is not, the build still succeeds, and the property quietly
        /// yields null for every culture.
        /// </summary>
        internal static string FileManager_ServerError {
            get {
                return SfResources.ResourceManager.GetString("FileManager_ServerError", SfResources.resourceCulture);
            }
        }
        
        /// <summary>
        /// Culture fallback applies here as in every property. With resourceCulture set to fr-CA
        /// and no fr-CA entry for this key, ResourceManager tries fr, then the neutral resources,
        /// and returns the first value it finds.
        /// </summary>
        internal static string FileManager_Size {
            get {
                return SfResources.ResourceManager.GetString("FileManager_Size", SfResources.resourceCulture);
            }
        }
        
        /// <summary>
        /// Distinct from FileManager_TooltipSortBy and from the Gantt and Grid sort keys. Each
        /// control's wording comes from its own key, so one translation never covers another.
        /// </summary>
        internal static string FileManager_SortBy {
            get {
                return SfResources.ResourceManager.GetString("FileManager_SortBy", SfResources.resourceCulture);
            }
        }
        
        /// <summary>
        /// If the assembly carries no resources usable even as a neutral fallback, GetString throws
        /// MissingManifestResourceException on this read instead of returning null. A broken
        /// resource embed therefore surfaces on the first read of any property.
        /// </summary>
        internal static string FileManager_SubFolderError {
            get {
                return SfResources.ResourceManager.GetString("FileManager_SubFolderError", SfResources.resourceCulture);
            }
        }
        
        /// <summary>
        /// First of fourteen keys that share the prefix FileManager_Tooltip, running from
        /// TooltipCopy to TooltipView. Each has its own entry, so if one tooltip lacks a
        /// translation, only that tooltip falls back to a parent culture.
        /// </summary>
        internal static string FileManager_TooltipCopy {
            get {
                return SfResources.ResourceManager.GetString("FileManager_TooltipCopy", SfResources.resourceCulture);
            }
        }
        
        /// <summary>
        /// Nothing is cached in this property. ResourceManager keeps the resource sets it has
        /// loaded, so after the first read for a culture, later reads are in-memory lookups rather
        /// than fresh loads.
        /// </summary>
        internal static string FileManager_TooltipCut {
            get {
                return SfResources.ResourceManager.GetString("FileManager_TooltipCut", SfResources.resourceCulture);
            }
        }
        
        /// <summary>
        /// Separate from Gantt_Delete and Grid_Delete. The three keys resolve independently, so
        /// using the same wording in every control takes an entry under each key in every culture.
        /// </summary>
        internal static string FileManager_TooltipDelete {
            get {
                return SfResources.ResourceManager.GetString("FileManager_TooltipDelete", SfResources.resourceCulture);
            }
        }
        
        /// <summary>
        /// Close in wording to FileManager_ViewDetails, but the keys differ, so changing the text
        /// of one does not touch the other.
        /// </summary>
        internal static string FileManager_TooltipDetails {
            get {
                return SfResources.ResourceManager.GetString("FileManager_TooltipDetails", SfResources.resourceCulture);
            }
        }
        
        /// <summary>
        /// There is no setter, so callers can only read. Changing the text means editing the
        /// resource entry for this key, not assigning the property.
        /// </summary>
        internal static string FileManager_TooltipDownload {
            get {
                return SfResources.ResourceManager.GetString("FileManager_TooltipDownload", SfResources.resourceCulture);
            }
        }
        
        /// <summary>
        /// Shares the NewFolder fragment with FileManager_ValidationNewFolderExists but is looked
        /// up under its own full key. GetString matches whole keys, never prefixes or fragments.
        /// </summary>
        internal static string FileManager_TooltipNewFolder {
            get {
                return SfResources.ResourceManager.GetString("FileManager_TooltipNewFolder", SfResources.resourceCulture);
            }
        }
        
        /// <summary>
        /// The string reflects the culture in effect at the moment of the read. Text captured
        /// before resourceCulture changes keeps the old language until this property is read again.
        /// </summary>
        internal static string FileManager_TooltipPaste {
            get {
                return SfResources.ResourceManager.GetString("FileManager_TooltipPaste", SfResources.resourceCulture);
            }
        }
        
        /// <summary>
        /// Read with the same two static members as every other property here. Pointing
        /// SfResources.resourceCulture at another culture changes what this returns on its next
        /// access, with no refresh step needed.
        /// </summary>
        internal static string FileManager_TooltipRefresh {
            get {
                return SfResources.ResourceManager.GetString("FileManager_TooltipRefresh", SfResources.resourceCulture);
            }
        }
        
        /// <summary>
        /// A lookup of the exact key "FileManager_TooltipRename". It is unrelated to
        /// FileManager_ValidationRenameExists except by subject, and neither entry needs the other
        /// to be present.
        /// </summary>
        internal static string FileManager_TooltipRename {
            get {
                return SfResources.ResourceManager.GetString("FileManager_TooltipRename", SfResources.resourceCulture);
            }
        }
        
        /// <summary>
        /// Counterpart of FileManager_SelectAll by subject only. Fallback runs across cultures,
        /// never across keys, so a missing entry here is not filled from FileManager_SelectAll.
        /// </summary>
        internal static string FileManager_TooltipSelectAll {
            get {
                return SfResources.ResourceManager.GetString("FileManager_TooltipSelectAll", SfResources.resourceCulture);
            }
        }
        
        /// <summary>
        /// Differs from FileManager_TooltipSelectAll by key only, and both are fetched the same
        /// way. Alphabetical order by key places SelectAll before Selection because "selecta"
        /// precedes "selecti".
        /// </summary>
        internal static string FileManager_TooltipSelection {
            get {
                return SfResources.ResourceManager.GetString("FileManager_TooltipSelection", SfResources.resourceCulture);
            }
        }
        
        /// <summary>
        /// FileManager_SortBy above reads a separate key for the same subject, so the tooltip form
        /// and the plain form can hold different wording in any culture.
        /// </summary>
        internal static string FileManager_TooltipSortBy {
            get {
                return SfResources.ResourceManager.GetString("FileManager_TooltipSortBy", SfResources.resourceCulture);
            }
        }
        
        /// <summary>
        /// FileManager_Upload further down is a separate key, and each resolves on its own culture
        /// fallback chain.
        /// </summary>
        internal static string FileManager_TooltipUpload {
            get {
                return SfResources.ResourceManager.GetString("FileManager_TooltipUpload", SfResources.resourceCulture);
            }
        }
        
        /// <summary>
        /// Last of the fourteen tooltip keys. FileManager_Type follows because the case-insensitive
        /// order compares "to" with "ty" and o precedes y.
        /// </summary>
        internal static string FileManager_TooltipView {
            get {
                return SfResources.ResourceManager.GetString("FileManager_TooltipView", SfResources.resourceCulture);
            }
        }
        
        /// <summary>
        /// Resolved separately from Gantt_Type. The prefixes make the keys distinct, so each
        /// control's text is translated separately even when the words match.
        /// </summary>
        internal static string FileManager_Type {
            get {
                return SfResources.ResourceManager.GetString("FileManager_Type", SfResources.resourceCulture);
            }
        }
        
        /// <summary>
        /// Plain form of the upload text, fetched under "FileManager_Upload" and independent of
        /// FileManager_TooltipUpload.
        /// </summary>
        internal static string FileManager_Upload {
            get {
                return SfResources.ResourceManager.GetString("FileManager_Upload", SfResources.resourceCulture);
            }
        }
        
        /// <summary>
        /// First of four validation keys: ValidationEmpty, ValidationInvalid,
        /// ValidationNewFolderExists and ValidationRenameExists. This property does no formatting
        /// on the text it returns.
        /// </summary>
        internal static string FileManager_ValidationEmpty {
            get {
                return SfResources.ResourceManager.GetString("FileManager_ValidationEmpty", SfResources.resourceCulture);
            }
        }
        
        /// <summary>
        /// Returned exactly as stored, with no trimming or other processing, so whatever the
        /// resource entry holds for the resolved culture reaches the caller as is.
        /// </summary>
        internal static string FileManager_ValidationInvalid {
            get {
                return SfResources.ResourceManager.GetString("FileManager_ValidationInvalid", SfResources.resourceCulture);
            }
        }
        
        /// <summary>
        /// Looked up under its full key, so adding or removing the FileManager_TooltipNewFolder
        /// entry has no effect on what this returns.
        /// </summary>
        internal static string FileManager_ValidationNewFolderExists {
            get {
                return SfResources.ResourceManager.GetString("FileManager_ValidationNewFolderExists", SfResources.resourceCulture);
            }
        }
        
        /// <summary>
        /// Last of the four validation keys. Sorting puts it after ValidationNewFolderExists
        /// because n precedes r.
        /// </summary>
        internal static string FileManager_ValidationRenameExists {
            get {
                return SfResources.ResourceManager.GetString("FileManager_ValidationRenameExists", SfResources.resourceCulture);
            }
        }
        
        /// <summary>
        /// Base of three keys, View, ViewDetails and ViewLargeIcons, whose names extend one
        /// another. Each is a full key of its own, and the alphabetical order keeps them adjacent.
        /// </summary>
        internal static string FileManager_View {
            get {
                return SfResources.ResourceManager.GetString("FileManager_View", SfResources.resourceCulture);
            }
        }
        
        internal static string FileManager_ViewDetails {
            get {
                return SfResources.ResourceManager.GetString("FileManager_ViewDetails", SfResources.resourceCulture);
            }
        }
        
        /// <summary>
        /// Last FileManager_ key. Gantt_Above follows, opening the Gantt_ block in the same
        /// case-insensitive order.
        /// </summary>
        internal static string FileManager_ViewLargeIcons {
            get {
                return SfResources.ResourceManager.GetString("FileManager_ViewLargeIcons", SfResources.resourceCulture);
            }
        }
        
        /// <summary>
        /// Read the same way as Gantt_Below. The two keys are independent, so a culture may
        /// translate one and fall back to the neutral text for the other.
        /// </summary>
        internal static string Gantt_Above {
            get {
                return SfResources.ResourceManager.GetString("Gantt_Above", SfResources.resourceCulture);
            }
        }
        
        /// <summary>
        /// Distinct from Grid_Add and from Gantt_AddDialogTitle. A value is found only under this
        /// exact key, and Gantt_AddDialogTitle is never consulted when this one is missing.
        /// </summary>
        internal static string Gantt_Add {
            get {
                return SfResources.ResourceManager.GetString("Gantt_Add", SfResources.resourceCulture);
            }
        }
        
        internal static string Gantt_AddDialogTitle {
            get {
                return SfResources.ResourceManager.GetString("Gantt_AddDialogTitle", SfResources.resourceCulture);
            }
        }
        
        internal static string Gantt_AutoDuration {
            get {
                return SfResources.ResourceManager.GetString("Gantt_AutoDuration", SfResources.resourceCulture);
            }
        }
        
        /// <summary>
        /// Gantt_AutoFit, Gantt_AutoFitAll and the matching Grid_AutoFit and Grid_AutoFitAll are
        /// four separate keys. Translating the Grid pair leaves these two at their own entries.
        /// </summary>
        internal static string Gantt_AutoFit {
            get {
                return SfResources.ResourceManager.GetString("Gantt_AutoFit", SfResources.resourceCulture);
            }
        }
        
        internal static string Gantt_AutoFitAll {
            get {
                return SfResources.ResourceManager.GetString("Gantt_AutoFitAll", SfResources.resourceCulture);
            }
        }
        
        /// <summary>
        /// Gantt_BaselineEndDate, Gantt_EndDate and Gantt_SubTaskEndDate are three keys with a
        /// shared stem. Each resolves alone, so a gap in one is not filled from another.
        /// </summary>
        internal static string Gantt_BaselineEndDate {
            get {
                return SfResources.ResourceManager.GetString("Gantt_BaselineEndDate", SfResources.resourceCulture);
            }
        }
        
        internal static string Gantt_BaselineStartDate {
            get {
                return SfResources.ResourceManager.GetString("Gantt_BaselineStartDate", SfResources.resourceCulture);
            }
        }
        
        internal static string Gantt_Below {
            get {
                return SfResources.ResourceManager.GetString("Gantt_Below", SfResources.resourceCulture);
            }
        }
        
        /// <summary>
        /// One of several cancel texts. Gantt_Cancel, Grid_Cancel, Grid_CancelButton and
        /// Grid_CancelEdit each read their own entry.
        /// </summary>
        internal static string Gantt_Cancel {
            get {
                return SfResources.ResourceManager.GetString("Gantt_Cancel", SfResources.resourceCulture);
            }
        }
        
        internal static string Gantt_Child {
            get {
                return SfResources.ResourceManager.GetString("Gantt_Child", SfResources.resourceCulture);
            }
        }
        
        internal static string Gantt_CollapseAll {
            get {
                return SfResources.ResourceManager.GetString("Gantt_CollapseAll", SfResources.resourceCulture);
            }
        }
        
        /// <summary>
        /// Independent of Grid_ConfirmDelete and of Gantt_ConfirmPredecessorDelete. Sorting places
        /// Gantt_ConfirmDelete first because d precedes p.
        /// </summary>
        internal static string Gantt_ConfirmDelete {
            get {
                return SfResources.ResourceManager.GetString("Gantt_ConfirmDelete", SfResources.resourceCulture);
            }
        }
        
        internal static string Gantt_ConfirmPredecessorDelete {
            get {
                return SfResources.ResourceManager.GetString("Gantt_ConfirmPredecessorDelete", SfResources.resourceCulture);
            }
        }
        
        internal static string Gantt_Convert {
            get {
                return SfResources.ResourceManager.GetString("Gantt_Convert", SfResources.resourceCulture);
            }
        }
        
        internal static string Gantt_CriticalPath {
            get {
                return SfResources.ResourceManager.GetString("Gantt_CriticalPath", SfResources.resourceCulture);
            }
        }
        
        /// <summary>
        /// Spelled CsvExport here and Csvexport in the Grid block. The key strings differ in case,
        /// so each reads its own entry, and callers must use the exact property name because C#
        /// identifiers are case-sensitive too.
        /// </summary>
        internal static string Gantt_CsvExport {
            get {
                return SfResources.ResourceManager.GetString("Gantt_CsvExport", SfResources.resourceCulture);
            }
        }
        
        internal static string Gantt_CustomColumn {
            get {
                return SfResources.ResourceManager.GetString("Gantt_CustomColumn", SfResources.resourceCulture);
            }
        }
        
        /// <summary>
        /// Gantt_CustomTab and Gantt_GeneralTab are separate keys with separate entries.
        /// </summary>
        internal static string Gantt_CustomTab {
            get {
                return SfResources.ResourceManager.GetString("Gantt_CustomTab", SfResources.resourceCulture);
            }
        }
        
        /// <summary>
        /// The key "Gantt_D" is matched whole. It does not pick up the entries for Gantt_Day or
        /// Gantt_Days, which follow as separate keys.
        /// </summary>
        internal static string Gantt_D {
            get {
                return SfResources.ResourceManager.GetString("Gantt_D", SfResources.resourceCulture);
            }
        }
        
        /// <summary>
        /// Singular and plural, Gantt_Day and Gantt_Days, are two keys. Nothing here chooses
        /// between them by count, so picking the form for a given number is left to the caller. The
        /// same holds for Hour and Hours and for Minute and Minutes.
        /// </summary>
        internal static string Gantt_Day {
            get {
                return SfResources.ResourceManager.GetString("Gantt_Day", SfResources.resourceCulture);
            }
        }
        
        internal static string Gantt_Days {
            get {
                return SfResources.ResourceManager.GetString("Gantt_Days", SfResources.resourceCulture);
            }
        }
        
        internal static string Gantt_Delete {
            get {
                return SfResources.ResourceManager.GetString("Gantt_Delete", SfResources.resourceCulture);
            }
        }
        
        /// <summary>
        /// Gantt_DeleteDependency and Gantt_DeleteTask sit after Gantt_Delete because a shorter key
        /// that is a prefix of another sorts first.
        /// </summary>
        internal static string Gantt_DeleteDependency {
            get {
                return SfResources.ResourceManager.GetString("Gantt_DeleteDependency", SfResources.resourceCulture);
            }
        }
        
        internal static string Gantt_DeleteTask {
            get {
                return SfResources.ResourceManager.GetString("Gantt_DeleteTask", SfResources.resourceCulture);
            }
        }
        
        internal static string Gantt_Dependency {
            get {
                return SfResources.ResourceManager.GetString("Gantt_Dependency", SfResources.resourceCulture);
            }
        }
        
        internal static string Gantt_Duration {
            get {
                return SfResources.ResourceManager.GetString("Gantt_Duration", SfResources.resourceCulture);
            }
        }
        
        internal static string Gantt_Edit {
            get {
                return SfResources.ResourceManager.GetString("Gantt_Edit", SfResources.resourceCulture);
            }
        }
        
        internal static string Gantt_EditDialogTitle {
            get {
                return SfResources.ResourceManager.GetString("Gantt_EditDialogTitle", SfResources.resourceCulture);
            }
        }
        
        /// <summary>
        /// Separate from Grid_EmptyRecord. The Gantt and grid controls can show different wording
        /// for the same situation.
        /// </summary>
        internal static string Gantt_EmptyRecord {
            get {
                return SfResources.ResourceManager.GetString("Gantt_EmptyRecord", SfResources.resourceCulture);
            }
        }
        
        internal static string Gantt_EndDate {
            get {
                return SfResources.ResourceManager.GetString("Gantt_EndDate", SfResources.resourceCulture);
            }
        }
        
        /// <summary>
        /// Resolved under the Gantt_ prefix only. Grid_EnterValue holds its own entry and is not
        /// used as a fallback.
        /// </summary>
        internal static string Gantt_EnterValue {
            get {
                return SfResources.ResourceManager.GetString("Gantt_EnterValue", SfResources.resourceCulture);
            }
        }
        
        internal static string Gantt_EventMarkers {
            get {
                return SfResources.ResourceManager.GetString("Gantt_EventMarkers", SfResources.resourceCulture);
            }
        }
        
        /// <summary>
        /// Capital E in Export here, lower-case e in Grid_Excelexport. The lookup uses the literal
        /// exactly as written, so the two properties read two different entries.
        /// </summary>
        internal static string Gantt_ExcelExport {
            get {
                return SfResources.ResourceManager.GetString("Gantt_ExcelExport", SfResources.resourceCulture);
            }
        }
        
        internal static string Gantt_ExpandAll {
            get {
                return SfResources.ResourceManager.GetString("Gantt_ExpandAll", SfResources.resourceCulture);
            }
        }
        
        /// <summary>
        /// Sorted before Gantt_Finish because the order ignores case: "ff" against "fi" puts f
        /// before i. Placing a new property by the same comparison keeps the sequence intact.
        /// </summary>
        internal static string Gantt_FF {
            get {
                return SfResources.ResourceManager.GetString("Gantt_FF", SfResources.resourceCulture);
            }
        }
        
        internal static string Gantt_Finish {
            get {
                return SfResources.ResourceManager.GetString("Gantt_Finish", SfResources.resourceCulture);
            }
        }
        
        internal static string Gantt_From {
            get {
                return SfResources.ResourceManager.GetString("Gantt_From", SfResources.resourceCulture);
            }
        }
        
        /// <summary>
        /// Follows Gantt_From for the same reason: "fs" sorts after "fr" when case is ignored.
        /// </summary>
        internal static string Gantt_FS {
            get {
                return SfResources.ResourceManager.GetString("Gantt_FS", SfResources.resourceCulture);
            }
        }
        
        internal static string Gantt_GeneralTab {
            get {
                return SfResources.ResourceManager.GetString("Gantt_GeneralTab", SfResources.resourceCulture);
            }
        }
        
        /// <summary>
        /// The key "Gantt_H" is looked up whole and shares nothing with Gantt_Hour or Gantt_Hours
        /// beyond the opening letters of its name.
        /// </summary>
        internal static string Gantt_H {
            get {
                return SfResources.ResourceManager.GetString("Gantt_H", SfResources.resourceCulture);
            }
        }
        
        internal static string Gantt_Hour {
            get {
                return SfResources.ResourceManager.GetString("Gantt_Hour", SfResources.resourceCulture);
            }
        }
        
        internal static string Gantt_Hours {
            get {
                return SfResources.ResourceManager.GetString("Gantt_Hours", SfResources.resourceCulture);
            }
        }
        
        /// <summary>
        /// Spelled Id here but ID in Gantt_ResourceID. Key case is kept exactly as written in each
        /// literal.
        /// </summary>
        internal static string Gantt_Id {
            get {
                return SfResources.ResourceManager.GetString("Gantt_Id", SfResources.resourceCulture);
            }
        }
        
        /// <summary>
        /// Gantt_Indent and Gantt_Outdent are fetched independently. Neither value is derived from
        /// the other.
        /// </summary>
        internal static string Gantt_Indent {
            get {
                return SfResources.ResourceManager.GetString("Gantt_Indent", SfResources.resourceCulture);
            }
        }
        
        internal static string Gantt_Lag {
            get {
                return SfResources.ResourceManager.GetString("Gantt_Lag", SfResources.resourceCulture);
            }
        }
        
        /// <summary>
        /// Gantt_LeftTaskLabel and Gantt_RightTaskLabel are separate entries, both resolved with
        /// SfResources.resourceCulture.
        /// </summary>
        internal static string Gantt_LeftTaskLabel {
            get {
                return SfResources.ResourceManager.GetString("Gantt_LeftTaskLabel", SfResources.resourceCulture);
            }
        }
        
        /// <summary>
        /// Exact key "Gantt_M". Gantt_MergeTask, Gantt_Milestone, Gantt_Min, Gantt_Minute and
        /// Gantt_Minutes follow it, and none of them answers a lookup of this key.
        /// </summary>
        internal static string Gantt_M {
            get {
                return SfResources.ResourceManager.GetString("Gantt_M", SfResources.resourceCulture);
            }
        }
        
        internal static string Gantt_MergeTask {
            get {
                return SfResources.ResourceManager.GetString("Gantt_MergeTask", SfResources.resourceCulture);
            }
        }
        
        internal static string Gantt_Milestone {
            get {
                return SfResources.ResourceManager.GetString("Gantt_Milestone", SfResources.resourceCulture);
            }
        }
        
        /// <summary>
        /// Gantt_Min, Gantt_Minute and Gantt_Minutes share a prefix but are three entries. A
        /// missing Gantt_Min is not filled from Gantt_Minute.
        /// </summary>
        internal static string Gantt_Min {
            get {
                return SfResources.ResourceManager.GetString("Gantt_Min", SfResources.resourceCulture);
            }
        }
        
        internal static string Gantt_Minute {
            get {
                return SfResources.ResourceManager.GetString("Gantt_Minute", SfResources.resourceCulture);
            }
        }
        
        internal static string Gantt_Minutes {
            get {
                return SfResources.ResourceManager.GetString("Gantt_Minutes", SfResources.resourceCulture);
            }
        }
        
        internal static string Gantt_Name {
            get {
                return SfResources.ResourceManager.GetString("Gantt_Name", SfResources.resourceCulture);
            }
        }
        
        /// <summary>
        /// Gantt_NextTimeSpan and Gantt_PrevTimeSpan are paired by name only. Each reads its own
        /// entry.
        /// </summary>
        internal static string Gantt_NextTimeSpan {
            get {
                return SfResources.ResourceManager.GetString("Gantt_NextTimeSpan", SfResources.resourceCulture);
            }
        }
        
        internal static string Gantt_Notes {
            get {
                return SfResources.ResourceManager.GetString("Gantt_Notes", SfResources.resourceCulture);
            }
        }
        
        internal static string Gantt_Offset {
            get {
                return SfResources.ResourceManager.GetString("Gantt_Offset", SfResources.resourceCulture);
            }
        }
        
        /// <summary>
        /// Gantt_OkText, Gantt_Save and Gantt_SaveButton are three distinct keys. Changing one
        /// leaves the others as they are.
        /// </summary>
        internal static string Gantt_OkText {
            get {
                return SfResources.ResourceManager.GetString("Gantt_OkText", SfResources.resourceCulture);
            }
        }
        
        internal static string Gantt_Outdent {
            get {
                return SfResources.ResourceManager.GetString("Gantt_Outdent", SfResources.resourceCulture);
            }
        }
        
        internal static string Gantt_PrevTimeSpan {
            get {
                return SfResources.ResourceManager.GetString("Gantt_PrevTimeSpan", SfResources.resourceCulture);
            }
        }
        
        internal static string Gantt_Progress {
            get {
                return SfResources.ResourceManager.GetString("Gantt_Progress", SfResources.resourceCulture);
            }
        }
        
        /// <summary>
        /// Capital ID here against Id in Gantt_Id. Because the literals differ, the two properties
        /// can return different text even when the words match.
        /// </summary>
        internal static string Gantt_ResourceID {
            get {
                return SfResources.ResourceManager.GetString("Gantt_ResourceID", SfResources.resourceCulture);
            }
        }
        
        internal static string Gantt_ResourceName {
            get {
                return SfResources.ResourceManager.GetString("Gantt_ResourceName", SfResources.resourceCulture);
            }
        }
        
        internal static string Gantt_RightTaskLabel {
            get {
                return SfResources.ResourceManager.GetString("Gantt_RightTaskLabel", SfResources.resourceCulture);
            }
        }
        
        /// <summary>
        /// Sorted before Gantt_SaveButton because the shorter key is a prefix of the longer. Both
        /// are read the same way.
        /// </summary>
        internal static string Gantt_Save {
            get {
                return SfResources.ResourceManager.GetString("Gantt_Save", SfResources.resourceCulture);
            }
        }
        
        internal static string Gantt_SaveButton {
            get {
                return SfResources.ResourceManager.GetString("Gantt_SaveButton", SfResources.resourceCulture);
            }
        }
        
        internal static string Gantt_Search {
            get {
                return SfResources.ResourceManager.GetString("Gantt_Search", SfResources.resourceCulture);
            }
        }
        
        internal static string Gantt_Segment {
            get {
                return SfResources.ResourceManager.GetString("Gantt_Segment", SfResources.resourceCulture);
            }
        }
        
        /// <summary>
        /// Comes after Gantt_Segment because "se" precedes "sf" ignoring case, and before
        /// Gantt_SortAscending because f precedes o.
        /// </summary>
        internal static string Gantt_SF {
            get {
                return SfResources.ResourceManager.GetString("Gantt_SF", SfResources.resourceCulture);
            }
        }
        
        internal static string Gantt_SortAscending {
            get {
                return SfResources.ResourceManager.GetString("Gantt_SortAscending", SfResources.resourceCulture);
            }
        }
        
        internal static string Gantt_SortDescending {
            get {
                return SfResources.ResourceManager.GetString("Gantt_SortDescending", SfResources.resourceCulture);
            }
        }
        
        /// <summary>
        /// Gantt_SplitTask and Gantt_MergeTask are separate lookups with no shared value.
        /// </summary>
        internal static string Gantt_SplitTask {
            get {
                return SfResources.ResourceManager.GetString("Gantt_SplitTask", SfResources.resourceCulture);
            }
        }
        
        /// <summary>
        /// Follows Gantt_SplitTask because, ignoring case, "sp" precedes "ss".
        /// </summary>
        internal static string Gantt_SS {
            get {
                return SfResources.ResourceManager.GetString("Gantt_SS", SfResources.resourceCulture);
            }
        }
        
        internal static string Gantt_Start {
            get {
                return SfResources.ResourceManager.GetString("Gantt_Start", SfResources.resourceCulture);
            }
        }
        
        /// <summary>
        /// Gantt_StartDate, Gantt_BaselineStartDate and Gantt_SubTaskStartDate are three keys. Each
        /// resolves on its own fallback chain.
        /// </summary>
        internal static string Gantt_StartDate {
            get {
                return SfResources.ResourceManager.GetString("Gantt_StartDate", SfResources.resourceCulture);
            }
        }
        
        internal static string Gantt_SubTaskEndDate {
            get {
                return SfResources.ResourceManager.GetString("Gantt_SubTaskEndDate", SfResources.resourceCulture);
            }
        }
        
        internal static string Gantt_SubTaskStartDate {
            get {
                return SfResources.ResourceManager.GetString("Gantt_SubTaskStartDate", SfResources.resourceCulture);
            }
        }
        
        internal static string Gantt_Task {
            get {
                return SfResources.ResourceManager.GetString("Gantt_Task", SfResources.resourceCulture);
            }
        }
        
        /// <summary>
        /// First of eight keys built from two stems, TaskAfterPredecessor and
        /// TaskBeforePredecessor, each with one of the suffixes FF, FS, SF and SS. Two stems times
        /// four suffixes gives the eight properties through Gantt_TaskBeforePredecessor_SS.
        /// </summary>
        internal static string Gantt_TaskAfterPredecessor_FF {
            get {
                return SfResources.ResourceManager.GetString("Gantt_TaskAfterPredecessor_FF", SfResources.resourceCulture);
            }
        }
        
        internal static string Gantt_TaskAfterPredecessor_FS {
            get {
                return SfResources.ResourceManager.GetString("Gantt_TaskAfterPredecessor_FS", SfResources.resourceCulture);
            }
        }
        
        internal static string Gantt_TaskAfterPredecessor_SF {
            get {
                return SfResources.ResourceManager.GetString("Gantt_TaskAfterPredecessor_SF", SfResources.resourceCulture);
            }
        }
        
        internal static string Gantt_TaskAfterPredecessor_SS {
            get {
                return SfResources.ResourceManager.GetString("Gantt_TaskAfterPredecessor_SS", SfResources.resourceCulture);
            }
        }
        
        /// <summary>
        /// Starts the TaskBeforePredecessor half of the eight. Its four suffixes come in the same
        /// order as the After half.
        /// </summary>
        internal static string Gantt_TaskBeforePredecessor_FF {
            get {
                return SfResources.ResourceManager.GetString("Gantt_TaskBeforePredecessor_FF", SfResources.resourceCulture);
            }
        }
        
        internal static string Gantt_TaskBeforePredecessor_FS {
            get {
                return SfResources.ResourceManager.GetString("Gantt_TaskBeforePredecessor_FS", SfResources.resourceCulture);
            }
        }
        
        internal static string Gantt_TaskBeforePredecessor_SF {
            get {
                return SfResources.ResourceManager.GetString("Gantt_TaskBeforePredecessor_SF", SfResources.resourceCulture);
            }
        }
        
        /// <summary>
        /// Last of the eight suffixed predecessor keys. A suffix added later would need its own
        /// property and its own entry under each stem.
        /// </summary>
        internal static string Gantt_TaskBeforePredecessor_SS {
            get {
                return SfResources.ResourceManager.GetString("Gantt_TaskBeforePredecessor_SS", SfResources.resourceCulture);
            }
        }
        
        internal static string Gantt_TaskInformation {
            get {
                return SfResources.ResourceManager.GetString("Gantt_TaskInformation", SfResources.resourceCulture);
            }
        }
        
        internal static string Gantt_TaskLink {
            get {
                return SfResources.ResourceManager.GetString("Gantt_TaskLink", SfResources.resourceCulture);
            }
        }
        
        /// <summary>
        /// Base of three keys: Gantt_TaskMode, Gantt_TaskMode_Auto and Gantt_TaskMode_Manual. The
        /// underscore in the longer keys is part of the key text.
        /// </summary>
        internal static string Gantt_TaskMode {
            get {
                return SfResources.ResourceManager.GetString("Gantt_TaskMode", SfResources.resourceCulture);
            }
        }
        
        internal static string Gantt_TaskMode_Auto {
            get {
                return SfResources.ResourceManager.GetString("Gantt_TaskMode_Auto", SfResources.resourceCulture);
            }
        }
        
        internal static string Gantt_TaskMode_Manual {
            get {
                return SfResources.ResourceManager.GetString("Gantt_TaskMode_Manual", SfResources.resourceCulture);
            }
        }
        
        /// <summary>
        /// Falls after Gantt_TaskMode_Manual because "taskm" precedes "tasks", and before
        /// Gantt_TaskType because s precedes t.
        /// </summary>
        internal static string Gantt_Tasks {
            get {
                return SfResources.ResourceManager.GetString("Gantt_Tasks", SfResources.resourceCulture);
            }
        }
        
        internal static string Gantt_TaskType {
            get {
                return SfResources.ResourceManager.GetString("Gantt_TaskType", SfResources.resourceCulture);
            }
        }
        
        internal static string Gantt_TimelineCell {
            get {
                return SfResources.ResourceManager.GetString("Gantt_TimelineCell", SfResources.resourceCulture);
            }
        }
        
        internal static string Gantt_To {
            get {
                return SfResources.ResourceManager.GetString("Gantt_To", SfResources.resourceCulture);
            }
        }
        
        /// <summary>
        /// Gantt_ToMilestone and Gantt_ToTask precede the Touch_ keys because, ignoring case, "tot"
        /// precedes "tou".
        /// </summary>
        internal static string Gantt_ToMilestone {
            get {
                return SfResources.ResourceManager.GetString("Gantt_ToMilestone", SfResources.resourceCulture);
            }
        }
        
        internal static string Gantt_ToTask {
            get {
                return SfResources.ResourceManager.GetString("Gantt_ToTask", SfResources.resourceCulture);
            }
        }
        
        /// <summary>
        /// First of four keys with the prefix Gantt_Touch_. Each is read independently through the
        /// same ResourceManager.
        /// </summary>
        internal static string Gantt_Touch_DialogTextOnClickingConnectorPoint {
            get {
                return SfResources.ResourceManager.GetString("Gantt_Touch_DialogTextOnClickingConnectorPoint", SfResources.resourceCulture);
            }
        }
        
        internal static string Gantt_Touch_DialogTextOnSelectingTaskbar {
            get {
                return SfResources.ResourceManager.GetString("Gantt_Touch_DialogTextOnSelectingTaskbar", SfResources.resourceCulture);
            }
        }
        
        internal static string Gantt_Touch_LeftButton {
            get {
                return SfResources.ResourceManager.GetString("Gantt_Touch_LeftButton", SfResources.resourceCulture);
            }
        }
        
        internal static string Gantt_Touch_RightButton {
            get {
                return SfResources.ResourceManager.GetString("Gantt_Touch_RightButton", SfResources.resourceCulture);
            }
        }
        
        internal static string Gantt_Type {
            get {
                return SfResources.ResourceManager.GetString("Gantt_Type", SfResources.resourceCulture);
            }
        }
        
        /// <summary>
        /// Resolved from the key "Gantt_UnassignedTasks" alone. Gantt_Tasks is not consulted.
        /// </summary>
        internal static string Gantt_UnassignedTasks {
            get {
                return SfResources.ResourceManager.GetString("Gantt_UnassignedTasks", SfResources.resourceCulture);
            }
        }
        
        internal static string Gantt_Update {
            get {
                return SfResources.ResourceManager.GetString("Gantt_Update", SfResources.resourceCulture);
            }
        }
        
        internal static string Gantt_Work {
            get {
                return SfResources.ResourceManager.GetString("Gantt_Work", SfResources.resourceCulture);
            }
        }
        
        /// <summary>
        /// Separate from Gantt_Notes. The two can be translated differently.
        /// </summary>
        internal static string Gantt_WriteNotes {
            get {
                return SfResources.ResourceManager.GetString("Gantt_WriteNotes", SfResources.resourceCulture);
            }
        }
        
        /// <summary>
        /// Gantt_ZoomIn, Gantt_ZoomOut and Gantt_ZoomToFit are three entries sorted by their final
        /// words.
        /// </summary>
        internal static string Gantt_ZoomIn {
            get {
                return SfResources.ResourceManager.GetString("Gantt_ZoomIn", SfResources.resourceCulture);
            }
        }
        
        internal static string Gantt_ZoomOut {
            get {
                return SfResources.ResourceManager.GetString("Gantt_ZoomOut", SfResources.resourceCulture);
            }
        }
        
        /// <summary>
        /// Last Gantt_ key. Grid_Add follows, starting the Grid_ block.
        /// </summary>
        internal static string Gantt_ZoomToFit {
            get {
                return SfResources.ResourceManager.GetString("Gantt_ZoomToFit", SfResources.resourceCulture);
            }
        }
        
        /// <summary>
        /// Independent of Gantt_Add, Grid_AddCurrentSelection and Grid_AddFormTitle. Only this
        /// exact key is looked up.
        /// </summary>
        internal static string Grid_Add {
            get {
                return SfResources.ResourceManager.GetString("Grid_Add", SfResources.resourceCulture);
            }
        }
        
        internal static string Grid_AddCurrentSelection {
            get {
                return SfResources.ResourceManager.GetString("Grid_AddCurrentSelection", SfResources.resourceCulture);
            }
        }
        
        internal static string Grid_AddFormTitle {
            get {
                return SfResources.ResourceManager.GetString("Grid_AddFormTitle", SfResources.resourceCulture);
            }
        }
        
        /// <summary>
        /// An all-capital key sorted after Grid_AddFormTitle because the order ignores case and d
        /// precedes n.
        /// </summary>
        internal static string Grid_AND {
            get {
                return SfResources.ResourceManager.GetString("Grid_AND", SfResources.resourceCulture);
            }
        }
        
        internal static string Grid_Ascending {
            get {
                return SfResources.ResourceManager.GetString("Grid_Ascending", SfResources.resourceCulture);
            }
        }
        
        internal static string Grid_AutoFit {
            get {
                return SfResources.ResourceManager.GetString("Grid_AutoFit", SfResources.resourceCulture);
            }
        }
        
        internal static string Grid_AutoFitAll {
            get {
                return SfResources.ResourceManager.GetString("Grid_AutoFitAll", SfResources.resourceCulture);
            }
        }
        
        /// <summary>
        /// Grid_BatchSaveConfirm and Grid_BatchSaveLostChanges are separate entries. This property
        /// does no formatting on either.
        /// </summary>
        internal static string Grid_BatchSaveConfirm {
            get {
                return SfResources.ResourceManager.GetString("Grid_BatchSaveConfirm", SfResources.resourceCulture);
            }
        }
        
        internal static string Grid_BatchSaveLostChanges {
            get {
                return SfResources.ResourceManager.GetString("Grid_BatchSaveLostChanges", SfResources.resourceCulture);
            }
        }
        
        internal static string Grid_Between {
            get {
                return SfResources.ResourceManager.GetString("Grid_Between", SfResources.resourceCulture);
            }
        }
        
        internal static string Grid_Blanks {
            get {
                return SfResources.ResourceManager.GetString("Grid_Blanks", SfResources.resourceCulture);
            }
        }
        
        internal static string Grid_Cancel {
            get {
                return SfResources.ResourceManager.GetString("Grid_Cancel", SfResources.resourceCulture);
            }
        }
        
        /// <summary>
        /// Grid_Cancel, Grid_CancelButton and Grid_CancelEdit are three keys, sorted by their
        /// endings.
        /// </summary>
        internal static string Grid_CancelButton {
            get {
                return SfResources.ResourceManager.GetString("Grid_CancelButton", SfResources.resourceCulture);
            }
        }
        
        internal static string Grid_CancelEdit {
            get {
                return SfResources.ResourceManager.GetString("Grid_CancelEdit", SfResources.resourceCulture);
            }
        }
        
        internal static string Grid_ChooseColumns {
            get {
                return SfResources.ResourceManager.GetString("Grid_ChooseColumns", SfResources.resourceCulture);
            }
        }
        
        /// <summary>
        /// Grid_ChooseDate and Grid_ChooseTime sit after Grid_ChooseColumns because c precedes d
        /// and t.
        /// </summary>
        internal static string Grid_ChooseDate {
            get {
                return SfResources.ResourceManager.GetString("Grid_ChooseDate", SfResources.resourceCulture);
            }
        }
        
        internal static string Grid_ChooseTime {
            get {
                return SfResources.ResourceManager.GetString("Grid_ChooseTime", SfResources.resourceCulture);
            }
        }
        
        /// <summary>
        /// Grid_ClearButton and Grid_ClearFilter are separate lookups.
        /// </summary>
        internal static string Grid_ClearButton {
            get {
                return SfResources.ResourceManager.GetString("Grid_ClearButton", SfResources.resourceCulture);
            }
        }
        
        internal static string Grid_ClearFilter {
            get {
                return SfResources.ResourceManager.GetString("Grid_ClearFilter", SfResources.resourceCulture);
            }
        }
        
        internal static string Grid_Close {
            get {
                return SfResources.ResourceManager.GetString("Grid_Close", SfResources.resourceCulture);
            }
        }
        
        /// <summary>
        /// Not the same key as Grid_ChooseColumns. It sorts after Grid_Close because "clo" precedes
        /// "col".
        /// </summary>
        internal static string Grid_Columnchooser {
            get {
                return SfResources.ResourceManager.GetString("Grid_Columnchooser", SfResources.resourceCulture);
            }
        }
        
        /// <summary>
        /// First of seven keys ending in ARIA: ColumnHeaderARIA, ColumnHeaderUndefinedARIA,
        /// ColumnMenuIconARIA, FilterCheckboxARIA, FilterMenuIconARIA, GroupButtonARIA and
        /// HeaderSelectionCheckBoxARIA. Each has its own entry.
        /// </summary>
        internal static string Grid_ColumnHeaderARIA {
            get {
                return SfResources.ResourceManager.GetString("Grid_ColumnHeaderARIA", SfResources.resourceCulture);
            }
        }
        
        internal static string Grid_ColumnHeaderUndefinedARIA {
            get {
                return SfResources.ResourceManager.GetString("Grid_ColumnHeaderUndefinedARIA", SfResources.resourceCulture);
            }
        }
        
        internal static string Grid_ColumnMenu {
            get {
                return SfResources.ResourceManager.GetString("Grid_ColumnMenu", SfResources.resourceCulture);
            }
        }
        
        internal static string Grid_ColumnMenuDescription {
            get {
                return SfResources.ResourceManager.GetString("Grid_ColumnMenuDescription", SfResources.resourceCulture);
            }
        }
        
        internal static string Grid_ColumnMenuIconARIA {
            get {
                return SfResources.ResourceManager.GetString("Grid_ColumnMenuIconARIA", SfResources.resourceCulture);
            }
        }
        
        internal static string Grid_ConfirmDelete {
            get {
                return SfResources.ResourceManager.GetString("Grid_ConfirmDelete", SfResources.resourceCulture);
            }
        }
        
        /// <summary>
        /// Grid_Contains is read independently of Grid_DoesNotContain. Each reads only its own key.
        /// </summary>
        internal static string Grid_Contains {
            get {
                return SfResources.ResourceManager.GetString("Grid_Contains", SfResources.resourceCulture);
            }
        }
        
        internal static string Grid_Copy {
            get {
                return SfResources.ResourceManager.GetString("Grid_Copy", SfResources.resourceCulture);
            }
        }
        
        /// <summary>
        /// Lower-case e in export, unlike Gantt_CsvExport. The key is taken exactly as written, so
        /// the two reads never share an entry.
        /// </summary>
        internal static string Grid_Csvexport {
            get {
                return SfResources.ResourceManager.GetString("Grid_Csvexport", SfResources.resourceCulture);
            }
        }
        
        internal static string Grid_CustomFilter {
            get {
                return SfResources.ResourceManager.GetString("Grid_CustomFilter", SfResources.resourceCulture);
            }
        }
        
        /// <summary>
        /// Grid_CustomFilterDatePlaceHolder and Grid_CustomFilterPlaceHolder share a stem. The date
        /// variant sorts first because d precedes p.
        /// </summary>
        internal static string Grid_CustomFilterDatePlaceHolder {
            get {
                return SfResources.ResourceManager.GetString("Grid_CustomFilterDatePlaceHolder", SfResources.resourceCulture);
            }
        }
        
        internal static string Grid_CustomFilterPlaceHolder {
            get {
                return SfResources.ResourceManager.GetString("Grid_CustomFilterPlaceHolder", SfResources.resourceCulture);
            }
        }
        
        /// <summary>
        /// Grid_DateFilter and Grid_DateTimeFilter are distinct keys. Neither falls back to the
        /// other.
        /// </summary>
        internal static string Grid_DateFilter {
            get {
                return SfResources.ResourceManager.GetString("Grid_DateFilter", SfResources.resourceCulture);
            }
        }
        
        internal static string Grid_DateTimeFilter {
            get {
                return SfResources.ResourceManager.GetString("Grid_DateTimeFilter", SfResources.resourceCulture);
            }
        }
        
        internal static string Grid_Delete {
            get {
                return SfResources.ResourceManager.GetString("Grid_Delete", SfResources.resourceCulture);
            }
        }
        
        /// <summary>
        /// Grid_DeleteOperationAlert and Grid_EditOperationAlert are fetched separately.
        /// </summary>
        internal static string Grid_DeleteOperationAlert {
            get {
                return SfResources.ResourceManager.GetString("Grid_DeleteOperationAlert", SfResources.resourceCulture);
            }
        }
        
        internal static string Grid_DeleteRecord {
            get {
                return SfResources.ResourceManager.GetString("Grid_DeleteRecord", SfResources.resourceCulture);
            }
        }
        
        internal static string Grid_Descending {
            get {
                return SfResources.ResourceManager.GetString("Grid_Descending", SfResources.resourceCulture);
            }
        }
        
        /// <summary>
        /// First of three DoesNot keys: DoesNotContain, DoesNotEndWith and DoesNotStartWith. Each
        /// is separate from its positive form.
        /// </summary>
        internal static string Grid_DoesNotContain {
            get {
                return SfResources.ResourceManager.GetString("Grid_DoesNotContain", SfResources.resourceCulture);
            }
        }
        
        internal static string Grid_DoesNotEndWith {
            get {
                return SfResources.ResourceManager.GetString("Grid_DoesNotEndWith", SfResources.resourceCulture);
            }
        }
        
        internal static string Grid_DoesNotStartWith {
            get {
                return SfResources.ResourceManager.GetString("Grid_DoesNotStartWith", SfResources.resourceCulture);
            }
        }
        
        internal static string Grid_Edit {
            get {
                return SfResources.ResourceManager.GetString("Grid_Edit", SfResources.resourceCulture);
            }
        }
        
        /// <summary>
        /// Separate from Grid_AddFormTitle, so the add and edit titles can be worded independently
        /// in any culture.
        /// </summary>
        internal static string Grid_EditFormTitle {
            get {
                return SfResources.ResourceManager.GetString("Grid_EditFormTitle", SfResources.resourceCulture);
            }
        }
        
        internal static string Grid_EditOperationAlert {
            get {
                return SfResources.ResourceManager.GetString("Grid_EditOperationAlert", SfResources.resourceCulture);
            }
        }
        
        internal static string Grid_EditRecord {
            get {
                return SfResources.ResourceManager.GetString("Grid_EditRecord", SfResources.resourceCulture);
            }
        }
        
        /// <summary>
        /// Read under the key "Grid_EmptyDataSourceError" only. The property does not check any
        /// data source.
        /// </summary>
        internal static string Grid_EmptyDataSourceError {
            get {
                return SfResources.ResourceManager.GetString("Grid_EmptyDataSourceError", SfResources.resourceCulture);
            }
        }
        
        internal static string Grid_EmptyRecord {
            get {
                return SfResources.ResourceManager.GetString("Grid_EmptyRecord", SfResources.resourceCulture);
            }
        }
        
        internal static string Grid_EndsWith {
            get {
                return SfResources.ResourceManager.GetString("Grid_EndsWith", SfResources.resourceCulture);
            }
        }
        
        internal static string Grid_EnterValue {
            get {
                return SfResources.ResourceManager.GetString("Grid_EnterValue", SfResources.resourceCulture);
            }
        }
        
        /// <summary>
        /// Grid_Equal, Grid_GreaterThan and Grid_GreaterThanOrEqual each hold their own text.
        /// </summary>
        internal static string Grid_Equal {
            get {
                return SfResources.ResourceManager.GetString("Grid_Equal", SfResources.resourceCulture);
            }
        }
        
        internal static string Grid_Excelexport {
            get {
                return SfResources.ResourceManager.GetString("Grid_Excelexport", SfResources.resourceCulture);
            }
        }
        
        internal static string Grid_Export {
            get {
                return SfResources.ResourceManager.GetString("Grid_Export", SfResources.resourceCulture);
            }
        }
        
        /// <summary>
        /// Grid_False, Grid_FilterFalse and Grid_FilterTrue are distinct entries and are never
        /// substituted for one another.
        /// </summary>
        internal static string Grid_False {
            get {
                return SfResources.ResourceManager.GetString("Grid_False", SfResources.resourceCulture);
            }
        }
        
        /// <summary>
        /// Sorted before Grid_FilterButton because, ignoring case, the two keys match through
        /// "filterb" and then a precedes u.
        /// </summary>
        internal static string Grid_FilterbarTitle {
            get {
                return SfResources.ResourceManager.GetString("Grid_FilterbarTitle", SfResources.resourceCulture);
            }
        }
        
        internal static string Grid_FilterButton {
            get {
                return SfResources.ResourceManager.GetString("Grid_FilterButton", SfResources.resourceCulture);
            }
        }
        
        /// <summary>
        /// Spelled Checkbox here but CheckBox in Grid_HeaderSelectionCheckBoxARIA. Each literal is
        /// used exactly as written.
        /// </summary>
        internal static string Grid_FilterCheckboxARIA {
            get {
                return SfResources.ResourceManager.GetString("Grid_FilterCheckboxARIA", SfResources.resourceCulture);
            }
        }
        
        internal static string Grid_FilterDescription {
            get {
                return SfResources.ResourceManager.GetString("Grid_FilterDescription", SfResources.resourceCulture);
            }
        }
        
        internal static string Grid_FilterFalse {
            get {
                return SfResources.ResourceManager.GetString("Grid_FilterFalse", SfResources.resourceCulture);
            }
        }
        
        internal static string Grid_FilterMenu {
            get {
                return SfResources.ResourceManager.GetString("Grid_FilterMenu", SfResources.resourceCulture);
            }
        }
        
        internal static string Grid_FilterMenuIconARIA {
            get {
                return SfResources.ResourceManager.GetString("Grid_FilterMenuIconARIA", SfResources.resourceCulture);
            }
        }
        
        /// <summary>
        /// Grid_FilterOperator and Grid_FilterValue are separate lookups through the same manager
        /// and culture.
        /// </summary>
        internal static string Grid_FilterOperator {
            get {
                return SfResources.ResourceManager.GetString("Grid_FilterOperator", SfResources.resourceCulture);
            }
        }
        
        internal static string Grid_FilterTrue {
            get {
                return SfResources.ResourceManager.GetString("Grid_FilterTrue", SfResources.resourceCulture);
            }
        }
        
        internal static string Grid_FilterValue {
            get {
                return SfResources.ResourceManager.GetString("Grid_FilterValue", SfResources.resourceCulture);
            }
        }
        
        internal static string Grid_FirstPage {
            get {
                return SfResources.ResourceManager.GetString("Grid_FirstPage", SfResources.resourceCulture);
            }
        }
        
        /// <summary>
        /// Grid_GreaterThan sorts before Grid_GreaterThanOrEqual because the shorter key is a
        /// prefix of the longer.
        /// </summary>
        internal static string Grid_GreaterThan {
            get {
                return SfResources.ResourceManager.GetString("Grid_GreaterThan", SfResources.resourceCulture);
            }
        }
        
        internal static string Grid_GreaterThanOrEqual {
            get {
                return SfResources.ResourceManager.GetString("Grid_GreaterThanOrEqual", SfResources.resourceCulture);
            }
        }
        
        /// <summary>
        /// Opens the group of Grid_Group keys that runs through Grid_GroupedSortIcon. Each one
        /// reads its own entry.
        /// </summary>
        internal static string Grid_Group {
            get {
                return SfResources.ResourceManager.GetString("Grid_Group", SfResources.resourceCulture);
            }
        }
        
        internal static string Grid_GroupButtonARIA {
            get {
                return SfResources.ResourceManager.GetString("Grid_GroupButtonARIA", SfResources.resourceCulture);
            }
        }
        
        internal static string Grid_GroupCaption {
            get {
                return SfResources.ResourceManager.GetString("Grid_GroupCaption", SfResources.resourceCulture);
            }
        }
        
        internal static string Grid_GroupDescription {
            get {
                return SfResources.ResourceManager.GetString("Grid_GroupDescription", SfResources.resourceCulture);
            }
        }
        
        internal static string Grid_GroupDisable {
            get {
                return SfResources.ResourceManager.GetString("Grid_GroupDisable", SfResources.resourceCulture);
            }
        }
        
        internal static string Grid_GroupDropArea {
            get {
                return SfResources.ResourceManager.GetString("Grid_GroupDropArea", SfResources.resourceCulture);
            }
        }
        
        internal static string Grid_GroupedSortIcon {
            get {
                return SfResources.ResourceManager.GetString("Grid_GroupedSortIcon", SfResources.resourceCulture);
            }
        }
        
        internal static string Grid_HeaderSelectionCheckBoxARIA {
            get {
                return SfResources.ResourceManager.GetString("Grid_HeaderSelectionCheckBoxARIA", SfResources.resourceCulture);
            }
        }
        
        /// <summary>
        /// Returned as stored in the resources. This property validates no filter itself.
        /// </summary>
        internal static string Grid_InvalidFilterMessage {
            get {
                return SfResources.ResourceManager.GetString("Grid_InvalidFilterMessage", SfResources.resourceCulture);
            }
        }
        
        /// <summary>
        /// Grid_IsEmpty and Grid_IsNotEmpty are separate keys, and neither is derived from the
        /// other.
        /// </summary>
        internal static string Grid_IsEmpty {
            get {
                return SfResources.ResourceManager.GetString("Grid_IsEmpty", SfResources.resourceCulture);
            }
        }
        
        internal static string Grid_IsNotEmpty {
            get {
                return SfResources.ResourceManager.GetString("Grid_IsNotEmpty", SfResources.resourceCulture);
            }
        }
        
        /// <summary>
        /// Last entry. It reads "Grid_IsNotNull" with the same manager and culture as every other
        /// property, and returns null if the key is absent from every culture on the fallback
        /// chain.
        /// </summary>
        internal static string Grid_IsNotNull {
            get {
                return SfResources.ResourceManager.GetString("Grid_IsNotNull", SfResources.resourceCulture);
            }
        }
    }
}
