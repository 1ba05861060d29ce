/*
 * Exposes localized text as read-only static properties, one per resource key, with keys grouped
 * by prefixes such as ListBox_, Maps_, MultiSelect_, Pager_ and PdfViewer_. Every getter passes
 * its own key literal and the shared resourceCulture value to ResourceManager.GetString and
 * returns the result unchanged. Nothing is cached in these properties, so each read performs a
 * fresh lookup and reflects whatever resourceCulture holds at that moment. The getters keep no
 * state of their own and need no call order; they only rely on the class's ResourceManager and
 * resourceCulture members being usable when a property is read.
 */
namespace Blazor.UI.RCL.LocalizationResources {
    internal partial class SfResources {
        
        /// <summary>
        /// The key literal spells the same text as the property name, but the two are not tied
        /// together: renaming the property leaves the lookup on "ListBox_ActionFailureTemplate",
        /// and renaming the resource entry needs this literal changed as well.
        /// </summary>
        internal static string ListBox_ActionFailureTemplate {
            get {
                // No null check or fallback text is applied here; whatever GetString yields for
                // this key and resourceCulture reaches the caller as is.
                return ResourceManager.GetString("ListBox_ActionFailureTemplate", resourceCulture);
            }
        }
        
        internal static string ListBox_FilterLabel {
            get {
                return ResourceManager.GetString("ListBox_FilterLabel", resourceCulture);
            }
        }
        
        /// <summary>
        /// ListBox_MoveAllFrom and ListBox_MoveFrom are separate keys, as are ListBox_MoveAllTo and
        /// ListBox_MoveTo; editing the text behind one leaves its partner unchanged.
        /// </summary>
        internal static string ListBox_MoveAllFrom {
            get {
                return ResourceManager.GetString("ListBox_MoveAllFrom", resourceCulture);
            }
        }
        
        internal static string ListBox_MoveAllTo {
            get {
                return ResourceManager.GetString("ListBox_MoveAllTo", resourceCulture);
            }
        }
        
        internal static string ListBox_MoveDown {
            get {
                return ResourceManager.GetString("ListBox_MoveDown", resourceCulture);
            }
        }
        
        internal static string ListBox_MoveFrom {
            get {
                return ResourceManager.GetString("ListBox_MoveFrom", resourceCulture);
            }
        }
        
        internal static string ListBox_MoveTo {
            get {
                return ResourceManager.GetString("ListBox_MoveTo", resourceCulture);
            }
        }
        
        internal static string ListBox_MoveUp {
            get {
                return ResourceManager.GetString("ListBox_MoveUp", resourceCulture);
            }
        }
        
        /// <summary>
        /// ListBox_NoRecordsTemplate shares its suffix with MultiSelect_NoRecordsTemplate and
        /// Mention_NoRecordsTemplate, but each getter sends its full prefixed key, so the three can
        /// be localized independently.
        /// </summary>
        internal static string ListBox_NoRecordsTemplate {
            get {
                return ResourceManager.GetString("ListBox_NoRecordsTemplate", resourceCulture);
            }
        }
        
        /// <summary>
        /// ListBox_SelectAllText and ListBox_UnSelectAllText mirror MultiSelect_SelectAllText and
        /// MultiSelect_UnSelectAllText; the four keys are independent, so wording changed for the
        /// list box does not reach the multi-select properties.
        /// </summary>
        internal static string ListBox_SelectAllText {
            get {
                return ResourceManager.GetString("ListBox_SelectAllText", resourceCulture);
            }
        }
        
        internal static string ListBox_UnSelectAllText {
            get {
                return ResourceManager.GetString("ListBox_UnSelectAllText", resourceCulture);
            }
        }
        
        /// <summary>
        /// The Maps_ group reads resourceCulture on every access like the rest, so two reads of
        /// Maps_ImageNotFound on either side of a change to that value return text for different
        /// cultures.
        /// </summary>
        internal static string Maps_ImageNotFound {
            get {
                return ResourceManager.GetString("Maps_ImageNotFound", resourceCulture);
            }
        }
        
        internal static string Maps_Pan {
            get {
                return ResourceManager.GetString("Maps_Pan", resourceCulture);
            }
        }
        
        internal static string Maps_Reset {
            get {
                return ResourceManager.GetString("Maps_Reset", resourceCulture);
            }
        }
        
        /// <summary>
        /// Maps_Zoom is its own key, distinct from Maps_ZoomIn and Maps_ZoomOut; the shared start
        /// of the names plays no part in the lookup, which uses the full literal.
        /// </summary>
        internal static string Maps_Zoom {
            get {
                return ResourceManager.GetString("Maps_Zoom", resourceCulture);
            }
        }
        
        internal static string Maps_ZoomIn {
            get {
                return ResourceManager.GetString("Maps_ZoomIn", resourceCulture);
            }
        }
        
        internal static string Maps_ZoomOut {
            get {
                return ResourceManager.GetString("Maps_ZoomOut", resourceCulture);
            }
        }
        
        /// <summary>
        /// Mention_NoRecordsTemplate is the only member with the Mention_ prefix, and its getter
        /// does not fall back to the ListBox_ or MultiSelect_ entry of the same suffix.
        /// </summary>
        internal static string Mention_NoRecordsTemplate {
            get {
                return ResourceManager.GetString("Mention_NoRecordsTemplate", resourceCulture);
            }
        }
        
        /// <summary>
        /// Message_Close and PdfViewer_Close are different keys read through identical getters, so
        /// their text may differ within one culture.
        /// </summary>
        internal static string Message_Close {
            get {
                return ResourceManager.GetString("Message_Close", resourceCulture);
            }
        }
        
        /// <summary>
        /// The MultiSelect_ getters reuse suffixes seen under ListBox_, namely
        /// ActionFailureTemplate, NoRecordsTemplate, SelectAllText and UnSelectAllText, yet each
        /// one requests its own prefixed key.
        /// </summary>
        internal static string MultiSelect_ActionFailureTemplate {
            get {
                return ResourceManager.GetString("MultiSelect_ActionFailureTemplate", resourceCulture);
            }
        }
        
        internal static string MultiSelect_NoRecordsTemplate {
            get {
                return ResourceManager.GetString("MultiSelect_NoRecordsTemplate", resourceCulture);
            }
        }
        
        /// <summary>
        /// MultiSelect_OverflowCountTemplate and MultiSelect_TotalCountTemplate are returned
        /// exactly as stored; no arguments beyond key and culture are passed, so nothing is
        /// substituted into the text at this level.
        /// </summary>
        internal static string MultiSelect_OverflowCountTemplate {
            get {
                return ResourceManager.GetString("MultiSelect_OverflowCountTemplate", resourceCulture);
            }
        }
        
        internal static string MultiSelect_SelectAllText {
            get {
                return ResourceManager.GetString("MultiSelect_SelectAllText", resourceCulture);
            }
        }
        
        internal static string MultiSelect_TotalCountTemplate {
            get {
                return ResourceManager.GetString("MultiSelect_TotalCountTemplate", resourceCulture);
            }
        }
        
        internal static string MultiSelect_UnSelectAllText {
            get {
                return ResourceManager.GetString("MultiSelect_UnSelectAllText", resourceCulture);
            }
        }
        
        /// <summary>
        /// NumericTextBox_DecrementTitle and NumericTextBox_IncrementTitle are the only two members
        /// with the NumericTextBox_ prefix.
        /// </summary>
        internal static string NumericTextBox_DecrementTitle {
            get {
                return ResourceManager.GetString("NumericTextBox_DecrementTitle", resourceCulture);
            }
        }
        
        internal static string NumericTextBox_IncrementTitle {
            get {
                return ResourceManager.GetString("NumericTextBox_IncrementTitle", resourceCulture);
            }
        }
        
        /// <summary>
        /// Several Pager_ keys are short fragments, such as Pager_All, Pager_Of, Pager_Page and
        /// Pager_Items; each getter returns its fragment alone, and no getter here joins fragments
        /// together.
        /// </summary>
        internal static string Pager_All {
            get {
                return ResourceManager.GetString("Pager_All", resourceCulture);
            }
        }
        
        /// <summary>
        /// Pager_CurrentPageInfo and Pager_TotalItemsInfo, like the MultiSelect_ count templates,
        /// come back as stored text with nothing filled in by the getter.
        /// </summary>
        internal static string Pager_CurrentPageInfo {
            get {
                return ResourceManager.GetString("Pager_CurrentPageInfo", resourceCulture);
            }
        }
        
        internal static string Pager_ExternalMessage {
            get {
                return ResourceManager.GetString("Pager_ExternalMessage", resourceCulture);
            }
        }
        
        internal static string Pager_FirstPageTooltip {
            get {
                return ResourceManager.GetString("Pager_FirstPageTooltip", resourceCulture);
            }
        }
        
        /// <summary>
        /// Pager_GotoPageARIA and PdfViewer_GoToPage are unrelated keys with different
        /// capitalization; each getter sends its literal exactly as written.
        /// </summary>
        internal static string Pager_GotoPageARIA {
            get {
                return ResourceManager.GetString("Pager_GotoPageARIA", resourceCulture);
            }
        }
        
        internal static string Pager_Items {
            get {
                return ResourceManager.GetString("Pager_Items", resourceCulture);
            }
        }
        
        internal static string Pager_LastPageTooltip {
            get {
                return ResourceManager.GetString("Pager_LastPageTooltip", resourceCulture);
            }
        }
        
        /// <summary>
        /// Pager_NextPagerTooltip and Pager_NextPageTooltip differ by one letter yet are two
        /// separate keys with their own getters; the same holds for Pager_PreviousPagerTooltip and
        /// Pager_PreviousPageTooltip.
        /// </summary>
        internal static string Pager_NextPagerTooltip {
            get {
                return ResourceManager.GetString("Pager_NextPagerTooltip", resourceCulture);
            }
        }
        
        internal static string Pager_NextPageTooltip {
            get {
                return ResourceManager.GetString("Pager_NextPageTooltip", resourceCulture);
            }
        }
        
        internal static string Pager_Of {
            get {
                return ResourceManager.GetString("Pager_Of", resourceCulture);
            }
        }
        
        internal static string Pager_Page {
            get {
                return ResourceManager.GetString("Pager_Page", resourceCulture);
            }
        }
        
        /// <summary>
        /// Pager_PagerAllDropDown, Pager_PagerDropDown and Pager_PagerDropDownARIA are three
        /// independent lookups; none is built from another.
        /// </summary>
        internal static string Pager_PagerAllDropDown {
            get {
                return ResourceManager.GetString("Pager_PagerAllDropDown", resourceCulture);
            }
        }
        
        internal static string Pager_PagerDropDown {
            get {
                return ResourceManager.GetString("Pager_PagerDropDown", resourceCulture);
            }
        }
        
        internal static string Pager_PagerDropDownARIA {
            get {
                return ResourceManager.GetString("Pager_PagerDropDownARIA", resourceCulture);
            }
        }
        
        /// <summary>
        /// Pager_Pages, Pager_Page and Pager_ShowPages are distinct keys, so the singular and
        /// plural forms are each read from their own entry.
        /// </summary>
        internal static string Pager_Pages {
            get {
                return ResourceManager.GetString("Pager_Pages", resourceCulture);
            }
        }
        
        internal static string Pager_PreviousPagerTooltip {
            get {
                return ResourceManager.GetString("Pager_PreviousPagerTooltip", resourceCulture);
            }
        }
        
        internal static string Pager_PreviousPageTooltip {
            get {
                return ResourceManager.GetString("Pager_PreviousPageTooltip", resourceCulture);
            }
        }
        
        internal static string Pager_ShowPages {
            get {
                return ResourceManager.GetString("Pager_ShowPages", resourceCulture);
            }
        }
        
        internal static string Pager_TotalItemsInfo {
            get {
                return ResourceManager.GetString("Pager_TotalItemsInfo", resourceCulture);
            }
        }
        
        /// <summary>
        /// "PdfViewer" is the only key here with no underscore; it is the bare prefix itself, so
        /// this getter looks up that exact entry and not any PdfViewer_ key.
        /// </summary>
        internal static string PdfViewer {
            get {
                return ResourceManager.GetString("PdfViewer", resourceCulture);
            }
        }
        
        /// <summary>
        /// PdfViewer_Accepted and PdfViewer_AcceptedStampMenuItem are separate entries; the same
        /// split between a plain key and a menu-item key recurs for Approved, Confidential,
        /// CustomStamp and Dynamic.
        /// </summary>
        internal static string PdfViewer_Accepted {
            get {
                return ResourceManager.GetString("PdfViewer_Accepted", resourceCulture);
            }
        }
        
        internal static string PdfViewer_AcceptedStampMenuItem {
            get {
                return ResourceManager.GetString("PdfViewer_AcceptedStampMenuItem", resourceCulture);
            }
        }
        
        internal static string PdfViewer_Add {
            get {
                return ResourceManager.GetString("PdfViewer_Add", resourceCulture);
            }
        }
        
        /// <summary>
        /// PdfViewer_AddArrow, PdfViewer_AddCircle, PdfViewer_Addline, PdfViewer_AddPolygon and
        /// PdfViewer_AddRectangle each request their own literal; PdfViewer_Addline is sent with
        /// its lowercase l as written.
        /// </summary>
        internal static string PdfViewer_AddArrow {
            get {
                return ResourceManager.GetString("PdfViewer_AddArrow", resourceCulture);
            }
        }
        
        internal static string PdfViewer_AddCircle {
            get {
                return ResourceManager.GetString("PdfViewer_AddCircle", resourceCulture);
            }
        }
        
        /// <summary>
        /// PdfViewer_AddComment, PdfViewer_AddComments, PdfViewer_Comment, PdfViewer_Comments and
        /// PdfViewer_CommentPanel are five independent keys, so singular and plural forms never
        /// share an entry.
        /// </summary>
        internal static string PdfViewer_AddComment {
            get {
                return ResourceManager.GetString("PdfViewer_AddComment", resourceCulture);
            }
        }
        
        internal static string PdfViewer_AddComments {
            get {
                return ResourceManager.GetString("PdfViewer_AddComments", resourceCulture);
            }
        }
        
        internal static string PdfViewer_Addline {
            get {
                return ResourceManager.GetString("PdfViewer_Addline", resourceCulture);
            }
        }
        
        internal static string PdfViewer_AddPolygon {
            get {
                return ResourceManager.GetString("PdfViewer_AddPolygon", resourceCulture);
            }
        }
        
        internal static string PdfViewer_AddRectangle {
            get {
                return ResourceManager.GetString("PdfViewer_AddRectangle", resourceCulture);
            }
        }
        
        internal static string PdfViewer_AddReply {
            get {
                return ResourceManager.GetString("PdfViewer_AddReply", resourceCulture);
            }
        }
        
        internal static string PdfViewer_AddShapes {
            get {
                return ResourceManager.GetString("PdfViewer_AddShapes", resourceCulture);
            }
        }
        
        internal static string PdfViewer_AddStamp {
            get {
                return ResourceManager.GetString("PdfViewer_AddStamp", resourceCulture);
            }
        }
        
        /// <summary>
        /// The three PdfViewer_AIAssist keys are read like every other key; nothing in these
        /// getters checks whether a culture supplies them.
        /// </summary>
        internal static string PdfViewer_AIAssistBannerSubtitle {
            get {
                return ResourceManager.GetString("PdfViewer_AIAssistBannerSubtitle", resourceCulture);
            }
        }
        
        internal static string PdfViewer_AIAssistBannerTitle {
            get {
                return ResourceManager.GetString("PdfViewer_AIAssistBannerTitle", resourceCulture);
            }
        }
        
        internal static string PdfViewer_AIAssistHeader {
            get {
                return ResourceManager.GetString("PdfViewer_AIAssistHeader", resourceCulture);
            }
        }
        
        /// <summary>
        /// PdfViewer_AlignCenterMenuItem has no plain PdfViewer_AlignCenter partner among these
        /// members, while left and right have both forms; PdfViewer_Center is a separate key.
        /// </summary>
        internal static string PdfViewer_AlignCenterMenuItem {
            get {
                return ResourceManager.GetString("PdfViewer_AlignCenterMenuItem", resourceCulture);
            }
        }
        
        internal static string PdfViewer_AlignLeft {
            get {
                return ResourceManager.GetString("PdfViewer_AlignLeft", resourceCulture);
            }
        }
        
        internal static string PdfViewer_AlignLeftMenuItem {
            get {
                return ResourceManager.GetString("PdfViewer_AlignLeftMenuItem", resourceCulture);
            }
        }
        
        internal static string PdfViewer_Alignment {
            get {
                return ResourceManager.GetString("PdfViewer_Alignment", resourceCulture);
            }
        }
        
        internal static string PdfViewer_AlignRight {
            get {
                return ResourceManager.GetString("PdfViewer_AlignRight", resourceCulture);
            }
        }
        
        internal static string PdfViewer_AlignRightMenuItem {
            get {
                return ResourceManager.GetString("PdfViewer_AlignRightMenuItem", resourceCulture);
            }
        }
        
        internal static string PdfViewer_Annotation {
            get {
                return ResourceManager.GetString("PdfViewer_Annotation", resourceCulture);
            }
        }
        
        internal static string PdfViewer_AnnotationEditText {
            get {
                return ResourceManager.GetString("PdfViewer_AnnotationEditText", resourceCulture);
            }
        }
        
        internal static string PdfViewer_Appearance {
            get {
                return ResourceManager.GetString("PdfViewer_Appearance", resourceCulture);
            }
        }
        
        internal static string PdfViewer_Apply {
            get {
                return ResourceManager.GetString("PdfViewer_Apply", resourceCulture);
            }
        }
        
        internal static string PdfViewer_Approved {
            get {
                return ResourceManager.GetString("PdfViewer_Approved", resourceCulture);
            }
        }
        
        /// <summary>
        /// PdfViewer_ApprovedBusinesStampMenuItem and PdfViewer_ApprovedStampMenuItem are two
        /// entries alongside PdfViewer_Approved; the business literal is sent as spelled, with
        /// "Busines".
        /// </summary>
        internal static string PdfViewer_ApprovedBusinesStampMenuItem {
            get {
                return ResourceManager.GetString("PdfViewer_ApprovedBusinesStampMenuItem", resourceCulture);
            }
        }
        
        internal static string PdfViewer_ApprovedStampMenuItem {
            get {
                return ResourceManager.GetString("PdfViewer_ApprovedStampMenuItem", resourceCulture);
            }
        }
        
        internal static string PdfViewer_AreaMenuItem {
            get {
                return ResourceManager.GetString("PdfViewer_AreaMenuItem", resourceCulture);
            }
        }
        
        internal static string PdfViewer_Automatic {
            get {
                return ResourceManager.GetString("PdfViewer_Automatic", resourceCulture);
            }
        }
        
        /// <summary>
        /// PdfViewer_Bold and PdfViewer_BoldIconMenuItem are read independently, so the menu text
        /// and the plain label can differ.
        /// </summary>
        internal static string PdfViewer_Bold {
            get {
                return ResourceManager.GetString("PdfViewer_Bold", resourceCulture);
            }
        }
        
        internal static string PdfViewer_BoldIconMenuItem {
            get {
                return ResourceManager.GetString("PdfViewer_BoldIconMenuItem", resourceCulture);
            }
        }
        
        internal static string PdfViewer_Bookmarks {
            get {
                return ResourceManager.GetString("PdfViewer_Bookmarks", resourceCulture);
            }
        }
        
        /// <summary>
        /// PdfViewer_Border, PdfViewer_BorderColor and PdfViewer_BorderThickness are three separate
        /// lookups; PdfViewer_ChangeThickness is a fourth, unrelated key.
        /// </summary>
        internal static string PdfViewer_Border {
            get {
                return ResourceManager.GetString("PdfViewer_Border", resourceCulture);
            }
        }
        
        internal static string PdfViewer_BorderColor {
            get {
                return ResourceManager.GetString("PdfViewer_BorderColor", resourceCulture);
            }
        }
        
        internal static string PdfViewer_BorderThickness {
            get {
                return ResourceManager.GetString("PdfViewer_BorderThickness", resourceCulture);
            }
        }
        
        /// <summary>
        /// This key carries underscores after its prefix, as do PdfViewer_Draw_hand_Signature and
        /// PdfViewer_Enter_Signature_as_Name; the whole literal goes to GetString, so the part
        /// after "PdfViewer_" is "Browse_Signature_Image", not one word.
        /// </summary>
        internal static string PdfViewer_Browse_Signature_Image {
            get {
                return ResourceManager.GetString("PdfViewer_Browse_Signature_Image", resourceCulture);
            }
        }
        
        internal static string PdfViewer_Button {
            get {
                return ResourceManager.GetString("PdfViewer_Button", resourceCulture);
            }
        }
        
        /// <summary>
        /// PdfViewer_Calibrate and its Area, Distance, Perimeter, Radius, Volume and two
        /// ShapesDropdown variants make eight separate lookups.
        /// </summary>
        internal static string PdfViewer_Calibrate {
            get {
                return ResourceManager.GetString("PdfViewer_Calibrate", resourceCulture);
            }
        }
        
        internal static string PdfViewer_CalibrateArea {
            get {
                return ResourceManager.GetString("PdfViewer_CalibrateArea", resourceCulture);
            }
        }
        
        internal static string PdfViewer_CalibrateDistance {
            get {
                return ResourceManager.GetString("PdfViewer_CalibrateDistance", resourceCulture);
            }
        }
        
        internal static string PdfViewer_CalibratePerimeter {
            get {
                return ResourceManager.GetString("PdfViewer_CalibratePerimeter", resourceCulture);
            }
        }
        
        internal static string PdfViewer_CalibrateRadius {
            get {
                return ResourceManager.GetString("PdfViewer_CalibrateRadius", resourceCulture);
            }
        }
        
        /// <summary>
        /// This literal spells "Dropdown" while PdfViewer_CalibrateShapesDropDownPopupOpened spells
        /// "DropDown"; each is passed to GetString exactly as written.
        /// </summary>
        internal static string PdfViewer_CalibrateShapesDropdownButton {
            get {
                return ResourceManager.GetString("PdfViewer_CalibrateShapesDropdownButton", resourceCulture);
            }
        }
        
        internal static string PdfViewer_CalibrateShapesDropDownPopupOpened {
            get {
                return ResourceManager.GetString("PdfViewer_CalibrateShapesDropDownPopupOpened", resourceCulture);
            }
        }
        
        internal static string PdfViewer_CalibrateVolume {
            get {
                return ResourceManager.GetString("PdfViewer_CalibrateVolume", resourceCulture);
            }
        }
        
        /// <summary>
        /// PdfViewer_Cancel and PdfViewer_Cancelled are distinct keys, one for the action and one
        /// for the past-tense form.
        /// </summary>
        internal static string PdfViewer_Cancel {
            get {
                return ResourceManager.GetString("PdfViewer_Cancel", resourceCulture);
            }
        }
        
        internal static string PdfViewer_Cancelled {
            get {
                return ResourceManager.GetString("PdfViewer_Cancelled", resourceCulture);
            }
        }
        
        internal static string PdfViewer_Center {
            get {
                return ResourceManager.GetString("PdfViewer_Center", resourceCulture);
            }
        }
        
        internal static string PdfViewer_ChangeThickness {
            get {
                return ResourceManager.GetString("PdfViewer_ChangeThickness", resourceCulture);
            }
        }
        
        internal static string PdfViewer_Checkbox {
            get {
                return ResourceManager.GetString("PdfViewer_Checkbox", resourceCulture);
            }
        }
        
        internal static string PdfViewer_Checked {
            get {
                return ResourceManager.GetString("PdfViewer_Checked", resourceCulture);
            }
        }
        
        internal static string PdfViewer_Clear {
            get {
                return ResourceManager.GetString("PdfViewer_Clear", resourceCulture);
            }
        }
        
        /// <summary>
        /// PdfViewer_Clienterror, PdfViewer_Corspolicyerror, PdfViewer_ConnectionLostErrorContent,
        /// PdfViewer_CredentialErrorContent and PdfViewer_ErrorDialogHeader only return text; no
        /// getter carries an error code or detail.
        /// </summary>
        internal static string PdfViewer_Clienterror {
            get {
                return ResourceManager.GetString("PdfViewer_Clienterror", resourceCulture);
            }
        }
        
        /// <summary>
        /// PdfViewer_Close, PdfViewer_CloseAnnotationToolbarButton, PdfViewer_Closed and
        /// PdfViewer_ClosedArrow are four keys that share a start but are looked up separately.
        /// </summary>
        internal static string PdfViewer_Close {
            get {
                return ResourceManager.GetString("PdfViewer_Close", resourceCulture);
            }
        }
        
        internal static string PdfViewer_CloseAnnotationToolbarButton {
            get {
                return ResourceManager.GetString("PdfViewer_CloseAnnotationToolbarButton", resourceCulture);
            }
        }
        
        internal static string PdfViewer_Closed {
            get {
                return ResourceManager.GetString("PdfViewer_Closed", resourceCulture);
            }
        }
        
        internal static string PdfViewer_ClosedArrow {
            get {
                return ResourceManager.GetString("PdfViewer_ClosedArrow", resourceCulture);
            }
        }
        
        internal static string PdfViewer_ColorEdit {
            get {
                return ResourceManager.GetString("PdfViewer_ColorEdit", resourceCulture);
            }
        }
        
        internal static string PdfViewer_Comment {
            get {
                return ResourceManager.GetString("PdfViewer_Comment", resourceCulture);
            }
        }
        
        internal static string PdfViewer_CommentPanel {
            get {
                return ResourceManager.GetString("PdfViewer_CommentPanel", resourceCulture);
            }
        }
        
        internal static string PdfViewer_Comments {
            get {
                return ResourceManager.GetString("PdfViewer_Comments", resourceCulture);
            }
        }
        
        internal static string PdfViewer_Completed {
            get {
                return ResourceManager.GetString("PdfViewer_Completed", resourceCulture);
            }
        }
        
        /// <summary>
        /// The business stamp menu keys for Completed, Confidential, Draft, Final, ForComment and
        /// ForPublicRelease each sit beside a plain key of the same stem; spellings such as
        /// "Buiness" in PdfViewer_FinalBuinessStampMenuItem are sent as written.
        /// </summary>
        internal static string PdfViewer_CompletedBusinessStampMenuItem {
            get {
                return ResourceManager.GetString("PdfViewer_CompletedBusinessStampMenuItem", resourceCulture);
            }
        }
        
        internal static string PdfViewer_Confidential {
            get {
                return ResourceManager.GetString("PdfViewer_Confidential", resourceCulture);
            }
        }
        
        internal static string PdfViewer_ConfidentialBusinessStampMenuItem {
            get {
                return ResourceManager.GetString("PdfViewer_ConfidentialBusinessStampMenuItem", resourceCulture);
            }
        }
        
        internal static string PdfViewer_ConfidentialStampMenuItem {
            get {
                return ResourceManager.GetString("PdfViewer_ConfidentialStampMenuItem", resourceCulture);
            }
        }
        
        internal static string PdfViewer_ConnectionLostErrorContent {
            get {
                return ResourceManager.GetString("PdfViewer_ConnectionLostErrorContent", resourceCulture);
            }
        }
        
        internal static string PdfViewer_Copy {
            get {
                return ResourceManager.GetString("PdfViewer_Copy", resourceCulture);
            }
        }
        
        internal static string PdfViewer_Corspolicyerror {
            get {
                return ResourceManager.GetString("PdfViewer_Corspolicyerror", resourceCulture);
            }
        }
        
        /// <summary>
        /// PdfViewer_Courier and PdfViewer_Helvetica go through the same culture-based lookup as
        /// every other key, so a culture's entries may give them their own text.
        /// </summary>
        internal static string PdfViewer_Courier {
            get {
                return ResourceManager.GetString("PdfViewer_Courier", resourceCulture);
            }
        }
        
        internal static string PdfViewer_Create {
            get {
                return ResourceManager.GetString("PdfViewer_Create", resourceCulture);
            }
        }
        
        internal static string PdfViewer_CredentialErrorContent {
            get {
                return ResourceManager.GetString("PdfViewer_CredentialErrorContent", resourceCulture);
            }
        }
        
        internal static string PdfViewer_CurrentPage {
            get {
                return ResourceManager.GetString("PdfViewer_CurrentPage", resourceCulture);
            }
        }
        
        internal static string PdfViewer_CustomStamp {
            get {
                return ResourceManager.GetString("PdfViewer_CustomStamp", resourceCulture);
            }
        }
        
        internal static string PdfViewer_CustomStampMenuItem {
            get {
                return ResourceManager.GetString("PdfViewer_CustomStampMenuItem", resourceCulture);
            }
        }
        
        internal static string PdfViewer_Cut {
            get {
                return ResourceManager.GetString("PdfViewer_Cut", resourceCulture);
            }
        }
        
        /// <summary>
        /// PdfViewer_DashedStyle and PdfViewer_DottedStyle are separate entries read the same way.
        /// </summary>
        internal static string PdfViewer_DashedStyle {
            get {
                return ResourceManager.GetString("PdfViewer_DashedStyle", resourceCulture);
            }
        }
        
        /// <summary>
        /// PdfViewer_Delete, PdfViewer_DeleteContext and PdfViewer_DeleteFormField are three keys;
        /// choosing among them happens wherever a getter is called, not here.
        /// </summary>
        internal static string PdfViewer_Delete {
            get {
                return ResourceManager.GetString("PdfViewer_Delete", resourceCulture);
            }
        }
        
        internal static string PdfViewer_DeleteContext {
            get {
                return ResourceManager.GetString("PdfViewer_DeleteContext", resourceCulture);
            }
        }
        
        internal static string PdfViewer_DeleteFormField {
            get {
                return ResourceManager.GetString("PdfViewer_DeleteFormField", resourceCulture);
            }
        }
        
        internal static string PdfViewer_Depth {
            get {
                return ResourceManager.GetString("PdfViewer_Depth", resourceCulture);
            }
        }
        
        internal static string PdfViewer_Diamond {
            get {
                return ResourceManager.GetString("PdfViewer_Diamond", resourceCulture);
            }
        }
        
        /// <summary>
        /// PdfViewer_Diamond and PdfViewer_DiamondArrow are distinct keys, as are
        /// PdfViewer_ClosedArrow and PdfViewer_EndArrow.
        /// </summary>
        internal static string PdfViewer_DiamondArrow {
            get {
                return ResourceManager.GetString("PdfViewer_DiamondArrow", resourceCulture);
            }
        }
        
        internal static string PdfViewer_DistanceMenuItem {
            get {
                return ResourceManager.GetString("PdfViewer_DistanceMenuItem", resourceCulture);
            }
        }
        
        internal static string PdfViewer_DottedStyle {
            get {
                return ResourceManager.GetString("PdfViewer_DottedStyle", resourceCulture);
            }
        }
        
        internal static string PdfViewer_Down {
            get {
                return ResourceManager.GetString("PdfViewer_Down", resourceCulture);
            }
        }
        
        /// <summary>
        /// PdfViewer_Download and PdfViewer_DownloadFile are two independent lookups.
        /// </summary>
        internal static string PdfViewer_Download {
            get {
                return ResourceManager.GetString("PdfViewer_Download", resourceCulture);
            }
        }
        
        internal static string PdfViewer_DownloadFile {
            get {
                return ResourceManager.GetString("PdfViewer_DownloadFile", resourceCulture);
            }
        }
        
        internal static string PdfViewer_Draft {
            get {
                return ResourceManager.GetString("PdfViewer_Draft", resourceCulture);
            }
        }
        
        internal static string PdfViewer_DraftBusinessStampMenuItem {
            get {
                return ResourceManager.GetString("PdfViewer_DraftBusinessStampMenuItem", resourceCulture);
            }
        }
        
        internal static string PdfViewer_Draw_hand_Signature {
            get {
                return ResourceManager.GetString("PdfViewer_Draw_hand_Signature", resourceCulture);
            }
        }
        
        /// <summary>
        /// PdfViewer_DrawFreehand, PdfViewer_DrawInk, PdfViewer_DrawSignature and
        /// PdfViewer_Draw_hand_Signature are four separate keys despite their shared start.
        /// </summary>
        internal static string PdfViewer_DrawFreehand {
            get {
                return ResourceManager.GetString("PdfViewer_DrawFreehand", resourceCulture);
            }
        }
        
        internal static string PdfViewer_DrawInk {
            get {
                return ResourceManager.GetString("PdfViewer_DrawInk", resourceCulture);
            }
        }
        
        internal static string PdfViewer_DrawSignature {
            get {
                return ResourceManager.GetString("PdfViewer_DrawSignature", resourceCulture);
            }
        }
        
        internal static string PdfViewer_DropDown {
            get {
                return ResourceManager.GetString("PdfViewer_DropDown", resourceCulture);
            }
        }
        
        internal static string PdfViewer_Dynamic {
            get {
                return ResourceManager.GetString("PdfViewer_Dynamic", resourceCulture);
            }
        }
        
        internal static string PdfViewer_DynamicStampMenuItem {
            get {
                return ResourceManager.GetString("PdfViewer_DynamicStampMenuItem", resourceCulture);
            }
        }
        
        internal static string PdfViewer_Edit {
            get {
                return ResourceManager.GetString("PdfViewer_Edit", resourceCulture);
            }
        }
        
        internal static string PdfViewer_EndArrow {
            get {
                return ResourceManager.GetString("PdfViewer_EndArrow", resourceCulture);
            }
        }
        
        internal static string PdfViewer_Enter_Signature_as_Name {
            get {
                return ResourceManager.GetString("PdfViewer_Enter_Signature_as_Name", resourceCulture);
            }
        }
        
        /// <summary>
        /// The getter only returns the prompt text for this key; it takes no input and reads no
        /// password.
        /// </summary>
        internal static string PdfViewer_EnterPassword {
            get {
                return ResourceManager.GetString("PdfViewer_EnterPassword", resourceCulture);
            }
        }
        
        internal static string PdfViewer_ErrorDialogHeader {
            get {
                return ResourceManager.GetString("PdfViewer_ErrorDialogHeader", resourceCulture);
            }
        }
        
        internal static string PdfViewer_EvenPagesOnly {
            get {
                return ResourceManager.GetString("PdfViewer_EvenPagesOnly", resourceCulture);
            }
        }
        
        /// <summary>
        /// PdfViewer_ExportAnnotations, PdfViewer_ExportFailed and PdfViewer_ExportXFDF mirror
        /// PdfViewer_ImportAnnotations, PdfViewer_ImportFailed and PdfViewer_ImportXFDF, each pair
        /// read from separate entries.
        /// </summary>
        internal static string PdfViewer_ExportAnnotations {
            get {
                return ResourceManager.GetString("PdfViewer_ExportAnnotations", resourceCulture);
            }
        }
        
        internal static string PdfViewer_ExportFailed {
            get {
                return ResourceManager.GetString("PdfViewer_ExportFailed", resourceCulture);
            }
        }
        
        internal static string PdfViewer_ExportXFDF {
            get {
                return ResourceManager.GetString("PdfViewer_ExportXFDF", resourceCulture);
            }
        }
        
        /// <summary>
        /// PdfViewer_FileCorrupted and PdfViewer_FileCorruptedContent are a pair of keys, and
        /// PdfViewer_FileNotFound a third.
        /// </summary>
        internal static string PdfViewer_FileCorrupted {
            get {
                return ResourceManager.GetString("PdfViewer_FileCorrupted", resourceCulture);
            }
        }
        
        internal static string PdfViewer_FileCorruptedContent {
            get {
                return ResourceManager.GetString("PdfViewer_FileCorruptedContent", resourceCulture);
            }
        }
        
        internal static string PdfViewer_FileNotFound {
            get {
                return ResourceManager.GetString("PdfViewer_FileNotFound", resourceCulture);
            }
        }
        
        /// <summary>
        /// PdfViewer_Fill, PdfViewer_FillColor, PdfViewer_FillColorComboEdit and
        /// PdfViewer_FillOpacity are four independent keys.
        /// </summary>
        internal static string PdfViewer_Fill {
            get {
                return ResourceManager.GetString("PdfViewer_Fill", resourceCulture);
            }
        }
        
        internal static string PdfViewer_FillColor {
            get {
                return ResourceManager.GetString("PdfViewer_FillColor", resourceCulture);
            }
        }
        
        internal static string PdfViewer_FillColorComboEdit {
            get {
                return ResourceManager.GetString("PdfViewer_FillColorComboEdit", resourceCulture);
            }
        }
        
        internal static string PdfViewer_FillOpacity {
            get {
                return ResourceManager.GetString("PdfViewer_FillOpacity", resourceCulture);
            }
        }
        
        internal static string PdfViewer_Final {
            get {
                return ResourceManager.GetString("PdfViewer_Final", resourceCulture);
            }
        }
        
        internal static string PdfViewer_FinalBuinessStampMenuItem {
            get {
                return ResourceManager.GetString("PdfViewer_FinalBuinessStampMenuItem", resourceCulture);
            }
        }
        
        internal static string PdfViewer_Findindocument {
            get {
                return ResourceManager.GetString("PdfViewer_Findindocument", resourceCulture);
            }
        }
        
        internal static string PdfViewer_FirstText {
            get {
                return ResourceManager.GetString("PdfViewer_FirstText", resourceCulture);
            }
        }
        
        /// <summary>
        /// PdfViewer_FitHeight, PdfViewer_FitPage and PdfViewer_FitWidth are three separate
        /// lookups.
        /// </summary>
        internal static string PdfViewer_FitHeight {
            get {
                return ResourceManager.GetString("PdfViewer_FitHeight", resourceCulture);
            }
        }
        
        internal static string PdfViewer_FitPage {
            get {
                return ResourceManager.GetString("PdfViewer_FitPage", resourceCulture);
            }
        }
        
        internal static string PdfViewer_FitWidth {
            get {
                return ResourceManager.GetString("PdfViewer_FitWidth", resourceCulture);
            }
        }
        
        /// <summary>
        /// The font keys come in pairs with a ComboEdit variant for color, family and size, while
        /// PdfViewer_FontStyle stands alone.
        /// </summary>
        internal static string PdfViewer_FontColor {
            get {
                return ResourceManager.GetString("PdfViewer_FontColor", resourceCulture);
            }
        }
        
        internal static string PdfViewer_FontColorComboEdit {
            get {
                return ResourceManager.GetString("PdfViewer_FontColorComboEdit", resourceCulture);
            }
        }
        
        internal static string PdfViewer_FontFamily {
            get {
                return ResourceManager.GetString("PdfViewer_FontFamily", resourceCulture);
            }
        }
        
        internal static string PdfViewer_FontFamilyComboEdit {
            get {
                return ResourceManager.GetString("PdfViewer_FontFamilyComboEdit", resourceCulture);
            }
        }
        
        internal static string PdfViewer_FontSize {
            get {
                return ResourceManager.GetString("PdfViewer_FontSize", resourceCulture);
            }
        }
        
        internal static string PdfViewer_FontSizeComboEdit {
            get {
                return ResourceManager.GetString("PdfViewer_FontSizeComboEdit", resourceCulture);
            }
        }
        
        internal static string PdfViewer_FontStyle {
            get {
                return ResourceManager.GetString("PdfViewer_FontStyle", resourceCulture);
            }
        }
        
        internal static string PdfViewer_ForComment {
            get {
                return ResourceManager.GetString("PdfViewer_ForComment", resourceCulture);
            }
        }
        
        internal static string PdfViewer_ForCommentBusinessStampMenuItem {
            get {
                return ResourceManager.GetString("PdfViewer_ForCommentBusinessStampMenuItem", resourceCulture);
            }
        }
        
        /// <summary>
        /// PdfViewer_Format, PdfViewer_FormDesigner and PdfViewer_FormDesignerText are three keys,
        /// distinct from the ForComment and ForPublicRelease keys around them.
        /// </summary>
        internal static string PdfViewer_Format {
            get {
                return ResourceManager.GetString("PdfViewer_Format", resourceCulture);
            }
        }
        
        internal static string PdfViewer_FormDesigner {
            get {
                return ResourceManager.GetString("PdfViewer_FormDesigner", resourceCulture);
            }
        }
        
        internal static string PdfViewer_FormDesignerText {
            get {
                return ResourceManager.GetString("PdfViewer_FormDesignerText", resourceCulture);
            }
        }
        
        internal static string PdfViewer_ForPublicRelease {
            get {
                return ResourceManager.GetString("PdfViewer_ForPublicRelease", resourceCulture);
            }
        }
        
        internal static string PdfViewer_ForPublicReleaseBusinessStampMenuItem {
            get {
                return ResourceManager.GetString("PdfViewer_ForPublicReleaseBusinessStampMenuItem", resourceCulture);
            }
        }
        
        internal static string PdfViewer_FreeText {
            get {
                return ResourceManager.GetString("PdfViewer_FreeText", resourceCulture);
            }
        }
        
        internal static string PdfViewer_General {
            get {
                return ResourceManager.GetString("PdfViewer_General", resourceCulture);
            }
        }
        
        /// <summary>
        /// PdfViewer_GoToFirstPage, PdfViewer_GoToLastPage, PdfViewer_GoToPage and
        /// PdfViewer_GoToPageNumberTextBox are four independent lookups.
        /// </summary>
        internal static string PdfViewer_GoToFirstPage {
            get {
                return ResourceManager.GetString("PdfViewer_GoToFirstPage", resourceCulture);
            }
        }
        
        internal static string PdfViewer_GoToLastPage {
            get {
                return ResourceManager.GetString("PdfViewer_GoToLastPage", resourceCulture);
            }
        }
        
        internal static string PdfViewer_GoToPage {
            get {
                return ResourceManager.GetString("PdfViewer_GoToPage", resourceCulture);
            }
        }
        
        internal static string PdfViewer_GoToPageNumberTextBox {
            get {
                return ResourceManager.GetString("PdfViewer_GoToPageNumberTextBox", resourceCulture);
            }
        }
        
        /// <summary>
        /// PdfViewer_HandwrittenInitialDialogHeaderText and
        /// PdfViewer_HandwrittenSignatureDialogHeaderText are two keys, so the initial and
        /// signature dialogs can carry different headers.
        /// </summary>
        internal static string PdfViewer_HandwrittenInitialDialogHeaderText {
            get {
                return ResourceManager.GetString("PdfViewer_HandwrittenInitialDialogHeaderText", resourceCulture);
            }
        }
        
        internal static string PdfViewer_HandwrittenSignatureDialogHeaderText {
            get {
                return ResourceManager.GetString("PdfViewer_HandwrittenSignatureDialogHeaderText", resourceCulture);
            }
        }
        
        internal static string PdfViewer_Helvetica {
            get {
                return ResourceManager.GetString("PdfViewer_Helvetica", resourceCulture);
            }
        }
        
        /// <summary>
        /// PdfViewer_Hidden and PdfViewer_HiddenPrintable are separate entries.
        /// </summary>
        internal static string PdfViewer_Hidden {
            get {
                return ResourceManager.GetString("PdfViewer_Hidden", resourceCulture);
            }
        }
        
        internal static string PdfViewer_HiddenPrintable {
            get {
                return ResourceManager.GetString("PdfViewer_HiddenPrintable", resourceCulture);
            }
        }
        
        /// <summary>
        /// PdfViewer_Highlight and PdfViewer_HighlightContext are read from separate entries, just
        /// as PdfViewer_Delete and PdfViewer_DeleteContext are.
        /// </summary>
        internal static string PdfViewer_Highlight {
            get {
                return ResourceManager.GetString("PdfViewer_Highlight", resourceCulture);
            }
        }
        
        internal static string PdfViewer_HighlightContext {
            get {
                return ResourceManager.GetString("PdfViewer_HighlightContext", resourceCulture);
            }
        }
        
        internal static string PdfViewer_ImportAnnotations {
            get {
                return ResourceManager.GetString("PdfViewer_ImportAnnotations", resourceCulture);
            }
        }
        
        internal static string PdfViewer_ImportFailed {
            get {
                return ResourceManager.GetString("PdfViewer_ImportFailed", resourceCulture);
            }
        }
        
        internal static string PdfViewer_ImportXFDF {
            get {
                return ResourceManager.GetString("PdfViewer_ImportXFDF", resourceCulture);
            }
        }
        
        /// <summary>
        /// Like every member here, this getter is internal, static and get-only, sends a literal
        /// key together with resourceCulture, and returns the result directly.
        /// </summary>
        internal static string PdfViewer_InformationOnly {
            get {
                return ResourceManager.GetString("PdfViewer_InformationOnly", resourceCulture);
            }
        }
    }
}
