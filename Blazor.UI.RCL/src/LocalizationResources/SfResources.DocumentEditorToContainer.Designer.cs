namespace Blazor.UI.RCL.LocalizationResources {
    internal partial class SfResources {
        
        internal static string DocumentEditor_RevisionsOnly {
            get {
                return ResourceManager.GetString("DocumentEditor_RevisionsOnly", resourceCulture);
            }
        }
        
        internal static string DocumentEditor_Right {
            get {
                return ResourceManager.GetString("DocumentEditor_Right", resourceCulture);
            }
        }
        
        internal static string DocumentEditor_RightAlignPageNumbers {
            get {
                return ResourceManager.GetString("DocumentEditor_RightAlignPageNumbers", resourceCulture);
            }
        }
        
        internal static string DocumentEditor_RightIndent {
            get {
                return ResourceManager.GetString("DocumentEditor_RightIndent", resourceCulture);
            }
        }
        
        internal static string DocumentEditor_RightMargin {
            get {
                return ResourceManager.GetString("DocumentEditor_RightMargin", resourceCulture);
            }
        }
        
        internal static string DocumentEditor_RightTab {
            get {
                return ResourceManager.GetString("DocumentEditor_RightTab", resourceCulture);
            }
        }
        
        internal static string DocumentEditor_RightToLeft {
            get {
                return ResourceManager.GetString("DocumentEditor_RightToLeft", resourceCulture);
            }
        }
        
        internal static string DocumentEditor_Row {
            get {
                return ResourceManager.GetString("DocumentEditor_Row", resourceCulture);
            }
        }
        
        internal static string DocumentEditor_RowHeightIs {
            get {
                return ResourceManager.GetString("DocumentEditor_RowHeightIs", resourceCulture);
            }
        }
        
        internal static string DocumentEditor_RowRange {
            get {
                return ResourceManager.GetString("DocumentEditor_RowRange", resourceCulture);
            }
        }
        
        internal static string DocumentEditor_SameAsPrevious {
            get {
                return ResourceManager.GetString("DocumentEditor_SameAsPrevious", resourceCulture);
            }
        }
        
        internal static string DocumentEditor_SameAsTheWholeTable {
            get {
                return ResourceManager.GetString("DocumentEditor_SameAsTheWholeTable", resourceCulture);
            }
        }
        
        internal static string DocumentEditor_Save {
            get {
                return ResourceManager.GetString("DocumentEditor_Save", resourceCulture);
            }
        }
        
        internal static string DocumentEditor_ScreenTip {
            get {
                return ResourceManager.GetString("DocumentEditor_ScreenTip", resourceCulture);
            }
        }
        
        internal static string DocumentEditor_SearchFor {
            get {
                return ResourceManager.GetString("DocumentEditor_SearchFor", resourceCulture);
            }
        }
        
        internal static string DocumentEditor_Section {
            get {
                return ResourceManager.GetString("DocumentEditor_Section", resourceCulture);
            }
        }
        
        internal static string DocumentEditor_SectionBreakContinuous {
            get {
                return ResourceManager.GetString("DocumentEditor_SectionBreakContinuous", resourceCulture);
            }
        }
        
        internal static string DocumentEditor_SectionBreakNextPage {
            get {
                return ResourceManager.GetString("DocumentEditor_SectionBreakNextPage", resourceCulture);
            }
        }
        
        internal static string DocumentEditor_SelectPartOfDocumentAndUser {
            get {
                return ResourceManager.GetString("DocumentEditor_SelectPartOfDocumentAndUser", resourceCulture);
            }
        }
        
        internal static string DocumentEditor_Set {
            get {
                return ResourceManager.GetString("DocumentEditor_Set", resourceCulture);
            }
        }
        
        internal static string DocumentEditor_Setting {
            get {
                return ResourceManager.GetString("DocumentEditor_Setting", resourceCulture);
            }
        }
        
        internal static string DocumentEditor_Shading {
            get {
                return ResourceManager.GetString("DocumentEditor_Shading", resourceCulture);
            }
        }
        
        internal static string DocumentEditor_ShowAllRegionsICanEdit {
            get {
                return ResourceManager.GetString("DocumentEditor_ShowAllRegionsICanEdit", resourceCulture);
            }
        }
        
        internal static string DocumentEditor_ShowLevels {
            get {
                return ResourceManager.GetString("DocumentEditor_ShowLevels", resourceCulture);
            }
        }
        
        internal static string DocumentEditor_ShowPageNumbers {
            get {
                return ResourceManager.GetString("DocumentEditor_ShowPageNumbers", resourceCulture);
            }
        }
        
        internal static string DocumentEditor_SingleWavy {
            get {
                return ResourceManager.GetString("DocumentEditor_SingleWavy", resourceCulture);
            }
        }
        
        internal static string DocumentEditor_Size {
            get {
                return ResourceManager.GetString("DocumentEditor_Size", resourceCulture);
            }
        }
        
        internal static string DocumentEditor_Space {
            get {
                return ResourceManager.GetString("DocumentEditor_Space", resourceCulture);
            }
        }
        
        internal static string DocumentEditor_Spacing {
            get {
                return ResourceManager.GetString("DocumentEditor_Spacing", resourceCulture);
            }
        }
        
        internal static string DocumentEditor_Special {
            get {
                return ResourceManager.GetString("DocumentEditor_Special", resourceCulture);
            }
        }
        
        internal static string DocumentEditor_SpecifyHeight {
            get {
                return ResourceManager.GetString("DocumentEditor_SpecifyHeight", resourceCulture);
            }
        }
        
        internal static string DocumentEditor_SpellCheck {
            get {
                return ResourceManager.GetString("DocumentEditor_SpellCheck", resourceCulture);
            }
        }
        
        internal static string DocumentEditor_Spelling {
            get {
                return ResourceManager.GetString("DocumentEditor_Spelling", resourceCulture);
            }
        }
        
        internal static string DocumentEditor_SpellingEditor {
            get {
                return ResourceManager.GetString("DocumentEditor_SpellingEditor", resourceCulture);
            }
        }
        
        internal static string DocumentEditor_SplitToColumns {
            get {
                return ResourceManager.GetString("DocumentEditor_SplitToColumns", resourceCulture);
            }
        }
        
        internal static string DocumentEditor_StartAt {
            get {
                return ResourceManager.GetString("DocumentEditor_StartAt", resourceCulture);
            }
        }
        
        internal static string DocumentEditor_StartEnforcingProtection {
            get {
                return ResourceManager.GetString("DocumentEditor_StartEnforcingProtection", resourceCulture);
            }
        }
        
        internal static string DocumentEditor_Statement {
            get {
                return ResourceManager.GetString("DocumentEditor_Statement", resourceCulture);
            }
        }
        
        internal static string DocumentEditor_StopProtection {
            get {
                return ResourceManager.GetString("DocumentEditor_StopProtection", resourceCulture);
            }
        }
        
        internal static string DocumentEditor_Strikethrough {
            get {
                return ResourceManager.GetString("DocumentEditor_Strikethrough", resourceCulture);
            }
        }
        
        internal static string DocumentEditor_Style {
            get {
                return ResourceManager.GetString("DocumentEditor_Style", resourceCulture);
            }
        }
        
        internal static string DocumentEditor_StyleBasedOn {
            get {
                return ResourceManager.GetString("DocumentEditor_StyleBasedOn", resourceCulture);
            }
        }
        
        internal static string DocumentEditor_StyleForFollowingParagraph {
            get {
                return ResourceManager.GetString("DocumentEditor_StyleForFollowingParagraph", resourceCulture);
            }
        }
        
        internal static string DocumentEditor_Styles {
            get {
                return ResourceManager.GetString("DocumentEditor_Styles", resourceCulture);
            }
        }
        
        internal static string DocumentEditor_StyleType {
            get {
                return ResourceManager.GetString("DocumentEditor_StyleType", resourceCulture);
            }
        }
        
        internal static string DocumentEditor_Subscript {
            get {
                return ResourceManager.GetString("DocumentEditor_Subscript", resourceCulture);
            }
        }
        
        internal static string DocumentEditor_Suggestions {
            get {
                return ResourceManager.GetString("DocumentEditor_Suggestions", resourceCulture);
            }
        }
        
        internal static string DocumentEditor_Superscript {
            get {
                return ResourceManager.GetString("DocumentEditor_Superscript", resourceCulture);
            }
        }
        
        internal static string DocumentEditor_TabCharacter {
            get {
                return ResourceManager.GetString("DocumentEditor_TabCharacter", resourceCulture);
            }
        }
        
        internal static string DocumentEditor_Table {
            get {
                return ResourceManager.GetString("DocumentEditor_Table", resourceCulture);
            }
        }
        
        internal static string DocumentEditor_TabLeader {
            get {
                return ResourceManager.GetString("DocumentEditor_TabLeader", resourceCulture);
            }
        }
        
        internal static string DocumentEditor_TableDirection {
            get {
                return ResourceManager.GetString("DocumentEditor_TableDirection", resourceCulture);
            }
        }
        
        internal static string DocumentEditor_TableEntryFields {
            get {
                return ResourceManager.GetString("DocumentEditor_TableEntryFields", resourceCulture);
            }
        }
        
        internal static string DocumentEditor_TableOfContents {
            get {
                return ResourceManager.GetString("DocumentEditor_TableOfContents", resourceCulture);
            }
        }
        
        internal static string DocumentEditor_TableOptions {
            get {
                return ResourceManager.GetString("DocumentEditor_TableOptions", resourceCulture);
            }
        }
        
        internal static string DocumentEditor_TableProperties {
            get {
                return ResourceManager.GetString("DocumentEditor_TableProperties", resourceCulture);
            }
        }
        
        internal static string DocumentEditor_Tabloid {
            get {
                return ResourceManager.GetString("DocumentEditor_Tabloid", resourceCulture);
            }
        }
        
        internal static string DocumentEditor_TextFormat {
            get {
                return ResourceManager.GetString("DocumentEditor_TextFormat", resourceCulture);
            }
        }
        
        internal static string DocumentEditor_TextFormField {
            get {
                return ResourceManager.GetString("DocumentEditor_TextFormField", resourceCulture);
            }
        }
        
        internal static string DocumentEditor_TextIndentAt {
            get {
                return ResourceManager.GetString("DocumentEditor_TextIndentAt", resourceCulture);
            }
        }
        
        internal static string DocumentEditor_TextOnly {
            get {
                return ResourceManager.GetString("DocumentEditor_TextOnly", resourceCulture);
            }
        }
        
        internal static string DocumentEditor_TextToDisplay {
            get {
                return ResourceManager.GetString("DocumentEditor_TextToDisplay", resourceCulture);
            }
        }
        
        internal static string DocumentEditor_ThePasswordIsIncorrect {
            get {
                return ResourceManager.GetString("DocumentEditor_ThePasswordIsIncorrect", resourceCulture);
            }
        }
        
        internal static string DocumentEditor_Thick {
            get {
                return ResourceManager.GetString("DocumentEditor_Thick", resourceCulture);
            }
        }
        
        internal static string DocumentEditor_ThickThinLargeGap {
            get {
                return ResourceManager.GetString("DocumentEditor_ThickThinLargeGap", resourceCulture);
            }
        }
        
        internal static string DocumentEditor_ThickThinMediumGap {
            get {
                return ResourceManager.GetString("DocumentEditor_ThickThinMediumGap", resourceCulture);
            }
        }
        
        internal static string DocumentEditor_ThickThinSmallGap {
            get {
                return ResourceManager.GetString("DocumentEditor_ThickThinSmallGap", resourceCulture);
            }
        }
        
        internal static string DocumentEditor_ThinThickLargeGap {
            get {
                return ResourceManager.GetString("DocumentEditor_ThinThickLargeGap", resourceCulture);
            }
        }
        
        internal static string DocumentEditor_ThinThickMediumGap {
            get {
                return ResourceManager.GetString("DocumentEditor_ThinThickMediumGap", resourceCulture);
            }
        }
        
        internal static string DocumentEditor_ThinThickSmallGap {
            get {
                return ResourceManager.GetString("DocumentEditor_ThinThickSmallGap", resourceCulture);
            }
        }
        
        internal static string DocumentEditor_ThinThickThinLargeGap {
            get {
                return ResourceManager.GetString("DocumentEditor_ThinThickThinLargeGap", resourceCulture);
            }
        }
        
        internal static string DocumentEditor_ThinThickThinMediumGap {
            get {
                return ResourceManager.GetString("DocumentEditor_ThinThickThinMediumGap", resourceCulture);
            }
        }
        
        internal static string DocumentEditor_ThinThickThinSmallGap {
            get {
                return ResourceManager.GetString("DocumentEditor_ThinThickThinSmallGap", resourceCulture);
            }
        }
        
        internal static string DocumentEditor_Three {
            get {
                return ResourceManager.GetString("DocumentEditor_Three", resourceCulture);
            }
        }
        
        internal static string DocumentEditor_Title {
            get {
                return ResourceManager.GetString("DocumentEditor_Title", resourceCulture);
            }
        }
        
        internal static string DocumentEditor_Titlecase {
            get {
                return ResourceManager.GetString("DocumentEditor_Titlecase", resourceCulture);
            }
        }
        
        internal static string DocumentEditor_TOC1 {
            get {
                return ResourceManager.GetString("DocumentEditor_TOC1", resourceCulture);
            }
        }
        
        internal static string DocumentEditor_TOC2 {
            get {
                return ResourceManager.GetString("DocumentEditor_TOC2", resourceCulture);
            }
        }
        
        internal static string DocumentEditor_TOC3 {
            get {
                return ResourceManager.GetString("DocumentEditor_TOC3", resourceCulture);
            }
        }
        
        internal static string DocumentEditor_TOC4 {
            get {
                return ResourceManager.GetString("DocumentEditor_TOC4", resourceCulture);
            }
        }
        
        internal static string DocumentEditor_TOC5 {
            get {
                return ResourceManager.GetString("DocumentEditor_TOC5", resourceCulture);
            }
        }
        
        internal static string DocumentEditor_TOC6 {
            get {
                return ResourceManager.GetString("DocumentEditor_TOC6", resourceCulture);
            }
        }
        
        internal static string DocumentEditor_TOC7 {
            get {
                return ResourceManager.GetString("DocumentEditor_TOC7", resourceCulture);
            }
        }
        
        internal static string DocumentEditor_TOC8 {
            get {
                return ResourceManager.GetString("DocumentEditor_TOC8", resourceCulture);
            }
        }
        
        internal static string DocumentEditor_TOC9 {
            get {
                return ResourceManager.GetString("DocumentEditor_TOC9", resourceCulture);
            }
        }
        
        internal static string DocumentEditor_TOCLevel {
            get {
                return ResourceManager.GetString("DocumentEditor_TOCLevel", resourceCulture);
            }
        }
        
        internal static string DocumentEditor_Tooltip {
            get {
                return ResourceManager.GetString("DocumentEditor_Tooltip", resourceCulture);
            }
        }
        
        internal static string DocumentEditor_Top {
            get {
                return ResourceManager.GetString("DocumentEditor_Top", resourceCulture);
            }
        }
        
        internal static string DocumentEditor_TopMargin {
            get {
                return ResourceManager.GetString("DocumentEditor_TopMargin", resourceCulture);
            }
        }
        
        internal static string DocumentEditor_Triple {
            get {
                return ResourceManager.GetString("DocumentEditor_Triple", resourceCulture);
            }
        }
        
        internal static string DocumentEditor_Two {
            get {
                return ResourceManager.GetString("DocumentEditor_Two", resourceCulture);
            }
        }
        
        internal static string DocumentEditor_Type {
            get {
                return ResourceManager.GetString("DocumentEditor_Type", resourceCulture);
            }
        }
        
        internal static string DocumentEditor_TypeYourComment {
            get {
                return ResourceManager.GetString("DocumentEditor_TypeYourComment", resourceCulture);
            }
        }
        
        internal static string DocumentEditor_TypeYourCommentHere {
            get {
                return ResourceManager.GetString("DocumentEditor_TypeYourCommentHere", resourceCulture);
            }
        }
        
        internal static string DocumentEditor_UnderlineErrors {
            get {
                return ResourceManager.GetString("DocumentEditor_UnderlineErrors", resourceCulture);
            }
        }
        
        internal static string DocumentEditor_UnderlineStyle {
            get {
                return ResourceManager.GetString("DocumentEditor_UnderlineStyle", resourceCulture);
            }
        }
        
        internal static string DocumentEditor_UnPostedComments {
            get {
                return ResourceManager.GetString("DocumentEditor_UnPostedComments", resourceCulture);
            }
        }
        
        internal static string DocumentEditor_UnprotectDocument {
            get {
                return ResourceManager.GetString("DocumentEditor_UnprotectDocument", resourceCulture);
            }
        }
        
        internal static string DocumentEditor_UnsupportedFormat {
            get {
                return ResourceManager.GetString("DocumentEditor_UnsupportedFormat", resourceCulture);
            }
        }
        
        internal static string DocumentEditor_UnTrack {
            get {
                return ResourceManager.GetString("DocumentEditor_UnTrack", resourceCulture);
            }
        }
        
        internal static string DocumentEditor_UpdateField {
            get {
                return ResourceManager.GetString("DocumentEditor_UpdateField", resourceCulture);
            }
        }
        
        internal static string DocumentEditor_UpLetter {
            get {
                return ResourceManager.GetString("DocumentEditor_UpLetter", resourceCulture);
            }
        }
        
        internal static string DocumentEditor_Uppercase {
            get {
                return ResourceManager.GetString("DocumentEditor_Uppercase", resourceCulture);
            }
        }
        
        internal static string DocumentEditor_UpRoman {
            get {
                return ResourceManager.GetString("DocumentEditor_UpRoman", resourceCulture);
            }
        }
        
        internal static string DocumentEditor_UseBookmarks {
            get {
                return ResourceManager.GetString("DocumentEditor_UseBookmarks", resourceCulture);
            }
        }
        
        internal static string DocumentEditor_UseHyperlinksInsteadOfPageNumbers {
            get {
                return ResourceManager.GetString("DocumentEditor_UseHyperlinksInsteadOfPageNumbers", resourceCulture);
            }
        }
        
        internal static string DocumentEditor_User {
            get {
                return ResourceManager.GetString("DocumentEditor_User", resourceCulture);
            }
        }
        
        internal static string DocumentEditor_Users {
            get {
                return ResourceManager.GetString("DocumentEditor_Users", resourceCulture);
            }
        }
        
        internal static string DocumentEditor_VerticalAlignment {
            get {
                return ResourceManager.GetString("DocumentEditor_VerticalAlignment", resourceCulture);
            }
        }
        
        internal static string DocumentEditor_View {
            get {
                return ResourceManager.GetString("DocumentEditor_View", resourceCulture);
            }
        }
        
        internal static string DocumentEditor_WeReplacedAll {
            get {
                return ResourceManager.GetString("DocumentEditor_WeReplacedAll", resourceCulture);
            }
        }
        
        internal static string DocumentEditor_WholeWords {
            get {
                return ResourceManager.GetString("DocumentEditor_WholeWords", resourceCulture);
            }
        }
        
        internal static string DocumentEditor_WidowControl {
            get {
                return ResourceManager.GetString("DocumentEditor_WidowControl", resourceCulture);
            }
        }
        
        internal static string DocumentEditor_Width {
            get {
                return ResourceManager.GetString("DocumentEditor_Width", resourceCulture);
            }
        }
        
        internal static string DocumentEditor_WidthAndSpacing {
            get {
                return ResourceManager.GetString("DocumentEditor_WidthAndSpacing", resourceCulture);
            }
        }
        
        internal static string DocumentEditor_With {
            get {
                return ResourceManager.GetString("DocumentEditor_With", resourceCulture);
            }
        }
        
        internal static string DocumentEditor_YouMayFormatTextOnlyWithCertainStyles {
            get {
                return ResourceManager.GetString("DocumentEditor_YouMayFormatTextOnlyWithCertainStyles", resourceCulture);
            }
        }
        
        internal static string DocumentEditor_YourPermissions {
            get {
                return ResourceManager.GetString("DocumentEditor_YourPermissions", resourceCulture);
            }
        }
        
        internal static string DocumentEditorContainer_AddOrEditTheFooter {
            get {
                return ResourceManager.GetString("DocumentEditorContainer_AddOrEditTheFooter", resourceCulture);
            }
        }
        
        internal static string DocumentEditorContainer_AddOrEditTheHeader {
            get {
                return ResourceManager.GetString("DocumentEditorContainer_AddOrEditTheHeader", resourceCulture);
            }
        }
        
        internal static string DocumentEditorContainer_AddPageNumbers {
            get {
                return ResourceManager.GetString("DocumentEditorContainer_AddPageNumbers", resourceCulture);
            }
        }
        
        internal static string DocumentEditorContainer_AlignBottom {
            get {
                return ResourceManager.GetString("DocumentEditorContainer_AlignBottom", resourceCulture);
            }
        }
        
        internal static string DocumentEditorContainer_AlignCenter {
            get {
                return ResourceManager.GetString("DocumentEditorContainer_AlignCenter", resourceCulture);
            }
        }
        
        internal static string DocumentEditorContainer_AlignLeftTooltip {
            get {
                return ResourceManager.GetString("DocumentEditorContainer_AlignLeftTooltip", resourceCulture);
            }
        }
        
        internal static string DocumentEditorContainer_Alignment {
            get {
                return ResourceManager.GetString("DocumentEditorContainer_Alignment", resourceCulture);
            }
        }
        
        internal static string DocumentEditorContainer_AlignRightTooltip {
            get {
                return ResourceManager.GetString("DocumentEditorContainer_AlignRightTooltip", resourceCulture);
            }
        }
        
        internal static string DocumentEditorContainer_AlignText {
            get {
                return ResourceManager.GetString("DocumentEditorContainer_AlignText", resourceCulture);
            }
        }
        
        internal static string DocumentEditorContainer_Aligntop {
            get {
                return ResourceManager.GetString("DocumentEditorContainer_Aligntop", resourceCulture);
            }
        }
        
        internal static string DocumentEditorContainer_All {
            get {
                return ResourceManager.GetString("DocumentEditorContainer_All", resourceCulture);
            }
        }
        
        internal static string DocumentEditorContainer_AllBorders {
            get {
                return ResourceManager.GetString("DocumentEditorContainer_AllBorders", resourceCulture);
            }
        }
        
        internal static string DocumentEditorContainer_AllCaps {
            get {
                return ResourceManager.GetString("DocumentEditorContainer_AllCaps", resourceCulture);
            }
        }
        
        internal static string DocumentEditorContainer_AlternateText {
            get {
                return ResourceManager.GetString("DocumentEditorContainer_AlternateText", resourceCulture);
            }
        }
        
        internal static string DocumentEditorContainer_AspectRatio {
            get {
                return ResourceManager.GetString("DocumentEditorContainer_AspectRatio", resourceCulture);
            }
        }
        
        internal static string DocumentEditorContainer_BoldItalicTooltip {
            get {
                return ResourceManager.GetString("DocumentEditorContainer_BoldItalicTooltip", resourceCulture);
            }
        }
        
        internal static string DocumentEditorContainer_BoldTooltip {
            get {
                return ResourceManager.GetString("DocumentEditorContainer_BoldTooltip", resourceCulture);
            }
        }
        
        internal static string DocumentEditorContainer_Bookmark {
            get {
                return ResourceManager.GetString("DocumentEditorContainer_Bookmark", resourceCulture);
            }
        }
        
        internal static string DocumentEditorContainer_BorderColor {
            get {
                return ResourceManager.GetString("DocumentEditorContainer_BorderColor", resourceCulture);
            }
        }
        
        internal static string DocumentEditorContainer_BorderStyle {
            get {
                return ResourceManager.GetString("DocumentEditorContainer_BorderStyle", resourceCulture);
            }
        }
        
        internal static string DocumentEditorContainer_BorderWidth {
            get {
                return ResourceManager.GetString("DocumentEditorContainer_BorderWidth", resourceCulture);
            }
        }
        
        internal static string DocumentEditorContainer_Bottom {
            get {
                return ResourceManager.GetString("DocumentEditorContainer_Bottom", resourceCulture);
            }
        }
        
        internal static string DocumentEditorContainer_BottomBorder {
            get {
                return ResourceManager.GetString("DocumentEditorContainer_BottomBorder", resourceCulture);
            }
        }
        
        internal static string DocumentEditorContainer_Break {
            get {
                return ResourceManager.GetString("DocumentEditorContainer_Break", resourceCulture);
            }
        }
        
        internal static string DocumentEditorContainer_Bullets {
            get {
                return ResourceManager.GetString("DocumentEditorContainer_Bullets", resourceCulture);
            }
        }
        
        internal static string DocumentEditorContainer_ByURL {
            get {
                return ResourceManager.GetString("DocumentEditorContainer_ByURL", resourceCulture);
            }
        }
        
        internal static string DocumentEditorContainer_Cancel {
            get {
                return ResourceManager.GetString("DocumentEditorContainer_Cancel", resourceCulture);
            }
        }
        
        internal static string DocumentEditorContainer_CapitalizeEachWord {
            get {
                return ResourceManager.GetString("DocumentEditorContainer_CapitalizeEachWord", resourceCulture);
            }
        }
        
        internal static string DocumentEditorContainer_Cell {
            get {
                return ResourceManager.GetString("DocumentEditorContainer_Cell", resourceCulture);
            }
        }
        
        internal static string DocumentEditorContainer_CellMargin {
            get {
                return ResourceManager.GetString("DocumentEditorContainer_CellMargin", resourceCulture);
            }
        }
        
        internal static string DocumentEditorContainer_CenterTooltip {
            get {
                return ResourceManager.GetString("DocumentEditorContainer_CenterTooltip", resourceCulture);
            }
        }
        
        internal static string DocumentEditorContainer_Changecase {
            get {
                return ResourceManager.GetString("DocumentEditorContainer_Changecase", resourceCulture);
            }
        }
        
        internal static string DocumentEditorContainer_CheckBox {
            get {
                return ResourceManager.GetString("DocumentEditorContainer_CheckBox", resourceCulture);
            }
        }
        
        internal static string DocumentEditorContainer_ClearAllFormatting {
            get {
                return ResourceManager.GetString("DocumentEditorContainer_ClearAllFormatting", resourceCulture);
            }
        }
        
        internal static string DocumentEditorContainer_ColumnBreak {
            get {
                return ResourceManager.GetString("DocumentEditorContainer_ColumnBreak", resourceCulture);
            }
        }
        
        internal static string DocumentEditorContainer_Columns {
            get {
                return ResourceManager.GetString("DocumentEditorContainer_Columns", resourceCulture);
            }
        }
        
        internal static string DocumentEditorContainer_Comments {
            get {
                return ResourceManager.GetString("DocumentEditorContainer_Comments", resourceCulture);
            }
        }
        
        internal static string DocumentEditorContainer_CreateANewDocument {
            get {
                return ResourceManager.GetString("DocumentEditorContainer_CreateANewDocument", resourceCulture);
            }
        }
        
        internal static string DocumentEditorContainer_CreateHyperlink {
            get {
                return ResourceManager.GetString("DocumentEditorContainer_CreateHyperlink", resourceCulture);
            }
        }
        
        internal static string DocumentEditorContainer_CurrentPageNumber {
            get {
                return ResourceManager.GetString("DocumentEditorContainer_CurrentPageNumber", resourceCulture);
            }
        }
        
        internal static string DocumentEditorContainer_DecreaseIndent {
            get {
                return ResourceManager.GetString("DocumentEditorContainer_DecreaseIndent", resourceCulture);
            }
        }
        
        internal static string DocumentEditorContainer_DefaultTabStops {
            get {
                return ResourceManager.GetString("DocumentEditorContainer_DefaultTabStops", resourceCulture);
            }
        }
        
        internal static string DocumentEditorContainer_DeleteColumns {
            get {
                return ResourceManager.GetString("DocumentEditorContainer_DeleteColumns", resourceCulture);
            }
        }
        
        internal static string DocumentEditorContainer_DeleteRows {
            get {
                return ResourceManager.GetString("DocumentEditorContainer_DeleteRows", resourceCulture);
            }
        }
        
        internal static string DocumentEditorContainer_DifferentFirstPage {
            get {
                return ResourceManager.GetString("DocumentEditorContainer_DifferentFirstPage", resourceCulture);
            }
        }
        
        internal static string DocumentEditorContainer_DifferentHeaderAndFooterForFirstPage {
            get {
                return ResourceManager.GetString("DocumentEditorContainer_DifferentHeaderAndFooterForFirstPage", resourceCulture);
            }
        }
        
        internal static string DocumentEditorContainer_DifferentHeaderAndFooterForOddAndEvenPages {
            get {
                return ResourceManager.GetString("DocumentEditorContainer_DifferentHeaderAndFooterForOddAndEvenPages", resourceCulture);
            }
        }
        
        internal static string DocumentEditorContainer_DifferentOddAndEvenPages {
            get {
                return ResourceManager.GetString("DocumentEditorContainer_DifferentOddAndEvenPages", resourceCulture);
            }
        }
        
        internal static string DocumentEditorContainer_DistanceFromBottomOfThePageToBottomOfTheFooter {
            get {
                return ResourceManager.GetString("DocumentEditorContainer_DistanceFromBottomOfThePageToBottomOfTheFooter", resourceCulture);
            }
        }
        
        internal static string DocumentEditorContainer_DistanceFromTopOfThePageToTopOfTheHeader {
            get {
                return ResourceManager.GetString("DocumentEditorContainer_DistanceFromTopOfThePageToTopOfTheHeader", resourceCulture);
            }
        }
        
        internal static string DocumentEditorContainer_Double {
            get {
                return ResourceManager.GetString("DocumentEditorContainer_Double", resourceCulture);
            }
        }
        
        internal static string DocumentEditorContainer_DropDown {
            get {
                return ResourceManager.GetString("DocumentEditorContainer_DropDown", resourceCulture);
            }
        }
        
        internal static string DocumentEditorContainer_Endnote_Tooltip {
            get {
                return ResourceManager.GetString("DocumentEditorContainer_Endnote_Tooltip", resourceCulture);
            }
        }
        
        internal static string DocumentEditorContainer_ErrorInEstablishingConnectionWithWebServer {
            get {
                return ResourceManager.GetString("DocumentEditorContainer_ErrorInEstablishingConnectionWithWebServer", resourceCulture);
            }
        }
        
        internal static string DocumentEditorContainer_Fill {
            get {
                return ResourceManager.GetString("DocumentEditorContainer_Fill", resourceCulture);
            }
        }
        
        internal static string DocumentEditorContainer_FillColor {
            get {
                return ResourceManager.GetString("DocumentEditorContainer_FillColor", resourceCulture);
            }
        }
        
        internal static string DocumentEditorContainer_FillingInForms {
            get {
                return ResourceManager.GetString("DocumentEditorContainer_FillingInForms", resourceCulture);
            }
        }
        
        internal static string DocumentEditorContainer_Find {
            get {
                return ResourceManager.GetString("DocumentEditorContainer_Find", resourceCulture);
            }
        }
        
        internal static string DocumentEditorContainer_FindText {
            get {
                return ResourceManager.GetString("DocumentEditorContainer_FindText", resourceCulture);
            }
        }
        
        internal static string DocumentEditorContainer_FitOnePage {
            get {
                return ResourceManager.GetString("DocumentEditorContainer_FitOnePage", resourceCulture);
            }
        }
        
        internal static string DocumentEditorContainer_FitPageWidth {
            get {
                return ResourceManager.GetString("DocumentEditorContainer_FitPageWidth", resourceCulture);
            }
        }
        
        internal static string DocumentEditorContainer_Font {
            get {
                return ResourceManager.GetString("DocumentEditorContainer_Font", resourceCulture);
            }
        }
        
        internal static string DocumentEditorContainer_FontColor {
            get {
                return ResourceManager.GetString("DocumentEditorContainer_FontColor", resourceCulture);
            }
        }
        
        internal static string DocumentEditorContainer_FontSize {
            get {
                return ResourceManager.GetString("DocumentEditorContainer_FontSize", resourceCulture);
            }
        }
        
        internal static string DocumentEditorContainer_Footer {
            get {
                return ResourceManager.GetString("DocumentEditorContainer_Footer", resourceCulture);
            }
        }
        
        internal static string DocumentEditorContainer_FooterFromBottom {
            get {
                return ResourceManager.GetString("DocumentEditorContainer_FooterFromBottom", resourceCulture);
            }
        }
        
        internal static string DocumentEditorContainer_Footnote_Tooltip {
            get {
                return ResourceManager.GetString("DocumentEditorContainer_Footnote_Tooltip", resourceCulture);
            }
        }
        
        internal static string DocumentEditorContainer_FormFields {
            get {
                return ResourceManager.GetString("DocumentEditorContainer_FormFields", resourceCulture);
            }
        }
        
        internal static string DocumentEditorContainer_H {
            get {
                return ResourceManager.GetString("DocumentEditorContainer_H", resourceCulture);
            }
        }
    }
}
