// Stand-in data of the BookVault library actions: loans and the books a user took out of the vault.
using System;
using System.Collections.Generic;

namespace StandIns.Servers
{
    public partial class StandInData
    {
        /// <summary>
        /// Loans by user name: ISBN to the day the loan ends.
        /// </summary>
        public Dictionary<string, Dictionary<string, DateTime>> Loans { get; } = new Dictionary<string, Dictionary<string, DateTime>>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// "user/isbn" of the books a user deleted from the vault (inactive until restored).
        /// </summary>
        public HashSet<string> DeletedFromVault { get; } = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// The loans of a user (an empty set for a user with none).
        /// </summary>
        public Dictionary<string, DateTime> LoansOf(string username)
        {
            lock (this)
            {
                Dictionary<string, DateTime> loans;
                if (!Loans.TryGetValue(username, out loans))
                {
                    loans = new Dictionary<string, DateTime>();
                    Loans[username] = loans;
                }
                return loans;
            }
        }
    }
}
