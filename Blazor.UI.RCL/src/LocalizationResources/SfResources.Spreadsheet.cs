/*
 * Provides read-only static string properties, each of which fetches its text at read time by
 * passing a fixed key to ResourceManager.GetString along with the resourceCulture value. Nothing
 * is stored in these properties. Every read goes back through ResourceManager and uses whatever
 * resourceCulture holds at that moment, so a culture change takes effect on the next read of any
 * property here. ResourceManager and resourceCulture are the only state the getters touch, and
 * every property in this block uses the same two members. The properties run in case-insensitive
 * alphabetical order of key, from Spreadsheet_FilterValue to Spreadsheet_PickCategory.
 */
namespace Blazor.UI.RCL.LocalizationResources
{ 
    internal partial class SfResources
    {   
        /// <summary>
        /// In each getter the key literal matches the property name character for character; here
        /// the key is "Spreadsheet_FilterValue". The literal, not the property name, decides which
        /// entry is fetched. Renaming one without the other still compiles, but the property then
        /// reads a different entry, or one that is not there.
        /// </summary>
        internal static string Spreadsheet_FilterValue { get => ResourceManager.GetString("Spreadsheet_FilterValue", resourceCulture); }
        /// <summary>
        /// Spreadsheet_FIND and Spreadsheet_FINDB on the next line are independent keys. Each
        /// getter passes its own full key, so the longer key is never served by the entry of the
        /// shorter key it starts with.
        /// </summary>
        internal static string Spreadsheet_FIND { get => ResourceManager.GetString("Spreadsheet_FIND", resourceCulture); }
        /// <summary>
        /// The getter is an expression-bodied property with no backing field, so GetString runs
        /// again on every read rather than once per process.
        /// </summary>
        internal static string Spreadsheet_FINDB { get => ResourceManager.GetString("Spreadsheet_FINDB", resourceCulture);}
        internal static string Spreadsheet_FINV { get => ResourceManager.GetString("Spreadsheet_FINV", resourceCulture);}
        internal static string Spreadsheet_FISHER { get => ResourceManager.GetString("Spreadsheet_FISHER", resourceCulture);}
        internal static string Spreadsheet_FISHERINV { get => ResourceManager.GetString("Spreadsheet_FISHERINV", resourceCulture);}
        internal static string Spreadsheet_FIXED { get => ResourceManager.GetString("Spreadsheet_FIXED", resourceCulture);}
        /// <summary>
        /// Ordering here ignores case. FLOOR comes before FontColor, which comes before FontSize
        /// and then FORECAST, because "fl" sorts before "fo", "fontc" before "fonts", and "font"
        /// before "fore". Order has no effect on lookup, since each getter names its key directly.
        /// </summary>
        internal static string Spreadsheet_FLOOR { get => ResourceManager.GetString("Spreadsheet_FLOOR", resourceCulture);}
        internal static string Spreadsheet_FontColor { get => ResourceManager.GetString("Spreadsheet_FontColor", resourceCulture);}
        internal static string Spreadsheet_FontSize { get => ResourceManager.GetString("Spreadsheet_FontSize", resourceCulture);}
        internal static string Spreadsheet_FORECAST { get => ResourceManager.GetString("Spreadsheet_FORECAST", resourceCulture);}
        /// <summary>
        /// FormatCells, FormatColumns and FormatRows share a stem but use three separate keys; no
        /// text is assembled from a common part.
        /// </summary>
        internal static string Spreadsheet_FormatCells { get => ResourceManager.GetString("Spreadsheet_FormatCells", resourceCulture);}
        internal static string Spreadsheet_FormatColumns { get => ResourceManager.GetString("Spreadsheet_FormatColumns", resourceCulture);}
        internal static string Spreadsheet_FormatRows { get => ResourceManager.GetString("Spreadsheet_FormatRows", resourceCulture);}
        internal static string Spreadsheet_FormulaBar { get => ResourceManager.GetString("Spreadsheet_FormulaBar", resourceCulture);}
        internal static string Spreadsheet_Formulas { get => ResourceManager.GetString("Spreadsheet_Formulas", resourceCulture);}
        /// <summary>
        /// The key Spreadsheet_function is passed to GetString with its lower-case spelling exactly
        /// as written in the literal.
        /// </summary>
        internal static string Spreadsheet_function { get => ResourceManager.GetString("Spreadsheet_function", resourceCulture);}
        internal static string Spreadsheet_FV { get => ResourceManager.GetString("Spreadsheet_FV", resourceCulture);}
        internal static string Spreadsheet_FVSCHEDULE { get => ResourceManager.GetString("Spreadsheet_FVSCHEDULE", resourceCulture);}
        internal static string Spreadsheet_GAMMADIST { get => ResourceManager.GetString("Spreadsheet_GAMMADIST", resourceCulture);}
        internal static string Spreadsheet_GAMMAINV { get => ResourceManager.GetString("Spreadsheet_GAMMAINV", resourceCulture);}
        internal static string Spreadsheet_GAMMALN { get => ResourceManager.GetString("Spreadsheet_GAMMALN", resourceCulture);}
        internal static string Spreadsheet_GCD { get => ResourceManager.GetString("Spreadsheet_GCD", resourceCulture);}
        internal static string Spreadsheet_GEOMEAN { get => ResourceManager.GetString("Spreadsheet_GEOMEAN", resourceCulture);}
        internal static string Spreadsheet_GESTEP { get => ResourceManager.GetString("Spreadsheet_GESTEP", resourceCulture);}
        /// <summary>
        /// GreaterThan and GreaterThanOrEqual are two keys with two entries; the longer text is not
        /// built by appending to the shorter one.
        /// </summary>
        internal static string Spreadsheet_GreaterThan { get => ResourceManager.GetString("Spreadsheet_GreaterThan", resourceCulture);}
        internal static string Spreadsheet_GreaterThanOrEqual { get => ResourceManager.GetString("Spreadsheet_GreaterThanOrEqual", resourceCulture);}
        internal static string Spreadsheet_GROWTH { get => ResourceManager.GetString("Spreadsheet_GROWTH", resourceCulture);}
        internal static string Spreadsheet_HARMEAN { get => ResourceManager.GetString("Spreadsheet_HARMEAN", resourceCulture);}
        /// <summary>
        /// HEX2BIN, HEX2DEC and HEX2OCT differ only in the last three letters, so a typo that swaps
        /// them still compiles and fetches a neighbour's text.
        /// </summary>
        internal static string Spreadsheet_HEX2BIN { get => ResourceManager.GetString("Spreadsheet_HEX2BIN", resourceCulture);}
        internal static string Spreadsheet_HEX2DEC { get => ResourceManager.GetString("Spreadsheet_HEX2DEC", resourceCulture);}
        internal static string Spreadsheet_HEX2OCT { get => ResourceManager.GetString("Spreadsheet_HEX2OCT", resourceCulture);}
        internal static string Spreadsheet_HLOOKUP { get => ResourceManager.GetString("Spreadsheet_HLOOKUP", resourceCulture);}
        internal static string Spreadsheet_Home { get => ResourceManager.GetString("Spreadsheet_Home", resourceCulture);}
        internal static string Spreadsheet_HorizontalAlignment { get => ResourceManager.GetString("Spreadsheet_HorizontalAlignment", resourceCulture);}
        internal static string Spreadsheet_HOUR { get => ResourceManager.GetString("Spreadsheet_HOUR", resourceCulture);}
        /// <summary>
        /// Spreadsheet_Hyperlink and Spreadsheet_HYPERLINKFormula on the next line differ in the
        /// case of their shared part as well as in the suffix, and each getter passes its own
        /// spelling unchanged.
        /// </summary>
        internal static string Spreadsheet_Hyperlink { get => ResourceManager.GetString("Spreadsheet_Hyperlink", resourceCulture);}
        internal static string Spreadsheet_HYPERLINKFormula { get => ResourceManager.GetString("Spreadsheet_HYPERLINKFormula", resourceCulture);}
        internal static string Spreadsheet_HYPGEOMDIST { get => ResourceManager.GetString("Spreadsheet_HYPGEOMDIST", resourceCulture);}
        /// <summary>
        /// IF, IFERROR and IFS follow prefix-first order: a key that is a prefix of another sorts
        /// ahead of it.
        /// </summary>
        internal static string Spreadsheet_IF { get => ResourceManager.GetString("Spreadsheet_IF", resourceCulture);}
        internal static string Spreadsheet_IFERROR { get => ResourceManager.GetString("Spreadsheet_IFERROR", resourceCulture);}
        internal static string Spreadsheet_IFS { get => ResourceManager.GetString("Spreadsheet_IFS", resourceCulture);}
        internal static string Spreadsheet_IMABS { get => ResourceManager.GetString("Spreadsheet_IMABS", resourceCulture);}
        /// <summary>
        /// Spreadsheet_Image sits between IMABS and IMAGINARY because, ignoring case, "imab" sorts
        /// before "imag". After that, "image" sorts before "imagi" since "e" comes before "i".
        /// </summary>
        internal static string Spreadsheet_Image { get => ResourceManager.GetString("Spreadsheet_Image", resourceCulture);}
        internal static string Spreadsheet_IMAGINARY { get => ResourceManager.GetString("Spreadsheet_IMAGINARY", resourceCulture);}
        internal static string Spreadsheet_IMARGUMENT { get => ResourceManager.GetString("Spreadsheet_IMARGUMENT", resourceCulture);}
        internal static string Spreadsheet_IMCONJUGATE { get => ResourceManager.GetString("Spreadsheet_IMCONJUGATE", resourceCulture);}
        internal static string Spreadsheet_IMCOS { get => ResourceManager.GetString("Spreadsheet_IMCOS", resourceCulture);}
        internal static string Spreadsheet_IMDIV { get => ResourceManager.GetString("Spreadsheet_IMDIV", resourceCulture);}
        internal static string Spreadsheet_IMEXP { get => ResourceManager.GetString("Spreadsheet_IMEXP", resourceCulture);}
        internal static string Spreadsheet_IMLN { get => ResourceManager.GetString("Spreadsheet_IMLN", resourceCulture);}
        internal static string Spreadsheet_IMLOG10 { get => ResourceManager.GetString("Spreadsheet_IMLOG10", resourceCulture);}
        internal static string Spreadsheet_IMLOG2 { get => ResourceManager.GetString("Spreadsheet_IMLOG2", resourceCulture);}
        internal static string Spreadsheet_IMPOWER { get => ResourceManager.GetString("Spreadsheet_IMPOWER", resourceCulture);}
        internal static string Spreadsheet_IMPRODUCT { get => ResourceManager.GetString("Spreadsheet_IMPRODUCT", resourceCulture);}
        internal static string Spreadsheet_IMREAL { get => ResourceManager.GetString("Spreadsheet_IMREAL", resourceCulture);}
        internal static string Spreadsheet_IMSIN { get => ResourceManager.GetString("Spreadsheet_IMSIN", resourceCulture);}
        internal static string Spreadsheet_IMSQRT { get => ResourceManager.GetString("Spreadsheet_IMSQRT", resourceCulture);}
        internal static string Spreadsheet_IMSUB { get => ResourceManager.GetString("Spreadsheet_IMSUB", resourceCulture);}
        internal static string Spreadsheet_IMSUM { get => ResourceManager.GetString("Spreadsheet_IMSUM", resourceCulture);}
        /// <summary>
        /// Spreadsheet_IncorrectPassword and, further down, Spreadsheet_InvalidPassword are
        /// separate keys with no link between them in this code.
        /// </summary>
        internal static string Spreadsheet_IncorrectPassword { get => ResourceManager.GetString("Spreadsheet_IncorrectPassword", resourceCulture);}
        internal static string Spreadsheet_INDEX { get => ResourceManager.GetString("Spreadsheet_INDEX", resourceCulture);}
        internal static string Spreadsheet_INDIRECT { get => ResourceManager.GetString("Spreadsheet_INDIRECT", resourceCulture);}
        internal static string Spreadsheet_INFO { get => ResourceManager.GetString("Spreadsheet_INFO", resourceCulture);}
        /// <summary>
        /// The Insert family runs through this line and the next nine properties. Each has a fixed
        /// key, so adding another variant needs its own property and its own resource entry.
        /// </summary>
        internal static string Spreadsheet_Insert { get => ResourceManager.GetString("Spreadsheet_Insert", resourceCulture);}
        internal static string Spreadsheet_InsertColumns { get => ResourceManager.GetString("Spreadsheet_InsertColumns", resourceCulture);}
        internal static string Spreadsheet_InsertFunction { get => ResourceManager.GetString("Spreadsheet_InsertFunction", resourceCulture);}
        internal static string Spreadsheet_InsertHyperlinks { get => ResourceManager.GetString("Spreadsheet_InsertHyperlinks", resourceCulture);}
        internal static string Spreadsheet_InsertLeft { get => ResourceManager.GetString("Spreadsheet_InsertLeft", resourceCulture);}
        internal static string Spreadsheet_InsertLink { get => ResourceManager.GetString("Spreadsheet_InsertLink", resourceCulture);}
        internal static string Spreadsheet_InsertRight { get => ResourceManager.GetString("Spreadsheet_InsertRight", resourceCulture);}
        internal static string Spreadsheet_InsertRows { get => ResourceManager.GetString("Spreadsheet_InsertRows", resourceCulture);}
        internal static string Spreadsheet_InsertRowsAbove { get => ResourceManager.GetString("Spreadsheet_InsertRowsAbove", resourceCulture);}
        internal static string Spreadsheet_InsertRowsBelow { get => ResourceManager.GetString("Spreadsheet_InsertRowsBelow", resourceCulture);}
        /// <summary>
        /// Spreadsheet_INT follows InsertRowsBelow because "ins" sorts before "int" when case is
        /// ignored.
        /// </summary>
        internal static string Spreadsheet_INT { get => ResourceManager.GetString("Spreadsheet_INT", resourceCulture);}
        internal static string Spreadsheet_INTERCEPT { get => ResourceManager.GetString("Spreadsheet_INTERCEPT", resourceCulture);}
        internal static string Spreadsheet_INTRATE { get => ResourceManager.GetString("Spreadsheet_INTRATE", resourceCulture);}
        internal static string Spreadsheet_InvalidLinkAddress { get => ResourceManager.GetString("Spreadsheet_InvalidLinkAddress", resourceCulture);}
        /// <summary>
        /// InvalidNameRule1 through InvalidNameRule3 are three hard-coded keys. Nothing here builds
        /// a key from a number or loops over them, so a fourth rule would need a fourth property.
        /// </summary>
        internal static string Spreadsheet_InvalidNameRule1 { get => ResourceManager.GetString("Spreadsheet_InvalidNameRule1", resourceCulture);}
        internal static string Spreadsheet_InvalidNameRule2 { get => ResourceManager.GetString("Spreadsheet_InvalidNameRule2", resourceCulture);}
        internal static string Spreadsheet_InvalidNameRule3 { get => ResourceManager.GetString("Spreadsheet_InvalidNameRule3", resourceCulture);}
        internal static string Spreadsheet_InvalidNameSyntax { get => ResourceManager.GetString("Spreadsheet_InvalidNameSyntax", resourceCulture);}
        internal static string Spreadsheet_InvalidPassword { get => ResourceManager.GetString("Spreadsheet_InvalidPassword", resourceCulture);}
        internal static string Spreadsheet_InvalidRangeFormat { get => ResourceManager.GetString("Spreadsheet_InvalidRangeFormat", resourceCulture);}
        internal static string Spreadsheet_IPMT { get => ResourceManager.GetString("Spreadsheet_IPMT", resourceCulture);}
        internal static string Spreadsheet_IRR { get => ResourceManager.GetString("Spreadsheet_IRR", resourceCulture);}
        /// <summary>
        /// The IS-prefixed keys continue through ISTEXT. Italic comes after them because "is" sorts
        /// before "it".
        /// </summary>
        internal static string Spreadsheet_ISBLANK { get => ResourceManager.GetString("Spreadsheet_ISBLANK", resourceCulture);}
        internal static string Spreadsheet_ISERR { get => ResourceManager.GetString("Spreadsheet_ISERR", resourceCulture);}
        internal static string Spreadsheet_ISERROR { get => ResourceManager.GetString("Spreadsheet_ISERROR", resourceCulture);}
        internal static string Spreadsheet_ISEVEN { get => ResourceManager.GetString("Spreadsheet_ISEVEN", resourceCulture);}
        internal static string Spreadsheet_ISLOGICAL { get => ResourceManager.GetString("Spreadsheet_ISLOGICAL", resourceCulture);}
        internal static string Spreadsheet_ISNA { get => ResourceManager.GetString("Spreadsheet_ISNA", resourceCulture);}
        internal static string Spreadsheet_ISNONTEXT { get => ResourceManager.GetString("Spreadsheet_ISNONTEXT", resourceCulture);}
        internal static string Spreadsheet_ISNUMBER { get => ResourceManager.GetString("Spreadsheet_ISNUMBER", resourceCulture);}
        internal static string Spreadsheet_ISODD { get => ResourceManager.GetString("Spreadsheet_ISODD", resourceCulture);}
        internal static string Spreadsheet_ISPMT { get => ResourceManager.GetString("Spreadsheet_ISPMT", resourceCulture);}
        internal static string Spreadsheet_ISREF { get => ResourceManager.GetString("Spreadsheet_ISREF", resourceCulture);}
        internal static string Spreadsheet_ISTEXT { get => ResourceManager.GetString("Spreadsheet_ISTEXT", resourceCulture);}
        /// <summary>
        /// The value comes back as whatever GetString returns, with no fallback, trimming or null
        /// check in this getter.
        /// </summary>
        internal static string Spreadsheet_Italic { get => ResourceManager.GetString("Spreadsheet_Italic", resourceCulture);}
        internal static string Spreadsheet_KURT { get => ResourceManager.GetString("Spreadsheet_KURT", resourceCulture);}
        internal static string Spreadsheet_LAMBDA { get => ResourceManager.GetString("Spreadsheet_LAMBDA", resourceCulture);}
        internal static string Spreadsheet_LARGE { get => ResourceManager.GetString("Spreadsheet_LARGE", resourceCulture);}
        /// <summary>
        /// LastMonth, LastQuater, LastWeek and LastYear are read with exactly these spellings; the
        /// matching entries must carry the same keys. They sort after LARGE because "lar" comes
        /// before "las".
        /// </summary>
        internal static string Spreadsheet_LastMonth { get => ResourceManager.GetString("Spreadsheet_LastMonth", resourceCulture);}
        internal static string Spreadsheet_LastQuater { get => ResourceManager.GetString("Spreadsheet_LastQuater", resourceCulture);}
        internal static string Spreadsheet_LastWeek { get => ResourceManager.GetString("Spreadsheet_LastWeek", resourceCulture);}
        internal static string Spreadsheet_LastYear { get => ResourceManager.GetString("Spreadsheet_LastYear", resourceCulture);}
        internal static string Spreadsheet_LCM { get => ResourceManager.GetString("Spreadsheet_LCM", resourceCulture);}
        /// <summary>
        /// LEFT/LEFTB and LEN/LENB pair a key with a one-letter longer key. As with FIND and FINDB,
        /// the pairs stay separate because each getter passes the full literal.
        /// </summary>
        internal static string Spreadsheet_LEFT { get => ResourceManager.GetString("Spreadsheet_LEFT", resourceCulture);}
        internal static string Spreadsheet_LEFTB { get => ResourceManager.GetString("Spreadsheet_LEFTB", resourceCulture);}
        internal static string Spreadsheet_LEN { get => ResourceManager.GetString("Spreadsheet_LEN", resourceCulture);}
        internal static string Spreadsheet_LENB { get => ResourceManager.GetString("Spreadsheet_LENB", resourceCulture);}
        /// <summary>
        /// LessThan and LessThanOrEqual, like the GreaterThan pair, are fetched independently;
        /// neither text is derived from the other.
        /// </summary>
        internal static string Spreadsheet_LessThan { get => ResourceManager.GetString("Spreadsheet_LessThan", resourceCulture);}
        internal static string Spreadsheet_LessThanOrEqual { get => ResourceManager.GetString("Spreadsheet_LessThanOrEqual", resourceCulture);}
        internal static string Spreadsheet_LET { get => ResourceManager.GetString("Spreadsheet_LET", resourceCulture);}
        internal static string Spreadsheet_Link { get => ResourceManager.GetString("Spreadsheet_Link", resourceCulture);}
        /// <summary>
        /// LinkOpenFailed and LinkReferenceMissing are looked up like every other key here; these
        /// getters do no formatting or argument substitution on the returned text.
        /// </summary>
        internal static string Spreadsheet_LinkOpenFailed { get => ResourceManager.GetString("Spreadsheet_LinkOpenFailed", resourceCulture);}
        internal static string Spreadsheet_LinkReferenceMissing { get => ResourceManager.GetString("Spreadsheet_LinkReferenceMissing", resourceCulture);}
        internal static string Spreadsheet_LN { get => ResourceManager.GetString("Spreadsheet_LN", resourceCulture);}
        internal static string Spreadsheet_LOG { get => ResourceManager.GetString("Spreadsheet_LOG", resourceCulture);}
        internal static string Spreadsheet_LOG10 { get => ResourceManager.GetString("Spreadsheet_LOG10", resourceCulture);}
        internal static string Spreadsheet_LOGEST { get => ResourceManager.GetString("Spreadsheet_LOGEST", resourceCulture);}
        internal static string Spreadsheet_LOGINV { get => ResourceManager.GetString("Spreadsheet_LOGINV", resourceCulture);}
        internal static string Spreadsheet_LOGNORMDIST { get => ResourceManager.GetString("Spreadsheet_LOGNORMDIST", resourceCulture);}
        internal static string Spreadsheet_LOOKUP { get => ResourceManager.GetString("Spreadsheet_LOOKUP", resourceCulture);}
        internal static string Spreadsheet_LOWER { get => ResourceManager.GetString("Spreadsheet_LOWER", resourceCulture);}
        /// <summary>
        /// ManageNames and ManageProtection sort before Manual because "mana" comes before "manu".
        /// </summary>
        internal static string Spreadsheet_ManageNames { get => ResourceManager.GetString("Spreadsheet_ManageNames", resourceCulture);}
        internal static string Spreadsheet_ManageProtection { get => ResourceManager.GetString("Spreadsheet_ManageProtection", resourceCulture);}
        internal static string Spreadsheet_Manual { get => ResourceManager.GetString("Spreadsheet_Manual", resourceCulture);}
        internal static string Spreadsheet_MATCH { get => ResourceManager.GetString("Spreadsheet_MATCH", resourceCulture);}
        internal static string Spreadsheet_MatchCase { get => ResourceManager.GetString("Spreadsheet_MatchCase", resourceCulture);}
        internal static string Spreadsheet_MAX { get => ResourceManager.GetString("Spreadsheet_MAX", resourceCulture);}
        internal static string Spreadsheet_MAXA { get => ResourceManager.GetString("Spreadsheet_MAXA", resourceCulture);}
        internal static string Spreadsheet_MAXIFS { get => ResourceManager.GetString("Spreadsheet_MAXIFS", resourceCulture);}
        internal static string Spreadsheet_MDETERM { get => ResourceManager.GetString("Spreadsheet_MDETERM", resourceCulture);}
        internal static string Spreadsheet_MEDIAN { get => ResourceManager.GetString("Spreadsheet_MEDIAN", resourceCulture);}
        /// <summary>
        /// The digits in Spreadsheet_MicrosoftExcel972003 are part of the key literal and must
        /// match the entry name exactly.
        /// </summary>
        internal static string Spreadsheet_MicrosoftExcel { get => ResourceManager.GetString("Spreadsheet_MicrosoftExcel", resourceCulture);}
        internal static string Spreadsheet_MicrosoftExcel972003 { get => ResourceManager.GetString("Spreadsheet_MicrosoftExcel972003", resourceCulture);}
        /// <summary>
        /// Spreadsheet_MID follows the two MicrosoftExcel keys because "mic" sorts before "mid".
        /// </summary>
        internal static string Spreadsheet_MID { get => ResourceManager.GetString("Spreadsheet_MID", resourceCulture);}
        internal static string Spreadsheet_MIDB { get => ResourceManager.GetString("Spreadsheet_MIDB", resourceCulture);}
        internal static string Spreadsheet_MIN { get => ResourceManager.GetString("Spreadsheet_MIN", resourceCulture);}
        internal static string Spreadsheet_MINA { get => ResourceManager.GetString("Spreadsheet_MINA", resourceCulture);}
        internal static string Spreadsheet_MINIFS { get => ResourceManager.GetString("Spreadsheet_MINIFS", resourceCulture);}
        internal static string Spreadsheet_MINUTE { get => ResourceManager.GetString("Spreadsheet_MINUTE", resourceCulture);}
        internal static string Spreadsheet_MINVERSE { get => ResourceManager.GetString("Spreadsheet_MINVERSE", resourceCulture);}
        internal static string Spreadsheet_MIRR { get => ResourceManager.GetString("Spreadsheet_MIRR", resourceCulture);}
        internal static string Spreadsheet_MMULT { get => ResourceManager.GetString("Spreadsheet_MMULT", resourceCulture);}
        internal static string Spreadsheet_MOD { get => ResourceManager.GetString("Spreadsheet_MOD", resourceCulture);}
        internal static string Spreadsheet_MODE { get => ResourceManager.GetString("Spreadsheet_MODE", resourceCulture);}
        internal static string Spreadsheet_MONTH { get => ResourceManager.GetString("Spreadsheet_MONTH", resourceCulture);}
        /// <summary>
        /// MoveLeft and MoveRight come after MONTH because "mon" sorts before "mov".
        /// </summary>
        internal static string Spreadsheet_MoveLeft { get => ResourceManager.GetString("Spreadsheet_MoveLeft", resourceCulture);}
        internal static string Spreadsheet_MoveRight { get => ResourceManager.GetString("Spreadsheet_MoveRight", resourceCulture);}
        internal static string Spreadsheet_MROUND { get => ResourceManager.GetString("Spreadsheet_MROUND", resourceCulture);}
        internal static string Spreadsheet_MULTINOMIAL { get => ResourceManager.GetString("Spreadsheet_MULTINOMIAL", resourceCulture);}
        /// <summary>
        /// Spreadsheet_MultiRange follows MULTINOMIAL because "multin" sorts before "multir" when
        /// case is ignored.
        /// </summary>
        internal static string Spreadsheet_MultiRange { get => ResourceManager.GetString("Spreadsheet_MultiRange", resourceCulture);}
        internal static string Spreadsheet_N { get => ResourceManager.GetString("Spreadsheet_N", resourceCulture);}
        internal static string Spreadsheet_NA { get => ResourceManager.GetString("Spreadsheet_NA", resourceCulture);}
        internal static string Spreadsheet_NameBox { get => ResourceManager.GetString("Spreadsheet_NameBox", resourceCulture);}
        /// <summary>
        /// NameExists, NameManager and NameRequired share the NameBox stem only in spelling; each
        /// passes its own full key.
        /// </summary>
        internal static string Spreadsheet_NameExists { get => ResourceManager.GetString("Spreadsheet_NameExists", resourceCulture);}
        internal static string Spreadsheet_NameManager { get => ResourceManager.GetString("Spreadsheet_NameManager", resourceCulture);}
        internal static string Spreadsheet_NameRequired { get => ResourceManager.GetString("Spreadsheet_NameRequired", resourceCulture);}
        internal static string Spreadsheet_NEGBINOMDIST { get => ResourceManager.GetString("Spreadsheet_NEGBINOMDIST", resourceCulture);}
        internal static string Spreadsheet_NETWORKDAYS { get => ResourceManager.GetString("Spreadsheet_NETWORKDAYS", resourceCulture);}
        internal static string Spreadsheet_New { get => ResourceManager.GetString("Spreadsheet_New", resourceCulture);}
        /// <summary>
        /// NextMonth, NextQuater, NextWeek and NextYear mirror the Last-prefixed keys above. The
        /// two groups are not linked in code, so each entry stands alone.
        /// </summary>
        internal static string Spreadsheet_NextMonth { get => ResourceManager.GetString("Spreadsheet_NextMonth", resourceCulture);}
        internal static string Spreadsheet_NextQuater { get => ResourceManager.GetString("Spreadsheet_NextQuater", resourceCulture);}
        internal static string Spreadsheet_NextWeek { get => ResourceManager.GetString("Spreadsheet_NextWeek", resourceCulture);}
        internal static string Spreadsheet_NextYear { get => ResourceManager.GetString("Spreadsheet_NextYear", resourceCulture);}
        /// <summary>
        /// NoDataInRange, NoRecords and NoResult are three keys in prefix-free alphabetical order:
        /// "nod" before "nor", then "norec" before "nores".
        /// </summary>
        internal static string Spreadsheet_NoDataInRange { get => ResourceManager.GetString("Spreadsheet_NoDataInRange", resourceCulture);}
        internal static string Spreadsheet_NoRecords { get => ResourceManager.GetString("Spreadsheet_NoRecords", resourceCulture);}
        internal static string Spreadsheet_NoResult { get => ResourceManager.GetString("Spreadsheet_NoResult", resourceCulture);}
        /// <summary>
        /// NORMDIST, NORMINV, NORMSDIST and NORMSINV sort with "normd" before "normi" before
        /// "norms". Within the NORMS pair, "normsd" comes before "normsi".
        /// </summary>
        internal static string Spreadsheet_NORMDIST { get => ResourceManager.GetString("Spreadsheet_NORMDIST", resourceCulture);}
        internal static string Spreadsheet_NORMINV { get => ResourceManager.GetString("Spreadsheet_NORMINV", resourceCulture);}
        internal static string Spreadsheet_NORMSDIST { get => ResourceManager.GetString("Spreadsheet_NORMSDIST", resourceCulture);}
        internal static string Spreadsheet_NORMSINV { get => ResourceManager.GetString("Spreadsheet_NORMSINV", resourceCulture);}
        internal static string Spreadsheet_NOT { get => ResourceManager.GetString("Spreadsheet_NOT", resourceCulture);}
        internal static string Spreadsheet_NotEqual { get => ResourceManager.GetString("Spreadsheet_NotEqual", resourceCulture);}
        internal static string Spreadsheet_NOW { get => ResourceManager.GetString("Spreadsheet_NOW", resourceCulture);}
        internal static string Spreadsheet_NPER { get => ResourceManager.GetString("Spreadsheet_NPER", resourceCulture);}
        internal static string Spreadsheet_NPV { get => ResourceManager.GetString("Spreadsheet_NPV", resourceCulture);}
        /// <summary>
        /// Spreadsheet_NumberFilter comes after NPER and NPV because "np" sorts before "nu".
        /// </summary>
        internal static string Spreadsheet_NumberFilter { get => ResourceManager.GetString("Spreadsheet_NumberFilter", resourceCulture);}
        internal static string Spreadsheet_OCT2BIN { get => ResourceManager.GetString("Spreadsheet_OCT2BIN", resourceCulture);}
        internal static string Spreadsheet_OCT2DEC { get => ResourceManager.GetString("Spreadsheet_OCT2DEC", resourceCulture);}
        internal static string Spreadsheet_OCT2HEX { get => ResourceManager.GetString("Spreadsheet_OCT2HEX", resourceCulture);}
        internal static string Spreadsheet_ODD { get => ResourceManager.GetString("Spreadsheet_ODD", resourceCulture);}
        internal static string Spreadsheet_OFFSET { get => ResourceManager.GetString("Spreadsheet_OFFSET", resourceCulture);}
        /// <summary>
        /// Open, OpenHyperlink and operation sort as "open", then "openh", then "oper". A key that
        /// is a prefix of another comes first, and "n" comes before "r".
        /// </summary>
        internal static string Spreadsheet_Open { get => ResourceManager.GetString("Spreadsheet_Open", resourceCulture);}
        internal static string Spreadsheet_OpenHyperlink { get => ResourceManager.GetString("Spreadsheet_OpenHyperlink", resourceCulture);}
        internal static string Spreadsheet_operation { get => ResourceManager.GetString("Spreadsheet_operation", resourceCulture);}
        /// <summary>
        /// OR and ORFormula are distinct keys even though one is a prefix of the other. Reading
        /// Spreadsheet_OR never returns the ORFormula entry.
        /// </summary>
        internal static string Spreadsheet_OR { get => ResourceManager.GetString("Spreadsheet_OR", resourceCulture);}
        internal static string Spreadsheet_ORFormula { get => ResourceManager.GetString("Spreadsheet_ORFormula", resourceCulture);}
        /// <summary>
        /// Password, PasswordMatch and PasswordOptional each fetch their own entry, and all three
        /// use the same resourceCulture value as every other getter.
        /// </summary>
        internal static string Spreadsheet_Password { get => ResourceManager.GetString("Spreadsheet_Password", resourceCulture);}
        internal static string Spreadsheet_PasswordMatch { get => ResourceManager.GetString("Spreadsheet_PasswordMatch", resourceCulture);}
        internal static string Spreadsheet_PasswordOptional { get => ResourceManager.GetString("Spreadsheet_PasswordOptional", resourceCulture);}
        internal static string Spreadsheet_Paste { get => ResourceManager.GetString("Spreadsheet_Paste", resourceCulture);}
        /// <summary>
        /// PEARSON, PERCENTILE, PERCENTRANK and PERMUT sort as "pea", then "perc", then "perm".
        /// PERCENTILE comes before PERCENTRANK because "i" sorts before "r".
        /// </summary>
        internal static string Spreadsheet_PEARSON { get => ResourceManager.GetString("Spreadsheet_PEARSON", resourceCulture);}
        internal static string Spreadsheet_PERCENTILE { get => ResourceManager.GetString("Spreadsheet_PERCENTILE", resourceCulture);}
        internal static string Spreadsheet_PERCENTRANK { get => ResourceManager.GetString("Spreadsheet_PERCENTRANK", resourceCulture);}
        internal static string Spreadsheet_PERMUT { get => ResourceManager.GetString("Spreadsheet_PERMUT", resourceCulture);}
        internal static string Spreadsheet_PI { get => ResourceManager.GetString("Spreadsheet_PI", resourceCulture);}
        /// <summary>
        /// Spreadsheet_PickCategory is the last key in this block and follows PI because "pi" is a
        /// prefix of "pick". Its getter follows the same pattern as every property above.
        /// </summary>
        internal static string Spreadsheet_PickCategory { get => ResourceManager.GetString("Spreadsheet_PickCategory", resourceCulture);}
    }
}
