/*
 * Serves localized UI text through static read-only string properties, each of which passes a
 * fixed key and resourceCulture to the class's ResourceManager and returns the result unchanged.
 * Nothing is cached: every property read runs a new lookup, so a change to resourceCulture affects
 * all later reads. Each key string is spelled exactly like its property name, including case and
 * underscores. Keys are grouped by prefixes such as DocumentEditorContainer_, DropDownList_,
 * DropDownTree_ and FileManager_. Renaming a property therefore means renaming its key string and
 * the matching resource entry together, or the lookup stops finding the text.
 */
namespace Blazor.UI.RCL.LocalizationResources {
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    internal partial class SfResources {

        /// <summary>
        /// Each read calls the lookup again, so a caller that stores the returned string keeps the
        /// text of whichever culture was in force at that read.
        /// </summary>
        internal static string DocumentEditorContainer_Header {
            get {
                // The culture is passed on every call, so the value of resourceCulture when the
                // getter runs decides which translation comes back.
                return ResourceManager.GetString("DocumentEditorContainer_Header", resourceCulture);
            }
        }      
        
        /// <summary>
        /// HeaderAndFooter begins with the same text as Header but is its own entry, because
        /// lookups match the whole key and neither name can stand in for the other.
        /// </summary>
        internal static string DocumentEditorContainer_HeaderAndFooter {
            get {
                return ResourceManager.GetString("DocumentEditorContainer_HeaderAndFooter", resourceCulture);
            }
        }      
        /// <summary>
        /// HeaderFromTop is a third entry sharing the Header start; the key string must change in
        /// step with the resource entry if either is renamed.
        /// </summary>
        internal static string DocumentEditorContainer_HeaderFromTop {
            get {
                return ResourceManager.GetString("DocumentEditorContainer_HeaderFromTop", resourceCulture);
            }
        }      
        

          /// <summary>
          /// This key is written as HEADING1 in capitals, unlike the mixed-case Headings key below;
          /// the key must keep this exact spelling to match its entry.
          /// </summary>
          internal static string DocumentEditorContainer_HEADING1 {
            get {
                return ResourceManager.GetString("DocumentEditorContainer_HEADING1", resourceCulture);
            }
        }      
        
        /// <summary>
        /// HEADING2 follows the capitalized pattern of HEADING1 and differs from it only in the
        /// final digit.
        /// </summary>
        internal static string DocumentEditorContainer_HEADING2 {
            get {
                return ResourceManager.GetString("DocumentEditorContainer_HEADING2", resourceCulture);
            }
        }      
        
        /// <summary>
        /// HEADING3 ends the numbered run; another level would need both a new resource entry and a
        /// new property written the same way.
        /// </summary>
        internal static string DocumentEditorContainer_HEADING3 {
            get {
                return ResourceManager.GetString("DocumentEditorContainer_HEADING3", resourceCulture);
            }
        }
        
        /// <summary>
        /// Headings is a different entry from the numbered HEADING keys, differing in both letter
        /// case and its trailing s.
        /// </summary>
        internal static string DocumentEditorContainer_Headings {
            get {
                return ResourceManager.GetString("DocumentEditorContainer_Headings", resourceCulture);
            }
        }      
       
        /// <summary>
        /// Height and Width are looked up separately, so a culture can translate one without
        /// affecting the other.
        /// </summary>
        internal static string DocumentEditorContainer_Height {
            get {
                return ResourceManager.GetString("DocumentEditorContainer_Height", resourceCulture);
            }
        }      
       
       
        /// <summary>
        /// HidePropertiesPane and ShowPropertiesPane are two independent entries rather than one
        /// string changed in code, so a culture that supplies only one leaves the other to the
        /// lookup's handling of a missing key.
        /// </summary>
        internal static string DocumentEditorContainer_HidePropertiesPane {
            get {
                return ResourceManager.GetString("DocumentEditorContainer_HidePropertiesPane", resourceCulture);
            }
        }      
        /// <summary>
        /// The getter adds no fallback text or null check; whatever the lookup yields for Image is
        /// what callers receive.
        /// </summary>
        internal static string DocumentEditorContainer_Image {
            get {
                return ResourceManager.GetString("DocumentEditorContainer_Image", resourceCulture);
            }
        }      
        /// <summary>
        /// IncreaseIndent is a single entry of its own; the getter returns it exactly as stored,
        /// with no formatting.
        /// </summary>
        internal static string DocumentEditorContainer_IncreaseIndent {
            get {
                return ResourceManager.GetString("DocumentEditorContainer_IncreaseIndent", resourceCulture);
            }
        }      
        /// <summary>
        /// Information is looked up on its own key, with no link to other message-style keys such
        /// as Error under other prefixes.
        /// </summary>
        internal static string DocumentEditorContainer_Information {
            get {
                return ResourceManager.GetString("DocumentEditorContainer_Information", resourceCulture);
            }
        }      
        /// <summary>
        /// Insert is a separate key from Insert_Endnote and Insert_Footnote, whose underscore after
        /// Insert is part of the key text.
        /// </summary>
        internal static string DocumentEditorContainer_Insert {
            get {
                return ResourceManager.GetString("DocumentEditorContainer_Insert", resourceCulture);
            }
        }      
        /// <summary>
        /// Insert_Endnote keeps an underscore inside the name, while neighbours such as
        /// InsertRowsAbove do not. Both the property name and the key carry it, so a rename must
        /// keep them identical.
        /// </summary>
        internal static string DocumentEditorContainer_Insert_Endnote {
            get {
                return ResourceManager.GetString("DocumentEditorContainer_Insert_Endnote", resourceCulture);
            }
        }      
        /// <summary>
        /// Insert_Footnote mirrors Insert_Endnote and differs only in the word after the
        /// underscore.
        /// </summary>
        internal static string DocumentEditorContainer_Insert_Footnote {
            get {
                return ResourceManager.GetString("DocumentEditorContainer_Insert_Footnote", resourceCulture);
            }
        }      

        /// <summary>
        /// This long sentence-shaped key is spelled in full in both the property and the string, so
        /// changing any word in it breaks the link to the existing resource entry.
        /// </summary>
        internal static string DocumentEditorContainer_InsertABookmarkInASpecificPlaceInThisDocument {
            get {
                return ResourceManager.GetString("DocumentEditorContainer_InsertABookmarkInASpecificPlaceInThisDocument", resourceCulture);
            }
        }      
        /// <summary>
        /// Like the bookmark key above, this whole phrase is the key; editing the displayed wording
        /// belongs in the resource data, not in this name.
        /// </summary>
        internal static string DocumentEditorContainer_InsertATableIntoTheDocument {
            get {
                return ResourceManager.GetString("DocumentEditorContainer_InsertATableIntoTheDocument", resourceCulture);
            }
        }      
        /// <summary>
        /// InsertColumnsToTheLeft and InsertColumnsToTheRight differ only in their last word and
        /// resolve to separate entries.
        /// </summary>
        internal static string DocumentEditorContainer_InsertColumnsToTheLeft {
            get {
                return ResourceManager.GetString("DocumentEditorContainer_InsertColumnsToTheLeft", resourceCulture);
            }
        }      
        /// <summary>
        /// Mirror of InsertColumnsToTheLeft; the two must stay distinct keys so each direction
        /// keeps its own text.
        /// </summary>
        internal static string DocumentEditorContainer_InsertColumnsToTheRight {
            get {
                return ResourceManager.GetString("DocumentEditorContainer_InsertColumnsToTheRight", resourceCulture);
            }
        }      
        /// <summary>
        /// Another phrase-length key; its text is matched character for character against the
        /// resource entry name.
        /// </summary>
        internal static string DocumentEditorContainer_InsertInlinePictureFromAFile {
            get {
                return ResourceManager.GetString("DocumentEditorContainer_InsertInlinePictureFromAFile", resourceCulture);
            }
        }      
        /// <summary>
        /// InsertOrDelete is its own entry and does not combine the Insert key with any delete key
        /// at run time.
        /// </summary>
        internal static string DocumentEditorContainer_InsertOrDelete {
            get {
                return ResourceManager.GetString("DocumentEditorContainer_InsertOrDelete", resourceCulture);
            }
        }      
        /// <summary>
        /// InsertRowsAbove and InsertRowsBelow pair up the same way as the column keys above, each
        /// with its own entry.
        /// </summary>
        internal static string DocumentEditorContainer_InsertRowsAbove {
            get {
                return ResourceManager.GetString("DocumentEditorContainer_InsertRowsAbove", resourceCulture);
            }
        }      
        /// <summary>
        /// Counterpart of InsertRowsAbove; only the last word of the key differs.
        /// </summary>
        internal static string DocumentEditorContainer_InsertRowsBelow {
            get {
                return ResourceManager.GetString("DocumentEditorContainer_InsertRowsBelow", resourceCulture);
            }
        }      
        /// <summary>
        /// InsideBorders is plural, while InsideHorizontalBorder and InsideVerticalBorder are
        /// singular; the s is part of each key and must stay as written.
        /// </summary>
        internal static string DocumentEditorContainer_InsideBorders {
            get {
                return ResourceManager.GetString("DocumentEditorContainer_InsideBorders", resourceCulture);
            }
        }      
        /// <summary>
        /// InsideHorizontalBorder differs from InsideVerticalBorder only in the orientation word,
        /// and each resolves independently.
        /// </summary>
        internal static string DocumentEditorContainer_InsideHorizontalBorder {
            get {
                return ResourceManager.GetString("DocumentEditorContainer_InsideHorizontalBorder", resourceCulture);
            }
        }      
        /// <summary>
        /// InsideVerticalBorder is the vertical partner of InsideHorizontalBorder; renaming one
        /// does not affect the other.
        /// </summary>
        internal static string DocumentEditorContainer_InsideVerticalBorder {
            get {
                return ResourceManager.GetString("DocumentEditorContainer_InsideVerticalBorder", resourceCulture);
            }
        }      
        /// <summary>
        /// ItalicTooltip belongs to a set of keys ending in Tooltip, such as JustifyTooltip and
        /// UndoTooltip, each looked up on its own.
        /// </summary>
        internal static string DocumentEditorContainer_ItalicTooltip {
            get {
                return ResourceManager.GetString("DocumentEditorContainer_ItalicTooltip", resourceCulture);
            }
        }      
        /// <summary>
        /// JustifyTooltip is independent of the other Tooltip keys; a culture missing this entry
        /// affects only this property.
        /// </summary>
        internal static string DocumentEditorContainer_JustifyTooltip {
            get {
                return ResourceManager.GetString("DocumentEditorContainer_JustifyTooltip", resourceCulture);
            }
        }      
        /// <summary>
        /// Leader is a single-word key; the returned text is passed back with no trimming.
        /// </summary>
        internal static string DocumentEditorContainer_Leader {
            get {
                return ResourceManager.GetString("DocumentEditorContainer_Leader", resourceCulture);
            }
        }      
        /// <summary>
        /// Left is separate from LeftBorder and from InsertColumnsToTheLeft, since only whole key
        /// names match.
        /// </summary>
        internal static string DocumentEditorContainer_Left {
            get {
                return ResourceManager.GetString("DocumentEditorContainer_Left", resourceCulture);
            }
        }      
        /// <summary>
        /// LeftBorder pairs with RightBorder, TopBorder and the inside border keys, each its own
        /// entry.
        /// </summary>
        internal static string DocumentEditorContainer_LeftBorder {
            get {
                return ResourceManager.GetString("DocumentEditorContainer_LeftBorder", resourceCulture);
            }
        }      
        /// <summary>
        /// Levels is plural; the key must match that spelling exactly.
        /// </summary>
        internal static string DocumentEditorContainer_Levels {
            get {
                return ResourceManager.GetString("DocumentEditorContainer_Levels", resourceCulture);
            }
        }      
        /// <summary>
        /// LineSpacing is returned exactly as stored, with no culture-specific formatting added
        /// here.
        /// </summary>
        internal static string DocumentEditorContainer_LineSpacing {
            get {
                return ResourceManager.GetString("DocumentEditorContainer_LineSpacing", resourceCulture);
            }
        }      
        /// <summary>
        /// Link is a different key from LinkToPreviousPages, UseHyperlinks and
        /// UnsupportedHyperLink.
        /// </summary>
        internal static string DocumentEditorContainer_Link {
            get {
                return ResourceManager.GetString("DocumentEditorContainer_Link", resourceCulture);
            }
        }      
        /// <summary>
        /// LinkToPreviousPages shares only its first word with Link; the lookup treats them as
        /// unrelated names.
        /// </summary>
        internal static string DocumentEditorContainer_LinkToPreviousPages {
            get {
                return ResourceManager.GetString("DocumentEditorContainer_LinkToPreviousPages", resourceCulture);
            }
        }      
        /// <summary>
        /// LocalClipboard is its own entry, separate from the long ToggleBetween clipboard key
        /// further down.
        /// </summary>
        internal static string DocumentEditorContainer_LocalClipboard {
            get {
                return ResourceManager.GetString("DocumentEditorContainer_LocalClipboard", resourceCulture);
            }
        }      
        /// <summary>
        /// Lowercase belongs with Uppercase, SentenceCase and ToggleCase; each is a separate entry,
        /// so translations can differ freely.
        /// </summary>
        internal static string DocumentEditorContainer_Lowercase {
            get {
                return ResourceManager.GetString("DocumentEditorContainer_Lowercase", resourceCulture);
            }
        }      
        /// <summary>
        /// ManageStyles is a separate key from Styles; changing one resource entry leaves the other
        /// unchanged.
        /// </summary>
        internal static string DocumentEditorContainer_ManageStyles {
            get {
                return ResourceManager.GetString("DocumentEditorContainer_ManageStyles", resourceCulture);
            }
        }      
        /// <summary>
        /// MergeCells resolves on its own key; the getter takes no part in any cell operation.
        /// </summary>
        internal static string DocumentEditorContainer_MergeCells {
            get {
                return ResourceManager.GetString("DocumentEditorContainer_MergeCells", resourceCulture);
            }
        }      
        /// <summary>
        /// New and NewComment are distinct keys even though one starts with the other.
        /// </summary>
        internal static string DocumentEditorContainer_New {
            get {
                return ResourceManager.GetString("DocumentEditorContainer_New", resourceCulture);
            }
        }      
        /// <summary>
        /// NewComment resolves independently of ShowComments and of New.
        /// </summary>
        internal static string DocumentEditorContainer_NewComment {
            get {
                return ResourceManager.GetString("DocumentEditorContainer_NewComment", resourceCulture);
            }
        }      
        /// <summary>
        /// No is separate from NoBorder and from FileManager_ButtonNo; the prefix keeps the same
        /// word translatable per group.
        /// </summary>
        internal static string DocumentEditorContainer_No {
            get {
                return ResourceManager.GetString("DocumentEditorContainer_No", resourceCulture);
            }
        }      
        /// <summary>
        /// NoBorder resolves on its own and is unrelated to the No key above at run time.
        /// </summary>
        internal static string DocumentEditorContainer_NoBorder {
            get {
                return ResourceManager.GetString("DocumentEditorContainer_NoBorder", resourceCulture);
            }
        }      
        /// <summary>
        /// Numbering is a single key returned unchanged.
        /// </summary>
        internal static string DocumentEditorContainer_Numbering {
            get {
                return ResourceManager.GetString("DocumentEditorContainer_Numbering", resourceCulture);
            }
        }      
        /// <summary>
        /// One of the longest keys here; it must stay spelled exactly as its resource entry,
        /// including every capital letter.
        /// </summary>
        internal static string DocumentEditorContainer_NumberOfHeadingOrOutlineLevelsToBeShownInTableOfContents {
            get {
                return ResourceManager.GetString("DocumentEditorContainer_NumberOfHeadingOrOutlineLevelsToBeShownInTableOfContents", resourceCulture);
            }
        }      
        /// <summary>
        /// Of is a short key; the text comes back with no added spacing, so any spaces around it
        /// come from the resource data or the caller.
        /// </summary>
        internal static string DocumentEditorContainer_Of {
            get {
                return ResourceManager.GetString("DocumentEditorContainer_Of", resourceCulture);
            }
        }      
        /// <summary>
        /// Ok here and FileManager_ButtonOk are separate entries, so the two groups can show
        /// different text.
        /// </summary>
        internal static string DocumentEditorContainer_Ok {
            get {
                return ResourceManager.GetString("DocumentEditorContainer_Ok", resourceCulture);
            }
        }      
        /// <summary>
        /// Open is separate from OpenADocument and from FileManager_Open; each prefix keeps its own
        /// entry.
        /// </summary>
        internal static string DocumentEditorContainer_Open {
            get {
                return ResourceManager.GetString("DocumentEditorContainer_Open", resourceCulture);
            }
        }      
        /// <summary>
        /// OpenADocument is its own entry despite starting with the Open key text.
        /// </summary>
        internal static string DocumentEditorContainer_OpenADocument {
            get {
                return ResourceManager.GetString("DocumentEditorContainer_OpenADocument", resourceCulture);
            }
        }      
        /// <summary>
        /// Another phrase-length key; the whole name is the lookup key.
        /// </summary>
        internal static string DocumentEditorContainer_OpenThePageSetupDialog {
            get {
                return ResourceManager.GetString("DocumentEditorContainer_OpenThePageSetupDialog", resourceCulture);
            }
        }      
        /// <summary>
        /// Options resolves independently of every other key in the class.
        /// </summary>
        internal static string DocumentEditorContainer_Options {
            get {
                return ResourceManager.GetString("DocumentEditorContainer_Options", resourceCulture);
            }
        }      
        /// <summary>
        /// OutsideBorders is plural, in contrast to singular keys like LeftBorder; the spelling is
        /// part of the key.
        /// </summary>
        internal static string DocumentEditorContainer_OutsideBorders {
            get {
                return ResourceManager.GetString("DocumentEditorContainer_OutsideBorders", resourceCulture);
            }
        }      
        /// <summary>
        /// Page is separate from PageBreak, PageNumber and PageSetup, which only share its first
        /// word.
        /// </summary>
        internal static string DocumentEditorContainer_Page {
            get {
                return ResourceManager.GetString("DocumentEditorContainer_Page", resourceCulture);
            }
        }      
        /// <summary>
        /// PageBreak and PageBreaks differ by a single trailing s, and each maps to its own entry.
        /// </summary>
        internal static string DocumentEditorContainer_PageBreak {
            get {
                return ResourceManager.GetString("DocumentEditorContainer_PageBreak", resourceCulture);
            }
        }      
        /// <summary>
        /// Plural counterpart of PageBreak; dropping the s would point this property at the other
        /// entry.
        /// </summary>
        internal static string DocumentEditorContainer_PageBreaks {
            get {
                return ResourceManager.GetString("DocumentEditorContainer_PageBreaks", resourceCulture);
            }
        }      
        /// <summary>
        /// PageNumber is distinct from ShowPageNumbers and RightAlignPageNumbers, which use the
        /// plural form.
        /// </summary>
        internal static string DocumentEditorContainer_PageNumber {
            get {
                return ResourceManager.GetString("DocumentEditorContainer_PageNumber", resourceCulture);
            }
        }      
        /// <summary>
        /// PageSetup is separate from OpenThePageSetupDialog, although both contain the same two
        /// words.
        /// </summary>
        internal static string DocumentEditorContainer_PageSetup {
            get {
                return ResourceManager.GetString("DocumentEditorContainer_PageSetup", resourceCulture);
            }
        }      
        /// <summary>
        /// Paragraph is returned exactly as the resource data holds it.
        /// </summary>
        internal static string DocumentEditorContainer_Paragraph {
            get {
                return ResourceManager.GetString("DocumentEditorContainer_Paragraph", resourceCulture);
            }
        }      
        /// <summary>
        /// Position is separate from TabStopPosition; only whole key names match.
        /// </summary>
        internal static string DocumentEditorContainer_Position {
            get {
                return ResourceManager.GetString("DocumentEditorContainer_Position", resourceCulture);
            }
        }      
        /// <summary>
        /// PrintLayout and WebLayout are separate entries that share only their last word.
        /// </summary>
        internal static string DocumentEditorContainer_PrintLayout {
            get {
                return ResourceManager.GetString("DocumentEditorContainer_PrintLayout", resourceCulture);
            }
        }      
        /// <summary>
        /// Protections is plural and resolves on its own; RestrictEditing is an unrelated key.
        /// </summary>
        internal static string DocumentEditorContainer_Protections {
            get {
                return ResourceManager.GetString("DocumentEditorContainer_Protections", resourceCulture);
            }
        }      
        /// <summary>
        /// Phrase-length key matched character for character; wording changes belong in the
        /// resource data.
        /// </summary>
        internal static string DocumentEditorContainer_ProvideAnOverviewOfYourDocumentByAddingATableOfContents {
            get {
                return ResourceManager.GetString("DocumentEditorContainer_ProvideAnOverviewOfYourDocumentByAddingATableOfContents", resourceCulture);
            }
        }      
        /// <summary>
        /// ReadOnly resolves independently; the getter itself has no effect on any editing state.
        /// </summary>
        internal static string DocumentEditorContainer_ReadOnly {
            get {
                return ResourceManager.GetString("DocumentEditorContainer_ReadOnly", resourceCulture);
            }
        }      
        /// <summary>
        /// Redo and RedoTooltip are two entries, so the plain and tooltip text can differ.
        /// </summary>
        internal static string DocumentEditorContainer_Redo {
            get {
                return ResourceManager.GetString("DocumentEditorContainer_Redo", resourceCulture);
            }
        }      
        /// <summary>
        /// RedoTooltip pairs with Redo as UndoTooltip pairs with Undo.
        /// </summary>
        internal static string DocumentEditorContainer_RedoTooltip {
            get {
                return ResourceManager.GetString("DocumentEditorContainer_RedoTooltip", resourceCulture);
            }
        }      
        /// <summary>
        /// RegularTooltip is one more Tooltip key, looked up with the same culture as the rest.
        /// </summary>
        internal static string DocumentEditorContainer_RegularTooltip {
            get {
                return ResourceManager.GetString("DocumentEditorContainer_RegularTooltip", resourceCulture);
            }
        }      
        /// <summary>
        /// RemovedIgnore is a shorter key than RemovedIgnoreExceptions; each maps to its own entry.
        /// </summary>
        internal static string DocumentEditorContainer_RemovedIgnore {
            get {
                return ResourceManager.GetString("DocumentEditorContainer_RemovedIgnore", resourceCulture);
            }
        }      
        /// <summary>
        /// RemovedIgnoreExceptions extends RemovedIgnore, but the lookup does not relate the two
        /// names.
        /// </summary>
        internal static string DocumentEditorContainer_RemovedIgnoreExceptions {
            get {
                return ResourceManager.GetString("DocumentEditorContainer_RemovedIgnoreExceptions", resourceCulture);
            }
        }      
        /// <summary>
        /// RestrictEditing is its own entry, separate from ReadOnly and Protections.
        /// </summary>
        internal static string DocumentEditorContainer_RestrictEditing {
            get {
                return ResourceManager.GetString("DocumentEditorContainer_RestrictEditing", resourceCulture);
            }
        }      
        /// <summary>
        /// Right is separate from RightBorder and the RightAlign keys below.
        /// </summary>
        internal static string DocumentEditorContainer_Right {
            get {
                return ResourceManager.GetString("DocumentEditorContainer_Right", resourceCulture);
            }
        }      
        /// <summary>
        /// RightAlignPageNumbers and the InTableOfContents variant are separate keys; one is not
        /// built from the other.
        /// </summary>
        internal static string DocumentEditorContainer_RightAlignPageNumbers {
            get {
                return ResourceManager.GetString("DocumentEditorContainer_RightAlignPageNumbers", resourceCulture);
            }
        }      
        /// <summary>
        /// This longer variant resolves independently of RightAlignPageNumbers, so each can carry
        /// different wording.
        /// </summary>
        internal static string DocumentEditorContainer_RightAlignPageNumbersInTableOfContents {
            get {
                return ResourceManager.GetString("DocumentEditorContainer_RightAlignPageNumbersInTableOfContents", resourceCulture);
            }
        }      
        /// <summary>
        /// RightBorder completes the Left, Right and Top border set alongside the inside and
        /// outside keys.
        /// </summary>
        internal static string DocumentEditorContainer_RightBorder {
            get {
                return ResourceManager.GetString("DocumentEditorContainer_RightBorder", resourceCulture);
            }
        }      
        /// <summary>
        /// SectionBreak, SectionBreakContinuous and SectionBreaks are three distinct entries that
        /// share a stem.
        /// </summary>
        internal static string DocumentEditorContainer_SectionBreak {
            get {
                return ResourceManager.GetString("DocumentEditorContainer_SectionBreak", resourceCulture);
            }
        }      
        /// <summary>
        /// SectionBreakContinuous is separate from SectionBreak; the suffix is part of the key.
        /// </summary>
        internal static string DocumentEditorContainer_SectionBreakContinuous {
            get {
                return ResourceManager.GetString("DocumentEditorContainer_SectionBreakContinuous", resourceCulture);
            }
        }      
        /// <summary>
        /// Plural counterpart of SectionBreak, as PageBreaks is to PageBreak.
        /// </summary>
        internal static string DocumentEditorContainer_SectionBreaks {
            get {
                return ResourceManager.GetString("DocumentEditorContainer_SectionBreaks", resourceCulture);
            }
        }      
        /// <summary>
        /// SentenceCase is one of the case keys, looked up independently of Lowercase and
        /// Uppercase.
        /// </summary>
        internal static string DocumentEditorContainer_SentenceCase {
            get {
                return ResourceManager.GetString("DocumentEditorContainer_SentenceCase", resourceCulture);
            }
        }      
        /// <summary>
        /// ShowComments is its own entry, unrelated to NewComment at run time.
        /// </summary>
        internal static string DocumentEditorContainer_ShowComments {
            get {
                return ResourceManager.GetString("DocumentEditorContainer_ShowComments", resourceCulture);
            }
        }      
        /// <summary>
        /// ShowHiddenMarks is returned exactly as stored.
        /// </summary>
        internal static string DocumentEditorContainer_ShowHiddenMarks {
            get {
                return ResourceManager.GetString("DocumentEditorContainer_ShowHiddenMarks", resourceCulture);
            }
        }      
        /// <summary>
        /// ShowPageNumbers and ShowPageNumbersInTableOfContents are separate entries with a shared
        /// start.
        /// </summary>
        internal static string DocumentEditorContainer_ShowPageNumbers {
            get {
                return ResourceManager.GetString("DocumentEditorContainer_ShowPageNumbers", resourceCulture);
            }
        }      
        /// <summary>
        /// The longer form resolves independently, so a culture may supply it without supplying
        /// ShowPageNumbers.
        /// </summary>
        internal static string DocumentEditorContainer_ShowPageNumbersInTableOfContents {
            get {
                return ResourceManager.GetString("DocumentEditorContainer_ShowPageNumbersInTableOfContents", resourceCulture);
            }
        }      
        /// <summary>
        /// Counterpart of HidePropertiesPane; both entries are read separately.
        /// </summary>
        internal static string DocumentEditorContainer_ShowPropertiesPane {
            get {
                return ResourceManager.GetString("DocumentEditorContainer_ShowPropertiesPane", resourceCulture);
            }
        }      
        /// <summary>
        /// Single is a one-word key returned unchanged.
        /// </summary>
        internal static string DocumentEditorContainer_Single {
            get {
                return ResourceManager.GetString("DocumentEditorContainer_Single", resourceCulture);
            }
        }      
        /// <summary>
        /// SpellCheck is separate from UnderlineErrors; the getter performs no checking of its own.
        /// </summary>
        internal static string DocumentEditorContainer_SpellCheck {
            get {
                return ResourceManager.GetString("DocumentEditorContainer_SpellCheck", resourceCulture);
            }
        }      
        /// <summary>
        /// Strikethrough carries no Tooltip suffix, unlike the Italic and Underline keys.
        /// </summary>
        internal static string DocumentEditorContainer_Strikethrough {
            get {
                return ResourceManager.GetString("DocumentEditorContainer_Strikethrough", resourceCulture);
            }
        }      
        /// <summary>
        /// Styles is separate from ManageStyles, since only the whole name matches.
        /// </summary>
        internal static string DocumentEditorContainer_Styles {
            get {
                return ResourceManager.GetString("DocumentEditorContainer_Styles", resourceCulture);
            }
        }      
        /// <summary>
        /// SubscriptTooltip and SuperscriptTooltip differ only in their first word and resolve
        /// separately.
        /// </summary>
        internal static string DocumentEditorContainer_SubscriptTooltip {
            get {
                return ResourceManager.GetString("DocumentEditorContainer_SubscriptTooltip", resourceCulture);
            }
        }      
        /// <summary>
        /// Partner of SubscriptTooltip, looked up on its own key.
        /// </summary>
        internal static string DocumentEditorContainer_SuperscriptTooltip {
            get {
                return ResourceManager.GetString("DocumentEditorContainer_SuperscriptTooltip", resourceCulture);
            }
        }      
        /// <summary>
        /// Table is separate from TableOfContents and from InsertATableIntoTheDocument.
        /// </summary>
        internal static string DocumentEditorContainer_Table {
            get {
                return ResourceManager.GetString("DocumentEditorContainer_Table", resourceCulture);
            }
        }      
        /// <summary>
        /// TableOfContents is a distinct entry from the keys that end in InTableOfContents.
        /// </summary>
        internal static string DocumentEditorContainer_TableOfContents {
            get {
                return ResourceManager.GetString("DocumentEditorContainer_TableOfContents", resourceCulture);
            }
        }      
        /// <summary>
        /// Tabs is plural and separate from TabStopPosition and TabStopsCleared.
        /// </summary>
        internal static string DocumentEditorContainer_Tabs {
            get {
                return ResourceManager.GetString("DocumentEditorContainer_Tabs", resourceCulture);
            }
        }      
        /// <summary>
        /// TabStopPosition uses TabStop, while TabStopsCleared uses TabStops; the extra s is part
        /// of the other key.
        /// </summary>
        internal static string DocumentEditorContainer_TabStopPosition {
            get {
                return ResourceManager.GetString("DocumentEditorContainer_TabStopPosition", resourceCulture);
            }
        }      
        /// <summary>
        /// TabStopsCleared carries the plural TabStops, so it cannot be reached by the TabStop
        /// spelling.
        /// </summary>
        internal static string DocumentEditorContainer_TabStopsCleared {
            get {
                return ResourceManager.GetString("DocumentEditorContainer_TabStopsCleared", resourceCulture);
            }
        }      
        /// <summary>
        /// Text is separate from TextForm and TextHighlightColor, which share its first word.
        /// </summary>
        internal static string DocumentEditorContainer_Text {
            get {
                return ResourceManager.GetString("DocumentEditorContainer_Text", resourceCulture);
            }
        }      
        /// <summary>
        /// TextForm resolves on its own key, independent of Text.
        /// </summary>
        internal static string DocumentEditorContainer_TextForm {
            get {
                return ResourceManager.GetString("DocumentEditorContainer_TextForm", resourceCulture);
            }
        }      
        /// <summary>
        /// TextHighlightColor is returned unchanged; the getter adds no color handling.
        /// </summary>
        internal static string DocumentEditorContainer_TextHighlightColor {
            get {
                return ResourceManager.GetString("DocumentEditorContainer_TextHighlightColor", resourceCulture);
            }
        }      
        /// <summary>
        /// Phrase-length key spelled in full; it must match its resource entry exactly.
        /// </summary>
        internal static string DocumentEditorContainer_ToggleBetweenTheInternalClipboardAndSystemClipboard {
            get {
                return ResourceManager.GetString("DocumentEditorContainer_ToggleBetweenTheInternalClipboardAndSystemClipboard", resourceCulture);
            }
        }      
        /// <summary>
        /// ToggleCase is the fourth case key next to Lowercase, Uppercase and SentenceCase.
        /// </summary>
        internal static string DocumentEditorContainer_ToggleCase {
            get {
                return ResourceManager.GetString("DocumentEditorContainer_ToggleCase", resourceCulture);
            }
        }      
        /// <summary>
        /// Top is separate from TopBorder; each resolves independently.
        /// </summary>
        internal static string DocumentEditorContainer_Top {
            get {
                return ResourceManager.GetString("DocumentEditorContainer_Top", resourceCulture);
            }
        }      
        /// <summary>
        /// TopBorder belongs with LeftBorder and RightBorder, each with its own entry.
        /// </summary>
        internal static string DocumentEditorContainer_TopBorder {
            get {
                return ResourceManager.GetString("DocumentEditorContainer_TopBorder", resourceCulture);
            }
        }      
        /// <summary>
        /// Track_changes, TrackChanges and Trackedchanges are three distinct keys that differ only
        /// in an underscore and letters, and each resolves to its own entry.
        /// </summary>
        internal static string DocumentEditorContainer_Track_changes {
            get {
                return ResourceManager.GetString("DocumentEditorContainer_Track_changes", resourceCulture);
            }
        }      
        /// <summary>
        /// TrackChanges has no underscore, which keeps it apart from Track_changes above.
        /// </summary>
        internal static string DocumentEditorContainer_TrackChanges {
            get {
                return ResourceManager.GetString("DocumentEditorContainer_TrackChanges", resourceCulture);
            }
        }      
        /// <summary>
        /// Trackedchanges uses a lowercase c after Tracked; that spelling must match its resource
        /// entry exactly.
        /// </summary>
        internal static string DocumentEditorContainer_Trackedchanges {
            get {
                return ResourceManager.GetString("DocumentEditorContainer_Trackedchanges", resourceCulture);
            }
        }      
        /// <summary>
        /// UnderlineErrors is separate from UnderlineTooltip despite the shared first word.
        /// </summary>
        internal static string DocumentEditorContainer_UnderlineErrors {
            get {
                return ResourceManager.GetString("DocumentEditorContainer_UnderlineErrors", resourceCulture);
            }
        }      
        /// <summary>
        /// UnderlineTooltip is the underline member of the Tooltip key set.
        /// </summary>
        internal static string DocumentEditorContainer_UnderlineTooltip {
            get {
                return ResourceManager.GetString("DocumentEditorContainer_UnderlineTooltip", resourceCulture);
            }
        }      
        /// <summary>
        /// Undo and UndoTooltip are separate entries, as are Redo and RedoTooltip.
        /// </summary>
        internal static string DocumentEditorContainer_Undo {
            get {
                return ResourceManager.GetString("DocumentEditorContainer_Undo", resourceCulture);
            }
        }      
        /// <summary>
        /// UndoTooltip resolves independently of Undo.
        /// </summary>
        internal static string DocumentEditorContainer_UndoTooltip {
            get {
                return ResourceManager.GetString("DocumentEditorContainer_UndoTooltip", resourceCulture);
            }
        }      
        /// <summary>
        /// UnsupportedHyperLink writes HyperLink with a capital L, while UseHyperlinks uses a
        /// lowercase l; each key keeps its own casing.
        /// </summary>
        internal static string DocumentEditorContainer_UnsupportedHyperLink {
            get {
                return ResourceManager.GetString("DocumentEditorContainer_UnsupportedHyperLink", resourceCulture);
            }
        }      
        /// <summary>
        /// Update is separate from UpdateFields and UpdateCrossReferenceFields.
        /// </summary>
        internal static string DocumentEditorContainer_Update {
            get {
                return ResourceManager.GetString("DocumentEditorContainer_Update", resourceCulture);
            }
        }      
        /// <summary>
        /// UpdateCrossReferenceFields and UpdateFields share an ending but are independent entries.
        /// </summary>
        internal static string DocumentEditorContainer_UpdateCrossReferenceFields {
            get {
                return ResourceManager.GetString("DocumentEditorContainer_UpdateCrossReferenceFields", resourceCulture);
            }
        }      
        /// <summary>
        /// UpdateFields is the shorter form and is not derived from UpdateCrossReferenceFields.
        /// </summary>
        internal static string DocumentEditorContainer_UpdateFields {
            get {
                return ResourceManager.GetString("DocumentEditorContainer_UpdateFields", resourceCulture);
            }
        }      
        /// <summary>
        /// UploadFromComputer resolves on its own key.
        /// </summary>
        internal static string DocumentEditorContainer_UploadFromComputer {
            get {
                return ResourceManager.GetString("DocumentEditorContainer_UploadFromComputer", resourceCulture);
            }
        }      
        /// <summary>
        /// Uppercase pairs with Lowercase as a separate entry.
        /// </summary>
        internal static string DocumentEditorContainer_Uppercase {
            get {
                return ResourceManager.GetString("DocumentEditorContainer_Uppercase", resourceCulture);
            }
        }      
        /// <summary>
        /// UseHyperlinks is separate from UseHyperlinksInsteadOfPageNumbers, which only begins with
        /// the same text.
        /// </summary>
        internal static string DocumentEditorContainer_UseHyperlinks {
            get {
                return ResourceManager.GetString("DocumentEditorContainer_UseHyperlinks", resourceCulture);
            }
        }      
        /// <summary>
        /// The longer key resolves independently of UseHyperlinks.
        /// </summary>
        internal static string DocumentEditorContainer_UseHyperlinksInsteadOfPageNumbers {
            get {
                return ResourceManager.GetString("DocumentEditorContainer_UseHyperlinksInsteadOfPageNumbers", resourceCulture);
            }
        }      
        /// <summary>
        /// W is a one-letter key; whatever the resource data holds under it is returned unchanged.
        /// </summary>
        internal static string DocumentEditorContainer_W {
            get {
                return ResourceManager.GetString("DocumentEditorContainer_W", resourceCulture);
            }
        }      
        /// <summary>
        /// WebLayout is the counterpart of PrintLayout, looked up separately.
        /// </summary>
        internal static string DocumentEditorContainer_WebLayout {
            get {
                return ResourceManager.GetString("DocumentEditorContainer_WebLayout", resourceCulture);
            }
        }      
        /// <summary>
        /// Width pairs with Height; each has its own entry.
        /// </summary>
        internal static string DocumentEditorContainer_Width {
            get {
                return ResourceManager.GetString("DocumentEditorContainer_Width", resourceCulture);
            }
        }      
        /// <summary>
        /// Yes is separate from FileManager_ButtonYes, so each group can show its own text.
        /// </summary>
        internal static string DocumentEditorContainer_Yes {
            get {
                return ResourceManager.GetString("DocumentEditorContainer_Yes", resourceCulture);
            }
        }      
        /// <summary>
        /// ZoomLevel ends the DocumentEditorContainer_ group in this class.
        /// </summary>
        internal static string DocumentEditorContainer_ZoomLevel {
            get {
                return ResourceManager.GetString("DocumentEditorContainer_ZoomLevel", resourceCulture);
            }
        }      
        /// <summary>
        /// A different prefix, but looked up through the same ResourceManager and resourceCulture
        /// as the editor keys.
        /// </summary>
        internal static string DropDownList_ActionFailureTemplate {
            get {
                return ResourceManager.GetString("DropDownList_ActionFailureTemplate", resourceCulture);
            }
        }      
        /// <summary>
        /// NoRecordsTemplate here and DropDownTree_NoRecords are separate entries with different
        /// prefixes and suffixes.
        /// </summary>
        internal static string DropDownList_NoRecordsTemplate {
            get {
                return ResourceManager.GetString("DropDownList_NoRecordsTemplate", resourceCulture);
            }
        }      
        /// <summary>
        /// DropDownTree_NoRecords has no Template suffix, so it cannot be reached through the
        /// DropDownList key.
        /// </summary>
        internal static string DropDownTree_NoRecords {
            get {
                return ResourceManager.GetString("DropDownTree_NoRecords", resourceCulture);
            }
        }      
        /// <summary>
        /// RequestFailed is the DropDownTree_ key next to the DropDownList_ ActionFailureTemplate,
        /// but the two are separate entries.
        /// </summary>
        internal static string DropDownTree_RequestFailed {
            get {
                return ResourceManager.GetString("DropDownTree_RequestFailed", resourceCulture);
            }
        }      
        /// <summary>
        /// SelectAll and UnSelectAll are separate entries; the capital S inside UnSelectAll is part
        /// of that key.
        /// </summary>
        internal static string DropDownTree_SelectAll {
            get {
                return ResourceManager.GetString("DropDownTree_SelectAll", resourceCulture);
            }
        }      
        /// <summary>
        /// UnSelectAll keeps its capital S; a key spelled Unselectall would not match this entry.
        /// </summary>
        internal static string DropDownTree_UnSelectAll {
            get {
                return ResourceManager.GetString("DropDownTree_UnSelectAll", resourceCulture);
            }
        }      
        /// <summary>
        /// Starts the FileManager_ group, which uses the same lookup path as the other prefixes.
        /// </summary>
        internal static string FileManager_AccessDenied {
            get {
                return ResourceManager.GetString("FileManager_AccessDenied", resourceCulture);
            }
        }      
        /// <summary>
        /// AccessDetails and AccessMessage share the Access start with AccessDenied but resolve
        /// separately.
        /// </summary>
        internal static string FileManager_AccessDetails {
            get {
                return ResourceManager.GetString("FileManager_AccessDetails", resourceCulture);
            }
        }      
        internal static string FileManager_AccessMessage {
            get {
                return ResourceManager.GetString("FileManager_AccessMessage", resourceCulture);
            }
        }      
        /// <summary>
        /// ApplyAllLabel is returned exactly as the resource data holds it.
        /// </summary>
        internal static string FileManager_ApplyAllLabel {
            get {
                return ResourceManager.GetString("FileManager_ApplyAllLabel", resourceCulture);
            }
        }      
        /// <summary>
        /// Ascending and Descending are two separate entries.
        /// </summary>
        internal static string FileManager_Ascending {
            get {
                return ResourceManager.GetString("FileManager_Ascending", resourceCulture);
            }
        }      
        /// <summary>
        /// The Button keys in this group are separate from the editor's Ok, Yes and No keys.
        /// </summary>
        internal static string FileManager_ButtonCancel {
            get {
                return ResourceManager.GetString("FileManager_ButtonCancel", resourceCulture);
            }
        }      
        internal static string FileManager_ButtonCreate {
            get {
                return ResourceManager.GetString("FileManager_ButtonCreate", resourceCulture);
            }
        }      
        /// <summary>
        /// ButtonKeepBoth sits with ButtonReplace and ButtonSkip as independent entries.
        /// </summary>
        internal static string FileManager_ButtonKeepBoth {
            get {
                return ResourceManager.GetString("FileManager_ButtonKeepBoth", resourceCulture);
            }
        }      
        internal static string FileManager_ButtonNo {
            get {
                return ResourceManager.GetString("FileManager_ButtonNo", resourceCulture);
            }
        }      
        internal static string FileManager_ButtonOk {
            get {
                return ResourceManager.GetString("FileManager_ButtonOk", resourceCulture);
            }
        }      
        internal static string FileManager_ButtonReplace {
            get {
                return ResourceManager.GetString("FileManager_ButtonReplace", resourceCulture);
            }
        }      
        /// <summary>
        /// ButtonSave resolves on its own key like the other Button entries.
        /// </summary>
        internal static string FileManager_ButtonSave {
            get {
                return ResourceManager.GetString("FileManager_ButtonSave", resourceCulture);
            }
        }      
        internal static string FileManager_ButtonSkip {
            get {
                return ResourceManager.GetString("FileManager_ButtonSkip", resourceCulture);
            }
        }      
        internal static string FileManager_ButtonYes {
            get {
                return ResourceManager.GetString("FileManager_ButtonYes", resourceCulture);
            }
        }      
        /// <summary>
        /// ContentDelete pairs by name with HeaderDelete further down; each is a separate entry.
        /// </summary>
        internal static string FileManager_ContentDelete {
            get {
                return ResourceManager.GetString("FileManager_ContentDelete", resourceCulture);
            }
        }      
        /// <summary>
        /// ContentDuplicate pairs with HeaderDuplicate, each looked up on its own.
        /// </summary>
        internal static string FileManager_ContentDuplicate {
            get {
                return ResourceManager.GetString("FileManager_ContentDuplicate", resourceCulture);
            }
        }      
        /// <summary>
        /// ContentFolderDelete is separate from ContentDelete and ContentMultipleDelete.
        /// </summary>
        internal static string FileManager_ContentFolderDelete {
            get {
                return ResourceManager.GetString("FileManager_ContentFolderDelete", resourceCulture);
            }
        }      
        /// <summary>
        /// ContentMultipleDelete is distinct from ContentDelete, since only the whole key matches.
        /// </summary>
        internal static string FileManager_ContentMultipleDelete {
            get {
                return ResourceManager.GetString("FileManager_ContentMultipleDelete", resourceCulture);
            }
        }      
        /// <summary>
        /// ContentNewFolder is separate from both NewFolder and HeaderNewFolder.
        /// </summary>
        internal static string FileManager_ContentNewFolder {
            get {
                return ResourceManager.GetString("FileManager_ContentNewFolder", resourceCulture);
            }
        }      
        internal static string FileManager_ContentRename {
            get {
                return ResourceManager.GetString("FileManager_ContentRename", resourceCulture);
            }
        }      
        /// <summary>
        /// ContentRenameConfirmation extends ContentRename but resolves independently.
        /// </summary>
        internal static string FileManager_ContentRenameConfirmation {
            get {
                return ResourceManager.GetString("FileManager_ContentRenameConfirmation", resourceCulture);
            }
        }      
        /// <summary>
        /// ContentRetry pairs with HeaderRetry by name.
        /// </summary>
        internal static string FileManager_ContentRetry {
            get {
                return ResourceManager.GetString("FileManager_ContentRetry", resourceCulture);
            }
        }      
        internal static string FileManager_Copy {
            get {
                return ResourceManager.GetString("FileManager_Copy", resourceCulture);
            }
        }      
        /// <summary>
        /// Created is separate from DateCreated, as Modified is from DateModified.
        /// </summary>
        internal static string FileManager_Created {
            get {
                return ResourceManager.GetString("FileManager_Created", resourceCulture);
            }
        }      
        internal static string FileManager_Cut {
            get {
                return ResourceManager.GetString("FileManager_Cut", resourceCulture);
            }
        }      
        /// <summary>
        /// DateCreated and DateModified are their own entries, unrelated to Created and Modified at
        /// run time.
        /// </summary>
        internal static string FileManager_DateCreated {
            get {
                return ResourceManager.GetString("FileManager_DateCreated", resourceCulture);
            }
        }      
        internal static string FileManager_DateModified {
            get {
                return ResourceManager.GetString("FileManager_DateModified", resourceCulture);
            }
        }      
        internal static string FileManager_Delete {
            get {
                return ResourceManager.GetString("FileManager_Delete", resourceCulture);
            }
        }      
        internal static string FileManager_Descending {
            get {
                return ResourceManager.GetString("FileManager_Descending", resourceCulture);
            }
        }      
        internal static string FileManager_Details {
            get {
                return ResourceManager.GetString("FileManager_Details", resourceCulture);
            }
        }      
        internal static string FileManager_Download {
            get {
                return ResourceManager.GetString("FileManager_Download", resourceCulture);
            }
        }      
        /// <summary>
        /// Error is separate from NetworkError and from AccessDenied.
        /// </summary>
        internal static string FileManager_Error {
            get {
                return ResourceManager.GetString("FileManager_Error", resourceCulture);
            }
        }      
        internal static string FileManager_FileUpload {
            get {
                return ResourceManager.GetString("FileManager_FileUpload", resourceCulture);
            }
        }      
        /// <summary>
        /// FilterEmpty, FolderEmpty and SearchEmpty are three different entries sharing only the
        /// Empty suffix.
        /// </summary>
        internal static string FileManager_FilterEmpty {
            get {
                return ResourceManager.GetString("FileManager_FilterEmpty", resourceCulture);
            }
        }      
        /// <summary>
        /// FilterKey is separate from FilterEmpty even though both start with Filter.
        /// </summary>
        internal static string FileManager_FilterKey {
            get {
                return ResourceManager.GetString("FileManager_FilterKey", resourceCulture);
            }
        }      
        internal static string FileManager_FolderEmpty {
            get {
                return ResourceManager.GetString("FileManager_FolderEmpty", resourceCulture);
            }
        }      
        /// <summary>
        /// The Header keys mirror the Content keys above by name, but each is looked up on its own.
        /// </summary>
        internal static string FileManager_HeaderDelete {
            get {
                return ResourceManager.GetString("FileManager_HeaderDelete", resourceCulture);
            }
        }      
        internal static string FileManager_HeaderDuplicate {
            get {
                return ResourceManager.GetString("FileManager_HeaderDuplicate", resourceCulture);
            }
        }      
        internal static string FileManager_HeaderFolderDelete {
            get {
                return ResourceManager.GetString("FileManager_HeaderFolderDelete", resourceCulture);
            }
        }      
        internal static string FileManager_HeaderMultipleDelete {
            get {
                return ResourceManager.GetString("FileManager_HeaderMultipleDelete", resourceCulture);
            }
        }      
        internal static string FileManager_HeaderNewFolder {
            get {
                return ResourceManager.GetString("FileManager_HeaderNewFolder", resourceCulture);
            }
        }      
        internal static string FileManager_HeaderRename {
            get {
                return ResourceManager.GetString("FileManager_HeaderRename", resourceCulture);
            }
        }      
        /// <summary>
        /// HeaderRenameConfirmation extends HeaderRename and resolves separately.
        /// </summary>
        internal static string FileManager_HeaderRenameConfirmation {
            get {
                return ResourceManager.GetString("FileManager_HeaderRenameConfirmation", resourceCulture);
            }
        }      
        internal static string FileManager_HeaderRetry {
            get {
                return ResourceManager.GetString("FileManager_HeaderRetry", resourceCulture);
            }
        }      
        /// <summary>
        /// HeaderUpload is separate from FileUpload.
        /// </summary>
        internal static string FileManager_HeaderUpload {
            get {
                return ResourceManager.GetString("FileManager_HeaderUpload", resourceCulture);
            }
        }      
        /// <summary>
        /// ItemSelection and ItemsSelection differ by one s and map to different entries.
        /// </summary>
        internal static string FileManager_ItemSelection {
            get {
                return ResourceManager.GetString("FileManager_ItemSelection", resourceCulture);
            }
        }      
        /// <summary>
        /// The plural form, kept apart from ItemSelection by its extra s.
        /// </summary>
        internal static string FileManager_ItemsSelection {
            get {
                return ResourceManager.GetString("FileManager_ItemsSelection", resourceCulture);
            }
        }      
        /// <summary>
        /// KB is returned as stored, with no number formatting applied here.
        /// </summary>
        internal static string FileManager_KB {
            get {
                return ResourceManager.GetString("FileManager_KB", resourceCulture);
            }
        }      
        internal static string FileManager_Location {
            get {
                return ResourceManager.GetString("FileManager_Location", resourceCulture);
            }
        }      
        internal static string FileManager_Modified {
            get {
                return ResourceManager.GetString("FileManager_Modified", resourceCulture);
            }
        }      
        internal static string FileManager_Name {
            get {
                return ResourceManager.GetString("FileManager_Name", resourceCulture);
            }
        }      
        /// <summary>
        /// NetworkError is its own entry, separate from Error.
        /// </summary>
        internal static string FileManager_NetworkError {
            get {
                return ResourceManager.GetString("FileManager_NetworkError", resourceCulture);
            }
        }      
        /// <summary>
        /// NewFolder is separate from ContentNewFolder and HeaderNewFolder.
        /// </summary>
        internal static string FileManager_NewFolder {
            get {
                return ResourceManager.GetString("FileManager_NewFolder", resourceCulture);
            }
        }      
        /// <summary>
        /// None is a single-word key returned unchanged.
        /// </summary>
        internal static string FileManager_None {
            get {
                return ResourceManager.GetString("FileManager_None", resourceCulture);
            }
        }      
        /// <summary>
        /// Open here is separate from DocumentEditorContainer_Open, so the same word can be
        /// translated differently in each group.
        /// </summary>
        internal static string FileManager_Open {
            get {
                return ResourceManager.GetString("FileManager_Open", resourceCulture);
            }
        }      
        internal static string FileManager_Paste {
            get {
                return ResourceManager.GetString("FileManager_Paste", resourceCulture);
            }
        }      
        /// <summary>
        /// Path is separate from Location; each has its own entry.
        /// </summary>
        internal static string FileManager_Path {
            get {
                return ResourceManager.GetString("FileManager_Path", resourceCulture);
            }
        }      
        internal static string FileManager_Permission {
            get {
                return ResourceManager.GetString("FileManager_Permission", resourceCulture);
            }
        }      
        /// <summary>
        /// Refresh resolves on its own key.
        /// </summary>
        internal static string FileManager_Refresh {
            get {
                return ResourceManager.GetString("FileManager_Refresh", resourceCulture);
            }
        }      
        internal static string FileManager_Rename {
            get {
                return ResourceManager.GetString("FileManager_Rename", resourceCulture);
            }
        }      
        /// <summary>
        /// Search is separate from SearchEmpty, which only begins with the same text.
        /// </summary>
        internal static string FileManager_Search {
            get {
                return ResourceManager.GetString("FileManager_Search", resourceCulture);
            }
        }      
        /// <summary>
        /// SearchEmpty ends the FileManager_ keys in this class and uses the same lookup as every
        /// property above.
        /// </summary>
        internal static string FileManager_SearchEmpty {
            get {
                return ResourceManager.GetString("FileManager_SearchEmpty", resourceCulture);
            }
        }
    }
}
