namespace Blazor.UI.RCL.LocalizationResources {
    using System;
    
    
    internal partial class SfResources {
        
        /// <summary>
        ///   Looks up a localized string similar to Is null.
        /// </summary>
        internal static string Grid_IsNull {
            get {
                return ResourceManager.GetString("Grid_IsNull", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to item.
        /// </summary>
        internal static string Grid_Item {
            get {
                return ResourceManager.GetString("Grid_Item", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to items.
        /// </summary>
        internal static string Grid_Items {
            get {
                return ResourceManager.GetString("Grid_Items", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Go to last page.
        /// </summary>
        internal static string Grid_LastPage {
            get {
                return ResourceManager.GetString("Grid_LastPage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Is less than.
        /// </summary>
        internal static string Grid_LessThan {
            get {
                return ResourceManager.GetString("Grid_LessThan", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Is less than or equal to.
        /// </summary>
        internal static string Grid_LessThanOrEqual {
            get {
                return ResourceManager.GetString("Grid_LessThanOrEqual", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Contains.
        /// </summary>
        internal static string Grid_Like {
            get {
                return ResourceManager.GetString("Grid_Like", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Match Case.
        /// </summary>
        internal static string Grid_MatchCase {
            get {
                return ResourceManager.GetString("Grid_MatchCase", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to matches.
        /// </summary>
        internal static string Grid_Matchs {
            get {
                return ResourceManager.GetString("Grid_Matchs", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Go to next page.
        /// </summary>
        internal static string Grid_NextPage {
            get {
                return ResourceManager.GetString("Grid_NextPage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to None.
        /// </summary>
        internal static string Grid_None {
            get {
                return ResourceManager.GetString("Grid_None", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to No Result found.
        /// </summary>
        internal static string Grid_NoResult {
            get {
                return ResourceManager.GetString("Grid_NoResult", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Is not equal to.
        /// </summary>
        internal static string Grid_NotEqual {
            get {
                return ResourceManager.GetString("Grid_NotEqual", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Number Filter.
        /// </summary>
        internal static string Grid_NumberFilter {
            get {
                return ResourceManager.GetString("Grid_NumberFilter", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to OK.
        /// </summary>
        internal static string Grid_OKButton {
            get {
                return ResourceManager.GetString("Grid_OKButton", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to OR.
        /// </summary>
        internal static string Grid_OR {
            get {
                return ResourceManager.GetString("Grid_OR", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to PDF Export.
        /// </summary>
        internal static string Grid_Pdfexport {
            get {
                return ResourceManager.GetString("Grid_Pdfexport", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Go to previous page.
        /// </summary>
        internal static string Grid_PreviousPage {
            get {
                return ResourceManager.GetString("Grid_PreviousPage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Print.
        /// </summary>
        internal static string Grid_Print {
            get {
                return ResourceManager.GetString("Grid_Print", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Press Space to select this row.
        /// </summary>
        internal static string Grid_RowSelectionCheckBoxARIA {
            get {
                return ResourceManager.GetString("Grid_RowSelectionCheckBoxARIA", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Save.
        /// </summary>
        internal static string Grid_Save {
            get {
                return ResourceManager.GetString("Grid_Save", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Save.
        /// </summary>
        internal static string Grid_SaveButton {
            get {
                return ResourceManager.GetString("Grid_SaveButton", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Search.
        /// </summary>
        internal static string Grid_Search {
            get {
                return ResourceManager.GetString("Grid_Search", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Search Columns.
        /// </summary>
        internal static string Grid_SearchColumns {
            get {
                return ResourceManager.GetString("Grid_SearchColumns", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Select All.
        /// </summary>
        internal static string Grid_SelectAll {
            get {
                return ResourceManager.GetString("Grid_SelectAll", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Press Space To Select This Row.
        /// </summary>
        internal static string Grid_SelectRowARIA {
            get {
                return ResourceManager.GetString("Grid_SelectRowARIA", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Show rows where.
        /// </summary>
        internal static string Grid_ShowRowsWhere {
            get {
                return ResourceManager.GetString("Grid_ShowRowsWhere", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Sort.
        /// </summary>
        internal static string Grid_Sort {
            get {
                return ResourceManager.GetString("Grid_Sort", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Sort Ascending.
        /// </summary>
        internal static string Grid_SortAscending {
            get {
                return ResourceManager.GetString("Grid_SortAscending", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Sort Descending.
        /// </summary>
        internal static string Grid_SortDescending {
            get {
                return ResourceManager.GetString("Grid_SortDescending", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to { Press Enter Key To {0} The Column }.
        /// </summary>
        internal static string Grid_SortDescription {
            get {
                return ResourceManager.GetString("Grid_SortDescription", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to sorted in ascending order.
        /// </summary>
        internal static string Grid_SortedAscending {
            get {
                return ResourceManager.GetString("Grid_SortedAscending", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to sorted in descending order.
        /// </summary>
        internal static string Grid_SortedDescending {
            get {
                return ResourceManager.GetString("Grid_SortedDescending", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Starts with.
        /// </summary>
        internal static string Grid_StartsWith {
            get {
                return ResourceManager.GetString("Grid_StartsWith", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to For Editing Special Cell Press Ctrl + E Key.
        /// </summary>
        internal static string Grid_TemplateColumnARIA {
            get {
                return ResourceManager.GetString("Grid_TemplateColumnARIA", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Text Filter.
        /// </summary>
        internal static string Grid_TextFilter {
            get {
                return ResourceManager.GetString("Grid_TextFilter", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Time Filter.
        /// </summary>
        internal static string Grid_TimeFilter {
            get {
                return ResourceManager.GetString("Grid_TimeFilter", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to True.
        /// </summary>
        internal static string Grid_True {
            get {
                return ResourceManager.GetString("Grid_True", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Ungroup.
        /// </summary>
        internal static string Grid_Ungroup {
            get {
                return ResourceManager.GetString("Grid_Ungroup", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to UNGROUP.
        /// </summary>
        internal static string Grid_UnGroupButton {
            get {
                return ResourceManager.GetString("Grid_UnGroupButton", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Press Enter Key To Ungroup The Column.
        /// </summary>
        internal static string Grid_UnGroupButtonARIA {
            get {
                return ResourceManager.GetString("Grid_UnGroupButtonARIA", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Update.
        /// </summary>
        internal static string Grid_Update {
            get {
                return ResourceManager.GetString("Grid_Update", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Word Export.
        /// </summary>
        internal static string Grid_Wordexport {
            get {
                return ResourceManager.GetString("Grid_Wordexport", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Annotation.
        /// </summary>
        internal static string ImageEditor_Annotation {
            get {
                return ResourceManager.GetString("ImageEditor_Annotation", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Ellipse.
        /// </summary>
        internal static string ImageEditor_AnnotationEllipseText {
            get {
                return ResourceManager.GetString("ImageEditor_AnnotationEllipseText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Line.
        /// </summary>
        internal static string ImageEditor_AnnotationLineText {
            get {
                return ResourceManager.GetString("ImageEditor_AnnotationLineText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Path.
        /// </summary>
        internal static string ImageEditor_AnnotationPathText {
            get {
                return ResourceManager.GetString("ImageEditor_AnnotationPathText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Pen.
        /// </summary>
        internal static string ImageEditor_AnnotationPenText {
            get {
                return ResourceManager.GetString("ImageEditor_AnnotationPenText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Rectangle.
        /// </summary>
        internal static string ImageEditor_AnnotationRectangleText {
            get {
                return ResourceManager.GetString("ImageEditor_AnnotationRectangleText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Text.
        /// </summary>
        internal static string ImageEditor_AnnotationText {
            get {
                return ResourceManager.GetString("ImageEditor_AnnotationText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Annotation.
        /// </summary>
        internal static string ImageEditor_AnnotationTooltip {
            get {
                return ResourceManager.GetString("ImageEditor_AnnotationTooltip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Arrow.
        /// </summary>
        internal static string ImageEditor_Arrow {
            get {
                return ResourceManager.GetString("ImageEditor_Arrow", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Bar.
        /// </summary>
        internal static string ImageEditor_ArrowBar {
            get {
                return ResourceManager.GetString("ImageEditor_ArrowBar", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Circle.
        /// </summary>
        internal static string ImageEditor_ArrowCircle {
            get {
                return ResourceManager.GetString("ImageEditor_ArrowCircle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Solid Circle.
        /// </summary>
        internal static string ImageEditor_ArrowCircleSolid {
            get {
                return ResourceManager.GetString("ImageEditor_ArrowCircleSolid", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Arrow End.
        /// </summary>
        internal static string ImageEditor_ArrowEnd {
            get {
                return ResourceManager.GetString("ImageEditor_ArrowEnd", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Arrow End.
        /// </summary>
        internal static string ImageEditor_ArrowEndContent {
            get {
                return ResourceManager.GetString("ImageEditor_ArrowEndContent", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to None.
        /// </summary>
        internal static string ImageEditor_ArrowNone {
            get {
                return ResourceManager.GetString("ImageEditor_ArrowNone", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Solid.
        /// </summary>
        internal static string ImageEditor_ArrowSolid {
            get {
                return ResourceManager.GetString("ImageEditor_ArrowSolid", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Square.
        /// </summary>
        internal static string ImageEditor_ArrowSquare {
            get {
                return ResourceManager.GetString("ImageEditor_ArrowSquare", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Solid Square.
        /// </summary>
        internal static string ImageEditor_ArrowSquareSolid {
            get {
                return ResourceManager.GetString("ImageEditor_ArrowSquareSolid", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Arrow Start.
        /// </summary>
        internal static string ImageEditor_ArrowStart {
            get {
                return ResourceManager.GetString("ImageEditor_ArrowStart", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Arrow Start.
        /// </summary>
        internal static string ImageEditor_ArrowStartContent {
            get {
                return ResourceManager.GetString("ImageEditor_ArrowStartContent", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Aspect Ratio.
        /// </summary>
        internal static string ImageEditor_Aspect_Tooltip {
            get {
                return ResourceManager.GetString("ImageEditor_Aspect_Tooltip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Blur.
        /// </summary>
        internal static string ImageEditor_BlurTooltip {
            get {
                return ResourceManager.GetString("ImageEditor_BlurTooltip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Brightness.
        /// </summary>
        internal static string ImageEditor_BrightnessTooltip {
            get {
                return ResourceManager.GetString("ImageEditor_BrightnessTooltip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Move Forward.
        /// </summary>
        internal static string ImageEditor_BringForward {
            get {
                return ResourceManager.GetString("ImageEditor_BringForward", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Bring To Front.
        /// </summary>
        internal static string ImageEditor_BringToFront {
            get {
                return ResourceManager.GetString("ImageEditor_BringToFront", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Browse.
        /// </summary>
        internal static string ImageEditor_BrowseText {
            get {
                return ResourceManager.GetString("ImageEditor_BrowseText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Cancel.
        /// </summary>
        internal static string ImageEditor_CancelBtnTooltip {
            get {
                return ResourceManager.GetString("ImageEditor_CancelBtnTooltip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Clone.
        /// </summary>
        internal static string ImageEditor_CloneBtnTooltip {
            get {
                return ResourceManager.GetString("ImageEditor_CloneBtnTooltip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Contrast.
        /// </summary>
        internal static string ImageEditor_ContrastTooltip {
            get {
                return ResourceManager.GetString("ImageEditor_ContrastTooltip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Circle.
        /// </summary>
        internal static string ImageEditor_CropCircleText {
            get {
                return ResourceManager.GetString("ImageEditor_CropCircleText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Custom.
        /// </summary>
        internal static string ImageEditor_CropCustomText {
            get {
                return ResourceManager.GetString("ImageEditor_CropCustomText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Crop Selection.
        /// </summary>
        internal static string ImageEditor_CropSelectionTooltip {
            get {
                return ResourceManager.GetString("ImageEditor_CropSelectionTooltip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Square.
        /// </summary>
        internal static string ImageEditor_CropSquareText {
            get {
                return ResourceManager.GetString("ImageEditor_CropSquareText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Crop.
        /// </summary>
        internal static string ImageEditor_CropTooltip {
            get {
                return ResourceManager.GetString("ImageEditor_CropTooltip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Delete.
        /// </summary>
        internal static string ImageEditor_DeleteBtnTooltip {
            get {
                return ResourceManager.GetString("ImageEditor_DeleteBtnTooltip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Are you sure you want to exit?.
        /// </summary>
        internal static string ImageEditor_DialogContent {
            get {
                return ResourceManager.GetString("ImageEditor_DialogContent", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to AlertDialog.
        /// </summary>
        internal static string ImageEditor_DialogHeaderContent {
            get {
                return ResourceManager.GetString("ImageEditor_DialogHeaderContent", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to No.
        /// </summary>
        internal static string ImageEditor_DialogNoContent {
            get {
                return ResourceManager.GetString("ImageEditor_DialogNoContent", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Yes.
        /// </summary>
        internal static string ImageEditor_DialogYesContent {
            get {
                return ResourceManager.GetString("ImageEditor_DialogYesContent", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to or.
        /// </summary>
        internal static string ImageEditor_DragText {
            get {
                return ResourceManager.GetString("ImageEditor_DragText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Drop Files Here.
        /// </summary>
        internal static string ImageEditor_DropText {
            get {
                return ResourceManager.GetString("ImageEditor_DropText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Edit Text.
        /// </summary>
        internal static string ImageEditor_EditTextBtnTooltip {
            get {
                return ResourceManager.GetString("ImageEditor_EditTextBtnTooltip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Exposure.
        /// </summary>
        internal static string ImageEditor_ExposureTooltip {
            get {
                return ResourceManager.GetString("ImageEditor_ExposureTooltip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Fill Color.
        /// </summary>
        internal static string ImageEditor_FillColorTooltip {
            get {
                return ResourceManager.GetString("ImageEditor_FillColorTooltip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Chrome.
        /// </summary>
        internal static string ImageEditor_FilterChromeTooltip {
            get {
                return ResourceManager.GetString("ImageEditor_FilterChromeTooltip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Cold.
        /// </summary>
        internal static string ImageEditor_FilterColdTooltip {
            get {
                return ResourceManager.GetString("ImageEditor_FilterColdTooltip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Default.
        /// </summary>
        internal static string ImageEditor_FilterDefaultTooltip {
            get {
                return ResourceManager.GetString("ImageEditor_FilterDefaultTooltip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Grayscale.
        /// </summary>
        internal static string ImageEditor_FilterGrayscaleTooltip {
            get {
                return ResourceManager.GetString("ImageEditor_FilterGrayscaleTooltip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Invert.
        /// </summary>
        internal static string ImageEditor_FilterInvertTooltip {
            get {
                return ResourceManager.GetString("ImageEditor_FilterInvertTooltip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Sepia.
        /// </summary>
        internal static string ImageEditor_FilterSepiaTooltip {
            get {
                return ResourceManager.GetString("ImageEditor_FilterSepiaTooltip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Filter.
        /// </summary>
        internal static string ImageEditor_FilterTooltip {
            get {
                return ResourceManager.GetString("ImageEditor_FilterTooltip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Warm.
        /// </summary>
        internal static string ImageEditor_FilterWarmTooltip {
            get {
                return ResourceManager.GetString("ImageEditor_FilterWarmTooltip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Finetune.
        /// </summary>
        internal static string ImageEditor_FinetuneTooltip {
            get {
                return ResourceManager.GetString("ImageEditor_FinetuneTooltip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Font Color.
        /// </summary>
        internal static string ImageEditor_FontColorTooltip {
            get {
                return ResourceManager.GetString("ImageEditor_FontColorTooltip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Font Family.
        /// </summary>
        internal static string ImageEditor_FontFamilyTooltip {
            get {
                return ResourceManager.GetString("ImageEditor_FontFamilyTooltip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Textbox Font Size.
        /// </summary>
        internal static string ImageEditor_FontSizeTooltip {
            get {
                return ResourceManager.GetString("ImageEditor_FontSizeTooltip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Bold.
        /// </summary>
        internal static string ImageEditor_FontStyleBoldText {
            get {
                return ResourceManager.GetString("ImageEditor_FontStyleBoldText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Italic.
        /// </summary>
        internal static string ImageEditor_FontStyleItalicText {
            get {
                return ResourceManager.GetString("ImageEditor_FontStyleItalicText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Frame Amount.
        /// </summary>
        internal static string ImageEditor_FrameAmountTooltip {
            get {
                return ResourceManager.GetString("ImageEditor_FrameAmountTooltip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Bevel.
        /// </summary>
        internal static string ImageEditor_FrameBevel {
            get {
                return ResourceManager.GetString("ImageEditor_FrameBevel", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Dashed.
        /// </summary>
        internal static string ImageEditor_FrameBorderDashed {
            get {
                return ResourceManager.GetString("ImageEditor_FrameBorderDashed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Dotted.
        /// </summary>
        internal static string ImageEditor_FrameBorderDotted {
            get {
                return ResourceManager.GetString("ImageEditor_FrameBorderDotted", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Solid.
        /// </summary>
        internal static string ImageEditor_FrameBorderSolid {
            get {
                return ResourceManager.GetString("ImageEditor_FrameBorderSolid", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Border Style.
        /// </summary>
        internal static string ImageEditor_FrameBorderTooltip {
            get {
                return ResourceManager.GetString("ImageEditor_FrameBorderTooltip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Frame Color.
        /// </summary>
        internal static string ImageEditor_FrameColorTooltip {
            get {
                return ResourceManager.GetString("ImageEditor_FrameColorTooltip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Gradient.
        /// </summary>
        internal static string ImageEditor_FrameGradientTooltip {
            get {
                return ResourceManager.GetString("ImageEditor_FrameGradientTooltip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Hook.
        /// </summary>
        internal static string ImageEditor_FrameHook {
            get {
                return ResourceManager.GetString("ImageEditor_FrameHook", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Inset.
        /// </summary>
        internal static string ImageEditor_FrameInset {
            get {
                return ResourceManager.GetString("ImageEditor_FrameInset", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Line.
        /// </summary>
        internal static string ImageEditor_FrameLine {
            get {
                return ResourceManager.GetString("ImageEditor_FrameLine", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Mat.
        /// </summary>
        internal static string ImageEditor_FrameMat {
            get {
                return ResourceManager.GetString("ImageEditor_FrameMat", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to None.
        /// </summary>
        internal static string ImageEditor_FrameNone {
            get {
                return ResourceManager.GetString("ImageEditor_FrameNone", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Frame Offset.
        /// </summary>
        internal static string ImageEditor_FrameOffsetTooltip {
            get {
                return ResourceManager.GetString("ImageEditor_FrameOffsetTooltip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Frame Radius.
        /// </summary>
        internal static string ImageEditor_FrameRadiusTooltip {
            get {
                return ResourceManager.GetString("ImageEditor_FrameRadiusTooltip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Frame Size.
        /// </summary>
        internal static string ImageEditor_FrameSizeTooltip {
            get {
                return ResourceManager.GetString("ImageEditor_FrameSizeTooltip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Frame.
        /// </summary>
        internal static string ImageEditor_FrameText {
            get {
                return ResourceManager.GetString("ImageEditor_FrameText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Horizontal Flip.
        /// </summary>
        internal static string ImageEditor_HorizontalFlipBtnTooltip {
            get {
                return ResourceManager.GetString("ImageEditor_HorizontalFlipBtnTooltip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Hue.
        /// </summary>
        internal static string ImageEditor_HueTooltip {
            get {
                return ResourceManager.GetString("ImageEditor_HueTooltip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Non Aspect.
        /// </summary>
        internal static string ImageEditor_NonAspect_Tooltip {
            get {
                return ResourceManager.GetString("ImageEditor_NonAspect_Tooltip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Ok.
        /// </summary>
        internal static string ImageEditor_OkBtnTooltip {
            get {
                return ResourceManager.GetString("ImageEditor_OkBtnTooltip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Opacity.
        /// </summary>
        internal static string ImageEditor_OpacityTooltip {
            get {
                return ResourceManager.GetString("ImageEditor_OpacityTooltip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Outline Color .
        /// </summary>
        internal static string ImageEditor_OutlineColor {
            get {
                return ResourceManager.GetString("ImageEditor_OutlineColor", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Pen Stroke.
        /// </summary>
        internal static string ImageEditor_PenStrokeContent {
            get {
                return ResourceManager.GetString("ImageEditor_PenStrokeContent", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Pixel Size.
        /// </summary>
        internal static string ImageEditor_Pixel_Size {
            get {
                return ResourceManager.GetString("ImageEditor_Pixel_Size", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Pixelate.
        /// </summary>
        internal static string ImageEditor_Pixelate {
            get {
                return ResourceManager.GetString("ImageEditor_Pixelate", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Corner Radius.
        /// </summary>
        internal static string ImageEditor_RectRadius {
            get {
                return ResourceManager.GetString("ImageEditor_RectRadius", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Redo.
        /// </summary>
        internal static string ImageEditor_RedoTooltip {
            get {
                return ResourceManager.GetString("ImageEditor_RedoTooltip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Reset.
        /// </summary>
        internal static string ImageEditor_ResetBtnTooltip {
            get {
                return ResourceManager.GetString("ImageEditor_ResetBtnTooltip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Height.
        /// </summary>
        internal static string ImageEditor_ResizeHeight {
            get {
                return ResourceManager.GetString("ImageEditor_ResizeHeight", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Height.
        /// </summary>
        internal static string ImageEditor_ResizeHeightText {
            get {
                return ResourceManager.GetString("ImageEditor_ResizeHeightText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Resize.
        /// </summary>
        internal static string ImageEditor_ResizeText {
            get {
                return ResourceManager.GetString("ImageEditor_ResizeText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Width.
        /// </summary>
        internal static string ImageEditor_ResizeWidth {
            get {
                return ResourceManager.GetString("ImageEditor_ResizeWidth", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Width.
        /// </summary>
        internal static string ImageEditor_ResizeWidthText {
            get {
                return ResourceManager.GetString("ImageEditor_ResizeWidthText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Saturation.
        /// </summary>
        internal static string ImageEditor_SaturationTooltip {
            get {
                return ResourceManager.GetString("ImageEditor_SaturationTooltip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Save.
        /// </summary>
        internal static string ImageEditor_SaveBtnTooltip {
            get {
                return ResourceManager.GetString("ImageEditor_SaveBtnTooltip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Custom Save.
        /// </summary>
        internal static string ImageEditor_SaveCustomBtnTooltip {
            get {
                return ResourceManager.GetString("ImageEditor_SaveCustomBtnTooltip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Close.
        /// </summary>
        internal static string ImageEditor_SaveDialogClose {
            get {
                return ResourceManager.GetString("ImageEditor_SaveDialogClose", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Download Image.
        /// </summary>
        internal static string ImageEditor_SaveDialogDownload {
            get {
                return ResourceManager.GetString("ImageEditor_SaveDialogDownload", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to DownloadOptions.
        /// </summary>
        internal static string ImageEditor_SaveDialogHeader {
            get {
                return ResourceManager.GetString("ImageEditor_SaveDialogHeader", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Image Format.
        /// </summary>
        internal static string ImageEditor_SaveDialogImageFormat {
            get {
                return ResourceManager.GetString("ImageEditor_SaveDialogImageFormat", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Image Name.
        /// </summary>
        internal static string ImageEditor_SaveDialogImageName {
            get {
                return ResourceManager.GetString("ImageEditor_SaveDialogImageName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Image Quality.
        /// </summary>
        internal static string ImageEditor_SaveDialogImageQuality {
            get {
                return ResourceManager.GetString("ImageEditor_SaveDialogImageQuality", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Good.
        /// </summary>
        internal static string ImageEditor_SaveImageQualityGood {
            get {
                return ResourceManager.GetString("ImageEditor_SaveImageQualityGood", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Great.
        /// </summary>
        internal static string ImageEditor_SaveImageQualityGreat {
            get {
                return ResourceManager.GetString("ImageEditor_SaveImageQualityGreat", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Highest.
        /// </summary>
        internal static string ImageEditor_SaveImageQualityHighest {
            get {
                return ResourceManager.GetString("ImageEditor_SaveImageQualityHighest", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Image Size.
        /// </summary>
        internal static string ImageEditor_SaveImageSize {
            get {
                return ResourceManager.GetString("ImageEditor_SaveImageSize", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Save Options.
        /// </summary>
        internal static string ImageEditor_SaveInfoTooltip {
            get {
                return ResourceManager.GetString("ImageEditor_SaveInfoTooltip", resourceCulture);
            }
        }
        
        internal static string ImageEditor_SendBackward {
            get {
                return ResourceManager.GetString("ImageEditor_SendBackward", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Send To Back.
        /// </summary>
        internal static string ImageEditor_SendToBack {
            get {
                return ResourceManager.GetString("ImageEditor_SendToBack", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Shape Stroke.
        /// </summary>
        internal static string ImageEditor_ShapeStrokeContent {
            get {
                return ResourceManager.GetString("ImageEditor_ShapeStrokeContent", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to LARGE.
        /// </summary>
        internal static string ImageEditor_ShapeStrokeLargeText {
            get {
                return ResourceManager.GetString("ImageEditor_ShapeStrokeLargeText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to MEDIUM.
        /// </summary>
        internal static string ImageEditor_ShapeStrokeMediumText {
            get {
                return ResourceManager.GetString("ImageEditor_ShapeStrokeMediumText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to SMALL.
        /// </summary>
        internal static string ImageEditor_ShapeStrokeSmallText {
            get {
                return ResourceManager.GetString("ImageEditor_ShapeStrokeSmallText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to EXTRALARGE.
        /// </summary>
        internal static string ImageEditor_ShapeStrokeXLargeText {
            get {
                return ResourceManager.GetString("ImageEditor_ShapeStrokeXLargeText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to EXTRASMALL.
        /// </summary>
        internal static string ImageEditor_ShapeStrokeXSmallText {
            get {
                return ResourceManager.GetString("ImageEditor_ShapeStrokeXSmallText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Slider.
        /// </summary>
        internal static string ImageEditor_SliderLabel {
            get {
                return ResourceManager.GetString("ImageEditor_SliderLabel", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Straighten.
        /// </summary>
        internal static string ImageEditor_StraightenTooltip {
            get {
                return ResourceManager.GetString("ImageEditor_StraightenTooltip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Stroke Color.
        /// </summary>
        internal static string ImageEditor_StrokeColorTooltip {
            get {
                return ResourceManager.GetString("ImageEditor_StrokeColorTooltip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Stroke Width.
        /// </summary>
        internal static string ImageEditor_StrokeWidthTooltip {
            get {
                return ResourceManager.GetString("ImageEditor_StrokeWidthTooltip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to And.
        /// </summary>
        internal static string ImageEditor_Support_AND {
            get {
                return ResourceManager.GetString("ImageEditor_Support_AND", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Supports only images with extensions.
        /// </summary>
        internal static string ImageEditor_SupportText {
            get {
                return ResourceManager.GetString("ImageEditor_SupportText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Flip Horizontal.
        /// </summary>
        internal static string ImageEditor_TransformFlipHorizontalText {
            get {
                return ResourceManager.GetString("ImageEditor_TransformFlipHorizontalText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Flip Vertical.
        /// </summary>
        internal static string ImageEditor_TransformFlipVerticalText {
            get {
                return ResourceManager.GetString("ImageEditor_TransformFlipVerticalText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Rotate Left.
        /// </summary>
        internal static string ImageEditor_TransformRotateLeftText {
            get {
                return ResourceManager.GetString("ImageEditor_TransformRotateLeftText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Rotate Right.
        /// </summary>
        internal static string ImageEditor_TransformRotateRightText {
            get {
                return ResourceManager.GetString("ImageEditor_TransformRotateRightText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Rotate &amp; Flip.
        /// </summary>
        internal static string ImageEditor_TransformTooltip {
            get {
                return ResourceManager.GetString("ImageEditor_TransformTooltip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Opacity.
        /// </summary>
        internal static string ImageEditor_TransparencyBtnTooltip {
            get {
                return ResourceManager.GetString("ImageEditor_TransparencyBtnTooltip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Undo.
        /// </summary>
        internal static string ImageEditor_UndoTooltip {
            get {
                return ResourceManager.GetString("ImageEditor_UndoTooltip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The current file format does not support import and cannot be read. If you continue, the file will fail to load and an empty image will be loaded into the editor. Are you sure you want to continue?.
        /// </summary>
        internal static string ImageEditor_UnSupportedDialogContent {
            get {
                return ResourceManager.GetString("ImageEditor_UnSupportedDialogContent", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Alert Dialog.
        /// </summary>
        internal static string ImageEditor_UnSupportedDialogHeaderContent {
            get {
                return ResourceManager.GetString("ImageEditor_UnSupportedDialogHeaderContent", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Ok.
        /// </summary>
        internal static string ImageEditor_UnSupportedDialogOkContent {
            get {
                return ResourceManager.GetString("ImageEditor_UnSupportedDialogOkContent", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Select an image.
        /// </summary>
        internal static string ImageEditor_UploaderTooltip {
            get {
                return ResourceManager.GetString("ImageEditor_UploaderTooltip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Vertical Flip.
        /// </summary>
        internal static string ImageEditor_VerticalFlipBtnTooltip {
            get {
                return ResourceManager.GetString("ImageEditor_VerticalFlipBtnTooltip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Zoom in.
        /// </summary>
        internal static string ImageEditor_ZoomInTooltip {
            get {
                return ResourceManager.GetString("ImageEditor_ZoomInTooltip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Zoom out.
        /// </summary>
        internal static string ImageEditor_ZoomOutTooltip {
            get {
                return ResourceManager.GetString("ImageEditor_ZoomOutTooltip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Arrange.
        /// </summary>
        internal static string ImageEditor_ZOrderTooltip {
            get {
                return ResourceManager.GetString("ImageEditor_ZOrderTooltip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Cancel.
        /// </summary>
        internal static string InPlaceEditor_Cancel {
            get {
                return ResourceManager.GetString("InPlaceEditor_Cancel", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Click To Edit.
        /// </summary>
        internal static string InPlaceEditor_EditAreaClick {
            get {
                return ResourceManager.GetString("InPlaceEditor_EditAreaClick", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Double Click To Edit.
        /// </summary>
        internal static string InPlaceEditor_EditAreaDoubleClick {
            get {
                return ResourceManager.GetString("InPlaceEditor_EditAreaDoubleClick", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Edit.
        /// </summary>
        internal static string InPlaceEditor_EditIcon {
            get {
                return ResourceManager.GetString("InPlaceEditor_EditIcon", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Loading.
        /// </summary>
        internal static string InPlaceEditor_LoadingText {
            get {
                return ResourceManager.GetString("InPlaceEditor_LoadingText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Save.
        /// </summary>
        internal static string InPlaceEditor_Save {
            get {
                return ResourceManager.GetString("InPlaceEditor_Save", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Add.
        /// </summary>
        internal static string Kanban_AddTitle {
            get {
                return ResourceManager.GetString("Kanban_AddTitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Cancel.
        /// </summary>
        internal static string Kanban_Cancel {
            get {
                return ResourceManager.GetString("Kanban_Cancel", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Cards(s) Selected.
        /// </summary>
        internal static string Kanban_CardsSelected {
            get {
                return ResourceManager.GetString("Kanban_CardsSelected", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Delete.
        /// </summary>
        internal static string Kanban_Delete {
            get {
                return ResourceManager.GetString("Kanban_Delete", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Are you want to Delete this Card?.
        /// </summary>
        internal static string Kanban_DeleteContent {
            get {
                return ResourceManager.GetString("Kanban_DeleteContent", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Confirmation.
        /// </summary>
        internal static string Kanban_DeleteTitle {
            get {
                return ResourceManager.GetString("Kanban_DeleteTitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Edit.
        /// </summary>
        internal static string Kanban_EditTitle {
            get {
                return ResourceManager.GetString("Kanban_EditTitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Item.
        /// </summary>
        internal static string Kanban_Item {
            get {
                return ResourceManager.GetString("Kanban_Item", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Items.
        /// </summary>
        internal static string Kanban_Items {
            get {
                return ResourceManager.GetString("Kanban_Items", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Max Items.
        /// </summary>
        internal static string Kanban_Max {
            get {
                return ResourceManager.GetString("Kanban_Max", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Min Items.
        /// </summary>
        internal static string Kanban_Min {
            get {
                return ResourceManager.GetString("Kanban_Min", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to No.
        /// </summary>
        internal static string Kanban_No {
            get {
                return ResourceManager.GetString("Kanban_No", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to No Cards.
        /// </summary>
        internal static string Kanban_No_Cards {
            get {
                return ResourceManager.GetString("Kanban_No_Cards", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Save.
        /// </summary>
        internal static string Kanban_Save {
            get {
                return ResourceManager.GetString("Kanban_Save", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Yes.
        /// </summary>
        internal static string Kanban_Yes {
            get {
                return ResourceManager.GetString("Kanban_Yes", resourceCulture);
            }
        }
    }
}
