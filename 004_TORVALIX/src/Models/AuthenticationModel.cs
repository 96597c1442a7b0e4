/*
 * Manages the user's sign-in against the remote store services: creating accounts, logging in and
 * out, emailing or changing a password, and raising completion events for the UI. Login runs
 * LoginHelper's synchronous BV login, copies the credentials into UiState, and sends each outcome
 * through LoginCore, which clears the logging-in flag and, on the UI thread, refreshes bound
 * properties and raises LoginCompleted. CreateAccount blocks until the store replies and then
 * calls Login. LoginAsync runs Login on a background worker with credentials read from UiState.
 * Authentication status is read from the LoginHelper singleton, not from the principal held here.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Linq;
using System.Linq.Expressions;
using System.Security.Principal;
using System.Windows;
using System.Xml.Linq;
using TORVALIX.Configuration;
using TORVALIX.Models;
using TORVALIX.Models.Primitives;
using TORVALIX.Security;
using TORVALIX.Store.Services;
using TORVALIX.Store.Services.Async;
using TORVALIX.Windows;
using TORVALIX.Windows.Controls;


namespace TORVALIX.Models
{
  public class AuthenticationModel : ViewModel, IAuthenticationModel
  {
    #region Private Member(s)

    /// <summary>
    /// Backing field for SessionToken. It is written only through the protected setter, which also
    /// raises the change notification.
    /// </summary>
    private string _sessionToken;
    /// <summary>
    /// Built once in the constructor and never replaced in this class, so CurrentUser keeps
    /// returning the same settings-backed identity.
    /// </summary>
    private IPrincipal _Principal;
    /// <summary>
    /// Static, so it is shared by every instance. LoginAsync signs in this instance rather than the
    /// one it is called on, so it must be assigned first.
    /// </summary>
    private static IAuthenticationModel _Current;
    /// <summary>
    /// Set to true at the start of a Login attempt and cleared in LoginCore. It is written on
    /// whatever thread runs Login, while its notification is sent on the UI thread.
    /// </summary>
    private bool _isLogginIn;

    #endregion

    #region Constructor(s)

    /// <summary>
    /// The current user is the saved settings (UserSettings is an ApplicationUser), so the
    /// start screen's library choice and the saved credentials are what Login signs in.
    /// </summary>
    public AuthenticationModel()
    {
      // The null roles argument gives a principal with no roles.
      _Principal = new GenericPrincipal(UserSettings.Instance, null);
    }

    /// <summary>
    /// Returns null until the internal setter has been called.
    /// </summary>
    public static IAuthenticationModel Current
    {
        get
        {
            return _Current;
        }
        internal set
        {
            _Current = value;
        }

    }

    /// <summary>
    /// Raised on the UI thread by LoginCore. Its first constructor argument mirrors
    /// LoginHelper.IsLoggedIn at the moment of raising, not whether this particular call logged in.
    /// </summary>
    public event EventHandler<LoginEventArgs> LoginCompleted;

    /// <summary>
    /// Raised on the UI thread once the ForgotPassword reply arrives.
    /// </summary>
    public event EventHandler<EmailPasswordEventArgs> EmailPasswordCompleted;

    public event EventHandler<ChangePasswordEventArgs> ChangePasswordCompleted;

    public event EventHandler LogoutCompleted;

    #endregion

    #region IAuthenticationModel Member(s)

    public string SessionToken
    {
      get
      {
        return _sessionToken;
      }
      protected set
      {
        _sessionToken = value;
        // The property name is taken from the lambda expression, so renaming the property keeps
        // the notification correct.
        NotifyPropertyChanged(() => SessionToken);
      }
    }
    public IPrincipal Principal { get { return _Principal; } }
    public ApplicationUser CurrentUser
    {
      get
      {
        // If the identity is not an ApplicationUser, the as-cast yields null rather than Empty;
        // Empty is returned only when the principal is null.
        return _Principal != null ? _Principal.Identity as ApplicationUser : ApplicationUser.Empty;
      }
    }
    public bool IsAuthenticated
    {
      get
      {
        //We have to chect the login helper - the principal isn't reliable
        return LoginHelper.Instance.IsLoggedIn;
      }
    }

    /// <summary>
    /// Example: username "a" with an empty password gives true when no library PIN is required, and
    /// false when a PIN is required.
    /// </summary>
    public bool HasCredentials
    {
      get
      {
        //post FP#196552: minor change to only reply HasCredentials when UserName & Password persisted in UiState
        //necessary to distintiguish between no-pin-login and explicit login (including via Change User) 
        return (!String.IsNullOrEmpty(UiState.Instance.Username) &&
                         (!String.IsNullOrEmpty(UiState.Instance.Password) || !UserSettings.Instance.LibraryPinRequired));
      }
    }

    public bool IsLogginIn
    {
      get
      {
        return _isLogginIn;
      }
    }

    /// <summary>
    /// Blocks the calling thread until the store callback sets the wait handle. There is no
    /// timeout, so it waits as long as the reply takes.
    /// </summary>
    public virtual void CreateAccount(ApplicationUser user)
    {
      //Create the account
      var waitHandle = new System.Threading.ManualResetEvent(false);
      var xResponse = (XDocument)null;
      var storeAsync = new DralaLixStoreAsync();
      storeAsync.CreateAccount(user.Username,
                               user.Password,
                               user.Username, //Same email as username
                               "First",       //No name data is captured 
                               "Last",        //No name data is captured
                               (createAccountSender, createAccountArgs) => {
                                 xResponse = createAccountArgs.Reply;
                                 waitHandle.Set();
                               });
      waitHandle.WaitOne();

      // When the reply is OK but not authenticated, the method returns without logging in and
      // without throwing.
      var response = new BtsCreateAccountResponse(xResponse);
      if(response.IsOk)
      {
        if(response.IsAuthenticated)
        {
          // UserNum, UserName and UserEmail are read from Response/OutputData/Registration. A
          // missing element here would end in a null dereference.
          var element = xResponse.Root.Element("Response").Element("OutputData").Element("Registration");

          // Saving the credentials makes HasCredentials true and lets LoginAsync reuse them later.
          UiState.Instance.Username = user.Username;
          UiState.Instance.Password = user.Password;
          UiState.Instance.LibraryId = user.LibraryId;

          LoginHelper.Instance.UserNum = element.Element("UserNum").Value;
          LoginHelper.Instance.UserName = element.Element("UserName").Value;
          LoginHelper.Instance.UserEmail = element.Element("UserEmail").Value;

          // Login user
          Login(user);
        }
      }
      else
      {
        // Message keys are localized through Lookup, and the text grows as each detail is
        // appended.
        var exceptionMessage = "account_cannot_create".Lookup();

        var error = xResponse.Root.Element("Response");
        var errors = error.Descendants("Error");

        foreach(var err in errors)
        {
          // At the first Error whose ErrorCode parses to 316, the already-used text is appended
          // and the exception is thrown at once. Any remaining errors are not listed.
          if(GetCode(err, "ErrorCode") == 316)
          {
            exceptionMessage += "\n\n" + "account_email_already_used".Lookup();

            throw new AccountExistsException(exceptionMessage);
          }
        }

        // If no error matched, the full error list is appended. Both failure paths throw
        // AccountExistsException.
        exceptionMessage += "\n\n" + response.GetErrorList();

        throw new AccountExistsException(exceptionMessage);
      }
    }

    /// <summary>
    /// Returns at once; the result is reported only through EmailPasswordCompleted. Success means
    /// Errors is null or its count is the string "0".
    /// </summary>
    public virtual void EmailPassword(string email)
    {
      var bgWorker = new BackgroundWorker();
      bgWorker.DoWork += (sender, args) => {
                          var storeAsync = new DralaLixStoreAsync();
                          storeAsync.ForgotPassword(email,
                                                    (forgotPasswordSender, forgotPasswordArgs) => {
                                                      Execute.OnUIThread(() => {
                                                        if(EmailPasswordCompleted != null)
                                                        {
                                                          EmailPasswordCompleted(this, new EmailPasswordEventArgs()
                                                          {
                                                            Email = email,
                                                            IsSuccessful = forgotPasswordArgs.Errors == null ||
                                                              forgotPasswordArgs.Errors.count == "0"
                                                          });
                                                        }
                                                      });
                                                    });
                        };
      bgWorker.RunWorkerAsync();
    }

    /// <summary>
    /// The current username serves as both the account name and the email. The result is reported
    /// only through ChangePasswordCompleted.
    /// </summary>
    public virtual void ChangePassword(string currentPassword, string newPassword)
    {
      var bgWorker = new BackgroundWorker();
      bgWorker.DoWork += (sender, args) => {
                          var storeAsync = new DralaLixStoreAsync();
                          storeAsync.UpdateAccount(CurrentUser.Username,
                                                   currentPassword,
                                                   CurrentUser.Username, //same email as username
                                                   newPassword,
                                                   (changePasswordSender, changePasswordArgs) => {
                                                     Execute.OnUIThread(() => {
                                                       var isSuccessful = changePasswordArgs.Errors == null ||
                                                         changePasswordArgs.Errors.count == "0";
                                                       if(isSuccessful)
                                                       {
                                                         // CurrentUser is the settings object behind the
                                                         // principal, so on success the new password replaces
                                                         // the old one in both the settings and UiState.
                                                         CurrentUser.Password = newPassword;
                                                         UiState.Instance.Password = newPassword;
                                                       }
                                                       if(ChangePasswordCompleted != null)
                                                       {
                                                         ChangePasswordCompleted(this, new ChangePasswordEventArgs()
                                                         {
                                                           IsSuccessful = isSuccessful
                                                         });
                                                       }
                                                     });
                                                   });
                        };
      bgWorker.RunWorkerAsync();
    }

    /// <summary>
    /// When already logged in, the BV login is skipped but completion is still raised. When the
    /// proxy flag is set, no BV login is attempted, yet the credentials are stored and completion
    /// is raised with the current state.
    /// </summary>
    public virtual void Login(ApplicationUser user)
    {
      try
      {
        if(!LoginHelper.Instance.IsLoggedIn)
        {
          _isLogginIn = true;
          // The notification is marshalled to the UI thread because Login can run on LoginAsync's
          // background worker.
          Execute.OnUIThread(() => NotifyPropertyChanged(() => IsLogginIn));

          if(!Platform.Instance.MirevexServicesUrls.UseMirevexServicesProxy)
          {
            LoginHelper.Instance.LoginBV(user.Username,
                                         user.Password,
                                         user.LibraryId,
                                         Platform.Instance.SiteKey,
                                         BookVaultSettings.Current);
          }

          // just for insurance, store successful credentials in UiState in case subsequent login attempt is NoPin 
          UiState.Instance.Username = user.Username;
          UiState.Instance.Password = user.Password;
          UiState.Instance.LibraryId = user.LibraryId;
        }
      }
      catch(Exception ex)
      {
        // Completion is raised before rethrowing, so listeners hear about the failed attempt.
        // LoginAsync relies on this so that it does not raise completion a second time.
        if(!LoginHelper.Instance.IsLoggedIn)
        {
          LoginCore(user, new LoginEventArgs(false, String.Empty, LoginStates.Valid, null) {
            User = user
          });
        }
        else
        {
          LoginCore(user, new LoginEventArgs(true, String.Empty, LoginStates.Valid, null) {
            User = user
          });
        }
        // The caller receives the exception after LoginCompleted has already been queued.
        throw ex;
      }
      // The flag passed here reflects LoginHelper's state after the attempt, so a session that was
      // already active reports true.
      if(!LoginHelper.Instance.IsLoggedIn)
      {
        LoginCore(user, new LoginEventArgs(false, String.Empty, LoginStates.Valid, null) {
          User = user
        });
      }
      else
      {
        LoginCore(user, new LoginEventArgs(true, String.Empty, LoginStates.Valid, null) {
          User = user
        });
      }
    }

    /// <summary>
    /// Does nothing when offline and the proxy is not in use; in that case no completion event is
    /// raised.
    /// </summary>
    public virtual void LoginAsync()
    {
      if(ApplicationModel.Current.IsOnline 
          || Platform.Instance.MirevexServicesUrls.UseMirevexServicesProxy)
      {
        var bgWorker = new BackgroundWorker { WorkerSupportsCancellation = true };
        bgWorker.DoWork += (sender, args) => {
                           // login using user name and password passed in as credentials
                           // see the ApplicationModel.HandleCredentialsRequired() 
                           // Login raises the completion itself before it throws, so it is raised
                           // here only when Login was not reached.
                           var isLoginCalled = false;
                           try
                           {
                             // Copies the UiState credentials into the shared Current instance's
                             // user, which is the settings object, before signing it in.
                             Current.CurrentUser.Username = UiState.Instance.Username;
                             Current.CurrentUser.Password = UiState.Instance.Password;
                             Current.CurrentUser.LibraryId = UiState.Instance.LibraryId;
                             isLoginCalled = true;
                             Current.Login(Current.CurrentUser);
                           }
                           catch(Exception ex)
                           {
                             Execute.OnUIThread(() => {
                                                  ((Application.Current as IMirevexApplication)).Alert(ex.Message);
                                                  if(!isLoginCalled)
                                                  {
                                                    // Reached only if something failed before Login was
                                                    // called, such as Current being null. Handlers must
                                                    // then accept a null user and null event args.
                                                    LoginCore(null, null);
                                                  }
                                                });
                           }
                         };
        bgWorker.RunWorkerAsync();
      }
    }

    /// <summary>
    /// The store login's callback does the work and raises completion. IsLoginEventSent stops the
    /// catch block from raising a second completion when the callback already raised one.
    /// </summary>
    public void LoginBT(ApplicationUser user)
    {
      var IsLoginEventSent = false;
      try
      {
        LoginHelper.Instance.BTLoginState = BTLoginState.Started;
        LoginHelper.Instance.UserNum = ""; //make sure userNum is empty so we don't send the UserNum to BT by accident
        XDocument xDoc = null;
        var storeAsync = new DralaLixStoreAsync();
        storeAsync.Login(user.Username, user.Password,
                         (loginSender, loginArgs) => {
                           xDoc = loginArgs.Reply;
                           BtsResponse response = new BtsResponse(xDoc);
                           // On an error reply, the state is reset to None and an alert is shown,
                           // but processing continues: output data is still checked and completion
                           // is still raised.
                           if(response.IsError)
                           {
                             var exception = "";
                             // The store-error prefix is added only when the BV login had already
                             // succeeded.
                             if(LoginHelper.Instance.IsLoggedIn)
                             {
                               exception = "login_store_error".Lookup() + "\n\n";
                             }
                             exception += response.GetErrorList();
                             LoginHelper.Instance.BTLoginState = BTLoginState.None;
                             ((Application.Current as IMirevexApplication)).Alert(exception);
                           }
                           var outputData = xDoc.Root.Element("Response").Element("OutputData");
                           // UserNum and Success are set only when OutputData has children.
                           // Otherwise the state stays Started unless the error branch reset it to
                           // None.
                           if(outputData != null && outputData.HasElements)
                           {
                             LoginHelper.Instance.UserNum = outputData.Element("Registration").Element("UserNum").Value;
                             LoginHelper.Instance.BTLoginState = BTLoginState.Success;
                           }
                           if(!LoginHelper.Instance.IsLoggedIn)
                           {
                             LoginCore(user, new LoginEventArgs(false, String.Empty, LoginStates.Valid, null) {
                               User = user
                             });
                           }
                           else
                           {
                             LoginCore(user, new LoginEventArgs(true , String.Empty, LoginStates.Valid, null) {
                               User = user
                             });
                           }
                           IsLoginEventSent = true;
                         });
      }
      catch(Exception ex)
      {
        //Account for the scenario where the BV login succeeded but the BT login failed
        if(!LoginHelper.Instance.IsLoggedIn && !IsLoginEventSent)
        {
          LoginCore(user, new LoginEventArgs(false, String.Empty, LoginStates.Valid, null) {
            User = user
          });
        }
        else if(!IsLoginEventSent)
        {
          LoginCore(user, new LoginEventArgs(true, String.Empty, LoginStates.Valid, null) {
            User = user
          });
        }
        var exception = "";
        if(LoginHelper.Instance.IsLoggedIn)
        {
          exception = "login_store_error".Lookup() + "\n\n";
        }
        exception += ex.Message;
        // Resetting to None marks the BT login as not in progress after any caught failure.
        LoginHelper.Instance.BTLoginState = BTLoginState.None;
        ((Application.Current as IMirevexApplication)).Alert(exception);
      }
    }

    /// <summary>
    /// When offline, the remote logout is skipped, but UiState is still cleared and LogoutCompleted
    /// is still raised. That event runs on the caller's thread, unlike LoginCompleted.
    /// </summary>
    public virtual void Logout()
    {
      var username = CurrentUser.Username;

      if(ApplicationModel.Current.IsOnline)
      {
        LoginHelper.Instance.LogoutBV();

        LoginHelper.Instance.BTLoginState = BTLoginState.None;
      }

      // clear user name and password from UiState so no-pin does not reuse as autologin 
      UiState.Instance.Username = null;
      UiState.Instance.Password = null;
      UiState.Instance.LibraryId = null;

      // Bindings re-read IsAuthenticated, which comes from LoginHelper.
      NotifyPropertyChanged(() => IsAuthenticated);
      RaiseLogoutCompletedEvent();
    }

    #endregion

    #region Protected Member(s)

    #region Methods

    /// <summary>
    /// The flag is cleared at once on the calling thread, while the notifications and
    /// LoginCompleted are marshalled to the UI thread in that order.
    /// </summary>
    protected virtual void LoginCore(ApplicationUser user, LoginEventArgs e)
    {
      _isLogginIn = false;

      Execute.OnUIThread(() => {
                           NotifyPropertyChanged(() => IsLogginIn);
                           NotifyPropertyChanged(() => CurrentUser);
                           NotifyPropertyChanged(() => Principal);
                           NotifyPropertyChanged(() => IsAuthenticated);
                           RaiseLoginCompletedEvent(e);
                         });
    }


    /// <summary>
    /// Handlers run on the calling thread; when called from LoginCore, that is the UI thread.
    /// </summary>
    protected void RaiseLoginCompletedEvent(LoginEventArgs e)
    {
      if(LoginCompleted != null)
      {
        LoginCompleted(this, e);
      }
    }

    protected void RaiseLogoutCompletedEvent()
    {
      if(LogoutCompleted != null)
      {
        LogoutCompleted(this, EventArgs.Empty);
      }
    }

    #endregion

    /// <summary>
    /// Returns 0 when the child element is missing or not an integer. For example, "316" gives 316,
    /// while "abc" gives 0 because TryParse sets the out value to 0 on failure.
    /// </summary>
    private static int GetCode(XElement parent, string name)
    {
      var code = 0;
      var element = parent.Element(name);
      if(element != null)
      {
        int.TryParse(element.Value, out code);
      }

      return code;
    }

    #endregion
  }
}
