// Stand-in for GalaSoft.MvvmLight.ViewModelBase (MvvmLight is not served by the package registry): property change
// notification by name or by property expression, a messenger per view model, and whether a XAML designer runs the
// code. No WPF type appears here: the library tests load this assembly under Mono, which has no PresentationFramework.
using System;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using GalaSoft.MvvmLight.Messaging;

namespace GalaSoft.MvvmLight
{
    public abstract class ViewModelBase : INotifyPropertyChanged
    {
        private static bool? _isInDesignMode;
        private IMessenger _messengerInstance;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>The messenger the view model sends and receives through; <see cref="Messenger.Default"/> unless set.</summary>
        protected IMessenger MessengerInstance
        {
            get { return _messengerInstance ?? Messenger.Default; }
            set { _messengerInstance = value; }
        }

        /// <summary>
        /// True when the code runs inside a XAML designer: WPF's DesignerProperties.IsInDesignMode property, looked up
        /// by reflection so that this assembly needs no WPF reference, has the default value true there.
        /// </summary>
        public static bool IsInDesignModeStatic
        {
            get
            {
                if (_isInDesignMode == null)
                {
                    var designerProperties = Type.GetType("System.ComponentModel.DesignerProperties, PresentationFramework, Version=4.0.0.0, Culture=neutral, PublicKeyToken=31bf3856ad364e35");
                    var frameworkElement = Type.GetType("System.Windows.FrameworkElement, PresentationFramework, Version=4.0.0.0, Culture=neutral, PublicKeyToken=31bf3856ad364e35");
                    var property = designerProperties?.GetField("IsInDesignModeProperty")?.GetValue(null);
                    var metadata = property?.GetType().GetMethod("GetMetadata", new[] { typeof(Type) })?.Invoke(property, new object[] { frameworkElement });
                    _isInDesignMode = metadata?.GetType().GetProperty("DefaultValue")?.GetValue(metadata) as bool? ?? false;
                }
                return _isInDesignMode.Value;
            }
        }

        public virtual void RaisePropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public virtual void RaisePropertyChanged<T>(Expression<Func<T>> propertyExpression)
        {
            // Here a null expression fails with NullReferenceException and a field is accepted,
            // whereas MvvmLight throws ArgumentNullException and ArgumentException for them.
            var member = propertyExpression.Body as MemberExpression;
            if (member == null)
                throw new ArgumentException("The expression must name a property", nameof(propertyExpression));
            RaisePropertyChanged(member.Member.Name);
        }
    }
}
