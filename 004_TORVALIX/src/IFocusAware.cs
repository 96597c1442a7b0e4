namespace TORVALIX
{
    /// <summary>
    /// Implemented by elements that choose where keyboard focus goes inside them.
    /// </summary>
    public interface IFocusAware
    {
        /// <summary>
        /// Gives the element keyboard focus; true when it took it.
        /// </summary>
        bool SetFocus();

        /// <summary>
        /// Focuses the part that should have focus when the element is first shown; true when
        /// focus was set.
        /// </summary>
        bool SetInitialFocus();
    }
}
