/*
 * Wraps an inner control named cusPicker in a reusable view and exposes its settings as bindable
 * properties. Each property's change callback copies the new value onto cusPicker, so these
 * callbacks push values only from this view inward. Setters store through SetValue and then raise
 * PropertyChanged explicitly. The constructor loads the XAML, makes this view the binding context
 * of itself and cusPicker, and relays cusPicker's SelectedIndexChanged to this view's subscribers.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Collections;
using System.Runtime.CompilerServices;
using System.ComponentModel;

namespace ZalriTix.CustomControls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CustomPicker : ContentView, INotifyPropertyChanged
    {
        /// <summary>
        /// Hides the inherited PropertyChanged; because the class lists INotifyPropertyChanged
        /// again, listeners that subscribe through that interface attach to this event.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises the base notification first and then this class's own event, so listeners on
        /// either one see the change. CallerMemberName fills in the calling setter's name;
        /// TableNo's setter, for example, passes "TableNo".
        /// </summary>
        protected override void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = "")
        {
            base.OnPropertyChanged(propertyName);
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        /// <summary>
        /// Defaults to an empty string with TwoWay as the default binding mode. The callback hands
        /// the new value to cusPicker.SelectedItem as a plain object, without conversion.
        /// </summary>
        private static readonly BindableProperty selectedItemProperty =
            BindableProperty.Create("SelectedItem", typeof(string), typeof(CustomPicker), "",
            BindingMode.TwoWay, null, (BindableObject bindable, object oldVal, object newval) =>
            {
                ((CustomPicker)bindable).cusPicker.SelectedItem = newval;
            });


        /// <summary>
        /// The callback casts to the non-generic IList that cusPicker.ItemsSource takes. The value
        /// must therefore implement IList as well as IList&lt;string&gt;: List&lt;string&gt; and
        /// string[] do, but a type with only the generic interface throws InvalidCastException.
        /// Null is passed on as null.
        /// </summary>
        private static readonly BindableProperty itemSourceProperty =
            BindableProperty.Create("ItemSource", typeof(IList<string>), typeof(CustomPicker), null,
            BindingMode.TwoWay, null, (BindableObject bindable, object oldVal, object newval) =>
            {
                ((CustomPicker)bindable).cusPicker.ItemsSource = (IList)newval;
            });

        /// <summary>
        /// This and the following properties share one shape: TwoWay as the default mode and a
        /// callback that copies the value onto cusPicker's property of the same name. The string
        /// properties default to empty.
        /// </summary>
        private static readonly BindableProperty tableNoProperty =
             BindableProperty.Create("TableNo", typeof(string), typeof(CustomPicker), "",
                 BindingMode.TwoWay, null, (BindableObject bindable, object oldValue, object newValue) =>
                 {
                     ((CustomPicker)bindable).cusPicker.TableNo = (string)newValue;

                 }, null, null, null);

        private static readonly BindableProperty valueChangeTriggeredIndexProperty =
             BindableProperty.Create("ValueChangeTriggeredIndex", typeof(string), typeof(CustomPicker), "",
                 BindingMode.TwoWay, null, (BindableObject bindable, object oldValue, object newValue) =>
                 {
                     ((CustomPicker)bindable).cusPicker.ValueChangeTriggeredIndex = (string)newValue;

                 }, null, null, null);

        private static readonly BindableProperty fieldDispNameProperty =
             BindableProperty.Create("FieldDispName", typeof(string), typeof(CustomPicker), "",
                 BindingMode.TwoWay, null, (BindableObject bindable, object oldValue, object newValue) =>
                 {
                     ((CustomPicker)bindable).cusPicker.FieldDispName = (string)newValue;

                 }, null, null, null);

        /// <summary>
        /// IsRequired starts false and IsValid starts true, so a new control reads as optional and
        /// valid until either value is set.
        /// </summary>
        private static readonly BindableProperty isRequiredProperty =
             BindableProperty.Create("IsRequired", typeof(bool), typeof(CustomPicker), false,
                 BindingMode.TwoWay, null, (BindableObject bindable, object oldValue, object newValue) =>
                 {
                     ((CustomPicker)bindable).cusPicker.IsRequired = (bool)newValue;

                 }, null, null, null);

        private static readonly BindableProperty isValidProperty =
             BindableProperty.Create("IsValid", typeof(bool), typeof(CustomPicker), true,
                 BindingMode.TwoWay, null, (BindableObject bindable, object oldValue, object newValue) =>
                 {
                     ((CustomPicker)bindable).cusPicker.IsValid = (bool)newValue;

                 }, null, null, null);

        private static readonly BindableProperty fieldIDProperty =
             BindableProperty.Create("FieldID", typeof(string), typeof(CustomPicker), "",
                 BindingMode.TwoWay, null, (BindableObject bindable, object oldValue, object newValue) =>
                 {
                     ((CustomPicker)bindable).cusPicker.FieldID = (string)newValue;

                 }, null, null, null);

        private static readonly BindableProperty fieldNameProperty =
            BindableProperty.Create("FieldName", typeof(string), typeof(CustomPicker), "",
                BindingMode.TwoWay, null, (BindableObject bindable, object oldValue, object newValue) =>
                {
                    ((CustomPicker)bindable).cusPicker.FieldName = (string)newValue;

                }, null, null, null);

        public string SelectedItem
        {
            get
            {
                return (string)GetValue(selectedItemProperty);
            }
            set
            {

                // SetValue runs the change callback above, which pushes the value into cusPicker
                // before the explicit notification on the next line is raised.
                SetValue(selectedItemProperty, value);
                OnPropertyChanged("SelectedItem");
            }
        }

        public IList<string> ItemSource
        {
            get
            {
                return (IList<string>)GetValue(itemSourceProperty);
            }
            set
            {
                // A null list is accepted here and forwarded to cusPicker as null.
                SetValue(itemSourceProperty, value);
                OnPropertyChanged("ItemSource");
            }
        }

        public string TableNo
        {
            get
            {
                return (string)GetValue(tableNoProperty);
            }
            set
            {

                SetValue(tableNoProperty, value);
                OnPropertyChanged();
            }
        }

        public string ValueChangeTriggeredIndex
        {
            get
            {
                return (string)GetValue(valueChangeTriggeredIndexProperty);
            }
            set
            {

                SetValue(valueChangeTriggeredIndexProperty, value);
                OnPropertyChanged();
            }
        }
        
        public string FieldDispName
        {
            get
            {
                return (string)GetValue(fieldDispNameProperty);
            }
            set
            {

                SetValue(fieldDispNameProperty, value);
                OnPropertyChanged();
            }
        }

        public bool IsRequired
        {
            get
            {
                return (bool)GetValue(isRequiredProperty);
            }
            set
            {

                SetValue(isRequiredProperty, value);
                OnPropertyChanged();
            }
        }

        public bool IsValid
        {
            get
            {
                return (bool)GetValue(isValidProperty);
            }
            set
            {

                SetValue(isValidProperty, value);
                OnPropertyChanged();
            }
        }

        public string FieldID
        {
            get
            {
                return (string)GetValue(fieldIDProperty);
            }
            set
            {

                SetValue(fieldIDProperty, value);
                OnPropertyChanged();
            }
        }

        public string FieldName
        {
            get
            {
                return (string)GetValue(fieldNameProperty);
            }
            set
            {

                SetValue(fieldNameProperty, value);
                OnPropertyChanged();
            }
        }
        /// <summary>
        /// Subscribers receive cusPicker, not this view, as sender, because OnSelectedIndexChanged
        /// passes on the sender it was given.
        /// </summary>
        public event EventHandler<EventArgs> SelectedIndexChanged;

        public event EventHandler TextUpdated;
        /// <summary>
        /// Public and virtual so that a derived view can intercept the relay. The event is raised
        /// only when at least one handler is attached.
        /// </summary>
        public virtual void OnSelectedIndexChanged(object sender, EventArgs e)
        {
            if (SelectedIndexChanged != null)

                SelectedIndexChanged(sender, e);

        }
        public CustomPicker()
        {
            InitializeComponent();

            // This view is the binding context of both itself and cusPicker, so bindings written
            // against them resolve to the properties above unless they name another source.
            cusPicker.BindingContext = BindingContext = this;

            // This must come after InitializeComponent, because that call is what assigns the
            // cusPicker field.
            cusPicker.SelectedIndexChanged += OnSelectedIndexChanged;
        }

        void Arrow_Tapped(object sender, EventArgs e)
        {
            // Gives focus to cusPicker, so a tap on the arrow reaches the same control as a tap on
            // the field itself.
            cusPicker.Focus();

        }
    }
}
