/*
 * Signals that a domain is needed, always carrying the same fixed HRESULT, optionally with the
 * category type involved.
 */
namespace TORVALIX.DRM
{
    public class DomainRequiredException : PlayReadyException
    {
        public string CategoryType
        {
            get;
            protected set;
        }

        public DomainRequiredException()
            : base(0x8004C605)
        {

        }

        public DomainRequiredException(string categoryType)
            : base(0x8004C605)
        {
            this.CategoryType = categoryType;
        }
    }
}
