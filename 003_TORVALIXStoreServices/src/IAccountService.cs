/*
 * Declares the account operations the store needs: creating an account, updating billing details,
 * signing in and out, and requesting a forgotten password. Each operation is an Async method
 * paired with a Completed event that carries its outcome, alongside a shared Timeout value.
 */
using System;
using System.ComponentModel;
using System.Threading;
using TORVALIX.Data;

namespace TORVALIX.Store.Services
{
    public interface IAccountService
    {
        int Timeout { get; set; }

        event EventHandler<CreateAccountCompletedEventArgs> CreateAccountCompleted;
        void CreateAccountAsync(string firstName, string lastName, string email, string password, bool wantsEmailOffers);

        event EventHandler<AsyncCompletedEventArgs> UpdateBillingInfoCompleted;
        void UpdateBillingInfoAsync(CreditCard cc);

        event EventHandler<SigninCompletedEventArgs> SigninCompleted;
        void SigninAsync(string email, string password);


        event EventHandler<AsyncCompletedEventArgs> SignoutCompleted;
        void SignoutAsync();

        event EventHandler<AsyncCompletedEventArgs> ForgotPasswordCompleted;
        void ForgotPasswordAsync(string email);
    }
}
