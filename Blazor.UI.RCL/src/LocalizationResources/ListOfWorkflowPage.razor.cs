/*
 * Exposes localized UI strings for the PdfViewer and PivotView components as read-only static
 * properties of SfResources. Each getter passes its own key to ResourceManager.GetString together
 * with resourceCulture. Nothing is cached here: every read performs a fresh lookup, so the text
 * returned follows whatever resourceCulture holds at that moment. The getters share no state
 * beyond those two members and may be read in any order. With the standard System.Resources
 * lookup, a key that has no entry anywhere in the fallback chain yields null rather than an
 * exception, so callers must tolerate a null string.
 */
namespace Blazor.UI.RCL.LocalizationResources {
    internal partial class SfResources {
        
        /// <summary>
        /// The key literal matches the property name exactly, as it does for every getter here. The
        /// default ResourceManager lookup is case-sensitive, so renaming the resource entry without
        /// also editing this literal makes the getter return null.
        /// </summary>
        internal static string PdfViewer_InformationOnlyBusinessStampMenuItem {
            get {
                // resourceCulture is read on each call rather than captured once. For example, if
                // it is set to fr-FR before a read, the lookup tries fr-FR, then fr, then the
                // neutral resources before giving up.
                return ResourceManager.GetString("PdfViewer_InformationOnlyBusinessStampMenuItem", resourceCulture);
            }
        }
        
        /// <summary>
        /// This key is distinct from PdfViewer_Save_Initial and PdfViewer_InitialHere. Each is its
        /// own resource entry, so editing or translating one leaves the others untouched.
        /// </summary>
        internal static string PdfViewer_Initial {
            get {
                return ResourceManager.GetString("PdfViewer_Initial", resourceCulture);
            }
        }
        
        /// <summary>
        /// If resourceCulture is null at the moment of the read, GetString uses the calling
        /// thread's current UI culture instead. The result can then differ between threads running
        /// under different cultures.
        /// </summary>
        internal static string PdfViewer_InitialHere {
            get {
                return ResourceManager.GetString("PdfViewer_InitialHere", resourceCulture);
            }
        }
        
        /// <summary>
        /// This is the menu-item variant of the InitialHere key, and the two are looked up
        /// independently. A culture file that supplies only one of them still falls back to the
        /// neutral text for the other.
        /// </summary>
        internal static string PdfViewer_InitialHereStampMenuItem {
            get {
                return ResourceManager.GetString("PdfViewer_InitialHereStampMenuItem", resourceCulture);
            }
        }
        
        /// <summary>
        /// Like every property here, this has no setter. The returned text can change only by
        /// editing the resource entry or by switching resourceCulture, never by assignment from
        /// code.
        /// </summary>
        internal static string PdfViewer_InsertSignature {
            get {
                return ResourceManager.GetString("PdfViewer_InsertSignature", resourceCulture);
            }
        }
        
        /// <summary>
        /// A missing translation surfaces as the neutral-culture text, or as null when even the
        /// neutral resources lack the key. The getter itself performs no check on either outcome.
        /// </summary>
        internal static string PdfViewer_InvalidPassword {
            get {
                return ResourceManager.GetString("PdfViewer_InvalidPassword", resourceCulture);
            }
        }
        
        /// <summary>
        /// This plain key and PdfViewer_ItalicIconMenuItem below are separate entries. Adding or
        /// removing one has no effect on what the other returns.
        /// </summary>
        internal static string PdfViewer_Italic {
            get {
                return ResourceManager.GetString("PdfViewer_Italic", resourceCulture);
            }
        }
        
        internal static string PdfViewer_ItalicIconMenuItem {
            get {
                return ResourceManager.GetString("PdfViewer_ItalicIconMenuItem", resourceCulture);
            }
        }
        
        /// <summary>
        /// ItemList, ItemName and ItemValue share the PdfViewer_Item prefix only by naming.
        /// ResourceManager matches each full string as a whole and gives the shared prefix no
        /// meaning.
        /// </summary>
        internal static string PdfViewer_ItemList {
            get {
                return ResourceManager.GetString("PdfViewer_ItemList", resourceCulture);
            }
        }
        
        internal static string PdfViewer_ItemName {
            get {
                return ResourceManager.GetString("PdfViewer_ItemName", resourceCulture);
            }
        }
        
        internal static string PdfViewer_ItemValue {
            get {
                return ResourceManager.GetString("PdfViewer_ItemValue", resourceCulture);
            }
        }
        
        /// <summary>
        /// Justify and JustifyMenuItem resolve to two different entries. A culture that translates
        /// only the first returns the neutral text for the second.
        /// </summary>
        internal static string PdfViewer_Justify {
            get {
                return ResourceManager.GetString("PdfViewer_Justify", resourceCulture);
            }
        }
        
        internal static string PdfViewer_JustifyMenuItem {
            get {
                return ResourceManager.GetString("PdfViewer_JustifyMenuItem", resourceCulture);
            }
        }
        
        /// <summary>
        /// Each read goes through the full culture fallback again. A loop that reads this property
        /// repeatedly pays for one lookup per iteration rather than reusing a stored value.
        /// </summary>
        internal static string PdfViewer_LastText {
            get {
                return ResourceManager.GetString("PdfViewer_LastText", resourceCulture);
            }
        }
        
        /// <summary>
        /// The key must exist in the neutral resources for the fallback to end in a string. If only
        /// a specific culture defines it, every other culture reads null.
        /// </summary>
        internal static string PdfViewer_LeaderLength {
            get {
                return ResourceManager.GetString("PdfViewer_LeaderLength", resourceCulture);
            }
        }
        
        /// <summary>
        /// LineColor, LineProperties, LineStyle and LineThickness follow the same one-key,
        /// one-getter pattern. Adding another such string means adding both a resource entry and a
        /// getter whose literal matches it.
        /// </summary>
        internal static string PdfViewer_LineColor {
            get {
                return ResourceManager.GetString("PdfViewer_LineColor", resourceCulture);
            }
        }
        
        internal static string PdfViewer_LineProperties {
            get {
                return ResourceManager.GetString("PdfViewer_LineProperties", resourceCulture);
            }
        }
        
        internal static string PdfViewer_LineStyle {
            get {
                return ResourceManager.GetString("PdfViewer_LineStyle", resourceCulture);
            }
        }
        
        internal static string PdfViewer_LineThickness {
            get {
                return ResourceManager.GetString("PdfViewer_LineThickness", resourceCulture);
            }
        }
        
        /// <summary>
        /// Getter order in this class has no effect on lookup. Keys are resolved by exact name, so
        /// a new property can be inserted anywhere in the class.
        /// </summary>
        internal static string PdfViewer_ListBox {
            get {
                return ResourceManager.GetString("PdfViewer_ListBox", resourceCulture);
            }
        }
        
        /// <summary>
        /// MarkForRedaction and MarkPageRange are unrelated entries despite their shared prefix.
        /// The same holds for the Redact group further down.
        /// </summary>
        internal static string PdfViewer_MarkForRedaction {
            get {
                return ResourceManager.GetString("PdfViewer_MarkForRedaction", resourceCulture);
            }
        }
        
        internal static string PdfViewer_MarkPageRange {
            get {
                return ResourceManager.GetString("PdfViewer_MarkPageRange", resourceCulture);
            }
        }
        
        /// <summary>
        /// Matchcase is spelled with a lowercase c in both the property and the literal. A resource
        /// entry written with an uppercase C would not match under the default case-sensitive
        /// lookup.
        /// </summary>
        internal static string PdfViewer_Matchcase {
            get {
                return ResourceManager.GetString("PdfViewer_Matchcase", resourceCulture);
            }
        }
        
        /// <summary>
        /// The result is a plain string. Any placeholders it might contain are not filled in by
        /// this getter, so callers that format it supply their own arguments.
        /// </summary>
        internal static string PdfViewer_MaxLength {
            get {
                return ResourceManager.GetString("PdfViewer_MaxLength", resourceCulture);
            }
        }
        
        internal static string PdfViewer_Multiline {
            get {
                return ResourceManager.GetString("PdfViewer_Multiline", resourceCulture);
            }
        }
        
        /// <summary>
        /// This is a very short key, yet it is still namespaced by the PdfViewer_ prefix, so it
        /// cannot collide with a PivotView entry of the same suffix.
        /// </summary>
        internal static string PdfViewer_Name {
            get {
                return ResourceManager.GetString("PdfViewer_Name", resourceCulture);
            }
        }
        
        /// <summary>
        /// These four Navigate keys, for first, last, next and previous page, are each resolved
        /// separately. Any one of them can fall back to neutral text while the others come from the
        /// selected culture.
        /// </summary>
        internal static string PdfViewer_NavigateToFirstPage {
            get {
                return ResourceManager.GetString("PdfViewer_NavigateToFirstPage", resourceCulture);
            }
        }
        
        internal static string PdfViewer_NavigateToLastPage {
            get {
                return ResourceManager.GetString("PdfViewer_NavigateToLastPage", resourceCulture);
            }
        }
        
        internal static string PdfViewer_NavigateToNextPage {
            get {
                return ResourceManager.GetString("PdfViewer_NavigateToNextPage", resourceCulture);
            }
        }
        
        internal static string PdfViewer_NavigateToPreviousPage {
            get {
                return ResourceManager.GetString("PdfViewer_NavigateToPreviousPage", resourceCulture);
            }
        }
        
        /// <summary>
        /// NextPage and NextText are distinct keys. Changing the entry for one leaves the other's
        /// text unchanged.
        /// </summary>
        internal static string PdfViewer_NextPage {
            get {
                return ResourceManager.GetString("PdfViewer_NextPage", resourceCulture);
            }
        }
        
        internal static string PdfViewer_NextText {
            get {
                return ResourceManager.GetString("PdfViewer_NextText", resourceCulture);
            }
        }
        
        /// <summary>
        /// Because the lookup happens at read time, a component that reads this once and keeps the
        /// string will not pick up a later culture change until it reads again.
        /// </summary>
        internal static string PdfViewer_NoCommentsYet {
            get {
                return ResourceManager.GetString("PdfViewer_NoCommentsYet", resourceCulture);
            }
        }
        
        /// <summary>
        /// NoMatches, NoMoreMatches, NoMoreSearchMatches and NoSearchMatches are four independent
        /// entries. The getters do not fall back from one to another when a key is missing.
        /// </summary>
        internal static string PdfViewer_NoMatches {
            get {
                return ResourceManager.GetString("PdfViewer_NoMatches", resourceCulture);
            }
        }
        
        internal static string PdfViewer_NoMoreMatches {
            get {
                return ResourceManager.GetString("PdfViewer_NoMoreMatches", resourceCulture);
            }
        }
        
        internal static string PdfViewer_NoMoreSearchMatches {
            get {
                return ResourceManager.GetString("PdfViewer_NoMoreSearchMatches", resourceCulture);
            }
        }
        
        /// <summary>
        /// Despite its name, this is an ordinary lookup of the key PdfViewer_None. It returns
        /// whatever that entry holds and has no special handling.
        /// </summary>
        internal static string PdfViewer_None {
            get {
                return ResourceManager.GetString("PdfViewer_None", resourceCulture);
            }
        }
        
        internal static string PdfViewer_NoSearchMatches {
            get {
                return ResourceManager.GetString("PdfViewer_NoSearchMatches", resourceCulture);
            }
        }
        
        /// <summary>
        /// NotApproved is the first of three keys, followed by the BusinessStampMenuItem and
        /// StampMenuItem variants below. Each must be present on its own for its getter to return
        /// text.
        /// </summary>
        internal static string PdfViewer_NotApproved {
            get {
                return ResourceManager.GetString("PdfViewer_NotApproved", resourceCulture);
            }
        }
        
        internal static string PdfViewer_NotApprovedBusinessStampMenuItem {
            get {
                return ResourceManager.GetString("PdfViewer_NotApprovedBusinessStampMenuItem", resourceCulture);
            }
        }
        
        internal static string PdfViewer_NotApprovedStampMenuItem {
            get {
                return ResourceManager.GetString("PdfViewer_NotApprovedStampMenuItem", resourceCulture);
            }
        }
        
        /// <summary>
        /// NotForPublicRelease and its BusinessStampMenuItem variant follow the same pairing.
        /// Renaming one entry breaks only its own getter.
        /// </summary>
        internal static string PdfViewer_NotForPublicRelease {
            get {
                return ResourceManager.GetString("PdfViewer_NotForPublicRelease", resourceCulture);
            }
        }
        
        internal static string PdfViewer_NotForPublicReleaseBusinessStampMenuItem {
            get {
                return ResourceManager.GetString("PdfViewer_NotForPublicReleaseBusinessStampMenuItem", resourceCulture);
            }
        }
        
        /// <summary>
        /// Every getter here is static, so all components share one view of the culture through
        /// resourceCulture. They cannot hold separate cultures through this class.
        /// </summary>
        internal static string PdfViewer_OddPagesOnly {
            get {
                return ResourceManager.GetString("PdfViewer_OddPagesOnly", resourceCulture);
            }
        }
        
        internal static string PdfViewer_Of {
            get {
                return ResourceManager.GetString("PdfViewer_Of", resourceCulture);
            }
        }
        
        /// <summary>
        /// OK is uppercase in both the property name and the key literal, and it must stay that way
        /// for the case-sensitive lookup to find the entry.
        /// </summary>
        internal static string PdfViewer_OK {
            get {
                return ResourceManager.GetString("PdfViewer_OK", resourceCulture);
            }
        }
        
        /// <summary>
        /// Opacity, OpacityEdit and OpacitySlider are three separate entries. A culture may define
        /// any subset of them and fall back to the neutral text for the rest.
        /// </summary>
        internal static string PdfViewer_Opacity {
            get {
                return ResourceManager.GetString("PdfViewer_Opacity", resourceCulture);
            }
        }
        
        internal static string PdfViewer_OpacityEdit {
            get {
                return ResourceManager.GetString("PdfViewer_OpacityEdit", resourceCulture);
            }
        }
        
        internal static string PdfViewer_OpacitySlider {
            get {
                return ResourceManager.GetString("PdfViewer_OpacitySlider", resourceCulture);
            }
        }
        
        /// <summary>
        /// Open, OpenArrow and OpenText are matched as whole strings, so the presence of
        /// PdfViewer_Open does not satisfy a lookup for either longer key.
        /// </summary>
        internal static string PdfViewer_Open {
            get {
                return ResourceManager.GetString("PdfViewer_Open", resourceCulture);
            }
        }
        
        internal static string PdfViewer_OpenArrow {
            get {
                return ResourceManager.GetString("PdfViewer_OpenArrow", resourceCulture);
            }
        }
        
        internal static string PdfViewer_OpenText {
            get {
                return ResourceManager.GetString("PdfViewer_OpenText", resourceCulture);
            }
        }
        
        /// <summary>
        /// The getter returns the resource value exactly as stored and applies no trimming or
        /// transformation before returning it.
        /// </summary>
        internal static string PdfViewer_Options {
            get {
                return ResourceManager.GetString("PdfViewer_Options", resourceCulture);
            }
        }
        
        internal static string PdfViewer_OutlineColor {
            get {
                return ResourceManager.GetString("PdfViewer_OutlineColor", resourceCulture);
            }
        }
        
        /// <summary>
        /// OverlayText here and UseOverlayText further down are unrelated keys. Editing one does
        /// not alter the other.
        /// </summary>
        internal static string PdfViewer_OverlayText {
            get {
                return ResourceManager.GetString("PdfViewer_OverlayText", resourceCulture);
            }
        }
        
        /// <summary>
        /// Page, PageNumber and PageRange are independent entries. PdfViewer_Page is not used as a
        /// fallback when a longer Page key is absent.
        /// </summary>
        internal static string PdfViewer_Page {
            get {
                return ResourceManager.GetString("PdfViewer_Page", resourceCulture);
            }
        }
        
        internal static string PdfViewer_PageNumber {
            get {
                return ResourceManager.GetString("PdfViewer_PageNumber", resourceCulture);
            }
        }
        
        internal static string PdfViewer_PageRange {
            get {
                return ResourceManager.GetString("PdfViewer_PageRange", resourceCulture);
            }
        }
        
        internal static string PdfViewer_PageThumbnails {
            get {
                return ResourceManager.GetString("PdfViewer_PageThumbnails", resourceCulture);
            }
        }
        
        /// <summary>
        /// PageZoomIn and PageZoomOut are distinct from the plain ZoomIn and ZoomOut keys near the
        /// end. The two pairs can hold different text.
        /// </summary>
        internal static string PdfViewer_PageZoomIn {
            get {
                return ResourceManager.GetString("PdfViewer_PageZoomIn", resourceCulture);
            }
        }
        
        internal static string PdfViewer_PageZoomOut {
            get {
                return ResourceManager.GetString("PdfViewer_PageZoomOut", resourceCulture);
            }
        }
        
        /// <summary>
        /// Panning and PanText resolve to separate entries. The getters do not share or derive text
        /// from each other.
        /// </summary>
        internal static string PdfViewer_Panning {
            get {
                return ResourceManager.GetString("PdfViewer_Panning", resourceCulture);
            }
        }
        
        internal static string PdfViewer_PanText {
            get {
                return ResourceManager.GetString("PdfViewer_PanText", resourceCulture);
            }
        }
        
        /// <summary>
        /// Password and PasswordProtected, together with InvalidPassword above, are three separate
        /// keys. Each getter touches only its own entry.
        /// </summary>
        internal static string PdfViewer_Password {
            get {
                return ResourceManager.GetString("PdfViewer_Password", resourceCulture);
            }
        }
        
        internal static string PdfViewer_PasswordProtected {
            get {
                return ResourceManager.GetString("PdfViewer_PasswordProtected", resourceCulture);
            }
        }
        
        /// <summary>
        /// Being internal, the property is visible only inside this assembly. Code elsewhere has to
        /// go through whatever this assembly exposes rather than reading it directly.
        /// </summary>
        internal static string PdfViewer_Paste {
            get {
                return ResourceManager.GetString("PdfViewer_Paste", resourceCulture);
            }
        }
        
        internal static string PdfViewer_PerimeterMenuItem {
            get {
                return ResourceManager.GetString("PdfViewer_PerimeterMenuItem", resourceCulture);
            }
        }
        
        internal static string PdfViewer_Post {
            get {
                return ResourceManager.GetString("PdfViewer_Post", resourceCulture);
            }
        }
        
        /// <summary>
        /// PreliminaryResults and its BusinessStampMenuItem variant are paired entries, and each
        /// needs its own resource value.
        /// </summary>
        internal static string PdfViewer_PreliminaryResults {
            get {
                return ResourceManager.GetString("PdfViewer_PreliminaryResults", resourceCulture);
            }
        }
        
        internal static string PdfViewer_PreliminaryResultsBusinessStampMenuItem {
            get {
                return ResourceManager.GetString("PdfViewer_PreliminaryResultsBusinessStampMenuItem", resourceCulture);
            }
        }
        
        /// <summary>
        /// PreviousPage and PreviousText mirror the NextPage and NextText pair above, each mapped
        /// to its own key.
        /// </summary>
        internal static string PdfViewer_PreviousPage {
            get {
                return ResourceManager.GetString("PdfViewer_PreviousPage", resourceCulture);
            }
        }
        
        internal static string PdfViewer_PreviousText {
            get {
                return ResourceManager.GetString("PdfViewer_PreviousText", resourceCulture);
            }
        }
        
        /// <summary>
        /// Print and PrintText are looked up independently, so a translation may supply one and
        /// leave the other on the neutral text.
        /// </summary>
        internal static string PdfViewer_Print {
            get {
                return ResourceManager.GetString("PdfViewer_Print", resourceCulture);
            }
        }
        
        internal static string PdfViewer_PrintText {
            get {
                return ResourceManager.GetString("PdfViewer_PrintText", resourceCulture);
            }
        }
        
        /// <summary>
        /// The returned text is read fresh on every access. Binding it into markup re-reads it
        /// whenever that markup is rendered again.
        /// </summary>
        internal static string PdfViewer_PromptPlaceholder {
            get {
                return ResourceManager.GetString("PdfViewer_PromptPlaceholder", resourceCulture);
            }
        }
        
        internal static string PdfViewer_Properties {
            get {
                return ResourceManager.GetString("PdfViewer_Properties", resourceCulture);
            }
        }
        
        /// <summary>
        /// Any typo in this literal would not be caught at compile time. It would surface only at
        /// run time as null or missing text.
        /// </summary>
        internal static string PdfViewer_RadioButton {
            get {
                return ResourceManager.GetString("PdfViewer_RadioButton", resourceCulture);
            }
        }
        
        internal static string PdfViewer_RadiusMenuItem {
            get {
                return ResourceManager.GetString("PdfViewer_RadiusMenuItem", resourceCulture);
            }
        }
        
        /// <summary>
        /// ReadOnly here is just a key name and has no bearing on the property, which is read-only
        /// regardless because it has only a getter.
        /// </summary>
        internal static string PdfViewer_ReadOnly {
            get {
                return ResourceManager.GetString("PdfViewer_ReadOnly", resourceCulture);
            }
        }
        
        /// <summary>
        /// Received and ReceivedStampMenuItem form another base-key and menu-item pair, each
        /// resolved on its own.
        /// </summary>
        internal static string PdfViewer_Received {
            get {
                return ResourceManager.GetString("PdfViewer_Received", resourceCulture);
            }
        }
        
        internal static string PdfViewer_ReceivedStampMenuItem {
            get {
                return ResourceManager.GetString("PdfViewer_ReceivedStampMenuItem", resourceCulture);
            }
        }
        
        /// <summary>
        /// Redact, RedactHeader, Redaction, RedactionConfirmation, RedactionPanel and RedactPages
        /// are six separate entries. A change to one entry's text leaves the other five alone.
        /// </summary>
        internal static string PdfViewer_Redact {
            get {
                return ResourceManager.GetString("PdfViewer_Redact", resourceCulture);
            }
        }
        
        internal static string PdfViewer_RedactHeader {
            get {
                return ResourceManager.GetString("PdfViewer_RedactHeader", resourceCulture);
            }
        }
        
        internal static string PdfViewer_Redaction {
            get {
                return ResourceManager.GetString("PdfViewer_Redaction", resourceCulture);
            }
        }
        
        internal static string PdfViewer_RedactionConfirmation {
            get {
                return ResourceManager.GetString("PdfViewer_RedactionConfirmation", resourceCulture);
            }
        }
        
        internal static string PdfViewer_RedactionPanel {
            get {
                return ResourceManager.GetString("PdfViewer_RedactionPanel", resourceCulture);
            }
        }
        
        internal static string PdfViewer_RedactPages {
            get {
                return ResourceManager.GetString("PdfViewer_RedactPages", resourceCulture);
            }
        }
        
        /// <summary>
        /// Redo and Undo, further down, are independent keys with no link between their lookups.
        /// </summary>
        internal static string PdfViewer_Redo {
            get {
                return ResourceManager.GetString("PdfViewer_Redo", resourceCulture);
            }
        }
        
        /// <summary>
        /// Rejected and RejectedStampMenuItem follow the same pairing as the other stamp entries.
        /// Both must exist for both getters to return text.
        /// </summary>
        internal static string PdfViewer_Rejected {
            get {
                return ResourceManager.GetString("PdfViewer_Rejected", resourceCulture);
            }
        }
        
        internal static string PdfViewer_RejectedStampMenuItem {
            get {
                return ResourceManager.GetString("PdfViewer_RejectedStampMenuItem", resourceCulture);
            }
        }
        
        internal static string PdfViewer_RepeatText {
            get {
                return ResourceManager.GetString("PdfViewer_RepeatText", resourceCulture);
            }
        }
        
        /// <summary>
        /// Required and Required_ServiceUrl_Error_Message are different keys. Underscores inside a
        /// key are ordinary characters, and the whole literal must match the entry.
        /// </summary>
        internal static string PdfViewer_Required {
            get {
                return ResourceManager.GetString("PdfViewer_Required", resourceCulture);
            }
        }
        
        internal static string PdfViewer_Required_ServiceUrl_Error_Message {
            get {
                return ResourceManager.GetString("PdfViewer_Required_ServiceUrl_Error_Message", resourceCulture);
            }
        }
        
        /// <summary>
        /// Reviewed and Revised each come with a StampMenuItem companion, which makes four lookups
        /// with no shared fallback among them.
        /// </summary>
        internal static string PdfViewer_Reviewed {
            get {
                return ResourceManager.GetString("PdfViewer_Reviewed", resourceCulture);
            }
        }
        
        internal static string PdfViewer_ReviewedStampMenuItem {
            get {
                return ResourceManager.GetString("PdfViewer_ReviewedStampMenuItem", resourceCulture);
            }
        }
        
        internal static string PdfViewer_Revised {
            get {
                return ResourceManager.GetString("PdfViewer_Revised", resourceCulture);
            }
        }
        
        internal static string PdfViewer_RevisedStampMenuItem {
            get {
                return ResourceManager.GetString("PdfViewer_RevisedStampMenuItem", resourceCulture);
            }
        }
        
        /// <summary>
        /// Round and RoundArrow are distinct keys. The shorter one does not satisfy a lookup for
        /// the longer one.
        /// </summary>
        internal static string PdfViewer_Round {
            get {
                return ResourceManager.GetString("PdfViewer_Round", resourceCulture);
            }
        }
        
        internal static string PdfViewer_RoundArrow {
            get {
                return ResourceManager.GetString("PdfViewer_RoundArrow", resourceCulture);
            }
        }
        
        /// <summary>
        /// Save, Save_Initial and Save_Signature are three entries. The underscore forms are
        /// separate keys, not sub-entries of PdfViewer_Save.
        /// </summary>
        internal static string PdfViewer_Save {
            get {
                return ResourceManager.GetString("PdfViewer_Save", resourceCulture);
            }
        }
        
        internal static string PdfViewer_Save_Initial {
            get {
                return ResourceManager.GetString("PdfViewer_Save_Initial", resourceCulture);
            }
        }
        
        internal static string PdfViewer_Save_Signature {
            get {
                return ResourceManager.GetString("PdfViewer_Save_Signature", resourceCulture);
            }
        }
        
        /// <summary>
        /// As with every getter here, a culture that lacks this key returns the neutral-resource
        /// text rather than an empty value or an error.
        /// </summary>
        internal static string PdfViewer_ScaleRatio {
            get {
                return ResourceManager.GetString("PdfViewer_ScaleRatio", resourceCulture);
            }
        }
        
        /// <summary>
        /// SearchPageText and SearchText are separate entries, and neither falls back to the other.
        /// </summary>
        internal static string PdfViewer_SearchPageText {
            get {
                return ResourceManager.GetString("PdfViewer_SearchPageText", resourceCulture);
            }
        }
        
        internal static string PdfViewer_SearchText {
            get {
                return ResourceManager.GetString("PdfViewer_SearchText", resourceCulture);
            }
        }
        
        /// <summary>
        /// Selected and SelectionText are unrelated keys that happen to sit next to each other in
        /// the class.
        /// </summary>
        internal static string PdfViewer_Selected {
            get {
                return ResourceManager.GetString("PdfViewer_Selected", resourceCulture);
            }
        }
        
        internal static string PdfViewer_SelectionText {
            get {
                return ResourceManager.GetString("PdfViewer_SelectionText", resourceCulture);
            }
        }
        
        /// <summary>
        /// Servererror keeps its lowercase e in both the property and the key. An entry spelled
        /// ServerError would not be found.
        /// </summary>
        internal static string PdfViewer_Servererror {
            get {
                return ResourceManager.GetString("PdfViewer_Servererror", resourceCulture);
            }
        }
        
        internal static string PdfViewer_SetStatus {
            get {
                return ResourceManager.GetString("PdfViewer_SetStatus", resourceCulture);
            }
        }
        
        /// <summary>
        /// The seven Shapes keys, for Arrow, Circle, DropDownButton, DropDownPopupOpened, Line,
        /// Polygon and Rectangle, are each resolved independently by exact name.
        /// </summary>
        internal static string PdfViewer_ShapesArrowMenuItem {
            get {
                return ResourceManager.GetString("PdfViewer_ShapesArrowMenuItem", resourceCulture);
            }
        }
        
        internal static string PdfViewer_ShapesCircleMenuItem {
            get {
                return ResourceManager.GetString("PdfViewer_ShapesCircleMenuItem", resourceCulture);
            }
        }
        
        internal static string PdfViewer_ShapesDropDownButton {
            get {
                return ResourceManager.GetString("PdfViewer_ShapesDropDownButton", resourceCulture);
            }
        }
        
        internal static string PdfViewer_ShapesDropDownPopupOpened {
            get {
                return ResourceManager.GetString("PdfViewer_ShapesDropDownPopupOpened", resourceCulture);
            }
        }
        
        internal static string PdfViewer_ShapesLineMenuItem {
            get {
                return ResourceManager.GetString("PdfViewer_ShapesLineMenuItem", resourceCulture);
            }
        }
        
        internal static string PdfViewer_ShapesPolygonMenuItem {
            get {
                return ResourceManager.GetString("PdfViewer_ShapesPolygonMenuItem", resourceCulture);
            }
        }
        
        internal static string PdfViewer_ShapesRectangleMenuItem {
            get {
                return ResourceManager.GetString("PdfViewer_ShapesRectangleMenuItem", resourceCulture);
            }
        }
        
        /// <summary>
        /// Signature, SignHere and its two stamp menu-item variants below are four separate
        /// entries, each needing its own resource value.
        /// </summary>
        internal static string PdfViewer_Signature {
            get {
                return ResourceManager.GetString("PdfViewer_Signature", resourceCulture);
            }
        }
        
        internal static string PdfViewer_SignHere {
            get {
                return ResourceManager.GetString("PdfViewer_SignHere", resourceCulture);
            }
        }
        
        internal static string PdfViewer_SignHereDynamicStampMenuItem {
            get {
                return ResourceManager.GetString("PdfViewer_SignHereDynamicStampMenuItem", resourceCulture);
            }
        }
        
        internal static string PdfViewer_SignHereStampMenuItem {
            get {
                return ResourceManager.GetString("PdfViewer_SignHereStampMenuItem", resourceCulture);
            }
        }
        
        /// <summary>
        /// Each read allocates nothing in this class beyond what ResourceManager itself returns,
        /// because the getter holds no fields of its own.
        /// </summary>
        internal static string PdfViewer_SolidStyle {
            get {
                return ResourceManager.GetString("PdfViewer_SolidStyle", resourceCulture);
            }
        }
        
        internal static string PdfViewer_SpecificPages {
            get {
                return ResourceManager.GetString("PdfViewer_SpecificPages", resourceCulture);
            }
        }
        
        /// <summary>
        /// Square and SquareArrow mirror the Round and RoundArrow pair. The shorter key does not
        /// stand in for the longer one.
        /// </summary>
        internal static string PdfViewer_Square {
            get {
                return ResourceManager.GetString("PdfViewer_Square", resourceCulture);
            }
        }
        
        internal static string PdfViewer_SquareArrow {
            get {
                return ResourceManager.GetString("PdfViewer_SquareArrow", resourceCulture);
            }
        }
        
        /// <summary>
        /// Squiggly and SquigglyContext are two entries. A culture may translate one and fall back
        /// to the neutral text for the other.
        /// </summary>
        internal static string PdfViewer_Squiggly {
            get {
                return ResourceManager.GetString("PdfViewer_Squiggly", resourceCulture);
            }
        }
        
        internal static string PdfViewer_SquigglyContext {
            get {
                return ResourceManager.GetString("PdfViewer_SquigglyContext", resourceCulture);
            }
        }
        
        /// <summary>
        /// The returned string is whatever the entry holds for the resolved culture. The getter
        /// does not compose it from other keys.
        /// </summary>
        internal static string PdfViewer_StampDropdownButtonCollapsed {
            get {
                return ResourceManager.GetString("PdfViewer_StampDropdownButtonCollapsed", resourceCulture);
            }
        }
        
        /// <summary>
        /// StandardBusiness and StandardBusinessStampMenuItem are paired like the other stamp keys,
        /// each looked up on its own.
        /// </summary>
        internal static string PdfViewer_StandardBusiness {
            get {
                return ResourceManager.GetString("PdfViewer_StandardBusiness", resourceCulture);
            }
        }
        
        internal static string PdfViewer_StandardBusinessStampMenuItem {
            get {
                return ResourceManager.GetString("PdfViewer_StandardBusinessStampMenuItem", resourceCulture);
            }
        }
        
        internal static string PdfViewer_StartArrow {
            get {
                return ResourceManager.GetString("PdfViewer_StartArrow", resourceCulture);
            }
        }
        
        /// <summary>
        /// StrikeOutIconMenuItem, Strikethrough, StrikethroughContext and Strikethroughs are four
        /// independent keys. Note that the first spells the word differently from the other three.
        /// </summary>
        internal static string PdfViewer_StrikeOutIconMenuItem {
            get {
                return ResourceManager.GetString("PdfViewer_StrikeOutIconMenuItem", resourceCulture);
            }
        }
        
        internal static string PdfViewer_Strikethrough {
            get {
                return ResourceManager.GetString("PdfViewer_Strikethrough", resourceCulture);
            }
        }
        
        internal static string PdfViewer_StrikethroughContext {
            get {
                return ResourceManager.GetString("PdfViewer_StrikethroughContext", resourceCulture);
            }
        }
        
        internal static string PdfViewer_Strikethroughs {
            get {
                return ResourceManager.GetString("PdfViewer_Strikethroughs", resourceCulture);
            }
        }
        
        /// <summary>
        /// StrokeColorComboEdit and StrokeEdit are separate entries resolved by exact match.
        /// </summary>
        internal static string PdfViewer_StrokeColorComboEdit {
            get {
                return ResourceManager.GetString("PdfViewer_StrokeColorComboEdit", resourceCulture);
            }
        }
        
        internal static string PdfViewer_StrokeEdit {
            get {
                return ResourceManager.GetString("PdfViewer_StrokeEdit", resourceCulture);
            }
        }
        
        /// <summary>
        /// SubmitForm and SubmitFormField are distinct, and the longer key is not satisfied by the
        /// shorter one.
        /// </summary>
        internal static string PdfViewer_SubmitForm {
            get {
                return ResourceManager.GetString("PdfViewer_SubmitForm", resourceCulture);
            }
        }
        
        internal static string PdfViewer_SubmitFormField {
            get {
                return ResourceManager.GetString("PdfViewer_SubmitFormField", resourceCulture);
            }
        }
        
        /// <summary>
        /// Subscript and Superscript each map to their own entry. Translating one leaves the other
        /// on its existing text.
        /// </summary>
        internal static string PdfViewer_Subscript {
            get {
                return ResourceManager.GetString("PdfViewer_Subscript", resourceCulture);
            }
        }
        
        internal static string PdfViewer_Superscript {
            get {
                return ResourceManager.GetString("PdfViewer_Superscript", resourceCulture);
            }
        }
        
        internal static string PdfViewer_Symbol {
            get {
                return ResourceManager.GetString("PdfViewer_Symbol", resourceCulture);
            }
        }
        
        /// <summary>
        /// TextAlign, TextAlignComboEdit and TextAlignToolbarPopupOpened are three keys. Each
        /// getter fetches only its own.
        /// </summary>
        internal static string PdfViewer_TextAlign {
            get {
                return ResourceManager.GetString("PdfViewer_TextAlign", resourceCulture);
            }
        }
        
        internal static string PdfViewer_TextAlignComboEdit {
            get {
                return ResourceManager.GetString("PdfViewer_TextAlignComboEdit", resourceCulture);
            }
        }
        
        internal static string PdfViewer_TextAlignToolbarPopupOpened {
            get {
                return ResourceManager.GetString("PdfViewer_TextAlignToolbarPopupOpened", resourceCulture);
            }
        }
        
        /// <summary>
        /// Textbox uses a lowercase b in the key, and the literal must keep that casing to match.
        /// </summary>
        internal static string PdfViewer_Textbox {
            get {
                return ResourceManager.GetString("PdfViewer_Textbox", resourceCulture);
            }
        }
        
        /// <summary>
        /// TextProperties, TextPropertiesComboEdit and TextPropertyToolbarPopupOpened differ in
        /// plural form as well as in suffix. Each literal must match its entry exactly.
        /// </summary>
        internal static string PdfViewer_TextProperties {
            get {
                return ResourceManager.GetString("PdfViewer_TextProperties", resourceCulture);
            }
        }
        
        internal static string PdfViewer_TextPropertiesComboEdit {
            get {
                return ResourceManager.GetString("PdfViewer_TextPropertiesComboEdit", resourceCulture);
            }
        }
        
        internal static string PdfViewer_TextPropertyToolbarPopupOpened {
            get {
                return ResourceManager.GetString("PdfViewer_TextPropertyToolbarPopupOpened", resourceCulture);
            }
        }
        
        /// <summary>
        /// TextSearch and TextSelection are independent entries with no shared fallback.
        /// </summary>
        internal static string PdfViewer_TextSearch {
            get {
                return ResourceManager.GetString("PdfViewer_TextSearch", resourceCulture);
            }
        }
        
        internal static string PdfViewer_TextSelection {
            get {
                return ResourceManager.GetString("PdfViewer_TextSelection", resourceCulture);
            }
        }
        
        /// <summary>
        /// Thickness and ThicknessSlider are separate from LineThickness above. All three are
        /// looked up independently.
        /// </summary>
        internal static string PdfViewer_Thickness {
            get {
                return ResourceManager.GetString("PdfViewer_Thickness", resourceCulture);
            }
        }
        
        internal static string PdfViewer_ThicknessSlider {
            get {
                return ResourceManager.GetString("PdfViewer_ThicknessSlider", resourceCulture);
            }
        }
        
        internal static string PdfViewer_TimesNewRoman {
            get {
                return ResourceManager.GetString("PdfViewer_TimesNewRoman", resourceCulture);
            }
        }
        
        internal static string PdfViewer_Tooltip {
            get {
                return ResourceManager.GetString("PdfViewer_Tooltip", resourceCulture);
            }
        }
        
        /// <summary>
        /// Type_Signature, Save_Signature and Upload_Signature are three distinct keys. The shared
        /// Signature suffix creates no link between them.
        /// </summary>
        internal static string PdfViewer_Type_Signature {
            get {
                return ResourceManager.GetString("PdfViewer_Type_Signature", resourceCulture);
            }
        }
        
        /// <summary>
        /// Underline, UnderlineContext, UnderlineIconMenuItem and Underlines are four separate
        /// entries resolved by exact name.
        /// </summary>
        internal static string PdfViewer_Underline {
            get {
                return ResourceManager.GetString("PdfViewer_Underline", resourceCulture);
            }
        }
        
        internal static string PdfViewer_UnderlineContext {
            get {
                return ResourceManager.GetString("PdfViewer_UnderlineContext", resourceCulture);
            }
        }
        
        internal static string PdfViewer_UnderlineIconMenuItem {
            get {
                return ResourceManager.GetString("PdfViewer_UnderlineIconMenuItem", resourceCulture);
            }
        }
        
        internal static string PdfViewer_Underlines {
            get {
                return ResourceManager.GetString("PdfViewer_Underlines", resourceCulture);
            }
        }
        
        internal static string PdfViewer_Undo {
            get {
                return ResourceManager.GetString("PdfViewer_Undo", resourceCulture);
            }
        }
        
        internal static string PdfViewer_Up {
            get {
                return ResourceManager.GetString("PdfViewer_Up", resourceCulture);
            }
        }
        
        internal static string PdfViewer_Upload_Signature {
            get {
                return ResourceManager.GetString("PdfViewer_Upload_Signature", resourceCulture);
            }
        }
        
        /// <summary>
        /// UseOverlayText is unrelated to the OverlayText key. A missing entry here does not fall
        /// back to that one.
        /// </summary>
        internal static string PdfViewer_UseOverlayText {
            get {
                return ResourceManager.GetString("PdfViewer_UseOverlayText", resourceCulture);
            }
        }
        
        internal static string PdfViewer_Value {
            get {
                return ResourceManager.GetString("PdfViewer_Value", resourceCulture);
            }
        }
        
        /// <summary>
        /// Visibility, Visible and VisibleNotPrintable are three keys. Each getter returns only its
        /// own entry's text.
        /// </summary>
        internal static string PdfViewer_Visibility {
            get {
                return ResourceManager.GetString("PdfViewer_Visibility", resourceCulture);
            }
        }
        
        internal static string PdfViewer_Visible {
            get {
                return ResourceManager.GetString("PdfViewer_Visible", resourceCulture);
            }
        }
        
        internal static string PdfViewer_VisibleNotPrintable {
            get {
                return ResourceManager.GetString("PdfViewer_VisibleNotPrintable", resourceCulture);
            }
        }
        
        /// <summary>
        /// Void and VoidBusinessStampMenuItem follow the same base-key and menu-item pairing as the
        /// other stamp entries.
        /// </summary>
        internal static string PdfViewer_Void {
            get {
                return ResourceManager.GetString("PdfViewer_Void", resourceCulture);
            }
        }
        
        internal static string PdfViewer_VoidBusinessStampMenuItem {
            get {
                return ResourceManager.GetString("PdfViewer_VoidBusinessStampMenuItem", resourceCulture);
            }
        }
        
        internal static string PdfViewer_VolumeMenuItem {
            get {
                return ResourceManager.GetString("PdfViewer_VolumeMenuItem", resourceCulture);
            }
        }
        
        /// <summary>
        /// Witness and WitnessStampMenuItem are looked up independently. A culture may define only
        /// one of them.
        /// </summary>
        internal static string PdfViewer_Witness {
            get {
                return ResourceManager.GetString("PdfViewer_Witness", resourceCulture);
            }
        }
        
        internal static string PdfViewer_WitnessStampMenuItem {
            get {
                return ResourceManager.GetString("PdfViewer_WitnessStampMenuItem", resourceCulture);
            }
        }
        
        /// <summary>
        /// Zoom, ZoomIn, ZoomInText, ZoomOut, ZoomOutText and ZoomRatioCombo are six entries,
        /// separate from PageZoomIn and PageZoomOut above.
        /// </summary>
        internal static string PdfViewer_Zoom {
            get {
                return ResourceManager.GetString("PdfViewer_Zoom", resourceCulture);
            }
        }
        
        internal static string PdfViewer_ZoomIn {
            get {
                return ResourceManager.GetString("PdfViewer_ZoomIn", resourceCulture);
            }
        }
        
        internal static string PdfViewer_ZoomInText {
            get {
                return ResourceManager.GetString("PdfViewer_ZoomInText", resourceCulture);
            }
        }
        
        internal static string PdfViewer_ZoomOut {
            get {
                return ResourceManager.GetString("PdfViewer_ZoomOut", resourceCulture);
            }
        }
        
        internal static string PdfViewer_ZoomOutText {
            get {
                return ResourceManager.GetString("PdfViewer_ZoomOutText", resourceCulture);
            }
        }
        
        internal static string PdfViewer_ZoomRatioCombo {
            get {
                return ResourceManager.GetString("PdfViewer_ZoomRatioCombo", resourceCulture);
            }
        }
        
        /// <summary>
        /// PivotView keys begin here under their own prefix. They share the same ResourceManager
        /// and resourceCulture as the PdfViewer getters, so one culture switch affects both groups.
        /// </summary>
        internal static string PivotView_Add {
            get {
                return ResourceManager.GetString("PivotView_Add", resourceCulture);
            }
        }
        
        /// <summary>
        /// AddCondition and AddFieldMessage are separate from PivotView_Add. The shorter key does
        /// not satisfy a lookup for either longer one.
        /// </summary>
        internal static string PivotView_AddCondition {
            get {
                return ResourceManager.GetString("PivotView_AddCondition", resourceCulture);
            }
        }
        
        internal static string PivotView_AddFieldMessage {
            get {
                return ResourceManager.GetString("PivotView_AddFieldMessage", resourceCulture);
            }
        }
        
        /// <summary>
        /// AddToColumn, AddToFilter, AddToRow and AddToValue are four independent keys, each
        /// matched as a whole string.
        /// </summary>
        internal static string PivotView_AddToColumn {
            get {
                return ResourceManager.GetString("PivotView_AddToColumn", resourceCulture);
            }
        }
        
        internal static string PivotView_AddToFilter {
            get {
                return ResourceManager.GetString("PivotView_AddToFilter", resourceCulture);
            }
        }
        
        internal static string PivotView_AddToRow {
            get {
                return ResourceManager.GetString("PivotView_AddToRow", resourceCulture);
            }
        }
        
        internal static string PivotView_AddToValue {
            get {
                return ResourceManager.GetString("PivotView_AddToValue", resourceCulture);
            }
        }
        
        /// <summary>
        /// After and AfterOrEqualTo are distinct entries. The longer key is not derived from the
        /// shorter one.
        /// </summary>
        internal static string PivotView_After {
            get {
                return ResourceManager.GetString("PivotView_After", resourceCulture);
            }
        }
        
        internal static string PivotView_AfterOrEqualTo {
            get {
                return ResourceManager.GetString("PivotView_AfterOrEqualTo", resourceCulture);
            }
        }
        
        internal static string PivotView_Aggregate {
            get {
                return ResourceManager.GetString("PivotView_Aggregate", resourceCulture);
            }
        }
        
        internal static string PivotView_Alert {
            get {
                return ResourceManager.GetString("PivotView_Alert", resourceCulture);
            }
        }
        
        /// <summary>
        /// All, AllFields and AllValues are three keys. PivotView_All is not used as a fallback for
        /// the other two.
        /// </summary>
        internal static string PivotView_All {
            get {
                return ResourceManager.GetString("PivotView_All", resourceCulture);
            }
        }
        
        internal static string PivotView_AllFields {
            get {
                return ResourceManager.GetString("PivotView_AllFields", resourceCulture);
            }
        }
        
        internal static string PivotView_AllValues {
            get {
                return ResourceManager.GetString("PivotView_AllValues", resourceCulture);
            }
        }
        
        internal static string PivotView_And {
            get {
                return ResourceManager.GetString("PivotView_And", resourceCulture);
            }
        }
        
        /// <summary>
        /// Apply and ApplyToGrandTotal are looked up separately, so a culture may translate one and
        /// not the other.
        /// </summary>
        internal static string PivotView_Apply {
            get {
                return ResourceManager.GetString("PivotView_Apply", resourceCulture);
            }
        }
        
        internal static string PivotView_ApplyToGrandTotal {
            get {
                return ResourceManager.GetString("PivotView_ApplyToGrandTotal", resourceCulture);
            }
        }
        
        internal static string PivotView_Area {
            get {
                return ResourceManager.GetString("PivotView_Area", resourceCulture);
            }
        }
        
        internal static string PivotView_Ascending {
            get {
                return ResourceManager.GetString("PivotView_Ascending", resourceCulture);
            }
        }
        
        /// <summary>
        /// Like the rest, this getter returns whatever the entry holds and adds no default of its
        /// own when the key is absent.
        /// </summary>
        internal static string PivotView_Auto {
            get {
                return ResourceManager.GetString("PivotView_Auto", resourceCulture);
            }
        }
        
        internal static string PivotView_Avg {
            get {
                return ResourceManager.GetString("PivotView_Avg", resourceCulture);
            }
        }
        
        internal static string PivotView_Bar {
            get {
                return ResourceManager.GetString("PivotView_Bar", resourceCulture);
            }
        }
        
        /// <summary>
        /// BaseField, like every key in this class, must be present in the neutral resources for a
        /// lookup under any culture to end in text rather than null.
        /// </summary>
        internal static string PivotView_BaseField {
            get {
                return ResourceManager.GetString("PivotView_BaseField", resourceCulture);
            }
        }
    }
}
