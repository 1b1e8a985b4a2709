/*
 * MVVM Light view model base that adds INotifyDataErrorInfo validation through a per-property
 * error map. Derived view models call AddError and RemoveError, usually from a property setter
 * where CallerMemberName supplies the property name, and each call raises ErrorsChanged so bound
 * controls requery GetErrors. It also gives each subclass a logger named after its runtime type, a
 * helper that writes messages to a GS01 service port, and IoC service lookup.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using common.Properties;
using common.ServicePort.Messages;
using common.Utilities;

namespace common.wpf
{
    public abstract class ViewModelBase : GalaSoft.MvvmLight.ViewModelBase, INotifyDataErrorInfo
    {
        protected readonly Logger Logger;

        protected ViewModelBase()
        {
            // GetType() yields the most derived type, so each concrete view model logs under its
            // own class name.
            Logger = new Logger(GetType().Name);
        }


        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;
        private readonly Dictionary<string, List<string>> _errors = new Dictionary<string, List<string>>();

        public IEnumerable GetErrors(string propertyName)
        {
            // A property with no recorded error returns null rather than an empty list.
            if (_errors.ContainsKey(propertyName))
                return _errors[propertyName];
            return null;
        }

        public bool HasErrors => _errors.Count > 0;
        public bool IsValid => !HasErrors;

        public void AddError(string error, [CallerMemberName] string propertyName = null)
        {
            // The property's list is replaced, not appended to, so a property holds at most one
            // error: the latest one added.
            _errors[propertyName] = new List<string> {error};
            NotifyErrorsChanged(propertyName);
        }

        public void RemoveError([CallerMemberName] string propertyName = null)
        {
            // A null name skips the removal but still raises ErrorsChanged with a null property
            // name.
            if (propertyName != null)
                if (_errors.ContainsKey(propertyName))
                    _errors.Remove(propertyName);
            NotifyErrorsChanged(propertyName);
        }

        /// <summary>
        /// ErrorText joins all current error messages into one string, with ", " between messages
        /// of the same property.
        /// </summary>
        public string ErrorText
            =>
                _errors.Aggregate(
                    "", (current, error) => current + string.Join(",", error.Value));

        public virtual void NotifyErrorsChanged(string propertyName)
        {
            ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(propertyName));
        }

        protected void WriteMsg(GS01Base gs01, ServicePortMessage msg)
        {
            try
            {
                gs01.ServicePort.Write(msg);
            }
            catch (Exception e)
            {
                Logger.LogWarning("Write error: {0}", e.Message);
                // The exception is logged as a warning and rethrown unchanged, so callers still
                // see the original failure and stack.
                throw;
            }
        }

        protected T GetService<T>()
        {
            return IoC.Get<T>();
        }

        [NotifyPropertyChangedInvocator]
        public override void RaisePropertyChanged([CallerMemberName] string propertyName = null)
        {
            base.RaisePropertyChanged(propertyName);
        }
    }


}
