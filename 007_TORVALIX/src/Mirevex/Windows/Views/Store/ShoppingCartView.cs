/*
 * Models one line of the shopping cart, built from a cart line in the store service's output, and
 * hosts the cart view. Setting the line shows a book placeholder made from the line's own fields,
 * then a background worker fetches full details and swaps them in on the UI thread. Quantity edits
 * start a one-second timer, and the store is asked to change the count on the tick only if the
 * cart holds a different quantity. The constructor subscribes to the store's
 * ChangeBookCountCompleted event and Release removes the subscription, so Release must be called
 * to detach the item from the shared store.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Web;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using TORVALIX.Data;
using TORVALIX.Globalization;
using TORVALIX.Messaging;
using TORVALIX.Models;
using TORVALIX.Store.Services;
using TORVALIX.Store.Services.DTO;
using TORVALIX.Windows.Views;
using Microsoft.Practices.ServiceLocation;

namespace TORVALIX.Mirevex.Windows.Views.Store
{
    public class ShoppingCartItemViewModel : ApplicationViewModel
    {
        /// <summary>
        /// Read from the store on each access, not kept in a field.
        /// </summary>
        public ShoppingCart ShoppingCart { get { return StoreModel.Instance.CurrentShoppingCart; } }

        private readonly IEventAggregator _eventAggregator;
        private StoreBook _book;
        private OutputDataCartOutputCartLineOut _data;
        private string _quantity;
        private double _price;

        public StoreBook Book
        {
            get
            {
                return _book;
            }
            set
            {
                _book = value;
                NotifyPropertyChanged(() => Book);
            }
        }

        /// <summary>
        /// Data is assigned through its setter, so the placeholder and the detail load start here.
        /// _quantity is set directly, so no timer is started.
        /// </summary>
        public ShoppingCartItemViewModel(OutputDataCartOutputCartLineOut data)
        {
            Data = data;
            _quantity = Data.Quantity;
            _eventAggregator = ServiceLocator.Current.GetInstance<IEventAggregator>();
            StoreModel.Instance.ChangeBookCountCompleted +=
                OnChangeBookCountCompleted;
        }
        public override void Release()
        {
            base.Release();
            StoreModel.Instance.ChangeBookCountCompleted -=
                OnChangeBookCountCompleted;
        }

        /// <summary>
        /// Created on the first quantity edit and reused after that.
        /// </summary>
        private DispatcherTimer _quantityTimer;

        public string Quantity
        {
            get { return _quantity; }
            set
            {
                // Setting the same text again does not arm the timer.
                if (value != _quantity)
                {
                    _quantity = value;

                    if (_quantityTimer == null)
                    {
                        _quantityTimer = new DispatcherTimer();
                        _quantityTimer.Interval = TimeSpan.FromSeconds(1);
                        _quantityTimer.Tick += OnDelayTimerTick;
                    }

                    _quantityTimer.Start();
                }
            }
        }
        private void OnDelayTimerTick(object sender, EventArgs e)
        {
            // Stopped at once so the request is sent once per arming; the request uses whatever
            // _quantity holds at that moment.
            _quantityTimer.Stop();

            var worker = new BackgroundWorker();
            worker.DoWork += (s, args) =>
            {
                // Searches the CartLineOut of the cart's first item for this line's ProductTSN.
                // Quantities are compared as text: store "2" and typed "3" sends
                // ChangeBookCount(Book, 3), while "02" against "2" also counts as a change.
                var cart = ShoppingCart.Items.ElementAt(0).CartLineOut.FirstOrDefault(item => item.ProductTSN == Data.ProductTSN);
                if (cart != null && cart.Quantity != _quantity)
                {
                    StoreModel.Instance.ChangeBookCount(Book, Convert.ToInt16(_quantity));
                }
                // Raised whether or not a request was sent.
                NotifyPropertyChanged(() => Quantity);
            };
            worker.RunWorkerAsync();
        }

        public string Price
        {
            // Shows the first ProductYourPrice value, converted to double and formatted by
            // CurrencyHelper; the setter writes the number back as text.
            get { return CurrencyHelper.PriceToString(Convert.ToDouble(Data.ProductYourPrice.ElementAt(0).Value)); }
            set
            {
                _price = Convert.ToDouble(value);
                Data.ProductYourPrice.ElementAt(0).Value = _price.ToString();
                NotifyPropertyChanged(() => Price);
            }
        }

        public OutputDataCartOutputCartLineOut Data
        {
            get { return _data; }
            set
            {
                _data = value;
                NotifyPropertyChanged(() => Data);

                if (_data != null)
                {
                    // The decoded product name shows at once as a placeholder. It is replaced when
                    // the full details load. It carries the line's own keys, so removing the line
                    // or changing its quantity reaches the store without the details.
                    Book = new StoreBook
                    {
                        Title = HttpUtility.HtmlDecode(_data.ProductName),
                        Isbn = _data.PrimaryKey == null ? null : _data.PrimaryKey.Where(key => key.type == "ISBN").Select(key => key.Value).FirstOrDefault(),
                        ProductTSN = _data.ProductTSN,
                        BTKey = _data.ProductBTKey
                    };

                    var worker = new BackgroundWorker();
                    worker.DoWork += (s, args) =>
                    {
                        if (_data.PrimaryKey != null)
                        {
                            // Only the first primary key's value is used for the lookup, while the
                            // placeholder picks the key of type ISBN.
                            var newBook = MirevexContentCafeServices.GetBookDetails(_data.PrimaryKey.ElementAt(0).Value);
                            if (newBook != null)
                            {
                                // The line's keys are copied onto the fetched book so that later
                                // store calls keep using this line's keys.
                                newBook.ProductTSN = _data.ProductTSN;
                                newBook.BTKey = _data.ProductBTKey;
                                Execute.OnUIThread(() =>
                                {
                                    Book = new StoreBook
                                    {
                                        Title = newBook.Title,
                                        Author = newBook.Author,
                                        Isbn = newBook.Isbn,
                                        OnlineCover =
                                            newBook.OnlineCover,
                                        ProductTSN =
                                            newBook.ProductTSN,
                                        BTKey =
                                            newBook.BTKey
                                    };
                                });
                            }
                        }
                    };
                    worker.RunWorkerAsync();
                }
            }
        }

        private void OnUpdateCartCompleted(object sender, ShoppingCartDisplayOperationCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                MessageBox.Show(e.Error.Message);   
            }
            NotifyPropertyChanged(() => ShoppingCart);
        }


        private void OnChangeBookCountCompleted(object sender, AsyncCompletedEventArgs e)
        {
        }
    }

    public class ShoppingCartView : ApplicationView
    {
        /// <summary>
        /// DefaultStyleKey makes the control look up its style by this type, and each new view gets
        /// its own new view model as DataContext.
        /// </summary>
        public ShoppingCartView()
        {
            DefaultStyleKey = typeof(ShoppingCartView);
            DataContext = new ShoppingCartViewModel();

        }
    }
}
