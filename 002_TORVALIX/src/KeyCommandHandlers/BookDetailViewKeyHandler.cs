/*
 * Maps the green button on the store's book detail view to buying the shown book. The base
 * CommandRouter invokes the action only when the registered element is a visible Button. The
 * action then runs the purchase command of the view model behind the enclosing ApplicationView.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using TORVALIX.Mirevex.Windows.Views.Shared;
using TORVALIX.Windows;
using TORVALIX.Windows.Views;

namespace TORVALIX.KeyCommandHandlers
{
    public class BookDetailViewKeyHandler:KeyCommandHandlerBase
    {
        public BookDetailViewKeyHandler()
        {
            Actions = new Dictionary<KeyCombination, Action>()
            { 
                {
                    KeyCombination.GreenButton, ()=>
                    {
                        BuyBook();                          
                    }
                }              
            };
        }

        public override Type ParentControl
        {
            get { return typeof(TORVALIX.Mirevex.Windows.Views.Store.BookDetailView); }
        }

        protected override bool CanExecute(KeyCombination keyCombination)
        {
            return RegisteredElement is Button && RegisteredElement.IsVisible;
        }

        /// <summary>
        /// Acts only when the registered element is templated into an ApplicationView whose
        /// DataContext is a BookDetailViewModel. Otherwise nothing runs, yet CommandRouter still
        /// marks the key handled.
        /// </summary>
        private void BuyBook()
        {           
            // When applicationView template is applied to BookDetailView user control
            if ( RegisteredElement.TemplatedParent != null && 
                (RegisteredElement.TemplatedParent as ApplicationView).DataContext is BookDetailViewModel)
            {
                BookDetailViewModel parentViewModel = (RegisteredElement.TemplatedParent as
                    ApplicationView).DataContext as BookDetailViewModel;

                //Execute the BuyBook command on BookDetailViewModel.
                if (parentViewModel != null)
                {
                    parentViewModel.BuyBookCommand.Execute(null);
                }                
            }
        }
    }
}
