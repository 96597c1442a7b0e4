/*
 * Shows modal and non-modal message boxes whose title, message, button labels and cancel
 * visibility are exposed as bound properties, with the window as its own DataContext. Callers use
 * the static helpers, which build a dialog and run it through ShowOnUiThread; the instance
 * ShowDialog then stores the button set, fills the labels and cancel visibility, shows the window
 * modally, and adjusts Result once it closes. OkCommand and CancelCommand route to the click
 * handlers, which turn the button set into Ok, Cancel, Yes or No before closing. Each property
 * setter raises PropertyChanged by name, using an expression to get that name.
 */
using System;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using TORVALIX.Globalization;

namespace TORVALIX.Windows.Controls
{
    /// <summary>
    /// Replacement for the windows MessageDialog class.
    /// </summary>
    public class MessageDialog : DialogBase, INotifyPropertyChanged
    {
        /// <summary>
        /// Button set chosen by ShowDialog; IsConfirmPin, IsTextAnswer and both click handlers read
        /// it, so it must be set before the window is shown.
        /// </summary>
        private MessageDialogButtons _buttons;
        private string _titleText;
        private string _captionText;
        private string _oktext;
        private string _canceltext;
        private bool _closeFast;
        private bool _isCancelVisible;
        /// <summary>
        /// Both Visibility fields start as Visible, because Visible is the zero value of that enum.
        /// </summary>
        private Visibility _cancelVisibility;
        private Visibility _okVisibility;
       
        public MessageDialogResult Result { get; set; }

        /// <summary>
        /// Computed from _buttons and raises no change notification, so it depends on ShowDialog
        /// assigning _buttons before the window opens.
        /// </summary>
        public bool IsConfirmPin
        {
            get
            {
                return _buttons == MessageDialogButtons.OkCancelComfirmPin;
            }
        }

        public bool IsTextAnswer
        {
            get
            {
                return _buttons == MessageDialogButtons.OkCancelTextAnswer;
            }
        }
        
        public string Pin { get; set; }
        public string TextAnswer { get; set; }

        /// <summary>
        /// Each read builds a new RelayCommand that ignores its parameter and passes a null event
        /// argument to the handler.
        /// </summary>
        public ICommand OkCommand
        {
            get
            {
                return new RelayCommand((param) => this.OkButton_Click(this, null));
            }
        }
        
        public ICommand CancelCommand
        { 
            get
            {
                return new RelayCommand((param) => this.CancelButton_Click(this, null));
            }
        }

        public string TitleContent 
        {
            get
            {
                return _titleText;
            }
            set
            {
                _titleText = value;
                this.NotifyPropertyChanged(() => TitleContent);
            }
        }

        public string CaptionContent
        {
            get
            {
                return _captionText;
            }
            set
            {
                _captionText = value;
                this.NotifyPropertyChanged(() => CaptionContent);
            }
        }

        public string OkButtonText
        {
            get
            {
                return _oktext;
            }
            private set
            {
                _oktext = value;
                this.NotifyPropertyChanged(() => OkButtonText);
            }
        }

        public string CancelButtonText
        {
            get
            {
                return _canceltext;
            }
            private set
            {
                _canceltext = value;
                this.NotifyPropertyChanged(() => CancelButtonText);
            }
        }

        /// <summary>
        /// The setter is the only code that sets CancelVisibility from this flag: true gives
        /// Visible and false gives Collapsed, and that raises the notification the view binds to.
        /// </summary>
        public bool IsCancelVisible
        {
            get
            {
                return _isCancelVisible;
            }

            private set
            {
                _isCancelVisible = value;
                if(_isCancelVisible)
                {
                    this.CancelVisibility = Visibility.Visible;
                }
                else
                {
                    this.CancelVisibility = Visibility.Collapsed;
                }
            }
        }

        public Visibility CancelVisibility
        {
            get
            {
                return _cancelVisibility;
            }

            set
            {
                _cancelVisibility = value;
                this.NotifyPropertyChanged(() => CancelVisibility);
            }
        }


        public Visibility OkVisibility
        {
            get
            {
                return _okVisibility;
            }

            set
            {
                _okVisibility = value;
                this.NotifyPropertyChanged(() => OkVisibility);
            }
        }

        public MessageDialog()
        {
            // Set our dataContext to ourselves so that our databinding will work.
            this.DataContext = this;

            // Set the default result
            Result = MessageDialogResult.Cancel;

            // Set our titlebar text once.
            TitleContent = "messaging_view_warning".Lookup();

            this.Loaded += new RoutedEventHandler(MessageDialog_Loaded);
        }

        /// <summary>
        /// Cancel means No for YesNo and YesNoCancel, and Cancel for every other button set;
        /// _closeFast is passed on to Close.
        /// </summary>
        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            if (_buttons == MessageDialogButtons.YesNo
                || _buttons == MessageDialogButtons.YesNoCancel)
            {
                Result = MessageDialogResult.No;
            }
            else
            {
                Result = MessageDialogResult.Cancel;
            }

            Close(_closeFast);
        }

        /// <summary>
        /// Ok means Yes for YesNo and YesNoCancel and Ok for every other set; ShowDialog may
        /// replace this value after the window closes.
        /// </summary>
        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            if (_buttons == MessageDialogButtons.YesNo
                || _buttons == MessageDialogButtons.YesNoCancel)
            {
                Result = MessageDialogResult.Yes;
            }
            else
            {
                Result = MessageDialogResult.Ok;
            }

            Close(_closeFast);
        }

        // At the Loaded Notification, strings are inited.
        private void MessageDialog_Loaded(object sender, RoutedEventArgs e)
        {
            // Setting a label to its own current value only re-raises PropertyChanged, so bindings
            // pick up labels that were assigned before the view loaded.
            if (_oktext != null)
            {
                OkButtonText = _oktext;
            }

            if (_canceltext != null)
            {
                CancelButtonText = _canceltext;
            }
        }

        /// <summary>
        /// Dispatcher.Invoke is synchronous, so when a helper runs off the UI thread it still waits
        /// for the modal dialog to close before reading the captured result.
        /// </summary>
        private static void ShowOnUiThread(Action action)
        {
            var dispatcher = Application.Current.Dispatcher;
            if (dispatcher.CheckAccess())
            {
                action();
            }
            else
            {
                // Synchronize the action with the UI thread.
                dispatcher.Invoke(action);
            }
        }

        public static void Alert(string message)
        {
            Action action = () =>
                {
                    MessageDialog messageBox = new MessageDialog();
                    messageBox.ShowDialog(message, MessageDialogButtons.Ok);
                };

            ShowOnUiThread(action);
        }

        // A 0 duration means don't close automatically
        public static void Alert(string message, TimeSpan automaticCloseTimeOut)
        {
            Action action = () =>
            {
                MessageDialog messageBox = new MessageDialog();
                // This dialog opens with Show, not ShowDialog, so the helper returns at once and
                // the window opens without taking activation; the OK button is collapsed and
                // Result is set in advance to Ok.
                messageBox.ShowActivated = false;
                messageBox.CaptionContent = message;
                messageBox.OkVisibility = Visibility.Collapsed;

                if (automaticCloseTimeOut != TimeSpan.Zero)
                {
                    // The timer runs on the UI dispatcher. Its first Tick stops it, so it fires
                    // once and hides the window after the interval.
                    var m_DispatcherTimer = new DispatcherTimer { Interval = automaticCloseTimeOut };
                    m_DispatcherTimer.Tick += (s, e) =>
                    {
                        m_DispatcherTimer.Stop();
                        messageBox.Hide();
                    };
                    m_DispatcherTimer.Start();
                }
                messageBox.Result = MessageDialogResult.Ok;
                messageBox.Show();
            };

            ShowOnUiThread(action);
        }
        

        public static void Alert(string title, string message)
        {
            Action action = () =>
                {
                    MessageDialog messageBox = new MessageDialog();
                    messageBox.TitleContent = title;
                    messageBox.ShowDialog(message, MessageDialogButtons.Ok);
                };

            ShowOnUiThread(action);
        }

        /// <summary>
        /// The title doubles as the message text. The caller receives the typed PIN when OK closed
        /// the dialog, and null otherwise.
        /// </summary>
        public static string AlertForPin(string title)
        {
            // Assigned inside the action, which ShowOnUiThread runs to completion before the
            // return below; a Cancel result leaves it null.
            string pin = null;
            Action action = () =>
            {
                MessageDialog messageBox = new MessageDialog();
                messageBox.TitleContent = title;
                messageBox.ShowDialog(title, MessageDialogButtons.OkCancelComfirmPin);
                // Only an Ok result hands back Pin. Cancel, or any other result, gives null even
                // if text was typed.
                pin = messageBox.Result == MessageDialogResult.Ok ? messageBox.Pin : null;
            };

            ShowOnUiThread(action);

            return pin;
        }

        public static string AlertForTextAnswer(string title)
        {
            string textAnswer = null;
            Action action = () =>
            {
                MessageDialog messageBox = new MessageDialog();
                messageBox.TitleContent = title;
                messageBox.ShowDialog(title, MessageDialogButtons.OkCancelTextAnswer);
                // Same capture pattern as AlertForPin: the text is returned only when OK closed
                // the dialog, and null otherwise.
                textAnswer = messageBox.Result == MessageDialogResult.Ok ? messageBox.TextAnswer : null;
            };

            ShowOnUiThread(action);

            return textAnswer;
        }

        /// <summary>
        /// Ok and Yes map to true; No and Cancel map to false.
        /// </summary>
        private static bool trueFalseResult(MessageDialogResult result)
        {
            return result == MessageDialogResult.Ok || result == MessageDialogResult.Yes;
        }

        /// <summary>
        /// Returns true when the OK button, labelled with the "app_library" resource, was pressed,
        /// and false for the "app_store" button or any other close.
        /// </summary>
        public static bool AlertStoreLibrary(string title, string message)
        {
            bool ok = false;

            Action action = () =>
            {
                MessageDialog messagebox = new MessageDialog();
                messagebox.TitleContent = title;
                // The labels are set before ShowDialog so that the YesNo case keeps them instead
                // of the default Yes/No text.
                messagebox.OkButtonText = LocalizationHelper.GetLocalizedStringResource("app_library");
                messagebox.CancelButtonText = LocalizationHelper.GetLocalizedStringResource("app_store");
                messagebox.ShowDialog(message, MessageDialogButtons.YesNo);
                ok = trueFalseResult(messagebox.Result);
            };

            ShowOnUiThread(action);

            return ok;
        }

        [Obsolete("Use IMessageDialog/MessageDialogController instead")]
        public static bool AlertYesNo(string message)
        {
            bool ok = false;

            Action action = () =>
            {
                MessageDialog messagebox = new MessageDialog();
                messagebox.ShowDialog(message, MessageDialogButtons.YesNo);
                ok = trueFalseResult(messagebox.Result);
            };

            ShowOnUiThread(action);

            return ok;
        }
        

        [Obsolete("Use IMessageDialog/MessageDialogController instead")]
        public static bool AlertYesNo(string title, string message)
        {
            bool ok = false;

            Action action = () =>
                {
                    MessageDialog messagebox = new MessageDialog();
                    messagebox.TitleContent = title;
                    messagebox.ShowDialog(message, MessageDialogButtons.YesNo);
                    ok = trueFalseResult(messagebox.Result);
                };

            ShowOnUiThread(action);

            return ok;
        }

        public static bool AlertYesNoCloseFast(string message)
        {
            bool ok = false;

            Action action = () =>
                {
                    MessageDialog messagebox = new MessageDialog();
                    // Goes to the click handlers, which pass it to Close.
                    messagebox._closeFast = true;
                    messagebox.ShowDialog(message, MessageDialogButtons.YesNo);
                    ok = trueFalseResult(messagebox.Result);
                };

            ShowOnUiThread(action);

            return ok;
        }


        /// <summary>
        /// Example: context "Save failed" and ex.Message "Disk full" show "Save failed", a blank
        /// line, then "Disk full". With no exception only the context is shown, and with no context
        /// only the exception message.
        /// </summary>
        public static void Error(string context, Exception ex)
        {
            if (ex == null)
            {
                Alert(context);
            }
            else
            {
                if (context == null)
                {
                    Alert(ex.Message);
                }
                else
                {
                    Alert(context + "\n\n" + ex.Message);
                }
            }
        }

        /// <summary>
        /// Sets _buttons and the caption first, then picks labels and cancel visibility for the
        /// button set, blocks in the modal window, and adjusts Result afterwards. The default case
        /// changes no labels or visibility.
        /// </summary>
        public MessageDialogResult ShowDialog(string message, MessageDialogButtons buttons)
        {
            _buttons = buttons;
            this.CaptionContent = message;

            switch (buttons)
            {
                case MessageDialogButtons.Ok:
                    // OK-only dialogs hide Cancel by setting IsCancelVisible to false; every other
                    // listed case sets it to true.
                    this.OkButtonText = "messaging_view_ok".Lookup();
                    this.IsCancelVisible = false;
                    break;

                case MessageDialogButtons.OkCancel:
                    this.OkButtonText = "messaging_view_ok".Lookup();
                    this.CancelButtonText = "messaging_view_cancel".Lookup();
                    this.IsCancelVisible = true;
                    break;

                case MessageDialogButtons.YesNo:
                    // Labels set before the call, as AlertStoreLibrary sets them, are kept.
                    this.OkButtonText = _oktext ?? "messaging_view_yes".Lookup();
                    this.CancelButtonText = _canceltext ?? "messaging_view_no".Lookup();
                    this.IsCancelVisible = true;
                    break;

                case MessageDialogButtons.YesNoCancel:
                    this.OkButtonText = "messaging_view_yes".Lookup();
                    this.CancelButtonText = "messaging_view_no".Lookup();
                    this.IsCancelVisible = true;
                    break;

                // RetryYes and RetryCancel both label the buttons Retry and Cancel. They differ
                // only in how Result is adjusted after the window closes.
                case MessageDialogButtons.RetryYes:
                case MessageDialogButtons.RetryCancel:
                    this.OkButtonText = "messaging_view_retry".Lookup();
                    this.CancelButtonText = "messaging_view_cancel".Lookup();
                    this.IsCancelVisible = true;
                    break;

                case MessageDialogButtons.OkCancelComfirmPin:
                    this.OkButtonText = "messaging_view_ok".Lookup();
                    this.CancelButtonText = "messaging_view_cancel".Lookup();
                    this.IsCancelVisible = true;
                    // For the PIN and text-answer forms the window Title also takes the message
                    // text, which the caller passes in as the title.
                    Title = CaptionContent;
                    break;

                case MessageDialogButtons.OkCancelTextAnswer:
                    this.OkButtonText = "messaging_view_ok".Lookup();
                    this.CancelButtonText = "messaging_view_cancel".Lookup();
                    this.IsCancelVisible = true;
                    Title = CaptionContent;
                    break;

                default:
                    break;
            }

            // The base ShowDialog blocks until the window closes; Result then holds what the click
            // handlers stored, or the Cancel default set in the constructor.
            this.ShowDialog();

            // An OK-only dialog always reports Ok, even when it was closed some other way and
            // Result still held the Cancel default.
            if (buttons == MessageDialogButtons.Ok)
            {
                Result = MessageDialogResult.Ok;
            }

            // Retry of a Retry/Yes dialog answers Yes (try again).
            if (buttons == MessageDialogButtons.RetryYes && Result == MessageDialogResult.Ok)
            {
                Result = MessageDialogResult.Yes;
            }

            return Result;
        }

        #region DialogBase Implementation
        /// <summary>
        /// Reports whether the dialog itself received keyboard focus.
        /// </summary>
        public override bool SetInitialFocus()
        {
            return Focus();
        }
        
        #endregion 
        
        #region INotifyPropertyChanged Members

        /// <summary>
        /// Starts with an empty handler, so raising the event works even when nothing has
        /// subscribed.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged = delegate { };

        protected void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                var args = new PropertyChangedEventArgs(propertyName);
                PropertyChanged(this, args);
            }
        }

        /// <summary>
        /// Gets the property name from an expression: () =&gt; CancelVisibility yields the member
        /// name "CancelVisibility", which goes to the string overload.
        /// </summary>
        protected void NotifyPropertyChanged<TProperty>(Expression<Func<TProperty>> property)
        {
            LambdaExpression lambda = property;
            MemberExpression memberExpression;

            // A conversion node wraps the member access when the lambda's type differs from the
            // property type, so the MemberExpression is taken from its Operand. Any other body
            // shape fails the cast and throws.
            if (lambda.Body is UnaryExpression)
            {
                UnaryExpression unaryExpresssion = (UnaryExpression)lambda.Body;
                memberExpression = (MemberExpression)unaryExpresssion.Operand;
            }
            else
            {
                memberExpression = (MemberExpression)lambda.Body;
            }

            this.NotifyPropertyChanged(memberExpression.Member.Name);
        }
        #endregion
    }
}
