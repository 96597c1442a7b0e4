namespace TORVALIX
{
    /// <summary>
    /// How pages are laid out on the reading canvas. The settings, the reading view model, the
    /// canvas and the transitions name the same layouts differently, so the other names are
    /// aliases with equal values: a layout set in one place is the layout read in another.
    /// </summary>
    public enum PageLayout
    {
        /// <summary>
        /// The canvas picks double page or flow from the viewport and page sizes.
        /// </summary>
        Automatic,

        /// <summary>
        /// One page at a time.
        /// </summary>
        Flow,

        /// <summary>
        /// Two pages side by side; page 0 stands alone on the right and pages pair as (1,2),
        /// (3,4), even pages in the right half.
        /// </summary>
        DoublePage,

        /// <summary>
        /// A page that is itself a full spread, widened to the canvas width.
        /// </summary>
        FullSpreadPage,

        /// <summary>
        /// Two pages whose left page is always even.
        /// </summary>
        Tablet,

        /// <summary>
        /// One page across with half of the next one showing.
        /// </summary>
        OnePageAcrossAndHalf,

        /// <summary>
        /// Two pages across with half of the next one showing.
        /// </summary>
        TwoAndHalfPage,

        /// <summary>Settings name of <see cref="Automatic"/>.</summary>
        Auto = Automatic,

        /// <summary>Platform default name of <see cref="Automatic"/>.</summary>
        AutoDetect = Automatic,

        /// <summary>Flip transition name of <see cref="Automatic"/>.</summary>
        AutoSelect = Automatic,

        /// <summary>Settings and reading view name of <see cref="Flow"/>.</summary>
        SinglePage = Flow,

        /// <summary>Page viewer name of <see cref="Flow"/> (a lone right-hand page).</summary>
        Recto = Flow,

        /// <summary>Accessible mode shows one page at a time (<see cref="Flow"/>).</summary>
        Accessible = Flow,

        /// <summary>Settings name of <see cref="DoublePage"/>.</summary>
        DualPage = DoublePage,

        /// <summary>Sweep transition name of <see cref="DoublePage"/>.</summary>
        TwoPage = DoublePage,

        /// <summary>Reading view name of <see cref="DoublePage"/> for books that require a spread.</summary>
        TwoPageSpread = DoublePage,

        /// <summary>Page viewer name of <see cref="DoublePage"/> (pages pair as verso and recto).</summary>
        Verso = DoublePage,

        /// <summary>Curl transition name of <see cref="DoublePage"/> (page 0 against the right).</summary>
        Right = DoublePage,
    }
}
