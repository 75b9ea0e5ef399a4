/*
 * Exposes a native PDF library, iSEDQuickPDF.dll, to .NET through one class, QuickPDF. The class
 * pairs private static extern P/Invoke declarations with public instance methods that carry the
 * same names without the iSED prefix. Each public method passes its arguments to its extern
 * unchanged and in the same order, and returns the native result untouched, so nothing here
 * validates input, translates errors or throws. The class has no fields. The active document,
 * selected page, font, image and other working state all live inside the native library, so the
 * caller must make calls in an order that sets up that state first. Methods are grouped into
 * regions by topic, from annotations and document assembly through graphics, text, forms, pages
 * and printing to file utilities.
 */
using System;
using System.Linq;
using System.Text;
using System.Runtime.InteropServices;

namespace SoldaNia.iSED
{
    /// <summary>
    /// Holds no fields and needs no setup, so `new QuickPDF()` is only a way to reach the static
    /// externs. Any number of instances therefore share one native library state. Each import is
    /// resolved by DLL name the first time that extern is called. A missing DLL or entry point
    /// shows up then, as DllNotFoundException or EntryPointNotFoundException, and never at
    /// construction.
    /// </summary>
    public class QuickPDF
    {

        #region Annotations
        /// <summary>
        /// None of the imports in this class sets CharSet, CallingConvention or SetLastError, so
        /// each uses the DllImport defaults. Strings are marshaled as null-terminated text, a null
        /// .NET string arrives as a null pointer, and Marshal.GetLastWin32Error carries nothing
        /// useful after these calls.
        /// </summary>
        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDAddLinkToFile(double dLeft, double dTop, double dWidth, double dHeight,
            string sFileName, int iPage, double dPosition, int iNewWindow, int iOptions);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDAddLinkToJavaScript(double dLeft, double dTop, double dWidth, double dHeight,
            string sJavaScript, int iOptions);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDAddLinkToPage(double dLeft, double dTop, double dWidth, double dHeight,
            int iPage, double dPosition, int iOptions);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDAddLinkToWeb(double dLeft, double dTop, double dWidth, double dHeight, 
            string sLink, int iOptions);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDAddNoteAnnotation(double dLeft, double dTop, int iAnnotType, double dPopupLeft,
            double dPopupTop, double dPopupWidth, double dPopupHeight, string sTitle, string sContents, double dRed,
            double dGreen, double dBlue, int iOpen);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDAddSVGAnnotationFromFile(double dLeft, double dTop, double dWidth, double dHeight, 
            string sFileName, int iOptions);

        /// <summary>
        /// Both count and check imports take no parameters, so the page they act on is chosen by
        /// native state, not by anything passed in.
        /// </summary>
        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDAnnotationCount();

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDCheckPageAnnots();

        /// <summary>
        /// The three typed getters share one Index and Tag shape, and the caller picks the one
        /// whose return type fits the property that Tag selects.
        /// </summary>
        [DllImport("iSEDQuickPDF.dll")]
        private static extern double iSEDGetAnnotDblProperty(int iIndex, int iTag);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDGetAnnotIntProperty(int iIndex, int iTag);

        /// <summary>
        /// A string return makes the interop marshaler build a new managed string from the native
        /// text on every call, so each result is a separate copy.
        /// </summary>
        [DllImport("iSEDQuickPDF.dll")]
        private static extern string iSEDGetAnnotStrProperty(int iIndex, int iTag);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDSetAnnotContents(int iIndex, string sNewContents);

        /// <summary>
        /// The three Dest imports are keyed on the same int destination ID, so one ID can be read
        /// field by field across them.
        /// </summary>
        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDGetDestPage(int iDestID);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDGetDestType(int iDestID);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern double iSEDGetDestValue(int iDestID, int iValueKey);

        /// <summary>
        /// Places a link annotation on the current page, which loads a designated PDF,
        /// XFDF, or FDF file when traversed.
        /// </summary>
        /// <param name="Left">Specifies the distance between the left edge of the annotation rectangle and the left-hand edge of the page.</param>
        /// <param name="Top">Specifies the distance between the top edge of the annotation rectangle and the top of the page.</param>
        /// <param name="Width">Specifies the width of the annotation rectangle.</param>
        /// <param name="Height">Specifies the height of the annotation rectangle.</param>
        /// <param name="FileName">Specifies the name of the file to be loaded.</param>
        /// <param name="Page">Specifies the page number of the target PDF document to be set to Top of Window. </param>
        /// <param name="Position">Specifies the distance between the top edge of the target page and the top edge of the window.</param>
        /// <param name="NewWindow">When non-zero, will open a new viewer window every time the user activates the link.</param>
        /// <param name="Options">Options</param>
        /// <returns>An integer array containing the non-negative ID of the new annotation, or a negative error code; otherwise, it results in an error and returns the value E_NOPAGE.</returns>
        public int AddLinkToFile(double Left, double Top, double Width, double Height, string FileName, int Page,
            double Position, int NewWindow, int Options)
        {
            // The int result comes back without inspection, so a caller that ignores it will not
            // notice that the link was never created.
            return iSEDAddLinkToFile(Left, Top, Width, Height, FileName, Page, Position, NewWindow, Options);
        }

        /// <summary>
        /// Places a link annotation on the current page, that executes designated JavaScript when traversed.
        /// </summary>
        /// <param name="Left">Specifies the distance between the left edge of the annotation rectangle and the left-hand edge of the page.</param>
        /// <param name="Top">Specifies the distance between the top edge of the annotation rectangle and the top of the page.</param>
        /// <param name="Width">Specifies the width of the annotation rectangle.</param>
        /// <param name="Height">Specifies the height of the annotation rectangle.</param>
        /// <param name="JavaScript">Specifies the JavaScript to execute.</param>
        /// <param name="Options">Options</param>
        /// <returns></returns>
        public int AddLinkToJavaScript(double Left, double Top, double Width, double Height, string JavaScript, int Options)
        {
            // Unlike the file, page and web variants, this carries no target page or position; the
            // script text crosses as a marshaled string.
            return iSEDAddLinkToJavaScript(Left, Top, Width, Height, JavaScript, Options);
        }

        /// <summary>
        /// Place a link annotation on the current page,  which refers to a new viewpoint on the same or another page.
        /// </summary>
        /// <param name="Left">Specifies the distance between the left edge of the annotation rectangle and the left-hand edge of the page.</param>
        /// <param name="Top">Specifies the distance between the top edge of the annotation rectangle and the top of the page.</param>
        /// <param name="Width">Specifies the width of the annotation rectangle.</param>
        /// <param name="Height">Specifies the height of the annotation rectangle.</param>
        /// <param name="Page">Specifies the page number of the target PDF document to be set to Top of Window. </param>
        /// <param name="Position">Specifies the distance between the top edge of the target page and the top edge of the window.</param>
        /// <param name="Options">Options</param>
        /// <returns>An integer array containing the non-negative ID of the new annotation, or a negative error code; 
        /// otherwise, it results in an error and returns the value E_NOPAGE.</returns>
        public int AddLinkToPage(double Left, double Top, double Width, double Height, int Page, double Position, int Options)
        {
            // Shares the rectangle and Page/Position pair with AddLinkToFile but passes no file
            // name, so the Page and Position pair is the whole target.
            return iSEDAddLinkToPage(Left, Top, Width, Height, Page, Position, Options);
        }

        /// <summary>
        /// Place a link annotation on the current page, which launches a browser when traversed.
        /// </summary>
        /// <param name="Left">Specifies the distance between the left edge of the annotation rectangle and the left-hand edge of the page.</param>
        /// <param name="Top">Specifies the distance between the top edge of the annotation rectangle and the top of the page.</param>
        /// <param name="Width">Specifies the width of the annotation rectangle.</param>
        /// <param name="Height">Specifies the height of the annotation rectangle.</param>
        /// <param name="Link">Specifies the web URL to activate.</param>
        /// <param name="Options">Options</param>
        /// <returns>An integer array containing the non-negative ID of the new annotation, or a negative error code; otherwise, it results in an error and returns the value E_NOURL.</returns>
        public int AddLinkToWeb(double Left, double Top, double Width, double Height, string Link, int Options)
        {
            // Only the rectangle, one Link string and Options reach the native call, and the int
            // result is passed back as is.
            return iSEDAddLinkToWeb(Left, Top, Width, Height, Link, Options);
        }

        /// <summary>
        /// Places a note annotation on the current page of the active document.
        /// </summary>
        /// <param name="Left">Specifies the distance between the left edge of the annotation rectangle and the left-hand edge of the page.</param>
        /// <param name="Top">Specifies the distance between the top edge of the annotation rectangle and the top of the page.</param>
        /// <param name="AnnotType">Specifies the annotation's icon.</param>
        /// <param name="PopupLeft">Specifies the distance between the left edge of the pop-up rectangle and the left-hand edge of the page.</param>
        /// <param name="PopupTop">Specifies the distance between the top edge of the pop-up rectangle and the top of the page.</param>
        /// <param name="PopupWidth">Specifies the width of the pop-up rectangle.</param>
        /// <param name="PopupHeight">Specifies the height of the pop-up rectangle.</param>
        /// <param name="Title">Specifies the title of the annotation.</param>
        /// <param name="Contents">Specifies the text contained in the annotation.</param>
        /// <param name="Red">The red component of the annotation's colour</param>
        /// <param name="Green">The green component of the annotation's colour</param>
        /// <param name="Blue">The blue component of the annotation's colour</param>
        /// <param name="Open"> When non-zero indicates the note is initially displayed open.</param>
        /// <returns>Returns an integer ID that uniquely identifies the created annotation in 
        /// the active document. Returns a negative error code otherwise.</returns>
        public int AddNoteAnnotation(double Left, double Top, int AnnotType, double PopupLeft, double PopupTop, double PopupWidth,
            double PopupHeight, string Title, string Contents, double Red, double Green, double Blue , int Open)
        {
            // All thirteen arguments are forwarded by position, so this call must keep the
            // extern's order exactly: note position, icon type, popup rectangle, title, contents,
            // three colour components, open flag. Swapping two doubles would still compile and
            // would quietly move or recolour the note.
            return iSEDAddNoteAnnotation( Left,  Top,  AnnotType,  PopupLeft,
            PopupTop,  PopupWidth,  PopupHeight,  Title,  Contents,  Red,
            Green,  Blue , Open); 
        }

        /// <summary>
        /// Adds an SVG annotation to the current page in the PDF document. The annotation will be rendered from the specified SVG file.
        /// </summary>
        /// <param name="Left">The distance between the left edge of the page and the left edge of the annotation rectangle.</param>
        /// <param name="Top">The distance between the top edge of the page and the top edge of the annotation rectangle.</param>
        /// <param name="Width">The width of the annotation rectangle.</param>
        /// <param name="Height">The height of the annotation rectangle.</param>
        /// <param name="FileName">The name of the file containing the SVG data.</param>
        /// <param name="Options">For future use.</param>
        /// <returns>Returns an integer ID that uniquely identifies the created annotation in the active document. Returns a negative error code otherwise.</returns>
        public int AddSVGAnnotationFromFile(double Left, double Top, double Width, double Height,
            string FileName, int Options)
        {
            // The SVG is named by path and handed over as a string; this class never opens or
            // reads the file itself.
            return iSEDAddSVGAnnotationFromFile( Left,  Top,  Width,  Height,
             FileName,  Options);
        }

        /// <summary>
        /// Returns the number of annotations on the current page.
        /// </summary>
        /// <returns>An integer value.</returns>
        public int AnnotationCount()
        {
            // Takes no page argument, so the count describes whichever page the native side has
            // current; it is the natural bound for the Index given to the annotation property
            // getters.
            return iSEDAnnotationCount(); 
        }

        /// <summary>
        /// Performs a maintenance check over all annotations on the current page, 
        /// ensuring that any embedded popup annotations reference parent annotations 
        /// correctly and clips annotations over the edge of the page.
        /// </summary>
        /// <returns>Returns the new annotation count, or on error, returns a negative error code.</returns>
        public int CheckPageAnnots()
        {
            // Its result can differ from an earlier AnnotationCount, so any loop over annotation
            // indexes begun before this call should re-read the count afterwards.
            return iSEDCheckPageAnnots(); 
        }

        /// <summary>
        /// Returns the value of a numerical annotation propetty from the current page.
        /// </summary>
        /// <param name="Index">Specifies a zero-based annotation index (if there is more than one annotation on the page).</param>
        /// <param name="Tag">Specifies the annotation property to retrieve.</param>
        /// <returns>Returns a floating point result.</returns>
        public double GetAnnotDblProperty(int Index, int Tag)
        {
            // Index and Tag go through as two plain ints; which property a Tag names is decided
            // wholly by the native side, and the double comes back unconverted.
            return iSEDGetAnnotDblProperty( Index,  Tag);            
        }

        /// <summary>
        /// Returns the value of a numerical annotation propetty from the current page.
        /// </summary>
        /// <param name="Index">Specifies a zero-based annotation index (if there is more than one annotation on the page).</param>
        /// <param name="Tag">Specifies the annotation property to retrieve.</param>
        /// <returns>Returns a numerical result.</returns>
        public int GetAnnotIntProperty(int Index, int Tag)
        {
            // Same Index and Tag pair as GetAnnotDblProperty but read as an int, for properties
            // whose values are whole numbers or codes.
            return iSEDGetAnnotIntProperty( Index,  Tag);            
        }

        /// <summary>
        /// Returns the value of a string annotation propetty from the current page.
        /// </summary>
        /// <param name="Index">Specifies a zero-based annotation index (if there is more than one annotation on the page).</param>
        /// <param name="Tag">Specifies the annotation property to retrieve.</param>
        /// <returns>Returns a string result.</returns>
        public string GetAnnotStrProperty(int Index, int Tag)
        {
            // String-typed counterpart of the two getters above; the native text is copied into a
            // managed string before it is returned.
            return iSEDGetAnnotStrProperty(Index, Tag);
        }

        /// <summary>
        /// Allows changing the contents of a note annotation on the current page.
        /// </summary>
        /// <param name="Index">Specifies a zero-based annotation index (if there is more than one annotation on the page).</param>
        /// <param name="NewContents">Specifies the new annotation body.</param>
        /// <returns>Returns an integer value of TRUE (1) if successful, or a negative error code otherwise.</returns>
        public int SetAnnotContents(int Index, string NewContents)
        {
            // Index addresses the same annotation positions the getters read, so a
            // read-modify-write on a note uses one Index for both calls.
            return iSEDSetAnnotContents( Index,  NewContents);            
        }

        /// <summary>
        /// Returns the destination page number of the current document. 
        /// </summary>
        /// <param name="DestID">Specifies the destination ID.</param>
        /// <returns>Returns a positive page number, or a negative error code.</returns>
        public int GetDestPage(int DestID)
        {
            // DestID is an opaque int such as GetOutlineDest returns; the same ID can go to
            // GetDestType and GetDestValue to read the rest of that destination.
            return iSEDGetDestPage(DestID);
        }

        /// <summary>
        /// Returns the type of the destination of the current document. 
        /// </summary>
        /// <param name="DestID">Specifies the destination ID.</param>
        /// <returns>Returns a destination type.</returns>
        public int GetDestType(int DestID)
        {
            // Returns the destination's type code untouched; callers use it to decide which
            // ValueKey values are meaningful in GetDestValue.
            return iSEDGetDestType(DestID);
        }

        /// <summary>
        /// Returns data on the destination of the current document. 
        /// </summary>
        /// <param name="DestID">Specifies the destination ID.</param>
        /// <param name="ValueKey">Specifies the value to return.</param>
        /// <returns>Returns destination's value.</returns>
        public double GetDestValue(int DestID, int ValueKey)
        {
            // Reads one numeric field of a destination per call, chosen by ValueKey, so rebuilding
            // a whole view takes several calls with different keys.
            return iSEDGetDestValue(DestID, ValueKey);
        }
        #endregion


        #region Document Assembler
        /// <summary>
        /// Every DA import takes an int file handle first, except DAOpenFile, which takes a path
        /// and password and returns an int. These calls address their file by that handle rather
        /// than through hidden selection state. The non-DA imports later in this region act on
        /// documents the native library holds without a handle.
        /// </summary>
        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDDAAppendFile(int iFileHandle);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDDACapturePage(int iFileHandle, int iPageRef);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDDACapturePageEx(int iFileHandle, int iPageRef, int iOptions);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDDACloseFile(int iFileHandle);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDDADrawCapturedPage(int iFileHandle, int iDACaptureID, int iDestPageRef,
            double dPntLeft, double dPntBottom, double dPntWidth, double dPntHeight);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern string iSEDDAExtractPageText(int iFileHandle, int iPageRef, int iOptions);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDDAFindPage(int iFileHandle, int iPage);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern string iSEDDAGetImageDataAsString(int iFileHandle, int iImageListID, int iImageIndex);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern double iSEDDAGetImageDblProperty(int iFileHandle,
            int iImageListID, int iImageIndex, int iPropertyID);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDDAGetImageIntProperty(int iFileHandle,
            int iImageListID, int iImageIndex, int iPropertyID);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDDAGetImageListCount(int iFileHandle, int iImageListID);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern string iSEDDAGetInformation(int iFileHandle, string sKey);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern string iSEDDAGetPageContent(int iFileHandle, int iPageRef);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDDAGetPageCount(int iFileHandle);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern double iSEDDAGetPageHeight(int iFileHandle, int iPageRef);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDDAGetPageImageList(int iFileHandle, int iPageRef);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern double iSEDDAGetPageWidth(int iFileHandle, int iPageRef);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDDAHidePage(int iFileHandle, int iPageRef);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDDAMovePage(int iFileHandle, int iPageRef, int iTargetPageRef, int iOptions);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDDANewPage(int iFileHandle);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDDANewPages(int iFileHandle, int iPageCount);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDDAOpenFile(string sInputFileName, string sPassword);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDDAPageRotation(int iFileHandle, int iPageRef);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern string iSEDDARenderPageToString(int iFileHandle, int iPageRef, int iOptions, int iDPI);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDDARotatePage(int iFileHandle, int iPageRef, int iAngle, int iOptions);

        /// <summary>
        /// Rotates a page of a file opened with DAOpenFile by the specified angle.
        /// </summary>
        /// <param name="FileHandle">The File Handle allocated by DAOpenFile.</param>
        /// <param name="PageRef">Specifies a value within the range 1..? that identifies the page to be rotated (? = the number of pages in the input file).</param>   
        /// <param name="Angle">Specifies the angle to rotate.</param>
        /// <param name="Options">Reserved for future use (currently always zero).</param>
        /// <returns>Returns 0 (zero) if successful, or on error, returns a negative error code.</returns>
        public int DARotatePage(int FileHandle, int PageRef, int Angle, int Options)
        {
            // Handle, page reference, angle and options pass through unchanged; DAPageRotation
            // reads the rotation back for the same handle and page.
            return iSEDDARotatePage(FileHandle, PageRef, Angle, Options);
        }

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDDASaveAsFile(int iFileHandle, string sOutputFileName);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDDASaveImageDataToFile(int iFileHandle,
            int iImageListID, int iImageIndex, string sImageFileName);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDDASetInformation(int iFileHandle, string sKey, string sNewValue);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDDASetPageSize(int iFileHandle, int iPageRef, double dPntWidth, double dPntHeight);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDCheckObjects();

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDCompressContent();

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDCompressPage();

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDDocumentCount();

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDDocumentID(int iIndex);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDLinearized();

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDLoadFromFile(string sFileName);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDLoadFromString(string sSource, int iLength);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDMergeDocument(int iDocumentID);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDNewDocument();

        /// <summary>
        /// Performs a complete PDF document assembly operation including push, pull, 
        /// split, duplicate, and re-order commands.
        /// </summary>
        /// <param name="DocumentID">Specifies the ID of the document to merge, which must have been created in the scope of the current library instance.</param>
        /// <returns></returns>
        public int MergeDocument(int DocumentID)
        {
            // Only the incoming document's ID is passed, so the document that receives the merge
            // comes from native selection state. IDs of this kind are what DocumentID and
            // SelectedDocument return.
            return iSEDMergeDocument( DocumentID);
        }

        /// <summary>
        /// Creates and opens a new PDF document, which then becomes the 'active document' for output.
        /// </summary>
        /// <returns>Returns int.</returns>
        public int NewDocument()
        {
            // Takes no arguments and returns the native int unchanged for the caller to keep; the
            // new document's place in native state is managed entirely by the DLL.
            return iSEDNewDocument();
        }

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDRemoveDocument(int iDocumentID);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDSaveToFile(string sFileName);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern string iSEDSaveToString();

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDSelectDocument(int iDocumentID);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDSelectedDocument();

        /// <summary>
        /// Unlike DASaveAsFile it names no output file; the handle alone tells the native side
        /// which opened file the call concerns.
        /// </summary>
        public int DAAppendFile(int FileHandle)
        {
            return iSEDDAAppendFile(FileHandle);
        }

        /// <summary>
        /// Returns an int that DADrawCapturedPage takes as DACaptureID, together with the same
        /// FileHandle.
        /// </summary>
        public int DACapturePage(int FileHandle, int PageRef)
        {
            return iSEDDACapturePage(FileHandle, PageRef);
        }

        /// <summary>
        /// Differs from DACapturePage here only in forwarding an extra Options int; the wrapper
        /// supplies no default for it.
        /// </summary>
        public int DACapturePageEx(int FileHandle, int PageRef, int Options)
        {
            return iSEDDACapturePageEx(FileHandle, PageRef, Options);
        }

        /// <summary>
        /// Ends the use of a handle from DAOpenFile. The wrapper keeps no record of open or closed
        /// handles, so nothing stops a closed handle being passed again.
        /// </summary>
        public int DACloseFile(int FileHandle)
        {
            return iSEDDACloseFile(FileHandle);
        }

        /// <summary>
        /// Placement is given by left and bottom edges, whereas DrawCapturedPage in the Pages
        /// region takes Left and Top. Mixing the two conventions places the page at the wrong
        /// height.
        /// </summary>
        public int DADrawCapturedPage(int FileHandle, int DACaptureID, int DestPageRef, double PntLeft, double PntBottom,
            double PntWidth, double PntHeight)
        {
            return iSEDDADrawCapturedPage(FileHandle, DACaptureID, DestPageRef, PntLeft, PntBottom, PntWidth, PntHeight);
        }

        /// <summary>
        /// Reads page text through the handle, not the active document, and returns it as a managed
        /// string copy; Options is forwarded untouched.
        /// </summary>
        public string DAExtractPageText(int FileHandle, int PageRef, int Options)
        {
            return iSEDDAExtractPageText(FileHandle, PageRef, Options);
        }

        /// <summary>
        /// Takes a plain Page number while the other DA methods take PageRef, so this call is where
        /// those two numberings meet; its int result is returned unchanged.
        /// </summary>
        public int DAFindPage(int FileHandle, int Page)
        {
            return iSEDDAFindPage(FileHandle, Page);
        }

        /// <summary>
        /// ImageListID comes from DAGetPageImageList and ImageIndex counts within that list up to
        /// DAGetImageListCount; the image data is returned in a managed string.
        /// </summary>
        public string DAGetImageDataAsString(int FileHandle, int ImageListID, int ImageIndex)
        {
            return iSEDDAGetImageDataAsString(FileHandle, ImageListID, ImageIndex);
        }

        /// <summary>
        /// Reads one numeric property, chosen by PropertyID, of one image in a page's image list;
        /// every argument goes through untouched.
        /// </summary>
        public double DAGetImageDblProperty(int FileHandle, int ImageListID, int ImageIndex, int PropertyID)
        {
            return iSEDDAGetImageDblProperty(FileHandle, ImageListID, ImageIndex, PropertyID);
        }

        /// <summary>
        /// Integer counterpart of DAGetImageDblProperty with the same four arguments in the same
        /// order.
        /// </summary>
        public int DAGetImageIntProperty(int FileHandle, int ImageListID, int ImageIndex, int PropertyID)
        {
            return iSEDDAGetImageIntProperty(FileHandle, ImageListID, ImageIndex, PropertyID);
        }

        /// <summary>
        /// Gives the number of entries in an image list, the bound for ImageIndex in the image
        /// getters and DASaveImageDataToFile.
        /// </summary>
        public int DAGetImageListCount(int FileHandle, int ImageListID)
        {
            return iSEDDAGetImageListCount(FileHandle, ImageListID);
        }

        /// <summary>
        /// Looks up a document information entry by a string Key in the handle's file, unlike
        /// GetInformation, which takes an int key and works on the active document.
        /// </summary>
        public string DAGetInformation(int FileHandle, string Key)
        {
            return iSEDDAGetInformation(FileHandle, Key);
        }

        /// <summary>
        /// Returns the page's content as a string read through the handle; GetPageContent in the
        /// Pages region is the counterpart that takes no handle.
        /// </summary>
        public string DAGetPageContent(int FileHandle, int PageRef)
        {
            return iSEDDAGetPageContent(FileHandle, PageRef);
        }

        /// <summary>
        /// Upper bound for PageRef-based iteration over the handle's file; a negative result is
        /// passed straight back.
        /// </summary>
        public int DAGetPageCount(int FileHandle)
        {
            return iSEDDAGetPageCount(FileHandle);
        }

        /// <summary>
        /// Height and width are fetched by separate calls, so reading a page size costs two native
        /// round trips.
        /// </summary>
        public double DAGetPageHeight(int FileHandle, int PageRef)
        {
            return iSEDDAGetPageHeight(FileHandle, PageRef);
        }

        /// <summary>
        /// Returns an image list ID that the DA image getters take as ImageListID alongside the
        /// same FileHandle.
        /// </summary>
        public int DAGetPageImageList(int FileHandle, int PageRef)
        {
            return iSEDDAGetPageImageList(FileHandle, PageRef);
        }

        /// <summary>
        /// Width counterpart of DAGetPageHeight, with the same handle and page reference arguments.
        /// </summary>
        public double DAGetPageWidth(int FileHandle, int PageRef)
        {
            return iSEDDAGetPageWidth(FileHandle, PageRef);
        }

        /// <summary>
        /// Hides one page of the handle's file; the page is addressed by PageRef, not by a plain
        /// page number.
        /// </summary>
        public int DAHidePage(int FileHandle, int PageRef)
        {
            return iSEDDAHidePage(FileHandle, PageRef);
        }

        /// <summary>
        /// PageRef and TargetPageRef both belong to the same handle's file; Options is forwarded
        /// unchanged.
        /// </summary>
        public int DAMovePage(int FileHandle, int PageRef, int TargetPageRef, int Options)
        {
            return iSEDDAMovePage(FileHandle, PageRef, TargetPageRef, Options);
        }

        /// <summary>
        /// Adds one page to the handle's file and returns the native int untouched.
        /// </summary>
        public int DANewPage(int FileHandle)
        {
            return iSEDDANewPage(FileHandle);
        }

        /// <summary>
        /// PageCount goes to the native side unchecked, so zero or negative counts are handled
        /// however the DLL chooses.
        /// </summary>
        public int DANewPages(int FileHandle, int PageCount)
        {
            return iSEDDANewPages(FileHandle, PageCount);
        }

        /// <summary>
        /// Opens a file by path and password and returns the int every other DA method takes first.
        /// A null Password reaches the DLL as a null pointer, and releasing the handle with
        /// DACloseFile is the caller's job.
        /// </summary>
        public int DAOpenFile(string InputFileName, string Password)
        {
            return iSEDDAOpenFile(InputFileName, Password);
        }

        /// <summary>
        /// Reads back the rotation that DARotatePage sets, for one page of the handle's file.
        /// </summary>
        public int DAPageRotation(int FileHandle, int PageRef)
        {
            return iSEDDAPageRotation(FileHandle, PageRef);
        }

        /// <summary>
        /// The argument order here is handle, page, Options, DPI, while RenderPageToString in the
        /// Printing region puts DPI first. Copying arguments between the two without reordering
        /// swaps DPI and Options.
        /// </summary>
        public string DARenderPageToString(int FileHandle, int PageRef, int Options, int DPI)
        {
            return iSEDDARenderPageToString(FileHandle, PageRef, Options, DPI);
        }

        /// <summary>
        /// Writes the handle's file to OutputFileName; this call does not invoke DACloseFile, so
        /// releasing the handle remains a separate step.
        /// </summary>
        public int DASaveAsFile(int FileHandle, string OutputFileName)
        {
            return iSEDDASaveAsFile(FileHandle, OutputFileName);
        }

        /// <summary>
        /// Saves one image from a page's image list to a file; the list, index and handle must all
        /// come from the same opened file.
        /// </summary>
        public int DASaveImageDataToFile(int FileHandle, int ImageListID, int ImageIndex, string ImageFileName)
        {
            return iSEDDASaveImageDataToFile(FileHandle, ImageListID, ImageIndex, ImageFileName);
        }

        /// <summary>
        /// Writes an information entry by string key; DAGetInformation reads the same keys back.
        /// </summary>
        public int DASetInformation(int FileHandle, string Key, string NewValue)
        {
            return iSEDDASetInformation(FileHandle, Key, NewValue);
        }

        /// <summary>
        /// Sets a page size through the handle with two doubles, unlike SetPageSize in the Pages
        /// region, which takes a paper name string.
        /// </summary>
        public int DASetPageSize(int FileHandle, int PageRef, double PntWidth, double PntHeight)
        {
            return iSEDDASetPageSize(FileHandle, PageRef, PntWidth, PntHeight);
        }

        /// <summary>
        /// Takes no arguments, so the document it checks is whichever one native state has
        /// selected.
        /// </summary>
        public int CheckObjects()
        {
            return iSEDCheckObjects();
        }

        /// <summary>
        /// No arguments are passed; the target comes from native selection state, like CompressPage
        /// below.
        /// </summary>
        public int CompressContent()
        {
            return iSEDCompressContent();
        }

        /// <summary>
        /// Works on the native side's current page, since neither document nor page is passed.
        /// </summary>
        public int CompressPage()
        {
            return iSEDCompressPage();
        }

        /// <summary>
        /// The count bounds the Index passed to DocumentID when enumerating the documents the
        /// library holds.
        /// </summary>
        public int DocumentCount()
        {
            return iSEDDocumentCount();
        }

        /// <summary>
        /// Turns a position in the native document list into a document ID for SelectDocument,
        /// MergeDocument or RemoveDocument.
        /// </summary>
        public int DocumentID(int Index)
        {
            return iSEDDocumentID(Index);
        }

        /// <summary>
        /// Reports a property of the selected document as an int; it takes no document ID.
        /// </summary>
        public int Linearized()
        {
            return iSEDLinearized();
        }

        /// <summary>
        /// Loads a document from a path; where it lands in native state is decided by the DLL.
        /// </summary>
        public int LoadFromFile(string FileName)
        {
            return iSEDLoadFromFile(FileName);
        }

        /// <summary>
        /// The caller supplies Length separately from Source, and both reach the native call as
        /// given.
        /// </summary>
        public int LoadFromString(string Source, int Length)
        {
            return iSEDLoadFromString(Source, Length);
        }

        /// <summary>
        /// Removes a document by ID; a selection that pointed at it should be re-established with
        /// SelectDocument afterwards.
        /// </summary>
        public int RemoveDocument(int DocumentID)
        {
            return iSEDRemoveDocument(DocumentID);
        }

        /// <summary>
        /// Saves the selected document, since no document ID is passed, to the named file.
        /// </summary>
        public int SaveToFile(string FileName)
        {
            return iSEDSaveToFile(FileName);
        }

        /// <summary>
        /// Returns the selected document as a managed string copy instead of writing a file.
        /// </summary>
        public string SaveToString()
        {
            return iSEDSaveToString();
        }

        /// <summary>
        /// Sets which document the parameterless calls throughout this class act on; every later
        /// call depends on this choice until it is changed.
        /// </summary>
        public int SelectDocument(int DocumentID)
        {
            return iSEDSelectDocument(DocumentID);
        }

        /// <summary>
        /// Reads back the current document ID. This allows save-and-restore: keep the ID, select
        /// another document, work on it, then call SelectDocument with the kept ID.
        /// </summary>
        public int SelectedDocument()
        {
            return iSEDSelectedDocument();
        }
        #endregion


        #region Document JavaScript
        /// <summary>
        /// Imports here read or write document-level entries keyed by strings or ints chosen by the
        /// caller. Key and action-type strings pass through as given, so their spelling must match
        /// what the native side expects.
        /// </summary>
        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDAddGlobalJavaScript(string sPackageName, string sJavaScript);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDDocJavaScriptAction(string sActionType, string sJavaScript);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDEmbedFile(string sTitle, string sFileName, string sMIMEType);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern string iSEDGetCatalogInformation(string sKey);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern string iSEDGetCustomInformation(string sKey);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern string iSEDGetCustomKeys(int iLocation);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern string iSEDGetDocJavaScript(string sActionType);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern string iSEDGetDocumentIdentifier(int iPart, int iOptions);

        /// <summary>
        /// Extracts information from the active PDF document's File Identifier. 
        /// The entire Identifier, or just its first or second element, can be returned.
        /// </summary>
        /// <param name="Part">Specifies which part of File Identifier to retrieve. If GET_FILE_ID_ALL (0) then the entire File Identifier is retrieved.</param>
        /// <param name="Options">Reserved for future use (currently always zero).</param>
        /// <returns>To retrieve the File Identifier, the application must declare its receiving character string with a size that is at least double the length of the required result.</returns>
        public string GetDocumentIdentifier(int Part, int Options)
        {
            // Part and Options go through unchanged and the identifier comes back as a managed
            // string copy.
            return iSEDGetDocumentIdentifier( Part,  Options);
        }

        [DllImport("iSEDQuickPDF.dll")]
        private static extern string iSEDGetDocumentMetadata();

        [DllImport("iSEDQuickPDF.dll")]
        private static extern string iSEDGetGlobalJavaScript(string sPackageName);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern string iSEDGetInformation(int iKey);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDGetOpenActionDestination();

        [DllImport("iSEDQuickPDF.dll")]
        private static extern string iSEDGetOpenActionJavaScript();

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDGetPageLayout();

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDGetPageMode();

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDGetViewerPreferences(int iOption);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDGlobalJavaScriptCount();

        [DllImport("iSEDQuickPDF.dll")]
        private static extern string iSEDGlobalJavaScriptPackageName(int iIndex);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDNewPostScriptXObject(string sPS);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern string iSEDRetrieveCustomData(string sKey, int iLocation);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDRetrieveCustomDataToFile(string sKey, string sFileName, int iLocation);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDSetCatalogInformation(string sKey, string sNewValue);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDSetCustomInformation(string sKey, string sNewValue);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDSetDocumentMetadata(string sXMP);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDSetInformation(int iKey, string sNewValue);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDSetJavaScriptMode(int iJSMode);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDSetOpenActionDestination(int iOpenPage, int iZoom);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDSetOpenActionJavaScript(string sJavaScript);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDSetOpenActionMenu(string sMenuItem);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDSetPageActionMenu(string sMenuItem);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDSetPageLayout(int iNewPageLayout);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDSetPageMode(int iNewPageMode);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDSetViewerPreferences(int iOption, int iNewValue);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDStoreCustomData(string sKey, string sNewValue, int iLocation, int iOptions);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDStoreCustomDataFromFile(string sKey, string sFileName, int iLocation, int iOptions);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDStoreCustomDataLength(string sKey, string sNewValue, int iLocation, int iOptions, int iDataLength);

        /// <summary>
        /// PackageName labels the script; GlobalJavaScriptCount, GlobalJavaScriptPackageName and
        /// GetGlobalJavaScript read such packages back.
        /// </summary>
        public int AddGlobalJavaScript(string PackageName, string JavaScript)
        {
            return iSEDAddGlobalJavaScript(PackageName, JavaScript);
        }

        /// <summary>
        /// ActionType is a caller-chosen string; GetDocJavaScript reads the script back with the
        /// same ActionType.
        /// </summary>
        public int DocJavaScriptAction(string ActionType, string JavaScript)
        {
            return iSEDDocJavaScriptAction(ActionType, JavaScript);
        }

        /// <summary>
        /// Title, file path and MIME type all pass as strings; the file is read by the native side,
        /// not here.
        /// </summary>
        public int EmbedFile(string Title, string FileName, string MIMEType)
        {
            return iSEDEmbedFile(Title, FileName, MIMEType);
        }

        /// <summary>
        /// Reads a catalog entry by string key; SetCatalogInformation writes the same keys.
        /// </summary>
        public string GetCatalogInformation(string Key)
        {
            return iSEDGetCatalogInformation(Key);
        }

        /// <summary>
        /// Reads a custom information entry by string key; SetCustomInformation is the write side.
        /// </summary>
        public string GetCustomInformation(string Key)
        {
            return iSEDGetCustomInformation(Key);
        }

        /// <summary>
        /// Location is forwarded as an int and the key list comes back as one string, which the
        /// caller must split itself.
        /// </summary>
        public string GetCustomKeys(int Location)
        {
            return iSEDGetCustomKeys(Location);
        }

        /// <summary>
        /// Returns the script stored for an ActionType string, the read side of
        /// DocJavaScriptAction.
        /// </summary>
        public string GetDocJavaScript(string ActionType)
        {
            return iSEDGetDocJavaScript(ActionType);
        }

        /// <summary>
        /// Returns the document metadata as a string; SetDocumentMetadata takes the same kind of
        /// XMP text back in.
        /// </summary>
        public string GetDocumentMetadata()
        {
            return iSEDGetDocumentMetadata();
        }

        /// <summary>
        /// Looks a global script up by the package name given to AddGlobalJavaScript.
        /// </summary>
        public string GetGlobalJavaScript(string PackageName)
        {
            return iSEDGetGlobalJavaScript(PackageName);
        }

        /// <summary>
        /// Takes an int Key, unlike DAGetInformation, which takes a string key and a file handle.
        /// </summary>
        public string GetInformation(int Key)
        {
            return iSEDGetInformation(Key);
        }

        /// <summary>
        /// Returns the open-action destination as an int; SetOpenActionDestination writes it with a
        /// page and zoom.
        /// </summary>
        public int GetOpenActionDestination()
        {
            return iSEDGetOpenActionDestination();
        }

        /// <summary>
        /// Read side of SetOpenActionJavaScript, returned as a managed string.
        /// </summary>
        public string GetOpenActionJavaScript()
        {
            return iSEDGetOpenActionJavaScript();
        }

        /// <summary>
        /// Returns a page layout code; SetPageLayout writes the same kind of int.
        /// </summary>
        public int GetPageLayout()
        {
            return iSEDGetPageLayout();
        }

        /// <summary>
        /// Returns the page mode code, the read side of SetPageMode.
        /// </summary>
        public int GetPageMode()
        {
            return iSEDGetPageMode();
        }

        /// <summary>
        /// Reads one viewer preference chosen by Option; SetViewerPreferences writes it with the
        /// same Option value.
        /// </summary>
        public int GetViewerPreferences(int Option)
        {
            return iSEDGetViewerPreferences(Option);
        }

        /// <summary>
        /// Bounds the Index passed to GlobalJavaScriptPackageName.
        /// </summary>
        public int GlobalJavaScriptCount()
        {
            return iSEDGlobalJavaScriptCount();
        }

        /// <summary>
        /// Turns a position in the global script list into a package name for GetGlobalJavaScript.
        /// </summary>
        public string GlobalJavaScriptPackageName(int Index)
        {
            return iSEDGlobalJavaScriptPackageName(Index);
        }

        /// <summary>
        /// Returns an int that DrawPostScriptXObject in the Graphics region takes as PSRef.
        /// </summary>
        public int NewPostScriptXObject(string PS)
        {
            return iSEDNewPostScriptXObject(PS);
        }

        /// <summary>
        /// Key and Location together identify the data; StoreCustomData writes with the same pair.
        /// </summary>
        public string RetrieveCustomData(string Key, int Location)
        {
            return iSEDRetrieveCustomData(Key, Location);
        }

        /// <summary>
        /// Writes the stored data to a file instead of returning it; the Key and Location pair
        /// matches StoreCustomData.
        /// </summary>
        public int RetrieveCustomDataToFile(string Key, string FileName, int Location)
        {
            return iSEDRetrieveCustomDataToFile(Key, FileName, Location);
        }

        /// <summary>
        /// Write side of GetCatalogInformation; both strings are forwarded unchanged.
        /// </summary>
        public int SetCatalogInformation(string Key, string NewValue)
        {
            return iSEDSetCatalogInformation(Key, NewValue);
        }

        /// <summary>
        /// Write side of GetCustomInformation; a null NewValue arrives as a null pointer.
        /// </summary>
        public int SetCustomInformation(string Key, string NewValue)
        {
            return iSEDSetCustomInformation(Key, NewValue);
        }

        /// <summary>
        /// XMP is an XML format, so XMP must hold the full metadata text that GetDocumentMetadata
        /// would return.
        /// </summary>
        public int SetDocumentMetadata(string XMP)
        {
            return iSEDSetDocumentMetadata(XMP);
        }

        /// <summary>
        /// Int-keyed write matching GetInformation, distinct from the string-keyed
        /// DASetInformation.
        /// </summary>
        public int SetInformation(int Key, string NewValue)
        {
            return iSEDSetInformation(Key, NewValue);
        }

        /// <summary>
        /// Sets a document JavaScript mode code; the int is forwarded untouched.
        /// </summary>
        public int SetJavaScriptMode(int JSMode)
        {
            return iSEDSetJavaScriptMode(JSMode);
        }

        /// <summary>
        /// OpenPage and Zoom are both ints; GetOpenActionDestination reads the result back as one
        /// int.
        /// </summary>
        public int SetOpenActionDestination(int OpenPage, int Zoom)
        {
            return iSEDSetOpenActionDestination(OpenPage, Zoom);
        }

        /// <summary>
        /// Stores the script run on opening; GetOpenActionJavaScript reads it back.
        /// </summary>
        public int SetOpenActionJavaScript(string JavaScript)
        {
            return iSEDSetOpenActionJavaScript(JavaScript);
        }

        /// <summary>
        /// MenuItem is a string naming the menu action; it is forwarded without checking.
        /// </summary>
        public int SetOpenActionMenu(string MenuItem)
        {
            return iSEDSetOpenActionMenu(MenuItem);
        }

        /// <summary>
        /// Page-level counterpart of SetOpenActionMenu with the same single string argument.
        /// </summary>
        public int SetPageActionMenu(string MenuItem)
        {
            return iSEDSetPageActionMenu(MenuItem);
        }

        /// <summary>
        /// Writes the layout code that GetPageLayout reads.
        /// </summary>
        public int SetPageLayout(int NewPageLayout)
        {
            return iSEDSetPageLayout(NewPageLayout);
        }

        /// <summary>
        /// Writes the mode code that GetPageMode reads.
        /// </summary>
        public int SetPageMode(int NewPageMode)
        {
            return iSEDSetPageMode(NewPageMode);
        }

        /// <summary>
        /// Option picks the preference and NewValue sets it; GetViewerPreferences reads it with the
        /// same Option.
        /// </summary>
        public int SetViewerPreferences(int Option, int NewValue)
        {
            return iSEDSetViewerPreferences(Option, NewValue);
        }

        /// <summary>
        /// Key and Location identify the entry, as in RetrieveCustomData; Options is an extra int
        /// only the store side takes.
        /// </summary>
        public int StoreCustomData(string Key, string NewValue, int Location, int Options)
        {
            return iSEDStoreCustomData(Key, NewValue, Location, Options);
        }

        /// <summary>
        /// Same keys as StoreCustomData but takes the data from a file path instead of a string.
        /// </summary>
        public int StoreCustomDataFromFile(string Key, string FileName, int Location, int Options)
        {
            return iSEDStoreCustomDataFromFile(Key, FileName, Location, Options);
        }

        /// <summary>
        /// Like StoreCustomData with an explicit DataLength, supplied by the caller independently
        /// of NewValue.
        /// </summary>
        public int StoreCustomDataLength(string Key, string NewValue, int Location, int Options, int DataLength)
        {
            return iSEDStoreCustomDataLength(Key, NewValue, Location, Options, DataLength);
        }
        #endregion


        #region Graphics
        /// <summary>
        /// Graphics calls here mostly change drawing state held natively, such as colour, scale,
        /// origin and transparency, which then applies to later drawing calls until changed again.
        /// </summary>
        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDAddSeparationColor(string sColorName, double dC, double dM, double dY,
            double dK, int iOptions);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDDrawPostScriptXObject(int iPSRef);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDGetOrigin();

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDLoadState();

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDMultiplyScale(double dMultScaleBy);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDSaveState();

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDSetBlendMode(int iBlendMode);
        /// <summary>
        /// This attribute still applies to the extern declared after the blank line below, since C#
        /// attributes attach to the next declaration.
        /// </summary>
        [DllImport("iSEDQuickPDF.dll")]

        private static extern int iSEDSetMeasurementUnits(int iMeasurementUnits);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDSetOrigin(int iOrigin);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDSetPrecision(int iNewPrecision);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDSetScale(double dNewScale);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDSetTransparency(int iTransparency);

        /// <summary>
        /// The same ColorName string is what the Sep setters, such as SetFillColorSep,
        /// SetLineColorSep, SetTextColorSep and the form-field ones, take later, together with a
        /// tint.
        /// </summary>
        public int AddSeparationColor(string ColorName, double C, double M, double Y, double K, int Options)
        {
            return iSEDAddSeparationColor(ColorName, C, M, Y, K, Options);
        }

        /// <summary>
        /// PSRef is the int returned by NewPostScriptXObject in the Document JavaScript region.
        /// </summary>
        public int DrawPostScriptXObject(int PSRef)
        {
            return iSEDDrawPostScriptXObject(PSRef);
        }

        /// <summary>
        /// Read side of SetOrigin, returned as an int code.
        /// </summary>
        public int GetOrigin()
        {
            return iSEDGetOrigin();
        }

        /// <summary>
        /// SaveState and LoadState take no arguments, so any nesting is tracked natively; calling
        /// them in matched pairs keeps that state in step.
        /// </summary>
        public int LoadState()
        {
            return iSEDLoadState();
        }

        /// <summary>
        /// SetScale takes NewScale and this takes MultScaleBy, so the two are separate ways of
        /// changing the same scale state.
        /// </summary>
        public int MultiplyScale(double MultScaleBy)
        {
            return iSEDMultiplyScale(MultScaleBy);
        }

        /// <summary>
        /// Pairs with LoadState; state changed between the two calls is what LoadState sets back.
        /// </summary>
        public int SaveState()
        {
            return iSEDSaveState();
        }

        /// <summary>
        /// Forwards a blend mode code that affects later drawing on the current page.
        /// </summary>
        public int SetBlendMode(int BlendMode)
        {
            return iSEDSetBlendMode(BlendMode);
        }

        /// <summary>
        /// Later coordinate arguments, such as those of FitImage and DrawRoundedBox, are documented
        /// in current measurement units, so this call changes how they are read.
        /// </summary>
        public int SetMeasurementUnits(int MeasurementUnits)
        {
            return iSEDSetMeasurementUnits(MeasurementUnits);
        }

        /// <summary>
        /// Changes where the coordinate origin sits for later drawing; GetOrigin reads it back.
        /// </summary>
        public int SetOrigin(int Origin)
        {
            return iSEDSetOrigin(Origin);
        }

        /// <summary>
        /// NewPrecision is forwarded as an int and affects numbers the library writes afterwards.
        /// </summary>
        public int SetPrecision(int NewPrecision)
        {
            return iSEDSetPrecision(NewPrecision);
        }

        /// <summary>
        /// Replaces the scale outright, unlike MultiplyScale.
        /// </summary>
        public int SetScale(double NewScale)
        {
            return iSEDSetScale(NewScale);
        }

        /// <summary>
        /// Transparency is an int here, unlike the double colour components elsewhere.
        /// </summary>
        public int SetTransparency(int Transparency)
        {
            return iSEDSetTransparency(Transparency);
        }
        #endregion


        #region Graphics - Images
        /// <summary>
        /// No image-drawing call takes an image ID, so each draws whichever image native state has
        /// selected; SelectImage in the Raster Images region sets that choice.
        /// </summary>
        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDDrawImage(double dLeft, double dTop, double dWidth, double dHeight);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDDrawRotatedImage(double dLeft, double dBottom,
            double dWidth, double dHeight, double dAngle);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDDrawScaledImage(double dLeft, double dTop, double dScale);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDFitImage(double dLeft, double dTop, double dWidth, double dHeight,
            int iHAlign, int iVAlign, int iRotate);

        /// <summary>
        /// Draws a bitmap image on the current page, scaling it to fit a designated rectangle. 
        /// The image can be rotated by 90 degree steps, aligned horizontally and/or vertically 
        /// within the rectangle, and scaled to always fit within its bounds, or to fill the 
        /// rectangle entirely (with parts of the image clipped as necessary).
        /// </summary>
        /// <param name="Left">Specifies the left-hand edge of the rectangle, in current measurement units.</param>
        /// <param name="Top">Specifies the top edge of the rectangle, in current measurement units.</param>
        /// <param name="Width">Specifies the width of the rectangle, which must be greater than 0, in current measurement units.</param>
        /// <param name="Height">Specifies the height of the rectangle, which must be greater than 0, in current measurement units.</param>
        /// <param name="HAlign">Specifies the horizontal alignment of the image.</param>
        /// <param name="VAlign">Specifies the vertical alignment of the image.</param>
        /// <param name="Rotate">Specifies the image rotation in multiples of 90 degrees: Valid values are in the range 0 to 4.</param>
        /// <returns>Returns an integer value of TRUE (1) if the operation was successful, or a pegative error value otherwise.</returns>
        public int FitImage(double Left, double Top, double Width, double Height, int HAlign, int VAlign, int Rotate)
        {
            // HAlign, VAlign and Rotate are plain ints forwarded as given; the rectangle is passed
            // in the same Left, Top, Width, Height order as DrawImage.
            return iSEDFitImage(Left, Top, Width, Height, HAlign, VAlign, Rotate);
        }

        /// <summary>
        /// Takes both Width and Height, whereas DrawScaledImage takes one Scale and FitImage adds
        /// alignment and rotation.
        /// </summary>
        public int DrawImage(double Left, double Top, double Width, double Height)
        {
            return iSEDDrawImage(Left, Top, Width, Height);
        }

        /// <summary>
        /// Anchored by Left and Bottom rather than Top, like the other rotated draw calls, so
        /// Top-based layout values must be converted first.
        /// </summary>
        public int DrawRotatedImage(double Left, double Bottom, double Width, double Height, double Angle)
        {
            return iSEDDrawRotatedImage(Left, Bottom, Width, Height, Angle);
        }

        /// <summary>
        /// Only a position and one Scale are passed, so the drawn size follows from the image's own
        /// size.
        /// </summary>
        public int DrawScaledImage(double Left, double Top, double Scale)
        {
            return iSEDDrawScaledImage(Left, Top, Scale);
        }
        #endregion


        #region Graphics - Path Operations
        /// <summary>
        /// By their names, path calls only make sense in order: StartPath opens a path, the AddTo
        /// and MovePath calls extend it, ClosePath closes it, and DrawPath, DrawPathEvenOdd or a
        /// SetClippingPath call uses it. Nothing in this class enforces that order.
        /// </summary>
        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDAddArcToPath(double dCenterX, double dCenterY, double dTotalAngle);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDAddCurveToPath(double dCtAX, double dCtAY,
            double dCtBX, double dCtBY, double dEndX, double dEndY);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDAddLineToPath(double dEndX, double dEndY);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDClosePath();

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDDrawArc(double dXPos, double dYPos, double dRadius, double dStartAngle, double dEndAngle,
            int iPie, int iDrawOptions);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDDrawBarcode(double dLeft, double dTop, double dWidth, double dHeight,
            string sText, int iBarcode, int iOptions);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDDrawBox(double dLeft, double dTop, double dWidth, double dHeight, int iDrawOptions);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDDrawCircle(double dXPos, double dYPos, double dRadius, int iDrawOptions);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDDrawDataMatrixSymbol(double dLeft, double dTop, double dModuleSize,
            string sText, int iEncoding, int iSymbolSize, int iOptions);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDDrawEllipse(double dXPos, double dYPos, double dWidth, double dHeight,
            int iDrawOptions);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDDrawEllipticArc(double dXPos, double dYPos, double dWidth, double dHeight,
            double dStartAngle, double dEndAngle, int iPie, int iDrawOptions);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDDrawLine(double dStartX, double dStartY, double dEndX, double dEndY);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDDrawPath(int iPathOptions);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDDrawPathEvenOdd(int iPathOptions);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDDrawRoundedBox(double dLeft, double dTop, double dWidth, double dHeight,
            double dRadius, int iDrawOptions);

        /// <summary>
        /// Draws a rectangle with rounded corners (a 'rounded box'), stroking its outline, 
        /// filling its area, and, optionally, adding it to the clipping path or currently 
        /// defined path. 
        /// </summary>
        /// <param name="Left">Specifies the left-hand edge of the box being drawn, in current measurement units.</param>
        /// <param name="Top">Specifies the top edge of the box being drawn, in current measurement units.</param>
        /// <param name="Width">Specifies the width of the box being drawn, in current measurement units.</param>
        /// <param name="Height">Specifies the height of the box being drawn, in current measurement units.</param>
        /// <param name="Radius">Specifies the radius of the rounded corners of the box being drawn, in current measurement units.</param>
        /// <param name="DrawOptions">Specifies the type of drawing to be performed.</param>
        /// <returns>Returns an integer value of TRUE (1) if successful, or a negative error value otherwise.</returns>
        public int DrawRoundedBox(double Left, double Top, double Width, double Height, double Radius, int DrawOptions)
        {
            // Arguments keep the DrawBox order with Radius inserted before DrawOptions; the int
            // result passes back unchanged.
            return iSEDDrawRoundedBox(Left, Top, Width, Height, Radius, DrawOptions);
        }

        [DllImport("iSEDQuickPDF.dll")]
        private static extern double iSEDGetBarcodeWidth(double dNominalWidth, string sText, int iBarcode);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDMovePath(double dNewX, double dNewY);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDSetClippingPath();

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDSetClippingPathEvenOdd();

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDSetCustomLineDash(string sDashPattern, double dDashPhase);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDSetFillColor(double dRed, double dGreen, double dBlue);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDSetFillColorCMYK(double dC, double dM, double dY, double dK);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDSetFillColorSep(string sColorName, double dTint);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDSetLineCap(int iLineCap);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDSetLineColor(double dRed, double dGreen, double dBlue);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDSetLineColorCMYK(double dC, double dM, double dY, double dK);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDSetLineColorSep(string sColorName, double dTint);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDSetLineDash(double dDashOn, double dDashOff);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDSetLineJoin(int iLineJoin);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDSetLineWidth(double dLineWidth);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDStartPath(double dStartX, double dStartY);

        /// <summary>
        /// Has no start point or radius parameter, so what it needs beyond the centre and angle
        /// must come from the path already started.
        /// </summary>
        public int AddArcToPath(double CenterX, double CenterY, double TotalAngle)
        {
            return iSEDAddArcToPath(CenterX, CenterY, TotalAngle);
        }

        /// <summary>
        /// Three coordinate pairs, of which the last is the end point; PDF curve segments are cubic
        /// Béziers with two control points and an end point.
        /// </summary>
        public int AddCurveToPath(double CtAX, double CtAY, double CtBX, double CtBY, double EndX, double EndY)
        {
            return iSEDAddCurveToPath(CtAX, CtAY, CtBX, CtBY, EndX, EndY);
        }

        /// <summary>
        /// Extends the open path to one point, so StartPath must already have run.
        /// </summary>
        public int AddLineToPath(double EndX, double EndY)
        {
            return iSEDAddLineToPath(EndX, EndY);
        }

        /// <summary>
        /// Closes the path built so far; it draws nothing by itself.
        /// </summary>
        public int ClosePath()
        {
            return iSEDClosePath();
        }

        /// <summary>
        /// Pie and DrawOptions are both ints; the arc is centred on XPos and YPos with the given
        /// radius and angles.
        /// </summary>
        public int DrawArc(double XPos, double YPos, double Radius, double StartAngle, double EndAngle, int Pie, int DrawOptions)
        {
            return iSEDDrawArc(XPos, YPos, Radius, StartAngle, EndAngle, Pie, DrawOptions);
        }

        /// <summary>
        /// Its Text and Barcode arguments match GetBarcodeWidth, so the same pair can be measured
        /// first and then drawn.
        /// </summary>
        public int DrawBarcode(double Left, double Top, double Width, double Height, string Text, int Barcode, int Options)
        {
            return iSEDDrawBarcode(Left, Top, Width, Height, Text, Barcode, Options);
        }

        /// <summary>
        /// Draws directly with DrawOptions, without the path calls.
        /// </summary>
        public int DrawBox(double Left, double Top, double Width, double Height, int DrawOptions)
        {
            return iSEDDrawBox(Left, Top, Width, Height, DrawOptions);
        }

        /// <summary>
        /// Centre and radius form, unlike DrawEllipse, which takes a width and height.
        /// </summary>
        public int DrawCircle(double XPos, double YPos, double Radius, int DrawOptions)
        {
            return iSEDDrawCircle(XPos, YPos, Radius, DrawOptions);
        }

        /// <summary>
        /// Data Matrix is a 2D symbol, so its size comes from ModuleSize and SymbolSize rather than
        /// a width and height.
        /// </summary>
        public int DrawDataMatrixSymbol(double Left, double Top, double ModuleSize, string Text, int Encoding,
            int SymbolSize, int Options)
        {
            return iSEDDrawDataMatrixSymbol(Left, Top, ModuleSize, Text, Encoding, SymbolSize, Options);
        }

        public int DrawEllipse(double XPos, double YPos, double Width, double Height, int DrawOptions)
        {
            return iSEDDrawEllipse(XPos, YPos, Width, Height, DrawOptions);
        }

        /// <summary>
        /// Adds start and end angles and the Pie flag to the DrawEllipse parameters.
        /// </summary>
        public int DrawEllipticArc(double XPos, double YPos, double Width, double Height, double StartAngle,
            double EndAngle, int Pie, int DrawOptions)
        {
            return iSEDDrawEllipticArc(XPos, YPos, Width, Height, StartAngle, EndAngle, Pie, DrawOptions);
        }

        /// <summary>
        /// Unlike the shape calls it takes no DrawOptions, so its look comes from the line state,
        /// such as SetLineWidth and SetLineColor.
        /// </summary>
        public int DrawLine(double StartX, double StartY, double EndX, double EndY)
        {
            return iSEDDrawLine(StartX, StartY, EndX, EndY);
        }

        /// <summary>
        /// Draws the path built with StartPath and the AddTo calls using PathOptions.
        /// </summary>
        public int DrawPath(int PathOptions)
        {
            return iSEDDrawPath(PathOptions);
        }

        /// <summary>
        /// Same argument as DrawPath; the two differ only in the native entry point, the even-odd
        /// variant.
        /// </summary>
        public int DrawPathEvenOdd(int PathOptions)
        {
            return iSEDDrawPathEvenOdd(PathOptions);
        }

        /// <summary>
        /// Its result is a double width, suited to sizing the rectangle passed to DrawBarcode with
        /// the same Text and Barcode.
        /// </summary>
        public double GetBarcodeWidth(double NominalWidth, string Text, int Barcode)
        {
            return iSEDGetBarcodeWidth(NominalWidth, Text, Barcode);
        }

        /// <summary>
        /// Moves to a new point without drawing, inside the path being built.
        /// </summary>
        public int MovePath(double NewX, double NewY)
        {
            return iSEDMovePath(NewX, NewY);
        }

        /// <summary>
        /// Turns the path built so far into the clip for later drawing rather than drawing it.
        /// </summary>
        public int SetClippingPath()
        {
            return iSEDSetClippingPath();
        }

        /// <summary>
        /// Even-odd counterpart of SetClippingPath, with no arguments.
        /// </summary>
        public int SetClippingPathEvenOdd()
        {
            return iSEDSetClippingPathEvenOdd();
        }

        /// <summary>
        /// Takes a dash pattern string and phase, richer than SetLineDash's single on/off pair.
        /// </summary>
        public int SetCustomLineDash(string DashPattern, double DashPhase)
        {
            return iSEDSetCustomLineDash(DashPattern, DashPhase);
        }

        /// <summary>
        /// RGB fill colour; the CMYK and Sep variants below set the same fill state in other colour
        /// spaces.
        /// </summary>
        public int SetFillColor(double Red, double Green, double Blue)
        {
            return iSEDSetFillColor(Red, Green, Blue);
        }

        /// <summary>
        /// Four components forwarded unchanged as doubles.
        /// </summary>
        public int SetFillColorCMYK(double C, double M, double Y, double K)
        {
            return iSEDSetFillColorCMYK(C, M, Y, K);
        }

        /// <summary>
        /// ColorName must be one registered earlier with AddSeparationColor.
        /// </summary>
        public int SetFillColorSep(string ColorName, double Tint)
        {
            return iSEDSetFillColorSep(ColorName, Tint);
        }

        /// <summary>
        /// Line cap code used by strokes drawn afterwards.
        /// </summary>
        public int SetLineCap(int LineCap)
        {
            return iSEDSetLineCap(LineCap);
        }

        /// <summary>
        /// RGB stroke colour, the line counterpart of SetFillColor.
        /// </summary>
        public int SetLineColor(double Red, double Green, double Blue)
        {
            return iSEDSetLineColor(Red, Green, Blue);
        }

        /// <summary>
        /// CMYK form of the line colour setter.
        /// </summary>
        public int SetLineColorCMYK(double C, double M, double Y, double K)
        {
            return iSEDSetLineColorCMYK(C, M, Y, K);
        }

        /// <summary>
        /// Separation colour for lines, with the same naming rule as SetFillColorSep.
        /// </summary>
        public int SetLineColorSep(string ColorName, double Tint)
        {
            return iSEDSetLineColorSep(ColorName, Tint);
        }

        /// <summary>
        /// One on length and one off length; for other patterns use SetCustomLineDash.
        /// </summary>
        public int SetLineDash(double DashOn, double DashOff)
        {
            return iSEDSetLineDash(DashOn, DashOff);
        }

        /// <summary>
        /// Join style code for later strokes.
        /// </summary>
        public int SetLineJoin(int LineJoin)
        {
            return iSEDSetLineJoin(LineJoin);
        }

        /// <summary>
        /// Width used by later strokes, such as DrawLine and outlined shapes.
        /// </summary>
        public int SetLineWidth(double LineWidth)
        {
            return iSEDSetLineWidth(LineWidth);
        }

        /// <summary>
        /// Starts a new path at the given point; it must come before the AddTo and Draw path calls.
        /// </summary>
        public int StartPath(double StartX, double StartY)
        {
            return iSEDStartPath(StartX, StartY);
        }
        #endregion


        #region Graphics - Text Operations
        /// <summary>
        /// Text calls draw with whatever font, size, colour and alignment are currently set
        /// natively. SelectFont, SetTextSize, SetTextColor and the other setters below must run
        /// before the draw calls they are meant to affect.
        /// </summary>
        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDAppendSpace(double dRelativeSpace);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDAppendText(string sText);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDApplyStyle(string sStyleName);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDClearTextFormatting();

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDDrawHTMLText(double dLeft, double dTop, double dWidth, string sHTMLText);

        /// <summary>
        /// Returns a string rather than the int status the other draw calls give, so its result is
        /// a marshaled copy of text reported by the native side.
        /// </summary>
        [DllImport("iSEDQuickPDF.dll")]
        private static extern string iSEDDrawHTMLTextBox(double dLeft, double dTop, double dWidth, double dHeight,
            string sHTMLText);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDDrawMultiLineText(double dXPos, double dYPos, string sDelimiter, string sText);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDDrawRotatedText(double dXPos, double dYPos, double dAngle, string sText);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDDrawRotatedTextBox(double dLeft, double dTop, double dWidth, double dHeight, 
            double dAngle, string sText, int iOptions);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDDrawSpacedText(double dXPos, double dYPos, double dSpacing, string sText);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDDrawText(double dXPos, double dYPos, string sText);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDDrawTextArc(double dXPos, double dYPos, double dRadius, 
            double dAngle, string sText, int iDrawOptions);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDDrawTextBox(double dLeft, double dTop, double dWidth, double dHeight,
            string sText, int iOptions);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDDrawWrappedText(double dXPos, double dYPos, double dWidth, string sText);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDFitRotatedTextBox(double dLeft, double dTop, double dWidth, double dHeight, 
            double dAngle, string sText, int iOptions);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDFitTextBox(double dLeft, double dTop, double dWidth, double dHeight,
            string sText, int iOptions);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDFontHasKerning();

        [DllImport("iSEDQuickPDF.dll")]
        private static extern double iSEDGetHTMLTextHeight(double dWidth, string sHTMLText);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDGetKerning(string sCharPair);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern double iSEDGetTextAscent();

        [DllImport("iSEDQuickPDF.dll")]
        private static extern double iSEDGetTextBound(int iEdge);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern double iSEDGetTextDescent();

        [DllImport("iSEDQuickPDF.dll")]
        private static extern double iSEDGetTextHeight();

        [DllImport("iSEDQuickPDF.dll")]
        private static extern double iSEDGetTextSize();

        [DllImport("iSEDQuickPDF.dll")]
        private static extern double iSEDGetTextWidth(string sText);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern string iSEDGetWrappedText(double dWidth, string sDelimiter, string sText);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern string iSEDGetWrappedTextBreakString(double dWidth, string sDelimiter, string sText);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern double iSEDGetWrappedTextHeight(double dWidth, string sText);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDGetWrappedTextLineCount(double dWidth, string sText);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDRemoveStyle(string sStyleName);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDSaveStyle(string sStyleName);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDSetBreakString(string sNewBreakString);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDSetHTMLBoldFont(string sFontSet, int iFontID);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDSetHTMLBoldItalicFont(string sFontSet, int iFontID);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDSetHTMLItalicFont(string sFontSet, int iFontID);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDSetHTMLNormalFont(string sFontSet, int iFontID);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDSetKerning(string sCharPair, int Adjustment);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDSetTextAlign(int iTextAlign);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDSetTextCharSpacing(double dCharSpacing);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDSetTextColor(double dRed, double dGreen, double dBlue);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDSetTextColorCMYK(double dC, double dM, double dY, double dK);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDSetTextColorSep(string sColorName, double dTint);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDSetTextHighlight(int iHighlight);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDSetTextHighlightColor(double dRed, double dGreen, double dBlue);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDSetTextHighlightColorCMYK(double dC, double dM, double dY, double dK);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDSetTextHighlightColorSep(string sColorName, double dTint);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDSetTextMode(int iTextMode);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDSetTextRise(double dRise);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDSetTextScaling(double dScalePercentage);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDSetTextSize(double dTextSize);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDSetTextSpacing(double dSpacing);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDSetTextUnderline(int iUnderline);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDSetTextUnderlineColor(double dRed, double dGreen, double dBlue);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDSetTextUnderlineColorCMYK(double dC, double dM, double dY, double dK);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDSetTextUnderlineColorSep(string sColorName, double dTint);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDSetTextUnderlineDash(double dDashOn, double dDashOff);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDSetTextWordSpacing(double dWordSpacing);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDUseKerning(int iKern);

        /// <summary>
        /// Only a relative amount is passed; the space is added to text already begun with
        /// AppendText.
        /// </summary>
        public int AppendSpace(double RelativeSpace)
        {
            return iSEDAppendSpace(RelativeSpace);
        }

        /// <summary>
        /// Continues text from where earlier text calls left off, since it takes no position.
        /// </summary>
        public int AppendText(string Text)
        {
            return iSEDAppendText(Text);
        }

        /// <summary>
        /// Applies a style saved earlier under StyleName with SaveStyle.
        /// </summary>
        public int ApplyStyle(string StyleName)
        {
            return iSEDApplyStyle(StyleName);
        }

        /// <summary>
        /// Resets text formatting state; later text calls start from native defaults.
        /// </summary>
        public int ClearTextFormatting()
        {
            return iSEDClearTextFormatting();
        }

        /// <summary>
        /// Takes a width but no height, so HTML text flows downward as far as it needs.
        /// </summary>
        public int DrawHTMLText(double Left, double Top, double Width, string HTMLText)
        {
            return iSEDDrawHTMLText(Left, Top, Width, HTMLText);
        }

        /// <summary>
        /// Adds a Height to DrawHTMLText's arguments and returns a string instead of an int.
        /// </summary>
        public string DrawHTMLTextBox(double Left, double Top, double Width, double Height, string HTMLText)
        {
            return iSEDDrawHTMLTextBox(Left, Top, Width, Height, HTMLText);
        }

        /// <summary>
        /// Delimiter marks line breaks inside Text, and both strings are forwarded unchanged.
        /// </summary>
        public int DrawMultiLineText(double XPos, double YPos, string Delimiter, string Text)
        {
            return iSEDDrawMultiLineText(XPos, YPos, Delimiter, Text);
        }

        /// <summary>
        /// Angle is a double; position is a single point, not a box.
        /// </summary>
        public int DrawRotatedText(double XPos, double YPos, double Angle, string Text)
        {
            return iSEDDrawRotatedText(XPos, YPos, Angle, Text);
        }

        /// <summary>
        /// Box version of DrawRotatedText with Options appended after Text.
        /// </summary>
        public int DrawRotatedTextBox(double Left, double Top, double Width, double Height, double Angle, string Text, int Options)
        {
            return iSEDDrawRotatedTextBox(Left, Top, Width, Height, Angle, Text, Options);
        }

        /// <summary>
        /// Spacing is applied between characters of this one draw, separate from
        /// SetTextCharSpacing.
        /// </summary>
        public int DrawSpacedText(double XPos, double YPos, double Spacing, string Text)
        {
            return iSEDDrawSpacedText(XPos, YPos, Spacing, Text);
        }

        /// <summary>
        /// The simplest text draw: one point and one string, using current text state.
        /// </summary>
        public int DrawText(double XPos, double YPos, string Text)
        {
            return iSEDDrawText(XPos, YPos, Text);
        }

        /// <summary>
        /// Lays text along an arc described by centre, radius and angle, with DrawOptions last.
        /// </summary>
        public int DrawTextArc(double XPos, double YPos, double Radius, double Angle, string Text, int DrawOptions)
        {
            return iSEDDrawTextArc(XPos, YPos, Radius, Angle, Text, DrawOptions);
        }

        /// <summary>
        /// Text in a box with Options; compare FitTextBox, which has the same parameters.
        /// </summary>
        public int DrawTextBox(double Left, double Top, double Width, double Height, string Text, int Options)
        {
            return iSEDDrawTextBox(Left, Top, Width, Height, Text, Options);
        }

        /// <summary>
        /// Wraps within Width from a starting point; GetWrappedTextHeight and
        /// GetWrappedTextLineCount measure the same Width and Text beforehand.
        /// </summary>
        public int DrawWrappedText(double XPos, double YPos, double Width, string Text)
        {
            return iSEDDrawWrappedText(XPos, YPos, Width, Text);
        }

        /// <summary>
        /// Same parameters as DrawRotatedTextBox, calling the Fit variant instead.
        /// </summary>
        public int FitRotatedTextBox(double Left, double Top, double Width, double Height, double Angle, string Text, int Options)
        {
            return iSEDFitRotatedTextBox(Left, Top, Width, Height, Angle, Text, Options);
        }

        /// <summary>
        /// Same arguments as DrawTextBox but a different native entry point.
        /// </summary>
        public int FitTextBox(double Left, double Top, double Width, double Height, string Text, int Options)
        {
            return iSEDFitTextBox(Left, Top, Width, Height, Text, Options);
        }

        /// <summary>
        /// Reports on the selected font, since no font ID is passed.
        /// </summary>
        public int FontHasKerning()
        {
            return iSEDFontHasKerning();
        }

        /// <summary>
        /// Measures HTML text at a width; its Width and HTMLText match DrawHTMLText so a layout can
        /// be sized first.
        /// </summary>
        public double GetHTMLTextHeight(double Width, string HTMLText)
        {
            return iSEDGetHTMLTextHeight(Width, HTMLText);
        }

        /// <summary>
        /// CharPair is a string of the two characters; SetKerning writes the same pair.
        /// </summary>
        public int GetKerning(string CharPair)
        {
            return iSEDGetKerning(CharPair);
        }

        /// <summary>
        /// Ascent of current text state, read without a font argument.
        /// </summary>
        public double GetTextAscent()
        {
            return iSEDGetTextAscent();
        }

        /// <summary>
        /// Edge picks which bound of text is returned, one per call.
        /// </summary>
        public double GetTextBound(int Edge)
        {
            return iSEDGetTextBound(Edge);
        }

        /// <summary>
        /// Descent counterpart of GetTextAscent.
        /// </summary>
        public double GetTextDescent()
        {
            return iSEDGetTextDescent();
        }

        /// <summary>
        /// Height from current text state, as a double.
        /// </summary>
        public double GetTextHeight()
        {
            return iSEDGetTextHeight();
        }

        /// <summary>
        /// Read side of SetTextSize.
        /// </summary>
        public double GetTextSize()
        {
            return iSEDGetTextSize();
        }

        /// <summary>
        /// Width of Text in the current font and size, useful before DrawText to align manually.
        /// </summary>
        public double GetTextWidth(string Text)
        {
            return iSEDGetTextWidth(Text);
        }

        /// <summary>
        /// Returns Text with breaks inserted for Width, using Delimiter between lines.
        /// </summary>
        public string GetWrappedText(double Width, string Delimiter, string Text)
        {
            return iSEDGetWrappedText(Width, Delimiter, Text);
        }

        /// <summary>
        /// Same arguments as GetWrappedText, but it returns the break string result instead.
        /// </summary>
        public string GetWrappedTextBreakString(double Width, string Delimiter, string Text)
        {
            return iSEDGetWrappedTextBreakString(Width, Delimiter, Text);
        }

        /// <summary>
        /// Height the same Width and Text would take in DrawWrappedText.
        /// </summary>
        public double GetWrappedTextHeight(double Width, string Text)
        {
            return iSEDGetWrappedTextHeight(Width, Text);
        }

        /// <summary>
        /// Number of lines for the same Width and Text.
        /// </summary>
        public int GetWrappedTextLineCount(double Width, string Text)
        {
            return iSEDGetWrappedTextLineCount(Width, Text);
        }

        /// <summary>
        /// Removes a style saved with SaveStyle.
        /// </summary>
        public int RemoveStyle(string StyleName)
        {
            return iSEDRemoveStyle(StyleName);
        }

        /// <summary>
        /// Stores current text formatting under StyleName for ApplyStyle.
        /// </summary>
        public int SaveStyle(string StyleName)
        {
            return iSEDSaveStyle(StyleName);
        }

        /// <summary>
        /// Sets the break string used by the wrapping calls above.
        /// </summary>
        public int SetBreakString(string NewBreakString)
        {
            return iSEDSetBreakString(NewBreakString);
        }

        /// <summary>
        /// FontSet names the HTML font set and FontID is a font added in the Fonts region.
        /// </summary>
        public int SetHTMLBoldFont(string FontSet, int FontID)
        {
            return iSEDSetHTMLBoldFont(FontSet, FontID);
        }

        /// <summary>
        /// Bold-italic slot for the same FontSet and FontID scheme.
        /// </summary>
        public int SetHTMLBoldItalicFont(string FontSet, int FontID)
        {
            return iSEDSetHTMLBoldItalicFont(FontSet, FontID);
        }

        /// <summary>
        /// Italic slot of the HTML font set.
        /// </summary>
        public int SetHTMLItalicFont(string FontSet, int FontID)
        {
            return iSEDSetHTMLItalicFont(FontSet, FontID);
        }

        /// <summary>
        /// Normal slot of the HTML font set.
        /// </summary>
        public int SetHTMLNormalFont(string FontSet, int FontID)
        {
            return iSEDSetHTMLNormalFont(FontSet, FontID);
        }

        /// <summary>
        /// Write side of GetKerning for one character pair.
        /// </summary>
        public int SetKerning(string CharPair, int Adjustment)
        {
            return iSEDSetKerning(CharPair, Adjustment);
        }

        /// <summary>
        /// Alignment code used by later text draws.
        /// </summary>
        public int SetTextAlign(int TextAlign)
        {
            return iSEDSetTextAlign(TextAlign);
        }

        /// <summary>
        /// Spacing between characters for later text, unlike the per-call Spacing of
        /// DrawSpacedText.
        /// </summary>
        public int SetTextCharSpacing(double CharSpacing)
        {
            return iSEDSetTextCharSpacing(CharSpacing);
        }

        /// <summary>
        /// RGB text colour; CMYK and Sep variants follow.
        /// </summary>
        public int SetTextColor(double Red, double Green, double Blue)
        {
            return iSEDSetTextColor(Red, Green, Blue);
        }

        /// <summary>
        /// CMYK text colour.
        /// </summary>
        public int SetTextColorCMYK(double C, double M, double Y, double K)
        {
            return iSEDSetTextColorCMYK(C, M, Y, K);
        }

        /// <summary>
        /// Separation text colour; ColorName comes from AddSeparationColor.
        /// </summary>
        public int SetTextColorSep(string ColorName, double Tint)
        {
            return iSEDSetTextColorSep(ColorName, Tint);
        }

        /// <summary>
        /// Turns text highlight on or off as an int flag.
        /// </summary>
        public int SetTextHighlight(int Highlight)
        {
            return iSEDSetTextHighlight(Highlight);
        }

        /// <summary>
        /// RGB colour of the highlight turned on by SetTextHighlight.
        /// </summary>
        public int SetTextHighlightColor(double Red, double Green, double Blue)
        {
            return iSEDSetTextHighlightColor(Red, Green, Blue);
        }

        /// <summary>
        /// CMYK highlight colour.
        /// </summary>
        public int SetTextHighlightColorCMYK(double C, double M, double Y, double K)
        {
            return iSEDSetTextHighlightColorCMYK(C, M, Y, K);
        }

        /// <summary>
        /// Separation highlight colour.
        /// </summary>
        public int SetTextHighlightColorSep(string ColorName, double Tint)
        {
            return iSEDSetTextHighlightColorSep(ColorName, Tint);
        }

        /// <summary>
        /// Text rendering mode code for later text.
        /// </summary>
        public int SetTextMode(int TextMode)
        {
            return iSEDSetTextMode(TextMode);
        }

        /// <summary>
        /// Rise shifts text off its baseline for later draws.
        /// </summary>
        public int SetTextRise(double Rise)
        {
            return iSEDSetTextRise(Rise);
        }

        /// <summary>
        /// ScalePercentage is passed as a double.
        /// </summary>
        public int SetTextScaling(double ScalePercentage)
        {
            return iSEDSetTextScaling(ScalePercentage);
        }

        /// <summary>
        /// Font size for later text; GetTextSize reads it back.
        /// </summary>
        public int SetTextSize(double TextSize)
        {
            return iSEDSetTextSize(TextSize);
        }

        /// <summary>
        /// Spacing value forwarded as a double.
        /// </summary>
        public int SetTextSpacing(double Spacing)
        {
            return iSEDSetTextSpacing(Spacing);
        }

        /// <summary>
        /// Underline on or off as an int flag.
        /// </summary>
        public int SetTextUnderline(int Underline)
        {
            return iSEDSetTextUnderline(Underline);
        }

        /// <summary>
        /// RGB underline colour.
        /// </summary>
        public int SetTextUnderlineColor(double Red, double Green, double Blue)
        {
            return iSEDSetTextUnderlineColor(Red, Green, Blue);
        }

        /// <summary>
        /// CMYK underline colour.
        /// </summary>
        public int SetTextUnderlineColorCMYK(double C, double M, double Y, double K)
        {
            return iSEDSetTextUnderlineColorCMYK(C, M, Y, K);
        }

        /// <summary>
        /// Separation underline colour.
        /// </summary>
        public int SetTextUnderlineColorSep(string ColorName, double Tint)
        {
            return iSEDSetTextUnderlineColorSep(ColorName, Tint);
        }

        /// <summary>
        /// Dash on and off lengths for the underline, like SetLineDash for strokes.
        /// </summary>
        public int SetTextUnderlineDash(double DashOn, double DashOff)
        {
            return iSEDSetTextUnderlineDash(DashOn, DashOff);
        }

        /// <summary>
        /// Extra space between words for later text.
        /// </summary>
        public int SetTextWordSpacing(double WordSpacing)
        {
            return iSEDSetTextWordSpacing(WordSpacing);
        }

        /// <summary>
        /// Switches kerning use on or off as an int flag.
        /// </summary>
        public int UseKerning(int Kern)
        {
            return iSEDUseKerning(Kern);
        }
        #endregion


        #region Encryption
        /// <summary>
        /// Encryption calls act on the selected document, except the file-level EncryptFile and
        /// DecryptFile in the Utilities region.
        /// </summary>
        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDEncrypt(string sOwner, string sUser, int iStrength, int iPermissions);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDEncryptWithFingerprint(string sFingerprint);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDEncrypted();

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDEncryptionStrength();

        [DllImport("iSEDQuickPDF.dll")]
        private static extern string iSEDGetEncryptionFingerprint();

        /// <summary>
        /// Used to obtain information contained within the current PDF security encryption fingerprint block. 
        /// The library can be made to encrypt a PDF document with the fingerprint provided in the request.
        /// </summary>
        /// <returns>Returns as a string the requested fingerprint information, or an empty 
        /// string on error. Use SEDLastErrorCode to retrieve the error code.</returns>
        public string GetEncryptionFingerprint()
        {
            // The fingerprint string can be handed to EncryptWithFingerprint to encrypt another
            // document the same way.
            return iSEDGetEncryptionFingerprint();
        }

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDPermissions(int iCanPrint, int iCanCopy, int iCanChange, 
            int iCanAddNotes, int iCanFillFields, int iCanCopyAccess, int iCanAssemble, int iCanPrintFull);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDSecurityInfo(int iSecurityItem);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDSetPassword(string sPassword);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDUnencrypt();

        /// <summary>
        /// Owner and User are strings and Strength and Permissions ints. The separate Permissions
        /// method below returns an int built from eight flags, which fits this parameter.
        /// </summary>
        public int Encrypt(string Owner, string User, int Strength, int Permissions)
        {
            return iSEDEncrypt(Owner, User, Strength, Permissions);
        }

        /// <summary>
        /// Takes a fingerprint string such as GetEncryptionFingerprint returns.
        /// </summary>
        public int EncryptWithFingerprint(string Fingerprint)
        {
            return iSEDEncryptWithFingerprint(Fingerprint);
        }

        /// <summary>
        /// Reports the selected document's encryption as an int.
        /// </summary>
        public int Encrypted()
        {
            return iSEDEncrypted();
        }

        /// <summary>
        /// Strength code of the selected document's encryption.
        /// </summary>
        public int EncryptionStrength()
        {
            return iSEDEncryptionStrength();
        }

        /// <summary>
        /// Eight int flags go through in this order; it is easy to swap two, since all are ints.
        /// </summary>
        public int Permissions(int CanPrint, int CanCopy, int CanChange, int CanAddNotes, int CanFillFields,
            int CanCopyAccess, int CanAssemble, int CanPrintFull)
        {
            return iSEDPermissions(CanPrint, CanCopy, CanChange, CanAddNotes, CanFillFields, CanCopyAccess, CanAssemble, CanPrintFull);
        }

        /// <summary>
        /// SecurityItem picks which security value is returned.
        /// </summary>
        public int SecurityInfo(int SecurityItem)
        {
            return iSEDSecurityInfo(SecurityItem);
        }

        /// <summary>
        /// The password string goes to the native side unchanged.
        /// </summary>
        public int SetPassword(string Password)
        {
            return iSEDSetPassword(Password);
        }

        /// <summary>
        /// Removes encryption from the selected document; no password is passed here.
        /// </summary>
        public int Unencrypt()
        {
            return iSEDUnencrypt();
        }
        #endregion


        #region Fonts
        /// <summary>
        /// Each Add font call returns an int that SelectFont takes; later text draws use whichever
        /// font was selected last.
        /// </summary>
        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDAddPackagedFont(string sFontPack);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDAddStandardFont(int iStandardFontID);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDAddSubsettedFont(string sFontName, int iCharSet, string sSubsetChars);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDAddTrueTypeFont(string sFontName, int iEmbed);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDAddTrueTypeFontFromFile(string sFileName);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDAddType1Font(string sFileName);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDCharWidth(int iChar);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDCompressFonts(int iCompress);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDFindFonts();

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDFontCount();

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDFontID(int iIndex);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern string iSEDFontName();

        [DllImport("iSEDQuickPDF.dll")]
        private static extern string iSEDFontReference();

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDFontSize();

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDFontType();

        [DllImport("iSEDQuickPDF.dll")]
        private static extern string iSEDGetSubsetString(string sInputStr);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDHasFontResources();

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDReplaceFonts();

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDSaveFontToFile(string sFileName);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDSelectFont(int iFontID);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDSelectedFont();

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDSetFontEncoding(int iEncoding);

        /// <summary>
        /// Saves a specified font to a disk file.
        /// </summary>
        /// <param name="FileName">Specifies the name of the disc file to which the font must be saved.</param>
        /// <returns>Returns an integer value of TRUE (1) if the font was saved successfully, or a negative error value otherwise.</returns>
        public int SaveFontToFile(string FileName)
        {
            // Saves the selected font, since no font ID is passed, to FileName.
            return iSEDSaveFontToFile(FileName);
        }

        /// <summary>
        /// Selects a font for use in writing subsequent text to the current PDF page.
        /// </summary>
        /// <param name="FontID">Specifies the ID of the font to select, which must have been created earlier by this application using AddFont.</param>
        /// <returns>Returns a non-zero value if the font was selected successfully, or a negative error value otherwise.</returns>
        public int SelectFont(int FontID)
        {
            // Font IDs come from the Add font calls or from FontID(Index).
            return iSEDSelectFont(FontID);
        }

        /// <summary>
        /// Returns the ID of the currently-selected font.
        /// </summary>
        /// <returns>Returns the ID of the currently selected font, or -1 if no font has been selected yet.</returns>
        public int SelectedFont()
        {
            // Read side of SelectFont, useful for save-and-restore around a temporary font change.
            return iSEDSelectedFont();
        }

        /// <summary>
        /// Sets the encoding scheme for the currently-selected font.
        /// </summary>
        /// <param name="Encoding">Specifies the encoding scheme to be associated with the selected font.</param>
        /// <returns>Returns a non-zero value if successful, or a negative error value otherwise.</returns>
        public int SetFontEncoding(int Encoding)
        {
            // Applies to the selected font only.
            return iSEDSetFontEncoding(Encoding);
        }

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDSetFontFlags(int iFixed, int iSerif, int iSymbolic, int iScript, int iItalic, 
            int iAllCap, int iSmallCap, int iForceBold);

        /// <summary>
        /// FontPack is a string handed to the native side unchanged.
        /// </summary>
        public int AddPackagedFont(string FontPack)
        {
            return iSEDAddPackagedFont(FontPack);
        }

        /// <summary>
        /// Standard fonts are chosen by int ID, not by name.
        /// </summary>
        public int AddStandardFont(int StandardFontID)
        {
            return iSEDAddStandardFont(StandardFontID);
        }

        /// <summary>
        /// SubsetChars lists the characters to keep; FontName and CharSet pick the font.
        /// </summary>
        public int AddSubsettedFont(string FontName, int CharSet, string SubsetChars)
        {
            return iSEDAddSubsettedFont(FontName, CharSet, SubsetChars);
        }

        /// <summary>
        /// Embed is an int flag forwarded unchanged.
        /// </summary>
        public int AddTrueTypeFont(string FontName, int Embed)
        {
            return iSEDAddTrueTypeFont(FontName, Embed);
        }

        /// <summary>
        /// Loads a TrueType font from a path rather than by name.
        /// </summary>
        public int AddTrueTypeFontFromFile(string FileName)
        {
            return iSEDAddTrueTypeFontFromFile(FileName);
        }

        /// <summary>
        /// Type 1 font from a file path.
        /// </summary>
        public int AddType1Font(string FileName)
        {
            return iSEDAddType1Font(FileName);
        }

        /// <summary>
        /// Char is an int character code; the width is for the selected font.
        /// </summary>
        public int CharWidth(int Char)
        {
            return iSEDCharWidth(Char);
        }

        /// <summary>
        /// Compress is an int flag applied by the native side.
        /// </summary>
        public int CompressFonts(int Compress)
        {
            return iSEDCompressFonts(Compress);
        }

        /// <summary>
        /// Scans fonts already in the document, after which FontCount and FontID enumerate them.
        /// </summary>
        public int FindFonts()
        {
            return iSEDFindFonts();
        }

        /// <summary>
        /// Bounds the Index passed to FontID.
        /// </summary>
        public int FontCount()
        {
            return iSEDFontCount();
        }

        /// <summary>
        /// Turns a list position into a font ID for SelectFont.
        /// </summary>
        public int FontID(int Index)
        {
            return iSEDFontID(Index);
        }

        /// <summary>
        /// Name of the selected font, as a string copy.
        /// </summary>
        public string FontName()
        {
            return iSEDFontName();
        }

        /// <summary>
        /// Reference string of the selected font.
        /// </summary>
        public string FontReference()
        {
            return iSEDFontReference();
        }

        /// <summary>
        /// Int size value for the selected font.
        /// </summary>
        public int FontSize()
        {
            return iSEDFontSize();
        }

        /// <summary>
        /// Type code of the selected font.
        /// </summary>
        public int FontType()
        {
            return iSEDFontType();
        }

        /// <summary>
        /// Returns a string derived from InputStr for use with font subsetting.
        /// </summary>
        public string GetSubsetString(string InputStr)
        {
            return iSEDGetSubsetString(InputStr);
        }

        /// <summary>
        /// Int result about font resources of the current state.
        /// </summary>
        public int HasFontResources()
        {
            return iSEDHasFontResources();
        }

        /// <summary>
        /// No arguments; the native side decides what is replaced.
        /// </summary>
        public int ReplaceFonts()
        {
            return iSEDReplaceFonts();
        }

        /// <summary>
        /// Eight int flags in fixed order, all of the same type, so the order must match the extern
        /// exactly.
        /// </summary>
        public int SetFontFlags(int Fixed, int Serif, int Symbolic, int Script, int Italic, int AllCap, int SmallCap, int ForceBold)
        {
            return iSEDSetFontFlags(Fixed, Serif, Symbolic, Script, Italic, AllCap, SmallCap, ForceBold);
        }
#endregion


        #region Forms
        /// <summary>
        /// Form fields are addressed by an int Index, by a Title string, or by an XFA field name.
        /// The same Index values run through every getter and setter here, and FormFieldCount
        /// bounds them.
        /// </summary>
        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDAddFormFieldSub(int iIndex, string sSubName);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDAddFormFont(int iFontID);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDDeleteFormField(int iIndex);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDFindFormFieldByTitle(string sTitle);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDFlattenFormField(int iIndex);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDFormFieldCount();

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDFormFieldHasParent(int iIndex);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDFormFieldJavaScriptAction(int iIndex, string sActionType, string sJavaScript);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDFormFieldWebLinkAction(int iIndex, string sActionType, string sLink);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDGetFormFieldAlignment(int iIndex);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDGetFormFieldAnnotFlags(int iIndex);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern double iSEDGetFormFieldBackgroundColor(int iIndex, int iColorComponent);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern double iSEDGetFormFieldBorderColor(int iIndex, int iColorComponent);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern double iSEDGetFormFieldBorderProperty(int iIndex, int iPropKey);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDGetFormFieldBorderStyle(int iIndex);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern double iSEDGetFormFieldBound(int iIndex, int iEdge);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern string iSEDGetFormFieldCaption(int iIndex);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern string iSEDGetFormFieldChildTitle(int iIndex);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDGetFormFieldChoiceType(int iIndex);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern double iSEDGetFormFieldColor(int iIndex, int iColorComponent);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDGetFormFieldComb(int iIndex);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern string iSEDGetFormFieldDefaultValue(int iIndex);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern string iSEDGetFormFieldDescription(int iIndex);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDGetFormFieldFlags(int iIndex);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern string iSEDGetFormFieldFontName(int iIndex);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern string iSEDGetFormFieldJavaScript(int iIndex, string sActionType);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDGetFormFieldKidCount(int iIndex);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDGetFormFieldMaxLen(int iIndex);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDGetFormFieldPage(int iIndex);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDGetFormFieldPrintable(int iIndex);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDGetFormFieldReadOnly(int iIndex);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDGetFormFieldRotation(int iIndex);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDGetFormFieldSubCount(int iIndex);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern string iSEDGetFormFieldSubName(int iIndex, int iSubIndex);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDGetFormFieldSubTempIndex(int iIndex, int iSubIndex);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDGetFormFieldTabOrder(int iIndex);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDGetFormFieldTextFlags(int iIndex, int iValueKey);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern double iSEDGetFormFieldTextSize(int iIndex);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern string iSEDGetFormFieldTitle(int iIndex);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDGetFormFieldType(int iIndex);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern string iSEDGetFormFieldValue(int iIndex);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern string iSEDGetFormFieldValueByTitle(string sTitle);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDGetFormFieldVisible(int iIndex);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern string iSEDGetFormFieldWebLink(int iIndex, string sActionType);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDGetFormFontCount();

        [DllImport("iSEDQuickPDF.dll")]
        private static extern string iSEDGetFormFontName(int iFontIndex);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern string iSEDGetXFAFormFieldValue(string sXFAFieldName);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDNewFormField(string sTitle, int iFieldType);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDSetFormFieldAlignment(int iIndex, int iAlignment);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDSetFormFieldAnnotFlags(int iIndex, int iNewFlags);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDSetFormFieldBackgroundColor(int iIndex, double dRed, double dGreen, double dBlue);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDSetFormFieldBackgroundColorCMYK(int iIndex, double dC, double dM, double dY, double dK);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDSetFormFieldBackgroundColorSep(int iIndex, string sColorName, double dTint);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDSetFormFieldBorderColor(int iIndex, double dRed, double dGreen, double dBlue);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDSetFormFieldBorderColorCMYK(int iIndex, double dC, double dM, double dY, double dK);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDSetFormFieldBorderColorSep(int iIndex, string sColorName, double dTint);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDSetFormFieldBorderStyle(int iIndex, double dWidth, int iStyle, double dDashOn, double dDashOff);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDSetFormFieldBounds(int iIndex, double dLeft, double dTop, double dWidth, double dHeight);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDSetFormFieldCalcOrder(int iIndex, int iOrder);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDSetFormFieldCaption(int iIndex, string sNewCaption);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDSetFormFieldCheckStyle(int iIndex, int iCheckStyle, int iPosition);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDSetFormFieldChildTitle(int iIndex, string sNewTitle);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDSetFormFieldColor(int iIndex, double dRed, double dGreen, double dBlue);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDSetFormFieldColorCMYK(int iIndex, double dC, double dM, double dY, double dK);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDSetFormFieldColorSep(int iIndex, string sColorName, double dTint);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDSetFormFieldComb(int iIndex, int iComb);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDSetFormFieldDefaultValue(int iIndex, string sNewDefaultValue);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDSetFormFieldDescription(int iIndex, string sNewValue);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDSetFormFieldFlags(int iIndex, int iNewFlags);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDSetFormFieldFont(int iIndex, int iFontIndex);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDSetFormFieldHighlightMode(int iIndex, int iNewMode);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDSetFormFieldIcon(int iIndex, int iIconType, int iCaptureID);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDSetFormFieldIconStyle(int iIndex, int iPlacement, int iScale,
            int iScaleType, int iHorizontalShift, int iVerticalShift);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDSetFormFieldMaxLen(int iIndex, int iNewMaxLen);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDSetFormFieldPage(int iIndex, int iNewPage);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDSetFormFieldPrintable(int iIndex, int iPrintable);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDSetFormFieldReadOnly(int iIndex, int iReadOnly);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDSetFormFieldRotation(int iIndex, int iAngle);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDSetFormFieldStandardFont(int iIndex, int iStandardFontID);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDSetFormFieldTabOrder(int iIndex, int iOrder);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDSetFormFieldTextFlags(int iIndex, int iMultiline,
            int iPassword, int iFileSelect, int iDoNotSpellCheck, int iDoNotScroll);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDSetFormFieldTextSize(int iIndex, double dNewTextSize);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDSetFormFieldValue(int iIndex, string sNewValue);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDSetFormFieldValueByTitle(string sTitle, string sNewValue);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDSetFormFieldVisible(int iIndex, int iVisible);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDSetNeedAppearances(int iNewValue);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDSetXFAFormFieldAccess(string sXFAFieldName, int iNewAccess);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDSetXFAFormFieldBorderColor(string sXFAFieldName, double dRed, double dGreen, double dBlue);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDSetXFAFormFieldBorderPresence(string sXFAFieldName, int iNewPresence);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDSetXFAFormFieldBorderWidth(string sXFAFieldName, double dBorderWidth);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDSetXFAFormFieldValue(string sXFAFieldName, string sNewValue);

        /// <summary>
        /// Adds a sub-item named SubName to the field at Index; GetFormFieldSubCount and
        /// GetFormFieldSubName read such items back.
        /// </summary>
        public int AddFormFieldSub(int Index, string SubName)
        {
            return iSEDAddFormFieldSub(Index, SubName);
        }

        /// <summary>
        /// FontID comes from the Fonts region; GetFormFontCount and GetFormFontName list form fonts
        /// afterwards.
        /// </summary>
        public int AddFormFont(int FontID)
        {
            return iSEDAddFormFont(FontID);
        }

        /// <summary>
        /// Deletes by Index; indexes read before the call may not match fields afterwards.
        /// </summary>
        public int DeleteFormField(int Index)
        {
            return iSEDDeleteFormField(Index);
        }

        /// <summary>
        /// Turns a Title into an Index for the index-based calls.
        /// </summary>
        public int FindFormFieldByTitle(string Title)
        {
            return iSEDFindFormFieldByTitle(Title);
        }

        /// <summary>
        /// Flattens the field at Index; the int result is passed back unchanged.
        /// </summary>
        public int FlattenFormField(int Index)
        {
            return iSEDFlattenFormField(Index);
        }

        /// <summary>
        /// Upper bound for every Index in this region.
        /// </summary>
        public int FormFieldCount()
        {
            return iSEDFormFieldCount();
        }

        /// <summary>
        /// Int result telling about the field's parent, used with GetFormFieldKidCount when walking
        /// field trees.
        /// </summary>
        public int FormFieldHasParent(int Index)
        {
            return iSEDFormFieldHasParent(Index);
        }

        /// <summary>
        /// ActionType picks the trigger and JavaScript the code; GetFormFieldJavaScript reads it
        /// back with the same ActionType.
        /// </summary>
        public int FormFieldJavaScriptAction(int Index, string ActionType, string JavaScript)
        {
            return iSEDFormFieldJavaScriptAction(Index, ActionType, JavaScript);
        }

        /// <summary>
        /// Web link counterpart of FormFieldJavaScriptAction; GetFormFieldWebLink reads it back.
        /// </summary>
        public int FormFieldWebLinkAction(int Index, string ActionType, string Link)
        {
            return iSEDFormFieldWebLinkAction(Index, ActionType, Link);
        }

        /// <summary>
        /// Alignment code, the read side of SetFormFieldAlignment.
        /// </summary>
        public int GetFormFieldAlignment(int Index)
        {
            return iSEDGetFormFieldAlignment(Index);
        }

        /// <summary>
        /// Annotation flags of the field as one int.
        /// </summary>
        public int GetFormFieldAnnotFlags(int Index)
        {
            return iSEDGetFormFieldAnnotFlags(Index);
        }

        /// <summary>
        /// ColorComponent picks one channel per call, while the setters take all channels at once.
        /// </summary>
        public double GetFormFieldBackgroundColor(int Index, int ColorComponent)
        {
            return iSEDGetFormFieldBackgroundColor(Index, ColorComponent);
        }

        /// <summary>
        /// Border colour, one component per call.
        /// </summary>
        public double GetFormFieldBorderColor(int Index, int ColorComponent)
        {
            return iSEDGetFormFieldBorderColor(Index, ColorComponent);
        }

        /// <summary>
        /// PropKey picks a border property, covering values such as width and dash that
        /// SetFormFieldBorderStyle sets together.
        /// </summary>
        public double GetFormFieldBorderProperty(int Index, int PropKey)
        {
            return iSEDGetFormFieldBorderProperty(Index, PropKey);
        }

        /// <summary>
        /// Returns only the style code, one of the values SetFormFieldBorderStyle takes.
        /// </summary>
        public int GetFormFieldBorderStyle(int Index)
        {
            return iSEDGetFormFieldBorderStyle(Index);
        }

        /// <summary>
        /// Edge picks one side per call, while SetFormFieldBounds sets all four at once.
        /// </summary>
        public double GetFormFieldBound(int Index, int Edge)
        {
            return iSEDGetFormFieldBound(Index, Edge);
        }

        /// <summary>
        /// Caption text as a string copy.
        /// </summary>
        public string GetFormFieldCaption(int Index)
        {
            return iSEDGetFormFieldCaption(Index);
        }

        /// <summary>
        /// Child title, the read side of SetFormFieldChildTitle.
        /// </summary>
        public string GetFormFieldChildTitle(int Index)
        {
            return iSEDGetFormFieldChildTitle(Index);
        }

        /// <summary>
        /// Choice type code of the field.
        /// </summary>
        public int GetFormFieldChoiceType(int Index)
        {
            return iSEDGetFormFieldChoiceType(Index);
        }

        /// <summary>
        /// Text colour of the field, one component per call.
        /// </summary>
        public double GetFormFieldColor(int Index, int ColorComponent)
        {
            return iSEDGetFormFieldColor(Index, ColorComponent);
        }

        /// <summary>
        /// Comb setting, the read side of SetFormFieldComb.
        /// </summary>
        public int GetFormFieldComb(int Index)
        {
            return iSEDGetFormFieldComb(Index);
        }

        /// <summary>
        /// Default value string.
        /// </summary>
        public string GetFormFieldDefaultValue(int Index)
        {
            return iSEDGetFormFieldDefaultValue(Index);
        }

        /// <summary>
        /// Description string of the field.
        /// </summary>
        public string GetFormFieldDescription(int Index)
        {
            return iSEDGetFormFieldDescription(Index);
        }

        /// <summary>
        /// Field flags as one int.
        /// </summary>
        public int GetFormFieldFlags(int Index)
        {
            return iSEDGetFormFieldFlags(Index);
        }

        /// <summary>
        /// Name of the font the field uses.
        /// </summary>
        public string GetFormFieldFontName(int Index)
        {
            return iSEDGetFormFieldFontName(Index);
        }

        /// <summary>
        /// Script for one ActionType on the field.
        /// </summary>
        public string GetFormFieldJavaScript(int Index, string ActionType)
        {
            return iSEDGetFormFieldJavaScript(Index, ActionType);
        }

        /// <summary>
        /// Number of children, used with FormFieldHasParent to walk field trees.
        /// </summary>
        public int GetFormFieldKidCount(int Index)
        {
            return iSEDGetFormFieldKidCount(Index);
        }

        /// <summary>
        /// Maximum length setting.
        /// </summary>
        public int GetFormFieldMaxLen(int Index)
        {
            return iSEDGetFormFieldMaxLen(Index);
        }

        /// <summary>
        /// Page the field sits on.
        /// </summary>
        public int GetFormFieldPage(int Index)
        {
            return iSEDGetFormFieldPage(Index);
        }

        /// <summary>
        /// Printable flag as an int.
        /// </summary>
        public int GetFormFieldPrintable(int Index)
        {
            return iSEDGetFormFieldPrintable(Index);
        }

        /// <summary>
        /// Read-only flag as an int.
        /// </summary>
        public int GetFormFieldReadOnly(int Index)
        {
            return iSEDGetFormFieldReadOnly(Index);
        }

        /// <summary>
        /// Rotation as an int angle.
        /// </summary>
        public int GetFormFieldRotation(int Index)
        {
            return iSEDGetFormFieldRotation(Index);
        }

        /// <summary>
        /// Count of sub-items, the bound for SubIndex in GetFormFieldSubName and
        /// GetFormFieldSubTempIndex.
        /// </summary>
        public int GetFormFieldSubCount(int Index)
        {
            return iSEDGetFormFieldSubCount(Index);
        }

        /// <summary>
        /// Name of one sub-item by Index and SubIndex.
        /// </summary>
        public string GetFormFieldSubName(int Index, int SubIndex)
        {
            return iSEDGetFormFieldSubName(Index, SubIndex);
        }

        /// <summary>
        /// Returns an int index for a sub-item, with the same two arguments as GetFormFieldSubName.
        /// </summary>
        public int GetFormFieldSubTempIndex(int Index, int SubIndex)
        {
            return iSEDGetFormFieldSubTempIndex(Index, SubIndex);
        }

        /// <summary>
        /// Tab order value, the read side of SetFormFieldTabOrder.
        /// </summary>
        public int GetFormFieldTabOrder(int Index)
        {
            return iSEDGetFormFieldTabOrder(Index);
        }

        /// <summary>
        /// Reads one text flag per call via ValueKey, whereas SetFormFieldTextFlags sets five at
        /// once.
        /// </summary>
        public int GetFormFieldTextFlags(int Index, int ValueKey)
        {
            return iSEDGetFormFieldTextFlags(Index, ValueKey);
        }

        /// <summary>
        /// Text size as a double.
        /// </summary>
        public double GetFormFieldTextSize(int Index)
        {
            return iSEDGetFormFieldTextSize(Index);
        }

        /// <summary>
        /// Title string, the key FindFormFieldByTitle and the ByTitle calls use.
        /// </summary>
        public string GetFormFieldTitle(int Index)
        {
            return iSEDGetFormFieldTitle(Index);
        }

        /// <summary>
        /// Field type code, like the FieldType given to NewFormField.
        /// </summary>
        public int GetFormFieldType(int Index)
        {
            return iSEDGetFormFieldType(Index);
        }

        /// <summary>
        /// Value by Index; GetFormFieldValueByTitle reads the same field by title.
        /// </summary>
        public string GetFormFieldValue(int Index)
        {
            return iSEDGetFormFieldValue(Index);
        }

        /// <summary>
        /// Looks up by Title in one call instead of FindFormFieldByTitle followed by
        /// GetFormFieldValue.
        /// </summary>
        public string GetFormFieldValueByTitle(string Title)
        {
            return iSEDGetFormFieldValueByTitle(Title);
        }

        /// <summary>
        /// Visibility flag as an int.
        /// </summary>
        public int GetFormFieldVisible(int Index)
        {
            return iSEDGetFormFieldVisible(Index);
        }

        /// <summary>
        /// Web link for one ActionType.
        /// </summary>
        public string GetFormFieldWebLink(int Index, string ActionType)
        {
            return iSEDGetFormFieldWebLink(Index, ActionType);
        }

        /// <summary>
        /// Bounds the FontIndex passed to GetFormFontName.
        /// </summary>
        public int GetFormFontCount()
        {
            return iSEDGetFormFontCount();
        }

        /// <summary>
        /// Name of a form font by position.
        /// </summary>
        public string GetFormFontName(int FontIndex)
        {
            return iSEDGetFormFontName(FontIndex);
        }

        /// <summary>
        /// XFA fields are addressed by name string, not by Index.
        /// </summary>
        public string GetXFAFormFieldValue(string XFAFieldName)
        {
            return iSEDGetXFAFormFieldValue(XFAFieldName);
        }

        /// <summary>
        /// Title and FieldType define the new field; its int result is returned untouched.
        /// </summary>
        public int NewFormField(string Title, int FieldType)
        {
            return iSEDNewFormField(Title, FieldType);
        }

        /// <summary>
        /// Write side of GetFormFieldAlignment.
        /// </summary>
        public int SetFormFieldAlignment(int Index, int Alignment)
        {
            return iSEDSetFormFieldAlignment(Index, Alignment);
        }

        /// <summary>
        /// NewFlags replaces the annotation flags as one int.
        /// </summary>
        public int SetFormFieldAnnotFlags(int Index, int NewFlags)
        {
            return iSEDSetFormFieldAnnotFlags(Index, NewFlags);
        }

        /// <summary>
        /// RGB background; CMYK and Sep forms follow.
        /// </summary>
        public int SetFormFieldBackgroundColor(int Index, double Red, double Green, double Blue)
        {
            return iSEDSetFormFieldBackgroundColor(Index, Red, Green, Blue);
        }

        /// <summary>
        /// CMYK background colour.
        /// </summary>
        public int SetFormFieldBackgroundColorCMYK(int Index, double C, double M, double Y, double K)
        {
            return iSEDSetFormFieldBackgroundColorCMYK(Index, C, M, Y, K);
        }

        /// <summary>
        /// Separation background colour; ColorName comes from AddSeparationColor.
        /// </summary>
        public int SetFormFieldBackgroundColorSep(int Index, string ColorName, double Tint)
        {
            return iSEDSetFormFieldBackgroundColorSep(Index, ColorName, Tint);
        }

        /// <summary>
        /// RGB border colour.
        /// </summary>
        public int SetFormFieldBorderColor(int Index, double Red, double Green, double Blue)
        {
            return iSEDSetFormFieldBorderColor(Index, Red, Green, Blue);
        }

        /// <summary>
        /// CMYK border colour.
        /// </summary>
        public int SetFormFieldBorderColorCMYK(int Index, double C, double M, double Y, double K)
        {
            return iSEDSetFormFieldBorderColorCMYK(Index, C, M, Y, K);
        }

        /// <summary>
        /// Separation border colour.
        /// </summary>
        public int SetFormFieldBorderColorSep(int Index, string ColorName, double Tint)
        {
            return iSEDSetFormFieldBorderColorSep(Index, ColorName, Tint);
        }

        /// <summary>
        /// Width, style and dash lengths are set together; GetFormFieldBorderStyle and
        /// GetFormFieldBorderProperty read them back one at a time.
        /// </summary>
        public int SetFormFieldBorderStyle(int Index, double Width, int Style, double DashOn, double DashOff)
        {
            return iSEDSetFormFieldBorderStyle(Index, Width, Style, DashOn, DashOff);
        }

        /// <summary>
        /// All four bounds at once, Left, Top, Width, Height.
        /// </summary>
        public int SetFormFieldBounds(int Index, double Left, double Top, double Width, double Height)
        {
            return iSEDSetFormFieldBounds(Index, Left, Top, Width, Height);
        }

        /// <summary>
        /// Calculation order value for the field.
        /// </summary>
        public int SetFormFieldCalcOrder(int Index, int Order)
        {
            return iSEDSetFormFieldCalcOrder(Index, Order);
        }

        /// <summary>
        /// Write side of GetFormFieldCaption.
        /// </summary>
        public int SetFormFieldCaption(int Index, string NewCaption)
        {
            return iSEDSetFormFieldCaption(Index, NewCaption);
        }

        public int SetFormFieldCheckStyle(int Index, int CheckStyle, int Position)
        {
            return iSEDSetFormFieldCheckStyle(Index, CheckStyle, Position);
        }

        /// <summary>
        /// Write side of GetFormFieldChildTitle.
        /// </summary>
        public int SetFormFieldChildTitle(int Index, string NewTitle)
        {
            return iSEDSetFormFieldChildTitle(Index, NewTitle);
        }

        /// <summary>
        /// RGB text colour of the field.
        /// </summary>
        public int SetFormFieldColor(int Index, double Red, double Green, double Blue)
        {
            return iSEDSetFormFieldColor(Index, Red, Green, Blue);
        }

        /// <summary>
        /// CMYK text colour of the field.
        /// </summary>
        public int SetFormFieldColorCMYK(int Index, double C, double M, double Y, double K)
        {
            return iSEDSetFormFieldColorCMYK(Index, C, M, Y, K);
        }

        /// <summary>
        /// Separation text colour of the field.
        /// </summary>
        public int SetFormFieldColorSep(int Index, string ColorName, double Tint)
        {
            return iSEDSetFormFieldColorSep(Index, ColorName, Tint);
        }

        /// <summary>
        /// Comb setting as an int.
        /// </summary>
        public int SetFormFieldComb(int Index, int Comb)
        {
            return iSEDSetFormFieldComb(Index, Comb);
        }

        /// <summary>
        /// Write side of GetFormFieldDefaultValue.
        /// </summary>
        public int SetFormFieldDefaultValue(int Index, string NewDefaultValue)
        {
            return iSEDSetFormFieldDefaultValue(Index, NewDefaultValue);
        }

        /// <summary>
        /// Write side of GetFormFieldDescription.
        /// </summary>
        public int SetFormFieldDescription(int Index, string NewValue)
        {
            return iSEDSetFormFieldDescription(Index, NewValue);
        }

        /// <summary>
        /// NewFlags replaces the field flags as one int.
        /// </summary>
        public int SetFormFieldFlags(int Index, int NewFlags)
        {
            return iSEDSetFormFieldFlags(Index, NewFlags);
        }

        /// <summary>
        /// FontIndex refers to the form font list that GetFormFontCount bounds.
        /// </summary>
        public int SetFormFieldFont(int Index, int FontIndex)
        {
            return iSEDSetFormFieldFont(Index, FontIndex);
        }

        /// <summary>
        /// Highlight mode code for the field.
        /// </summary>
        public int SetFormFieldHighlightMode(int Index, int NewMode)
        {
            return iSEDSetFormFieldHighlightMode(Index, NewMode);
        }

        /// <summary>
        /// CaptureID is an int from CapturePage in the Pages region.
        /// </summary>
        public int SetFormFieldIcon(int Index, int IconType, int CaptureID)
        {
            return iSEDSetFormFieldIcon(Index, IconType, CaptureID);
        }

        /// <summary>
        /// Five int layout settings, all the same type, so their order must match the extern.
        /// </summary>
        public int SetFormFieldIconStyle(int Index, int Placement, int Scale, int ScaleType, int HorizontalShift, int VerticalShift)
        {
            return iSEDSetFormFieldIconStyle(Index, Placement, Scale, ScaleType, HorizontalShift, VerticalShift);
        }

        /// <summary>
        /// Write side of GetFormFieldMaxLen.
        /// </summary>
        public int SetFormFieldMaxLen(int Index, int NewMaxLen)
        {
            return iSEDSetFormFieldMaxLen(Index, NewMaxLen);
        }

        /// <summary>
        /// Moves the field to NewPage.
        /// </summary>
        public int SetFormFieldPage(int Index, int NewPage)
        {
            return iSEDSetFormFieldPage(Index, NewPage);
        }

        /// <summary>
        /// Printable flag as an int.
        /// </summary>
        public int SetFormFieldPrintable(int Index, int Printable)
        {
            return iSEDSetFormFieldPrintable(Index, Printable);
        }

        /// <summary>
        /// Read-only flag as an int.
        /// </summary>
        public int SetFormFieldReadOnly(int Index, int ReadOnly)
        {
            return iSEDSetFormFieldReadOnly(Index, ReadOnly);
        }

        /// <summary>
        /// Angle forwarded as an int.
        /// </summary>
        public int SetFormFieldRotation(int Index, int Angle)
        {
            return iSEDSetFormFieldRotation(Index, Angle);
        }

        /// <summary>
        /// Standard font by int ID, instead of a form font index.
        /// </summary>
        public int SetFormFieldStandardFont(int Index, int StandardFontID)
        {
            return iSEDSetFormFieldStandardFont(Index, StandardFontID);
        }

        /// <summary>
        /// Write side of GetFormFieldTabOrder.
        /// </summary>
        public int SetFormFieldTabOrder(int Index, int Order)
        {
            return iSEDSetFormFieldTabOrder(Index, Order);
        }

        /// <summary>
        /// Five flags in one call, each an int, in this exact order.
        /// </summary>
        public int SetFormFieldTextFlags(int Index, int Multiline, int Password, int FileSelect, int DoNotSpellCheck, int DoNotScroll)
        {
            return iSEDSetFormFieldTextFlags(Index, Multiline, Password, FileSelect, DoNotSpellCheck, DoNotScroll);
        }

        /// <summary>
        /// Text size as a double.
        /// </summary>
        public int SetFormFieldTextSize(int Index, double NewTextSize)
        {
            return iSEDSetFormFieldTextSize(Index, NewTextSize);
        }

        /// <summary>
        /// Value by Index; SetFormFieldValueByTitle does the same by title.
        /// </summary>
        public int SetFormFieldValue(int Index, string NewValue)
        {
            return iSEDSetFormFieldValue(Index, NewValue);
        }

        /// <summary>
        /// Title and value in one call, with no Index lookup.
        /// </summary>
        public int SetFormFieldValueByTitle(string Title, string NewValue)
        {
            return iSEDSetFormFieldValueByTitle(Title, NewValue);
        }

        /// <summary>
        /// Visibility as an int flag.
        /// </summary>
        public int SetFormFieldVisible(int Index, int Visible)
        {
            return iSEDSetFormFieldVisible(Index, Visible);
        }

        /// <summary>
        /// Document-wide setting, since no field Index is passed.
        /// </summary>
        public int SetNeedAppearances(int NewValue)
        {
            return iSEDSetNeedAppearances(NewValue);
        }

        /// <summary>
        /// XFA access by field name.
        /// </summary>
        public int SetXFAFormFieldAccess(string XFAFieldName, int NewAccess)
        {
            return iSEDSetXFAFormFieldAccess(XFAFieldName, NewAccess);
        }

        /// <summary>
        /// RGB border colour of an XFA field.
        /// </summary>
        public int SetXFAFormFieldBorderColor(string XFAFieldName, double Red, double Green, double Blue)
        {
            return iSEDSetXFAFormFieldBorderColor(XFAFieldName, Red, Green, Blue);
        }

        /// <summary>
        /// Border presence code of an XFA field.
        /// </summary>
        public int SetXFAFormFieldBorderPresence(string XFAFieldName, int NewPresence)
        {
            return iSEDSetXFAFormFieldBorderPresence(XFAFieldName, NewPresence);
        }

        /// <summary>
        /// Border width as a double.
        /// </summary>
        public int SetXFAFormFieldBorderWidth(string XFAFieldName, double BorderWidth)
        {
            return iSEDSetXFAFormFieldBorderWidth(XFAFieldName, BorderWidth);
        }

        /// <summary>
        /// Write side of GetXFAFormFieldValue.
        /// </summary>
        public int SetXFAFormFieldValue(string XFAFieldName, string NewValue)
        {
            return iSEDSetXFAFormFieldValue(XFAFieldName, NewValue);
        }
#endregion

        #region Miscellaneous
        /// <summary>
        /// Miscellaneous imports cover buffers, temporary paths, error codes and library status;
        /// several of them affect or report on other calls rather than documents.
        /// </summary>
        [DllImport("iSEDQuickPDF.dll")]
        private static extern string iSEDBeginBuffer(int iBufferLength);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern string iSEDGetTempPath();

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDLastErrorCode();

        [DllImport("iSEDQuickPDF.dll")]
        private static extern string iSEDLibraryVersion();

        [DllImport("iSEDQuickPDF.dll")]
        private static extern string iSEDLicenseInfo();

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDSetTempFile(string sFileName);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDSetTempPath(string sNewPath);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDStoreBuffer(string sNewData, int iDataLength);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDStringResultLength();

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDTestTempPath();

        [DllImport("iSEDQuickPDF.dll")]
        private static extern string iSEDToPDFUnicode(string sInput);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDUnlockKey(string sRegKey);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDUnlocked();

        /// <summary>
        /// BufferLength goes as an int and a string comes back.
        /// </summary>
        public string BeginBuffer(int BufferLength)
        {
            return iSEDBeginBuffer(BufferLength);
        }

        /// <summary>
        /// Read side of SetTempPath.
        /// </summary>
        public string GetTempPath()
        {
            return iSEDGetTempPath();
        }

        /// <summary>
        /// The DllImports do not set SetLastError, so this call, not Marshal.GetLastWin32Error, is
        /// where native error codes are read after a failed call.
        /// </summary>
        public int LastErrorCode()
        {
            return iSEDLastErrorCode();
        }

        /// <summary>
        /// Version text as a string copy.
        /// </summary>
        public string LibraryVersion()
        {
            return iSEDLibraryVersion();
        }

        /// <summary>
        /// License text as a string copy.
        /// </summary>
        public string LicenseInfo()
        {
            return iSEDLicenseInfo();
        }

        /// <summary>
        /// FileName is forwarded unchanged.
        /// </summary>
        public int SetTempFile(string FileName)
        {
            return iSEDSetTempFile(FileName);
        }

        /// <summary>
        /// Write side of GetTempPath; TestTempPath checks the path.
        /// </summary>
        public int SetTempPath(string NewPath)
        {
            return iSEDSetTempPath(NewPath);
        }

        /// <summary>
        /// DataLength is supplied separately from NewData and forwarded as given.
        /// </summary>
        public int StoreBuffer(string NewData, int DataLength)
        {
            return iSEDStoreBuffer(NewData, DataLength);
        }

        /// <summary>
        /// Takes no arguments, so it reports on an earlier string result held natively.
        /// </summary>
        public int StringResultLength()
        {
            return iSEDStringResultLength();
        }

        /// <summary>
        /// Checks the temp path set by SetTempPath.
        /// </summary>
        public int TestTempPath()
        {
            return iSEDTestTempPath();
        }

        /// <summary>
        /// Converts Input through the native side and returns a managed copy.
        /// </summary>
        public string ToPDFUnicode(string Input)
        {
            return iSEDToPDFUnicode(Input);
        }

        /// <summary>
        /// RegKey is forwarded unchanged; Unlocked reports the outcome.
        /// </summary>
        public int UnlockKey(string RegKey)
        {
            return iSEDUnlockKey(RegKey);
        }

        /// <summary>
        /// Read side of UnlockKey's effect.
        /// </summary>
        public int Unlocked()
        {
            return iSEDUnlocked();
        }
        #endregion


        #region Raster Images
        /// <summary>
        /// Each Add image call returns an int that SelectImage, ReplaceImage and
        /// SetImageMaskFromImage take. The draw calls in Graphics - Images use whichever image was
        /// selected.
        /// </summary>
        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDAddBMPImageFromFile(string sFileName);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDAddBMPImageFromString(string sSource, int iLength);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDAddImageFromFile(string sFileName, int iOptions);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDAddImageFromFileOffset(string sFileName, int iOffset, int iDataLength, int iOptions);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDAddImageFromString(string sSource, int iLength, int iOptions);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDAddJPEGImageFromFile(string sFileName);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDAddJPEGImageFromString(string sSource, int iLength);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDAddTIFFImageFromFile(string sFileName, int iPage);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDAddTIFFImageFromString(string sSource, int iLength, int iPage);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDCompressImages(int iCompress);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDFindImages();

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDGetImagePageCount(string sFileName);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDImageCount();

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDImageFillColor();

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDImageHeight();

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDImageHorizontalResolution();

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDImageID(int iIndex);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDImageResolutionUnits();

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDImageType();

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDImageVerticalResolution();

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDImageWidth();

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDReplaceImage(int iOriginalImageID, int iNewImageID);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDReverseImage(int iReset);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDSaveImageToFile(string sFileName);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDSelectImage(int iImageID);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDSelectedImage();

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDSetImageAsMask(int iMaskType);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDSetImageMask(double dFromRed, double dFromGreen, double dFromBlue,
            double dToRed, double dToGreen, double dToBlue);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDSetImageMaskCMYK(double dFromC, double dFromM, double dFromY, double dFromK,
            double dToC, double dToM, double dToY, double dToK);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDSetImageMaskFromImage(int iImageID);

        /// <summary>
        /// Loads a BMP from a path.
        /// </summary>
        public int AddBMPImageFromFile(string FileName)
        {
            return iSEDAddBMPImageFromFile(FileName);
        }

        /// <summary>
        /// Length is supplied separately from Source.
        /// </summary>
        public int AddBMPImageFromString(string Source, int Length)
        {
            return iSEDAddBMPImageFromString(Source, Length);
        }

        /// <summary>
        /// Options int is forwarded unchanged.
        /// </summary>
        public int AddImageFromFile(string FileName, int Options)
        {
            return iSEDAddImageFromFile(FileName, Options);
        }

        /// <summary>
        /// Offset and DataLength select part of the file.
        /// </summary>
        public int AddImageFromFileOffset(string FileName, int Offset, int DataLength, int Options)
        {
            return iSEDAddImageFromFileOffset(FileName, Offset, DataLength, Options);
        }

        /// <summary>
        /// Format-neutral string loader with Length and Options.
        /// </summary>
        public int AddImageFromString(string Source, int Length, int Options)
        {
            return iSEDAddImageFromString(Source, Length, Options);
        }

        /// <summary>
        /// Loads a JPEG from a path.
        /// </summary>
        public int AddJPEGImageFromFile(string FileName)
        {
            return iSEDAddJPEGImageFromFile(FileName);
        }

        /// <summary>
        /// JPEG from a string with a caller-supplied Length.
        /// </summary>
        public int AddJPEGImageFromString(string Source, int Length)
        {
            return iSEDAddJPEGImageFromString(Source, Length);
        }

        /// <summary>
        /// Page picks which TIFF page to load; GetImagePageCount gives the count.
        /// </summary>
        public int AddTIFFImageFromFile(string FileName, int Page)
        {
            return iSEDAddTIFFImageFromFile(FileName, Page);
        }

        /// <summary>
        /// String form of AddTIFFImageFromFile.
        /// </summary>
        public int AddTIFFImageFromString(string Source, int Length, int Page)
        {
            return iSEDAddTIFFImageFromString(Source, Length, Page);
        }

        /// <summary>
        /// Compress is an int flag.
        /// </summary>
        public int CompressImages(int Compress)
        {
            return iSEDCompressImages(Compress);
        }

        /// <summary>
        /// Scans images already in the document, after which ImageCount and ImageID enumerate them.
        /// </summary>
        public int FindImages()
        {
            return iSEDFindImages();
        }

        /// <summary>
        /// Page count of an image file, the bound for Page in the TIFF loaders.
        /// </summary>
        public int GetImagePageCount(string FileName)
        {
            return iSEDGetImagePageCount(FileName);
        }

        /// <summary>
        /// Bounds the Index passed to ImageID.
        /// </summary>
        public int ImageCount()
        {
            return iSEDImageCount();
        }

        /// <summary>
        /// Int fill colour value of the selected image.
        /// </summary>
        public int ImageFillColor()
        {
            return iSEDImageFillColor();
        }

        /// <summary>
        /// The image property getters here take no ID, so they report on the selected image.
        /// </summary>
        public int ImageHeight()
        {
            return iSEDImageHeight();
        }

        /// <summary>
        /// Horizontal resolution of the selected image.
        /// </summary>
        public int ImageHorizontalResolution()
        {
            return iSEDImageHorizontalResolution();
        }

        /// <summary>
        /// Turns a list position into an image ID for SelectImage.
        /// </summary>
        public int ImageID(int Index)
        {
            return iSEDImageID(Index);
        }

        /// <summary>
        /// Units code for the resolution getters.
        /// </summary>
        public int ImageResolutionUnits()
        {
            return iSEDImageResolutionUnits();
        }

        /// <summary>
        /// Type code of the selected image.
        /// </summary>
        public int ImageType()
        {
            return iSEDImageType();
        }

        /// <summary>
        /// Vertical resolution of the selected image.
        /// </summary>
        public int ImageVerticalResolution()
        {
            return iSEDImageVerticalResolution();
        }

        /// <summary>
        /// Width of the selected image.
        /// </summary>
        public int ImageWidth()
        {
            return iSEDImageWidth();
        }

        /// <summary>
        /// Both arguments are image IDs.
        /// </summary>
        public int ReplaceImage(int OriginalImageID, int NewImageID)
        {
            return iSEDReplaceImage(OriginalImageID, NewImageID);
        }

        /// <summary>
        /// Reset is an int flag.
        /// </summary>
        public int ReverseImage(int Reset)
        {
            return iSEDReverseImage(Reset);
        }

        /// <summary>
        /// Saves the selected image to FileName.
        /// </summary>
        public int SaveImageToFile(string FileName)
        {
            return iSEDSaveImageToFile(FileName);
        }

        /// <summary>
        /// Sets which image the parameterless image calls and draws use.
        /// </summary>
        public int SelectImage(int ImageID)
        {
            return iSEDSelectImage(ImageID);
        }

        /// <summary>
        /// Read side of SelectImage.
        /// </summary>
        public int SelectedImage()
        {
            return iSEDSelectedImage();
        }

        /// <summary>
        /// MaskType is an int code.
        /// </summary>
        public int SetImageAsMask(int MaskType)
        {
            return iSEDSetImageAsMask(MaskType);
        }

        /// <summary>
        /// Two RGB triples, from and to, set a colour range.
        /// </summary>
        public int SetImageMask(double FromRed, double FromGreen, double FromBlue, double ToRed, double ToGreen, double ToBlue)
        {
            return iSEDSetImageMask(FromRed, FromGreen, FromBlue, ToRed, ToGreen, ToBlue);
        }

        /// <summary>
        /// CMYK form with two four-component sets.
        /// </summary>
        public int SetImageMaskCMYK(double FromC, double FromM, double FromY, double FromK,
            double ToC, double ToM, double ToY, double ToK)
        {
            return iSEDSetImageMaskCMYK(FromC, FromM, FromY, FromK, ToC, ToM, ToY, ToK);
        }

        /// <summary>
        /// ImageID names the image used as the mask.
        /// </summary>
        public int SetImageMaskFromImage(int ImageID)
        {
            return iSEDSetImageMaskFromImage(ImageID);
        }
#endregion


        #region Layers
        /// <summary>
        /// Layer calls mostly act on the selected layer; SelectLayer sets it and LayerCount bounds
        /// the choice.
        /// </summary>
        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDCombineLayers();

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDDeleteLayer();

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDEditableLayer();

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDEncapsulateLayer();

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDLayerCount();

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDLayerSafe();

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDMoveLayer(int iFromPosition, int iToPosition);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDNewLayer();

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDRemoveSharedLayers();

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDSelectLayer(int iNewLayer);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDUseUnsafeLayers(int iSafetyLevel);

        /// <summary>
        /// Allows disabling certain safety checks associated with PDF layered content, thereby
        /// enabling the creation of stacked layers which retain a certain degree of editability,
        /// at the expense of a lowered level of long-term document stability.
        /// </summary>
        /// <param name="SafetyLevel">Specifies the safety threshold to be applied to layered content.</param>
        /// <returns>Returns an integer value of TRUE (1) if successful, or a negative error code if not.</returns>
        public int UseUnsafeLayers(int SafetyLevel)
        {
            // SafetyLevel is forwarded as an int.
            return iSEDUseUnsafeLayers( SafetyLevel);
        }

        /// <summary>
        /// No arguments; the native side decides which layers are combined.
        /// </summary>
        public int CombineLayers()
        {
            return iSEDCombineLayers();
        }

        /// <summary>
        /// Deletes the selected layer.
        /// </summary>
        public int DeleteLayer()
        {
            return iSEDDeleteLayer();
        }

        /// <summary>
        /// Int result about the selected layer.
        /// </summary>
        public int EditableLayer()
        {
            return iSEDEditableLayer();
        }

        /// <summary>
        /// Acts on the selected layer.
        /// </summary>
        public int EncapsulateLayer()
        {
            return iSEDEncapsulateLayer();
        }

        /// <summary>
        /// Bounds the values passed to SelectLayer and MoveLayer.
        /// </summary>
        public int LayerCount()
        {
            return iSEDLayerCount();
        }

        /// <summary>
        /// Int result about the selected layer.
        /// </summary>
        public int LayerSafe()
        {
            return iSEDLayerSafe();
        }

        /// <summary>
        /// FromPosition and ToPosition are both positions in the layer list.
        /// </summary>
        public int MoveLayer(int FromPosition, int ToPosition)
        {
            return iSEDMoveLayer(FromPosition, ToPosition);
        }

        /// <summary>
        /// Creates a layer; its int result is returned unchanged.
        /// </summary>
        public int NewLayer()
        {
            return iSEDNewLayer();
        }

        /// <summary>
        /// No arguments; the native side decides which layers are shared.
        /// </summary>
        public int RemoveSharedLayers()
        {
            return iSEDRemoveSharedLayers();
        }

        /// <summary>
        /// Sets which layer the parameterless layer calls use.
        /// </summary>
        public int SelectLayer(int NewLayer)
        {
            return iSEDSelectLayer(NewLayer);
        }
#endregion


        #region Optional Content
        /// <summary>
        /// Optional content groups are referred to by int ID; the ID returned by
        /// NewOptionalContentGroup is what the other calls here take.
        /// </summary>
        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDDeleteOptionalContentGroup(int iOptionalContentGroupID);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDGetOptionalContentGroupID(int iIndex);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern string iSEDGetOptionalContentGroupName(int iOptionalContentGroupID);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDNewOptionalContentGroup(string sGroupName);

        /// <summary>
        /// Creates a new PDF 1.5 Optional Content Group within the PDF active document. 
        /// Any group newly created in this way starts off as 'visible' by default, and 
        /// must subsequently be marked up using the command SEDAssignOCGToObject, 
        /// allowing all parts of the content that it contains to become togglable.
        /// </summary>
        /// <param name="GroupName">Specifies the human-readable name to be assigned to the 
        /// new optional content group.</param>
        /// <returns>Returns a numerical value identifying the newly created optional 
        /// content group if successful, or a negative error code otherwise.</returns>
        public int NewOptionalContentGroup(string GroupName)
        {
            // The GroupName string goes through unchanged and the new ID comes back untouched.
            return iSEDNewOptionalContentGroup(GroupName);
        }

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDOptionalContentGroupCount();

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDSetCapturedPageOptional(int iCaptureID, int iOptionalContentGroupID);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDSetFormFieldOptional(int iIndex, int iOptionalContentGroupID);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDSetImageOptional(int iOptionalContentGroupID);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDSetLayerOptional(int iOptionalContentGroupID);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDSetOptionalContentGroupVisible(int iOptionalContentGroupID, int iVisible);

        /// <summary>
        /// Alters the visible status of a currently-defined optional content group. 
        /// Changes to optional content group visibility like this only persist within 
        /// the current library instance and are not saved in the active PDF document.
        /// </summary>
        /// <param name="OptionalContentGroupID">Specifies the numerical ID of the 
        /// optional content group to be modified.</param>
        /// <param name="Visible">Sets whether contents of the identified optional 
        /// content group are (after this call) to be visible/drawn in the current 
        /// library instance (non-zero) or invisible/not drawn in the current library 
        /// instance (zero).</param>
        /// <returns>Returns an integer value of TRUE (1) if successful, or a negative error code otherwise.</returns>
        public int SetOptionalContentGroupVisible(int OptionalContentGroupID, int Visible)
        {
            // Both arguments are ints and the result comes back without inspection.
            return iSEDSetOptionalContentGroupVisible(OptionalContentGroupID,  Visible);
        }

        /// <summary>
        /// Deletes by ID.
        /// </summary>
        public int DeleteOptionalContentGroup(int OptionalContentGroupID)
        {
            return iSEDDeleteOptionalContentGroup(OptionalContentGroupID);
        }

        /// <summary>
        /// Turns a list position into a group ID.
        /// </summary>
        public int GetOptionalContentGroupID(int Index)
        {
            return iSEDGetOptionalContentGroupID(Index);
        }

        /// <summary>
        /// Name of a group by ID.
        /// </summary>
        public string GetOptionalContentGroupName(int OptionalContentGroupID)
        {
            return iSEDGetOptionalContentGroupName(OptionalContentGroupID);
        }

        /// <summary>
        /// Bounds the Index passed to GetOptionalContentGroupID.
        /// </summary>
        public int OptionalContentGroupCount()
        {
            return iSEDOptionalContentGroupCount();
        }

        /// <summary>
        /// CaptureID comes from CapturePage in the Pages region.
        /// </summary>
        public int SetCapturedPageOptional(int CaptureID, int OptionalContentGroupID)
        {
            return iSEDSetCapturedPageOptional(CaptureID, OptionalContentGroupID);
        }

        /// <summary>
        /// Index is a form field index from the Forms region.
        /// </summary>
        public int SetFormFieldOptional(int Index, int OptionalContentGroupID)
        {
            return iSEDSetFormFieldOptional(Index, OptionalContentGroupID);
        }

        /// <summary>
        /// Applies to the selected image, since no image ID is passed.
        /// </summary>
        public int SetImageOptional(int OptionalContentGroupID)
        {
            return iSEDSetImageOptional(OptionalContentGroupID);
        }

        /// <summary>
        /// Applies to the selected layer.
        /// </summary>
        public int SetLayerOptional(int OptionalContentGroupID)
        {
            return iSEDSetLayerOptional(OptionalContentGroupID);
        }
        #endregion


        #region Outlines
        /// <summary>
        /// Outlines are referred to by int IDs; walks feed each returned ID into the next
        /// navigation call.
        /// </summary>
        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDCloseOutline(int iOutlineID);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDGetFirstChildOutline(int iOutlineID);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDGetFirstOutline();

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDGetNextOutline(int iOutlineID);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDGetOutlineDest(int iOutlineID);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern string iSEDGetOutlineOpenFile(int iOutlineID);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDGetOutlinePage(int iOutlineID);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern string iSEDGetOutlineWebLink(int iOutlineID);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDGetParentOutline(int iOutlineID);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDGetPrevOutline(int iOutlineID);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDMoveOutlineAfter(int iOutlineID, int iSiblingID);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDMoveOutlineBefore(int iOutlineID, int iSiblingID);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDNewOutline(int iParent, string sTitle, int iDestPage, double dDestPosition);

        /// <summary>
        /// Changes the parent-child relationship of a bookmark. This sample code is for specifying a child bookmark.
        /// </summary>
        /// <param name="OutlineID">Specifies the bookmark ID to be moved, which must have been returned
        /// from the SEDNewOutline function earlier in the program execution.</param>
        /// <param name="SiblingID">Specifies the ID of the bookmark that is to be a sibling of the bookmark moved with SEDMoveOutlineAfter, 
        /// which must have been returned from the SEDNewOutline function earlier in the program execution.</param>
        /// <returns>Returns an integer value of TRUE (1) if the bookmark was moved successfully, or a negative error value otherwise.</returns>
        public int MoveOutlineAfter(int OutlineID, int SiblingID)
        {
            // Both IDs are outline IDs and the int result comes back untouched.
            return iSEDMoveOutlineAfter( OutlineID,  SiblingID);           
        }

        /// <summary>
        /// Changes the parent-child relationship of a bookmark. This sample code is for specifying a parent bookmark.
        /// </summary>
        /// <param name="OutlineID">Specifies the bookmark ID to be moved, which must have been returned from the SEDNewOutline function earlier in the program execution.</param>
        /// <param name="SiblingID">Specifies the ID of the bookmark that will become a sibling of the bookmark moved with SEDMoveOutlineBefore, which must have been returned from the SEDNewOutline function earlier in the program execution.</param>
        /// <returns>Returns an integer value of TRUE (1) if the bookmark was moved successfully, or a negative error value otherwise.</returns>
        public int MoveOutlineBefore(int OutlineID, int SiblingID)
        {
            // Same two arguments as MoveOutlineAfter, with the other position relative to the
            // sibling.
            return iSEDMoveOutlineBefore( OutlineID,  SiblingID);           
        }

        /// <summary>
        /// Created a new child bookmark
        /// </summary>
        /// <param name="Parent">Specifies the ID of the outline that will be the parent 
        /// of the one being created, obtained by using one of the following functions: 
        /// SEDGetOutlineDest, SEDGetOutlineOpenFile, SEDGetOutlinePage, SEDGetOutlineWebLink. 
        /// Parent should be set to 0 if the new outline is to be a root outline entry.</param>
        /// <param name="Title">Specifies the title of the new outline entry.</param>
        /// <param name="DestPage">Specifies the page number of the target PDF document for this link, if necessary.</param>
        /// <param name="DestPosition">Specifies the distance between the top edge of the new target page and the top edge of the window.</param>
        /// <returns>Returns an integer ID that uniquely identifies the created outline entry if successful, or a negative error code otherwise.</returns>
        public int NewOutline(int Parent, string Title, int DestPage, double DestPosition)
        {
            // Arguments go through in declaration order; the new ID is what the Set and Get
            // outline calls take.
            return iSEDNewOutline( Parent,  Title,  DestPage,  DestPosition);           
        }

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDNewStaticOutline(int iParent, string sTitle);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDOpenOutline(int iOutlineID);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDOutlineCount();

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDOutlineID(int iIndex);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern string iSEDOutlineTitle(int iOutlineID);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDRemoveOutline(int iOutlineID);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDSetOutlineColor(int iOutlineID, double dRed, double dGreen, double dBlue);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDSetOutlineDestination(int iOutlineID, int iDestPage, double dDestPosition);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDSetOutlineDestinationZoom(int iOutlineID, int iDestPage, double dDestPosition,
            int iZoom);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDSetOutlineJavaScript(int iOutlineID, string sJavaScript);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDSetOutlineOpenFile(int iOutlineID, string sFileName);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDSetOutlineStyle(int iOutlineID, int iSetItalic, int iSetBold);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDSetOutlineTitle(int iOutlineID, string sNewTitle);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDSetOutlineWebLink(int iOutlineID, string sLink);

        /// <summary>
        /// Collapses the outline entry; OpenOutline reverses it.
        /// </summary>
        public int CloseOutline(int OutlineID)
        {
            return iSEDCloseOutline(OutlineID);
        }

        /// <summary>
        /// Descends one level; GetNextOutline then walks siblings.
        /// </summary>
        public int GetFirstChildOutline(int OutlineID)
        {
            return iSEDGetFirstChildOutline(OutlineID);
        }

        /// <summary>
        /// Start of a walk over the outline tree.
        /// </summary>
        public int GetFirstOutline()
        {
            return iSEDGetFirstOutline();
        }

        /// <summary>
        /// Next sibling of OutlineID.
        /// </summary>
        public int GetNextOutline(int OutlineID)
        {
            return iSEDGetNextOutline(OutlineID);
        }

        /// <summary>
        /// Its int result is a destination ID for GetDestPage, GetDestType and GetDestValue.
        /// </summary>
        public int GetOutlineDest(int OutlineID)
        {
            return iSEDGetOutlineDest(OutlineID);
        }

        /// <summary>
        /// File target of the entry, as a string copy.
        /// </summary>
        public string GetOutlineOpenFile(int OutlineID)
        {
            return iSEDGetOutlineOpenFile(OutlineID);
        }

        /// <summary>
        /// Page target of the entry.
        /// </summary>
        public int GetOutlinePage(int OutlineID)
        {
            return iSEDGetOutlinePage(OutlineID);
        }

        /// <summary>
        /// Web target of the entry.
        /// </summary>
        public string GetOutlineWebLink(int OutlineID)
        {
            return iSEDGetOutlineWebLink(OutlineID);
        }

        /// <summary>
        /// Moves a walk back up one level.
        /// </summary>
        public int GetParentOutline(int OutlineID)
        {
            return iSEDGetParentOutline(OutlineID);
        }

        /// <summary>
        /// Previous sibling of OutlineID.
        /// </summary>
        public int GetPrevOutline(int OutlineID)
        {
            return iSEDGetPrevOutline(OutlineID);
        }

        /// <summary>
        /// Creates an entry with no destination; only a Parent and Title are passed.
        /// </summary>
        public int NewStaticOutline(int Parent, string Title)
        {
            return iSEDNewStaticOutline(Parent, Title);
        }

        /// <summary>
        /// Expands the entry, the reverse of CloseOutline.
        /// </summary>
        public int OpenOutline(int OutlineID)
        {
            return iSEDOpenOutline(OutlineID);
        }

        /// <summary>
        /// Bounds the Index passed to OutlineID.
        /// </summary>
        public int OutlineCount()
        {
            return iSEDOutlineCount();
        }

        /// <summary>
        /// Turns a list position into an outline ID.
        /// </summary>
        public int OutlineID(int Index)
        {
            return iSEDOutlineID(Index);
        }

        /// <summary>
        /// Title string of the entry.
        /// </summary>
        public string OutlineTitle(int OutlineID)
        {
            return iSEDOutlineTitle(OutlineID);
        }

        /// <summary>
        /// Removes the entry by ID.
        /// </summary>
        public int RemoveOutline(int OutlineID)
        {
            return iSEDRemoveOutline(OutlineID);
        }

        /// <summary>
        /// RGB colour of the entry.
        /// </summary>
        public int SetOutlineColor(int OutlineID, double Red, double Green, double Blue)
        {
            return iSEDSetOutlineColor(OutlineID, Red, Green, Blue);
        }

        /// <summary>
        /// Page and position target, like NewOutline's last two arguments.
        /// </summary>
        public int SetOutlineDestination(int OutlineID, int DestPage, double DestPosition)
        {
            return iSEDSetOutlineDestination(OutlineID, DestPage, DestPosition);
        }

        /// <summary>
        /// Adds a Zoom int to SetOutlineDestination.
        /// </summary>
        public int SetOutlineDestinationZoom(int OutlineID, int DestPage, double DestPosition, int Zoom)
        {
            return iSEDSetOutlineDestinationZoom(OutlineID, DestPage, DestPosition, Zoom);
        }

        /// <summary>
        /// JavaScript target of the entry.
        /// </summary>
        public int SetOutlineJavaScript(int OutlineID, string JavaScript)
        {
            return iSEDSetOutlineJavaScript(OutlineID, JavaScript);
        }

        /// <summary>
        /// File target of the entry.
        /// </summary>
        public int SetOutlineOpenFile(int OutlineID, string FileName)
        {
            return iSEDSetOutlineOpenFile(OutlineID, FileName);
        }

        /// <summary>
        /// SetItalic and SetBold are int flags.
        /// </summary>
        public int SetOutlineStyle(int OutlineID, int SetItalic, int SetBold)
        {
            return iSEDSetOutlineStyle(OutlineID, SetItalic, SetBold);
        }

        /// <summary>
        /// Write side of OutlineTitle.
        /// </summary>
        public int SetOutlineTitle(int OutlineID, string NewTitle)
        {
            return iSEDSetOutlineTitle(OutlineID, NewTitle);
        }

        /// <summary>
        /// Write side of GetOutlineWebLink.
        /// </summary>
        public int SetOutlineWebLink(int OutlineID, string Link)
        {
            return iSEDSetOutlineWebLink(OutlineID, Link);
        }
#endregion


        #region Pages
        /// <summary>
        /// Page calls without a page argument act on the selected page; SelectPage sets it and
        /// PageCount bounds it.
        /// </summary>
        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDAddPageLabels(int iStart, int iStyle, int iOffset, string sPrefix);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDCapturePage(int iPage);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDCapturePageEx(int iPage, int iOptions);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDClearPageLabels();

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDClonePages(int iStartPage, int iEndPage, int iRepeatCount);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDCopyPageRanges(int iDocumentID, string sRangeList);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDDeletePages(int iStartPage, int iPageCount);

        /// <summary>
        /// Deletes a sequentially numbered set of pages from the document.
        /// </summary>
        /// <param name="StartPage">Specifies the page number of the first page to be deleted.</param>
        /// <param name="PageCount">Specifies the number of pages to be deleted.</param>
        /// <returns>Returns a nonzero result on success, or zero on error (or a negative error code in 32-bit OCX mode).</returns>
        public int DeletePages(int StartPage, int PageCount)
        {
            // StartPage and PageCount are forwarded unchecked.
            return iSEDDeletePages(StartPage, PageCount);
        }

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDDrawCapturedPage(int iCaptureID, double dLeft, double dTop,
            double dWidth, double dHeight);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDDrawRotatedCapturedPage(int iCaptureID, double dLeft, double dBottom,
            double dWidth, double dHeight, double dAngle);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDExtractPageRanges(string sRangeList);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDExtractPages(int iStartPage, int iPageCount);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern double iSEDGetPageBox(int iBoxType, int iDimension);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern string iSEDGetPageContent();

        [DllImport("iSEDQuickPDF.dll")]
        private static extern string iSEDGetPageJavaScript(string sActionType);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern string iSEDGetPageLabel(int iPage);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern string iSEDGetPageText(int iExtractOptions);

        /// <summary>
        /// Returns the text of a label associated with a specified page.
        /// </summary>
        /// <param name="Page">Specifies the page number for which label information 
        /// should be obtained. This is always a number in the range 1..? (where ? = 
        /// the total number of physical pages within the document).</param>
        /// <returns>Returns the page label string, or an empty string on error. 
        /// Use SEDLastErrorCode to retrieve the error code; possible values include:
        /// PE_NEGATIVEARG 	A specified argument must be a non-zero positive value.</returns>
        public string GetPageLabel(int Page)
        {
            // Page is forwarded as an int unchanged.
            return iSEDGetPageLabel(Page);
        }

        /// <summary>
        /// Returns all text appearing on the current page as a string.
        /// </summary>
        /// <param name="ExtractOptions">Defines how text extraction should be done.</param>
        /// <returns>Returns a result, or an empty string on error. Use SEDLastErrorCode to retrieve the error code.</returns>
        public string GetPageText(int ExtractOptions)
        {
            // Reads the selected page, since no page number is passed.
            return iSEDGetPageText( ExtractOptions);           
        }

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDHasPageBox(int iBoxType);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDHidePage();

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDInsertPages(int iStartPage, int iPageCount);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDMovePage(int iNewPosition);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDNewPage();

        /// <summary>
        /// Creates a new empty PDF page positioned at the end of the document. 
        /// </summary>
        /// <returns>Returns a non-zero value if successful, or a negative error 
        /// code otherwise. </returns>
        public int NewPage()
        {
            // Takes no arguments and returns the native int untouched.
            return iSEDNewPage();
        }

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDNewPages(int iPageCount);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDPageCount();

        [DllImport("iSEDQuickPDF.dll")]
        private static extern double iSEDPageHeight();

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDPageJavaScriptAction(string sActionType, string sJavaScript);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDPageRotation();

        [DllImport("iSEDQuickPDF.dll")]
        private static extern double iSEDPageWidth();

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDReplaceTag(string sTag, string sNewValue);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDRotatePage(int iPageRotation);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDSelectPage(int iPageNumber);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDSelectedPage();

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDSetCropBox(double dLeft, double dTop, double dWidth, double dHeight);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDSetPageContent(string sNewContent);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDSetPageDimensions(double dNewPageWidth, double dNewPageHeight);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDSetPageSize(string sPaperName);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDSetPageThumbnail();

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDSetPageTransparencyGroup(int CS, int Isolate, int Knockout);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDSplitPageText(int iOptions);

        /// <summary>
        /// Start, Style, Offset and Prefix together define a labelling run.
        /// </summary>
        public int AddPageLabels(int Start, int Style, int Offset, string Prefix)
        {
            return iSEDAddPageLabels(Start, Style, Offset, Prefix);
        }

        /// <summary>
        /// Returns a capture ID for DrawCapturedPage, SetFormFieldIcon and SetCapturedPageOptional.
        /// </summary>
        public int CapturePage(int Page)
        {
            return iSEDCapturePage(Page);
        }

        /// <summary>
        /// CapturePage with an Options int forwarded.
        /// </summary>
        public int CapturePageEx(int Page, int Options)
        {
            return iSEDCapturePageEx(Page, Options);
        }

        /// <summary>
        /// Clears all page labels, since no range is passed.
        /// </summary>
        public int ClearPageLabels()
        {
            return iSEDClearPageLabels();
        }

        /// <summary>
        /// StartPage and EndPage give a range and RepeatCount how many copies.
        /// </summary>
        public int ClonePages(int StartPage, int EndPage, int RepeatCount)
        {
            return iSEDClonePages(StartPage, EndPage, RepeatCount);
        }

        /// <summary>
        /// DocumentID names the source and RangeList is a string of ranges.
        /// </summary>
        public int CopyPageRanges(int DocumentID, string RangeList)
        {
            return iSEDCopyPageRanges(DocumentID, RangeList);
        }

        /// <summary>
        /// Placed by Left and Top, unlike DADrawCapturedPage and DrawRotatedCapturedPage, which use
        /// a bottom edge.
        /// </summary>
        public int DrawCapturedPage(int CaptureID, double Left, double Top, double Width, double Height)
        {
            return iSEDDrawCapturedPage(CaptureID, Left, Top, Width, Height);
        }

        /// <summary>
        /// Bottom-anchored like DrawRotatedImage, with Angle last.
        /// </summary>
        public int DrawRotatedCapturedPage(int CaptureID, double Left, double Bottom, double Width, double Height, double Angle)
        {
            return iSEDDrawRotatedCapturedPage(CaptureID, Left, Bottom, Width, Height, Angle);
        }

        /// <summary>
        /// RangeList string form of ExtractPages.
        /// </summary>
        public int ExtractPageRanges(string RangeList)
        {
            return iSEDExtractPageRanges(RangeList);
        }

        /// <summary>
        /// Start and count form of ExtractPageRanges.
        /// </summary>
        public int ExtractPages(int StartPage, int PageCount)
        {
            return iSEDExtractPages(StartPage, PageCount);
        }

        /// <summary>
        /// BoxType and Dimension pick one value per call.
        /// </summary>
        public double GetPageBox(int BoxType, int Dimension)
        {
            return iSEDGetPageBox(BoxType, Dimension);
        }

        /// <summary>
        /// Content of the selected page; DAGetPageContent is the handle-based counterpart.
        /// </summary>
        public string GetPageContent()
        {
            return iSEDGetPageContent();
        }

        /// <summary>
        /// Script for one ActionType on the selected page.
        /// </summary>
        public string GetPageJavaScript(string ActionType)
        {
            return iSEDGetPageJavaScript(ActionType);
        }

        /// <summary>
        /// Reports whether the selected page has a box of BoxType.
        /// </summary>
        public int HasPageBox(int BoxType)
        {
            return iSEDHasPageBox(BoxType);
        }

        /// <summary>
        /// Hides the selected page.
        /// </summary>
        public int HidePage()
        {
            return iSEDHidePage();
        }

        /// <summary>
        /// Start page and count, forwarded unchanged.
        /// </summary>
        public int InsertPages(int StartPage, int PageCount)
        {
            return iSEDInsertPages(StartPage, PageCount);
        }

        /// <summary>
        /// Moves the selected page to NewPosition.
        /// </summary>
        public int MovePage(int NewPosition)
        {
            return iSEDMovePage(NewPosition);
        }

        /// <summary>
        /// PageCount forwarded unchecked.
        /// </summary>
        public int NewPages(int PageCount)
        {
            return iSEDNewPages(PageCount);
        }

        /// <summary>
        /// Upper bound for SelectPage.
        /// </summary>
        public int PageCount()
        {
            return iSEDPageCount();
        }

        /// <summary>
        /// Height of the selected page.
        /// </summary>
        public double PageHeight()
        {
            return iSEDPageHeight();
        }

        /// <summary>
        /// Write side of GetPageJavaScript.
        /// </summary>
        public int PageJavaScriptAction(string ActionType, string JavaScript)
        {
            return iSEDPageJavaScriptAction(ActionType, JavaScript);
        }

        /// <summary>
        /// Rotation of the selected page.
        /// </summary>
        public int PageRotation()
        {
            return iSEDPageRotation();
        }

        /// <summary>
        /// Width of the selected page.
        /// </summary>
        public double PageWidth()
        {
            return iSEDPageWidth();
        }

        /// <summary>
        /// Tag and NewValue are strings forwarded unchanged.
        /// </summary>
        public int ReplaceTag(string Tag, string NewValue)
        {
            return iSEDReplaceTag(Tag, NewValue);
        }

        /// <summary>
        /// Sets the selected page's rotation.
        /// </summary>
        public int RotatePage(int PageRotation)
        {
            return iSEDRotatePage(PageRotation);
        }

        /// <summary>
        /// Sets which page the parameterless page calls use.
        /// </summary>
        public int SelectPage(int PageNumber)
        {
            return iSEDSelectPage(PageNumber);
        }

        /// <summary>
        /// Read side of SelectPage.
        /// </summary>
        public int SelectedPage()
        {
            return iSEDSelectedPage();
        }

        /// <summary>
        /// Crop box of the selected page.
        /// </summary>
        public int SetCropBox(double Left, double Top, double Width, double Height)
        {
            return iSEDSetCropBox(Left, Top, Width, Height);
        }

        /// <summary>
        /// Write side of GetPageContent.
        /// </summary>
        public int SetPageContent(string NewContent)
        {
            return iSEDSetPageContent(NewContent);
        }

        /// <summary>
        /// Width and height as doubles.
        /// </summary>
        public int SetPageDimensions(double NewPageWidth, double NewPageHeight)
        {
            return iSEDSetPageDimensions(NewPageWidth, NewPageHeight);
        }

        /// <summary>
        /// Paper name string, unlike DASetPageSize, which takes two doubles.
        /// </summary>
        public int SetPageSize(string PaperName)
        {
            return iSEDSetPageSize(PaperName);
        }

        /// <summary>
        /// No arguments; it acts on the selected page.
        /// </summary>
        public int SetPageThumbnail()
        {
            return iSEDSetPageThumbnail();
        }

        /// <summary>
        /// CS, Isolate and Knockout are ints in fixed order.
        /// </summary>
        public int SetPageTransparencyGroup(int CS, int Isolate, int Knockout)
        {
            return iSEDSetPageTransparencyGroup(CS, Isolate, Knockout);
        }

        /// <summary>
        /// Options forwarded as an int.
        /// </summary>
        public int SplitPageText(int Options)
        {
            return iSEDSplitPageText(Options);
        }
        #endregion


        #region Printing
        /// <summary>
        /// Printing and rendering calls mostly work on the selected document; several take printer
        /// names as strings that come from GetPrinterNames or NewCustomPrinter.
        /// </summary>
        [DllImport("iSEDQuickPDF.dll")]
        private static extern string iSEDGetDefaultPrinterName();

        [DllImport("iSEDQuickPDF.dll")]
        private static extern string iSEDGetPagePreview(int iWidth, int iHeight);

        /// <summary>
        /// Returns a handle to the preview image associated with the current page in the 
        /// current PDF document, or any page in any other open PDF document, and optionally 
        /// displays it within a window on-screen, or saves that image as a .PNG file.
        /// </summary>
        /// <param name="Width">Specifies the desired width of the preview image.</param>
        /// <param name="Height">Specifies the desired height of the preview image.</param>
        /// <returns>Returns a handle to the created preview image as text.</returns>
        public string GetPagePreview(int Width, int Height)
        {
            // Width and Height are ints forwarded as given.
            return iSEDGetPagePreview(Width, Height);
        }

        [DllImport("iSEDQuickPDF.dll")]
        private static extern string iSEDGetPrinterBins(string sPrinterName);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern string iSEDGetPrinterNames();

        /// <summary>
        /// Enumerates the names of any and all printers which are currently 
        /// installed and connected to the machine and available for use.
        /// </summary>
        /// <returns>This method returns the list of printer names as a 
        /// tab-separated string, with each item in the list separated from 
        /// the preceding item by a tab (i.e. by the ASCII character #09). 
        /// If an error occurs, an empty string is returned instead. 
        /// Applications should invoke SEDLastErrorCode to retrieve the 
        /// actual error code in that event.</returns>
        public string GetPrinterNames()
        {
            // Split the result on the tab character to get names for PrintDocument and
            // GetPrinterBins; for example "A\tB" yields "A" and "B".
            return iSEDGetPrinterNames();           
        }

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDNeedImagePreview(int iSaveData);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern string iSEDNewCustomPrinter(string sOriginalPrinterName);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDPrintDocument(string sPrinterName, int iStartPage, int iEndPage, int iOptions);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDPrintOptions(int iPageScaling, int iAutoRotateCenter, string sTitle);

        /// <summary>
        /// Prints all or part of a specified active document on a specified printer.
        /// </summary>
        /// <param name="PrinterName">Specifies the name of the destination printer to be used for printing.
        /// Call SEDGetPrinterNames to determine the names of all printers currently installed on the system.</param>
        /// <param name="StartPage">Specifies the page number of the first page to be printed.</param>
        /// <param name="EndPage">Specifies the page number of the last page to be printed.</param>
        /// <param name="Options">Reserved for future use. Must be set to 0(zero).</param>
        /// <returns>Returns an integer value of TRUE (1) if the document was printed, or a negative error value otherwise.</returns>
        public int PrintDocument(string PrinterName, int StartPage, int EndPage, int Options)
        {
            // Arguments go through in declaration order and the int result comes back untouched.
            return iSEDPrintDocument( PrinterName,  StartPage,  EndPage,  Options);
        }

        /// <summary>
        /// Sets various options related to the printing of PDF documents via the QuickPDF Library.
        /// </summary>
        /// <param name="PageScaling">Specifies how to scale pages.</param>
        /// <param name="AutoRotateCenter">If non-zero causes auto-rotated pages to be centered; otherwise auto-rotated pages are left-justified.</param>
        /// <param name="Title">Specifies the title of the print job.</param>
        /// <returns>Returns an integer value of TRUE (1) if the options were set successfully, or a negative error code otherwise.</returns>
        public int PrintOptions(int PageScaling, int AutoRotateCenter, string Title)
        {
            // Title is forwarded as a string; the two ints go through unchanged.
            return iSEDPrintOptions( PageScaling,  AutoRotateCenter,  Title);
        }

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDRenderDocumentToFile(int iDPI, int iStartPage,
            int iEndPage, int iOptions, string sFileName);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern string iSEDRenderPageToString(int iDPI, int iPage, int iOptions);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDSavePagePreview(int iWidth, int iHeight, string sFileName); 

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDSetGDIPlusFileName(string sDLLFileName);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDSetGDIPlusOptions(int iOptionID, int iNewValue);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDSetJPEGQuality(int iQuality);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDSetupCustomPrinter(string sCustomPrinterName, int iSetting, int iNewValue);

        /// <summary>
        /// Returns the default printer's name as a string copy.
        /// </summary>
        public string GetDefaultPrinterName()
        {
            return iSEDGetDefaultPrinterName();
        }

        /// <summary>
        /// PrinterName is one name from GetPrinterNames.
        /// </summary>
        public string GetPrinterBins(string PrinterName)
        {
            return iSEDGetPrinterBins(PrinterName);
        }

        /// <summary>
        /// SaveData is an int flag.
        /// </summary>
        public int NeedImagePreview(int SaveData)
        {
            return iSEDNeedImagePreview(SaveData);
        }

        /// <summary>
        /// Returns a printer name string that SetupCustomPrinter takes.
        /// </summary>
        public string NewCustomPrinter(string OriginalPrinterName)
        {
            return iSEDNewCustomPrinter(OriginalPrinterName);
        }

        /// <summary>
        /// Writes pages StartPage through EndPage to FileName at DPI.
        /// </summary>
        public int RenderDocumentToFile(int DPI, int StartPage, int EndPage, int Options, string FileName)
        {
            return iSEDRenderDocumentToFile(DPI, StartPage, EndPage, Options, FileName);
        }

        /// <summary>
        /// DPI comes first here, unlike DARenderPageToString, where it comes last.
        /// </summary>
        public string RenderPageToString(int DPI, int Page, int Options)
        {
            return iSEDRenderPageToString(DPI, Page, Options);
        }

        /// <summary>
        /// Saves the preview that GetPagePreview would return to FileName.
        /// </summary>
        public int SavePagePreview(int Width, int Height, string FileName)
        {
            return iSEDSavePagePreview(Width, Height, FileName);
        }

        /// <summary>
        /// DLLFileName is a path string forwarded unchanged.
        /// </summary>
        public int SetGDIPlusFileName(string DLLFileName)
        {
            return iSEDSetGDIPlusFileName(DLLFileName);
        }

        /// <summary>
        /// OptionID picks the option and NewValue sets it.
        /// </summary>
        public int SetGDIPlusOptions(int OptionID, int NewValue)
        {
            return iSEDSetGDIPlusOptions(OptionID, NewValue);
        }

        /// <summary>
        /// Quality is an int forwarded as given.
        /// </summary>
        public int SetJPEGQuality(int Quality)
        {
            return iSEDSetJPEGQuality(Quality);
        }

        /// <summary>
        /// CustomPrinterName comes from NewCustomPrinter.
        /// </summary>
        public int SetupCustomPrinter(string CustomPrinterName, int Setting, int NewValue)
        {
            return iSEDSetupCustomPrinter(CustomPrinterName, Setting, NewValue);
        }
#endregion


        #region Utilities
        /// <summary>
        /// Utilities here work on files by path rather than on the selected document. File lists
        /// are addressed by a ListName string, and analyses by an int ID from AnalyseFile.
        /// </summary>
        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDAddToFileList(string sListName, string sFileName);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDAnalyseFile(string sInputFileName, string sPassword);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDClearFileList(string sListName);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDDecryptFile(string sInputFileName, string sOutputFileName, string sPassword);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDDeleteAnalysis(int iAnalysisID);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDEncryptFile(string sInputFileName, string sOutputFileName, string sOwner,
            string sUser, int iStrength, int iPermissions);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern string iSEDExtractFilePageContent(string sInputFileName, string sPassword, int iPage);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern string iSEDExtractFilePageText(string sInputFileName, string sPassword,
            int iPage, int iOptions);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDExtractFilePages(string sInputFileName, string sOutputFileName, string sRangeList);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDFileListCount(string sListName);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern string iSEDFileListItem(string sListName, int iIndex);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern string iSEDGetAnalysisInfo(int iAnalysisID, int iAnalysisItem);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern string iSEDGetFileMetadata(string sInputFileName);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDGhostScriptGetPagePreview(string sInputFileName, string sOutputFileName,
            string sPassword, int iPage, int iResolution, int iOptions);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDGhostScriptInit(string sDLLFileName);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDMergeFileList(string sListName, string sOutputFileName);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDMergeFileListFast(string sListName, string sOutputFileName);

        [DllImport("iSEDQuickPDF.dll")]
        private static extern int iSEDMergeFiles(string sFirstFileName, string sSecondFileName, string sOutputFileName);

        /// <summary>
        /// Appends FileName to the list called ListName.
        /// </summary>
        public int AddToFileList(string ListName, string FileName)
        {
            return iSEDAddToFileList(ListName, FileName);
        }

        /// <summary>
        /// Returns an int analysis ID for GetAnalysisInfo and DeleteAnalysis.
        /// </summary>
        public int AnalyseFile(string InputFileName, string Password)
        {
            return iSEDAnalyseFile(InputFileName, Password);
        }

        /// <summary>
        /// Clears the list called ListName.
        /// </summary>
        public int ClearFileList(string ListName)
        {
            return iSEDClearFileList(ListName);
        }

        /// <summary>
        /// Reads InputFileName and writes OutputFileName.
        /// </summary>
        public int DecryptFile(string InputFileName, string OutputFileName, string Password)
        {
            return iSEDDecryptFile(InputFileName, OutputFileName, Password);
        }

        /// <summary>
        /// Releases an analysis ID from AnalyseFile.
        /// </summary>
        public int DeleteAnalysis(int AnalysisID)
        {
            return iSEDDeleteAnalysis(AnalysisID);
        }

        /// <summary>
        /// Six arguments in fixed order, matching Encrypt plus input and output paths.
        /// </summary>
        public int EncryptFile(string InputFileName, string OutputFileName, string Owner, string User, int Strength, int Permissions)
        {
            return iSEDEncryptFile(InputFileName, OutputFileName, Owner, User, Strength, Permissions);
        }

        /// <summary>
        /// Reads one page's content straight from a file.
        /// </summary>
        public string ExtractFilePageContent(string InputFileName, string Password, int Page)
        {
            return iSEDExtractFilePageContent(InputFileName, Password, Page);
        }

        /// <summary>
        /// Reads one page's text straight from a file, with Options.
        /// </summary>
        public string ExtractFilePageText(string InputFileName, string Password, int Page, int Options)
        {
            return iSEDExtractFilePageText(InputFileName, Password, Page, Options);
        }

        /// <summary>
        /// RangeList string selects pages from input to output.
        /// </summary>
        public int ExtractFilePages(string InputFileName, string OutputFileName, string RangeList)
        {
            return iSEDExtractFilePages(InputFileName, OutputFileName, RangeList);
        }

        /// <summary>
        /// Bounds the Index passed to FileListItem.
        /// </summary>
        public int FileListCount(string ListName)
        {
            return iSEDFileListCount(ListName);
        }

        /// <summary>
        /// Name of one file in the list.
        /// </summary>
        public string FileListItem(string ListName, int Index)
        {
            return iSEDFileListItem(ListName, Index);
        }

        /// <summary>
        /// AnalysisItem picks one value per call.
        /// </summary>
        public string GetAnalysisInfo(int AnalysisID, int AnalysisItem)
        {
            return iSEDGetAnalysisInfo(AnalysisID, AnalysisItem);
        }

        /// <summary>
        /// Reads metadata from a file by path.
        /// </summary>
        public string GetFileMetadata(string InputFileName)
        {
            return iSEDGetFileMetadata(InputFileName);
        }

        /// <summary>
        /// Six arguments forwarded in order: input, output, password, page, resolution, options.
        /// </summary>
        public int GhostScriptGetPagePreview(string InputFileName, string OutputFileName, string Password, int Page,
            int Resolution, int Options)
        {
            return iSEDGhostScriptGetPagePreview(InputFileName, OutputFileName, Password, Page, Resolution, Options);
        }

        /// <summary>
        /// DLLFileName is a path string for the GhostScript DLL.
        /// </summary>
        public int GhostScriptInit(string DLLFileName)
        {
            return iSEDGhostScriptInit(DLLFileName);
        }

        /// <summary>
        /// Merges every file in ListName into OutputFileName.
        /// </summary>
        public int MergeFileList(string ListName, string OutputFileName)
        {
            return iSEDMergeFileList(ListName, OutputFileName);
        }

        /// <summary>
        /// Same arguments as MergeFileList, calling the Fast entry point.
        /// </summary>
        public int MergeFileListFast(string ListName, string OutputFileName)
        {
            return iSEDMergeFileListFast(ListName, OutputFileName);
        }

        /// <summary>
        /// Merges two files into a third.
        /// </summary>
        public int MergeFiles(string FirstFileName, string SecondFileName, string OutputFileName)
        {
            return iSEDMergeFiles(FirstFileName, SecondFileName, OutputFileName);
        }
        #endregion

    }
}
