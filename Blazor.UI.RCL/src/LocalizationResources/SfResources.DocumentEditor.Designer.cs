namespace Blazor.UI.RCL.LocalizationResources {
    internal partial class SfResources {
        
        /// <summary>
        ///   Returns the string, overriding the CurrentUICulture.
        /// </summary>
        internal static string DocumentEditor_EvenPageHeader {
            get {
                return ResourceManager.GetString("DocumentEditor_EvenPageHeader", resourceCulture);
            }
        }

        internal static string DocumentEditor_Everyone {
            get {
                return ResourceManager.GetString("DocumentEditor_Everyone", resourceCulture);
            }
        }

        internal static string DocumentEditor_Exactly {
            get {
                return ResourceManager.GetString("DocumentEditor_Exactly", resourceCulture);
            }
        }

        internal static string DocumentEditor_ExceptionsOptional {
            get {
                return ResourceManager.GetString("DocumentEditor_ExceptionsOptional", resourceCulture);
            }
        }

        internal static string DocumentEditor_Executive {
            get {
                return ResourceManager.GetString("DocumentEditor_Executive", resourceCulture);
            }
        }

        internal static string DocumentEditor_FieldSettings {
            get {
                return ResourceManager.GetString("DocumentEditor_FieldSettings", resourceCulture);
            }
        }
  
        internal static string DocumentEditor_FileName {
            get {
                return ResourceManager.GetString("DocumentEditor_FileName", resourceCulture);
            }
        }

        internal static string DocumentEditor_Fill {
            get {
                return ResourceManager.GetString("DocumentEditor_Fill", resourceCulture);
            }
        }

        internal static string DocumentEditor_FillInEnabled {
            get {
                return ResourceManager.GetString("DocumentEditor_FillInEnabled", resourceCulture);
            }
        }

        internal static string DocumentEditor_Find {
            get {
                return ResourceManager.GetString("DocumentEditor_Find", resourceCulture);
            }
        }

        internal static string DocumentEditor_FindNextRegionICanEdit {
            get {
                return ResourceManager.GetString("DocumentEditor_FindNextRegionICanEdit", resourceCulture);
            }
        }

        internal static string DocumentEditor_FirstCapital {
            get {
                return ResourceManager.GetString("DocumentEditor_FirstCapital", resourceCulture);
            }
        }

        internal static string DocumentEditor_FirstLine {
            get {
                return ResourceManager.GetString("DocumentEditor_FirstLine", resourceCulture);
            }
        }

        internal static string DocumentEditor_FirstLineIndent {
            get {
                return ResourceManager.GetString("DocumentEditor_FirstLineIndent", resourceCulture);
            }
        }

        internal static string DocumentEditor_FirstPageFooter {
            get {
                return ResourceManager.GetString("DocumentEditor_FirstPageFooter", resourceCulture);
            }
        }
  
        internal static string DocumentEditor_FirstPageHeader {
            get {
                return ResourceManager.GetString("DocumentEditor_FirstPageHeader", resourceCulture);
            }
        }

        internal static string DocumentEditor_FixedColumnWidth {
            get {
                return ResourceManager.GetString("DocumentEditor_FixedColumnWidth", resourceCulture);
            }
        }

        internal static string DocumentEditor_FollowNumberWith {
            get {
                return ResourceManager.GetString("DocumentEditor_FollowNumberWith", resourceCulture);
            }
        }

        internal static string DocumentEditor_Font {
            get {
                return ResourceManager.GetString("DocumentEditor_Font", resourceCulture);
            }
        }

        internal static string DocumentEditor_FontColor {
            get {
                return ResourceManager.GetString("DocumentEditor_FontColor", resourceCulture);
            }
        }

        internal static string DocumentEditor_FontStyle {
            get {
                return ResourceManager.GetString("DocumentEditor_FontStyle", resourceCulture);
            }
        }

        internal static string DocumentEditor_Footer {
            get {
                return ResourceManager.GetString("DocumentEditor_Footer", resourceCulture);
            }
        }

        internal static string DocumentEditor_ForEast {
            get {
                return ResourceManager.GetString("DocumentEditor_ForEast", resourceCulture);
            }
        }

        internal static string DocumentEditor_Format {
            get {
                return ResourceManager.GetString("DocumentEditor_Format", resourceCulture);
            }
        }

        internal static string DocumentEditor_Formatting {
            get {
                return ResourceManager.GetString("DocumentEditor_Formatting", resourceCulture);
            }
        }

        internal static string DocumentEditor_FormattingRestrictions {
            get {
                return ResourceManager.GetString("DocumentEditor_FormattingRestrictions", resourceCulture);
            }
        }

        internal static string DocumentEditor_FormatType {
            get {
                return ResourceManager.GetString("DocumentEditor_FormatType", resourceCulture);
            }
        }

        internal static string DocumentEditor_FormFieldsOnly {
            get {
                return ResourceManager.GetString("DocumentEditor_FormFieldsOnly", resourceCulture);
            }
        }

        internal static string DocumentEditor_FromEdge {
            get {
                return ResourceManager.GetString("DocumentEditor_FromEdge", resourceCulture);
            }
        }
  
        internal static string DocumentEditor_General {
            get {
                return ResourceManager.GetString("DocumentEditor_General", resourceCulture);
            }
        }

        internal static string DocumentEditor_GoTo {
            get {
                return ResourceManager.GetString("DocumentEditor_GoTo", resourceCulture);
            }
        }

        internal static string DocumentEditor_Hanging {
            get {
                return ResourceManager.GetString("DocumentEditor_Hanging", resourceCulture);
            }
        }

        internal static string DocumentEditor_HangingIndent {
            get {
                return ResourceManager.GetString("DocumentEditor_HangingIndent", resourceCulture);
            }
        }

        internal static string DocumentEditor_Header {
            get {
                return ResourceManager.GetString("DocumentEditor_Header", resourceCulture);
            }
        }

        internal static string DocumentEditor_Heading {
            get {
                return ResourceManager.GetString("DocumentEditor_Heading", resourceCulture);
            }
        }

        internal static string DocumentEditor_Heading1 {
            get {
                return ResourceManager.GetString("DocumentEditor_Heading1", resourceCulture);
            }
        }

        internal static string DocumentEditor_Heading2 {
            get {
                return ResourceManager.GetString("DocumentEditor_Heading2", resourceCulture);
            }
        }

        internal static string DocumentEditor_Heading3 {
            get {
                return ResourceManager.GetString("DocumentEditor_Heading3", resourceCulture);
            }
        }

        internal static string DocumentEditor_Heading4 {
            get {
                return ResourceManager.GetString("DocumentEditor_Heading4", resourceCulture);
            }
        }

        internal static string DocumentEditor_Heading5 {
            get {
                return ResourceManager.GetString("DocumentEditor_Heading5", resourceCulture);
            }
        }

        internal static string DocumentEditor_Heading6 {
            get {
                return ResourceManager.GetString("DocumentEditor_Heading6", resourceCulture);
            }
        }

        internal static string DocumentEditor_Heading7 {
            get {
                return ResourceManager.GetString("DocumentEditor_Heading7", resourceCulture);
            }
        }

        internal static string DocumentEditor_Heading8 {
            get {
                return ResourceManager.GetString("DocumentEditor_Heading8", resourceCulture);
            }
        }

        internal static string DocumentEditor_Heading9 {
            get {
                return ResourceManager.GetString("DocumentEditor_Heading9", resourceCulture);
            }
        }

        internal static string DocumentEditor_Headings {
            get {
                return ResourceManager.GetString("DocumentEditor_Headings", resourceCulture);
            }
        }

        internal static string DocumentEditor_Height {
            get {
                return ResourceManager.GetString("DocumentEditor_Height", resourceCulture);
            }
        }

        internal static string DocumentEditor_HighlightTheRegionsICanEdit {
            get {
                return ResourceManager.GetString("DocumentEditor_HighlightTheRegionsICanEdit", resourceCulture);
            }
        }

        internal static string DocumentEditor_Hyperlink {
            get {
                return ResourceManager.GetString("DocumentEditor_Hyperlink", resourceCulture);
            }
        }

        internal static string DocumentEditor_Ignore {
            get {
                return ResourceManager.GetString("DocumentEditor_Ignore", resourceCulture);
            }
        }

        internal static string DocumentEditor_IgnoreAll {
            get {
                return ResourceManager.GetString("DocumentEditor_IgnoreAll", resourceCulture);
            }
        }

        internal static string DocumentEditor_Indentation {
            get {
                return ResourceManager.GetString("DocumentEditor_Indentation", resourceCulture);
            }
        }

        internal static string DocumentEditor_IndentFromLeft {
            get {
                return ResourceManager.GetString("DocumentEditor_IndentFromLeft", resourceCulture);
            }
        }

        internal static string DocumentEditor_IndentFromRight {
            get {
                return ResourceManager.GetString("DocumentEditor_IndentFromRight", resourceCulture);
            }
        }

        internal static string DocumentEditor_IndentsAndSpacing {
            get {
                return ResourceManager.GetString("DocumentEditor_IndentsAndSpacing", resourceCulture);
            }
        }

        internal static string DocumentEditor_Information {
            get {
                return ResourceManager.GetString("DocumentEditor_Information", resourceCulture);
            }
        }

        internal static string DocumentEditor_Insert {
            get {
                return ResourceManager.GetString("DocumentEditor_Insert", resourceCulture);
            }
        }

        internal static string DocumentEditor_InsertAbove {
            get {
                return ResourceManager.GetString("DocumentEditor_InsertAbove", resourceCulture);
            }
        }

        internal static string DocumentEditor_InsertBelow {
            get {
                return ResourceManager.GetString("DocumentEditor_InsertBelow", resourceCulture);
            }
        }

        internal static string DocumentEditor_Inserted {
            get {
                return ResourceManager.GetString("DocumentEditor_Inserted", resourceCulture);
            }
        }

        internal static string DocumentEditor_InsertHyperlink {
            get {
                return ResourceManager.GetString("DocumentEditor_InsertHyperlink", resourceCulture);
            }
        }

        internal static string DocumentEditor_InsertLeft {
            get {
                return ResourceManager.GetString("DocumentEditor_InsertLeft", resourceCulture);
            }
        }

        internal static string DocumentEditor_InsertRight {
            get {
                return ResourceManager.GetString("DocumentEditor_InsertRight", resourceCulture);
            }
        }

        internal static string DocumentEditor_InsertTable {
            get {
                return ResourceManager.GetString("DocumentEditor_InsertTable", resourceCulture);
            }
        }

        internal static string DocumentEditor_Inset {
            get {
                return ResourceManager.GetString("DocumentEditor_Inset", resourceCulture);
            }
        }

        internal static string DocumentEditor_Instances {
            get {
                return ResourceManager.GetString("DocumentEditor_Instances", resourceCulture);
            }
        }

        internal static string DocumentEditor_InvalidFile {
            get {
                return ResourceManager.GetString("DocumentEditor_InvalidFile", resourceCulture);
            }
        }

        internal static string DocumentEditor_Italic {
            get {
                return ResourceManager.GetString("DocumentEditor_Italic", resourceCulture);
            }
        }

        internal static string DocumentEditor_ItemsInDropDownList {
            get {
                return ResourceManager.GetString("DocumentEditor_ItemsInDropDownList", resourceCulture);
            }
        }
  
        internal static string DocumentEditor_Justify {
            get {
                return ResourceManager.GetString("DocumentEditor_Justify", resourceCulture);
            }
        }

        internal static string DocumentEditor_KeepLinesTogether {
            get {
                return ResourceManager.GetString("DocumentEditor_KeepLinesTogether", resourceCulture);
            }
        }

        internal static string DocumentEditor_KeepSource {
            get {
                return ResourceManager.GetString("DocumentEditor_KeepSource", resourceCulture);
            }
        }

        internal static string DocumentEditor_KeepSourceFormatting {
            get {
                return ResourceManager.GetString("DocumentEditor_KeepSourceFormatting", resourceCulture);
            }
        }
  
        internal static string DocumentEditor_KeepWithNext {
            get {
                return ResourceManager.GetString("DocumentEditor_KeepWithNext", resourceCulture);
            }
        }

        internal static string DocumentEditor_Landscape {
            get {
                return ResourceManager.GetString("DocumentEditor_Landscape", resourceCulture);
            }
        }

        internal static string DocumentEditor_Layout {
            get {
                return ResourceManager.GetString("DocumentEditor_Layout", resourceCulture);
            }
        }

        internal static string DocumentEditor_LeadingZero {
            get {
                return ResourceManager.GetString("DocumentEditor_LeadingZero", resourceCulture);
            }
        }

        internal static string DocumentEditor_Left {
            get {
                return ResourceManager.GetString("DocumentEditor_Left", resourceCulture);
            }
        }

        internal static string DocumentEditor_LeftIndent {
            get {
                return ResourceManager.GetString("DocumentEditor_LeftIndent", resourceCulture);
            }
        }

        internal static string DocumentEditor_LeftMargin {
            get {
                return ResourceManager.GetString("DocumentEditor_LeftMargin", resourceCulture);
            }
        }

        internal static string DocumentEditor_LeftTab {
            get {
                return ResourceManager.GetString("DocumentEditor_LeftTab", resourceCulture);
            }
        }

        internal static string DocumentEditor_LeftToRight {
            get {
                return ResourceManager.GetString("DocumentEditor_LeftToRight", resourceCulture);
            }
        }

        internal static string DocumentEditor_Legal {
            get {
                return ResourceManager.GetString("DocumentEditor_Legal", resourceCulture);
            }
        }

        internal static string DocumentEditor_Letter {
            get {
                return ResourceManager.GetString("DocumentEditor_Letter", resourceCulture);
            }
        }
  
        internal static string DocumentEditor_Level {
            get {
                return ResourceManager.GetString("DocumentEditor_Level", resourceCulture);
            }
        }

        internal static string DocumentEditor_Level1 {
            get {
                return ResourceManager.GetString("DocumentEditor_Level1", resourceCulture);
            }
        }

        internal static string DocumentEditor_Level2 {
            get {
                return ResourceManager.GetString("DocumentEditor_Level2", resourceCulture);
            }
        }

        internal static string DocumentEditor_Level3 {
            get {
                return ResourceManager.GetString("DocumentEditor_Level3", resourceCulture);
            }
        }

        internal static string DocumentEditor_Level4 {
            get {
                return ResourceManager.GetString("DocumentEditor_Level4", resourceCulture);
            }
        }

        internal static string DocumentEditor_Level5 {
            get {
                return ResourceManager.GetString("DocumentEditor_Level5", resourceCulture);
            }
        }

        internal static string DocumentEditor_Level6 {
            get {
                return ResourceManager.GetString("DocumentEditor_Level6", resourceCulture);
            }
        }

        internal static string DocumentEditor_Level7 {
            get {
                return ResourceManager.GetString("DocumentEditor_Level7", resourceCulture);
            }
        }

        internal static string DocumentEditor_Level8 {
            get {
                return ResourceManager.GetString("DocumentEditor_Level8", resourceCulture);
            }
        }

        internal static string DocumentEditor_Level9 {
            get {
                return ResourceManager.GetString("DocumentEditor_Level9", resourceCulture);
            }
        }

        internal static string DocumentEditor_LineAndBreakPage {
            get {
                return ResourceManager.GetString("DocumentEditor_LineAndBreakPage", resourceCulture);
            }
        }
  
        internal static string DocumentEditor_LineBetweenColumn {
            get {
                return ResourceManager.GetString("DocumentEditor_LineBetweenColumn", resourceCulture);
            }
        }
  
        internal static string DocumentEditor_LineSpacing {
            get {
                return ResourceManager.GetString("DocumentEditor_LineSpacing", resourceCulture);
            }
        }
  
        internal static string DocumentEditor_LinkedStyle {
            get {
                return ResourceManager.GetString("DocumentEditor_LinkedStyle", resourceCulture);
            }
        }

        internal static string DocumentEditor_ListLevel {
            get {
                return ResourceManager.GetString("DocumentEditor_ListLevel", resourceCulture);
            }
        }

        internal static string DocumentEditor_ListParagraph {
            get {
                return ResourceManager.GetString("DocumentEditor_ListParagraph", resourceCulture);
            }
        }
  
        internal static string DocumentEditor_Lowercase {
            get {
                return ResourceManager.GetString("DocumentEditor_Lowercase", resourceCulture);
            }
        }

        internal static string DocumentEditor_LowLetter {
            get {
                return ResourceManager.GetString("DocumentEditor_LowLetter", resourceCulture);
            }
        }

        internal static string DocumentEditor_LowRoman {
            get {
                return ResourceManager.GetString("DocumentEditor_LowRoman", resourceCulture);
            }
        }
  
        internal static string DocumentEditor_Margin {
            get {
                return ResourceManager.GetString("DocumentEditor_Margin", resourceCulture);
            }
        }
  
        internal static string DocumentEditor_MatchCase {
            get {
                return ResourceManager.GetString("DocumentEditor_MatchCase", resourceCulture);
            }
        }

        internal static string DocumentEditor_MatchDestinationFormatting {
            get {
                return ResourceManager.GetString("DocumentEditor_MatchDestinationFormatting", resourceCulture);
            }
        }

        internal static string DocumentEditor_MaximumLength {
            get {
                return ResourceManager.GetString("DocumentEditor_MaximumLength", resourceCulture);
            }
        }

        internal static string DocumentEditor_MeasureIn {
            get {
                return ResourceManager.GetString("DocumentEditor_MeasureIn", resourceCulture);
            }
        }

        internal static string DocumentEditor_MergeCells {
            get {
                return ResourceManager.GetString("DocumentEditor_MergeCells", resourceCulture);
            }
        }

        internal static string DocumentEditor_MergeTrack {
            get {
                return ResourceManager.GetString("DocumentEditor_MergeTrack", resourceCulture);
            }
        }

        internal static string DocumentEditor_Modify {
            get {
                return ResourceManager.GetString("DocumentEditor_Modify", resourceCulture);
            }
        }

        internal static string DocumentEditor_ModifyStyle {
            get {
                return ResourceManager.GetString("DocumentEditor_ModifyStyle", resourceCulture);
            }
        }

        internal static string DocumentEditor_More {
            get {
                return ResourceManager.GetString("DocumentEditor_More", resourceCulture);
            }
        }

        internal static string DocumentEditor_MoreOptions {
            get {
                return ResourceManager.GetString("DocumentEditor_MoreOptions", resourceCulture);
            }
        }

        internal static string DocumentEditor_MoreUsers {
            get {
                return ResourceManager.GetString("DocumentEditor_MoreUsers", resourceCulture);
            }
        }

        internal static string DocumentEditor_MoveFrom {
            get {
                return ResourceManager.GetString("DocumentEditor_MoveFrom", resourceCulture);
            }
        }

        internal static string DocumentEditor_MoveTableColumn {
            get {
                return ResourceManager.GetString("DocumentEditor_MoveTableColumn", resourceCulture);
            }
        }

        internal static string DocumentEditor_MoveTo {
            get {
                return ResourceManager.GetString("DocumentEditor_MoveTo", resourceCulture);
            }
        }
  
        internal static string DocumentEditor_Multiple {
            get {
                return ResourceManager.GetString("DocumentEditor_Multiple", resourceCulture);
            }
        }

        internal static string DocumentEditor_Name {
            get {
                return ResourceManager.GetString("DocumentEditor_Name", resourceCulture);
            }
        }

        internal static string DocumentEditor_Navigation {
            get {
                return ResourceManager.GetString("DocumentEditor_Navigation", resourceCulture);
            }
        }

        internal static string DocumentEditor_New {
            get {
                return ResourceManager.GetString("DocumentEditor_New", resourceCulture);
            }
        }

        internal static string DocumentEditor_NewComment {
            get {
                return ResourceManager.GetString("DocumentEditor_NewComment", resourceCulture);
            }
        }

        internal static string DocumentEditor_NextChanges {
            get {
                return ResourceManager.GetString("DocumentEditor_NextChanges", resourceCulture);
            }
        }

        internal static string DocumentEditor_NextComment {
            get {
                return ResourceManager.GetString("DocumentEditor_NextComment", resourceCulture);
            }
        }

        internal static string DocumentEditor_NoBookmarksFound {
            get {
                return ResourceManager.GetString("DocumentEditor_NoBookmarksFound", resourceCulture);
            }
        }

        internal static string DocumentEditor_NoChanges {
            get {
                return ResourceManager.GetString("DocumentEditor_NoChanges", resourceCulture);
            }
        }

        internal static string DocumentEditor_NoCommentsInThisDocument {
            get {
                return ResourceManager.GetString("DocumentEditor_NoCommentsInThisDocument", resourceCulture);
            }
        }

        internal static string DocumentEditor_NoHeadings {
            get {
                return ResourceManager.GetString("DocumentEditor_NoHeadings", resourceCulture);
            }
        }
  
        internal static string DocumentEditor_NoMatches {
            get {
                return ResourceManager.GetString("DocumentEditor_NoMatches", resourceCulture);
            }
        }

        internal static string DocumentEditor_None {
            get {
                return ResourceManager.GetString("DocumentEditor_None", resourceCulture);
            }
        }

        internal static string DocumentEditor_NoRestart {
            get {
                return ResourceManager.GetString("DocumentEditor_NoRestart", resourceCulture);
            }
        }

        internal static string DocumentEditor_Normal {
            get {
                return ResourceManager.GetString("DocumentEditor_Normal", resourceCulture);
            }
        }

        internal static string DocumentEditor_NotChecked {
            get {
                return ResourceManager.GetString("DocumentEditor_NotChecked", resourceCulture);
            }
        }

        internal static string DocumentEditor_Nothing {
            get {
                return ResourceManager.GetString("DocumentEditor_Nothing", resourceCulture);
            }
        }
  
        internal static string DocumentEditor_Number {
            get {
                return ResourceManager.GetString("DocumentEditor_Number", resourceCulture);
            }
        }

        internal static string DocumentEditor_NumberFormat {
            get {
                return ResourceManager.GetString("DocumentEditor_NumberFormat", resourceCulture);
            }
        }

        internal static string DocumentEditor_Numbering {
            get {
                return ResourceManager.GetString("DocumentEditor_Numbering", resourceCulture);
            }
        }

        internal static string DocumentEditor_NumberingAndBullets {
            get {
                return ResourceManager.GetString("DocumentEditor_NumberingAndBullets", resourceCulture);
            }
        }

        internal static string DocumentEditor_NumberOfColumns {
            get {
                return ResourceManager.GetString("DocumentEditor_NumberOfColumns", resourceCulture);
            }
        }

        internal static string DocumentEditor_NumberOfRows {
            get {
                return ResourceManager.GetString("DocumentEditor_NumberOfRows", resourceCulture);
            }
        }

        internal static string DocumentEditor_NumberStyleForThisLevel {
            get {
                return ResourceManager.GetString("DocumentEditor_NumberStyleForThisLevel", resourceCulture);
            }
        }

        internal static string DocumentEditor_OddPageFooter {
            get {
                return ResourceManager.GetString("DocumentEditor_OddPageFooter", resourceCulture);
            }
        }
  
        internal static string DocumentEditor_OddPageHeader {
            get {
                return ResourceManager.GetString("DocumentEditor_OddPageHeader", resourceCulture);
            }
        }

        internal static string DocumentEditor_Of {
            get {
                return ResourceManager.GetString("DocumentEditor_Of", resourceCulture);
            }
        }

        internal static string DocumentEditor_Ok {
            get {
                return ResourceManager.GetString("DocumentEditor_Ok", resourceCulture);
            }
        }

        internal static string DocumentEditor_One {
            get {
                return ResourceManager.GetString("DocumentEditor_One", resourceCulture);
            }
        }

        internal static string DocumentEditor_OpenHyperlink {
            get {
                return ResourceManager.GetString("DocumentEditor_OpenHyperlink", resourceCulture);
            }
        }
  
        internal static string DocumentEditor_Options {
            get {
                return ResourceManager.GetString("DocumentEditor_Options", resourceCulture);
            }
        }
  
        internal static string DocumentEditor_Ordinal {
            get {
                return ResourceManager.GetString("DocumentEditor_Ordinal", resourceCulture);
            }
        }
  
        internal static string DocumentEditor_OrdinalText {
            get {
                return ResourceManager.GetString("DocumentEditor_OrdinalText", resourceCulture);
            }
        }
  
        internal static string DocumentEditor_Orientation {
            get {
                return ResourceManager.GetString("DocumentEditor_Orientation", resourceCulture);
            }
        }

        internal static string DocumentEditor_OutlineLevel {
            get {
                return ResourceManager.GetString("DocumentEditor_OutlineLevel", resourceCulture);
            }
        }

        internal static string DocumentEditor_OutlineLevels {
            get {
                return ResourceManager.GetString("DocumentEditor_OutlineLevels", resourceCulture);
            }
        }

        internal static string DocumentEditor_Outset {
            get {
                return ResourceManager.GetString("DocumentEditor_Outset", resourceCulture);
            }
        }
  
        internal static string DocumentEditor_PageBreak {
            get {
                return ResourceManager.GetString("DocumentEditor_PageBreak", resourceCulture);
            }
        }

        internal static string DocumentEditor_PageSetup {
            get {
                return ResourceManager.GetString("DocumentEditor_PageSetup", resourceCulture);
            }
        }

        internal static string DocumentEditor_Pagination {
            get {
                return ResourceManager.GetString("DocumentEditor_Pagination", resourceCulture);
            }
        }

        internal static string DocumentEditor_Paper {
            get {
                return ResourceManager.GetString("DocumentEditor_Paper", resourceCulture);
            }
        }

        internal static string DocumentEditor_Paragraph {
            get {
                return ResourceManager.GetString("DocumentEditor_Paragraph", resourceCulture);
            }
        }

        internal static string DocumentEditor_Password {
            get {
                return ResourceManager.GetString("DocumentEditor_Password", resourceCulture);
            }
        }

        internal static string DocumentEditor_PasswordMismatch {
            get {
                return ResourceManager.GetString("DocumentEditor_PasswordMismatch", resourceCulture);
            }
        }

        internal static string DocumentEditor_Paste {
            get {
                return ResourceManager.GetString("DocumentEditor_Paste", resourceCulture);
            }
        }

        internal static string DocumentEditor_PasteCheckBoxContentDialog {
            get {
                return ResourceManager.GetString("DocumentEditor_PasteCheckBoxContentDialog", resourceCulture);
            }
        }
  
        internal static string DocumentEditor_PasteContentDialog {
            get {
                return ResourceManager.GetString("DocumentEditor_PasteContentDialog", resourceCulture);
            }
        }
  
        internal static string DocumentEditor_Percent {
            get {
                return ResourceManager.GetString("DocumentEditor_Percent", resourceCulture);
            }
        }

        internal static string DocumentEditor_Points {
            get {
                return ResourceManager.GetString("DocumentEditor_Points", resourceCulture);
            }
        }

        internal static string DocumentEditor_Portrait {
            get {
                return ResourceManager.GetString("DocumentEditor_Portrait", resourceCulture);
            }
        }

        internal static string DocumentEditor_Position {
            get {
                return ResourceManager.GetString("DocumentEditor_Position", resourceCulture);
            }
        }

        internal static string DocumentEditor_Post {
            get {
                return ResourceManager.GetString("DocumentEditor_Post", resourceCulture);
            }
        }

        internal static string DocumentEditor_PreferredWidth {
            get {
                return ResourceManager.GetString("DocumentEditor_PreferredWidth", resourceCulture);
            }
        }
  
        internal static string DocumentEditor_Presets {
            get {
                return ResourceManager.GetString("DocumentEditor_Presets", resourceCulture);
            }
        }

        internal static string DocumentEditor_Preview {
            get {
                return ResourceManager.GetString("DocumentEditor_Preview", resourceCulture);
            }
        }

        internal static string DocumentEditor_PreviousChanges {
            get {
                return ResourceManager.GetString("DocumentEditor_PreviousChanges", resourceCulture);
            }
        }

        internal static string DocumentEditor_PreviousComment {
            get {
                return ResourceManager.GetString("DocumentEditor_PreviousComment", resourceCulture);
            }
        }

        internal static string DocumentEditor_Properties {
            get {
                return ResourceManager.GetString("DocumentEditor_Properties", resourceCulture);
            }
        }

        internal static string DocumentEditor_ProtectedDocument {
            get {
                return ResourceManager.GetString("DocumentEditor_ProtectedDocument", resourceCulture);
            }
        }

        internal static string DocumentEditor_Px {
            get {
                return ResourceManager.GetString("DocumentEditor_Px", resourceCulture);
            }
        }

        internal static string DocumentEditor_ReadOnly {
            get {
                return ResourceManager.GetString("DocumentEditor_ReadOnly", resourceCulture);
            }
        }

        internal static string DocumentEditor_ReadOnlyProtection {
            get {
                return ResourceManager.GetString("DocumentEditor_ReadOnlyProtection", resourceCulture);
            }
        }

        internal static string DocumentEditor_ReenterNewPasswordToConfirm {
            get {
                return ResourceManager.GetString("DocumentEditor_ReenterNewPasswordToConfirm", resourceCulture);
            }
        }

        internal static string DocumentEditor_Regular {
            get {
                return ResourceManager.GetString("DocumentEditor_Regular", resourceCulture);
            }
        }

        internal static string DocumentEditor_RegularText {
            get {
                return ResourceManager.GetString("DocumentEditor_RegularText", resourceCulture);
            }
        }

        internal static string DocumentEditor_Reject {
            get {
                return ResourceManager.GetString("DocumentEditor_Reject", resourceCulture);
            }
        }

        internal static string DocumentEditor_RejectAll {
            get {
                return ResourceManager.GetString("DocumentEditor_RejectAll", resourceCulture);
            }
        }

        internal static string DocumentEditor_RejectChanges {
            get {
                return ResourceManager.GetString("DocumentEditor_RejectChanges", resourceCulture);
            }
        }

        internal static string DocumentEditor_REMOVE {
            get {
                return ResourceManager.GetString("DocumentEditor_REMOVE", resourceCulture);
            }
        }

        internal static string DocumentEditor_RemoveHyperlink {
            get {
                return ResourceManager.GetString("DocumentEditor_RemoveHyperlink", resourceCulture);
            }
        }

        internal static string DocumentEditor_Reopen {
            get {
                return ResourceManager.GetString("DocumentEditor_Reopen", resourceCulture);
            }
        }

        internal static string DocumentEditor_RepeatAsHeaderRowAtTheTopOfEachPage {
            get {
                return ResourceManager.GetString("DocumentEditor_RepeatAsHeaderRowAtTheTopOfEachPage", resourceCulture);
            }
        }

        internal static string DocumentEditor_Replace {
            get {
                return ResourceManager.GetString("DocumentEditor_Replace", resourceCulture);
            }
        }

        internal static string DocumentEditor_ReplaceAll {
            get {
                return ResourceManager.GetString("DocumentEditor_ReplaceAll", resourceCulture);
            }
        }

        internal static string DocumentEditor_ReplaceWith {
            get {
                return ResourceManager.GetString("DocumentEditor_ReplaceWith", resourceCulture);
            }
        }

        internal static string DocumentEditor_Reply {
            get {
                return ResourceManager.GetString("DocumentEditor_Reply", resourceCulture);
            }
        }

        internal static string DocumentEditor_Reset {
            get {
                return ResourceManager.GetString("DocumentEditor_Reset", resourceCulture);
            }
        }

        internal static string DocumentEditor_Resolve {
            get {
                return ResourceManager.GetString("DocumentEditor_Resolve", resourceCulture);
            }
        }

        internal static string DocumentEditor_RestartAt {
            get {
                return ResourceManager.GetString("DocumentEditor_RestartAt", resourceCulture);
            }
        }

        internal static string DocumentEditor_RestartListAfter {
            get {
                return ResourceManager.GetString("DocumentEditor_RestartListAfter", resourceCulture);
            }
        }

        internal static string DocumentEditor_RestrictEditing {
            get {
                return ResourceManager.GetString("DocumentEditor_RestrictEditing", resourceCulture);
            }
        }

        internal static string DocumentEditor_Result {
            get {
                return ResourceManager.GetString("DocumentEditor_Result", resourceCulture);
            }
        }

        internal static string DocumentEditor_Results {
            get {
                return ResourceManager.GetString("DocumentEditor_Results", resourceCulture);
            }
        }
    }
}
