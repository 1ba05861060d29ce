#pragma warning disable

namespace Blazor.UI.RCL.LocalizationResources
{
    internal partial class SfResources {

        /// <summary>
        /// The key literal must match a resource entry character for character. Renaming the
        /// property leaves the lookup untouched, while editing only the literal silently points the
        /// property at a different entry.
        /// </summary>
        internal static string PivotView_SelectedItems {
            get {
                // This getter has no fallback. Whatever GetString yields for this key and culture,
                // including the result for a key it cannot find, goes straight back to the caller.
                return ResourceManager.GetString("PivotView_SelectedItems", resourceCulture);
            }
        }

        /// <summary>
        /// Properties run in alphabetical key order, ignoring case. Here "selecte" sorts before
        /// "selectg", so SelectedItems comes first; keep new keys in this order so each can be
        /// found by scanning.
        /// </summary>
        internal static string PivotView_SelectGroups {
            get {
                return ResourceManager.GetString("PivotView_SelectGroups", resourceCulture);
            }
        }

        /// <summary>
        /// This key and PivotView_ShowColumnSubtotalsOnly below are independent entries. Changing
        /// the text of one never changes the other, even though the names differ by one word.
        /// </summary>
        internal static string PivotView_ShowColumnGrandTotalsOnly {
            get {
                // resourceCulture is read at call time. Changing it affects later reads only;
                // strings already returned to callers keep the text of the culture in force when
                // they were fetched.
                return ResourceManager.GetString("PivotView_ShowColumnGrandTotalsOnly", resourceCulture);
            }
        }

        internal static string PivotView_ShowColumnSubtotalsOnly {
            get {
                return ResourceManager.GetString("PivotView_ShowColumnSubtotalsOnly", resourceCulture);
            }
        }

        /// <summary>
        /// Because the getter looks the key up on each access, a caller that reads this property
        /// repeatedly, for example while rendering a list, repeats the lookup every time.
        /// </summary>
        internal static string PivotView_ShowFieldList {
            get {
                return ResourceManager.GetString("PivotView_ShowFieldList", resourceCulture);
            }
        }

        /// <summary>
        /// PivotView_ShowGrandTotals and PivotView_ShowSubtotals sit apart because placement
        /// follows the key's letters, not any grouping of related labels.
        /// </summary>
        internal static string PivotView_ShowGrandTotals {
            get {
                return ResourceManager.GetString("PivotView_ShowGrandTotals", resourceCulture);
            }
        }

        internal static string PivotView_ShowLegend {
            get {
                return ResourceManager.GetString("PivotView_ShowLegend", resourceCulture);
            }
        }

        /// <summary>
        /// Row and column variants of the totals keys are separate entries. This one pairs with
        /// PivotView_ShowColumnGrandTotalsOnly above, and neither falls back to the other.
        /// </summary>
        internal static string PivotView_ShowRowGrandTotalsOnly {
            get {
                return ResourceManager.GetString("PivotView_ShowRowGrandTotalsOnly", resourceCulture);
            }
        }

        /// <summary>
        /// Like every property here, this is internal static with only a getter. Code outside the
        /// assembly cannot read it, and no code can assign it.
        /// </summary>
        internal static string PivotView_ShowRowSubtotalsOnly {
            get {
                return ResourceManager.GetString("PivotView_ShowRowSubtotalsOnly", resourceCulture);
            }
        }

        /// <summary>
        /// This key differs from PivotView_Subtotals further down. The two names share a stem but
        /// are looked up separately, so each needs its own resource entry.
        /// </summary>
        internal static string PivotView_ShowSubtotals {
            get {
                return ResourceManager.GetString("PivotView_ShowSubtotals", resourceCulture);
            }
        }

        internal static string PivotView_ShowTable {
            get {
                return ResourceManager.GetString("PivotView_ShowTable", resourceCulture);
            }
        }

        /// <summary>
        /// PivotView_Single follows PivotView_ShowTable because "si" sorts after "sh". Apply the
        /// same letter-by-letter comparison when inserting a neighbour.
        /// </summary>
        internal static string PivotView_Single {
            get {
                return ResourceManager.GetString("PivotView_Single", resourceCulture);
            }
        }

        /// <summary>
        /// PivotView_Sort is a separate key from the three _TooltipMessage keys that follow.
        /// Supplying only this entry leaves those three without text.
        /// </summary>
        internal static string PivotView_Sort {
            get {
                return ResourceManager.GetString("PivotView_Sort", resourceCulture);
            }
        }

        /// <summary>
        /// The ascending, descending and none tooltip keys share the _TooltipMessage suffix. Each
        /// is fetched on its own, so a culture missing one of them affects only that property.
        /// </summary>
        internal static string PivotView_SortAscending_TooltipMessage {
            get {
                return ResourceManager.GetString("PivotView_SortAscending_TooltipMessage", resourceCulture);
            }
        }

        internal static string PivotView_SortDescending_TooltipMessage {
            get {
                return ResourceManager.GetString("PivotView_SortDescending_TooltipMessage", resourceCulture);
            }
        }

        /// <summary>
        /// Sorting on letters places SortNone after SortDescending ("n" after "d"), even though the
        /// ascending/descending pair reads more naturally together.
        /// </summary>
        internal static string PivotView_SortNone_TooltipMessage {
            get {
                return ResourceManager.GetString("PivotView_SortNone_TooltipMessage", resourceCulture);
            }
        }

        /// <summary>
        /// PivotView_Spline and PivotView_SplineArea are distinct keys. A key that is a prefix of
        /// another is still matched whole, never by prefix.
        /// </summary>
        internal static string PivotView_Spline {
            get {
                return ResourceManager.GetString("PivotView_Spline", resourceCulture);
            }
        }

        internal static string PivotView_SplineArea {
            get {
                return ResourceManager.GetString("PivotView_SplineArea", resourceCulture);
            }
        }

        /// <summary>
        /// This begins a run of Stacked keys. Each suffix, including the trailing 100, is part of
        /// the literal key, not a parameter passed to the lookup.
        /// </summary>
        internal static string PivotView_Stacked {
            get {
                return ResourceManager.GetString("PivotView_Stacked", resourceCulture);
            }
        }

        internal static string PivotView_StackedArea {
            get {
                return ResourceManager.GetString("PivotView_StackedArea", resourceCulture);
            }
        }

        /// <summary>
        /// StackedArea100 follows StackedArea because the shorter key sorts first when one key is a
        /// prefix of the other. The same rule orders the Bar, Column and Line pairs below.
        /// </summary>
        internal static string PivotView_StackedArea100 {
            get {
                return ResourceManager.GetString("PivotView_StackedArea100", resourceCulture);
            }
        }

        internal static string PivotView_StackedBar {
            get {
                return ResourceManager.GetString("PivotView_StackedBar", resourceCulture);
            }
        }

        /// <summary>
        /// StackedBar100 and StackedBar resolve independently. Adding a translation for StackedBar
        /// does not give StackedBar100 any text.
        /// </summary>
        internal static string PivotView_StackedBar100 {
            get {
                return ResourceManager.GetString("PivotView_StackedBar100", resourceCulture);
            }
        }

        internal static string PivotView_StackedColumn {
            get {
                return ResourceManager.GetString("PivotView_StackedColumn", resourceCulture);
            }
        }

        internal static string PivotView_StackedColumn100 {
            get {
                return ResourceManager.GetString("PivotView_StackedColumn100", resourceCulture);
            }
        }

        /// <summary>
        /// StackedLine and StackedLine100 close the Stacked run, since "stacked" is compared letter
        /// by letter against "standard" next.
        /// </summary>
        internal static string PivotView_StackedLine {
            get {
                return ResourceManager.GetString("PivotView_StackedLine", resourceCulture);
            }
        }

        internal static string PivotView_StackedLine100 {
            get {
                return ResourceManager.GetString("PivotView_StackedLine100", resourceCulture);
            }
        }

        /// <summary>
        /// PivotView_Standard follows the Stacked keys because "stac" sorts before "stan" when case
        /// is ignored.
        /// </summary>
        internal static string PivotView_Standard {
            get {
                return ResourceManager.GetString("PivotView_Standard", resourceCulture);
            }
        }

        /// <summary>
        /// StartAt comes after Standard ("stan" before "star") and before StaticFieldList ("star"
        /// before "stat").
        /// </summary>
        internal static string PivotView_StartAt {
            get {
                return ResourceManager.GetString("PivotView_StartAt", resourceCulture);
            }
        }

        internal static string PivotView_StaticFieldList {
            get {
                return ResourceManager.GetString("PivotView_StaticFieldList", resourceCulture);
            }
        }

        /// <summary>
        /// StepArea and StepLine form a pair in the same way the Stacked keys do: two separate keys
        /// with a shared stem and no shared fallback.
        /// </summary>
        internal static string PivotView_StepArea {
            get {
                return ResourceManager.GetString("PivotView_StepArea", resourceCulture);
            }
        }

        internal static string PivotView_StepLine {
            get {
                return ResourceManager.GetString("PivotView_StepLine", resourceCulture);
            }
        }

        /// <summary>
        /// PivotView_Subtotals and PivotView_SubtotalsPosition are distinct keys, the shorter
        /// placed first as the prefix of the longer.
        /// </summary>
        internal static string PivotView_Subtotals {
            get {
                return ResourceManager.GetString("PivotView_Subtotals", resourceCulture);
            }
        }

        internal static string PivotView_SubtotalsPosition {
            get {
                return ResourceManager.GetString("PivotView_SubtotalsPosition", resourceCulture);
            }
        }

        /// <summary>
        /// PivotView_Sum follows SubtotalsPosition because "sub" sorts before "sum". It precedes
        /// Summaries and SummarizeValuesBy for the same letter-by-letter reason.
        /// </summary>
        internal static string PivotView_Sum {
            get {
                return ResourceManager.GetString("PivotView_Sum", resourceCulture);
            }
        }

        internal static string PivotView_Summaries {
            get {
                return ResourceManager.GetString("PivotView_Summaries", resourceCulture);
            }
        }

        /// <summary>
        /// Ordering here compares "summaries" with "summarize" at the first differing letter: "e"
        /// comes before "z", so SummarizeValuesBy is placed second.
        /// </summary>
        internal static string PivotView_SummarizeValuesBy {
            get {
                return ResourceManager.GetString("PivotView_SummarizeValuesBy", resourceCulture);
            }
        }

        /// <summary>
        /// The all-capital key PivotView_SVG lands after SummarizeValuesBy only because case is
        /// ignored when ordering ("sv" after "su"). The lookup still uses the literal exactly as
        /// written.
        /// </summary>
        internal static string PivotView_SVG {
            get {
                return ResourceManager.GetString("PivotView_SVG", resourceCulture);
            }
        }

        internal static string PivotView_SymbolPosition {
            get {
                return ResourceManager.GetString("PivotView_SymbolPosition", resourceCulture);
            }
        }

        /// <summary>
        /// Top, Total and True sort on their second and third letters ("top", "tot", "tru"), which
        /// is why they appear in this order.
        /// </summary>
        internal static string PivotView_Top {
            get {
                return ResourceManager.GetString("PivotView_Top", resourceCulture);
            }
        }

        internal static string PivotView_Total {
            get {
                return ResourceManager.GetString("PivotView_Total", resourceCulture);
            }
        }

        /// <summary>
        /// PivotView_True and PivotView_Yes are plain text keys like the others. They return
        /// strings, not boolean values, and the getter does no conversion.
        /// </summary>
        internal static string PivotView_True {
            get {
                return ResourceManager.GetString("PivotView_True", resourceCulture);
            }
        }

        internal static string PivotView_Undefined {
            get {
                return ResourceManager.GetString("PivotView_Undefined", resourceCulture);
            }
        }

        /// <summary>
        /// PivotView_Ungroup follows PivotView_Undefined because "und" sorts before "ung".
        /// </summary>
        internal static string PivotView_Ungroup {
            get {
                return ResourceManager.GetString("PivotView_Ungroup", resourceCulture);
            }
        }

        /// <summary>
        /// This returns the resource text as stored. Any substitution into it would have to happen
        /// in the caller, because the getter passes no arguments beyond key and culture.
        /// </summary>
        internal static string PivotView_ValidReportNameMessage {
            get {
                return ResourceManager.GetString("PivotView_ValidReportNameMessage", resourceCulture);
            }
        }

        /// <summary>
        /// PivotView_Value starts a run of Value keys. The bare key comes first because it is a
        /// prefix of ValueAxisWatermark, ValueFieldSettings, Values and ValueTextMessage.
        /// </summary>
        internal static string PivotView_Value {
            get {
                return ResourceManager.GetString("PivotView_Value", resourceCulture);
            }
        }

        internal static string PivotView_ValueAxisWatermark {
            get {
                return ResourceManager.GetString("PivotView_ValueAxisWatermark", resourceCulture);
            }
        }

        internal static string PivotView_ValueFieldSettings {
            get {
                return ResourceManager.GetString("PivotView_ValueFieldSettings", resourceCulture);
            }
        }

        /// <summary>
        /// Values sits between ValueFieldSettings and ValueTextMessage because the ordering
        /// compares "valuef", "values" and "valuet" at their sixth letter.
        /// </summary>
        internal static string PivotView_Values {
            get {
                return ResourceManager.GetString("PivotView_Values", resourceCulture);
            }
        }

        internal static string PivotView_ValueTextMessage {
            get {
                return ResourceManager.GetString("PivotView_ValueTextMessage", resourceCulture);
            }
        }

        /// <summary>
        /// PivotView_Warning, Years and Yes close the PivotView_ block. A new PivotView_ key that
        /// sorts after "yes" would go here, just before Predefined_Dialog_Title.
        /// </summary>
        internal static string PivotView_Warning {
            get {
                return ResourceManager.GetString("PivotView_Warning", resourceCulture);
            }
        }

        /// <summary>
        /// PivotView_Years precedes PivotView_Yes because "yea" sorts before "yes".
        /// </summary>
        internal static string PivotView_Years {
            get {
                return ResourceManager.GetString("PivotView_Years", resourceCulture);
            }
        }

        internal static string PivotView_Yes {
            get {
                return ResourceManager.GetString("PivotView_Yes", resourceCulture);
            }
        }

        /// <summary>
        /// Unlike its neighbours, this key has no component prefix. It sits between the PivotView_
        /// and QueryBuilder_ blocks purely because "pr" sorts between "pi" and "q".
        /// </summary>
        internal static string Predefined_Dialog_Title {
            get {
                return ResourceManager.GetString("Predefined_Dialog_Title", resourceCulture);
            }
        }

        /// <summary>
        /// This begins the QueryBuilder_ block. Its properties follow the same pattern and ordering
        /// rule as the PivotView_ ones.
        /// </summary>
        internal static string QueryBuilder_AddCondition {
            get {
                return ResourceManager.GetString("QueryBuilder_AddCondition", resourceCulture);
            }
        }

        internal static string QueryBuilder_AddGroup {
            get {
                return ResourceManager.GetString("QueryBuilder_AddGroup", resourceCulture);
            }
        }

        /// <summary>
        /// QueryBuilder_AND is written in capitals, yet with case ignored it sorts after AddGroup
        /// ("an" after "ad"). The literal keeps its capitals for the lookup itself.
        /// </summary>
        internal static string QueryBuilder_AND {
            get {
                return ResourceManager.GetString("QueryBuilder_AND", resourceCulture);
            }
        }

        /// <summary>
        /// QueryBuilder_Between and QueryBuilder_NotBetween are separate entries. No key is derived
        /// by adding or removing a Not prefix.
        /// </summary>
        internal static string QueryBuilder_Between {
            get {
                return ResourceManager.GetString("QueryBuilder_Between", resourceCulture);
            }
        }

        /// <summary>
        /// The Clone, Delete, Lock and Unlock keys each exist separately for Group and for Rule.
        /// Supplying text for the Group key does not cover the Rule key.
        /// </summary>
        internal static string QueryBuilder_CloneGroup {
            get {
                return ResourceManager.GetString("QueryBuilder_CloneGroup", resourceCulture);
            }
        }

        internal static string QueryBuilder_CloneRule {
            get {
                return ResourceManager.GetString("QueryBuilder_CloneRule", resourceCulture);
            }
        }

        /// <summary>
        /// QueryBuilder_Contains and QueryBuilder_NotContains resolve independently, so a culture
        /// can hold text for one and not the other.
        /// </summary>
        internal static string QueryBuilder_Contains {
            get {
                return ResourceManager.GetString("QueryBuilder_Contains", resourceCulture);
            }
        }

        internal static string QueryBuilder_DeleteGroup {
            get {
                return ResourceManager.GetString("QueryBuilder_DeleteGroup", resourceCulture);
            }
        }

        internal static string QueryBuilder_DeleteRule {
            get {
                return ResourceManager.GetString("QueryBuilder_DeleteRule", resourceCulture);
            }
        }

        internal static string QueryBuilder_Edit {
            get {
                return ResourceManager.GetString("QueryBuilder_Edit", resourceCulture);
            }
        }

        /// <summary>
        /// QueryBuilder_Empty precedes EndsWith and Equal because "em" sorts before "en" and "eq".
        /// </summary>
        internal static string QueryBuilder_Empty {
            get {
                return ResourceManager.GetString("QueryBuilder_Empty", resourceCulture);
            }
        }

        internal static string QueryBuilder_EndsWith {
            get {
                return ResourceManager.GetString("QueryBuilder_EndsWith", resourceCulture);
            }
        }

        internal static string QueryBuilder_Equal {
            get {
                return ResourceManager.GetString("QueryBuilder_Equal", resourceCulture);
            }
        }

        /// <summary>
        /// GreaterThan and GreaterThanOrEqual are separate keys. The shorter one sorts first
        /// because it is a prefix of the longer one.
        /// </summary>
        internal static string QueryBuilder_GreaterThan {
            get {
                return ResourceManager.GetString("QueryBuilder_GreaterThan", resourceCulture);
            }
        }

        internal static string QueryBuilder_GreaterThanOrEqual {
            get {
                return ResourceManager.GetString("QueryBuilder_GreaterThanOrEqual", resourceCulture);
            }
        }

        /// <summary>
        /// QueryBuilder_In and QueryBuilder_NotIn are independent keys. Renaming one property does
        /// not affect the lookup of the other.
        /// </summary>
        internal static string QueryBuilder_In {
            get {
                return ResourceManager.GetString("QueryBuilder_In", resourceCulture);
            }
        }

        internal static string QueryBuilder_LessThan {
            get {
                return ResourceManager.GetString("QueryBuilder_LessThan", resourceCulture);
            }
        }

        /// <summary>
        /// LessThanOrEqual follows LessThan for the same prefix reason as the GreaterThan pair
        /// above.
        /// </summary>
        internal static string QueryBuilder_LessThanOrEqual {
            get {
                return ResourceManager.GetString("QueryBuilder_LessThanOrEqual", resourceCulture);
            }
        }

        internal static string QueryBuilder_LockGroup {
            get {
                return ResourceManager.GetString("QueryBuilder_LockGroup", resourceCulture);
            }
        }

        /// <summary>
        /// LockRule comes after LockGroup ("g" before "r"), and the Unlock keys sit much later
        /// under "u" rather than beside the Lock keys.
        /// </summary>
        internal static string QueryBuilder_LockRule {
            get {
                return ResourceManager.GetString("QueryBuilder_LockRule", resourceCulture);
            }
        }

        /// <summary>
        /// This begins the Not run. NotBetween, NotContains, NotEmpty, NotEndsWith, NotEqual,
        /// NotIn, NotNull and NotStartsWith are ordered by the letters after "Not".
        /// </summary>
        internal static string QueryBuilder_NotBetween {
            get {
                return ResourceManager.GetString("QueryBuilder_NotBetween", resourceCulture);
            }
        }

        internal static string QueryBuilder_NotContains {
            get {
                return ResourceManager.GetString("QueryBuilder_NotContains", resourceCulture);
            }
        }

        internal static string QueryBuilder_NotEmpty {
            get {
                return ResourceManager.GetString("QueryBuilder_NotEmpty", resourceCulture);
            }
        }

        internal static string QueryBuilder_NotEndsWith {
            get {
                return ResourceManager.GetString("QueryBuilder_NotEndsWith", resourceCulture);
            }
        }

        internal static string QueryBuilder_NotEqual {
            get {
                return ResourceManager.GetString("QueryBuilder_NotEqual", resourceCulture);
            }
        }

        internal static string QueryBuilder_NotIn {
            get {
                return ResourceManager.GetString("QueryBuilder_NotIn", resourceCulture);
            }
        }

        /// <summary>
        /// QueryBuilder_NotNull sorts before NotStartsWith ("n" before "s"). The bare
        /// QueryBuilder_Null follows both, since "not" sorts before "nul".
        /// </summary>
        internal static string QueryBuilder_NotNull {
            get {
                return ResourceManager.GetString("QueryBuilder_NotNull", resourceCulture);
            }
        }

        internal static string QueryBuilder_NotStartsWith {
            get {
                return ResourceManager.GetString("QueryBuilder_NotStartsWith", resourceCulture);
            }
        }

        internal static string QueryBuilder_Null {
            get {
                return ResourceManager.GetString("QueryBuilder_Null", resourceCulture);
            }
        }

        /// <summary>
        /// QueryBuilder_OR, like AND, is stored with capitals. With case ignored it precedes
        /// OtherFields ("or" before "ot").
        /// </summary>
        internal static string QueryBuilder_OR {
            get {
                return ResourceManager.GetString("QueryBuilder_OR", resourceCulture);
            }
        }

        internal static string QueryBuilder_OtherFields {
            get {
                return ResourceManager.GetString("QueryBuilder_OtherFields", resourceCulture);
            }
        }

        /// <summary>
        /// PlaceholderDateRangeValue precedes PlaceholderDateValue because their first difference
        /// is "r" against "v". PlaceholderValue follows both ("placeholderd" before
        /// "placeholderv").
        /// </summary>
        internal static string QueryBuilder_PlaceholderDateRangeValue {
            get {
                return ResourceManager.GetString("QueryBuilder_PlaceholderDateRangeValue", resourceCulture);
            }
        }

        internal static string QueryBuilder_PlaceholderDateValue {
            get {
                return ResourceManager.GetString("QueryBuilder_PlaceholderDateValue", resourceCulture);
            }
        }

        internal static string QueryBuilder_PlaceholderValue {
            get {
                return ResourceManager.GetString("QueryBuilder_PlaceholderValue", resourceCulture);
            }
        }

        /// <summary>
        /// Each QueryBuilder_ getter behaves like the rest: one GetString call with its own key and
        /// the current resourceCulture, with no validation of the returned text.
        /// </summary>
        internal static string QueryBuilder_Remove {
            get {
                return ResourceManager.GetString("QueryBuilder_Remove", resourceCulture);
            }
        }

        internal static string QueryBuilder_SelectField {
            get {
                return ResourceManager.GetString("QueryBuilder_SelectField", resourceCulture);
            }
        }

        /// <summary>
        /// SelectField, SelectOperator and SelectValue share a stem but are three separate entries,
        /// ordered by the letter after "Select".
        /// </summary>
        internal static string QueryBuilder_SelectOperator {
            get {
                return ResourceManager.GetString("QueryBuilder_SelectOperator", resourceCulture);
            }
        }

        internal static string QueryBuilder_SelectValue {
            get {
                return ResourceManager.GetString("QueryBuilder_SelectValue", resourceCulture);
            }
        }

        internal static string QueryBuilder_StartsWith {
            get {
                return ResourceManager.GetString("QueryBuilder_StartsWith", resourceCulture);
            }
        }

        /// <summary>
        /// QueryBuilder_SummaryViewTitle sorts after StartsWith ("sta" before "sum") and before the
        /// Unlock keys.
        /// </summary>
        internal static string QueryBuilder_SummaryViewTitle {
            get {
                return ResourceManager.GetString("QueryBuilder_SummaryViewTitle", resourceCulture);
            }
        }

        internal static string QueryBuilder_UnlockGroup {
            get {
                return ResourceManager.GetString("QueryBuilder_UnlockGroup", resourceCulture);
            }
        }

        internal static string QueryBuilder_UnlockRule {
            get {
                return ResourceManager.GetString("QueryBuilder_UnlockRule", resourceCulture);
            }
        }

        /// <summary>
        /// QueryBuilder_ValidationMessage ends the QueryBuilder_ block. Any later QueryBuilder_ key
        /// sorting past "validationmessage" would be inserted here.
        /// </summary>
        internal static string QueryBuilder_ValidationMessage {
            get {
                return ResourceManager.GetString("QueryBuilder_ValidationMessage", resourceCulture);
            }
        }

        /// <summary>
        /// This begins the RecurrenceEditor_ block. Its Count key comes first because "c" sorts
        /// before "d" for Daily and Days.
        /// </summary>
        internal static string RecurrenceEditor_Count {
            get {
                return ResourceManager.GetString("RecurrenceEditor_Count", resourceCulture);
            }
        }

        /// <summary>
        /// Daily precedes Days because "dai" sorts before "day"; both are fetched separately.
        /// </summary>
        internal static string RecurrenceEditor_Daily {
            get {
                return ResourceManager.GetString("RecurrenceEditor_Daily", resourceCulture);
            }
        }

        internal static string RecurrenceEditor_Days {
            get {
                return ResourceManager.GetString("RecurrenceEditor_Days", resourceCulture);
            }
        }

        internal static string RecurrenceEditor_End {
            get {
                return ResourceManager.GetString("RecurrenceEditor_End", resourceCulture);
            }
        }

        internal static string RecurrenceEditor_Every {
            get {
                return ResourceManager.GetString("RecurrenceEditor_Every", resourceCulture);
            }
        }

        /// <summary>
        /// The First, Second, Third, Fourth and Last keys are scattered through this block because
        /// placement follows spelling. Each is a separate lookup.
        /// </summary>
        internal static string RecurrenceEditor_First {
            get {
                return ResourceManager.GetString("RecurrenceEditor_First", resourceCulture);
            }
        }

        internal static string RecurrenceEditor_Fourth {
            get {
                return ResourceManager.GetString("RecurrenceEditor_Fourth", resourceCulture);
            }
        }

        internal static string RecurrenceEditor_Last {
            get {
                return ResourceManager.GetString("RecurrenceEditor_Last", resourceCulture);
            }
        }

        /// <summary>
        /// RecurrenceEditor_Month begins a Month run: Month, MonthExpander, Monthly, MonthPosition,
        /// Months and MonthWeek, ordered by the letter after "month" ("e", "l", "p", "s", "w").
        /// </summary>
        internal static string RecurrenceEditor_Month {
            get {
                return ResourceManager.GetString("RecurrenceEditor_Month", resourceCulture);
            }
        }

        internal static string RecurrenceEditor_MonthExpander {
            get {
                return ResourceManager.GetString("RecurrenceEditor_MonthExpander", resourceCulture);
            }
        }

        internal static string RecurrenceEditor_Monthly {
            get {
                return ResourceManager.GetString("RecurrenceEditor_Monthly", resourceCulture);
            }
        }

        internal static string RecurrenceEditor_MonthPosition {
            get {
                return ResourceManager.GetString("RecurrenceEditor_MonthPosition", resourceCulture);
            }
        }

        /// <summary>
        /// RecurrenceEditor_Months and RecurrenceEditor_Month differ only by a trailing "s". They
        /// are still two keys, and the lookup never strips or adds it.
        /// </summary>
        internal static string RecurrenceEditor_Months {
            get {
                return ResourceManager.GetString("RecurrenceEditor_Months", resourceCulture);
            }
        }

        internal static string RecurrenceEditor_MonthWeek {
            get {
                return ResourceManager.GetString("RecurrenceEditor_MonthWeek", resourceCulture);
            }
        }

        /// <summary>
        /// Never and None are separate keys ordered by their second letter ("ne" before "no").
        /// </summary>
        internal static string RecurrenceEditor_Never {
            get {
                return ResourceManager.GetString("RecurrenceEditor_Never", resourceCulture);
            }
        }

        internal static string RecurrenceEditor_None {
            get {
                return ResourceManager.GetString("RecurrenceEditor_None", resourceCulture);
            }
        }

        /// <summary>
        /// RecurrenceEditor_On and RecurrenceEditor_OnDay are distinct. The shorter key sorts first
        /// because it is a prefix of the longer.
        /// </summary>
        internal static string RecurrenceEditor_On {
            get {
                return ResourceManager.GetString("RecurrenceEditor_On", resourceCulture);
            }
        }

        internal static string RecurrenceEditor_OnDay {
            get {
                return ResourceManager.GetString("RecurrenceEditor_OnDay", resourceCulture);
            }
        }

        /// <summary>
        /// Repeat, RepeatEvery and RepeatInterval form a prefix run like the Month keys, each
        /// looked up on its own.
        /// </summary>
        internal static string RecurrenceEditor_Repeat {
            get {
                return ResourceManager.GetString("RecurrenceEditor_Repeat", resourceCulture);
            }
        }

        internal static string RecurrenceEditor_RepeatEvery {
            get {
                return ResourceManager.GetString("RecurrenceEditor_RepeatEvery", resourceCulture);
            }
        }

        internal static string RecurrenceEditor_RepeatInterval {
            get {
                return ResourceManager.GetString("RecurrenceEditor_RepeatInterval", resourceCulture);
            }
        }

        internal static string RecurrenceEditor_Second {
            get {
                return ResourceManager.GetString("RecurrenceEditor_Second", resourceCulture);
            }
        }

        /// <summary>
        /// This begins the Summary run: SummaryDay, SummaryMonth, SummaryOn, SummaryRepeat,
        /// SummaryTimes, SummaryUntil, SummaryWeek and SummaryYear, ordered by the letters after
        /// "Summary".
        /// </summary>
        internal static string RecurrenceEditor_SummaryDay {
            get {
                return ResourceManager.GetString("RecurrenceEditor_SummaryDay", resourceCulture);
            }
        }

        internal static string RecurrenceEditor_SummaryMonth {
            get {
                return ResourceManager.GetString("RecurrenceEditor_SummaryMonth", resourceCulture);
            }
        }

        internal static string RecurrenceEditor_SummaryOn {
            get {
                return ResourceManager.GetString("RecurrenceEditor_SummaryOn", resourceCulture);
            }
        }

        /// <summary>
        /// SummaryRepeat is independent of RecurrenceEditor_Repeat. Providing one entry does not
        /// supply the other.
        /// </summary>
        internal static string RecurrenceEditor_SummaryRepeat {
            get {
                return ResourceManager.GetString("RecurrenceEditor_SummaryRepeat", resourceCulture);
            }
        }

        internal static string RecurrenceEditor_SummaryTimes {
            get {
                return ResourceManager.GetString("RecurrenceEditor_SummaryTimes", resourceCulture);
            }
        }

        /// <summary>
        /// SummaryUntil and the plain RecurrenceEditor_Until further down are separate keys with
        /// separate entries.
        /// </summary>
        internal static string RecurrenceEditor_SummaryUntil {
            get {
                return ResourceManager.GetString("RecurrenceEditor_SummaryUntil", resourceCulture);
            }
        }

        internal static string RecurrenceEditor_SummaryWeek {
            get {
                return ResourceManager.GetString("RecurrenceEditor_SummaryWeek", resourceCulture);
            }
        }

        internal static string RecurrenceEditor_SummaryYear {
            get {
                return ResourceManager.GetString("RecurrenceEditor_SummaryYear", resourceCulture);
            }
        }

        internal static string RecurrenceEditor_Third {
            get {
                return ResourceManager.GetString("RecurrenceEditor_Third", resourceCulture);
            }
        }

        /// <summary>
        /// RecurrenceEditor_Until follows Third ("th" before "un") and precedes Weekly.
        /// </summary>
        internal static string RecurrenceEditor_Until {
            get {
                return ResourceManager.GetString("RecurrenceEditor_Until", resourceCulture);
            }
        }

        internal static string RecurrenceEditor_Weekly {
            get {
                return ResourceManager.GetString("RecurrenceEditor_Weekly", resourceCulture);
            }
        }

        /// <summary>
        /// Weekly precedes Weeks because "weekl" sorts before "weeks".
        /// </summary>
        internal static string RecurrenceEditor_Weeks {
            get {
                return ResourceManager.GetString("RecurrenceEditor_Weeks", resourceCulture);
            }
        }

        /// <summary>
        /// YearExpander, Yearly and Years close the RecurrenceEditor_ block, ordered by the letter
        /// after "year" ("e", "l", "s").
        /// </summary>
        internal static string RecurrenceEditor_YearExpander {
            get {
                return ResourceManager.GetString("RecurrenceEditor_YearExpander", resourceCulture);
            }
        }

        internal static string RecurrenceEditor_Yearly {
            get {
                return ResourceManager.GetString("RecurrenceEditor_Yearly", resourceCulture);
            }
        }

        internal static string RecurrenceEditor_Years {
            get {
                return ResourceManager.GetString("RecurrenceEditor_Years", resourceCulture);
            }
        }

        /// <summary>
        /// Rich_Text_Editor uses underscores between its words and is a different key from the
        /// RichTextEditor_ prefix below. It sorts first because "_" sorts before "t".
        /// </summary>
        internal static string Rich_Text_Editor {
            get {
                return ResourceManager.GetString("Rich_Text_Editor", resourceCulture);
            }
        }

        /// <summary>
        /// This begins the RichTextEditor_ block. RichTextEditor_Align precedes Alignments because
        /// it is a prefix of it.
        /// </summary>
        internal static string RichTextEditor_Align {
            get {
                return ResourceManager.GetString("RichTextEditor_Align", resourceCulture);
            }
        }

        internal static string RichTextEditor_Alignments {
            get {
                return ResourceManager.GetString("RichTextEditor_Alignments", resourceCulture);
            }
        }

        /// <summary>
        /// The four AlignmentsDropDown keys (Center, Justify, Left, Right) are separate entries
        /// ordered by their last word.
        /// </summary>
        internal static string RichTextEditor_AlignmentsDropDownCenter {
            get {
                return ResourceManager.GetString("RichTextEditor_AlignmentsDropDownCenter", resourceCulture);
            }
        }

        internal static string RichTextEditor_AlignmentsDropDownJustify {
            get {
                return ResourceManager.GetString("RichTextEditor_AlignmentsDropDownJustify", resourceCulture);
            }
        }

        internal static string RichTextEditor_AlignmentsDropDownLeft {
            get {
                return ResourceManager.GetString("RichTextEditor_AlignmentsDropDownLeft", resourceCulture);
            }
        }

        internal static string RichTextEditor_AlignmentsDropDownRight {
            get {
                return ResourceManager.GetString("RichTextEditor_AlignmentsDropDownRight", resourceCulture);
            }
        }

        /// <summary>
        /// AlternateHeader precedes AltText because "alte" sorts before "altt" when case is
        /// ignored.
        /// </summary>
        internal static string RichTextEditor_AlternateHeader {
            get {
                return ResourceManager.GetString("RichTextEditor_AlternateHeader", resourceCulture);
            }
        }

        internal static string RichTextEditor_AltText {
            get {
                return ResourceManager.GetString("RichTextEditor_AltText", resourceCulture);
            }
        }

        /// <summary>
        /// RichTextEditor_Audio_Display contains a second underscore that is part of the key. It
        /// precedes AudioDeviceUploadMessage because "_" sorts before "d".
        /// </summary>
        internal static string RichTextEditor_Audio_Display {
            get {
                return ResourceManager.GetString("RichTextEditor_Audio_Display", resourceCulture);
            }
        }

        internal static string RichTextEditor_Audio_Remove {
            get {
                return ResourceManager.GetString("RichTextEditor_Audio_Remove", resourceCulture);
            }
        }

        internal static string RichTextEditor_Audio_Replace {
            get {
                return ResourceManager.GetString("RichTextEditor_Audio_Replace", resourceCulture);
            }
        }

        /// <summary>
        /// AudioDeviceUploadMessage and AudioUploadMessage are distinct keys, so each needs its own
        /// resource entry.
        /// </summary>
        internal static string RichTextEditor_AudioDeviceUploadMessage {
            get {
                return ResourceManager.GetString("RichTextEditor_AudioDeviceUploadMessage", resourceCulture);
            }
        }

        internal static string RichTextEditor_AudioUploadMessage {
            get {
                return ResourceManager.GetString("RichTextEditor_AudioUploadMessage", resourceCulture);
            }
        }

        internal static string RichTextEditor_BackgroundColor {
            get {
                return ResourceManager.GetString("RichTextEditor_BackgroundColor", resourceCulture);
            }
        }

        internal static string RichTextEditor_Bold {
            get {
                return ResourceManager.GetString("RichTextEditor_Bold", resourceCulture);
            }
        }

        internal static string RichTextEditor_Browse {
            get {
                return ResourceManager.GetString("RichTextEditor_Browse", resourceCulture);
            }
        }

        /// <summary>
        /// RichTextEditor_BulletFormatList begins a run whose Circle, Disc, None and Square
        /// variants are separate keys, each looked up on its own.
        /// </summary>
        internal static string RichTextEditor_BulletFormatList {
            get {
                return ResourceManager.GetString("RichTextEditor_BulletFormatList", resourceCulture);
            }
        }

        internal static string RichTextEditor_BulletFormatListCircle {
            get {
                return ResourceManager.GetString("RichTextEditor_BulletFormatListCircle", resourceCulture);
            }
        }

        internal static string RichTextEditor_BulletFormatListDisc {
            get {
                return ResourceManager.GetString("RichTextEditor_BulletFormatListDisc", resourceCulture);
            }
        }

        internal static string RichTextEditor_BulletFormatListNone {
            get {
                return ResourceManager.GetString("RichTextEditor_BulletFormatListNone", resourceCulture);
            }
        }

        internal static string RichTextEditor_BulletFormatListSquare {
            get {
                return ResourceManager.GetString("RichTextEditor_BulletFormatListSquare", resourceCulture);
            }
        }

        internal static string RichTextEditor_Caption {
            get {
                return ResourceManager.GetString("RichTextEditor_Caption", resourceCulture);
            }
        }

        /// <summary>
        /// Cellpadding and Cellspacing are spelled here with lower-case "p" and "s". The lookup
        /// uses these literals exactly, even though ordering ignores case.
        /// </summary>
        internal static string RichTextEditor_Cellpadding {
            get {
                return ResourceManager.GetString("RichTextEditor_Cellpadding", resourceCulture);
            }
        }

        internal static string RichTextEditor_Cellspacing {
            get {
                return ResourceManager.GetString("RichTextEditor_Cellspacing", resourceCulture);
            }
        }

        /// <summary>
        /// CleanFormat, ClearAll and ClearFormat are three independent keys. CleanFormat sorts
        /// first because "clean" precedes "clear".
        /// </summary>
        internal static string RichTextEditor_CleanFormat {
            get {
                return ResourceManager.GetString("RichTextEditor_CleanFormat", resourceCulture);
            }
        }

        internal static string RichTextEditor_ClearAll {
            get {
                return ResourceManager.GetString("RichTextEditor_ClearAll", resourceCulture);
            }
        }

        internal static string RichTextEditor_ClearFormat {
            get {
                return ResourceManager.GetString("RichTextEditor_ClearFormat", resourceCulture);
            }
        }

        internal static string RichTextEditor_CodeBlock {
            get {
                return ResourceManager.GetString("RichTextEditor_CodeBlock", resourceCulture);
            }
        }

        internal static string RichTextEditor_Columns {
            get {
                return ResourceManager.GetString("RichTextEditor_Columns", resourceCulture);
            }
        }

        internal static string RichTextEditor_Copy {
            get {
                return ResourceManager.GetString("RichTextEditor_Copy", resourceCulture);
            }
        }

        /// <summary>
        /// CreateLink and CreateTable share the Create stem and sort by their following letter ("l"
        /// before "t").
        /// </summary>
        internal static string RichTextEditor_CreateLink {
            get {
                return ResourceManager.GetString("RichTextEditor_CreateLink", resourceCulture);
            }
        }

        internal static string RichTextEditor_CreateTable {
            get {
                return ResourceManager.GetString("RichTextEditor_CreateTable", resourceCulture);
            }
        }

        internal static string RichTextEditor_Cut {
            get {
                return ResourceManager.GetString("RichTextEditor_Cut", resourceCulture);
            }
        }

        /// <summary>
        /// DeleteColumn and DeleteRow are separate entries, placed by the letter after "Delete".
        /// </summary>
        internal static string RichTextEditor_DeleteColumn {
            get {
                return ResourceManager.GetString("RichTextEditor_DeleteColumn", resourceCulture);
            }
        }

        internal static string RichTextEditor_DeleteRow {
            get {
                return ResourceManager.GetString("RichTextEditor_DeleteRow", resourceCulture);
            }
        }

        /// <summary>
        /// DialogCancel, DialogInsert and DialogUpdate are each fetched separately. A culture
        /// lacking one affects only that property's result.
        /// </summary>
        internal static string RichTextEditor_DialogCancel {
            get {
                return ResourceManager.GetString("RichTextEditor_DialogCancel", resourceCulture);
            }
        }

        internal static string RichTextEditor_DialogInsert {
            get {
                return ResourceManager.GetString("RichTextEditor_DialogInsert", resourceCulture);
            }
        }

        internal static string RichTextEditor_DialogUpdate {
            get {
                return ResourceManager.GetString("RichTextEditor_DialogUpdate", resourceCulture);
            }
        }

        internal static string RichTextEditor_Dimension {
            get {
                return ResourceManager.GetString("RichTextEditor_Dimension", resourceCulture);
            }
        }

        /// <summary>
        /// RichTextEditor_Display follows Dimension ("dim" before "dis") and is a different key
        /// from RichTextEditor_Audio_Display above.
        /// </summary>
        internal static string RichTextEditor_Display {
            get {
                return ResourceManager.GetString("RichTextEditor_Display", resourceCulture);
            }
        }

        internal static string RichTextEditor_EditImageHeader {
            get {
                return ResourceManager.GetString("RichTextEditor_EditImageHeader", resourceCulture);
            }
        }

        internal static string RichTextEditor_EditLink {
            get {
                return ResourceManager.GetString("RichTextEditor_EditLink", resourceCulture);
            }
        }

        /// <summary>
        /// EmbedUrl and EmbedVideoUploadMessage are distinct keys ordered by the letter after
        /// "Embed".
        /// </summary>
        internal static string RichTextEditor_EmbedUrl {
            get {
                return ResourceManager.GetString("RichTextEditor_EmbedUrl", resourceCulture);
            }
        }

        internal static string RichTextEditor_EmbedVideoUploadMessage {
            get {
                return ResourceManager.GetString("RichTextEditor_EmbedVideoUploadMessage", resourceCulture);
            }
        }

        internal static string RichTextEditor_FontColor {
            get {
                return ResourceManager.GetString("RichTextEditor_FontColor", resourceCulture);
            }
        }

        /// <summary>
        /// RichTextEditor_FontName precedes the FontName keys that carry a suffix because it is a
        /// prefix of all of them.
        /// </summary>
        internal static string RichTextEditor_FontName {
            get {
                return ResourceManager.GetString("RichTextEditor_FontName", resourceCulture);
            }
        }

        /// <summary>
        /// Each FontName variant (Arial, Georgia, Impact, SegoeUI, Tahoma, TimesNewRoman, Verdana)
        /// has its own key, in alphabetical order of the suffix.
        /// </summary>
        internal static string RichTextEditor_FontNameArial {
            get {
                return ResourceManager.GetString("RichTextEditor_FontNameArial", resourceCulture);
            }
        }

        internal static string RichTextEditor_FontNameGeorgia {
            get {
                return ResourceManager.GetString("RichTextEditor_FontNameGeorgia", resourceCulture);
            }
        }

        internal static string RichTextEditor_FontNameImpact {
            get {
                return ResourceManager.GetString("RichTextEditor_FontNameImpact", resourceCulture);
            }
        }

        internal static string RichTextEditor_FontNameSegoeUI {
            get {
                return ResourceManager.GetString("RichTextEditor_FontNameSegoeUI", resourceCulture);
            }
        }

        internal static string RichTextEditor_FontNameTahoma {
            get {
                return ResourceManager.GetString("RichTextEditor_FontNameTahoma", resourceCulture);
            }
        }

        internal static string RichTextEditor_FontNameTimesNewRoman {
            get {
                return ResourceManager.GetString("RichTextEditor_FontNameTimesNewRoman", resourceCulture);
            }
        }

        internal static string RichTextEditor_FontNameVerdana {
            get {
                return ResourceManager.GetString("RichTextEditor_FontNameVerdana", resourceCulture);
            }
        }

        /// <summary>
        /// FontSize follows the FontName run because "fontn" sorts before "fonts".
        /// </summary>
        internal static string RichTextEditor_FontSize {
            get {
                return ResourceManager.GetString("RichTextEditor_FontSize", resourceCulture);
            }
        }

        /// <summary>
        /// FormatPainter precedes Formats because "formatp" sorts before "formats".
        /// </summary>
        internal static string RichTextEditor_FormatPainter {
            get {
                return ResourceManager.GetString("RichTextEditor_FormatPainter", resourceCulture);
            }
        }

        internal static string RichTextEditor_Formats {
            get {
                return ResourceManager.GetString("RichTextEditor_Formats", resourceCulture);
            }
        }

        /// <summary>
        /// FormatsDropDownCode sorts ahead of the Heading keys because "c" precedes "h".
        /// </summary>
        internal static string RichTextEditor_FormatsDropDownCode {
            get {
                return ResourceManager.GetString("RichTextEditor_FormatsDropDownCode", resourceCulture);
            }
        }

        /// <summary>
        /// The six Heading keys differ only in their final digit, which is part of the literal key.
        /// Each needs its own resource entry.
        /// </summary>
        internal static string RichTextEditor_FormatsDropDownHeading1 {
            get {
                return ResourceManager.GetString("RichTextEditor_FormatsDropDownHeading1", resourceCulture);
            }
        }

        internal static string RichTextEditor_FormatsDropDownHeading2 {
            get {
                return ResourceManager.GetString("RichTextEditor_FormatsDropDownHeading2", resourceCulture);
            }
        }

        internal static string RichTextEditor_FormatsDropDownHeading3 {
            get {
                return ResourceManager.GetString("RichTextEditor_FormatsDropDownHeading3", resourceCulture);
            }
        }

        internal static string RichTextEditor_FormatsDropDownHeading4 {
            get {
                return ResourceManager.GetString("RichTextEditor_FormatsDropDownHeading4", resourceCulture);
            }
        }

        internal static string RichTextEditor_FormatsDropDownHeading5 {
            get {
                return ResourceManager.GetString("RichTextEditor_FormatsDropDownHeading5", resourceCulture);
            }
        }

        /// <summary>
        /// FormatsDropDownHeading6 is the last key in this part of the class. A new RichTextEditor_
        /// key sorting after it would be placed below this property.
        /// </summary>
        internal static string RichTextEditor_FormatsDropDownHeading6 {
            get {
                return ResourceManager.GetString("RichTextEditor_FormatsDropDownHeading6", resourceCulture);
            }
        }
    }
}
