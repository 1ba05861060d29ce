namespace Blazor.UI.RCL.LocalizationResources {
    using System;


    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    internal partial class SfResources {

        /// <summary>
        ///   Looks up a localized string similar to New Event.
        /// </summary>
        internal static string Schedule_NewEvent {
            get {
                return ResourceManager.GetString("Schedule_NewEvent", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to next.
        /// </summary>
        internal static string Schedule_next {
            get {
                return ResourceManager.GetString("Schedule_next", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to No.
        /// </summary>
        internal static string Schedule_No {
            get {
                return ResourceManager.GetString("Schedule_No", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to No Events.
        /// </summary>
        internal static string Schedule_NoEvents {
            get {
                return ResourceManager.GetString("Schedule_NoEvents", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to No Records.
        /// </summary>
        internal static string Schedule_NoRecords {
            get {
                return ResourceManager.GetString("Schedule_NoRecords", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to (No Title).
        /// </summary>
        internal static string Schedule_NoTitle {
            get {
                return ResourceManager.GetString("Schedule_NoTitle", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to occurrence.
        /// </summary>
        internal static string Schedule_Occurrence {
            get {
                return ResourceManager.GetString("Schedule_Occurrence", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Ok.
        /// </summary>
        internal static string Schedule_Ok {
            get {
                return ResourceManager.GetString("Schedule_Ok", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to previous.
        /// </summary>
        internal static string Schedule_Previous {
            get {
                return ResourceManager.GetString("Schedule_Previous", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Recurrence.
        /// </summary>
        internal static string Schedule_Recurrence {
            get {
                return ResourceManager.GetString("Schedule_Recurrence", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Recurring Event.
        /// </summary>
        internal static string Schedule_RecurringEvent {
            get {
                return ResourceManager.GetString("Schedule_RecurringEvent", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Repeat.
        /// </summary>
        internal static string Schedule_Repeat {
            get {
                return ResourceManager.GetString("Schedule_Repeat", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Repeats.
        /// </summary>
        internal static string Schedule_Repeats {
            get {
                return ResourceManager.GetString("Schedule_Repeats", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The Start Time and End Time cannot be the same..
        /// </summary>
        internal static string Schedule_SameDayAlert {
            get {
                return ResourceManager.GetString("Schedule_SameDayAlert", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Save.
        /// </summary>
        internal static string Schedule_Save {
            get {
                return ResourceManager.GetString("Schedule_Save", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Save.
        /// </summary>
        internal static string Schedule_SaveButton {
            get {
                return ResourceManager.GetString("Schedule_SaveButton", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Search timezone.
        /// </summary>
        internal static string Schedule_SearchTimezone {
            get {
                return ResourceManager.GetString("Schedule_SearchTimezone", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to items selected.
        /// </summary>
        internal static string Schedule_SelectedItems {
            get {
                return ResourceManager.GetString("Schedule_SelectedItems", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Series.
        /// </summary>
        internal static string Schedule_Series {
            get {
                return ResourceManager.GetString("Schedule_Series", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to This change affects the recurrence pattern of the series..
        /// </summary>
        internal static string Schedule_SeriesChangeAlert {
            get {
                return ResourceManager.GetString("Schedule_SeriesChangeAlert", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Showing events until.
        /// </summary>
        internal static string Schedule_ShowingEventsUntil {
            get {
                return ResourceManager.GetString("Schedule_ShowingEventsUntil", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Starts.
        /// </summary>
        internal static string Schedule_Start {
            get {
                return ResourceManager.GetString("Schedule_Start", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to End time should be greater than Start time.
        /// </summary>
        internal static string Schedule_StartEndError {
            get {
                return ResourceManager.GetString("Schedule_StartEndError", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Start Time.
        /// </summary>
        internal static string Schedule_StartTime {
            get {
                return ResourceManager.GetString("Schedule_StartTime", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Start timezone.
        /// </summary>
        internal static string Schedule_StartTimezone {
            get {
                return ResourceManager.GetString("Schedule_StartTimezone", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Summary.
        /// </summary>
        internal static string Schedule_Subject {
            get {
                return ResourceManager.GetString("Schedule_Subject", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Day.
        /// </summary>
        internal static string Schedule_TimelineDay {
            get {
                return ResourceManager.GetString("Schedule_TimelineDay", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Month.
        /// </summary>
        internal static string Schedule_TimelineMonth {
            get {
                return ResourceManager.GetString("Schedule_TimelineMonth", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Week.
        /// </summary>
        internal static string Schedule_TimelineWeek {
            get {
                return ResourceManager.GetString("Schedule_TimelineWeek", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Work Week.
        /// </summary>
        internal static string Schedule_TimelineWorkWeek {
            get {
                return ResourceManager.GetString("Schedule_TimelineWorkWeek", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Year.
        /// </summary>
        internal static string Schedule_TimelineYear {
            get {
                return ResourceManager.GetString("Schedule_TimelineYear", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Timezone.
        /// </summary>
        internal static string Schedule_Timezone {
            get {
                return ResourceManager.GetString("Schedule_Timezone", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Title.
        /// </summary>
        internal static string Schedule_Title {
            get {
                return ResourceManager.GetString("Schedule_Title", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Today.
        /// </summary>
        internal static string Schedule_Today {
            get {
                return ResourceManager.GetString("Schedule_Today", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Week.
        /// </summary>
        internal static string Schedule_Week {
            get {
                return ResourceManager.GetString("Schedule_Week", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Week Agenda.
        /// </summary>
        internal static string Schedule_WeekAgenda {
            get {
                return ResourceManager.GetString("Schedule_WeekAgenda", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Working Hours.
        /// </summary>
        internal static string Schedule_WorkWeek {
            get {
                return ResourceManager.GetString("Schedule_WorkWeek", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to WorWork Week Agenda.
        /// </summary>
        internal static string Schedule_WorkWeekAgenda {
            get {
                return ResourceManager.GetString("Schedule_WorkWeekAgenda", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Selected pattern is not valid, please select valid pattern.
        /// </summary>
        internal static string Schedule_WrongPattern {
            get {
                return ResourceManager.GetString("Schedule_WrongPattern", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Year.
        /// </summary>
        internal static string Schedule_Year {
            get {
                return ResourceManager.GetString("Schedule_Year", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Yes.
        /// </summary>
        internal static string Schedule_Yes {
            get {
                return ResourceManager.GetString("Schedule_Yes", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Loading....
        /// </summary>
        internal static string Skeleton_Label {
            get {
                return ResourceManager.GetString("Skeleton_Label", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Decrement.
        /// </summary>
        internal static string Slider_DecrementTitle {
            get {
                return ResourceManager.GetString("Slider_DecrementTitle", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Increment.
        /// </summary>
        internal static string Slider_IncrementTitle {
            get {
                return ResourceManager.GetString("Slider_IncrementTitle", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The voice recording was stopped due to the user stopped speaking for a while or the voice recording was stopped because the user device has been changed.
        /// </summary>
        internal static string SpeechToText_Aborted_Error {
            get {
                return ResourceManager.GetString("SpeechToText_Aborted_Error", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Audio capturing failed due to a Microphone issue. Make sure that your Microphone is working well..
        /// </summary>
        internal static string SpeechToText_AudioCapture_Error {
            get {
                return ResourceManager.GetString("SpeechToText_AudioCapture_Error", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Something went wrong and the voice recognition failed..
        /// </summary>
        internal static string SpeechToText_Default_Error {
            get {
                return ResourceManager.GetString("SpeechToText_Default_Error", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Network connection is not available.
        /// </summary>
        internal static string SpeechToText_Network_Error {
            get {
                return ResourceManager.GetString("SpeechToText_Network_Error", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to No Speech was detected by the service..
        /// </summary>
        internal static string SpeechToText_NoSpeech_Error {
            get {
                return ResourceManager.GetString("SpeechToText_NoSpeech_Error", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Microphone access was denied..
        /// </summary>
        internal static string SpeechToText_NotAllowed_Error {
            get {
                return ResourceManager.GetString("SpeechToText_NotAllowed_Error", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Service access was denied..
        /// </summary>
        internal static string SpeechToText_ServiceNotAllowed_Error {
            get {
                return ResourceManager.GetString("SpeechToText_ServiceNotAllowed_Error", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Press to Start.
        /// </summary>
        internal static string SpeechToText_Start_AriaLabel {
            get {
                return ResourceManager.GetString("SpeechToText_Start_AriaLabel", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Press to Start.
        /// </summary>
        internal static string SpeechToText_Start_TooltipText {
            get {
                return ResourceManager.GetString("SpeechToText_Start_TooltipText", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Press to Stop.
        /// </summary>
        internal static string SpeechToText_Stop_AriaLabel {
            get {
                return ResourceManager.GetString("SpeechToText_Stop_AriaLabel", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Press to Stop.
        /// </summary>
        internal static string SpeechToText_Stop_TooltipText {
            get {
                return ResourceManager.GetString("SpeechToText_Stop_TooltipText", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The SpeechRecognition feature is not supported in your browser. Kindly use the supported browsers.
        /// </summary>
        internal static string SpeechToText_UnsupportedBrowser_Error {
            get {
                return ResourceManager.GetString("SpeechToText_UnsupportedBrowser_Error", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Click here to view more options.
        /// </summary>
        internal static string SplitButton {
            get {
                return ResourceManager.GetString("SplitButton", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Returns the absolute value of a number, a number without its sign..
        /// </summary>
        internal static string Spreadsheet_ABS {
            get {
                return ResourceManager.GetString("Spreadsheet_ABS", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Returns the inverse cosine of a number..
        /// </summary>
        internal static string Spreadsheet_ACOS {
            get {
                return ResourceManager.GetString("Spreadsheet_ACOS", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Returns the inverse hyperbolic cosine of a number..
        /// </summary>
        internal static string Spreadsheet_ACOSH {
            get {
                return ResourceManager.GetString("Spreadsheet_ACOSH", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Add Data Validation.
        /// </summary>
        internal static string Spreadsheet_AddCurrentSelectionFilter {
            get {
                return ResourceManager.GetString("Spreadsheet_AddCurrentSelectionFilter", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Add Range.
        /// </summary>
        internal static string Spreadsheet_AddRange {
            get {
                return ResourceManager.GetString("Spreadsheet_AddRange", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Creates a reference to a cell in a worksheet, as text..
        /// </summary>
        internal static string Spreadsheet_ADDRESS {
            get {
                return ResourceManager.GetString("Spreadsheet_ADDRESS", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to All Users.
        /// </summary>
        internal static string Spreadsheet_AllUsers {
            get {
                return ResourceManager.GetString("Spreadsheet_AllUsers", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Returns TRUE if all its arguments are true or FALSE if any of its arguments are false. The AND function is a logical function..
        /// </summary>
        internal static string Spreadsheet_AND {
            get {
                return ResourceManager.GetString("Spreadsheet_AND", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Performs a logical conjunction on the evaluation of its arguments, returning TRUE if all arguments are logically true, or FALSE if any argument is logically false..
        /// </summary>
        internal static string Spreadsheet_ANDFormula {
            get {
                return ResourceManager.GetString("Spreadsheet_ANDFormula", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Returns the number of areas in a reference..
        /// </summary>
        internal static string Spreadsheet_AREAS {
            get {
                return ResourceManager.GetString("Spreadsheet_AREAS", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Returns a single text value from an array.
        /// </summary>
        internal static string Spreadsheet_ARRAYTOTEXT {
            get {
                return ResourceManager.GetString("Spreadsheet_ARRAYTOTEXT", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Sort ascending.
        /// </summary>
        internal static string Spreadsheet_ASC {
            get {
                return ResourceManager.GetString("Spreadsheet_ASC", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Returns the arc-sine of a number, given as a number between -PI()/2 and PI()/2..
        /// </summary>
        internal static string Spreadsheet_ASIN {
            get {
                return ResourceManager.GetString("Spreadsheet_ASIN", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Returns the arc-hyperbolic-sine of a number, given as a number between -PI()/2 and PI()/2..
        /// </summary>
        internal static string Spreadsheet_ASINH {
            get {
                return ResourceManager.GetString("Spreadsheet_ASINH", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Returns the arc-tangent of a number, given as a number between -PI()/2 and PI()/2..
        /// </summary>
        internal static string Spreadsheet_ATAN {
            get {
                return ResourceManager.GetString("Spreadsheet_ATAN", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Returns the arc-tangent (angle) of a specific (x,y) coordinate pair, returned in radians between -PI() and PI()..
        /// </summary>
        internal static string Spreadsheet_ATAN2 {
            get {
                return ResourceManager.GetString("Spreadsheet_ATAN2", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Returns the inverse hyperbolic tangent of a number..
        /// </summary>
        internal static string Spreadsheet_ATANH {
            get {
                return ResourceManager.GetString("Spreadsheet_ATANH", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Automatic.
        /// </summary>
        internal static string Spreadsheet_Automatic {
            get {
                return ResourceManager.GetString("Spreadsheet_Automatic", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Returns the average of the absolute deviations of data points from their mean..
        /// </summary>
        internal static string Spreadsheet_AVEDEV {
            get {
                return ResourceManager.GetString("Spreadsheet_AVEDEV", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Returns the average (arithmetic mean) of its arguments, which can be numbers or names, arrays, or references that contain numbers..
        /// </summary>
        internal static string Spreadsheet_AVERAGE {
            get {
                return ResourceManager.GetString("Spreadsheet_AVERAGE", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Returns the average of its arguments, including numbers, text, and logical values..
        /// </summary>
        internal static string Spreadsheet_AVERAGEA {
            get {
                return ResourceManager.GetString("Spreadsheet_AVERAGEA", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Returns the average (arithmetic mean) of all cells in a range that meet a given criteria..
        /// </summary>
        internal static string Spreadsheet_AVERAGEIF {
            get {
                return ResourceManager.GetString("Spreadsheet_AVERAGEIF", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Returns the average (arithmetic mean) of all of the cells in a range that meet multiple criteria..
        /// </summary>
        internal static string Spreadsheet_AVERAGEIFS {
            get {
                return ResourceManager.GetString("Spreadsheet_AVERAGEIFS", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Bkcolor.
        /// </summary>
        internal static string Spreadsheet_BackgroundColor {
            get {
                return ResourceManager.GetString("Spreadsheet_BackgroundColor", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Returns the modified Bessel function In(x)..
        /// </summary>
        internal static string Spreadsheet_BESSELI {
            get {
                return ResourceManager.GetString("Spreadsheet_BESSELI", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Returns the Bessel function Jn(x)..
        /// </summary>
        internal static string Spreadsheet_BESSELJ {
            get {
                return ResourceManager.GetString("Spreadsheet_BESSELJ", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Returns the modified Bessel function Kn(x)..
        /// </summary>
        internal static string Spreadsheet_BESSELK {
            get {
                return ResourceManager.GetString("Spreadsheet_BESSELK", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Returns the Bessel function Yn(x)..
        /// </summary>
        internal static string Spreadsheet_BESSELY {
            get {
                return ResourceManager.GetString("Spreadsheet_BESSELY", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Between.
        /// </summary>
        internal static string Spreadsheet_Between {
            get {
                return ResourceManager.GetString("Spreadsheet_Between", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Converts a binary number (0-9) to a decimal number..
        /// </summary>
        internal static string Spreadsheet_BIN2DEC {
            get {
                return ResourceManager.GetString("Spreadsheet_BIN2DEC", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Converts a binary number (10-bit, binary = 1,111,111,111 = decimal 1,023) to a hexadecimal (0-9,A-F) number..
        /// </summary>
        internal static string Spreadsheet_BIN2HEX {
            get {
                return ResourceManager.GetString("Spreadsheet_BIN2HEX", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Converts a binary number (10-bit, binary = 1,111,111,111 = decimal 1,023) to an octal (0-7) number..
        /// </summary>
        internal static string Spreadsheet_BIN2OCT {
            get {
                return ResourceManager.GetString("Spreadsheet_BIN2OCT", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Returns the individual term binomial distribution probability. Use BINOM.DIST in analyzing a fixed number of tests or trials with binary outcomes..
        /// </summary>
        internal static string Spreadsheet_BINOMDIST {
            get {
                return ResourceManager.GetString("Spreadsheet_BINOMDIST", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Blanks.
        /// </summary>
        internal static string Spreadsheet_Blanks {
            get {
                return ResourceManager.GetString("Spreadsheet_Blanks", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Bold.
        /// </summary>
        internal static string Spreadsheet_Bold {
            get {
                return ResourceManager.GetString("Spreadsheet_Bold", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The model should have atleast one sheet..
        /// </summary>
        internal static string Spreadsheet_BookError {
            get {
                return ResourceManager.GetString("Spreadsheet_BookError", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Applies a calculation to each column in an array and returns an array of results..
        /// </summary>
        internal static string Spreadsheet_BYCOL {
            get {
                return ResourceManager.GetString("Spreadsheet_BYCOL", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Applies a calculation to each row in an array and returns an array of results..
        /// </summary>
        internal static string Spreadsheet_BYROW {
            get {
                return ResourceManager.GetString("Spreadsheet_BYROW", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Calculate.
        /// </summary>
        internal static string Spreadsheet_Calculatebook {
            get {
                return ResourceManager.GetString("Spreadsheet_Calculatebook", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Calculate Sheet.
        /// </summary>
        internal static string Spreadsheet_CalculateSheet {
            get {
                return ResourceManager.GetString("Spreadsheet_CalculateSheet", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Calculation Options.
        /// </summary>
        internal static string Spreadsheet_CalculationOption {
            get {
                return ResourceManager.GetString("Spreadsheet_CalculationOption", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Cancel.
        /// </summary>
        internal static string Spreadsheet_Cancel {
            get {
                return ResourceManager.GetString("Spreadsheet_Cancel", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Rounds a number to the nearest multiple..
        /// </summary>
        internal static string Spreadsheet_CEILING {
            get {
                return ResourceManager.GetString("Spreadsheet_CEILING", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Returns information about formatting, location, or contents of a cell..
        /// </summary>
        internal static string Spreadsheet_CELL {
            get {
                return ResourceManager.GetString("Spreadsheet_CELL", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Cell Reference.
        /// </summary>
        internal static string Spreadsheet_CellReference {
            get {
                return ResourceManager.GetString("Spreadsheet_CellReference", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Returns the character specified by a number..
        /// </summary>
        internal static string Spreadsheet_CHAR {
            get {
                return ResourceManager.GetString("Spreadsheet_CHAR", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Returns the one-tailed probability of the chi-squared distribution..
        /// </summary>
        internal static string Spreadsheet_CHIDIST {
            get {
                return ResourceManager.GetString("Spreadsheet_CHIDIST", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Returns the inverse of the one-tailed probability of the chi-squared distribution..
        /// </summary>
        internal static string Spreadsheet_CHIINV {
            get {
                return ResourceManager.GetString("Spreadsheet_CHIINV", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Returns the test for independence. CHITEST returns the value from the chi-squared (??) distribution for the statistic and the appropriate degrees of freedom..
        /// </summary>
        internal static string Spreadsheet_CHITEST {
            get {
                return ResourceManager.GetString("Spreadsheet_CHITEST", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Returns a value from a list of values that you specify..
        /// </summary>
        internal static string Spreadsheet_CHOOSE {
            get {
                return ResourceManager.GetString("Spreadsheet_CHOOSE", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Returns the specified columns from an array..
        /// </summary>
        internal static string Spreadsheet_CHOOSECOLS {
            get {
                return ResourceManager.GetString("Spreadsheet_CHOOSECOLS", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Returns the specified rows from an array..
        /// </summary>
        internal static string Spreadsheet_CHOOSEROWS {
            get {
                return ResourceManager.GetString("Spreadsheet_CHOOSEROWS", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Removes all nonprintable characters from text..
        /// </summary>
        internal static string Spreadsheet_CLEAN {
            get {
                return ResourceManager.GetString("Spreadsheet_CLEAN", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Clear.
        /// </summary>
        internal static string Spreadsheet_Clear {
            get {
                return ResourceManager.GetString("Spreadsheet_Clear", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Clear All.
        /// </summary>
        internal static string Spreadsheet_ClearAll {
            get {
                return ResourceManager.GetString("Spreadsheet_ClearAll", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Clear Content.
        /// </summary>
        internal static string Spreadsheet_ClearContents {
            get {
                return ResourceManager.GetString("Spreadsheet_ClearContents", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Clear Filter.
        /// </summary>
        internal static string Spreadsheet_ClearFilter {
            get {
                return ResourceManager.GetString("Spreadsheet_ClearFilter", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Clear Filter From.
        /// </summary>
        internal static string Spreadsheet_ClearFilterFrom {
            get {
                return ResourceManager.GetString("Spreadsheet_ClearFilterFrom", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Clear Formats.
        /// </summary>
        internal static string Spreadsheet_ClearFormats {
            get {
                return ResourceManager.GetString("Spreadsheet_ClearFormats", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Clear Hyperlinks.
        /// </summary>
        internal static string Spreadsheet_ClearHyperlinks {
            get {
                return ResourceManager.GetString("Spreadsheet_ClearHyperlinks", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Returns the numeric code for the first character in a text string..
        /// </summary>
        internal static string Spreadsheet_CODE {
            get {
                return ResourceManager.GetString("Spreadsheet_CODE", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Collapse Formula Bar.
        /// </summary>
        internal static string Spreadsheet_CollapseFormulaBar {
            get {
                return ResourceManager.GetString("Spreadsheet_CollapseFormulaBar", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Collapse Ribbon.
        /// </summary>
        internal static string Spreadsheet_CollapseRibbonTab {
            get {
                return ResourceManager.GetString("Spreadsheet_CollapseRibbonTab", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Returns the column number of a cell or range reference..
        /// </summary>
        internal static string Spreadsheet_COLUMN {
            get {
                return ResourceManager.GetString("Spreadsheet_COLUMN", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Returns the number of columns in a reference..
        /// </summary>
        internal static string Spreadsheet_COLUMNS {
            get {
                return ResourceManager.GetString("Spreadsheet_COLUMNS", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Returns the number of combinations for a given number of objects..
        /// </summary>
        internal static string Spreadsheet_COMBIN {
            get {
                return ResourceManager.GetString("Spreadsheet_COMBIN", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Converts real and imaginary coefficients into a complex number..
        /// </summary>
        internal static string Spreadsheet_COMPLEX {
            get {
                return ResourceManager.GetString("Spreadsheet_COMPLEX", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Combines the text from multiple ranges and strings..
        /// </summary>
        internal static string Spreadsheet_CONCAT {
            get {
                return ResourceManager.GetString("Spreadsheet_CONCAT", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Joins several text strings into one text string..
        /// </summary>
        internal static string Spreadsheet_CONCATENATE {
            get {
                return ResourceManager.GetString("Spreadsheet_CONCATENATE", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Returns the confidence interval for a population mean..
        /// </summary>
        internal static string Spreadsheet_CONFIDENCE {
            get {
                return ResourceManager.GetString("Spreadsheet_CONFIDENCE", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Confirm Password:.
        /// </summary>
        internal static string Spreadsheet_ConfirmPassword {
            get {
                return ResourceManager.GetString("Spreadsheet_ConfirmPassword", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Contains.
        /// </summary>
        internal static string Spreadsheet_Contains {
            get {
                return ResourceManager.GetString("Spreadsheet_Contains", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Converts a number from one measurement system to another..
        /// </summary>
        internal static string Spreadsheet_CONVERT {
            get {
                return ResourceManager.GetString("Spreadsheet_CONVERT", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Copy.
        /// </summary>
        internal static string Spreadsheet_Copy {
            get {
                return ResourceManager.GetString("Spreadsheet_Copy", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Cut Copy Options.
        /// </summary>
        internal static string Spreadsheet_CopyCut {
            get {
                return ResourceManager.GetString("Spreadsheet_CopyCut", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Returns the correlation coefficient between two data sets..
        /// </summary>
        internal static string Spreadsheet_CORREL {
            get {
                return ResourceManager.GetString("Spreadsheet_CORREL", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Returns the cosine of a number..
        /// </summary>
        internal static string Spreadsheet_COS {
            get {
                return ResourceManager.GetString("Spreadsheet_COS", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Returns the hyperbolic cosine of a number..
        /// </summary>
        internal static string Spreadsheet_COSH {
            get {
                return ResourceManager.GetString("Spreadsheet_COSH", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Counts the number of cells that contain numbers, and counts numbers within the list of arguments..
        /// </summary>
        internal static string Spreadsheet_COUNT {
            get {
                return ResourceManager.GetString("Spreadsheet_COUNT", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Counts the number of cells that are not empty and the values within the list of arguments..
        /// </summary>
        internal static string Spreadsheet_COUNTA {
            get {
                return ResourceManager.GetString("Spreadsheet_COUNTA", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Counts the number of empty cells within a range.
        /// </summary>
        internal static string Spreadsheet_COUNTBLANK {
            get {
                return ResourceManager.GetString("Spreadsheet_COUNTBLANK", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Counts the number of cells within a range that meet a single criteria..
        /// </summary>
        internal static string Spreadsheet_COUNTIF {
            get {
                return ResourceManager.GetString("Spreadsheet_COUNTIF", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Returns covariance, the average of the products of paired deviations..
        /// </summary>
        internal static string Spreadsheet_COVAR {
            get {
                return ResourceManager.GetString("Spreadsheet_COVAR", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Returns the smallest value for which the cumulative binomial distribution is greater than or equal to a criterion value..
        /// </summary>
        internal static string Spreadsheet_CRITBINOM {
            get {
                return ResourceManager.GetString("Spreadsheet_CRITBINOM", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Returns the cumulative interest paid between two periods. This function is affected by changes to the interpolation property..
        /// </summary>
        internal static string Spreadsheet_CUMIPMT {
            get {
                return ResourceManager.GetString("Spreadsheet_CUMIPMT", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Returns the cumulative principal paid on a loan between two periods. This function is affected by changes to the interpolation property..
        /// </summary>
        internal static string Spreadsheet_CUMPRINC {
            get {
                return ResourceManager.GetString("Spreadsheet_CUMPRINC", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Custom Filter.
        /// </summary>
        internal static string Spreadsheet_CustomFilter {
            get {
                return ResourceManager.GetString("Spreadsheet_CustomFilter", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Enter value.
        /// </summary>
        internal static string Spreadsheet_CustomFilterDatePlaceHolder {
            get {
                return ResourceManager.GetString("Spreadsheet_CustomFilterDatePlaceHolder", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Cut.
        /// </summary>
        internal static string Spreadsheet_Cut {
            get {
                return ResourceManager.GetString("Spreadsheet_Cut", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Returns the serial number of a particular date..
        /// </summary>
        internal static string Spreadsheet_DATE {
            get {
                return ResourceManager.GetString("Spreadsheet_DATE", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Date Filters.
        /// </summary>
        internal static string Spreadsheet_DateFilter {
            get {
                return ResourceManager.GetString("Spreadsheet_DateFilter", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to DateTime Filters.
        /// </summary>
        internal static string Spreadsheet_DateTimeFilter {
            get {
                return ResourceManager.GetString("Spreadsheet_DateTimeFilter", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Converts a date in the form of text to a serial number..
        /// </summary>
        internal static string Spreadsheet_DATEVALUE {
            get {
                return ResourceManager.GetString("Spreadsheet_DATEVALUE", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Converts a serial number to a day of the month..
        /// </summary>
        internal static string Spreadsheet_DAY {
            get {
                return ResourceManager.GetString("Spreadsheet_DAY", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Calculates the number of days between two dates based on a year of 360 days..
        /// </summary>
        internal static string Spreadsheet_DAYS360 {
            get {
                return ResourceManager.GetString("Spreadsheet_DAYS360", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Returns the depreciation of an asset for a specified period using the fixed-declining balance method..
        /// </summary>
        internal static string Spreadsheet_DB {
            get {
                return ResourceManager.GetString("Spreadsheet_DB", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Returns the depreciation of an asset for a specified period using the double-declining balance method or some other method that you specify..
        /// </summary>
        internal static string Spreadsheet_DDB {
            get {
                return ResourceManager.GetString("Spreadsheet_DDB", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Converts a decimal number to binary..
        /// </summary>
        internal static string Spreadsheet_DEC2BIN {
            get {
                return ResourceManager.GetString("Spreadsheet_DEC2BIN", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Converts a decimal number to octal..
        /// </summary>
        internal static string Spreadsheet_DEC2OCT {
            get {
                return ResourceManager.GetString("Spreadsheet_DEC2OCT", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Converts a decimal number to hexadecimal..
        /// </summary>
        internal static string Spreadsheet_DECHEX {
            get {
                return ResourceManager.GetString("Spreadsheet_DECHEX", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Converts radians to degrees..
        /// </summary>
        internal static string Spreadsheet_DEGREES {
            get {
                return ResourceManager.GetString("Spreadsheet_DEGREES", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Delete.
        /// </summary>
        internal static string Spreadsheet_Delete {
            get {
                return ResourceManager.GetString("Spreadsheet_Delete", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Delete Sheet.
        /// </summary>
        internal static string Spreadsheet_DeleteSheet {
            get {
                return ResourceManager.GetString("Spreadsheet_DeleteSheet", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Are you sure you want to delete &#39;{0}&#39;?.
        /// </summary>
        internal static string Spreadsheet_DeleteWarning {
            get {
                return ResourceManager.GetString("Spreadsheet_DeleteWarning", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Tests whether two values are equal. Returns 1 if number1 = number2; returns 0 otherwise..
        /// </summary>
        internal static string Spreadsheet_DELTA {
            get {
                return ResourceManager.GetString("Spreadsheet_DELTA", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Description.
        /// </summary>
        internal static string Spreadsheet_Description {
            get {
                return ResourceManager.GetString("Spreadsheet_Description", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Returns the sum of squares of deviations..
        /// </summary>
        internal static string Spreadsheet_DEVSQ {
            get {
                return ResourceManager.GetString("Spreadsheet_DEVSQ", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Returns the discount rate for a security..
        /// </summary>
        internal static string Spreadsheet_DISC {
            get {
                return ResourceManager.GetString("Spreadsheet_DISC", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Does not contain.
        /// </summary>
        internal static string Spreadsheet_DoesNotContain {
            get {
                return ResourceManager.GetString("Spreadsheet_DoesNotContain", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Does not end with.
        /// </summary>
        internal static string Spreadsheet_DoesNotEndWith {
            get {
                return ResourceManager.GetString("Spreadsheet_DoesNotEndWith", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Does not start with.
        /// </summary>
        internal static string Spreadsheet_DoesNotStartWith {
            get {
                return ResourceManager.GetString("Spreadsheet_DoesNotStartWith", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Converts a number to text, using the $ (dollar) currency format..
        /// </summary>
        internal static string Spreadsheet_DOLLAR {
            get {
                return ResourceManager.GetString("Spreadsheet_DOLLAR", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Converts a dollar price, expressed as a fraction, into a dollar price, expressed as a decimal number..
        /// </summary>
        internal static string Spreadsheet_DOLLARDE {
            get {
                return ResourceManager.GetString("Spreadsheet_DOLLARDE", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Converts a dollar price, expressed as a decimal number, into a dollar price, expressed as a fraction..
        /// </summary>
        internal static string Spreadsheet_DOLLARFR {
            get {
                return ResourceManager.GetString("Spreadsheet_DOLLARFR", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Duplicate.
        /// </summary>
        internal static string Spreadsheet_Duplicate {
            get {
                return ResourceManager.GetString("Spreadsheet_Duplicate", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Returns the annual duration of a security with periodic interest payments..
        /// </summary>
        internal static string Spreadsheet_DURATION {
            get {
                return ResourceManager.GetString("Spreadsheet_DURATION", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Returns the serial number of the date that is the indicated number of months before or after the start date. Use EDATE to calculate maturity dates or due dates that fall on the same day of the month as the date of issue..
        /// </summary>
        internal static string Spreadsheet_EDATE {
            get {
                return ResourceManager.GetString("Spreadsheet_EDATE", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Edit Hyperlink.
        /// </summary>
        internal static string Spreadsheet_EditHyperlink {
            get {
                return ResourceManager.GetString("Spreadsheet_EditHyperlink", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Edit Link.
        /// </summary>
        internal static string Spreadsheet_EditLink {
            get {
                return ResourceManager.GetString("Spreadsheet_EditLink", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Returns the annual effective interest rate, given the nominal interest rate and the number of compounding periods per year..
        /// </summary>
        internal static string Spreadsheet_EFFECT {
            get {
                return ResourceManager.GetString("Spreadsheet_EFFECT", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Ends with.
        /// </summary>
        internal static string Spreadsheet_EndsWith {
            get {
                return ResourceManager.GetString("Spreadsheet_EndsWith", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Enter sheet name.
        /// </summary>
        internal static string Spreadsheet_EnterName {
            get {
                return ResourceManager.GetString("Spreadsheet_EnterName", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Enter password.
        /// </summary>
        internal static string Spreadsheet_EnterPassword {
            get {
                return ResourceManager.GetString("Spreadsheet_EnterPassword", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Enter name.
        /// </summary>
        internal static string Spreadsheet_EnterRangeName {
            get {
                return ResourceManager.GetString("Spreadsheet_EnterRangeName", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Enter value.
        /// </summary>
        internal static string Spreadsheet_EnterValue {
            get {
                return ResourceManager.GetString("Spreadsheet_EnterValue", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Returns the serial number for the last day of the month before or after a specified number of months..
        /// </summary>
        internal static string Spreadsheet_EOMONTH {
            get {
                return ResourceManager.GetString("Spreadsheet_EOMONTH", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Equal.
        /// </summary>
        internal static string Spreadsheet_Equal {
            get {
                return ResourceManager.GetString("Spreadsheet_Equal", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Returns the error function..
        /// </summary>
        internal static string Spreadsheet_ERF {
            get {
                return ResourceManager.GetString("Spreadsheet_ERF", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Returns the complementary error function..
        /// </summary>
        internal static string Spreadsheet_ERFC {
            get {
                return ResourceManager.GetString("Spreadsheet_ERFC", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Returns a number corresponding to an error type..
        /// </summary>
        internal static string Spreadsheet_ERRORTYPE {
            get {
                return ResourceManager.GetString("Spreadsheet_ERRORTYPE", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Rounds a number up to the nearest even integer..
        /// </summary>
        internal static string Spreadsheet_EVEN {
            get {
                return ResourceManager.GetString("Spreadsheet_EVEN", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Checks to see if two text values are identical..
        /// </summary>
        internal static string Spreadsheet_EXACT {
            get {
                return ResourceManager.GetString("Spreadsheet_EXACT", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Excel Export.
        /// </summary>
        internal static string Spreadsheet_ExcelExport {
            get {
                return ResourceManager.GetString("Spreadsheet_ExcelExport", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Returns e raised to the power of a given number..
        /// </summary>
        internal static string Spreadsheet_EXP {
            get {
                return ResourceManager.GetString("Spreadsheet_EXP", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Expand Formula Bar.
        /// </summary>
        internal static string Spreadsheet_ExpandFormulaBar {
            get {
                return ResourceManager.GetString("Spreadsheet_ExpandFormulaBar", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Expand Ribbon.
        /// </summary>
        internal static string Spreadsheet_ExpandRibbonTab {
            get {
                return ResourceManager.GetString("Spreadsheet_ExpandRibbonTab", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Returns the result of the exponential distribution..
        /// </summary>
        internal static string Spreadsheet_EXPONDIST {
            get {
                return ResourceManager.GetString("Spreadsheet_EXPONDIST", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Returns the factorial of a number..
        /// </summary>
        internal static string Spreadsheet_FACT {
            get {
                return ResourceManager.GetString("Spreadsheet_FACT", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Returns the double factorial of a number..
        /// </summary>
        internal static string Spreadsheet_FACTDOUBLE {
            get {
                return ResourceManager.GetString("Spreadsheet_FACTDOUBLE", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Returns the logical value FALSE..
        /// </summary>
        internal static string Spreadsheet_FALSE {
            get {
                return ResourceManager.GetString("Spreadsheet_FALSE", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Returns the one-tailed F probability distribution..
        /// </summary>
        internal static string Spreadsheet_FDIST {
            get {
                return ResourceManager.GetString("Spreadsheet_FDIST", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to File.
        /// </summary>
        internal static string Spreadsheet_File {
            get {
                return ResourceManager.GetString("Spreadsheet_File", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to File name.
        /// </summary>
        internal static string Spreadsheet_FileName {
            get {
                return ResourceManager.GetString("Spreadsheet_FileName", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Filtering and sorting options.
        /// </summary>
        internal static string Spreadsheet_Filter {
            get {
                return ResourceManager.GetString("Spreadsheet_Filter", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Filter by Selected Cell&#39;s Value.
        /// </summary>
        internal static string Spreadsheet_FilterByCellValue {
            get {
                return ResourceManager.GetString("Spreadsheet_FilterByCellValue", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Filter Operator.
        /// </summary>
        internal static string Spreadsheet_FilterOperator {
            get {
                return ResourceManager.GetString("Spreadsheet_FilterOperator", resourceCulture);
            }
        }
    }
}
