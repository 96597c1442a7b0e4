namespace TORVALIX.Data
{
    /// <summary>
    /// The billing details of a payment card that the shipping and checkout pages read and edit.
    /// </summary>
    public interface ICreditCard
    {
        /// <summary>
        /// The name on the bill.
        /// </summary>
        string BillName { get; set; }

        /// <summary>
        /// The billing (and shipping) address.
        /// </summary>
        Address BillToAddress { get; set; }

        /// <summary>
        /// The billing telephone number.
        /// </summary>
        string BillTelephone { get; set; }
    }
}
