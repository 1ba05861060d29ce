namespace Blazor.UI.RCL.LocalizationResources {
    internal partial class SfResources {
        
        internal static string RichTextEditor_FormatsDropDownHeading7 {
            get {
                return ResourceManager.GetString("RichTextEditor_FormatsDropDownHeading7", resourceCulture);
            }
        }
        
        internal static string RichTextEditor_FormatsDropDownHeading8 {
            get {
                return ResourceManager.GetString("RichTextEditor_FormatsDropDownHeading8", resourceCulture);
            }
        }
        
        internal static string RichTextEditor_FormatsDropDownHeading9 {
            get {
                return ResourceManager.GetString("RichTextEditor_FormatsDropDownHeading9", resourceCulture);
            }
        }
        
        internal static string RichTextEditor_FormatsDropDownParagraph {
            get {
                return ResourceManager.GetString("RichTextEditor_FormatsDropDownParagraph", resourceCulture);
            }
        }
        
        internal static string RichTextEditor_FormatsDropDownQuotation {
            get {
                return ResourceManager.GetString("RichTextEditor_FormatsDropDownQuotation", resourceCulture);
            }
        }
        
        internal static string RichTextEditor_Fullscreen {
            get {
                return ResourceManager.GetString("RichTextEditor_Fullscreen", resourceCulture);
            }
        }
        
        internal static string RichTextEditor_HorizontalLine {
            get {
                return ResourceManager.GetString("RichTextEditor_HorizontalLine", resourceCulture);
            }
        }
        
        internal static string RichTextEditor_Image {
            get {
                return ResourceManager.GetString("RichTextEditor_Image", resourceCulture);
            }
        }
        
        internal static string RichTextEditor_Image_Link_AriaLabel {
            get {
                return ResourceManager.GetString("RichTextEditor_Image_Link_AriaLabel", resourceCulture);
            }
        }
        
        internal static string RichTextEditor_ImageAlternateText {
            get {
                return ResourceManager.GetString("RichTextEditor_ImageAlternateText", resourceCulture);
            }
        }
        
        internal static string RichTextEditor_ImageCaption {
            get {
                return ResourceManager.GetString("RichTextEditor_ImageCaption", resourceCulture);
            }
        }
        
        internal static string RichTextEditor_ImageDeviceUploadMessage {
            get {
                return ResourceManager.GetString("RichTextEditor_ImageDeviceUploadMessage", resourceCulture);
            }
        }
        
        internal static string RichTextEditor_ImageDisplayDropDownBreak {
            get {
                return ResourceManager.GetString("RichTextEditor_ImageDisplayDropDownBreak", resourceCulture);
            }
        }
        
        internal static string RichTextEditor_ImageDisplayDropDownInline {
            get {
                return ResourceManager.GetString("RichTextEditor_ImageDisplayDropDownInline", resourceCulture);
            }
        }
        
        internal static string RichTextEditor_ImageHeader {
            get {
                return ResourceManager.GetString("RichTextEditor_ImageHeader", resourceCulture);
            }
        }
        
        internal static string RichTextEditor_ImageHeight {
            get {
                return ResourceManager.GetString("RichTextEditor_ImageHeight", resourceCulture);
            }
        }
        
        internal static string RichTextEditor_ImageInsertLinkHeader {
            get {
                return ResourceManager.GetString("RichTextEditor_ImageInsertLinkHeader", resourceCulture);
            }
        }
        
        internal static string RichTextEditor_ImageLinkHeader {
            get {
                return ResourceManager.GetString("RichTextEditor_ImageLinkHeader", resourceCulture);
            }
        }
        
        internal static string RichTextEditor_ImageSizeHeader {
            get {
                return ResourceManager.GetString("RichTextEditor_ImageSizeHeader", resourceCulture);
            }
        }
        
        internal static string RichTextEditor_ImageUploadMessage {
            get {
                return ResourceManager.GetString("RichTextEditor_ImageUploadMessage", resourceCulture);
            }
        }
        
        internal static string RichTextEditor_ImageUrl {
            get {
                return ResourceManager.GetString("RichTextEditor_ImageUrl", resourceCulture);
            }
        }
        
        internal static string RichTextEditor_ImageWidth {
            get {
                return ResourceManager.GetString("RichTextEditor_ImageWidth", resourceCulture);
            }
        }
        
        internal static string RichTextEditor_Img_AltText_Unsupported {
            get {
                return ResourceManager.GetString("RichTextEditor_Img_AltText_Unsupported", resourceCulture);
            }
        }
        
        internal static string RichTextEditor_Indent {
            get {
                return ResourceManager.GetString("RichTextEditor_Indent", resourceCulture);
            }
        }
        
        internal static string RichTextEditor_InlineCode {
            get {
                return ResourceManager.GetString("RichTextEditor_InlineCode", resourceCulture);
            }
        }
        
        internal static string RichTextEditor_InsertCode {
            get {
                return ResourceManager.GetString("RichTextEditor_InsertCode", resourceCulture);
            }
        }
        
        internal static string RichTextEditor_InsertColumnLeft {
            get {
                return ResourceManager.GetString("RichTextEditor_InsertColumnLeft", resourceCulture);
            }
        }
        
        internal static string RichTextEditor_InsertColumnRight {
            get {
                return ResourceManager.GetString("RichTextEditor_InsertColumnRight", resourceCulture);
            }
        }
        
        internal static string RichTextEditor_InsertLink {
            get {
                return ResourceManager.GetString("RichTextEditor_InsertLink", resourceCulture);
            }
        }
        
        internal static string RichTextEditor_InsertRowAfter {
            get {
                return ResourceManager.GetString("RichTextEditor_InsertRowAfter", resourceCulture);
            }
        }
        
        internal static string RichTextEditor_InsertRowBefore {
            get {
                return ResourceManager.GetString("RichTextEditor_InsertRowBefore", resourceCulture);
            }
        }
        
        internal static string RichTextEditor_InsertTableBtn {
            get {
                return ResourceManager.GetString("RichTextEditor_InsertTableBtn", resourceCulture);
            }
        }
        
        internal static string RichTextEditor_Italic {
            get {
                return ResourceManager.GetString("RichTextEditor_Italic", resourceCulture);
            }
        }
        
        internal static string RichTextEditor_JustifyCenter {
            get {
                return ResourceManager.GetString("RichTextEditor_JustifyCenter", resourceCulture);
            }
        }
        
        internal static string RichTextEditor_JustifyFull {
            get {
                return ResourceManager.GetString("RichTextEditor_JustifyFull", resourceCulture);
            }
        }
        
        internal static string RichTextEditor_JustifyLeft {
            get {
                return ResourceManager.GetString("RichTextEditor_JustifyLeft", resourceCulture);
            }
        }
        
        internal static string RichTextEditor_JustifyRight {
            get {
                return ResourceManager.GetString("RichTextEditor_JustifyRight", resourceCulture);
            }
        }
        
        internal static string RichTextEditor_KeepFormat {
            get {
                return ResourceManager.GetString("RichTextEditor_KeepFormat", resourceCulture);
            }
        }
        
        internal static string RichTextEditor_Link_AriaLabel {
            get {
                return ResourceManager.GetString("RichTextEditor_Link_AriaLabel", resourceCulture);
            }
        }
        
        internal static string RichTextEditor_LinkHeader {
            get {
                return ResourceManager.GetString("RichTextEditor_LinkHeader", resourceCulture);
            }
        }
        
        internal static string RichTextEditor_LinkOpenInNewWindow {
            get {
                return ResourceManager.GetString("RichTextEditor_LinkOpenInNewWindow", resourceCulture);
            }
        }
        
        internal static string RichTextEditor_LinkText {
            get {
                return ResourceManager.GetString("RichTextEditor_LinkText", resourceCulture);
            }
        }
        
        internal static string RichTextEditor_LinkTitle {
            get {
                return ResourceManager.GetString("RichTextEditor_LinkTitle", resourceCulture);
            }
        }
        
        internal static string RichTextEditor_LinkTooltipLabel {
            get {
                return ResourceManager.GetString("RichTextEditor_LinkTooltipLabel", resourceCulture);
            }
        }
        
        internal static string RichTextEditor_LinkUrl {
            get {
                return ResourceManager.GetString("RichTextEditor_LinkUrl", resourceCulture);
            }
        }
        
        internal static string RichTextEditor_LinkWebUrl {
            get {
                return ResourceManager.GetString("RichTextEditor_LinkWebUrl", resourceCulture);
            }
        }
        
        internal static string RichTextEditor_LowerCase {
            get {
                return ResourceManager.GetString("RichTextEditor_LowerCase", resourceCulture);
            }
        }
        
        internal static string RichTextEditor_Markdown_Editor {
            get {
                return ResourceManager.GetString("RichTextEditor_Markdown_Editor", resourceCulture);
            }
        }
        
        internal static string RichTextEditor_Maximize {
            get {
                return ResourceManager.GetString("RichTextEditor_Maximize", resourceCulture);
            }
        }
        
        internal static string RichTextEditor_MdImageLink {
            get {
                return ResourceManager.GetString("RichTextEditor_MdImageLink", resourceCulture);
            }
        }
        
        internal static string RichTextEditor_Minimize {
            get {
                return ResourceManager.GetString("RichTextEditor_Minimize", resourceCulture);
            }
        }
        
        internal static string RichTextEditor_NumberFormatList {
            get {
                return ResourceManager.GetString("RichTextEditor_NumberFormatList", resourceCulture);
            }
        }
        
        internal static string RichTextEditor_NumberFormatListLowerAlpha {
            get {
                return ResourceManager.GetString("RichTextEditor_NumberFormatListLowerAlpha", resourceCulture);
            }
        }
        
        internal static string RichTextEditor_NumberFormatListLowerGreek {
            get {
                return ResourceManager.GetString("RichTextEditor_NumberFormatListLowerGreek", resourceCulture);
            }
        }
        
        internal static string RichTextEditor_NumberFormatListLowerRoman {
            get {
                return ResourceManager.GetString("RichTextEditor_NumberFormatListLowerRoman", resourceCulture);
            }
        }
        
        internal static string RichTextEditor_NumberFormatListNone {
            get {
                return ResourceManager.GetString("RichTextEditor_NumberFormatListNone", resourceCulture);
            }
        }
        
        internal static string RichTextEditor_NumberFormatListNumber {
            get {
                return ResourceManager.GetString("RichTextEditor_NumberFormatListNumber", resourceCulture);
            }
        }
        
        internal static string RichTextEditor_NumberFormatListUpperAlpha {
            get {
                return ResourceManager.GetString("RichTextEditor_NumberFormatListUpperAlpha", resourceCulture);
            }
        }
        
        internal static string RichTextEditor_NumberFormatListUpperRoman {
            get {
                return ResourceManager.GetString("RichTextEditor_NumberFormatListUpperRoman", resourceCulture);
            }
        }
        
        internal static string RichTextEditor_OpenLink {
            get {
                return ResourceManager.GetString("RichTextEditor_OpenLink", resourceCulture);
            }
        }
        
        internal static string RichTextEditor_OrderedList {
            get {
                return ResourceManager.GetString("RichTextEditor_OrderedList", resourceCulture);
            }
        }
        
        internal static string RichTextEditor_Outdent {
            get {
                return ResourceManager.GetString("RichTextEditor_Outdent", resourceCulture);
            }
        }
        
        internal static string RichTextEditor_Paste {
            get {
                return ResourceManager.GetString("RichTextEditor_Paste", resourceCulture);
            }
        }
        
        internal static string RichTextEditor_PasteDialogCancel {
            get {
                return ResourceManager.GetString("RichTextEditor_PasteDialogCancel", resourceCulture);
            }
        }
        
        internal static string RichTextEditor_PasteDialogOk {
            get {
                return ResourceManager.GetString("RichTextEditor_PasteDialogOk", resourceCulture);
            }
        }
        
        internal static string RichTextEditor_PasteFormat {
            get {
                return ResourceManager.GetString("RichTextEditor_PasteFormat", resourceCulture);
            }
        }
        
        internal static string RichTextEditor_PasteFormatContent {
            get {
                return ResourceManager.GetString("RichTextEditor_PasteFormatContent", resourceCulture);
            }
        }
        
        internal static string RichTextEditor_PlainText {
            get {
                return ResourceManager.GetString("RichTextEditor_PlainText", resourceCulture);
            }
        }
        
        internal static string RichTextEditor_Preview {
            get {
                return ResourceManager.GetString("RichTextEditor_Preview", resourceCulture);
            }
        }
        
        internal static string RichTextEditor_Print {
            get {
                return ResourceManager.GetString("RichTextEditor_Print", resourceCulture);
            }
        }
        
        internal static string RichTextEditor_Redo {
            get {
                return ResourceManager.GetString("RichTextEditor_Redo", resourceCulture);
            }
        }
        
        internal static string RichTextEditor_Remove {
            get {
                return ResourceManager.GetString("RichTextEditor_Remove", resourceCulture);
            }
        }
        
        internal static string RichTextEditor_RemoveLink {
            get {
                return ResourceManager.GetString("RichTextEditor_RemoveLink", resourceCulture);
            }
        }
        
        internal static string RichTextEditor_RemoveTable {
            get {
                return ResourceManager.GetString("RichTextEditor_RemoveTable", resourceCulture);
            }
        }
        
        internal static string RichTextEditor_Replace {
            get {
                return ResourceManager.GetString("RichTextEditor_Replace", resourceCulture);
            }
        }
        
        internal static string RichTextEditor_Rows {
            get {
                return ResourceManager.GetString("RichTextEditor_Rows", resourceCulture);
            }
        }
        
        internal static string RichTextEditor_SlashMenuAudio {
            get {
                return ResourceManager.GetString("RichTextEditor_SlashMenuAudio", resourceCulture);
            }
        }
        
        internal static string RichTextEditor_SlashMenuAudioDescription {
            get {
                return ResourceManager.GetString("RichTextEditor_SlashMenuAudioDescription", resourceCulture);
            }
        }
        
        internal static string RichTextEditor_SlashMenuBlockQuote {
            get {
                return ResourceManager.GetString("RichTextEditor_SlashMenuBlockQuote", resourceCulture);
            }
        }
        
        internal static string RichTextEditor_SlashMenuBlockQuoteDescription {
            get {
                return ResourceManager.GetString("RichTextEditor_SlashMenuBlockQuoteDescription", resourceCulture);
            }
        }
        
        internal static string RichTextEditor_SlashMenuCodeBlock {
            get {
                return ResourceManager.GetString("RichTextEditor_SlashMenuCodeBlock", resourceCulture);
            }
        }
        
        internal static string RichTextEditor_SlashMenuCodeBlockDescription {
            get {
                return ResourceManager.GetString("RichTextEditor_SlashMenuCodeBlockDescription", resourceCulture);
            }
        }
        
        internal static string RichTextEditor_SlashMenuHeading1 {
            get {
                return ResourceManager.GetString("RichTextEditor_SlashMenuHeading1", resourceCulture);
            }
        }
        
        internal static string RichTextEditor_SlashMenuHeading1Description {
            get {
                return ResourceManager.GetString("RichTextEditor_SlashMenuHeading1Description", resourceCulture);
            }
        }
        
        internal static string RichTextEditor_SlashMenuHeading2 {
            get {
                return ResourceManager.GetString("RichTextEditor_SlashMenuHeading2", resourceCulture);
            }
        }
        
        internal static string RichTextEditor_SlashMenuHeading2Description {
            get {
                return ResourceManager.GetString("RichTextEditor_SlashMenuHeading2Description", resourceCulture);
            }
        }
        
        internal static string RichTextEditor_SlashMenuHeading3 {
            get {
                return ResourceManager.GetString("RichTextEditor_SlashMenuHeading3", resourceCulture);
            }
        }
        
        internal static string RichTextEditor_SlashMenuHeading3Description {
            get {
                return ResourceManager.GetString("RichTextEditor_SlashMenuHeading3Description", resourceCulture);
            }
        }
        
        internal static string RichTextEditor_SlashMenuHeading4 {
            get {
                return ResourceManager.GetString("RichTextEditor_SlashMenuHeading4", resourceCulture);
            }
        }
        
        internal static string RichTextEditor_SlashMenuHeading4Description {
            get {
                return ResourceManager.GetString("RichTextEditor_SlashMenuHeading4Description", resourceCulture);
            }
        }
        
        internal static string RichTextEditor_SlashMenuImage {
            get {
                return ResourceManager.GetString("RichTextEditor_SlashMenuImage", resourceCulture);
            }
        }
        
        internal static string RichTextEditor_SlashMenuImageDescription {
            get {
                return ResourceManager.GetString("RichTextEditor_SlashMenuImageDescription", resourceCulture);
            }
        }
        
        internal static string RichTextEditor_SlashMenuLink {
            get {
                return ResourceManager.GetString("RichTextEditor_SlashMenuLink", resourceCulture);
            }
        }
        
        internal static string RichTextEditor_SlashMenuLinkDescription {
            get {
                return ResourceManager.GetString("RichTextEditor_SlashMenuLinkDescription", resourceCulture);
            }
        }
        
        internal static string RichTextEditor_SlashMenuOrderedList {
            get {
                return ResourceManager.GetString("RichTextEditor_SlashMenuOrderedList", resourceCulture);
            }
        }
        
        internal static string RichTextEditor_SlashMenuOrderedListDescription {
            get {
                return ResourceManager.GetString("RichTextEditor_SlashMenuOrderedListDescription", resourceCulture);
            }
        }
        
        internal static string RichTextEditor_SlashMenuParagraph {
            get {
                return ResourceManager.GetString("RichTextEditor_SlashMenuParagraph", resourceCulture);
            }
        }
        
        internal static string RichTextEditor_SlashMenuParagraphDescription {
            get {
                return ResourceManager.GetString("RichTextEditor_SlashMenuParagraphDescription", resourceCulture);
            }
        }
        
        internal static string RichTextEditor_SlashMenuTable {
            get {
                return ResourceManager.GetString("RichTextEditor_SlashMenuTable", resourceCulture);
            }
        }
        
        internal static string RichTextEditor_SlashMenuTableDescription {
            get {
                return ResourceManager.GetString("RichTextEditor_SlashMenuTableDescription", resourceCulture);
            }
        }
        
        internal static string RichTextEditor_SlashMenuUnorderedList {
            get {
                return ResourceManager.GetString("RichTextEditor_SlashMenuUnorderedList", resourceCulture);
            }
        }
        
        internal static string RichTextEditor_SlashMenuUnorderedListDescription {
            get {
                return ResourceManager.GetString("RichTextEditor_SlashMenuUnorderedListDescription", resourceCulture);
            }
        }
        
        internal static string RichTextEditor_SlashMenuVideo {
            get {
                return ResourceManager.GetString("RichTextEditor_SlashMenuVideo", resourceCulture);
            }
        }
        
        internal static string RichTextEditor_SlashMenuVideoDescription {
            get {
                return ResourceManager.GetString("RichTextEditor_SlashMenuVideoDescription", resourceCulture);
            }
        }
        
        internal static string RichTextEditor_Sourcecode {
            get {
                return ResourceManager.GetString("RichTextEditor_Sourcecode", resourceCulture);
            }
        }
        
        internal static string RichTextEditor_Strikethrough {
            get {
                return ResourceManager.GetString("RichTextEditor_Strikethrough", resourceCulture);
            }
        }
        
        internal static string RichTextEditor_Styles {
            get {
                return ResourceManager.GetString("RichTextEditor_Styles", resourceCulture);
            }
        }
        
        internal static string RichTextEditor_Subscript {
            get {
                return ResourceManager.GetString("RichTextEditor_Subscript", resourceCulture);
            }
        }
        
        internal static string RichTextEditor_Superscript {
            get {
                return ResourceManager.GetString("RichTextEditor_Superscript", resourceCulture);
            }
        }
        
        internal static string RichTextEditor_TableCellBackground {
            get {
                return ResourceManager.GetString("RichTextEditor_TableCellBackground", resourceCulture);
            }
        }
        
        internal static string RichTextEditor_TableCellHorizontalAlign {
            get {
                return ResourceManager.GetString("RichTextEditor_TableCellHorizontalAlign", resourceCulture);
            }
        }
        
        internal static string RichTextEditor_TableCellVerticalAlign {
            get {
                return ResourceManager.GetString("RichTextEditor_TableCellVerticalAlign", resourceCulture);
            }
        }
        
        internal static string RichTextEditor_TableColText {
            get {
                return ResourceManager.GetString("RichTextEditor_TableColText", resourceCulture);
            }
        }
        
        internal static string RichTextEditor_TableColumns {
            get {
                return ResourceManager.GetString("RichTextEditor_TableColumns", resourceCulture);
            }
        }
        
        internal static string RichTextEditor_TableDialogHeader {
            get {
                return ResourceManager.GetString("RichTextEditor_TableDialogHeader", resourceCulture);
            }
        }
        
        internal static string RichTextEditor_TableEditHeader {
            get {
                return ResourceManager.GetString("RichTextEditor_TableEditHeader", resourceCulture);
            }
        }
        
        internal static string RichTextEditor_TableEditProperties {
            get {
                return ResourceManager.GetString("RichTextEditor_TableEditProperties", resourceCulture);
            }
        }
        
        internal static string RichTextEditor_TableHeader {
            get {
                return ResourceManager.GetString("RichTextEditor_TableHeader", resourceCulture);
            }
        }
        
        internal static string RichTextEditor_TableHeadingText {
            get {
                return ResourceManager.GetString("RichTextEditor_TableHeadingText", resourceCulture);
            }
        }
        
        internal static string RichTextEditor_TableInsertColumnDropDownDelete {
            get {
                return ResourceManager.GetString("RichTextEditor_TableInsertColumnDropDownDelete", resourceCulture);
            }
        }
        
        internal static string RichTextEditor_TableInsertColumnDropDownLeft {
            get {
                return ResourceManager.GetString("RichTextEditor_TableInsertColumnDropDownLeft", resourceCulture);
            }
        }
        
        internal static string RichTextEditor_TableInsertColumnDropDownRight {
            get {
                return ResourceManager.GetString("RichTextEditor_TableInsertColumnDropDownRight", resourceCulture);
            }
        }
        
        internal static string RichTextEditor_TableInsertRowDropDownAfter {
            get {
                return ResourceManager.GetString("RichTextEditor_TableInsertRowDropDownAfter", resourceCulture);
            }
        }
        
        internal static string RichTextEditor_TableInsertRowDropDownBefore {
            get {
                return ResourceManager.GetString("RichTextEditor_TableInsertRowDropDownBefore", resourceCulture);
            }
        }
        
        internal static string RichTextEditor_TableInsertRowDropDownDelete {
            get {
                return ResourceManager.GetString("RichTextEditor_TableInsertRowDropDownDelete", resourceCulture);
            }
        }
        
        internal static string RichTextEditor_TableRemove {
            get {
                return ResourceManager.GetString("RichTextEditor_TableRemove", resourceCulture);
            }
        }
        
        internal static string RichTextEditor_TableRows {
            get {
                return ResourceManager.GetString("RichTextEditor_TableRows", resourceCulture);
            }
        }
        
        internal static string RichTextEditor_TableStylesDropDownAlternateRows {
            get {
                return ResourceManager.GetString("RichTextEditor_TableStylesDropDownAlternateRows", resourceCulture);
            }
        }
        
        internal static string RichTextEditor_TableStylesDropDownDashedBorder {
            get {
                return ResourceManager.GetString("RichTextEditor_TableStylesDropDownDashedBorder", resourceCulture);
            }
        }
        
        internal static string RichTextEditor_TableVerticalAlignDropDownBottom {
            get {
                return ResourceManager.GetString("RichTextEditor_TableVerticalAlignDropDownBottom", resourceCulture);
            }
        }
        
        internal static string RichTextEditor_TableVerticalAlignDropDownMiddle {
            get {
                return ResourceManager.GetString("RichTextEditor_TableVerticalAlignDropDownMiddle", resourceCulture);
            }
        }
        
        internal static string RichTextEditor_TableVerticalAlignDropDownTop {
            get {
                return ResourceManager.GetString("RichTextEditor_TableVerticalAlignDropDownTop", resourceCulture);
            }
        }
        
        internal static string RichTextEditor_TableWidth {
            get {
                return ResourceManager.GetString("RichTextEditor_TableWidth", resourceCulture);
            }
        }
        
        internal static string RichTextEditor_TextPlaceholder {
            get {
                return ResourceManager.GetString("RichTextEditor_TextPlaceholder", resourceCulture);
            }
        }
        
        internal static string RichTextEditor_Underline {
            get {
                return ResourceManager.GetString("RichTextEditor_Underline", resourceCulture);
            }
        }
        
        internal static string RichTextEditor_Undo {
            get {
                return ResourceManager.GetString("RichTextEditor_Undo", resourceCulture);
            }
        }
        
        internal static string RichTextEditor_UnorderedList {
            get {
                return ResourceManager.GetString("RichTextEditor_UnorderedList", resourceCulture);
            }
        }
        
        internal static string RichTextEditor_UpperCase {
            get {
                return ResourceManager.GetString("RichTextEditor_UpperCase", resourceCulture);
            }
        }
        
        internal static string RichTextEditor_Video_Align {
            get {
                return ResourceManager.GetString("RichTextEditor_Video_Align", resourceCulture);
            }
        }
        
        internal static string RichTextEditor_Video_Dimension {
            get {
                return ResourceManager.GetString("RichTextEditor_Video_Dimension", resourceCulture);
            }
        }
        
        internal static string RichTextEditor_Video_Display {
            get {
                return ResourceManager.GetString("RichTextEditor_Video_Display", resourceCulture);
            }
        }
        
        internal static string RichTextEditor_Video_Remove {
            get {
                return ResourceManager.GetString("RichTextEditor_Video_Remove", resourceCulture);
            }
        }
        
        internal static string RichTextEditor_Video_Replace {
            get {
                return ResourceManager.GetString("RichTextEditor_Video_Replace", resourceCulture);
            }
        }
        
        internal static string RichTextEditor_VideoDeviceUploadMessage {
            get {
                return ResourceManager.GetString("RichTextEditor_VideoDeviceUploadMessage", resourceCulture);
            }
        }
        
        internal static string RichTextEditor_VideoHeight {
            get {
                return ResourceManager.GetString("RichTextEditor_VideoHeight", resourceCulture);
            }
        }
        
        internal static string RichTextEditor_VideoUploadMessage {
            get {
                return ResourceManager.GetString("RichTextEditor_VideoUploadMessage", resourceCulture);
            }
        }
        
        internal static string RichTextEditor_VideoWidth {
            get {
                return ResourceManager.GetString("RichTextEditor_VideoWidth", resourceCulture);
            }
        }
        
        internal static string RichTextEditor_Viewside {
            get {
                return ResourceManager.GetString("RichTextEditor_Viewside", resourceCulture);
            }
        }
        
        internal static string RichTextEditor_WebUrl {
            get {
                return ResourceManager.GetString("RichTextEditor_WebUrl", resourceCulture);
            }
        }
        
        internal static string Schedule_AddTitle {
            get {
                return ResourceManager.GetString("Schedule_AddTitle", resourceCulture);
            }
        }
        
        internal static string Schedule_Agenda {
            get {
                return ResourceManager.GetString("Schedule_Agenda", resourceCulture);
            }
        }
        
        internal static string Schedule_Alert {
            get {
                return ResourceManager.GetString("Schedule_Alert", resourceCulture);
            }
        }
        
        internal static string Schedule_AllDay {
            get {
                return ResourceManager.GetString("Schedule_AllDay", resourceCulture);
            }
        }
        
        internal static string Schedule_BeginFrom {
            get {
                return ResourceManager.GetString("Schedule_BeginFrom", resourceCulture);
            }
        }
        
        internal static string Schedule_BlockAlert {
            get {
                return ResourceManager.GetString("Schedule_BlockAlert", resourceCulture);
            }
        }
        
        internal static string Schedule_Cancel {
            get {
                return ResourceManager.GetString("Schedule_Cancel", resourceCulture);
            }
        }
        
        internal static string Schedule_CancelButton {
            get {
                return ResourceManager.GetString("Schedule_CancelButton", resourceCulture);
            }
        }
        
        internal static string Schedule_Close {
            get {
                return ResourceManager.GetString("Schedule_Close", resourceCulture);
            }
        }
        
        internal static string Schedule_CreateError {
            get {
                return ResourceManager.GetString("Schedule_CreateError", resourceCulture);
            }
        }
        
        internal static string Schedule_CreateEvent {
            get {
                return ResourceManager.GetString("Schedule_CreateEvent", resourceCulture);
            }
        }
        
        internal static string Schedule_Day {
            get {
                return ResourceManager.GetString("Schedule_Day", resourceCulture);
            }
        }
        
        internal static string Schedule_Delete {
            get {
                return ResourceManager.GetString("Schedule_Delete", resourceCulture);
            }
        }
        
        internal static string Schedule_DeleteButton {
            get {
                return ResourceManager.GetString("Schedule_DeleteButton", resourceCulture);
            }
        }
        
        internal static string Schedule_DeleteContent {
            get {
                return ResourceManager.GetString("Schedule_DeleteContent", resourceCulture);
            }
        }
        
        internal static string Schedule_DeleteEvent {
            get {
                return ResourceManager.GetString("Schedule_DeleteEvent", resourceCulture);
            }
        }
        
        internal static string Schedule_DeleteMultipleContent {
            get {
                return ResourceManager.GetString("Schedule_DeleteMultipleContent", resourceCulture);
            }
        }
        
        internal static string Schedule_DeleteMultipleEvent {
            get {
                return ResourceManager.GetString("Schedule_DeleteMultipleEvent", resourceCulture);
            }
        }
        
        internal static string Schedule_DeleteSeries {
            get {
                return ResourceManager.GetString("Schedule_DeleteSeries", resourceCulture);
            }
        }
        
        internal static string Schedule_DeleteTitle {
            get {
                return ResourceManager.GetString("Schedule_DeleteTitle", resourceCulture);
            }
        }
        
        internal static string Schedule_Description {
            get {
                return ResourceManager.GetString("Schedule_Description", resourceCulture);
            }
        }
        
        internal static string Schedule_Edit {
            get {
                return ResourceManager.GetString("Schedule_Edit", resourceCulture);
            }
        }
        
        internal static string Schedule_EditContent {
            get {
                return ResourceManager.GetString("Schedule_EditContent", resourceCulture);
            }
        }
        
        internal static string Schedule_EditEvent {
            get {
                return ResourceManager.GetString("Schedule_EditEvent", resourceCulture);
            }
        }
        
        internal static string Schedule_EditFollowingEvent {
            get {
                return ResourceManager.GetString("Schedule_EditFollowingEvent", resourceCulture);
            }
        }
        
        internal static string Schedule_EditRecurrence {
            get {
                return ResourceManager.GetString("Schedule_EditRecurrence", resourceCulture);
            }
        }
        
        internal static string Schedule_EditSeries {
            get {
                return ResourceManager.GetString("Schedule_EditSeries", resourceCulture);
            }
        }
        
        internal static string Schedule_EditTitle {
            get {
                return ResourceManager.GetString("Schedule_EditTitle", resourceCulture);
            }
        }
        
        internal static string Schedule_EmptyContainer {
            get {
                return ResourceManager.GetString("Schedule_EmptyContainer", resourceCulture);
            }
        }
        
        internal static string Schedule_End {
            get {
                return ResourceManager.GetString("Schedule_End", resourceCulture);
            }
        }
        
        internal static string Schedule_EndAt {
            get {
                return ResourceManager.GetString("Schedule_EndAt", resourceCulture);
            }
        }
        
        internal static string Schedule_EndTime {
            get {
                return ResourceManager.GetString("Schedule_EndTime", resourceCulture);
            }
        }
        
        internal static string Schedule_EndTimezone {
            get {
                return ResourceManager.GetString("Schedule_EndTimezone", resourceCulture);
            }
        }
        
        internal static string Schedule_InvalidDateError {
            get {
                return ResourceManager.GetString("Schedule_InvalidDateError", resourceCulture);
            }
        }
        
        internal static string Schedule_Location {
            get {
                return ResourceManager.GetString("Schedule_Location", resourceCulture);
            }
        }
        
        internal static string Schedule_LookForMore {
            get {
                return ResourceManager.GetString("Schedule_LookForMore", resourceCulture);
            }
        }
        
        internal static string Schedule_Month {
            get {
                return ResourceManager.GetString("Schedule_Month", resourceCulture);
            }
        }
        
        internal static string Schedule_MonthAgenda {
            get {
                return ResourceManager.GetString("Schedule_MonthAgenda", resourceCulture);
            }
        }
        
        internal static string Schedule_More {
            get {
                return ResourceManager.GetString("Schedule_More", resourceCulture);
            }
        }
        
        internal static string Schedule_MoreDetails {
            get {
                return ResourceManager.GetString("Schedule_MoreDetails", resourceCulture);
            }
        }
        
        internal static string Schedule_MoreEvents {
            get {
                return ResourceManager.GetString("Schedule_MoreEvents", resourceCulture);
            }
        }
    }
}
